/*
 * PCB encoder part that links its input mapping to the HID mappings for turning minus and plus.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace PcbToGameObject
{
	[Serializable]
	public class PcbComponentEncoder : PcbComponent
	{
		public SimDeviceInputMapping InputMapping;
		public HIDInputMapping HidInputMappingMinus;
		public HIDInputMapping HidInputMappingPlus;

		public override string GetVisualizationText()
		{
			// Gives three lines, for example "Encoder 2", "Minus: 5" and "Plus: 6".
			return $"Encoder {InputMapping.Index}\n" +
			       $"Minus: {HidInputMappingMinus.Index}\n" +
			       $"Plus: {HidInputMappingPlus.Index}";
		}
	}
}
