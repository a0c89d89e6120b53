/*
 * Provides two manual tests that build human interface object devices, both run from inspector
 * buttons. Start also binds the first test to debug button 1. The first test assembles an encoder
 * with three HID buttons into a device list. The second asks the device factory for a device for
 * the first connected steering wheel of the listed type. Both catch any exception and pass it to
 * ErrorInformer instead of letting it escape.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;
#endregion

public class HIO_TestScript : SingletonMonoBehaviour<HIO_TestScript>
{
    private void Start()
    {
        DebugManager.AddDebugButton1Action(CreateHIO_DeviceTest);
    }
    
    /// <summary>
    /// This method is only for testing
    /// </summary>
    [ButtonMethod(ButtonMethodDrawOrder.BeforeInspector)]
    private void CreateHIO_DeviceTest()
    {
        try
        {
            List<IHumanInterfaceObject> ListHIOs = new List<IHumanInterfaceObject>();

            List<HIO_HIDButton> buttons = new List<HIO_HIDButton>()
            {
                new HIO_HIDButton(0f, Vector3.zero, 16, 0),
                new HIO_HIDButton(0f, Vector3.zero, 6, 0),
                new HIO_HIDButton(0f, Vector3.zero, 7, 1)
            };


            HIO_Encoder encoder = new HIO_Encoder(0f,
                                                  Vector3.one,
                                                  new SimDeviceInputMapping(SimDeviceInputType.Encoder, 0),
                                                  buttons,
                                                  1f,
                                                  false,
                                                  null);

            ListHIOs.Add(encoder);
            // The device list holds the encoder followed by the buttons it owns, so each button
            // appears both inside the encoder and at top level.
            ListHIOs.AddRange(encoder.Buttons);

            // The device is constructed and not kept; any exception thrown during construction
            // reaches ErrorInformer.
            new HIO_Device(0f,
                           Vector3.zero,
                           Vector3.zero,
                           ListHIOs);
        }
        catch (Exception e)
        {
            ErrorInformer.AddException(e);
        }
    }
    

    /// <summary>
    /// This method is only for testing
    /// </summary>
    [ButtonMethod(ButtonMethodDrawOrder.BeforeInspector)]
    private void CreateHIO_DeviceTest2_GetHIOForWheel()
    {
        try
        {
            List<RenroTorSteeringWheel> wheelDevices = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            // If no wheel of this type is connected, the test returns without reporting anything.
            if (wheelDevices.IsNullOrEmpty())
            {
                return;
            }

            RenroTorSteeringWheel wheel = wheelDevices[0];
            
            ServicesAndManagers.HIODeviceFactory.CreateHioDevice(wheel.GetSteeringWheelIdentifier().WheelHardwareId, wheel);

        }
        catch (Exception e)
        {
            ErrorInformer.AddException(e);
        }
    }
}
