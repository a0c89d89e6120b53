/*
 * Serializable record of one placed part from the BOM and picker files: its mapped item type, its
 * designator string, its X/Y position and its rotation.
 */
using System;

namespace Race_Hub_Scripts.Services.CsvService
{
    [Serializable]
    public class BomObject
    {
        public BomObjectItemType type;
        public string id;
        public float xCoord;
        public float yCoord;

        /// <summary>
        /// in degrees
        /// </summary>
        public int rotation;
    }

}
