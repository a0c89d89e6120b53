using PcbToGameObject;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.Services.CsvService;
using ServicesAndManagers;
using UnityEngine;

namespace RaceHub.Start
{
    /// <summary>The Forte GT wheel's PCB layout as its prefab in the player's Resources/ConfiguredDevices holds it, in its plainest
    /// form: the size, five shift lights and a flag light (the prefab, with its BOM positions, is an asset the commit does not hold;
    /// which LEDs the wheel has is this layout's choice). HIODeviceFactory builds the wheel's inputs and LEDs from it when it wakes.</summary>
    public static class ForteGtPcbLayout
    {
        public const int RpmLeds = 5;
        public const int FlagLed = RpmLeds; // one flag light after the five shift lights

        /// <summary>Lays the layout in the Resources folder where HIODeviceFactory looks for it.</summary>
        public static void AddToResources() => EngineHost.AddResource("ConfiguredDevices", Build());

        private static GameObject Build() => EngineHost.Prefab("ForteGt", root =>
        {
            var generated = new GameObject("Generated");
            generated.transform.SetParent(root.transform);
            var manual = new GameObject("Manual");
            manual.transform.SetParent(root.transform);
            for (int i = 0; i <= FlagLed; i++)
            {
                var ledObject = new GameObject($"LED_D{i + 1}");
                ledObject.transform.SetParent(generated.transform);
                var led = ledObject.AddComponent<PcbComponentLED>();
                led.bomObject = new BomObject { type = BomObjectItemType.LED, id = $"D{i + 1}", xCoord = -20 + 10 * i, yCoord = 10 };
                led.visualMapping = i == FlagLed
                    ? new SimDeviceVisualMapping(SimDeviceVisualType.LEDFlag, 0)
                    : new SimDeviceVisualMapping(SimDeviceVisualType.LEDRPM, i);
                led.LEDIndex = i;
            }
            var layout = root.AddComponent<PcbToGameObjectManager>();
            layout.deviceType = SimDeviceType.SteeringWheel;
            layout.steeringWheelHardwareId = RenroTorWheelHardwareId.ForteGt;
            layout.deviceSizemm = new Vector3(100, 50, 0);
            layout.generatedObjectsParent = generated;
            layout.manualObjectsParent = manual;
        });
    }
}
