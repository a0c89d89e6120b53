/*
 * Copies one component's state onto another of the exact same runtime type using reflection, and
 * returns the target, or null after logging an error when the types differ. Writable properties
 * are copied first by reference, then every instance field returned by GetFields is overwritten
 * with a deep copy from DeepCopy.DeepCopier, so field values win wherever both hold the same data.
 */
using System.Reflection;
using UnityEngine;

namespace Extensions
{
    public static class ComponentExtensions
    {
        public static T GetCopyOf<T>(this T comp, T other) where T : Component
        {
            var type = comp.GetType();
            var othertype = other.GetType();

            // Exact runtime types are compared, so a subclass instance and its base type do not
            // match, even though both satisfy T.
            if (type != othertype)
            {
                Debug.LogError($"The type \"{type.AssemblyQualifiedName}\" of \"{comp}\" does not match the type \"{othertype.AssemblyQualifiedName}\" of \"{other}\"!");
                return null; //Must be the same class type on both sides
            }

            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default))
            {
                if (prop.CanWrite)
                {
                    try
                    {
                        // Exceptions from a getter or setter are swallowed, so any property that
                        // throws is skipped without a message.
                        prop.SetValue(comp, prop.GetValue(other, null), null);
                    }
                    catch
                    {
                    }
                }
            }

            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default))
            {
                field.SetValue(comp, DeepCopy.DeepCopier.Copy(field.GetValue(other)));
            }

            return comp;
        }
    }
}
