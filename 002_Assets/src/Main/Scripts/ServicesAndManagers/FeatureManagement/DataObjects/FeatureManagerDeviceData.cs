/*
 * Names the features tied to one device type: its presence, LED support, idle LED support and
 * static LED support; a static value of None skips static tracking.
 */
using System;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace ServicesAndManagers.FeatureManagement.DataObjects
{
	[Serializable]
	public class FeatureManagerDeviceData
	{
		[SerializeField]
		public RaceHubFeatureType device;
		[SerializeField]
		public RaceHubFeatureType deviceLEDSupported;
		[SerializeField]
		public RaceHubFeatureType deviceLEDIdleSupported;
		[SerializeField]
		public RaceHubFeatureType deviceLEDStaticSupported;
	}
}
