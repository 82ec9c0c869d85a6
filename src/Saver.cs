/// <summary>
/// Abstract store of string, int and float values addressed by a table and a key, reached as
/// currentSaver through the StaticBehaviour instance. Subclasses choose the storage;
/// PlayerPrefsSaver reports from Load and Remove whether the entry existed and flushes in
/// WriteSave.
/// </summary>
public abstract class Saver : StaticBehaviour<Saver>
{
  #region Public static properties
  public static Saver currentSaver {
    get {
      return instance;
    }
  }
  #endregion
  
  #region Public abstract methods
  public abstract void Save (string table, string key, string data);
  public abstract void Save (string table, string key, int data);
  public abstract void Save (string table, string key, float data);

  public abstract bool Load (string table, string key, out string data);
  public abstract bool Load (string table, string key, out int data);
  public abstract bool Load (string table, string key, out float data);

  public abstract bool Remove (string table, string key);

  public abstract void WriteSave();
  #endregion
}
