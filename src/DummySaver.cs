/// <summary>
/// Keeps saved DBObjects in an in-memory dictionary keyed by id, so saving an object whose id is
/// already stored replaces the earlier entry. The pretendToBeOnline flag decides each outcome. When
/// it is false, connecting, saving and querying all report failure. When it is true, connecting
/// succeeds, saves succeed, and a query fails only for an id not yet saved. Every callback runs
/// before its method returns.
/// </summary>
public class DummySaver : OnlineSaver
{
  public bool pretendToBeOnline;

  private System.Collections.Generic.Dictionary<string, DBObject> fakeDB = new System.Collections.Generic.Dictionary<string, DBObject>();

  protected override void DoEstablishConnection(OnlineSaveAction onEstablishedCallback) {
    if(pretendToBeOnline)
    {
      DebugExtras.Log("Pretending to establish....DONE!");
      onEstablishedCallback(true, "FAKE CONNECTION");
    }
    else
    {
      DebugExtras.Log("Pretending to be offline");
      onEstablishedCallback(false, "FAKE CONNECTION");
    }
  }

  public override void SaveObject (DBObject objToSave, OnlineSaveAction callback) {
    if(pretendToBeOnline)
    {
      DebugExtras.Log("Pretending to save...done");
      fakeDB[objToSave.id] = objToSave;
      callback(true, "FAKE SAVE");
    }
    else
    {
      callback(false, "not online");
    }
  }

  public override void QueryObject (string key, OnlineDataAction callback) {
    if(pretendToBeOnline)
    {
      DBObject obj;
      if(fakeDB.TryGetValue(key, out obj))
      {
        callback(true, obj, "FAKE FETCH");
      }
      else
      {
        callback(false, null, "Key not present");
      }
    }
    else
    {
      callback(false, null, "Not online");
    }
  }
}
