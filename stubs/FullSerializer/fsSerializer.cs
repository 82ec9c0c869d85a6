// Stand-in for FullSerializer's fsSerializer and fsConverter: objects to and from the fsData tree.
// Nullable<T> goes through fsNullableConverter, dictionaries through fsIDictionaryAdapter, other
// collections (lists, arrays, anything with Add) through fsReflectedAdapter. Other objects are
// written as their public fields and auto-properties (any setter); [NonSerialized] is skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using FullSerializer.Internal;

namespace FullSerializer {
    public abstract class fsConverter {
        public fsSerializer Serializer { get; set; }

        public abstract bool CanProcess(Type type);
        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);
        public abstract object CreateInstance(fsData data, Type storageType);
    }

    public class fsSerializer {
        private readonly List<fsConverter> _converters = new List<fsConverter>();
        private readonly fsIDictionaryAdapter _dictionaries = new fsIDictionaryAdapter();
        private readonly fsReflectedAdapter _collections = new fsReflectedAdapter();

        public fsSerializer() {
            // Only the Nullable converter is registered. FullSerializer has more built-in
            // converters, such as those for DateTime, TimeSpan, Guid and Type, and this stub lacks
            // them, so such values fall through to the public-member reflection below.
            _converters.Add(new fsNullableConverter { Serializer = this });
        }

        public fsResult TrySerialize(Type storageType, object instance, out fsData data) {
            try {
                data = Serialize(storageType, instance);
                return fsResult.Success;
            } catch (Exception e) {
                data = null;
                return fsResult.Fail(Unwrap(e).Message);
            }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance) {
            object result = instance;
            fsResult res = TryDeserialize(data, typeof (T), ref result);
            if (!res.Failed) instance = result == null ? default(T) : (T)result;
            return res;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result) {
            try {
                result = Deserialize(data, storageType, result);
                return fsResult.Success;
            } catch (Exception e) {
                return fsResult.Fail(Unwrap(e).Message);
            }
        }

        private fsData Serialize(Type type, object instance) {
            if (instance == null) return fsData.Null;
            fsConverter converter = _converters.Find(c => c.CanProcess(type));
            if (converter != null) {
                fsData converted;
                Check(converter.TrySerialize(instance, out converted, type));
                return converted;
            }
            // The runtime type replaces the storage type, but no "$type" entry is written, as
            // FullSerializer writes when the two differ. Reading back without an instance
            // therefore builds the declared type.
            type = instance.GetType();
            if (instance is string || instance is bool) return new fsData(instance);
            if (type.IsEnum) return new fsData(instance.ToString());
            if (instance is float) {
                // Through the float's shortest text, so 0.7f is written 0.7 rather than 0.699999988...
                string text = ((float)instance).ToString("R", CultureInfo.InvariantCulture);
                return new fsData(double.Parse(text, CultureInfo.InvariantCulture));
            }
            if (instance is double || instance is decimal) return new fsData(Convert.ToDouble(instance, CultureInfo.InvariantCulture));
            // A char counts as a primitive here and is written as a number; FullSerializer writes
            // a char as a one-character string.
            if (type.IsPrimitive) return new fsData(Convert.ToInt64(instance, CultureInfo.InvariantCulture));

            if (_dictionaries.IsValid(type)) {
                Type[] kv = KeyValueTypes(type);
                var keys = new List<fsData>();
                var values = new List<fsData>();
                foreach (fsIDictionaryAdapter.DictionaryItem item in _dictionaries.Iterate(instance)) {
                    keys.Add(Serialize(kv[0], item.Key));
                    values.Add(Serialize(kv[1], item.Value));
                }
                // String-like keys (strings, enums) make a JSON object; others a list of Key/Value pairs.
                bool named = keys.TrueForAll(k => k.IsString);
                var obj = new Dictionary<string, fsData>();
                var pairs = new List<fsData>();
                for (int i = 0; i < keys.Count; i++) {
                    if (named) obj[keys[i].AsString] = values[i];
                    else pairs.Add(new fsData(new Dictionary<string, fsData> { { "Key", keys[i] }, { "Value", values[i] } }));
                }
                return named ? new fsData(obj) : new fsData(pairs);
            }

            if (IsCollection(type)) {
                Type element = _collections.GetElementType(type);
                var list = new List<fsData>(_collections.HintSize(instance));
                foreach (object item in _collections.Iterate(instance)) list.Add(Serialize(element, item));
                return new fsData(list);
            }

            var members = new Dictionary<string, fsData>();
            foreach (MemberInfo m in Members(type)) {
                var field = m as FieldInfo;
                members[m.Name] = field != null
                    ? Serialize(field.FieldType, field.GetValue(instance))
                    : Serialize(((PropertyInfo)m).PropertyType, ((PropertyInfo)m).GetValue(instance));
            }
            return new fsData(members);
        }

        private object Deserialize(fsData data, Type type, object instance) {
            if (data.IsNull) return null;
            fsConverter converter = _converters.Find(c => c.CanProcess(type));
            if (converter != null) {
                if (instance == null) instance = converter.CreateInstance(data, type);
                Check(converter.TryDeserialize(data, ref instance, type));
                return instance;
            }
            if (type == typeof (string)) return Expect(data, data.IsString, type);
            if (type == typeof (bool)) return Expect(data, data.IsBool, type);
            if (type.IsEnum) return Enum.Parse(type, (string)Expect(data, data.IsString, type));
            if (type.IsPrimitive || type == typeof (decimal)) {
                return Convert.ChangeType(Expect(data, data.IsInt64 || data.IsDouble, type), type, CultureInfo.InvariantCulture);
            }

            if (_dictionaries.IsValid(type)) {
                Type[] kv = KeyValueTypes(type);
                instance = Existing(instance, type);
                if (data.IsDictionary) {
                    foreach (var pair in data.AsDictionary) AddItem(instance, kv, new fsData(pair.Key), pair.Value);
                } else {
                    foreach (fsData item in (List<fsData>)Expect(data, data.IsList, type)) {
                        var entry = (Dictionary<string, fsData>)Expect(item, item.IsDictionary, type);
                        AddItem(instance, kv, entry["Key"], entry["Value"]);
                    }
                }
                return instance;
            }

            if (IsCollection(type)) {
                Type element = _collections.GetElementType(type);
                // An array is filled through a List of its element type, then copied.
                object target = type.IsArray
                    ? Activator.CreateInstance(typeof (List<>).MakeGenericType(element))
                    : Existing(instance, type);
                foreach (fsData item in (List<fsData>)Expect(data, data.IsList, type)) {
                    _collections.Add(target, Deserialize(item, element, null));
                }
                if (!type.IsArray) return target;
                Array array = Array.CreateInstance(element, ((ICollection)target).Count);
                ((ICollection)target).CopyTo(array, 0);
                return array;
            }

            instance = Existing(instance, type);
            var members = (Dictionary<string, fsData>)Expect(data, data.IsDictionary, type);
            foreach (MemberInfo m in Members(type)) {
                fsData value;
                if (!members.TryGetValue(m.Name, out value)) continue;
                var field = m as FieldInfo;
                if (field != null) field.SetValue(instance, Deserialize(value, field.FieldType, null));
                else ((PropertyInfo)m).SetValue(instance, Deserialize(value, ((PropertyInfo)m).PropertyType, null));
            }
            return instance;
        }

        private void AddItem(object dictionary, Type[] kv, fsData key, fsData value) {
            _dictionaries.Add(dictionary, new fsIDictionaryAdapter.DictionaryItem {
                Key = Deserialize(key, kv[0], null),
                Value = Deserialize(value, kv[1], null)
            });
        }

        private bool IsCollection(Type type) {
            return typeof (IEnumerable).IsAssignableFrom(type) && _collections.IsValid(type);
        }

        private static Type[] KeyValueTypes(Type type) {
            Type iface = fsReflectionUtility.GetInterface(type, typeof (IDictionary<,>));
            return iface != null ? iface.GetGenericArguments() : new[] { typeof (object), typeof (object) };
        }

        private static IEnumerable<MemberInfo> Members(Type type) {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            // Only [NonSerialized] excludes a field, and only public members are read.
            // FullSerializer also honours [fsIgnore], and it writes non-public members marked
            // [SerializeField] or [fsProperty].
            foreach (FieldInfo field in type.GetFields(flags)) {
                if (!field.IsDefined(typeof (NonSerializedAttribute), false)) yield return field;
            }
            foreach (PropertyInfo p in type.GetProperties(flags)) {
                bool auto = p.DeclaringType.GetField("<" + p.Name + ">k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Instance) != null;
                if (auto && p.GetIndexParameters().Length == 0 && p.GetSetMethod(true) != null) yield return p;
            }
        }

        /// <summary>
        /// The given instance when it is of the type, else a new one (uninitialized when the type
        /// has no parameterless constructor).
        /// </summary>
        private static object Existing(object instance, Type type) {
            if (type.IsInstanceOfType(instance)) return instance;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            return type.GetConstructor(flags, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object Expect(fsData data, bool ok, Type type) {
            if (!ok) throw new FormatException("Cannot read " + type + " from " + data);
            return data.Value;
        }

        private static void Check(fsResult result) {
            if (result.Failed) throw new Exception(result.FormattedMessages);
        }

        private static Exception Unwrap(Exception e) {
            return e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
        }
    }
}
