// Stand-in for the DeepCopy library (namespace DeepCopy: DeepCopier.Copy). Copies an object graph field by field:
// arrays, collections and nested objects are copied, shared references and cycles stay shared in the copy.
// Strings, delegates and Unity objects (which stand for engine objects) are kept by reference.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DeepCopy
{
    public static class DeepCopier
    {
        public static T Copy<T>(T original) => (T)CopyObject(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

        private static object CopyObject(object original, Dictionary<object, object> copies)
        {
            if (original == null) return null;
            var type = original.GetType();
            if (type.IsPrimitive || type.IsEnum || original is string || original is Delegate || original is UnityEngine.Object || original is Type)
                return original;
            if (!type.IsValueType && copies.TryGetValue(original, out var done)) return done;

            if (original is Array array)
            {
                var elementType = type.GetElementType();
                var lengths = new int[array.Rank];
                for (var d = 0; d < array.Rank; d++) lengths[d] = array.GetLength(d);
                var arrayCopy = Array.CreateInstance(elementType, lengths);
                copies[original] = arrayCopy;
                if (array.Rank == 1)
                    for (var i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyObject(array.GetValue(i), copies), i);
                else
                    Array.Copy(array, arrayCopy, array.Length);
                return arrayCopy;
            }

            var copy = type.IsValueType ? original : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) copies[original] = copy;
            for (var t = type; t != null; t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, CopyObject(field.GetValue(original), copies));
            return copy;
        }
    }
}
