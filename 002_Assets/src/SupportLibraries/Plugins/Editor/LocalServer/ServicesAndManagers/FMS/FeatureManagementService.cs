/*
 * Keeps an on/off flag for each RaceHubFeatureType value in a static dictionary that starts all
 * false and is mirrored into a serialized list for viewing. Setter calls only queue closures.
 * LateUpdate runs the queue once the dictionary is filled, and FeatureChangedEvent fires only when
 * a value really changes. Callers can read a flag directly, or pass a callback that waits until
 * the instance exists and has run Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace ServicesAndManagers {
    public class FeatureManagementService : SingletonMonoBehaviour<FeatureManagementService> {
        [SerializeField]
        [MyBox.ReadOnly]
        private List<SerializableKeyValuePair<RaceHubFeatureType, bool>> raceHubFeaturesLive = new();

        /// <summary>
        /// Static, so one state is shared by every instance. It is refilled in Awake, so each enum
        /// value has a key. Before that it is empty, and the indexer in GetSetting throws.
        /// </summary>
        private static readonly Dictionary<RaceHubFeatureType, bool> _dictionary = new();

        /// <summary>
        /// Set only after the dictionary is filled. GetSettingWithAction uses it to tell whether
        /// the callback can run at once.
        /// </summary>
        private bool awake;


        private void Awake() {
            _dictionary.Clear();

            foreach (RaceHubFeatureType item in Enum.GetValues(typeof(RaceHubFeatureType))) {
                _dictionary.Add(item, false);
                UpdateLiveDebugView(item, _dictionary[item]);
            }

            awake = true;
        }

        public static event EventHandler<KeyValuePair<RaceHubFeatureType, bool>> FeatureChangedEvent;

        private void LateUpdate() {
            // The queued closures index _dictionary, so they wait until it is filled. The new list
            // is moved out and cleared before running, so closures queued during the run go to the
            // next frame.
            if (_setSettingsDeferredActionsNew.Count > 0 && !_dictionary.IsNullOrEmpty()) {
                _setSettingsDeferredActions.AddRange(_setSettingsDeferredActionsNew);
                _setSettingsDeferredActionsNew.Clear();
                _setSettingsDeferredActions.ForEach(action => action());
                _setSettingsDeferredActions.Clear();
            }
        }

        private static List<Action> _setSettingsDeferredActionsNew = new();
        private static List<Action> _setSettingsDeferredActions = new();

        private static void SetSetting(RaceHubFeatureType setting, bool value) {
            // Reads the old value when run, not when queued, so sets in one frame apply in order.
            // For example, enable then disable gives false to true, then back to false, with two
            // events.
            _setSettingsDeferredActionsNew.Add(() => {
                bool oldValue = _dictionary[setting];

                // Refreshes the view even when the value is unchanged.
                if (DebugManager.IsDebugging || Application.isEditor) {
                    UpdateLiveDebugView(setting, value);
                }

                if (oldValue == value) {
                    return;
                }

                _dictionary[setting] = value;

                Race_Hub_Scripts.Services.ErrorInformer.AddMessage("Feature changed: " + setting + " to " + value);
                Instance.OnFeatureChangedEvent(new KeyValuePair<RaceHubFeatureType, bool>(setting, value));
            });
        }

        /// <summary>
        /// Searches the list in order and overwrites any match. It appends a new entry only if none
        /// matched.
        /// </summary>
        private static void UpdateLiveDebugView(RaceHubFeatureType setting, bool value) {
            bool contains = false;

            foreach (SerializableKeyValuePair<RaceHubFeatureType, bool> serializableKeyValuePair in Instance.raceHubFeaturesLive) {
                if (serializableKeyValuePair.Key == setting) {
                    serializableKeyValuePair.Value = value;
                    contains = true;
                }
            }

            if (!contains) {
                Instance.raceHubFeaturesLive.Add(new SerializableKeyValuePair<RaceHubFeatureType, bool>(setting, value));
            }
        }

        public static void SetFeatureEnabled(RaceHubFeatureType setting) {
            SetSetting(setting, true);
        }

        public static void SetFeatureDisabled(RaceHubFeatureType setting) {
            SetSetting(setting, false);
        }

        public static void SetFeatureState(RaceHubFeatureType setting, bool state) {
            SetSetting(setting, state);
        }

        public static bool GetSetting(RaceHubFeatureType setting) {
            return _dictionary[setting];
        }

        public static void GetSettingWithAction(RaceHubFeatureType setting, Action<RaceHubFeatureType, bool> action) {
            if (Instance && Instance.awake) {
                // Ready now, so it does not wait for a coroutine.
                RunActionWhenInstanceExists(() => {
                    action(setting, _dictionary[setting]);
                });
            }
            else {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_RunActionWhenInstanceExistsAndAwake(setting, action));
            }
        }

        private static IEnumerator CO_RunActionWhenInstanceExistsAndAwake(RaceHubFeatureType setting, Action<RaceHubFeatureType, bool> action) {
            // Checks again every frame until Instance is set and its Awake has finished.
            yield return new WaitUntil(() => Instance && Instance.awake);

            RunActionWhenInstanceExists(() => {
                action(setting, _dictionary[setting]);
            });
        }

        protected virtual void OnFeatureChangedEvent(KeyValuePair<RaceHubFeatureType, bool> e) {
            // The sender is the instance that raised the event.
            FeatureChangedEvent?.Invoke(this, e);
        }
    }
}
