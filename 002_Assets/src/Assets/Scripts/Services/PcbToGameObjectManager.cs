/*
 * Editor tool that turns a device's PCB bill-of-materials data into scene objects and labels.
 * CreateGameObjects rebuilds the generated children from PcbCsvTranslator's BOM list for the
 * selected wheel or pedal hardware id. It places one prefab per entry, numbers LEDs from zero,
 * then appends the hand-placed components. FillComponentLists re-collects generated and manual
 * components and passes the active ones to ReflectionUtil. CreateTextsForInputs uses that list to
 * place a text label next to every component that exposes an InputMapping field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using PcbToGameObject;
using Race_Hub_Scripts.Services.CsvService;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Utils;
using TMPro;
using UnityEngine;

namespace ServicesAndManagers
{
	public class PcbToGameObjectManager : MonoBehaviour
	{
		/// <summary>
		/// Inspector pair mapping a BOM item type to the prefab built for it. When several entries
		/// share a type, the first one is used.
		/// </summary>
		[Serializable]
		public class GameObjectAndBomObjectType
		{
			public GameObject          gameObject;
			public BomObjectItemType   itemType;
		}

		public SimDeviceType deviceType;
		
		/// <summary>
		/// Shown in the inspector only when deviceType matches. CreateGameObjects reads the id for
		/// the selected type and ignores the other.
		/// </summary>
		[ConditionalField(nameof(deviceType), false, SimDeviceType.SteeringWheel)]public RenroTorWheelHardwareId steeringWheelHardwareId;
		[ConditionalField(nameof(deviceType), false, SimDeviceType.Pedal)]public RenroTorPedalHardwareId pedalHardwareId;
		public Vector3 deviceSizemm;
		
		/// <summary>
		/// Added to every BOM coordinate before placement, and it changes the BomObject instances
		/// themselves.
		/// </summary>
		public Vector2 Offset;
		
		public GameObject generatedObjectsParent;
		public GameObject manualObjectsParent;
		public List<GameObjectAndBomObjectType> BomObjectPrefabs;
		public GameObject TextBaseGameObject;
		public GameObject TextContainerGameObject;

		public List<PcbComponent> components = new List<PcbComponent>();

		public List<PcbComponentLED>          ComponentsLed          { get; } = new List<PcbComponentLED>();
		public List<PcbComponentRockerSwitch> ComponentsRockerSwitch { get; } = new List<PcbComponentRockerSwitch>();
		public List<PcbComponentEncoder>      ComponentsEncoder      { get; } = new List<PcbComponentEncoder>();
		public List<PcbComponentKinkySwitch>  ComponentsKinkySwitch  { get; } = new List<PcbComponentKinkySwitch>();
		public List<PcbComponentRotary>       ComponentsRotary       { get; } = new List<PcbComponentRotary>();
		public List<PcbComponentHallSensor>   ComponentsHallSensor   { get; } = new List<PcbComponentHallSensor>();
		public List<PcbComponentPushButton>   ComponentsPushButton   { get; } = new List<PcbComponentPushButton>();
		public List<PcbComponentVirtualButton> ComponentsVirtualButton { get; } = new List<PcbComponentVirtualButton>();
		public List<PcbComponentDisplay>      ComponentsDisplay      { get; } = new List<PcbComponentDisplay>();
		public List<PcbComponentHat>          ComponentsHat          { get; } = new List<PcbComponentHat>();

		/// <summary>
		/// Smallest numeric part among LED ids in the last build, subtracted so LED indices start
		/// at zero. It stays int.MaxValue when the BOM has no LEDs.
		/// </summary>
		private int ledIdNumLowest = int.MaxValue;

		/// <summary>
		/// MyBox draws this method as an inspector button.
		/// </summary>
		[ButtonMethod]
		private void CreateGameObjects()
		{
			components.Clear();
			// Iterates from the last child down, because destroying a child shifts the indices of
			// the ones after it.
			for (int i = generatedObjectsParent.transform.childCount - 1; i >= 0; i--)
				DestroyImmediate(generatedObjectsParent.transform.GetChild(i).gameObject);
			List<BomObject> bomObjects;
			switch (deviceType)
			{
				case SimDeviceType.SteeringWheel:
					bomObjects = PcbCsvTranslator.GetBomObjects(steeringWheelHardwareId);
					break;
				case SimDeviceType.Pedal:
					bomObjects = PcbCsvTranslator.GetBomObjects(pedalHardwareId);
					break;
				default:
					// Any other device type has no BOM source and aborts the build.
					throw new ArgumentOutOfRangeException();
			}


			// Reset before each scan. LED ids D12, D13 and D15 give a lowest of 12, so their
			// LEDIndex values become 0, 1 and 3.
			ledIdNumLowest = int.MaxValue;
			foreach (BomObject bomObject in bomObjects)
			{
				if (bomObject.type != BomObjectItemType.LED)
					continue;
				var ledNum = GetNumberFromBomId(bomObject);
				if (ledNum < ledIdNumLowest)
					ledIdNumLowest = ledNum;
			}

			foreach (BomObject bomObject in bomObjects)
			{
				bomObject.xCoord += Offset.x;
				bomObject.yCoord += Offset.y;

				// The first prefab mapped to the entry's type is used. An entry with no prefab is
				// logged and skipped.
				var gameObjectData = BomObjectPrefabs.FirstOrDefault(x => x.itemType == bomObject.type);

				var gameObject = gameObjectData?.gameObject;
				if (gameObject == null)
				{
					Debug.LogError($"No prefab for Bom object of type {bomObject.type}");
					continue;
				}
				// Placed at the parent's world position plus the BOM x/y, rotated about z by the
				// BOM rotation in degrees. It is parented under generatedObjectsParent so the next
				// rebuild destroys it.
				var instance = Instantiate(gameObject, generatedObjectsParent.transform.position + new Vector3(bomObject.xCoord, bomObject.yCoord, 0), Quaternion.Euler(0, 0, bomObject.rotation), generatedObjectsParent.transform);
				instance.name = $"{bomObject.type}_{bomObject.id}";
				var component = instance.GetComponent<PcbComponent>();
				// The BOM entry is kept on the component because CreateTextsForInputs later reads
				// its coordinates, type and id.
				component.bomObject = bomObject;
				components.Add(component);
				
				HandlePcbComponentExtraData(component, instance, bomObject);
			}

			// Hand-placed components are appended after the generated ones.
			AddManualComponents();
		}

		/// <summary>
		/// Rebuilds components from both parents. Only components whose own GameObject is active
		/// are handed to ReflectionUtil.
		/// </summary>
		public void FillComponentLists()
		{
			components.Clear();
			AddAutoComponents();
			AddManualComponents();

			var componentsActive = components.Where(x => x.gameObject.activeSelf);
			
			ReflectionUtil.FillListPropertiesFromListOfChildren(this, componentsActive, false);
		}

		private void HandlePcbComponentExtraData(PcbComponent component, GameObject gameObject, BomObject bomObject)
		{
			if (component is PcbComponentLED componentLed)
				HandleLEDComponentExtraData(componentLed, gameObject, bomObject);
		}

		private void HandleLEDComponentExtraData(PcbComponentLED component, GameObject gameObject, BomObject bomObject)
		{
			// Turns the LED's id number into a zero-based index using the lowest LED number found
			// in this build.
			var num = GetNumberFromBomId(bomObject) - ledIdNumLowest;
			component.LEDIndex = num;
		}

		private void AddManualComponents()
		{
			var componentsManual = manualObjectsParent.GetComponentsInChildren<PcbComponent>();
			
			components.AddRange(componentsManual);
		}
		
		private void AddAutoComponents()
		{
			var componentsAuto = generatedObjectsParent.GetComponentsInChildren<PcbComponent>();
			
			components.AddRange(componentsAuto);
		}


		/// <summary>
		/// Concatenates every digit in the id, so LED1A2 gives 12. An id with no digits makes
		/// int.Parse throw FormatException.
		/// </summary>
		private int GetNumberFromBomId(BomObject bomObject)
		{
			return int.Parse(new string(bomObject.id.Where(char.IsDigit).ToArray()));
		}

		[ButtonMethod]
		private void CreateTextsForInputs()
		{
			FillComponentLists();
			
			// Removes the previous label container and all its labels before building new ones.
			DestroyImmediate(TextContainerGameObject);
			
			TextContainerGameObject = new GameObject("TextContainer");
			// Shares the template's parent and sits at its local origin, so labels use the same
			// coordinate frame as the BOM positions.
			TextContainerGameObject.transform.SetParent(TextBaseGameObject.transform.parent);
			TextContainerGameObject.transform.localPosition = Vector3.zero;
			Vector3 textOffset = Vector3.zero;
			foreach (PcbComponent component in components)
			{
				// GetField finds only a public instance field named exactly InputMapping.
				// Components without one get no label.
				var propInfo = component.GetType().GetField("InputMapping");
				if(propInfo == null)
					continue;

				var inputMapping = (SimDeviceInputMapping)propInfo.GetValue(component);
				var bomObject = component.bomObject;

				textOffset = component.GetVisualizationPositionOffset();
				// Mirrors the label offset for components left of the origin. An offset of (5,0,0)
				// at x = -20 becomes (-5,0,0).
				if (bomObject.xCoord < 0)
					textOffset *= -1;

				var instance = Instantiate(TextBaseGameObject, TextContainerGameObject.transform.position + new Vector3(bomObject.xCoord, bomObject.yCoord, 0) + textOffset, Quaternion.Euler(0, 0, 0), TextContainerGameObject.transform);
				instance.name = $"Text {bomObject.type}_{bomObject.id}";
				
				var textObject = instance.GetComponentInChildren<TMP_Text>();
				// Label text comes from the component itself.
				textObject.text = component.GetVisualizationText();

			}
		}
	}

	
}
