// Stand-in for the Parse SDK's ParseObject: a record of keyed values with an id and an access list.
using System;
using System.Collections.Generic;

namespace Parse
{
    public class ParseObject
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public string ObjectId { get; internal set; }

        public ParseACL ACL { get; set; }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        /// <summary>
        /// The value as T, converted when it is a number or string of another type; throws if it
        /// cannot be.
        /// </summary>
        public T Get<T>(string key)
        {
            object value = values[key];
            if (value == null || value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
