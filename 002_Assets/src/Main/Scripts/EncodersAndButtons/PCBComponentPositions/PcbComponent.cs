/*
 * Base scene component for a PCB part that carries its bomObject; subclasses override the label
 * text and label offset, which default to empty and zero.
 */
using System;
using Race_Hub_Scripts.Services.CsvService;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace PcbToGameObject
{
	[Serializable]
	public class PcbComponent : MonoBehaviour
	{
		public BomObject bomObject;

		public virtual string GetVisualizationText()
		{
			return String.Empty;
		}
		
		public virtual Vector3 GetVisualizationPositionOffset()
		{
			return Vector3.zero;
		}
	}
}
