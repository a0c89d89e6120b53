/*
 * Models a shift or clutch paddle that has an analog axis, a button, or both.
 * RefreshCompositeInput maps the current PaddleMode to a Value between the axis reading and a 0/1
 * button reading. Pressed always follows the button. Mode and connection-state setters report
 * whether anything changed.
 */
using System;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_Paddle : HumanInterfaceCompositeInput
    {
        public HIO_HIDAxis Axis { get; }
        public HIO_HIDButton Button { get; }
        public PaddleMode Mode { get; private set; }

        public float Value { get; private set; }
        public bool Pressed { get; private set; }
        
        /// <summary>
        /// Starts as connected; SetConnectionState returns true only when the state actually
        /// changes.
        /// </summary>
        public ANALOG_CONNECTION ConnectionState { get; private set; } = ANALOG_CONNECTION.CONNECTED;

        public HIO_Paddle(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, HIO_HIDAxis axis, 
            HIO_HIDButton button) : base(orientation, position, inputMapping, 1, 
            true, null)
        {
            Axis = axis;
            Button = button;
        }

        public bool SetMode(PaddleMode mode)
        {
            if (mode == Mode)
            {
                return false;
            }
            Mode = mode;
            return true;
        }

        public bool SetConnectionState(ANALOG_CONNECTION connectionState)
        {
            if (connectionState == ConnectionState)
            {
                return false;
            }
            ConnectionState = connectionState;
            return true;
        }

        public override void RefreshCompositeInput()
        {
            // With no axis, Value keeps its previous value whatever the mode.
            if (Axis != null)
            {
                // None and AxisMinusMax both pass through the normalised axis value. Button mode
                // gives 1 when pressed and 0 otherwise. Any other mode throws
                // ArgumentOutOfRangeException.
                Value = Mode switch
                {
                    PaddleMode.None => Axis.ValueNorm,
                    PaddleMode.AxisMinusMax => Axis.ValueNorm,
                    PaddleMode.Button => Button.Pressed ? 1 : 0,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
            Pressed = Button.Pressed;
        }

        public override void SetParentOnHIOs()
        {
            Axis?.SetParentComposite(this);
            Button?.SetParentComposite(this);
        }

        public override Color GetCurrentColor(HIO_LED led)
        {
            return Color.black;
        }
    }
}
