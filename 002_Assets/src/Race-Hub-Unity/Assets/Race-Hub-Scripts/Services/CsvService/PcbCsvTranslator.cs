/*
 * Turns a device's BOM and pick-and-place CSV assets into a list of BomObject records. The
 * inspector lists are copied into static fields after Unity deserializes the component, so the
 * static GetBomObjects can reach them without an instance. GetBomObjects chooses a file set by
 * hardware enum type and id. It then reads the BOM to pair each designator with a type, and joins
 * that result with the picker rows by designator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Csv;
using MyBox;
using ServicesAndManagers;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;
using UnityEngine.Serialization;

namespace Race_Hub_Scripts.Services.CsvService
{
    public class PcbCsvTranslator : SingletonMonoBehaviour<PcbCsvTranslator>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<PcbCsvFilesWithId<RenroTorWheelHardwareId>> steeringWheelAssets;

        [SerializeField]
        private List<PcbCsvFilesWithId<RenroTorPedalHardwareId>> pedalAssets;

        /// <summary>
        /// These fields are filled only in OnAfterDeserialize, so GetBomObjects depends on Unity
        /// having deserialized an instance first.
        /// </summary>
        private static List<PcbCsvFilesWithId<RenroTorWheelHardwareId>> staticSteeringWheelAssets;
        private static List<PcbCsvFilesWithId<RenroTorPedalHardwareId>> staticPedalAssets;

        [ButtonMethod(ButtonMethodDrawOrder.AfterInspector)]
        private void GetBomObjects()
        {
            var objects = GetBomObjects((RenroTorWheelHardwareId)11);
            Instantiate(new GameObject(), Vector3.zero, Quaternion.identity, gameObject.transform);
        }

        public static List<BomObject> GetBomObjects<T>(T HardwareId) where T : Enum
        {
            PcbCsvFiles files;

            // The branch is chosen by the generic type, and First throws if no entry carries the
            // requested id.
            if (typeof(T) == typeof(RenroTorWheelHardwareId))
                files = staticSteeringWheelAssets.First(x => x.HardwareId.Equals(HardwareId)).files;
            else if (typeof(T) == typeof(RenroTorPedalHardwareId))
                files = staticPedalAssets.First(x => x.HardwareId.Equals(HardwareId)).files;
            else
                files = new PcbCsvFiles();

            // The BOM step yields (type, designator) pairs, and the picker step keeps only the
            // picker rows whose designator appears among them.
            var bomDataList = BomDataToList(files.BomFile, files.BomTranslations);
            return PickDataToList(files.PickerFiles, bomDataList);
        }

        private static List<SerializableKeyValuePair<BomObjectItemType, string>> BomDataToList(
            TextAsset bomFile, List<SerializableKeyValuePair<string, BomObjectItemType>> bomTranslations)
        {
            // BOM rows are semicolon-separated with no header; column 2 holds the designator and
            // column 3 holds the text looked up in the translations.
            var csvOptions = new CsvOptions { Separator = ';', HeaderMode = HeaderMode.HeaderAbsent };
            List<SerializableKeyValuePair<BomObjectItemType, string>> list =
                new List<SerializableKeyValuePair<BomObjectItemType, string>>();
            foreach (var csvLine in CsvReader.ReadFromText(bomFile.ToString(), csvOptions))
            {
                // Rows whose column 3 has no translation are dropped, so only translated parts
                // reach the picker join.
                var page = bomTranslations.FirstOrDefault(x => x.Key == csvLine[3]);
                if (page != null)
                    list.Add(new SerializableKeyValuePair<BomObjectItemType, string>(page.Value, csvLine[2]));
            }

            return list;
        }

        private static List<BomObject> PickDataToList(List<TextAsset> pickerFiles,
            List<SerializableKeyValuePair<BomObjectItemType, string>> bomDataList)
        {
            // Picker rows are space-separated with no header, in the order designator, X, Y,
            // rotation.
            var csvOptions = new CsvOptions { Separator = ' ', HeaderMode = HeaderMode.HeaderAbsent };
            List<BomObject> list = new List<BomObject>();

            var assetTextString = string.Empty;

            // All picker files are appended directly, with no separator added between them, and
            // then parsed as one text.
            foreach (var pickerFile in pickerFiles)
            {
                assetTextString += pickerFile.text;
            }

            foreach (var csvLine in CsvReader.ReadFromText(assetTextString, csvOptions))
            {
                // When a designator occurs twice in the BOM list, the first pair's type is used.
                var page = bomDataList.FirstOrDefault(x => x.Value == csvLine[0]);

                // Numbers are parsed with the invariant culture, so a decimal point is required. A
                // negative rotation is truncated toward zero and shifted by 360, so -90.5 becomes
                // -90 and then 270; non-negative values are just truncated.
                if (page != null)
                    list.Add(new BomObject
                    {
                        type = page.Key,
                        id = page.Value,
                        xCoord = float.Parse(csvLine[1], CultureInfo.InvariantCulture),
                        yCoord = float.Parse(csvLine[2], CultureInfo.InvariantCulture),
                        rotation = float.Parse(csvLine[3], CultureInfo.InvariantCulture) < 0
                            ? (int)float.Parse(csvLine[3], CultureInfo.InvariantCulture) + 360
                            : (int)float.Parse(csvLine[3], CultureInfo.InvariantCulture),
                    });
            }

            return list;
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            // Fresh lists are built on every deserialize, which replaces any data left from an
            // earlier instance.
            staticSteeringWheelAssets = new List<PcbCsvFilesWithId<RenroTorWheelHardwareId>>();
            staticSteeringWheelAssets.AddRange(steeringWheelAssets);
            staticPedalAssets = new List<PcbCsvFilesWithId<RenroTorPedalHardwareId>>();
            staticPedalAssets.AddRange(pedalAssets);
        }
    }
}
