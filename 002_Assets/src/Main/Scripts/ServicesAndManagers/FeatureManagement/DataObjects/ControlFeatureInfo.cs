/*
 * Pairs one feature type with whether it is enabled; the handler fills in enabled from the feature
 * service.
 */
using System;
using MyBox;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace ServicesAndManagers.FeatureManagement.DataObjects
{
	[Serializable]
	public class ControlFeatureInfo
	{
		[SearchableEnum]
		public RaceHubFeatureType feature;
		public bool enabled;

		public ControlFeatureInfo(RaceHubFeatureType featureNew)
		{
			feature = featureNew;
		}
	}
}
