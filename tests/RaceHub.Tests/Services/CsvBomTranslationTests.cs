/*
 * Translates a wheel's bill-of-materials file and its pick-and-place files into placed parts. Only
 * BOM rows whose footprint has a translation become parts; the picker lines give position and
 * rotation by designator. After OnAfterDeserialize has read the translator's asset lists, a static
 * lookup by hardware id returns the parts.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services.CsvService;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace RaceHub.Tests.Services
{
    [Collection("Engine")]
    public class CsvBomTranslationTests
    {
        [Fact]
        public void BomAndPickerFiles_GiveTheTranslatedPartsWithTheirPlaces()
        {
            // R1's footprint R_0402 has no translation, so only the two LEDs are expected back,
            // although R1 has a picker line.
            var files = new PcbCsvFiles
            {
                // number;value;designator;footprint
                BomFile = new TextAsset("1;LED;D1;LED_0603\n2;LED;D2;LED_0603\n3;10k;R1;R_0402\n"),
                // designator x y rotation
                PickerFiles = new List<TextAsset> { new TextAsset("D1 10.5 20.25 -90\nR1 1 1 0\n"), new TextAsset("D2 11 21 45\n") },
                BomTranslations = new List<SerializableKeyValuePair<string, BomObjectItemType>> { new("LED_0603", BomObjectItemType.LED) },
            };
            // The asset lists are private serialized fields, so they are set through EngineHost
            // before OnAfterDeserialize reads them, as Unity would call it after loading.
            var translator = new GameObject("PcbCsvTranslator").AddComponent<PcbCsvTranslator>();
            EngineHost.SetField(translator, "steeringWheelAssets",
                new List<PcbCsvFilesWithId<RenroTorWheelHardwareId>> { new() { HardwareId = RenroTorWheelHardwareId.ForteGt, files = files } });
            EngineHost.SetField(translator, "pedalAssets", new List<PcbCsvFilesWithId<Race_Hub_Scripts.MelteNo.Devices.Pedals.RenroTorPedalHardwareId>>());
            translator.OnAfterDeserialize();

            // The lookup is static, keyed by hardware id, and reads what the translator instance
            // set up above.
            List<BomObject> parts = PcbCsvTranslator.GetBomObjects(RenroTorWheelHardwareId.ForteGt);

            // D1 and D2 are found although their picker lines sit in two separate files.
            Assert.Equal(new[] { "D1", "D2" }, parts.ConvertAll(p => p.id));
            Assert.All(parts, p => Assert.Equal(BomObjectItemType.LED, p.type));
            Assert.Equal(10.5f, parts[0].xCoord);
            Assert.Equal(20.25f, parts[0].yCoord);
            // -90 plus 360 gives 270.
            Assert.Equal(270, parts[0].rotation); // negative angles turn positive
            Assert.Equal(45, parts[1].rotation);
            // Destroyed here so the translator object does not stay in the engine for later tests
            // of the collection.
            Object.DestroyImmediate(translator.gameObject);
        }
    }
}
