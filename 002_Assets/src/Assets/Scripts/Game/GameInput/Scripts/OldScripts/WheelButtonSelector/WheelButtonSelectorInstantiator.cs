/*
 * Picks and instantiates the selector prefab that matches a device's class, manufacturer, wheel
 * type and display flag, and keeps the instance as the current selector. Instantiating destroys
 * existing children first and raises a flag. LateUpdate consumes that flag to run the registered
 * changed actions once, after the frame's updates. In the editor or a debug build, a test device
 * set in the inspector can be instantiated on enable.
 */
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using System;
using System.Collections.Generic;
using Unity.IO.Archive;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.UI;

namespace UI.WheelButtonSelector
{
    public class WheelButtonSelectorInstantiator : MonoBehaviour
    {
        /// <summary>
        /// Only used in the editor or debug builds, together with the test device fields below.
        /// </summary>
        [SerializeField] bool testDeviceInDevMode;
        [SerializeField] SimDeviceClass testDeviceClass;
        [SerializeField] SimDeviceManufacturer testManufacturer;
        [SerializeField] SimDeviceWheelType testWheelType;
        [SerializeField] bool testDeviceHasDisplay;

        /// <summary>
        /// Checked in array order; the first compatible variant is used.
        /// </summary>
        [SerializeField] WheelButtonSelectorVariant[] wheelButtonSelectorVariants;

        WheelButtonSelectorHandler currentWheelButtonSelectorHandler;

        List<Action> selectorChangedActions = new List<Action>();
        /// <summary>
        /// Raised by instantiation and cleared in LateUpdate, so several instantiations in one
        /// frame fire the changed actions once.
        /// </summary>
        bool selectorChanged;

        void OnEnable()
        {
            if (testDeviceInDevMode)
            {
                if (Application.isEditor || Debug.isDebugBuild) { TestScenario(); }
            }
        }

        void LateUpdate()
        {
            if (selectorChanged) 
            { 
                WheelButtonSelectorChangedActions();
                selectorChanged = false;
            }
        }

        void WheelButtonSelectorChangedActions()
        {
            foreach (var action in selectorChangedActions)
            {
                action.Invoke();
            }
        }

        public WheelButtonSelectorHandler InstantiateWheelButtonSelector(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType simDeviceWheelType, bool deviceHasDisplay)
        {
            // Destroy takes effect at the end of the frame, so the old selector objects still
            // exist during the rest of this frame.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }

            foreach (var variant in wheelButtonSelectorVariants)
            {
                // All four device properties must match one variant exactly; with duplicate
                // matches, only the earliest in the array is used.
                if (variant.CheckCompatibility(deviceClass, deviceManufacturer, simDeviceWheelType, deviceHasDisplay))
                {
                    var selector = Instantiate(variant.GetWheelButtonObject(), this.gameObject.transform).GetComponent<WheelButtonSelectorHandler>();
                    currentWheelButtonSelectorHandler = selector;
                    selectorChanged = true;
                    return selector;
                }
            }

            // Null when no variant matches; changed actions are not scheduled in that case.
            return null;
        }

        public void AddWheelButtonSelectorChangedAction(Action action)
        {
            selectorChangedActions.Add(action);
        }

        public WheelButtonSelectorHandler GetCurrentWheelButtonSelector()
        {
            // Uses Unity's null comparison, so a destroyed selector also counts as missing here.
            if(currentWheelButtonSelectorHandler == null)
            {
                ErrorInformer.AddErrorMessage("Tried to get current wheel button selector. But there isn't one. returning null");
                return null;
            }
            return currentWheelButtonSelectorHandler;
        }

        void TestScenario()
        {
            InstantiateWheelButtonSelector(testDeviceClass, testManufacturer, testWheelType, testDeviceHasDisplay);
        }

        /// <summary>
        /// True once a selector has been instantiated and its object has not been destroyed.
        /// </summary>
        public bool Ready()
        {
            return currentWheelButtonSelectorHandler != null;
        }
    }

    [Serializable]
    public class WheelButtonSelectorVariant
    {
        [SerializeField] GameObject WheelButtonVariant;
        [SerializeField] SimDeviceClass wheelClass;
        [SerializeField] SimDeviceManufacturer manufacturer;
        [SerializeField] SimDeviceWheelType wheelType;
        [SerializeField] bool hasDisplay;

        public GameObject GetWheelButtonObject()
        {
            return WheelButtonVariant;
        }

        /// <summary>
        /// Matches only when every one of the four fields is equal; there is no wildcard value.
        /// </summary>
        public bool CheckCompatibility(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType deviceWheelType, bool deviceHasDisplay)
        {
            if (deviceClass == wheelClass && deviceManufacturer == manufacturer && deviceWheelType == wheelType && deviceHasDisplay == hasDisplay)
            {
                return true;
            }
            return false;
        }
    }
}
