/*
 * Holds a single color value and nothing else.
 */
using System.Drawing;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.Services;

public class LEDSettingsPWM
{
    public Color rgb;
}
