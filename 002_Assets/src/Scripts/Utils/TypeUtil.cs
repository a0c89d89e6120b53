/*
 * Finds the concrete types assignable to TInterface in all loaded assemblies. It skips interfaces,
 * abstract types, and any type assignable to an entry in typesToIgnore.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Race_Hub_Scripts.Utils
{
    public static class TypeUtil
    {
        /// <summary>
        /// Retrieves all types that implements the given class in all assemblies.
        /// </summary>
        /// <typeparam name="TInterface">Interface type.</typeparam>
        public static IEnumerable<Type> GetImplementationsOf<TInterface>(List<Type> typesToIgnore = null)
        {
            typesToIgnore ??= new List<Type>();
            var interfaceType = typeof(TInterface);
            // The assembly list is taken when the method is called, but GetTypes and the filtering
            // run only when the result is enumerated, and again on every enumeration. Because the
            // ignore test uses IsAssignableFrom, ignoring a type also ignores its subclasses and
            // implementers.
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes()
                    .Where(type => !type.IsInterface && 
                                   !typesToIgnore.Any(t => t.IsAssignableFrom(type)) && 
                                   interfaceType.IsAssignableFrom(type) &&
                                   !type.IsAbstract), (assembly, type) => type);
        }
    }
}
