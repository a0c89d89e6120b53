/*
 * Serializable inspector record that pairs a steering wheel's class, manufacturer and wheel type
 * with an int array of flag light indices, so the stored map can be matched against the wheel
 * identifier built from those same three fields.
 */
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using UnityEngine;

[System.Serializable]
public class FlagLightColorIndexHandler
{
    [SerializeField]
    private SimDeviceClass simClass;
    [SerializeField]
    private SimDeviceManufacturer simManufacturer;
    [SerializeField]
    private SimDeviceWheelType simWheelType;

    [SerializeField]
    private int[] FlagLightIndexMap;

    public int[] GetFlagLightIndexMap()
    {
        return FlagLightIndexMap;
    }

    public RenroTorSteeringWheelIdentifier GetIdentifier()
    {
        // The device type is always SteeringWheel here, and the trailing false is passed to the
        // identifier constructor as it stands.
        return new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, simClass, simManufacturer,
            simWheelType, false);
    }
}
