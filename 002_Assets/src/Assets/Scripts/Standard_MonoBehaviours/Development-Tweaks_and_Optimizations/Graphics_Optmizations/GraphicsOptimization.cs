using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MyBox;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UI;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Video;

namespace Optimization
{
    /// <summary>
    /// Keeps heavy graphics objects, the UI canvas and video running only while the window has
    /// focus. Focus requests are recorded by OnFocus and applied later in Update.
    /// </summary>
    public class GraphicsOptimization : SingletonMonoBehaviour<GraphicsOptimization>
    {
        public List<Action> onFocusLossActions = new List<Action>(); //Runs afer all Focus Lost actions run
        public bool enableInEditor = true; //Objects won't be disabled in the Editor so the camera is visible

        [SerializeField]
        private Canvas uiTransform;                                  //Used to disable the UI while not visible (without disabling the entire canvas)
        [SerializeField]
        private int coresToUse = 1;  
        [SerializeField]
        private List<GameObject> optimizationDisabledWarnings;       //Needed to disable these warnings when toggling optimizations on and off

        //Public
        public FPSTarget fpsTargetScript;               //this is set in the editor, and required for normal functioning!
        public GameObject[] objectsToDisable;           //Heavy graphical objects that can be disabled when not visible, while keeping camera intact!

        public VideoPlayer videoPlayer;                 //The videoPlayer to pause if not visible (due to focus loss). Note: Videos playing on the main thread WILL slow the game down significantly!
        public GameObject inactiveFade;                 //The inactive fade that appears when player loses window focus

        //private
        private List<Action<bool>> focusChangeActions = new List<Action<bool>>();   //Actions that run when focus changes (and animations should pause for saved performance etc...)
        private bool currentlyEnabling;                 //if true, onFocus method (which runs on Update) will not run the focus changes until the graphics mode change has completed
        private Coroutine inactiveFadeDisableCoroutine; //The currently running disable coroutine, so it can be stopped

        public static bool graphicsUpdateNotNeeded = false; //Mostly depricated setting...
        public static bool forceOffscreenMode;              //if true, regardless of focus state, offscreen mode will return. (useful for when the goggles are off)

        private bool newFocus = false;                      //set to true if the onFocus() method has been triggered on the frame (i.e. OnFocus changed)
        private bool focusDesired;                          //if focus is switching, and has the lowImpact graphics mode switch cooldown, this ensures the switch eventually happens

        public static bool currentFocus;                    //if the user CURRENTLY interactible (and taking in full graphics impact)

        public static bool disableOptimization = false;

        // Use this for initialization
        void Start()
        {
            // This only affects the 3D camera if this instance ID is in the camera's subscriber
            // list.
            StartCoroutine(Initial3DCameraDisableCheckThread());

            //Chances are we don't need this anymore, but this is here for anything that may need it since we don't yet know why they need it...
            inactiveFade.SetActive(false);

            //Called once to ensure correct initial state of the objects
            OnFocus(RaceHubWindowHandler.CheckIfTopWindow(), true);

            StartCoroutine(UpdateFrameManually());


            disableOptimization = SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableOptimizations);
            
            foreach (var obj in optimizationDisabledWarnings)
            {
                obj.SetActive(disableOptimization);
            }
            
            // Pressing R, H and O together toggles the optimizations.
            List<KeyControl> keyControls = new List<KeyControl>();
            
            //Modify the key controls as needed
            keyControls = new List<KeyControl>
            {
                UnityEngine.InputSystem.Keyboard.current.rKey,
                UnityEngine.InputSystem.Keyboard.current.hKey,
                UnityEngine.InputSystem.Keyboard.current.oKey,
            };

