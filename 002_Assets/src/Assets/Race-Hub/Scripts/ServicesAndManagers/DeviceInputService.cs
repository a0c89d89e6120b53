/*
 * Turns a requested input kind into one float reading from whichever connected device of the
 * matching category is currently registered. Awake maps each input kind to a device category by
 * finding a category name inside the input kind's name. From Start on, add and remove
 * notifications from GlobalDeviceManager keep a static table holding one device per category.
 * GetDeviceInput looks up the category and hands off to a per-category reader. That reader fetches
 * the device from the table and returns 0 when the device is absent, not ready, or the control
 * index is out of range. Awake must have run before any GetDeviceInput call, because the mapping
 * dictionary is only filled there.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Utils;
using UI;
using UnityEngine;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using WheelButtonSelector = UI.WheelButtonSelector;

namespace ServicesAndManagers
{
public class DeviceInputService : SingletonMonoBehaviour<DeviceInputService>
{
#region cached objects
	
	/// <summary>
	/// Holds one device per category. A second device of the same category replaces the first when
	/// added, and removing any device of a category drops the entry whatever device it held.
	/// Because the field is static, all instances share it and destroying the component does not
	/// clear it.
	/// </summary>
	private static readonly Dictionary<SimDeviceType, RenroTorDevice> DeviceDict = new();

	[SerializeField]
	private List<SerializableEnumPair<DeviceInputType, SimDeviceType>> deviceInputTypeToDeviceTypeMap = null!;
	
	// Optimization to avoid having to search for device types via string operators using contains in the switch function
	private Dictionary<DeviceInputType, SimDeviceType> _dictDeviceInputTypeToDeviceTypeMap = null!;
#endregion

	
	#region setup
	private void Awake()
	{
		// enum caches
		//Run to map enum pairs.
		String[] deviceInputTypeNames = Enum.GetNames(typeof(SimDeviceType));
		// Enum.GetNames and Enum.GetValues list the members in the same order, so index i in both
		// arrays refers to the same category.
		Array deviceInputTypeValues = Enum.GetValues(typeof(SimDeviceType));
		
        //Populate DictDeviceInputTypeToDeviceTypeMap
		_dictDeviceInputTypeToDeviceTypeMap = new Dictionary<DeviceInputType, SimDeviceType>();
		foreach (DeviceInputType deviceInputType in Enum.GetValues(typeof(DeviceInputType)))
		{
			bool deviceOfTypeFound = false;
			for (int i = 0; i < deviceInputTypeNames.Length; i++)
			{
				// Substring match, so PedalBrake matches the name "Pedal" and SteeringWheelButton
				// matches "SteeringWheel". When several category names fit, the first in enum
				// order wins because of the break below.
				if (!deviceInputType.ToString().Contains(deviceInputTypeNames[i])) continue;
				_dictDeviceInputTypeToDeviceTypeMap[deviceInputType] = (SimDeviceType)deviceInputTypeValues.GetValue(i)!;
				deviceOfTypeFound = true;
				break;
			}
			// An input kind that matched nothing gets no dictionary entry and is only reported
			// here, so a later GetDeviceInput call with it throws KeyNotFoundException.
			if (!deviceOfTypeFound) Race_Hub_Scripts.Services.ErrorInformer.AddErrorWithTrace($"No Sim Device Type found for Device Input Type {deviceInputType}");
		}
	}

	private void Start()
	{
		// Only events raised after this subscription reach DeviceDict, so the table reflects
		// additions and removals from this point on.
		GlobalDeviceManager.MediatorDeviceChangedEvent += OnMediatorDeviceChangedEvent;
	}
	
	private void OnMediatorDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
	{
		//Update the dictionary of the connected device 
		switch (e.eventType)
		{
			case DeviceChangedEventType.Added:
			{
				// An Added event whose id is not in ConnectedMelteNo leaves the table unchanged.
				if (!GlobalDeviceManager.ConnectedMelteNo.TryGetValue(e.deviceId, out RenroTorDevice? connectedDevice)) return;
				DeviceDict[e.deviceIdentifier.DeviceType] = connectedDevice;
				break;
			}
			default:
			{
				// Every event type other than Added removes the entry keyed by the event's device
				// category.
				DeviceDict.Remove(e.deviceIdentifier.DeviceType);
				break;
			}
		}
	}

	/// <summary>
	/// True only when currentDevice is non-null and its hash id equals the removed id.
	/// </summary>
	private bool CheckIfCurrentInputDeviceWasRemoved(int removedDeviceId, RenroTorDevice currentDevice)
	{
		return currentDevice != null && removedDeviceId == currentDevice.GetDeviceHashId();
	}
	#endregion


	#region inputGetters

	/// <summary>
	/// buttonIndex and secondaryIndex only matter for steering-wheel kinds. With the default index
	/// of -1, those readers fail their range check, log a message and return 0.
	/// </summary>
	public static float GetDeviceInput(DeviceInputType inputType, int buttonIndex = -1, WheelButtonSelector.SelectorIndicatorIdentifierInput secondaryIndex = WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON)
	{
		return Instance._dictDeviceInputTypeToDeviceTypeMap[inputType] switch
		{
			SimDeviceType.SteeringWheel => GetSteeringWheelInput(inputType, buttonIndex, secondaryIndex),
			SimDeviceType.Wheelbase => GetWheelbaseInput(inputType),
			SimDeviceType.Pedal => GetPedalInput(inputType),
			SimDeviceType.Handbrake => GetHandbrakeInput(),
			_ => 0
		};
	}

	/// <summary>
	/// The cast throws InvalidCastException if the stored device is not a T. When nothing is
	/// stored, device is null and the method returns false, which callers treat as a reading of 0.
	/// </summary>
	private static bool GetRenroTorDeviceFromDict<T>(SimDeviceType deviceType, out T? device) where T : RenroTorDevice
	{
		if (DeviceDict.TryGetValue(deviceType, out RenroTorDevice? dict))
		{
			device = (T)dict;
			return true;
		}

		device = default;
		return false;
	}

	private static float GetHandbrakeInput()
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.Handbrake, out RenroTorHandbrake? handbrake)) return 0;
		// In Button mode the raw button field of the Throttle holder is returned unnormalized. Any
		// other mode normalizes the gamepad field of that same holder.
		if (handbrake!.InputMode == HandbrakeInputModes.Button)
		{
			return handbrake.GetHandbrakeInputHolder(PedalPin.Throttle).button;
		}

		return NormalizationUtil.GetNormalizedValue(handbrake.GetHandbrakeInputHolder(PedalPin.Throttle).gamepad);
	}

	private static float GetPedalInput(DeviceInputType inputType)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.Pedal, out RenroTorPedal? pedal)) return 0;
		// Every input kind other than PedalBrake and PedalClutch reads the throttle pin.
		PedalPin pin = inputType switch
		{
			DeviceInputType.PedalBrake => PedalPin.Brake,
			DeviceInputType.PedalClutch => PedalPin.Clutch,
			_ => PedalPin.Throttle
		};

		return NormalizationUtil.GetNormalizedValue(pedal!.GetPedalInputHolder(pin).gamepad);
	}

	/// <summary>
	/// Returns the holder's responseCurve value when the pin's response curve is active, otherwise
	/// its deadzone value. It returns 0 when no pedal is registered, without reading the holder.
	/// </summary>
	private static int GetPedalInputFromInputHolder(PedalInputHolder pedalInputHolder, PedalPin pin)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.Pedal, out RenroTorPedal? pedal)) return 0;
		return pedal!.AnalogSettings.AnalogPins[(int)pin].ResponseCurveActive
			? pedalInputHolder.responseCurve
			: pedalInputHolder.deadzone;
	}

	private static float GetWheelbaseInput(DeviceInputType inputType)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.Wheelbase, out RenroTorWheelbase? wheelbase)) return 0;
		// A wheelbase that is registered but not ready reads as 0 for both angle and torque.
		if (!wheelbase!.WheelbaseIsReady) return 0;
		switch (inputType)
		{
			case DeviceInputType.WheelbaseAngle:
				int maxAngle = wheelbase.GetProfileSetting(wheelbase.CurrentProfile, WheelbaseProfileSettings.addr_max_angle);
				// Maps the signed angle onto 0..1 centred at 0.5. With a max angle of 900, an
				// InputActual of -450 gives 0, 0 gives 0.5 and 450 gives 1. Values past half the
				// max angle are clamped to 0 or 1.
				return Mathf.Clamp((float)wheelbase.InputActual / maxAngle + 0.5f, 0f, 1f);
			case DeviceInputType.WheelbaseTorque:
				// Taking the absolute value makes torque in either direction give the same
				// reading. The fixed bounds 20 and 4000 are passed to NormalizationUtil.
				int currentForce = Math.Abs(wheelbase.CurrentTorque);
				return NormalizationUtil.GetNormalizedValue(currentForce, 20f, 4000f, true);
		}

		return 0;
	}

	private static float GetSteeringWheelInput(DeviceInputType inputType, int index, WheelButtonSelector.SelectorIndicatorIdentifierInput secondaryIndex)
	{
		// index picks which control of the family is read, and secondaryIndex picks the side,
		// direction or position on it. Unlisted input kinds read as 0.
		return inputType switch
		{
			DeviceInputType.SteeringWheelButton => GetButtonInput(index),
			DeviceInputType.SteeringWheelClutch => GetClutchInput(index),
			DeviceInputType.SteeringWheelRockerSwitch => GetRockerSwitchInput(index, secondaryIndex),
			DeviceInputType.SteeringWheelThumbEncoder => GetThumbEncoderInput(index, secondaryIndex),
			DeviceInputType.SteeringWheelKinkySwitch => GetKinkySwitchInput(index, secondaryIndex),
			DeviceInputType.SteeringWheelRotary => GetRotaryInput(index, secondaryIndex),
			_ => 0
		};
	}

	private static float GetButtonInput(int index)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.SteeringWheel, out RenroTorSteeringWheel? steeringWheel)) return 0;
		var buttons = steeringWheel!.HIODevice.Buttons;
		// Out-of-range indices are logged as a message, not an error, and read as 0.
		if (index < 0 || index >= buttons.Count)
		{
			Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for button input");
			return 0;
		}
		return buttons[index].Pressed ? 1 : 0;
	}

	private static float GetClutchInput(int index)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.SteeringWheel, out RenroTorSteeringWheel? steeringWheel)) return 0;
		var clutches = steeringWheel!.HIODevice.Clutches;
		if (index < 0 || index >= clutches.Count)
		{
			Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for clutch input");
			return 0;
		}
		var clutch = clutches[index];
		// A paddle in Button mode reads as 0 or 1. In any other mode its analog Value is returned
		// as is.
		return clutch.Mode == PaddleMode.Button ? (clutch.Pressed ? 1 : 0) : clutch.Value;
	}
	
	private static float GetRockerSwitchInput(int index, WheelButtonSelector.SelectorIndicatorIdentifierInput secondaryIndex)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.SteeringWheel, out RenroTorSteeringWheel? steeringWheel)) return 0;
		var rockerSwitches = steeringWheel!.HIODevice.RockerSwitches;
		if (index < 0 || index >= rockerSwitches.Count)
		{
			Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for rocker switch input");
			return 0;
		}
		var rockerSwitch = rockerSwitches[index];
		// BUTTON reads the minus side and BUTTON2 the plus side. Any other selector reads 0.
		return secondaryIndex switch
		{
			WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON => rockerSwitch.PressedMinus ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON2 => rockerSwitch.PressedPlus ? 1 : 0,
			_ => 0
		};
	}

	private static float GetThumbEncoderInput(int index, WheelButtonSelector.SelectorIndicatorIdentifierInput secondaryIndex)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.SteeringWheel, out RenroTorSteeringWheel? steeringWheel)) return 0;
		var thumbEncoders = steeringWheel!.HIODevice.Encoders;
		if (index < 0 || index >= thumbEncoders.Count)
		{
			Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for incremental encoder input");
			return 0;
		}
		var thumbEncoder = thumbEncoders[index];
		// TURNRIGHT reads the minus pulse and TURNLEFT the plus pulse, so a turn reads 1 only
		// while that pulse flag is set.
		return secondaryIndex switch
		{
			WheelButtonSelector.SelectorIndicatorIdentifierInput.TURNRIGHT => thumbEncoder.PulsedMinus ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.TURNLEFT => thumbEncoder.PulsedPlus ? 1 : 0,
			_ => 0
		};
	}

	private static float GetKinkySwitchInput(int index, WheelButtonSelector.SelectorIndicatorIdentifierInput secondaryIndex)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.SteeringWheel, out RenroTorSteeringWheel? steeringWheel)) return 0;
		var kinkySwitches = steeringWheel!.HIODevice.KinkySwitches;
		if (index < 0 || index >= kinkySwitches.Count)
		{
			Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for kinky switch input");
			return 0;
		}
		var kinkySwitch = kinkySwitches[index];
		// Converting the hat direction into the selector enum lets each of the eight direction
		// cases compare it directly against the requested selector.
		var hatDirection = DirectionUtil.HatDirectionToSelectorIndicator(kinkySwitch.HatDirection);
		return secondaryIndex switch
		{
			WheelButtonSelector.SelectorIndicatorIdentifierInput.BUTTON => kinkySwitch.PressedMiddle ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.UP => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.DOWN => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.LEFT => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.RIGHT => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.UP_RIGHT => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.DOWN_RIGHT => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.DOWN_LEFT => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.UP_LEFT => hatDirection == secondaryIndex ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.TURNRIGHT => kinkySwitch.PulsedMinus ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.TURNLEFT => kinkySwitch.PulsedPlus ? 1 : 0,
			_ => 0
		};
	}
	
	private static float GetRotaryInput(int index, WheelButtonSelector.SelectorIndicatorIdentifierInput secondaryIndex)
	{
		if (!GetRenroTorDeviceFromDict(SimDeviceType.SteeringWheel, out RenroTorSteeringWheel? steeringWheel)) return 0;
		var rotaries = steeringWheel!.HIODevice.AbsoluteEncoders;
		if (index < 0 || index >= rotaries.Count)
		{
			Race_Hub_Scripts.Services.ErrorInformer.AddMessageWithTrace($"Incorrect index {index} for rotary encoder input");
			return 0;
		}
		var rotary = rotaries[index];
		// A POSITIONn selector reads 1 only when the absolute position equals n. Positions above
		// 11 therefore never read 1 here, and neither does a POSITION selector on a turn request.
		return secondaryIndex switch
		{
			WheelButtonSelector.SelectorIndicatorIdentifierInput.TURNRIGHT => rotary.PulsedMinus ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.TURNLEFT => rotary.PulsedPlus ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION0 => rotary.AbsolutePosition == 0 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION1 => rotary.AbsolutePosition == 1 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION2 => rotary.AbsolutePosition == 2 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION3 => rotary.AbsolutePosition == 3 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION4 => rotary.AbsolutePosition == 4 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION5 => rotary.AbsolutePosition == 5 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION6 => rotary.AbsolutePosition == 6 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION7 => rotary.AbsolutePosition == 7 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION8 => rotary.AbsolutePosition == 8 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION9 => rotary.AbsolutePosition == 9 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION10 => rotary.AbsolutePosition == 10 ? 1 : 0,
			WheelButtonSelector.SelectorIndicatorIdentifierInput.POSITION11 => rotary.AbsolutePosition == 11 ? 1 : 0,
			_ => 0
		};
	}

	#endregion
}
}
