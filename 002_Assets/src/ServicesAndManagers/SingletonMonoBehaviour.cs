using System;
using UnityEngine;
using Race_Hub_Scripts.Services;

namespace ServicesAndManagers {
    /// <summary>
    /// Every static member here exists once per closed type T, so each singleton type has its own
    /// instance, action queue and ready flag.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
        static ActionList _actionsToRunWhenInstanced = new ActionList(true);       // Actions which need Singleton instancing.
        static bool readyToRunActionsToRunWhenInstanced = false;                    // Run the methods for runActionsToRunWhenInstanced, when this method is set to true. (Specifically LateUpdate uses this)
        protected static T Instance { get; set; }

        /// <summary>
        /// This runs once per T, on the first use of that type, so each T registers its check with
        /// the manager exactly once.
        /// </summary>
        static SingletonMonoBehaviour() {
            SingletonManager.AddToSingletonActions(SingletonInstanceCheck, typeof(T).ToString());           // Let the Manager Object know which Singletons exist.
        }

        void LateUpdate() {
            // Run actions, which need instanced singletons, once the Singleton has been instanced and there are actions waiting.
            if (_actionsToRunWhenInstanced.Count > 0 && readyToRunActionsToRunWhenInstanced) {
                RunActionsToRunWhenInstanced();
            }
        }

        /// <summary>
        /// Checks, if Instance is null.
        /// Searches the Instance, if not yet found. (The search should avoid the need to drag singleton to scene, but it could be really laggy to search constantly)
        /// Creates a singleton instance in scene, if the instance is not found AND <paramref name="createNewInstanceIfNoneExists"/> is true.
        /// AddsToSingletonActionsLate, if <paramref name="createNewInstanceIfNoneExists"/> is false AND Instance is not found.
        /// Then there are checks, if there are multiple instances of T. Every instance other than the singleton is destroyed.
        /// </summary>
        /// <param name="createNewInstanceIfNoneExists"></param>
        protected static void SingletonInstanceCheck(bool createNewInstanceIfNoneExists) {
            // Unity's overloaded null check also treats a destroyed instance as null, so a lost
            // singleton is searched for again.
            if (Instance == null) {
                Instance = FindObjectOfType<T>();
                if (Instance == null) {
                    if (createNewInstanceIfNoneExists) {
                        GameObject go = new GameObject(typeof(T).ToString());
                        // Only a created instance survives scene loads; one found in the scene
                        // keeps its scene's lifetime.
                        DontDestroyOnLoad(go);
                        Instance = go.AddComponent<T>();
                        ErrorInformer.AddMessage("Singleton " + typeof(T) + " created");
                    } else {                            // Add this method to singletons late. After manual calls and then automatic calls have been made. In case Singleton exists in scene and manual calls can be made with speicifc preferences for options.
                        // The early return leaves the ready flag false, so queued actions keep
                        // waiting.
                        SingletonManager.AddToSingletonActionsLate(SingletonInstanceCheck, typeof(T).ToString());
                        return;
                    }
                }
                // This is the only place the flag is set, so queued actions wait until this check
                // has found or created an instance.
                readyToRunActionsToRunWhenInstanced = true;
            }
            // This will catch any new instances, that are created in the scene, besides the instance of the singleton.
            // New T will be destroyed.
            foreach (T instancedComponent in FindObjectsOfType<T>()) {               // Searching for all instances of class T.
                if (Instance != instancedComponent) {
                    Debug.LogError(string.Format("{0} is a singleton. You can only create one instance of it. New instance will be destroyed", typeof(T)));
                    // This destroys only the duplicate component, not its GameObject.
                    Destroy(instancedComponent);
                }
            }
        }

        static void RunActionsToRunWhenInstanced() {
            _actionsToRunWhenInstanced.TryRunActions();
        }

        //Adds an action to list of actions to run when singleton is instanced.
        public static void RunActionWhenInstanceExists(Action actionToRunWhenInstanced) {
            if (Instance == null) {
                _actionsToRunWhenInstanced.AddAction(actionToRunWhenInstanced);
                return;
            } else {
                // With an existing instance, the action runs at once, inside this call.
                actionToRunWhenInstanced();
            }
        }
    }
}
