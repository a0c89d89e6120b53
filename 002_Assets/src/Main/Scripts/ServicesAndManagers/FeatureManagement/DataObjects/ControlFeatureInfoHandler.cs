/*
 * Combines the on/off states of a list of features into one flag and tells registered listeners
 * whenever it may have changed. Each instance subscribes to the feature service's change event
 * when it is constructed. On each change it copies the new state into the matching entries and
 * reruns the listeners with the combined flag.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace ServicesAndManagers.FeatureManagement.DataObjects
{
	[Serializable]
	public class ControlFeatureInfoHandler
	{
		/// <summary>
		/// When false, one enabled feature is enough; when true, every listed feature must be
		/// enabled.
		/// </summary>
		[SerializeField]
		private bool requireAllFeaturesToEnable;
		[SerializeField]
		private List<ControlFeatureInfo> featureTypes = new List<ControlFeatureInfo>();

		private ActionListWithT<bool> _featureSetupChangedActions = new ActionListWithT<bool>();

		public ControlFeatureInfoHandler()
		{
			FeatureManagementService.FeatureChangedEvent += SetupChanged;
		}

		private void SetupChanged(object sender, KeyValuePair<RaceHubFeatureType, bool> e)
		{
			foreach (var controlFeatureInfo in featureTypes)
			{
				if (e.Key == controlFeatureInfo.feature)
				{
					controlFeatureInfo.enabled = e.Value;
				}
			}
			
			RunFeatureSetupChangedActions();
		}

		public bool GetFeatureEnabledState()
		{
			// An empty list sets no condition and counts as enabled.
			if (featureTypes.Count == 0)
			{
				return true;
			}

			var enabled = false;
			var enabledCount = 0;
			foreach (var featureType in featureTypes)
			{
				if (featureType.enabled)
				{
					if (requireAllFeaturesToEnable)
					{
						// With three features of which two are enabled, the count ends at 2, never
						// equals 3, and the result stays false.
						enabledCount += 1;
						if (enabledCount != featureTypes.Count)
						{
							continue;
						}
						enabled = true;
						break;
					}
					else
					{
						enabled = true;
						break;
					}
				}
			}

			return enabled;
		}

		private void RunFeatureSetupChangedActions()
		{
			_featureSetupChangedActions.RunActions(GetFeatureEnabledState());
		}

		public void AddFeatureSetupChangedAction(Action<bool> action)
		{
			_featureSetupChangedActions.AddAction(action);
			// A new listener is called at once with the current state, without waiting for the
			// next change.
			action.Invoke(GetFeatureEnabledState());
		}

		public void RemoveFeatureSetupChangedAction(Action<bool> action)
		{
			_featureSetupChangedActions.RemoveAction(action);
		}

		public void SetInfosAndRequiredAllFeaturesToEnable(List<ControlFeatureInfo> infos, bool requireAllFeaturesToEnable)
		{
			// Both setters get false so that the listeners run once, after both values are in
			// place.
			SetInfos(infos, false);
			SetRequireAllFeaturesToEnable(requireAllFeaturesToEnable, false);
			
			RunFeatureSetupChangedActions();
		}
		
		public void SetRequireAllFeaturesToEnable(bool state, bool runAction = true)
		{
			// An unchanged value returns early without running the listeners.
			if (state == requireAllFeaturesToEnable) return;
			requireAllFeaturesToEnable = state;
			if (runAction)
			{
				RunFeatureSetupChangedActions();
			}
		}
		
		public void SetInfos(List<ControlFeatureInfo> infos, bool runAction = true)
		{
			// The passed list is kept by reference, not copied, and each entry's enabled flag is
			// refreshed from the service.
			featureTypes = infos;
			foreach (var controlFeatureInfo in featureTypes)
			{
				controlFeatureInfo.enabled = FeatureManagementService.GetSetting(controlFeatureInfo.feature);
				if (runAction)
				{
					// Because this runs inside the loop, listeners run once per entry, and not at
					// all for an empty list.
					RunFeatureSetupChangedActions();
				}
			}
		}

		public void AddInfo(ControlFeatureInfo info)
		{
			var found = false;
			foreach (var controlFeatureInfo in featureTypes)
			{
				if (info.feature == controlFeatureInfo.feature)
				{
					found = true;
					break;
				}
			}
			
			// A feature that is already in the list is ignored, and the listeners do not run.
			if(!found)
			{
				featureTypes.Add(info);
				info.enabled = FeatureManagementService.GetSetting(info.feature);
				RunFeatureSetupChangedActions();
			}
		}

		public List<ControlFeatureInfo> GetFeatureTypes()
		{
			return featureTypes;
		}
	}
}
