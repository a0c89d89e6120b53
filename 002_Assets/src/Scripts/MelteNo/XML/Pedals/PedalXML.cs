/*
 * Holds pedal settings in XML-serializable form. PedalAxisXML copies an analog pin's deadzone
 * percentages. PedalMapDataXML stores a pedal response curve as position/value pairs, converts
 * chart line entries into those pairs and back, and keeps their order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mediators.Pedals;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.XML.Pedals
{
    [System.Serializable]
    public class PedalAxisXML
    {
        [XmlElement("DeadzoneMinimum")] public int deadzoneMinimum;
        [XmlElement("DeadzoneMaximum")] public int deadzoneMaximum;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer; the fields are then filled from the
        /// XML.
        /// </summary>
        public PedalAxisXML()
        {
        }

        public PedalAxisXML(AnalogPin pedalPin)
        {
            deadzoneMinimum = pedalPin.DeadzoneMinPercent;
            deadzoneMaximum = pedalPin.DeadzoneMaxPercent;
        }
    }

    [System.Serializable]
    public class PedalMapDataXML
    {
        [XmlElement("PedalMapGraphEditor")]
        public PedalMapGraphEditorType pedalMapGraphEditorType;

        [XmlElement("PedalMapData")]
        public List<SerializableKeyValuePair<float, float>> pedalMapData =
            new List<SerializableKeyValuePair<float, float>>();

        public PedalMapDataXML()
        {
        }

        /// <summary>
        /// Copies each entry's Position into Key and its Value into Value; pedalMapGraphEditorType
        /// stays at its default.
        /// </summary>
        public PedalMapDataXML(List<AwesomeCharts.LineEntry> entries)
        {
            foreach (AwesomeCharts.LineEntry entry in entries)
            {
                pedalMapData.Add(new SerializableKeyValuePair<float, float>
                {
                    Key = entry.Position,
                    Value = entry.Value
                });
            }
        }

        /// <summary>
        /// Builds new line entries from the stored pairs into a new list, so adding to or removing
        /// from the returned list leaves pedalMapData unchanged.
        /// </summary>
        public List<AwesomeCharts.LineEntry> GetLineEntries()
        {
            return pedalMapData.Select(entry => new AwesomeCharts.LineEntry(entry.Key, entry.Value)).ToList();
        }
    }
}
