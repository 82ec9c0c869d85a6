/*
 * Implements Saver on Unity's PlayerPrefs, storing each entry under the single name table + "_" +
 * key. Each Load checks HasKey first; for an absent name it returns false with an empty string or
 * zero. Remove returns whether it deleted anything. WriteSave pushes pending changes to disk with
 * PlayerPrefs.Save.
 */
using UnityEngine;

public class PlayerPrefsSaver : Saver 
{

  #region Unity method
  protected override void Awake ()
  {
    base.Awake ();
    // Only the object held as the shared instance is kept alive across scene loads.
    if (instance == this) {
      DontDestroyOnLoad(gameObject);
    }
  }
  #endregion

  #region Save to PlayerPrefs
  public override void Save (string table, string key, string data) {
    // For example, table "scores" with key "level1" is stored as "scores_level1".
    PlayerPrefs.SetString(table + "_" + key, data);
  }

  public override void Save (string table, string key, int data) {
    PlayerPrefs.SetInt(table + "_" + key, data);
  }

  public override void Save (string table, string key, float data) {
    PlayerPrefs.SetFloat(table + "_" + key, data);
  }
  #endregion
  #region Load from PlayerPrefs
  public override bool Load (string table, string key, out string data) {
    if(PlayerPrefs.HasKey(table + "_" + key))
    {
      data = PlayerPrefs.GetString(table + "_" + key);
      return true;
    }
    else
    {
      data = string.Empty;
      return false;
    }
  }

  public override bool Load (string table, string key, out int data) {
    if(PlayerPrefs.HasKey(table + "_" + key))
    {
      data = PlayerPrefs.GetInt(table + "_" + key);
      return true;
    }
    else
    {
      data = 0;
      return false;
    }
  }

  public override bool Load (string table, string key, out float data) {
    if(PlayerPrefs.HasKey(table + "_" + key))
    {
      data = PlayerPrefs.GetFloat(table + "_" + key);
      return true;
    }
    else
    {
      data = 0;
      return false;
    }
  }
  #endregion
  #region Remove from PlayerPrefs
  public override bool Remove (string table, string key) {
    if(PlayerPrefs.HasKey(table + "_" + key))
    {
      PlayerPrefs.DeleteKey(table + "_" + key);
      return true;
    }
    else
    {
      return false;
    }
  }
  #endregion

  public override void WriteSave () {
    PlayerPrefs.Save ();
  }
}
