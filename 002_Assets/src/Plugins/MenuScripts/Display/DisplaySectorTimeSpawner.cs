/*
 * Keeps a row of sector time widgets in step with the current sector of the lap. Update compares
 * the current sector number with prevSectorCount: a rise spawns a widget for the new sector, and a
 * drop rebinds the existing widgets to last-lap values before spawning again. Widgets are bound by
 * adding the sector number minus one to the sector 1 identifiers, so the per-sector identifiers
 * must be consecutive in the enum. Older duplicates fade, lists beyond five widgets are trimmed,
 * and rebound widgets whose value reads false are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Display
{
    public class DisplaySectorTimeSpawner : MonoBehaviour
    {
        [SearchableEnum]
        [SerializeField] private GameDataIdentifier sectorCountData = GameDataIdentifier.SectorCount;
        [SearchableEnum]
        [SerializeField] private GameDataIdentifier currentSectorLap = GameDataIdentifier.CurrentSectLap;
        
        [SerializeField] private GameObject dummyFiller;
        
        [SerializeField] private GameObject sectorTimePrefab;
        [SerializeField] private List<SectorPrefabHandler> sectorTimesList;

        /// <summary>
        /// These are the sector 1 identifiers; the identifier for sector n is found by adding n - 1
        /// to each.
        /// </summary>
        private GameDataIdentifier sessionNumber = GameDataIdentifier.SectorCurrent1;
        private GameDataIdentifier sessionBest = GameDataIdentifier.SectorBest1;
        private GameDataIdentifier lastSector = GameDataIdentifier.SectorLast1;
        private GameDataIdentifier deltaColor = GameDataIdentifier.DeltaBestS1;
        private GameDataIdentifier invalidIcon = GameDataIdentifier.DeltaInvalidS1;

        /// <summary>
        /// Holds the sector number seen on the previous update; it is reset to 0 at a lap change so
        /// that the new first sector counts as a rise.
        /// </summary>
        private float prevSectorCount = 0;

        private void Start()
        {
            var cachedCount = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataFloat(currentSectorLap);
            // A session joined mid-lap spawns widgets for the sectors already passed. A reading of
            // 3 spawns S1 and S2, and the first Update then spawns S3 because prevSectorCount is
            // still 0.
            if (cachedCount > 1)
            {
                for (var i = 1; i < cachedCount; i++)
                {
                    SpawnSectorTimer(i);
                }
            }

            CameraRendering.CameraRenderer.SkipFrameForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, 2);
        }

        private void Update()
        {
            if (Race_Hub_Scripts.Services.SimData.GlobalData.ConnectionInfo == Race_Hub_Scripts.Services.SimData.ConnectionState.Paused)
            {
                return;
            }
            
            var sectorCount = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataFloat(currentSectorLap);

            // A drop such as 3 to 1 marks a new lap: the widgets move to last-lap values, and
            // resetting to 0 lets the next block spawn S1 in the same frame.
            if (sectorCount < prevSectorCount)
            {
                UpdateSectorTimersData((int)sectorCount);
                prevSectorCount = 0;
            }

            if (sectorCount > prevSectorCount)
            {
                // When more than one widget exists, the existing deltas are cleared before the new
                // widget is added, so the new one keeps its delta binding.
                RemoveDeltaSectorTimeData();
                SpawnSectorTimer((int)sectorCount);
                DeleteRemovedSectorTimes();
                dummyFiller.transform.SetAsFirstSibling();
                prevSectorCount = sectorCount;
            }

            CheckSectorEmpty();
        }

        /// <summary>
        /// If the last-sector flag reads false, every widget is destroyed and the list is emptied,
        /// which also ends the outer loop. Otherwise, each widget's time and color are rebound to
        /// the last-lap identifier of its own sector.
        /// </summary>
        private void UpdateSectorTimersData(int sector)
        {
            for (int i = 0; i < sectorTimesList.Count; i++)
            {
                if (!Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataBool(lastSector))
                {
                    foreach (var sectorTimeObject in sectorTimesList.ToList())
                    {
                        Destroy(sectorTimeObject.gameObject);
                        sectorTimesList.Remove(sectorTimeObject);
                    }
                }
                else
                {
                    sectorTimesList[i].sectorTime.ClearGameData();
                    sectorTimesList[i].elementColor.ClearGameData();
                    var sectorCount = sectorTimesList[i].sectorNumber;
                    sectorTimesList[i].sectorTime.AddGameData((GameDataIdentifier)((int)lastSector + (sectorCount - 1)));
                    sectorTimesList[i].elementColor.AddGameData((GameDataIdentifier)((int)lastSector + (sectorCount - 1)));
                }
            }
        }
        
        /// <summary>
        /// Keeps the newest widget for each sector number and fades the others after clearing their
        /// deltas; for S1, S2, S3, S1 the first S1 fades.
        /// </summary>
        private void CheckIfDuplicateTimes()
        {
            var seen = new HashSet<int>();
            var validItems = new List<SectorPrefabHandler>();
            
            for (var i = sectorTimesList.Count - 1; i >= 0; i--) // Iterate in reverse to prioritize the last one
            {
                SectorPrefabHandler item = sectorTimesList[i];
                if (seen.Add(item.sectorNumber))
                {
                    validItems.Add(item); // Retain the first occurrence in reverse order
                }
            }
            
            for (var i = 0; i < sectorTimesList.Count; i++)
            {
                var item = sectorTimesList[i];
                if (!validItems.Contains(item))
                {
                    var tempItem = sectorTimesList[i];
                    tempItem.sectorDelta.ClearGameData();
                    tempItem.deltaElementColor.ClearGameData();
                    tempItem.fadeScript.fadeActive = true;
                }
            }
        }

        /// <summary>
        /// Beyond five widgets, the oldest one at index 0 is removed after one second. The
        /// duplicate check runs after every spawn made from Update.
        /// </summary>
        private void DeleteRemovedSectorTimes()
        {
            if (sectorTimesList.Count > 5)
            {
                StartCoroutine(CO_DeleteRemovedSectorTimes(0));
            }
           
            CheckIfDuplicateTimes();
        }

        private System.Collections.IEnumerator CO_DeleteRemovedSectorTimes(int sectorTimeIndex)
        {
            // The target is captured before the wait so that later list changes do not shift which
            // widget goes. If it was already removed elsewhere, Remove fails and no second Destroy
            // happens.
            var target = sectorTimesList[sectorTimeIndex];
            yield return new WaitForSeconds(1f);

            if (!sectorTimesList.Remove(target))
            {
                yield break;
            }
            Destroy(target.gameObject);
        }

        private void RemoveDeltaSectorTimeData()
        {
            if (sectorTimesList.Count > 1)
            {
                foreach (var item in sectorTimesList)
                {
                    item.sectorDelta.ClearGameData();
                    item.deltaElementColor.ClearGameData();
                }
            }
        }

        private void SpawnSectorTimer(int sectorIndex)
        {
            var sectorTimerObject = Instantiate(sectorTimePrefab, transform).GetComponent<SectorPrefabHandler>();
            sectorTimerObject.sectorTime.AddGameData((GameDataIdentifier)((int)sessionNumber + sectorIndex - 1));
            sectorTimerObject.sectorDelta.AddGameData((GameDataIdentifier)((int)sessionBest + sectorIndex - 1));
            sectorTimerObject.elementColor.AddGameData((GameDataIdentifier)((int)sessionNumber + sectorIndex - 1));
            sectorTimerObject.deltaElementColor.AddGameData((GameDataIdentifier)((int)deltaColor + sectorIndex - 1));
            sectorTimerObject.invalidIcon.AddGameData((GameDataIdentifier)((int)invalidIcon + sectorIndex - 1));
            sectorTimerObject.descriptor.text = $"S{sectorIndex}";
            sectorTimerObject.sectorNumber = sectorIndex;

            sectorTimesList.Add(sectorTimerObject);
        }

        /// <summary>
        /// Reads a bool for every identifier the widget's time element holds, but only the last
        /// reading and the last identifier are kept. Widgets still bound to a SectorCurrent
        /// identifier are skipped, and the others are destroyed when that reading is false. A
        /// widget with no identifiers keeps Gear and false, so it is destroyed.
        /// </summary>
        private void CheckSectorEmpty()
        {
            foreach (var sectorTimeObject in sectorTimesList.ToList())
            {
                var wasEmpty = false;
                var identifier = GameDataIdentifier.Gear;
                foreach (var timeIdentifier in sectorTimeObject.sectorTime.GetDataIdentifiers())
                {
                    wasEmpty = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataBool(identifier = timeIdentifier);
                }

                if (identifier.ToString().Contains("SectorCurrent"))
                    continue;
                
                if (!wasEmpty)
                {
                    Destroy(sectorTimeObject.gameObject);
                    sectorTimesList.Remove(sectorTimeObject);
                }
            }
        }
    }
}
