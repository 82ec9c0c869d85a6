/// <summary>
/// Base for an online save backend, reached as currentSaver through the StaticBehaviour instance.
/// In Start it asks the subclass to connect. The callback logs any failure, stores the result in
/// the static canSave, clears establishingConnection, and then raises ConnectStateEstablished with
/// the result and message. Until that callback runs, establishingConnection is true and canSave is
/// false. Subclasses supply the connection, save and query steps, and each reports back through a
/// callback.
/// </summary>
public abstract class OnlineSaver : StaticBehaviour<OnlineSaver>
{
  #region Public properties
  public static OnlineSaver currentSaver {
    get {
      return instance;
    }
  }

  static bool _establishingConnection = true;
  public static bool establishingConnection {
    get { return _establishingConnection; }
  }

  public event OnlineSaveAction ConnectStateEstablished;

  public static bool canSave { get; private set; }
  #endregion

  #region Protected methods
  protected override void Awake ()
  {
    base.Awake ();
  }

  protected override void Start ()
  {
    base.Start ();
    DoEstablishConnection( (didEstablish, error) => {
      if(!didEstablish)
      {
        DebugExtras.LogWarning("Couldn't connect to save service");
        DebugExtras.LogWarning(error);
      }
      canSave = didEstablish;
      _establishingConnection = false;
      if(ConnectStateEstablished != null)
      {
        ConnectStateEstablished(canSave, error);
      }
    });
  }
  #endregion

  #region Abstract methods
  protected abstract void DoEstablishConnection(OnlineSaveAction onEstablishedCallback);
  public abstract void SaveObject(DBObject objToSave, OnlineSaveAction callback);
  public abstract void QueryObject(string key, OnlineDataAction callback);
  #endregion
}
