/*
 * Base for feature managers that holds serialized key and feature pairs and a list of init
 * actions. Init marks the manager ready and runs every stored action, while an action added later
 * runs at once and is also stored.
 */
using System;
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo;
using UnityEngine;

namespace ServicesAndManagers.FeatureManagement
{
	[Serializable]
	public class FeatureManager<T, K>
		where T : Enum
	{
		[SerializeField]
		protected List<SerializableKeyValuePair<K, T>> featureTypePair = new List<SerializableKeyValuePair<K, T>>();

		private bool initialized;
		
		private List<Action> InitActions = new List<Action>();
		public void AddInitAction(Action action)
		{
			if (initialized)
			{
				action.Invoke();
			}

			InitActions.Add(action);
		}
		
		public void Init()
		{
			initialized = true;

			foreach (var initAction in InitActions)
			{
				initAction.Invoke();
			}
		}
	}
}
