/*
 * Cycles through demoObjects, showing one at a time for timePerDemo seconds. It drives the fade
 * plane material's alpha up over the last fadeTime seconds of each demo and down over the first
 * fadeTime seconds of the next. Update counts a timer down; when the timer drops below zero,
 * NextDemo switches the active object and the timer restarts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LEDHandling
{
    public class LEDDemo : MonoBehaviour
    {
        [SerializeField]
        private float timePerDemo = 5;
        [SerializeField]
        private float fadeTime = 1;

        private float currentTimeLeftThisDemo;
        private float timeThisDemo = 0;

        public List<GameObject> demoObjects;

        private Color colorFade = Color.clear;

        public Material matFadeImage;
        public GameObject gameObjectFadePlane;

        private int currentDemoIndex;
        void Start()
        {
            matFadeImage.color = colorFade;
            gameObjectFadePlane.SetActive(true);
        }

        void Update()
        {
            // The timer starts at 0, so the first switch, which shows index 0, happens on the
            // second frame.
            if (currentTimeLeftThisDemo < 0)
            {
                currentTimeLeftThisDemo = timePerDemo;
                NextDemo();
            }
            
            currentTimeLeftThisDemo -= Time.deltaTime;

            // Fade-in: fadeTime - clamped grows from 0 to fadeTime over the last fadeTime seconds
            // and is normalized against 0..fadeTime into alpha. With fadeTime 1 and 0.25 s left,
            // it is 0.75.
            if (currentTimeLeftThisDemo <= fadeTime)
            {
                float clamped = Mathf.Clamp(currentTimeLeftThisDemo, 0f, fadeTime);

                float time = NormalizationUtil.GetNormalizedValue(Mathf.Clamp(fadeTime - clamped, 0f, fadeTime), 0f, fadeTime);
                
                colorFade.a = time;
                matFadeImage.color = colorFade;
            }

            timeThisDemo = timePerDemo - currentTimeLeftThisDemo;

            // Fade-out at the start of a demo: the alpha input falls from fadeTime to 0 as
            // timeThisDemo grows.
            if (timeThisDemo < fadeTime)
            {
                float time = NormalizationUtil.GetNormalizedValue(fadeTime - timeThisDemo, 0f, fadeTime);
                
                colorFade.a = time;
                matFadeImage.color = colorFade;
            }

            // Between the two fade windows, the plane is reset to fully transparent, and only when
            // it is not already clear.
            if (timeThisDemo > fadeTime && colorFade != Color.clear && currentTimeLeftThisDemo > fadeTime)
            {
                colorFade = Color.clear;
                matFadeImage.color = colorFade;
            }
        }

        private void NextDemo()
        {
            // Activates only the current index and deactivates the rest, then advances with
            // wrap-around; an empty list leaves the index at 0.
            for (int i = 0; i < demoObjects.Count; i++)
            {
                if (i == currentDemoIndex)
                {
                    demoObjects[i].SetActive(true);
                }
                else
                {
                    demoObjects[i].SetActive(false);
                }
            }

            currentDemoIndex++;
            if (currentDemoIndex >= demoObjects.Count)
            {
                currentDemoIndex = 0;
            }
        }

        /// <summary>
        /// float.Parse uses the current culture and throws on text that is not a number.
        /// </summary>
        public void SetDemoTime(string str)
        {
            timePerDemo = float.Parse(str);
        }

        public void SetFadeTime(string str)
        {
            fadeTime = float.Parse(str);
        }
    }
}
