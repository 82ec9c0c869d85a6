/*
 * A string-keyed dictionary of loosely typed values that also carries an id. Its getters convert a
 * stored value by parsing its ToString() text or by casting it. A missing key throws
 * KeyNotFoundException, text the parser rejects throws from that parser, and a value of another
 * type makes the casts in GetDictionary or GetList throw InvalidCastException.
 */
using System;
using System.Collections.Generic;

public class DBObject : Dictionary<string, object>
{
  
  #region Public vars
  public string id;
  #endregion

  #region Constructors
  public DBObject(string id) {
    this.id = id;
  }

  public DBObject(string id, IDictionary<string, object> dictionary) {
    this.id = id;
    foreach(KeyValuePair<string, object> pair in dictionary) {
      Add(pair.Key, pair.Value);
    }
  }
  #endregion

  #region Public methods
  public string GetString(string key) {
    return this[key].ToString();
  }

  public int GetInt(string key) {
    return int.Parse(this[key].ToString());
  }

  public float GetFloat(string key) {
    return float.Parse(this[key].ToString());
  }

  public T GetEnum<T>(string key) where T : struct
  {
    return (T)Enum.Parse(typeof(T), this[key].ToString());
  }

  public Dictionary<string, object> GetDictionary(string key) {
    return (Dictionary<string, object>)this[key];
  }

  public IList<object> GetList(string key) {
    return (IList<object>)this[key];
  }
  #endregion
}
