/*
 * Scene singleton that holds the device feature manager set in the inspector and calls its Init at
 * Start, which runs its init actions.
 */
using MyBox;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers.FeatureManagement.DataObjects;
using UnityEngine;

namespace ServicesAndManagers.FeatureManagement
{
	public class FeatureManagerHandler : SingletonMonoBehaviour<FeatureManagerHandler>
	{
		[SerializeField]
		private FeatureManagerDeviceAdded featureManagerDeviceAdded;

		private void Start()
		{
			featureManagerDeviceAdded.Init();
		}
	}
}
