/*
 * Adapts any IDictionary to the enumerable serializer. Iterate wraps each entry as a
 * DictionaryItem key/value pair, and HintSize reports the entry count. Add unwraps a
 * DictionaryItem back into the dictionary. GetElementType always reports DictionaryItem, so Add
 * expects every item in that form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FullSerializer.Internal;

namespace FullSerializer.Internal {
    public class fsIDictionaryAdapter : fsIEnumerableSerializationAdapter {
        public struct DictionaryItem {
            public object Key;
            public object Value;
        }

        public bool IsValid(Type objectType) {
            return typeof (IDictionary).IsAssignableFrom(objectType);
        }

        public IEnumerable Iterate(object collection) {
            var dict = (IDictionary)collection;
            var enumerator = dict.GetEnumerator();
            while (enumerator.MoveNext()) {
                // Copies the key and value out of the current entry, because the enumerator only
                // exposes them while it stays on that entry.
                yield return new DictionaryItem
                {
                    Key = enumerator.Key,
                    Value = enumerator.Value
                };
            }
        }

        public int HintSize(object collection) {
            return ((IDictionary)collection).Count;
        }

        public void Add(object collection, object item) {
            var dict = (IDictionary)collection;
            var casted = (DictionaryItem)item;
            // When the key or the value is null, the entry goes through the generic
            // ICollection<T>.Add instead. T (for example KeyValuePair<K,V>) is built from the key
            // and the value. Types without that interface fall through to the non-generic Add.
            if (casted.Key == null || casted.Value == null) {
                var iface = fsReflectionUtility.GetInterface(collection.GetType(), typeof (ICollection<>));
                if (iface != null) {
                    Type kvp = iface.GetGenericArguments()[0];
                    object instance = Activator.CreateInstance(kvp, new object[] { casted.Key, casted.Value });
                    MethodInfo addMeth = fsPortableReflection.GetFlattenedMethod(iface, "Add");
                    addMeth.Invoke(collection, new[] { instance });
                    return;
                }
            }
            dict.Add(casted.Key, casted.Value);
        }

        public Type GetElementType(Type objectType) {
            return typeof (DictionaryItem);
        }
    }
}
