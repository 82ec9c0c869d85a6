using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FullSerializer.Internal;

namespace FullSerializer.Internal {
    /// <summary>
    /// Fallback for any type with an Add, Push or Enqueue method. Elements are read back by plain
    /// enumeration.
    /// </summary>
    public class fsReflectedAdapter : fsIEnumerableSerializationAdapter {
        public bool IsValid(Type objectType) {
            return GetAddMethod(objectType) != null;
        }

        public IEnumerable Iterate(object collection) {
            return (IEnumerable)collection;
        }

        public int HintSize(object collection) {
            // collections *should* derive off of ICollection, but lets not enforce it
            if (collection is ICollection) {
                return ((ICollection)collection).Count;
            }
            // Zero here only means the size is unknown.
            return 0;
        }

        public void Add(object collection, object item) {
            // Items are added in enumeration order. A Stack enumerates top first, so pushing back
            // in that order reverses it.
            GetAddMethod(collection.GetType()).Invoke(collection, new[] { item });
        }

        public Type GetElementType(Type objectType) {
            // Arrays report their element type directly.
            if (objectType.HasElementType) {
                return objectType.GetElementType();
            }

            var genericInterface = fsReflectionUtility.GetInterface(objectType, typeof (IEnumerable<>));
            if (genericInterface != null) {
                return genericInterface.GetGenericArguments()[0];
            }

            // Non-generic collections fall back to object elements.
            return typeof (object);
        }

        /// Returns a MethodInfo that can be used to add values to the given collection.
        private MethodInfo GetAddMethod(Type type) {
            // 1. public void Add(T item) on ICollection<T>
            var iface = fsReflectionUtility.GetInterface(type, typeof (ICollection<>));
            // ICollection<T>.Add takes precedence over any same-named method on the concrete type.
            if (iface != null) {
                var addMethod = fsPortableReflection.GetDeclaredMethod(iface,"Add");
                if (addMethod != null) return addMethod;
            }

            // 2. public void Add(T item) in a type hierarchy
            // 3. public virtual void Push(T item) in a type hierarchy (ie, a stack)
            // 4. public virtual void Enqueue(T item) in a type hierarchy (ie, a queue)
            return fsPortableReflection.GetFlattenedMethod(type, "Add") ??
                   fsPortableReflection.GetFlattenedMethod(type, "Push") ??
                   fsPortableReflection.GetFlattenedMethod(type, "Enqueue");
        }
    }
}
