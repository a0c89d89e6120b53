/*
 * Builds small records that capture, from a device, the traits product graphics are chosen by. The
 * base constructor takes the device but stores nothing. Only the steering wheel and pedal records
 * type-test the device and copy fields from it; the other kinds carry no device data. A device of
 * the wrong kind leaves the fields at their defaults. Because these are records, equality compares
 * the runtime type and the field values, so identifiers built from devices with the same traits
 * compare equal.
 */
using System;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using UnityEngine;

namespace UI.ProductGraphics.DeviceIdentifiers
{
    public record ProductGraphicsDeviceIdentifier
    {
        /// <summary>
        /// Ignores its argument; the subclasses read the device themselves.
        /// </summary>
        public ProductGraphicsDeviceIdentifier(RenroTorDevice renroTorDevice)
        {
            
        }
    }

    [Serializable]
    public record ProductGraphicsWheelbaseIdentifier : ProductGraphicsDeviceIdentifier
    {
        [NonSerialized]
        private bool placeHolder;
        
        public ProductGraphicsWheelbaseIdentifier(RenroTorDevice renroTorDevice) : base(renroTorDevice)
        {
        }
    }
    
    [Serializable]
    public record ProductGraphicsSteeringWheelIdentifier : ProductGraphicsDeviceIdentifier
    {
        public ProductGraphicsSteeringWheelIdentifier(RenroTorDevice renroTorDevice) : base(renroTorDevice)
        {
            // A device that is not a steering wheel leaves wheelType and hasDisplay at their
            // defaults.
            if (renroTorDevice is not RenroTorSteeringWheel steeringWheel)
            {
                return;
            }

            var identifier = steeringWheel.GetSteeringWheelIdentifier();
            wheelType = identifier.SteeringWheelType;
            hasDisplay = identifier.HasDisplay;
        }

        public SimDeviceWheelType wheelType;
        public bool hasDisplay;
    }
    
    [Serializable]
    public record ProductGraphicsShifterIdentifier : ProductGraphicsDeviceIdentifier
    {
        public ProductGraphicsShifterIdentifier(RenroTorDevice renroTorDevice) : base(renroTorDevice)
        {
        }
    }

    [Serializable]
    public record ProductGraphicsPedalIdentifier : ProductGraphicsDeviceIdentifier
    {
        public ProductGraphicsPedalIdentifier(RenroTorDevice renroTorDevice) : base(renroTorDevice)
        {
            // A device that is not a pedal leaves isSingles false and brakeVariant at its default.
            if (renroTorDevice is not RenroTorPedal pedal)
            {
                return;
            }

            var mechLayout = pedal.ActualMechLayout;
            // isSingles is read from MechLayout, while brakeVariant comes from ActualMechLayout.
            isSingles = pedal.MechLayout.IsSingles;
            brakeVariant = mechLayout.BrakeVariant;
        }

        public bool isSingles;
        public PedalBrakeVariant brakeVariant;
    }
    
    [Serializable]
    public record ProductGraphicsHandbrakeIdentifier : ProductGraphicsDeviceIdentifier
    {
        public ProductGraphicsHandbrakeIdentifier(RenroTorDevice renroTorDevice) : base(renroTorDevice)
        {
        }
    }
}