            KeyboardShortcutManager.RunActionWithKeyCombination(() =>
            {
                // Release builds can only turn optimizations back on, never off.
                if (SingletonMonoBehaviour<GetSWVersion>.Instance.versionType == SWVersionType.RELEASE)
                {
                    disableOptimization = false;
                    ErrorInformer.AddMessage("Enabling optimizations!");
                }
                else
                {
                    disableOptimization = !disableOptimization;
                    ErrorInformer.AddMessage(disableOptimization ? "Disabling optimizations!" : "Enabling optimizations!");
                }

                // The choice is saved, so the next Start reads it back.
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.DisableOptimizations, disableOptimization);


                foreach (var obj in optimizationDisabledWarnings)
                {
                    if (optimizationDisabledWarnings != null)
                    {
                        obj.SetActive(disableOptimization);
                    }
                }
            }, keyControls);
        }
        
        void Update()
        {
            //If the FPS Target script allows us to change
            if(newFocus && SingletonMonoBehaviour<FPSTarget>.Instance.graphicsModeChangeNotAllowedTime <= 0)
            {
                // A request stays pending while FPSTarget's cooldown is above zero. Only the
                // latest focusDesired is applied, so rapid toggles collapse into one FocusChange.
                newFocus = false;
                FocusChange(focusDesired);
            }
            
            OnFocus(RaceHubWindowHandler.CheckIfTopWindow());
        }

        //Called enough to detect focus changes with alt+tab and not cause performance issues.
        //If focus change is detected, puts in place the handling that unloads/reloads necessary objects after a 0.1 second timer
        private void OnFocus(bool hasFocus, bool force = false)
        {
            //Skip checking focus repeatedly
            if(hasFocus == focusDesired && !force)
            {
                // Start passes force so the initial state is applied even when focus equals
                // focusDesired's default of false.
                return;
            }

            if (disableOptimization)
            {
                hasFocus = true;
            }
            
            //Indicate a new focus request
            newFocus = true;
            // This always holds the most recent request, so a pending request that has not yet
            // been applied is overwritten.
            focusDesired = hasFocus;


            if (focusDesired)
            {
                // Regaining focus cancels forced offscreen mode.
                forceOffscreenMode = false;
            }
        }

        /// <summary>
        /// Applies a focus request: it sets the graphics mode, toggles objects, video and UI, and
        /// notifies listeners.
        /// </summary>
        private void FocusChange(bool hasFocus)
        {
            //We don't want to disable objects in the editor
            if(UnityEngine.Debug.isDebugBuild || disableOptimization)
            {
                // Debug builds and disabled optimizations always take the focused branch, so
                // objects are never turned off there.
                hasFocus = true;
            }

            // Forced offscreen mode also enters this branch. Objects are re-enabled, but the
            // graphics mode becomes offscreen.
            if(hasFocus || forceOffscreenMode)
            {
                //Clear the empty frame trick item
                currentlyEnabling = true;
                // A pending disable would otherwise turn objects off again after EnableObjects
                // runs.
                if (inactiveFadeDisableCoroutine != null)
                {
                    StopCoroutine(inactiveFadeDisableCoroutine);
                    inactiveFadeDisableCoroutine = null;
                }


                if (forceOffscreenMode)
                {
                    //Going into/staying in Offscreen mode (must be Offscreen)
                    fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.offscreen);
                }
                else
                {
                    //Going into normal mode (must be Normal)
                    fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.normal);
                }

                //Fade in/out both will call onFocus methods that exist on other objects (vrSettingsUI)
                EnableObjects();

                VideoPlayerUtil.instance.VideoPlay();

                //Fade in out ensures there are no graphical issues as things turn back on
                StartCoroutine(InactiveFadeEnable1Frame());

                //Indicates that the user has the ability to interact with the game
                currentFocus = true;
                // Listeners run after currentFocus is set, so they see true.
                ActionUtil.RunActionListWithArguments(focusChangeActions, true);
            }
            else
            {
                //Should be either Offscreen or LowImpact
                fpsTargetScript.UpdateDesiredGraphicsMode(GraphicsMode.lowImpact);

                //Pause video stream
                VideoPlayerUtil.instance.VideoPause();

                //Fade out to ensure no graphical issues have anywhere to appear
                //This also calls onFocus methods of vrSettingsUI
                inactiveFadeDisableCoroutine = StartCoroutine(InactiveFadeDisable1Frame());

                //Indicates that they do not have the ability to interact with the game
                currentFocus = false;

                // Listeners run before the disable coroutine reaches end of frame, so the objects
                // are still active at this point. onFocusLossActions run after these listeners.
                ActionUtil.RunActionListWithArguments(focusChangeActions, false);


                //Run any actions that are required to run after a focus loss
                if(onFocusLossActions.NotNullOrEmpty())
                {
                    // Null entries are skipped.
                    foreach (var action in onFocusLossActions)
                    {
                        action?.Invoke();
                    }
                }
            }
        }

        //Called by WindowFocusHandling from RaceWindowHandling
        public static void OnFocusExternal(bool hasFocus)
        {
            if (disableOptimization)
            {
                hasFocus = true;
            }
            
            // In the editor, the external signal is ignored unless enableInEditor is set.
            if(!Application.isEditor || SingletonMonoBehaviour<GraphicsOptimization>.Instance.enableInEditor)
            {
                SingletonMonoBehaviour<GraphicsOptimization>.Instance.OnFocus(hasFocus);
            }
        }

        //Called for actions that will occur only when the game is losing the focus state upon its return (Should be more reliable)
        public static void AddFocusChangeAction(Action<bool> action)
        {
            // Duplicates are not filtered, so a delegate added twice runs twice. All these static
            // helpers need Instance to exist.
            Instance.focusChangeActions.Add(action);
        }

        //Called for actions that will occur only when the game is losing the focus state upon its return (Should be more reliable)
        public static void AddFocusLossAction(Action action)
        {
            Instance.onFocusLossActions.Add(action);
        }

        public static void RemoveFocusLossAction(Action action)
        {
            // List.Remove drops only the first matching entry.
            Instance.onFocusLossActions.Remove(action);
        }

        //Updates the frames to allow for the correct renders to take place when lost
        //Note: Done on a coroutine to ensure it does not impact performance much due to the expensive operations required within
        IEnumerator UpdateFrameManually()
        {
            // The editor never runs the refresh loop.
            if (Application.isEditor)
            {
                yield break;
            }

            while (true)
            {
                // Once per second while unfocused, this briefly re-enables the UI canvas and then
                // starts the fade-disable again, refreshing what is shown without leaving things
                // on.
                yield return new WaitForSeconds(1f);

                //if it does not have focus, run the thread
                if (!Application.isFocused)
                {
                    //Because the runner for focus is not run efficiently, we disable the trigger management
                    if (!currentlyEnabling)
                    {
                        StartCoroutine(InactiveFadeEnable1Frame());
                        yield return new WaitForEndOfFrame();
                        // The handle is stored so that a focus gain can stop this disable.
                        inactiveFadeDisableCoroutine = StartCoroutine(InactiveFadeDisable1Frame());
                    }
                }
            }
        }

        //Eanble all optimization objects
        private void EnableObjects()
        {
            foreach (GameObject tempObject in objectsToDisable)
            {
                //Disable camera
                tempObject.SetActive(true);
            }
        }

        //Disable all optimization objects
        private void DisableObjects()
        {
            foreach (GameObject tempObject in objectsToDisable)
            {
                //Disable camera
                tempObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pins the process to the highest-numbered coresToUse logical cores.
        /// </summary>
        private void SetupCPUAffinity()
        {
            if (Application.isEditor)
            {
                return;
            }

            int logicalCoreCount = Environment.ProcessorCount;
            // The mask is built for at most 64 cores.
            if (logicalCoreCount > 64)
            {
                logicalCoreCount = 64;
            }
            // At least one core must stay outside the mask, and coresToUse must be at least 1.
            // With 4 cores, coresToUse may be 1 to 3.
            if (logicalCoreCount < (coresToUse + 1) || coresToUse < 1)
            {
                return;
            }

            int affinity = 0;
            for (int i = 0; i < coresToUse; ++i)
            {
                // With 8 cores and coresToUse 2, this gives 2^7 + 2^6 = 192, which selects cores 7
                // and 6.
                affinity += Mathf.RoundToInt(Mathf.Pow(2, (logicalCoreCount - i - 1)));
            }

            Process.GetCurrentProcess().ProcessorAffinity = affinity;
        }
        
        /// <summary>
        /// Camera disabled after a full immediate empty frame for ease of transition, and does not cause RenderTexture
        /// </summary>
        /// <returns></returns>
        private IEnumerator InactiveFadeDisable1Frame()
        {
            if (disableOptimization)
            {
                yield break;
            }
            
            //Ensure we're not changing configurations
            if (currentlyEnabling)
            {
                // An enable in progress wins over a disable.
                yield break;
            }

            // The fade covers one full frame before the UI and objects switch off.
            inactiveFade.SetActive(true);
            yield return new WaitForEndOfFrame();
            inactiveFade.SetActive(false);
            // Only the Canvas component is disabled. Its GameObject stays active.
            uiTransform.enabled = false;

            DisableObjects();
        }

        private IEnumerator InactiveFadeEnable1Frame()
        {
            if (disableOptimization)
            {
                yield break;
            }
            
            //Ensure we have reenabled the camera before trying to enable it (or will cause a crash)
            //Not using ResetCamera anymore because we want to clear the empty frame
            yield return new WaitForEndOfFrame();
            inactiveFade.SetActive(false);
            uiTransform.enabled = true;
            // currentlyEnabling is cleared only here, which lets later disables run again.
            currentlyEnabling = false;
        }

        //Don't call unless absolutely necessary
        private IEnumerator Initial3DCameraDisableCheckThread()
        {
            //Prevent overlapping onEnable calls
            yield return new WaitForEndOfFrame();
            RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
        }
    }
}
