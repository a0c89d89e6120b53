/*
 * Holds two public strings, set by the constructor: a path to device defines and the name of an
 * existing device to copy.
 */
using UnityEngine;

namespace Mediators
{
    public class CodemastersDeviceConfig
    {
        public string pathToDeviceDefines;
        public string existingDeviceToCopyName;
        public CodemastersDeviceConfig(string pathToDeviceDefines, string existingDeviceToCopyName)
        {
            this.pathToDeviceDefines = pathToDeviceDefines;
            this.existingDeviceToCopyName = existingDeviceToCopyName;
        }
    }
}
