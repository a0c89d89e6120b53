/*
 * Links an HSV color picker to an LED image in the product graphics. Init runs once and registers
 * a delegate that paints LEDImage with every color the picker reports. The Add methods pass
 * callers' color and brightness callbacks straight to the picker or its brightness slider. The
 * setters push colors and brightness into the picker, while SetGraphicsColorRGB paints only the
 * image, bypassing the picker.
 */
using System;
using System.Collections.Generic;
using LEDHandling;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.ProductGraphics
{
    public class ProductLEDGraphicsColorHandler : MonoBehaviour
    {
        public LEDColorPickerHSV colorPicker;
        public Image LEDImage;
        /// <summary>
        /// Stays null until Init, so SetGraphicsColorRGB does nothing before then.
        /// </summary>
        private Action<Color> currentColorChangedAction;
        private bool initialized;
        private List<Action<float>> dragActions = new List<Action<float>>();
        private List<Action<float>> dragEndActions = new List<Action<float>>();

        public void Init()
        {
            // The guard keeps repeated Init calls from registering the painting delegate more than
            // once.
            if (initialized)
            {
                return;
            }
            initialized = true;
            SetupColorChangedAction();
            colorPicker.AddColorChangedAction(currentColorChangedAction);
        }

        private void SetupColorChangedAction()
        {
            currentColorChangedAction = (color) =>
            {
                LEDImage.color = color;
            };
        }

        public void AddColorChangedAction(Action<Color> action)
        {
            colorPicker.AddColorChangedAction(action);
        }

        public void AddColorChangedDragEndAction(Action<Color> action)
        {
            colorPicker.AddColorChangedDragEndAction(action);
        }

        public void AddBrightnessDragAction(Action<float> action)
        {
            // The wrapper only forwards the value; its null return is whatever the slider delegate
            // type expects.
            colorPicker.brightnessSliderHandler.AddToSliderDelegateDragEnd(delegate(float value)
            {
                action.Invoke(value);
                return null;
            });
        }

        public void AddBrightnessDragEndAction(Action<float> action)
        {
            colorPicker.brightnessSliderHandler.AddToSliderDelegateDragEnd(delegate(float value)
            {
                action.Invoke(value);
                return null;
            });
        }

        public void SetColorRGB(Color color, bool noUpdate = false)
        {
            // noUpdate is forwarded to the picker unchanged.
            colorPicker.SetColorAndPickerPositionFromRGB(color, noUpdate);
        }

        public void SetGraphicsColorRGB(Color color)
        {
            currentColorChangedAction?.Invoke(color);
        }

        public void SetColorHSV(Color color)
        {
            colorPicker.SetColorAndPickerPositionFromHSV(color);
        }

        public void SetBrightnessNormalized(float brightness)
        {
            // Out-of-range input is clamped and reported. For example, -0.2 becomes 0 and 1.5
            // becomes 1, each adding an error message.
            if (brightness < 0)
            {
                brightness = 0;
                ErrorInformer.AddErrorMessage("Normalized brightness was lower than 0. Oops?");
            }

            if (brightness > 1)
            {
                brightness = 1;
                ErrorInformer.AddErrorMessage("Normalized brightness was higher than 1. Oops?");
            }
            
            colorPicker.brightnessSliderHandler.SetSliderValue(brightness, false, false);
        }
        
        public void SetBrightnessRaw(float brightness)
        {
            // A raw value outside rawRangeMin..rawRangeMax is reported with a trace but still
            // passed on unclamped.
            if (brightness < colorPicker.rawRangeMin || brightness > colorPicker.rawRangeMax)
            {
                ErrorInformer.AddErrorWithTrace($"ProductLEDGraphicsColorHandler. Raw brightness is out of range! Why not use normalized brightness and avoid the headache?");
            }
            
            colorPicker.SetSliderBrightness(brightness);
        }
    }
}
