/*
 * PCB part that is a display, adding its visual mapping, display index and resolution.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace PcbToGameObject
{
	[Serializable]
	public class PcbComponentDisplay : PcbComponent
	{
		public SimDeviceVisualMapping visualMapping;
		public int displayIndex;
		public Vector2Int resolution;
	}
}
