/*
 * Animates colors on a set of other layout elements while any bool game data is true. DataUpdated
 * checks the data each frame and starts TweenRoutine when needed. The routine blends each pair's
 * color1 and color2 by a tween curve every frame until the data turns false. It then resets them
 * to color1. The playing flag keeps only one routine running, and OnDisable and
 * StopCurrentCoroutine clear it.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Display
{
    /// <summary>
    /// One tween target: element is recolored, blending from color1 toward color2 by the tween
    /// value.
    /// </summary>
    [Serializable]
    public class DisplayLayoutElementColorPair
    {
        public DisplayLayoutElementBase element;
        public ColorStyleNamesDisplay color1;
        public ColorStyleNamesDisplay color2;

        public DisplayLayoutElementColorPair(DisplayLayoutElementBase element, ColorStyleNamesDisplay color1, ColorStyleNamesDisplay color2)
        {
            this.element = element;
            this.color1 = color1;
            this.color2 = color2;
        }
    }

    public class DisplayLayoutElementColorTween : DisplayLayoutElementBase
    {
        [SerializeField]
        private float tweenLoopsPerSecond = 1f;

        [SerializeField]
        private float tweenMinRunTime = 1f;

        [SerializeField]
        private List<DisplayLayoutElementColorPair> displayLayoutElementColorPairsList;

        [SerializeField]
        private Tween tween;

        //whether we're playing or not, defaults to static color
        private bool playing;
        private Coroutine blinkingCoroutine;
        private bool runTween;
        /// <summary>
        /// Cached so the routine does not allocate a new yield instruction each frame.
        /// </summary>
        readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

        protected override void DataUpdated()
        {
            // Recomputed every frame; the running routine reads the same field, so a frame where
            // all data is false ends its loop on its next iteration.
            runTween = false;
            foreach (var item in data)
            {
                if (Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataBool(item))
                {
                    runTween = true;
                }
            }
            if (runTween)
            {
                // Prevents a second routine from starting while one is already animating.
                if (playing)
                {
                    return;
                }
                blinkingCoroutine = StartCoroutine(TweenRoutine());
            }
        }


        //stops the Coroutine and restores the default colors
        public void StopCurrentCoroutine()
        {
            // Stopping the routine this way skips its tail, so elements end at color2 via
            // SetDefaultColor and tween.ResetInternalTimes is not called.
            if (blinkingCoroutine != null)
            {
                StopCoroutine(blinkingCoroutine);
            }
            playing = false;
            SetDefaultColor();
        }

        //hiding the element stops the tween's coroutine, so it starts again when shown
        private void OnDisable()
        {
            playing = false;
        }

        //sets every element to its default color
        private void SetDefaultColor()
        {
            foreach (DisplayLayoutElementColorPair item in displayLayoutElementColorPairsList)
            {
                item.element.SetColor(ColorStyleUtil.GetDisplayColorFromStyle(item.color2));
            }
        }

        //tween between colors
        private IEnumerator TweenRoutine()
        {
            playing = true;
            // Phase in seconds wrapped into [0,1], one loop per second, e.g. 0.98 plus a 0.05
            // frame becomes 1.03 and then 0.03.
            var time = 0f;
            while (runTween)
            {
                time += Time.deltaTime;
                if (time > 1f)
                {
                    time %= 1f;
                }
                // The tween maps the phase to a blend factor; Color.Lerp clamps it to [0,1], so
                // overshooting curves saturate at either color.
                var currentTime = tween.TweenValue(time);

                foreach (DisplayLayoutElementColorPair item in displayLayoutElementColorPairsList)
                {
                    var result = Color.Lerp(ColorStyleUtil.GetDisplayColorFromStyle(item.color1), ColorStyleUtil.GetDisplayColorFromStyle(item.color2), currentTime);
                    item.element.SetColor(result);
                }
                yield return waitForEndOfFrame;
            }

            // Runs only when the loop exits normally, restoring color1 on every element before
            // clearing playing.
            foreach (DisplayLayoutElementColorPair item in displayLayoutElementColorPairsList)
            {
                item.element.SetColor(ColorStyleUtil.GetDisplayColorFromStyle(item.color1));
            }

            tween.ResetInternalTimes();
            playing = false;
        }
    }
}
