/*
 * Fades a list of graphics in or out by scaling each one's alpha against a base alpha recorded for
 * it. OnEnable records those base alphas into a dictionary; StartFadeIn and StartFadeOut stop any
 * running fade, then either jump straight to the end state or start a coroutine that waits an
 * optional delay and steps the alpha once per frame. SetAlphas is the single place colors are
 * written, and it refetches base alphas when the dictionary and the list differ in size.
 */
using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class GraphicsFader : MonoBehaviour
    {
        [SerializeField] private float timeToFadeIn = 1.0f;
        [SerializeField] private float timeToFadeOut = 1.0f;
        
        [SerializeField] private List<Graphic> graphics;

        [SerializeField] private float timeToWaitBeforeFadeIn;
        [SerializeField] private float timeToWaitBeforeFadeOut;

        private Coroutine currentFadeInRoutine;
        private Coroutine currentFadeOutRoutine;
        
        /// <summary>
        /// Base alpha per graphic that fade factors multiply. Entries are only ever added, so a
        /// graphic keeps its first recorded alpha even after fades change its color.
        /// </summary>
        private Dictionary<Graphic, float> initialGraphicsAlphas = new Dictionary<Graphic, float>();

        private void OnEnable()
        {
            FetchInitialAlphas();
        }


        private void FetchInitialAlphas()
        {
            if (initialGraphicsAlphas == null)
            {
                ErrorInformer.AddErrorMessage("Can't fetch initial graphics alphas because the dictionary is null. Did you attempt to fetch too early?");
                return;
            }
            
            foreach (Graphic graphic in graphics)
            {
                if (graphic == null)
                {
                    ErrorInformer.AddErrorMessage("Can't fetch initial graphics alpha for graphic because it's null.");
                    continue;
                }

                // The key check stops a repeated OnEnable from replacing the base with a partly
                // faded alpha.
                if (!initialGraphicsAlphas.ContainsKey(graphic))
                {
                    initialGraphicsAlphas.Add(graphic, graphic.color.a);
                }
            }
        }

        public void StartFadeIn(bool skipFade)
        {
            // Both routines are stopped so a fade-in and a fade-out never run at once on the same
            // graphics.
            StopExistingRoutine(currentFadeInRoutine);
            StopExistingRoutine(currentFadeOutRoutine);
            
            if (skipFade)
            {
                // Factor 1 restores each graphic's base alpha, not full opacity.
                SetAlphas(1f);
                return;
            }
            
            currentFadeInRoutine = StartCoroutine(CO_FadeInRoutine(timeToWaitBeforeFadeIn,timeToFadeIn));
        }

        public void StartFadeOut(bool skipFade)
        {
            StopExistingRoutine(currentFadeOutRoutine);
            StopExistingRoutine(currentFadeInRoutine);
            
            if (skipFade)
            {
                SetAlphas(0f);
                return;
            }
            
            currentFadeOutRoutine = StartCoroutine(CO_FadeOutRoutine(timeToWaitBeforeFadeOut, timeToFadeOut));
        }

        private void StopExistingRoutine(Coroutine routine)
        {
            if (routine == null)
            {
                return;
            }
            
            StopCoroutine(routine);
        }

        private void SetAlphas(float alphaFactor)
        {
            // If we start while the graphics were not active, we need to refetch the alpha values.
            if (graphics.Count != initialGraphicsAlphas.Count)
            {
                FetchInitialAlphas();
            }
            
            Color color = Color.clear;
            
            // Iterates the dictionary rather than the list, so only graphics with a recorded alpha
            // are touched.
            foreach (KeyValuePair<Graphic, float> initialGraphicsAlpha in initialGraphicsAlphas)
            {
                color = initialGraphicsAlpha.Key.color;
                initialGraphicsAlpha.Key.color = new Color(color.r, color.g, color.b, initialGraphicsAlpha.Value * alphaFactor);
            }
        }
        
        private IEnumerator CO_FadeInRoutine(float timeToWait = 0f, float timeToFade = 1f)
        {
            if (timeToWait > 0f)
            {
                yield return new WaitForSeconds(timeToWait);
            }

            // The remaining time counts down from timeTotal; with a fade time of 0 the loop is
            // skipped and SetAlphas(1f) applies at once without dividing by zero.
            float timeTotal = timeToFade;
            
            while (timeToFade > 0f)
            {
                if (timeToFade < 0f)
                {
                    timeToFade = 0f;
                }
                
                timeToFade -= Time.deltaTime;
                // Factor is the elapsed share: a 1 s fade after a 0.25 s frame leaves 0.75
                // remaining, giving 0.25 of the base alpha.
                SetAlphas((1f - (timeToFade / timeTotal)));

                yield return new WaitForEndOfFrame();
            }
            
            // Writes the exact end value, since the last frame's step rarely lands on zero.
            SetAlphas(1f);
        }
        
        private IEnumerator CO_FadeOutRoutine(float timeToWait = 0f, float timeToFade = 1f)
        {
            if (timeToWait > 0f)
            {
                yield return new WaitForSeconds(timeToWait);
            }

            float timeTotal = timeToFade;
            
            while (timeToFade > 0f)
            {
                if (timeToFade < 0f)
                {
                    timeToFade = 0f;
                }
                
                timeToFade -= Time.deltaTime;
                // Fade-out uses the remaining share directly, so the same 0.25 s frame gives 0.75.
                SetAlphas(timeToFade / timeTotal);

                yield return new WaitForEndOfFrame();
            }
            
            SetAlphas(0f);
        }
    }
}
