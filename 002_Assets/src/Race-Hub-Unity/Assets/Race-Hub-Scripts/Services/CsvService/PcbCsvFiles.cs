/*
 * Serializable inspector records that bind a hardware enum value to its BOM text asset, its picker
 * text assets and the table that maps BOM column text to item types.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace Race_Hub_Scripts.Services.CsvService
{
    [Serializable]
    public class PcbCsvFilesWithId<T> where T : Enum
    {
        public T HardwareId;
        public PcbCsvFiles files;
    }

    [Serializable]
    public class PcbCsvFiles
    {
        public TextAsset BomFile;

        public List<TextAsset> PickerFiles;

        /// <summary>
        /// The first entry whose key matches a BOM row's text decides that row's type, so later
        /// duplicate keys are never used.
        /// </summary>
        public List<SerializableKeyValuePair<string, BomObjectItemType>> BomTranslations;
    }
}
