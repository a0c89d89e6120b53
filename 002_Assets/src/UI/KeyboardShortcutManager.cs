/*
 * Polls registered keyboard checks once per frame and runs actions or clicks buttons when their
 * keys are pressed. Each registration is a Func<bool> closure: returning true keeps it, returning
 * false drops it at that Update. New closures go into a static incoming list that Update merges
 * before polling, and removals are deferred to the end of the frame by a coroutine on the
 * singleton instance. Start registers Left Ctrl + Left Alt + L to open the log directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UI
{
    public class KeyboardShortcutManager : SingletonMonoBehaviour<KeyboardShortcutManager>
    {
        /// <summary>
        /// Both lists are static, so registering needs no instance, but removal goes through
        /// Instance.
        /// </summary>
        private static List<Func<bool>> inputCheckActions = new List<Func<bool>>();
        /// <summary>
        /// Registration target, kept apart so adding a check from inside a running check does not
        /// change inputCheckActions while Update enumerates it.
        /// </summary>
        private static List<Func<bool>> inputCheckActionsIncoming = new List<Func<bool>>();
        private bool currentSuccess;
        
        private void Start()
        {
            List<KeyControl> keys = new List<KeyControl>() { Keyboard.current.leftCtrlKey, Keyboard.current.leftAltKey, Keyboard.current.lKey };

            RunActionWithKeyCombination(delegate
            {
                // The shortcut does nothing when the log directory does not exist.
                if (!System.IO.Directory.Exists(LogFileManager.PathToLogsDirectory))
                {
                    return;
                }
            
                System.Diagnostics.Process.Start(LogFileManager.PathToLogsDirectory);
            }, keys);
        }
        
        private void Update()
        {
            // While this flag is set no check runs, so shortcuts are ignored and queued
            // registrations wait in the incoming list.
            if (Optimization.GraphicsOptimization.graphicsUpdateNotNeeded)
            {
                return;
            }
            
            if (inputCheckActionsIncoming.Count > 0)
            {
                inputCheckActions.AddRange(inputCheckActionsIncoming);
                inputCheckActionsIncoming.Clear();
            }

            if (inputCheckActions.Count == 0)
            {
                return;
            }
            
            lock (inputCheckActions)
            {
                // The list is rebuilt from the checks that returned true; false results and null
                // entries are dropped here.
                List<Func<bool>> toKeep = new List<Func<bool>>();

                foreach (Func<bool> action in inputCheckActions)
                {
                    if (action == null)
                    {
                        continue;
                    }

                    currentSuccess = action.Invoke();
                    
                    if (currentSuccess)
                    {
                        toKeep.Add(action);
                    }
                }
                
                inputCheckActions.Clear();

                foreach (Func<bool> func in toKeep)
                {
                    inputCheckActions.Add(func);
                }
            }
        }

        private void RemoveInputCheckAction(Func<bool> action)
        {
            StartCoroutine(RemoveInputCheckActionAtEndOfframe(action));
        }

        private IEnumerator RemoveInputCheckActionAtEndOfframe(Func<bool> action)
        {
            // Exec calls RemoveInputCheckAction while Update is enumerating inputCheckActions, and
            // StartCoroutine runs the body up to its first yield immediately, so this wait keeps
            // the Remove from changing the list mid-enumeration.
            yield return new WaitForEndOfFrame();
            
            lock (inputCheckActions)
            {
                // Matches by delegate equality; a check still waiting in the incoming list is not
                // found and stays.
                if (inputCheckActions.Contains(action))
                {
                    inputCheckActions.Remove(action);
                }
            }
        }

        public static void PressButtonWithKey(UnityEngine.UI.Button button, KeyControl key)
        {
            // Any click, by mouse or by the shortcut, unregisters the shortcut, so it fires at
            // most once per registration.
            button.onClick.AddListener(() =>
            {
                Instance.RemoveInputCheckAction(Exec);
            });
            
            inputCheckActionsIncoming.Add(Exec);
            return;

            bool Exec()
            {
                if (button == null)
                {
                    Instance.RemoveInputCheckAction(Exec);
                    return false;
                }

                if (key.wasPressedThisFrame)
                {
                    ErrorInformer.AddMessage($"Keyboard shortcut detected: {key}");
                    
                    button.onClick.Invoke();
                    Instance.RemoveInputCheckAction(Exec);
                }

                // Returning true keeps the check until the deferred removal runs at the end of the
                // frame.
                return true;
            }
        }
        
        public static void RunActionWithKey(Action action, KeyControl key)
        {
            inputCheckActionsIncoming.Add(Exec);
            return;

            bool Exec()
            {
                // A null action or key unregisters the check; otherwise it stays registered and
                // fires on every press.
                if (action == null || key == null)
                {
                    Instance.RemoveInputCheckAction(Exec);
                    return false;
                }
                
                if (key.wasPressedThisFrame)
                {
                    ErrorInformer.AddMessage($"Keyboard shortcut detected: {key}");
                    
                    action();
                }

                return true;
            }
        }

        public static void RunActionWithKeyCombination(Action action, List<KeyControl> keys)
        {
            inputCheckActionsIncoming.Add(Exec);
            return;

            bool Exec()
            {
                if (action == null || keys.Count == 0)
                {
                    Instance.RemoveInputCheckAction(Exec);
                    return false;
                }

                // Fires only when every key is held and at least one went down this frame: holding
                // Ctrl and Alt then pressing L fires once, and keeping all three held fires
                // nothing more. Press order does not matter.
                bool allKeysPressed = true;
                bool wasPressedThisFrame = false;
                    
                foreach (KeyControl key in keys)
                {
                    if (!key.IsPressed())
                    {
                        allKeysPressed = false;
                        break;
                    }
                }
                    
                foreach (KeyControl key in keys)
                {
                    if (key.wasPressedThisFrame)
                    {
                        wasPressedThisFrame = true;
                        break;
                    }
                }
                    
                if (allKeysPressed && wasPressedThisFrame)
                {
                    ErrorInformer.AddMessage($"Keyboard shortcut detected: {string.Join(" + ", keys.ConvertAll(key => key.ToString()))}");
                        
                    action();
                }

                return true;
            }
        }
    }
}
