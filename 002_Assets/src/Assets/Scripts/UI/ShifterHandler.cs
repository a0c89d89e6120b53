/*
 * Turns on the gear toggle matching a shifter level and turns every other listed toggle off.
 */
using System.Collections.Generic;
using Mediators.Handlers.Shifter;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace UI
{
    public class ShifterHandler : MonoBehaviour
    {
        [SerializeField] private List<SerializableKeyValuePair<ShifterGearLevels, ToggleGear>> ListOfGearLevels = new List<SerializableKeyValuePair<ShifterGearLevels, ToggleGear>>();

        public void SetGearState(ShifterGearLevels gearLevels)
        {
            // Each entry is written every call; duplicate keys matching the level are all turned
            // on.
            foreach (var keyValuePair in ListOfGearLevels)
            {
                if (keyValuePair.Key == gearLevels)
                {
                    keyValuePair.Value.SetGearState(true);
                }
                else
                {
                    keyValuePair.Value.SetGearState(false);
                }
            }
        }
    }
}
