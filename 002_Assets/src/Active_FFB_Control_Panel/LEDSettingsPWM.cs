using System.Drawing;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Boards;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbases;
using Race_Hub_Scripts.Services;

public class LEDSettingsPWM
{
    public Color rgb;
}
