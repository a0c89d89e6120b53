/*
 * Cycles groups of display elements every timePerDemo seconds by switching their test override.
 * NextDemo turns off every element of the other groups, then turns on the current group's
 * elements, and advances the index with wrap-around.
 */
using System.Collections.Generic;
using UnityEngine;
using Display;

namespace LEDHandling
{
    public class LEDEffectDemo : MonoBehaviour
    {
        [SerializeField]
        private float timePerDemo = 5;

        private float currentTimeThisDemo;

        public List<LEDEffectDemoEffect> demoObjects;

        private int currentDemoIndex;
        void Update()
        {
            // The timer starts at 0, so group 0 is enabled on the second frame.
            if (currentTimeThisDemo < 0)
            {
                currentTimeThisDemo = timePerDemo;
                NextDemo();
            }
            
            currentTimeThisDemo -= Time.deltaTime;
        }

        private void NextDemo()
        {
            // The current group's elements are collected and enabled only after all others are
            // disabled, so an element listed in both the current group and another group ends
            // enabled.
            List<DisplayLayoutElementBase> newDemos = new List<DisplayLayoutElementBase>();
            for (int i = 0; i < demoObjects.Count; i++)
            {
                foreach (var demo in demoObjects[i].demoObjects)
                {
                    if (i == currentDemoIndex)
                    {
                        newDemos.Add(demo);
                    }
                    else
                    {
                        demo.OverrideTest(false, 0);
                    }
                }
            }
            
            foreach (var demo in newDemos)
            {
                demo.OverrideTest(true, 0);
            }

            currentDemoIndex++;
            if (currentDemoIndex >= demoObjects.Count)
            {
                currentDemoIndex = 0;
            }
        }
    }

    [System.Serializable]
    public class LEDEffectDemoEffect
    {
        public List<DisplayLayoutElementBase> demoObjects;
    }
}
