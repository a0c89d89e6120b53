// Stands in for the Unity engine: GameObject.SendMessageUpwards, which calls a method by name on the behaviours of a
// game object and of its parents.
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    public static class SendMessageExtensions
    {
        public static void SendMessageUpwards(this GameObject gameObject, string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            for (Transform t = gameObject.transform; t != null; t = t.parent)
            {
                foreach (var behaviour in t.gameObject.GetComponents<MonoBehaviour>())
                {
                    MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null)
                        continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    method.Invoke(behaviour, parameters.Length == 0 ? null : new[] { value });
                    received = true;
                }
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
