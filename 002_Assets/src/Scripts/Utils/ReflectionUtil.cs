using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Race_Hub_Scripts.Services;

namespace Race_Hub_Scripts.Utils
{
    public static class ReflectionUtil
    {
        /// <summary>
        /// Fills all lists with the same type as child of the given parent with the given list of child.
        /// </summary>
        /// <param name="obj">Parent</param>
        /// <param name="childList">Child list</param>
        /// <param name="sortLists">Sort the lists with the generic Sort() method</param>
        /// <typeparam name="T">Type of child.</typeparam>
        public static void FillListPropertiesFromListOfChildren<T>(object obj, IEnumerable<T> childList, bool sortLists) 
        {
            // Get all list properties that has this action as member type
            List<PropertyInfo> properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(prop =>
                {
                    var type = prop.PropertyType;
                    // Only properties declared as List<X> with a concrete X assignable to T are
                    // filled.
                    if (type != null && type.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        type = prop.PropertyType.GetGenericArguments()[0];
                        if (type != null && !type.IsAbstract && !type.IsInterface)
                        {
                            return typeof(T).IsAssignableFrom(prop.PropertyType.GenericTypeArguments[0]);
                        }
                    }
                    return false;
                }).ToList();

            // Clear all current entries 
            foreach (var prop in properties)
            {
                // Every list is cleared before filling, so existing entries are lost even when no
                // child matches.
                var list = prop.GetValue(obj);
                if (list == null)
                {
                    ErrorInformer.AddErrorWithTrace($"List with type {prop.PropertyType.Name} | {prop.PropertyType.GenericTypeArguments[0].Name} was null");
                    continue;
                }
                var method = list.GetType().GetMethod("Clear");
                if (method == null)
                {
                    ErrorInformer.AddErrorWithTrace($"No Clear method found on list {list}");
                    continue;
                }
                method.Invoke(list, null);
            }
            
            // Add all actions to lists that use them as member type
            foreach (var child in childList)
            {
                // A child goes into the first list whose element type equals its exact runtime
                // type, so a subclass is not added to a base-type list.
                var prop = properties.FirstOrDefault(prop => prop.PropertyType.GenericTypeArguments[0] == child.GetType());
                if (prop != null)
                {
                    var list = prop.GetValue(obj);
                    if (list == null) continue;
                    var method = list.GetType().GetMethod("Add");
                    if (method == null)
                    {
                        ErrorInformer.AddErrorWithTrace($"No Add method found on list {list}");
                        continue;
                    }
                    method.Invoke(list, new object[] {child});
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"No matching list found for {child.GetType().Name}");
                }
            }
            
            if (!sortLists) return;
            
            // Sorts the lists with the native Sort method
            foreach (var prop in properties)
            {
                var list = prop.GetValue(obj);

                if (list == null) continue;
                // The parameterless Sort uses the default comparer. If the element type has none,
                // Invoke throws.
                var methodInfo = list.GetType()
                    .GetMethod("Sort", BindingFlags.Public | BindingFlags.Instance, null,
                        System.Type.EmptyTypes, null);
                
                if (methodInfo == null)
                {
                    ErrorInformer.AddErrorWithTrace($"No Sort method found on list {list}");
                    continue;
                }
                    
                methodInfo.Invoke(list, null);
            }
        }
    }
}
