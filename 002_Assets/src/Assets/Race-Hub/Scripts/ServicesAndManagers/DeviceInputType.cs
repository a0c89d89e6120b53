namespace ServicesAndManagers
{
    //An input of a connected device; each name starts with the SimDeviceType it is read from
    public enum DeviceInputType
    {
        PedalThrottle,
        PedalBrake,
        PedalClutch,
        Handbrake,
        WheelbaseAngle,
        WheelbaseTorque,
        SteeringWheelButton,
        SteeringWheelClutch,
        SteeringWheelKinkySwitch,
        SteeringWheelRockerSwitch,
        SteeringWheelRotary,
        SteeringWheelThumbEncoder,
    }
}
