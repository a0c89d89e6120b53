/*
 * Drives a circular HSV color picker: the cursor's angle around the frame's center gives hue, its
 * distance between two radii gives saturation, and a brightness slider gives value. PickColor
 * turns the mouse position into an angle and a clamped distance. SetColorAndPickerPositionFromRGB
 * and SetColorAndPickerPositionFromHSV turn a given color back into those same fields. Both paths
 * end in UpdateColor, which builds the plain, LED-compensated and full-brightness colors, moves
 * the cursor and fires the live callback lists. The drag-end lists fire from OnPointerUp and from
 * the slider's drag-end delegate. With enableBlackColorSupport set, a small inner radius yields
 * black.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Display;
using Optimization;
using Race_Hub_Scripts.Services;

namespace LEDHandling
{
    public class LEDColorPickerHSV : MonoBehaviour
    {
        /// <summary>
        /// Live callbacks, run by UpdateColor on every change unless noUpdate is set. Each list
        /// receives one form of the color: plain, LED-compensated, or full brightness together with
        /// the brightness value. Actions are only ever added, so registering one twice calls it
        /// twice.
        /// </summary>
        private List<Action<Color>> colorChangedActions = new List<Action<Color>>();
        private List<Action<Color>> colorChangedActionsCompensated = new List<Action<Color>>();
        private List<Action<Color, float>> colorChangedActionsFullBrightness = new List<Action<Color, float>>();
        /// <summary>
        /// Counterparts of the three lists above, run only by RunColorChangedActionsOnEndDrag when
        /// a cursor or slider drag finishes.
        /// </summary>
        private List<Action<Color>> colorChangedActionsOnEndDrag = new List<Action<Color>>();
        private List<Action<Color>> colorChangedActionsCompensatedOnEndDrag = new List<Action<Color>>();
        private List<Action<Color, float>> colorChangedActionsFullBrightnessOnDragEnd = new List<Action<Color, float>>();
        /// <summary>
        /// Bounds of the brightness value that the slider's normalized position is mapped into, and
        /// mapped back out of in SetSliderBrightness.
        /// </summary>
        public float rawRangeMin = 0.3f;
        public float rawRangeMax = 1f;

        /// <summary>
        /// Enables the inner off zone: a cursor inside maximumDistanceOff gives black, and Start
        /// shows the black circle object only when this is set.
        /// </summary>
        public bool enableBlackColorSupport = false;

        public Color colorRGB;
        /// <summary>
        /// Same hue and saturation as colorRGB but with value forced to 1, or to 0 in the off zone;
        /// it is passed to callbacks together with brightnessValue.
        /// </summary>
        public Color colorRGBFullBrightness;
        public Color colorRGBCompensated;
        public float saturation;
        
        public ColorStyleNames defaultColor;
        public float ReturnColorRFactor = 1f;
        public float ReturnColorGFactor = 1f;
        public float ReturnColorBFactor = 1f;
        public Vector2 direction;
        public float distanceFromCenter;

        public float
            distanceClamped; //distance for the cursor clamped between two values that define the max and min value in the color picker

        public float
            maxDistanceCompensationPercentage; //the maximum percentage of the color picker in which the cursor can move

        public float
            minDistanceCompensationPercentage; //the minimum percentage of the color picker in which the cursor can move

        public float
            maximumDistance; //the maximum distance in pixels in which the cursor can move

        public float
            minimumDistance; //the minimum distance in pixels in which the cursor can move

        /// <summary>
        /// Percentages and derived pixel radii of the inner off zone, computed from the picker
        /// width in the same way as the normal radii.
        /// </summary>
        public float maxDistanceCompensationPercentageOff;
        public float minDistanceCompensationPercentageOff = 0f;
        public float maximumDistanceOff;
        public float minimumDistanceOff;
        /// <summary>
        /// True when the last placement fell inside the off zone; it forces saturation and value to
        /// 0 in UpdateColor.
        /// </summary>
        public bool isAtOffDistance;

        /// <summary>
        /// Hue angle in degrees, measured clockwise from straight up, kept in the range (0, 360].
        /// </summary>
        public float angle;
        /// <summary>
        /// Saturation from 0 to 1, taken from the clamped distance between minimumDistance and
        /// maximumDistance; it goes negative inside the off zone, where it is not used.
        /// </summary>
        public float saturationNormalized;

        public Vector2 coordinates;

        /// <summary>
        /// Picker size in canvas-scaled pixels; only x feeds the four radii.
        /// </summary>
        public Vector2 finalScale;
        private Vector2 sizeDelta; //the size delta of the RectTransform

        private Canvas canvas;
        private Vector2 canvasScale;

        public GameObject pickerObj; //the cursor in the color picker

        public GameObject frame; //the frame of the picker

        public GameObject gameObjectBlackCircle;

        public Slider brightnessSlider;
        public SliderHandler brightnessSliderHandler;
        public float brightnessValue;
        public bool useColorLEDGammaCorrection;
        public Image testImage;

        /// <summary>
        /// Caches the RectTransform size and the parent canvas, then derives the pixel radii as
        /// scaled width times percentage. For example, width 400 on a 0.5-scaled canvas gives 200,
        /// and a max percentage of 0.45 gives a 90-pixel maximum radius.
        /// </summary>
        private void Awake()
        {
            /*
             * Get the width and height of the image to map them with the width and the height of the color picker and also get the width and height of the canvas and multiplicate them with the size delta to resize the color picker accordingly.
             */

            sizeDelta = GetComponent<RectTransform>().sizeDelta;
            // Requires a Canvas in the parent chain; CalculateMinAndMaxDistance reads it again on
            // every pick.
            canvas = GetComponentInParent<Canvas>();
            canvasScale = new Vector2(canvas.transform.localScale.x, canvas.transform.localScale.y);
            finalScale = new Vector2(sizeDelta.x * canvasScale.x, sizeDelta.y * canvasScale.y);

            maximumDistance = (finalScale.x) * maxDistanceCompensationPercentage;
            minimumDistance = (finalScale.x) * minDistanceCompensationPercentage;
            maximumDistanceOff = (finalScale.x) * maxDistanceCompensationPercentageOff;
            minimumDistanceOff = (finalScale.x) * minDistanceCompensationPercentageOff;
        }

        private void Start()
        {
            gameObjectBlackCircle.SetActive(enableBlackColorSupport);
            // Slider subscriptions are deferred to the end of the first frame, so slider moves
            // before then do not update the color.
            StartCoroutine(SubscribeInOneFrame());
        }

        IEnumerator SubscribeInOneFrame()
        {
            yield return new WaitForEndOfFrame();
            SubscribeToSliderDelegate();
            SubscribeToSliderDelegateDragEnd();
        }

        public void OnEndDrag()
        {
            RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
        }

        /// <summary>
        /// Ends a cursor interaction: releases the render camera registered under this instance's
        /// ID, then runs the drag-end callbacks with the current colors.
        /// </summary>
        public void OnPointerUp()
        {
            RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
            RunColorChangedActionsOnEndDrag();
        }

        public void AddColorChangedAction(Action<Color> action)
        {
            colorChangedActions.Add(action);
        }

        public void AddColorChangedActionCompensated(Action<Color> action)
        {
            colorChangedActionsCompensated.Add(action);
        }

        public void AddColorChangedFullBrightnessAction(Action<Color, float> action)
        {
            colorChangedActionsFullBrightness.Add(action);
        }

        public void AddColorChangedDragEndAction(Action<Color> action)
        {
            colorChangedActionsOnEndDrag.Add(action);
        }

        public void AddColorChangedDragEndActionCompensated(Action<Color> action)
        {
            colorChangedActionsCompensatedOnEndDrag.Add(action);
        }

        public void AddColorChangedFullBrightnessDragEndAction(Action<Color, float> action)
        {
            colorChangedActionsFullBrightnessOnDragEnd.Add(action);
        }

        /// <summary>
        /// Each slider change recomputes the color through UpdateColor and hands back the value as
        /// a truncated percent string, for example 0.456 gives "45%". Without a handler, only an
        /// error message is recorded.
        /// </summary>
        public void SubscribeToSliderDelegate()
        {
            if (brightnessSliderHandler != null)
            {
                brightnessSliderHandler.AddToSliderDelegate((value) =>
                {
                    OnBrightnessSliderChanged();
                    return ((int)(value * 100f)).ToString() + "%";
                });
            }
            else
            {
                ErrorInformer.AddErrorMessage(
                    "No slider handler assigned to LEDColorPickerHSV. You won't be able to control slider brightness.");
            }
        }

        /// <summary>
        /// Same as above for the slider's drag end, which fires the drag-end callbacks instead of
        /// recomputing the color.
        /// </summary>
        public void SubscribeToSliderDelegateDragEnd()
        {
            if (brightnessSliderHandler != null)
            {
                brightnessSliderHandler.AddToSliderDelegateDragEnd((value) =>
                {
                    RunColorChangedActionsOnEndDrag();
                    return ((int)(value * 100f)).ToString() + "%";
                });
            }
            else
            {
                ErrorInformer.AddErrorMessage(
                    "No slider handler assigned to LEDColorPickerHSV. You won't be able to control slider brightness.");
            }
        }

        public void PickColor()
        {
            /*
             * Every time PickColor is called we get the vector between the center of the image and the mouse,
             * get the magnitude via pythagorean theorem and finally calculate the angle via the tangent of the two vectors
             * that are the coordinates of the mouse in regard to the picker. Which is what we are looking for, the angle
             * which we are going to use to determine, based on its value, what color to show
             */
            direction = (Vector2)Input.mousePosition - (Vector2)frame.transform.position;
            distanceFromCenter = Mathf.Sqrt(direction.x * direction.x + direction.y * direction.y);
            // Atan2 takes x first, so 0° points straight up and angles grow clockwise: (1,0) gives
            // 90, (0,-1) gives 180 and (-1,0) gives -90.
            angle = Mathf.Atan2(direction.x, direction.y) * 180 / Mathf.PI;
            // Moves non-positive angles into range: -90 becomes 270, and exactly 0 becomes 360,
            // which reaches HSVToRGB as hue 1.
            angle = angle > 0 ? angle : angle + 360;

            // Radii are refreshed on every pick, so any change of canvas scale since Awake is
            // taken into account.
            CalculateMinAndMaxDistance();
            // Inside the off radius with black support, the cursor is clamped to the off ring and
            // the color becomes black. Otherwise it is clamped to the normal ring: with radii
            // 20..90, a mouse at 150 px sits at 90 and one at 10 sits at 20.
            if (distanceFromCenter < maximumDistanceOff && enableBlackColorSupport)
            {
                distanceClamped = Mathf.Clamp(distanceFromCenter, minimumDistanceOff, maximumDistanceOff);
                isAtOffDistance = true;
            }
            else
            {
                distanceClamped = Mathf.Clamp(distanceFromCenter, minimumDistance, maximumDistance);
                isAtOffDistance = false;
            }

            UpdateColor();
        }

        /// <summary>
        /// noUpdate lets the SetColorAndPickerPosition methods place the cursor and recompute the
        /// colors without firing the live callbacks.
        /// </summary>
        private void UpdateColor(bool noUpdate = false)
        {
            /*
             * Using the distance and the angle calculated on PickColor to determine the new color and also get the new
             * coordinates in which to place the picker cursor
             */

            CalculateSaturation();

            // Without a slider handler, the normalized slider value 1 is used.
            if (brightnessSliderHandler == null)
            {
                CalculateBrightnessValue(1);
            }
            else
            {
                CalculateBrightnessValue(brightnessSliderHandler.sliderValue);
            }

            // Hue is angle/360. In the off zone both saturation and value are 0, giving black
            // whatever the hue.
            colorRGB = Color.HSVToRGB(angle / 360, isAtOffDistance ? 0 : saturationNormalized,
                isAtOffDistance ? 0 : brightnessValue);
            colorRGBFullBrightness = Color.HSVToRGB(angle / 360, isAtOffDistance ? 0 : saturationNormalized,
                isAtOffDistance ? 0 : 1);
            colorRGBCompensated = UtilsGeneric.ColorUnityColorToLEDConversionUtil.GetLEDColor(colorRGB);

            // Inverse of the Atan2 in PickColor: sin on x and cos on y put the cursor along the
            // mouse direction at distanceClamped from the frame center. For example, angle 90 and
            // distance 60 give center + (60, 0).
            coordinates = new Vector2(
                frame.transform.position.x + (distanceClamped) * Mathf.Sin((Mathf.PI / 180) * angle),
                frame.transform.position.y + (distanceClamped) * Mathf.Cos((Mathf.PI / 180) * angle));

            pickerObj.transform.position = coordinates;

            if (!noUpdate)
            {
                RunColorChangedActions();
            }

            // Keeps the render camera on under this instance's ID; it is released again on pointer
            // up, end drag, disable and destroy.
            RTT3DCameraUtil.EnableRTT3DCamera(GetInstanceID());

            if (testImage != null)
            {
                testImage.color = colorRGB;
            }
        }

        private void RunColorChangedActions()
        {
            foreach (Action<Color> action in colorChangedActions)
            {
                action(colorRGB);
            }

            foreach (Action<Color> action in colorChangedActionsCompensated)
            {
                action(colorRGBCompensated);
            }

            foreach (Action<Color, float> action in colorChangedActionsFullBrightness)
            {
                action(colorRGBFullBrightness, brightnessValue);
            }
        }

        /// <summary>
        /// Logs the new color with the picker's scene path, then runs the three drag-end lists in
        /// the same order as the live ones.
        /// </summary>
        private void RunColorChangedActionsOnEndDrag()
        {
            ErrorInformer.AddMessage(
                "User picked new color for color picker: " + ScenePathUtil.GetTransformScenePath(transform) +
                " New color: " + colorRGB.ToString());
            foreach (Action<Color> action in colorChangedActionsOnEndDrag)
            {
                action(colorRGB);
            }

            foreach (Action<Color> action in colorChangedActionsCompensatedOnEndDrag)
            {
                action(colorRGBCompensated);
            }

            foreach (Action<Color, float> action in colorChangedActionsFullBrightnessOnDragEnd)
            {
                action(colorRGBFullBrightness, brightnessValue);
            }
        }

        /// <summary>
        /// Maps the slider's normalized value into the raw brightness range
        /// rawRangeMin..rawRangeMax and stores it as the HSV value.
        /// </summary>
        public void CalculateBrightnessValue(float normalizedSliderValue)
        {
            brightnessValue = NormalizationUtil.GetRawValue(normalizedSliderValue, rawRangeMin, rawRangeMax, false);
        }

        public void SetSliderBrightness(float value)
        {
            // Values 0.001 to 0.005 away from rawRangeMin snap to it: with a min of 0.3, an input
            // of 0.303 becomes 0.3, while 0.3005 or 0.31 stay as given.
            float diff = MathF.Abs(value - rawRangeMin);
            if (diff > 0.001 && diff < 0.005)
            {
                value = rawRangeMin;
            }

            // Converts the raw brightness back into the slider's normalized position before the
            // handler is set.
            value = NormalizationUtil.GetNormalizedValue(value, rawRangeMin, rawRangeMax, false, false);

            if (brightnessSliderHandler != null)
            {
                brightnessSliderHandler.SetSliderValue(value, true, false);
            }
        }

        public void OnBrightnessSliderChanged()
        {
            UpdateColor(false);
        }

        /// <summary>
        /// Same computation as Awake, but it reuses the cached sizeDelta and canvas, so Awake must
        /// have run first.
        /// </summary>
        private void CalculateMinAndMaxDistance()
        {
            canvasScale = new Vector2(canvas.transform.localScale.x, canvas.transform.localScale.y);
            finalScale = new Vector2(sizeDelta.x * canvasScale.x, sizeDelta.y * canvasScale.y);

            maximumDistance = (finalScale.x) * maxDistanceCompensationPercentage;
            minimumDistance = (finalScale.x) * minDistanceCompensationPercentage;
            maximumDistanceOff = (finalScale.x) * maxDistanceCompensationPercentageOff;
            minimumDistanceOff = (finalScale.x) * minDistanceCompensationPercentageOff;
        }

        /// <summary>
        /// HSVColor carries hue in r, saturation in g and value in b, each from 0 to 1, as
        /// SetColorAndPickerPositionFromRGB packs them. A nonzero brightness argument overrides b
        /// for the slider; 0 means b is used.
        /// </summary>
        public void SetColorAndPickerPositionFromHSV(Color HSVColor, bool noUpdate = false, float brightness = 0)
        {
            /*
             * Sets the cursor according to the HSV color in the picker and updates its position
             */

            float brightnessToUse;
            if (brightness != 0)
            {
                brightnessToUse = brightness;
            }
            else
            {
                brightnessToUse = HSVColor.b;
            }

            angle = HSVColor.r * 360;


            // A zero maximumDistance means the radii have not been computed yet (or the percentage
            // is zero), so Awake is run first to cache the size and the canvas.
            if (maximumDistance == 0)
                Awake();

            CalculateMinAndMaxDistance();


            // A black color (value 0) with black support maps saturation onto 0..(max-min) without
            // the min offset, so low saturations land inside the off radius. Otherwise saturation
            // spans min..max: S 0.5 with radii 20..100 gives 60.
            if (HSVColor.b == 0 && enableBlackColorSupport)
            {
                distanceFromCenter = HSVColor.g * (maximumDistance - minimumDistance);
            }
            else
            {
                distanceFromCenter = (HSVColor.g * (maximumDistance - minimumDistance)) + minimumDistance;
            }

            // Same off-zone test as in PickColor, applied here to the distance derived from
            // saturation.
            if (distanceFromCenter < maximumDistanceOff && enableBlackColorSupport)
            {
                distanceClamped = Mathf.Clamp(distanceFromCenter, minimumDistanceOff, maximumDistanceOff);
                isAtOffDistance = true;
            }
            else
            {
                distanceClamped = Mathf.Clamp(distanceFromCenter, minimumDistance, maximumDistance);
                isAtOffDistance = false;
            }

            CalculateSaturation();

            // The cursor is positioned here as well; UpdateColor below computes the same
            // coordinates again.
            coordinates = new Vector2(
                frame.transform.position.x + (distanceClamped) * Mathf.Sin((Mathf.PI / 180) * angle),
                frame.transform.position.y + (distanceClamped) * Mathf.Cos((Mathf.PI / 180) * angle));

            pickerObj.transform.position = coordinates;

            // Set before UpdateColor, because UpdateColor derives brightnessValue from the
            // handler's slider value.
            SetSliderBrightness(brightnessToUse);

            UpdateColor(noUpdate);

            // Coroutines cannot start on an inactive object, so the one-frame render request is
            // made only while the picker is active.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(RTT3DCameraUtil.Render1Frame());
            }
        }

        public void SetColorAndPickerPositionFromRGB(Color RGB, bool noUpdate = false, float brightness = 0)
        {
            /*
             * Sets the cursor according to the RBG color in the picker and updates its position
             */
            Color.RGBToHSV(RGB, out float H, out float S, out float V);
            // Packs H, S and V into the r, g and b channels of a Color, as
            // SetColorAndPickerPositionFromHSV expects; alpha defaults to 1.
            Color color = new Color(H, S, V);
            SetColorAndPickerPositionFromHSV(color, noUpdate, brightness);
        }

        /// <summary>
        /// Linear position of distanceClamped between the two radii, for example 55 within 20..90
        /// gives 0.5. maximumDistance must differ from minimumDistance.
        /// </summary>
        public void CalculateSaturation()
        {
            saturationNormalized = (distanceClamped - minimumDistance) / (maximumDistance - minimumDistance);
        }

        /// <summary>
        /// Releases the render camera under this instance's ID whenever the picker goes inactive,
        /// as OnDestroy does on destruction.
        /// </summary>
        private void OnDisable()
        {
            RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
        }

        private void OnDestroy()
        {
            RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
        }
    }
}
