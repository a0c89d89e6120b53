/*
 * Defines a custom Input System device for a HID pedal unit whose 7-byte input report is a report
 * ID followed by three 16-bit axes: throttle, brake and clutch. A 64-byte output report struct is
 * declared alongside it. The static constructor registers the device layout against seven HID
 * matchers that are identical except for productId, which runs from 0xF100 to 0xF106, so any of
 * those products is created as this device type. Init, marked RuntimeInitializeOnLoadMethod, makes
 * Unity touch the class at startup, which runs the static constructor and registers the layouts
 * before devices are matched. The static current property follows whichever instance was last made
 * current.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.HID;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace ServicesAndManagers
{
    /// <summary>
    /// HID input report for the device.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 7)]
    internal struct PremiumPedalsHIDInputReport : IInputStateTypeInfo
    {
        /// <summary>
        /// Byte 0 carries the report ID and has no InputControl, so it is not exposed as a control.
        /// </summary>
        [FieldOffset(0)]
        public byte reportId;
        /// <summary>
        /// The offset in each InputControl attribute must equal its FieldOffset, because the layout
        /// reads controls by byte offset: throttle covers bytes 1–2, brake 3–4 and clutch 5–6,
        /// which ends exactly at Size = 7.
        /// </summary>
        [FieldOffset(1)]
        [InputControl(name = "Throttle", layout = "Axis", format = "USHT", offset = 1, bit = 0, sizeInBits = 16)]
        public ushort throttle;
        [FieldOffset(3)]
        [InputControl(name = "Brake", layout = "Axis", format = "USHT", offset = 3, bit = 0, sizeInBits = 16)]
        public ushort brake;
        [FieldOffset(5)]
        [InputControl(name = "Clutch", layout = "Axis", format = "USHT", offset = 5, bit = 0, sizeInBits = 16)]
        public ushort clutch;

        /// <summary>
        /// Tags the state block with the HID format code that the layout built from this struct
        /// reports to the Input System.
        /// </summary>
        public FourCC format => new FourCC('H', 'I', 'D');
    }

    /// <summary>
    /// HID output report for the device.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    internal unsafe struct PremiumPedalsHIDOutputReport : IInputStateTypeInfo
    {
        /// <summary>
        /// One report ID byte plus the 63-byte data buffer gives the declared 64-byte size.
        /// </summary>
        [FieldOffset(0)]
        public byte reportId;
        /// <summary>
        /// A fixed-size buffer is only allowed in an unsafe struct, which is why the struct is
        /// marked unsafe.
        /// </summary>
        [FieldOffset(1)]
        public fixed byte data[63];

        public FourCC format => new FourCC('H', 'I', 'D');
    }

    /// <summary>
    /// This is an <see cref="InputDevice"/> implementation for a custom HID.
    /// </summary>
    [InputControlLayout(stateType = typeof(PremiumPedalsHIDInputReport))]
    public class PremiumPedalInputDevice : InputDevice
    {
        /// <summary>
        /// The current PremiumPedalInputDevice.
        /// </summary>
        public static PremiumPedalInputDevice current { get; private set; }

        /// <inheritdoc/>
        public override void MakeCurrent()
        {
            // The base call runs first so that the Input System's own current-device handling
            // finishes before the static property is updated.
            base.MakeCurrent();
            current = this;
        }

        static PremiumPedalInputDevice()
        {
            // InputDeviceMatcher is a struct, and each With call returns a new matcher, so every
            // result has to be assigned back to the variable.
            InputDeviceMatcher matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF100);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            // The usagePage requirement is added only to the argument, not to the variable. Each
            // block registers the same layout type with another matcher, one per product ID.
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
            
            // A fresh matcher is used here so the previous productId requirement does not carry
            // over into the next one.
            matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF101);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
            
            matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF102);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
            
            matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF103);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
            
            matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF104);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
            
            matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF105);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
            
            matcher = new InputDeviceMatcher();;
                
            matcher = matcher.WithInterface("HID");
            matcher = matcher.WithCapability("vendorId", 0x2433);
            matcher = matcher.WithCapability("productId", 0xF106);
            matcher = matcher.WithCapability("usage", (int)HID.GenericDesktop.Joystick);
        
            // This is the seventh and last registration; a new product ID needs another block in
            // the same form.
            InputSystem.RegisterLayout<PremiumPedalInputDevice>(matches: matcher.WithCapability("usagePage", HID.UsagePage.GenericDesktop));
        }
        
        /// <summary>
        /// Calling a static method forces the static constructor to run first. This empty method
        /// exists so that Unity's startup call registers the layouts.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void Init()
        {
            // This method ensures this class is loaded and it's in turn loads the static constructor of this class.
        }
    }
}
