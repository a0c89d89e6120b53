/*
 * Holds global run-mode flags and a keyboard toggle for developer mode. Awake sets IsDebugging and
 * IsEditor from the build and editor state, or clears both when makeEditorActAsBuild is on in the
 * editor. It then sets the DevMode feature from them and registers Ctrl+Alt+D. That shortcut turns
 * DevMode off when it is on; otherwise it asks for a password in a dialog and enables debugging
 * only if the hash of the entered text equals debugHash.
 */
using System;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Race_Hub_Scripts.MelteNo.XML;

namespace ServicesAndManagers
{
    public class DebugManager : SingletonMonoBehaviour<DebugManager>
    {
        /// <summary>
        /// Static so code such as AzureConnectionManager and ApplicationQuitManager can read or
        /// change them without the instance.
        /// </summary>
        public static bool IsDebugging;
        public static bool IsEditor;
        public static bool IsPlaying;
        public static bool IsPaused;

        public UnityEngine.UI.Button debugButton1;
        public List<Action> debugButton1Actions = new List<Action>();
        /// <summary>
        /// Lets the editor take the build paths that check IsDebugging or IsEditor.
        /// </summary>
        [SerializeField] private bool makeEditorActAsBuild;

        /// <summary>
        /// Compared with string.GetHashCode of the entered password.
        /// </summary>
        private int debugHash = 620493363;

        private void Awake()
        {
            if (makeEditorActAsBuild && Application.isEditor)
            {
                IsDebugging = false;
                IsEditor = false;
            }
            else
            {
                IsDebugging = Debug.isDebugBuild;
                IsEditor = Application.isEditor;
            }

            IsPlaying = Application.isPlaying;

            // DevMode starts on in debug builds and in the editor unless makeEditorActAsBuild is
            // set.
            FeatureManagementService.SetFeatureState(RaceHubFeatureType.DevMode, IsDebugging || IsEditor);
            
            SetupKeyboardShortcuts();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            IsPaused = pauseStatus;
        }

        public static void OnQuit()
        {
            // Called by ApplicationQuitManager near the end of its shutdown.
            IsPlaying = false;
        }

        private void SubscribeToButtons()
        {
            debugButton1.onClick.AddListener(() =>
            {
                foreach (Action action in debugButton1Actions)
                {
                    action.Invoke();
                }
            });
        }

        /// <summary>
        /// Requires the singleton instance to exist.
        /// </summary>
        public static void AddDebugButton1Action(Action action)
        {
            Instance.debugButton1Actions.Add(action);
        }

        /// <summary>
        /// Setup a keyboard shortcut to enable debugging
        /// </summary>
        private void SetupKeyboardShortcuts()
        {
            // Only the left Ctrl and Alt keys form the combination.
            List<KeyControl> debugKeyCombination = new List<KeyControl>()
            {
                UnityEngine.InputSystem.Keyboard.current.leftCtrlKey,
                UnityEngine.InputSystem.Keyboard.current.leftAltKey,
                UnityEngine.InputSystem.Keyboard.current.dKey,
            };
            
            KeyboardShortcutManager.RunActionWithKeyCombination(() =>
            {
                // Turning DevMode off also clears IsDebugging but leaves IsEditor unchanged.
                if (FeatureManagementService.GetSetting(RaceHubFeatureType.DevMode))
                {
                    FeatureManagementService.SetFeatureState(RaceHubFeatureType.DevMode, false);
                    IsDebugging = false;
                    return;
                }
                
                DialogBoxHandler.SpawnTextEnterDialog(
                    "Please enter debug password",
                    value =>
                    {
                        // A wrong entry only shows a message; the shortcut has to be pressed again
                        // to retry.
                        if (value.GetHashCode().Equals(debugHash))
                        {
                            IsDebugging = true;
                            FeatureManagementService.SetFeatureState(RaceHubFeatureType.DevMode, true);
                        }
                        else
                        {
                            DialogBoxHandler.SpawnConfirmationDialog("Incorrect Password", "Please try again.", "Ok");
                        }
                    },
                    "",
                    null,
                    0,
                    TMP_InputField.ContentType.Password,
                    DialogBoxQueuePriority.Default);
            }, debugKeyCombination);
        }
    }
}
