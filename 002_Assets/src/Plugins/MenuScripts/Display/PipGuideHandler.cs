/*
 * Builds a circular gauge scale by spawning pip prefabs rotated across the arc from
 * startAlignmentPoint to endAlignmentPoint, each with a value label. OnEnable, and any Update in
 * which spawnPips is set, run the same rebuild: destroy the old children, recompute the spacing
 * and spawn again, after which SpawnPips clears the flag. The public setters only store a value
 * and raise the flag, so several settings made in one frame cause a single rebuild. OnValidate
 * updates rotation and spacing in the editor but spawns nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Display
{
    public class PipGuideHandler : MonoBehaviour
    {
        [SerializeField] private GameObject pipGuidePrefab;
        [SerializeField] private List<GameObject> listOfPips;
        [SerializeField] private Transform centerPointRectTransform;
        [SerializeField] private float startAlignmentPoint;
        [SerializeField] private float endAlignmentPoint;
        [SerializeField] private int amountOfPips;
        [SerializeField] private int subPipPerPip = 0;
        [SerializeField] private float pipIndicatorMaxValue;
        [SerializeField] private float pipIndicatorDivisionFactor = 1;
        [FormerlySerializedAs("testSpawnPips")] public bool spawnPips = false;
        public bool flipPipsText = false;

        private float distanceBetweenPips;
        private float pipDistance;

        public int SubPipPerPip
        {
            get => subPipPerPip;
        }
        
        private void OnEnable()
        {
            OnValueChanged();
            CleanUp();
            CalculatePipPlacement();
            SpawnPips();
        }

        private void Update()
        {
            if (spawnPips)
            {
                CleanUp();
                CalculatePipPlacement();
                SpawnPips();
            }
        }

        private void OnValidate()
        {
            OnValueChanged();
            CalculatePipPlacement();
        }

        private void CleanUp()
        {
            // DestroyImmediate removes the child at once, so index 0 always holds the next one.
            // Every child of this transform is removed, not just the listed pips.
            for (int i = transform.childCount; i > 0; --i)
                DestroyImmediate(transform.GetChild(0).gameObject);
            
            listOfPips.Clear();
        }

        private void OnValueChanged()
        {
            centerPointRectTransform.eulerAngles = new Vector3(centerPointRectTransform.eulerAngles.x, centerPointRectTransform.eulerAngles.y, startAlignmentPoint);
        }

        private void SpawnPips()
        {
            // The loop is inclusive and spawns amountOfPips + 1 pips, so both ends of the arc get
            // one. Index 0 is rotated by the full span and the last pip by 0.
            for (var index = 0; index <= amountOfPips; index++)
            {
                var pipGuide = Instantiate(pipGuidePrefab, transform);
                listOfPips.Add(pipGuide);
                
                var references = pipGuide.GetComponent<PipReferences>();

                if (flipPipsText)
                {
                    var rotationOffset = references.pipRotationOffset.eulerAngles;
                    rotationOffset = new Vector3(rotationOffset.x, rotationOffset.y + 180, distanceBetweenPips * (amountOfPips - index) * -1);
                    references.pipRotationOffset.eulerAngles = rotationOffset;
                }
                else
                {
                    var rotationOffset = references.pipRotationOffset.eulerAngles;
                    rotationOffset = new Vector3(rotationOffset.x, rotationOffset.y, distanceBetweenPips * (amountOfPips - index));
                    references.pipRotationOffset.eulerAngles = rotationOffset;
                }
               
                ArrangeTextInCircle(references.pipTextField.transform);

                // The label value is max divided by pip count, times index, divided by the
                // division factor; max 12000, 12 pips and factor 1000 give 4 at index 4. With 3
                // sub-pips, only indices 0, 4, 8 and 12 get a rounded label and the others hide
                // their text. Without sub-pips, the value is shown unrounded.
                if (subPipPerPip != 0)
                {
                    if (index % (subPipPerPip + 1) == 0)
                    {
                        references.pipTextField.text =
                            Mathf.Round(((pipIndicatorMaxValue / amountOfPips) * index / pipIndicatorDivisionFactor))
                            .ToString();
                    }
                    else
                    {
                        references.pipTextField.gameObject.SetActive(false);
                    }
                }
                else
                {
                    references.pipTextField.text =
                        ((pipIndicatorMaxValue / amountOfPips) * index / pipIndicatorDivisionFactor).ToString();
                }
            }

            spawnPips = false;
        }

        private void CalculatePipPlacement()
        {
            // The spacing is the span divided by the pip count: for example, 225 minus -45 is 270,
            // which over 12 pips is 22.5 degrees. When either value is zero, the previous spacing
            // is kept.
            pipDistance = startAlignmentPoint - endAlignmentPoint;
            if (pipDistance != 0 && amountOfPips != 0)
            {
                distanceBetweenPips = pipDistance / amountOfPips;
            }
        }

        /// <summary>
        /// Resets the label's world z rotation to 0 so the text stays upright whatever the pip's
        /// angle.
        /// </summary>
        private void ArrangeTextInCircle(Transform newText)
        {    
            newText.eulerAngles = new Vector3(
                newText.transform.eulerAngles.x, 
                newText.eulerAngles.y,
                0);
        }
        
        private float DegreesToRadians(float degrees)
        {
            return degrees * (Mathf.PI / 180);
        }

        public void SetMinAndMaxPipValue(float max)
        {
            pipIndicatorMaxValue = max;
            spawnPips = true;
        }

        public void SetPipAmount(int pipAmount)
        {
            amountOfPips = pipAmount;
            spawnPips = true;
        }
    }
}
