/*
 * Handles Nullable<T> storage types by passing both serialization and deserialization to the
 * serializer with the underlying T. A nullable int is therefore written and read as a plain int.
 */
using System;

namespace FullSerializer.Internal {
    public class fsNullableConverter : fsConverter {
        public override bool CanProcess(Type type) {
            return fsPortableReflection.Resolve(type).IsGenericType &&
                   type.GetGenericTypeDefinition() == typeof (Nullable<>);
        }

        public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType) {
            return Serializer.TrySerialize(Nullable.GetUnderlyingType(storageType), instance, out serialized);
        }

        public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType) {
            return Serializer.TryDeserialize(data, Nullable.GetUnderlyingType(storageType), ref instance);
        }

        /// <summary>
        /// Returns the storage Type object itself as the placeholder instance.
        /// </summary>
        public override object CreateInstance(fsData data, Type storageType) {
            return storageType;
        }
    }
}
