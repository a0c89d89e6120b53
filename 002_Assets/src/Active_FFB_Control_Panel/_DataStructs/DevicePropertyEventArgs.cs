/*
 * Event data for a device property change: which property changed, for which pin, and the new
 * value as an object, all set by the constructor.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects;

public class DevicePropertyEventArgs : EventArgs
{
    public DevicePropertyEventType  property;
    public int                      pin;
    public object                   value;

    public DevicePropertyEventArgs(DevicePropertyEventType property, int pin, object value)
    {
        this.property = property;
        this.pin = pin;
        this.value = value;
    }
}
