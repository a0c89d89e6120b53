namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
    //How a hat reports its directions: as one HID hat switch, or as one HID button a direction
    public enum HIOHatType
    {
        HIDHat,
        HIDButtons,
    }
}
