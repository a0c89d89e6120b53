/*
 * Drives a single warning display across serialized sets of warning icons, normal icons and text
 * fields, gated by a priority. WarningEnable rejects a call while a warning is shown unless
 * overrideOldWarning is set. It also rejects any warning whose priority is below the active one,
 * and both rejections return FULLTRANSPARENT. Otherwise it fills icons, texts and colors and
 * returns the warning's color style. WarningDisable hides the warning icons, clears the texts,
 * shows the normal icons again and resets the priority to -1.
 */
using System.Collections.Generic;
using System.Linq;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Mediators.Handlers
{
    [System.Serializable]
    public class WarningUIHandler
    {
        /// <summary>
        /// When false, texts take their color from a UIColorObjectSetGenericTextMeshSingle
        /// component on the same object instead of the warning color.
        /// </summary>
        [SerializeField] private bool enableTextColor = true;

        [SerializeField] private Image[] warningIcons;
        [SerializeField] private Image[] normalIcons;
        [SerializeField] private TextMeshProUGUI[] warningTexts;
        [SerializeField] private TextMeshProUGUI[] warningSubTexts;
        [SerializeField] private Text[] warningTextsOldStyle;
        
        // only use for testing
        public LocalizedString testWarning;

        private bool warningEnabled;
        private bool defaultImageStored;
        /// <summary>
        /// -1 marks no active warning, so after WarningDisable any priority of -1 or more is
        /// accepted; otherwise it holds the priority of the last accepted warning.
        /// </summary>
        private int currentPriority = -1;
        
        /// <summary>
        /// Original sprites of warningIcons, captured once and kept in the same order, so a warning
        /// without a custom image restores what an earlier custom image replaced.
        /// </summary>
        private List<Sprite> defaultImages = new List<Sprite>();
        
        // add warning message to the Ui
        public ColorStyleNames WarningEnable<T>(WarningUIObject<T> warningUIObject, bool overrideOldWarning = false) where T : System.Enum
        {
            if (warningEnabled && !overrideOldWarning)
            {
                ErrorInformer.AddErrorWithTrace($"Only one device warning is allowed at a time. Returning.");
                return ColorStyleNames.FULLTRANSPARENT;
            }
            
            // was priority smaller than current priority
            if (warningUIObject.priority < currentPriority)
            {
                // abort. a more important warning is active
                return ColorStyleNames.FULLTRANSPARENT;
            }
            
            // Captured on the first accepted warning, before any customImage has replaced a
            // sprite; warningIcons must keep the same length afterwards or defaultImages[i] goes
            // out of range.
            if (!defaultImageStored)
            {
                defaultImages.AddRange(warningIcons.Select(x=>x.sprite));
                defaultImageStored = true;
            }
            
            currentPriority = warningUIObject.priority;

            // get the message text
            string message = string.Empty;
            // An empty localized reference leaves the message blank instead of looking up a
            // string.
            if (!warningUIObject.warningMessage.IsEmpty)
            {
                message = warningUIObject.warningMessage.GetLocalizedString();
            }
            
            // get the submessage text
            string subMessage = string.Empty;
            if (!warningUIObject.warningSubText.IsEmpty)
            {
                subMessage = warningUIObject.warningSubText.GetLocalizedString();
            }

            // get the warning color
            Color warningColor = warningUIObject.WarningColor;
            
            // display the error icon
            for (int i = 0; i < warningIcons.Length; i++)
            {
                var icon = warningIcons[i];
                
                // customImage is applied to every icon; without it each icon gets back its own
                // cached original sprite.
                icon.gameObject.SetActive(true);
                icon.color = warningColor;
                
                // can replace the icon at runtime
                if (warningUIObject.customImage != null)
                {
                    icon.sprite = warningUIObject.customImage;
                } else 
                {
                    icon.sprite = defaultImages[i];
                }
            }
            
            // hide all normal icons
            foreach (var icon in normalIcons)
            {
                icon.gameObject.SetActive(false);
            }
            
            // display the error text
            foreach (var text in warningTexts)
            {
                text.text = message;
                if (enableTextColor)
                {
                    text.color = warningColor;
                } else
                {
                    // Without that component the color is left unchanged, which after
                    // WarningDisable is Color.clear.
                    UIColorObjectSetGenericTextMeshSingle setColor = text.GetComponent<UIColorObjectSetGenericTextMeshSingle>();
                    
                    if (setColor != null)
                    {
                        text.color = setColor.colorToSet.GetColorFromStyle(ColorStyleOffsets.NONE);
                    }
                }
            }
            
            // display the error subtext
            foreach (var text in warningSubTexts)
            {
                text.text = subMessage;
                
                // add error id to message
                if (!warningUIObject.dontShowErrorId && warningUIObject.ErrorId!=0)
                {
                    if(subMessage!=string.Empty)
                        text.text += "\n";

                    text.text += $"Error ID: {warningUIObject.ErrorId}";
                }

                if (enableTextColor)
                {
                    text.color = warningColor;
                } else
                {
                    UIColorObjectSetGenericTextMeshSingle setColor = text.GetComponent<UIColorObjectSetGenericTextMeshSingle>();
                    
                    if (setColor != null)
                    {
                        text.color = setColor.colorToSet.GetColorFromStyle(ColorStyleOffsets.NONE);
                    }
                }
            }
            
            // legacy
            foreach (var text in warningTextsOldStyle)
            {
                text.text = message;
                if (enableTextColor)
                {
                    text.color = warningColor;
                } else
                {
                    UIColorObjectSetGenericTextMeshSingle setColor = text.GetComponent<UIColorObjectSetGenericTextMeshSingle>();
                    
                    if (setColor != null)
                    {
                        text.color = setColor.colorToSet.GetColorFromStyle(ColorStyleOffsets.NONE);
                    }
                }
            }
            
            warningEnabled = true;

            return warningUIObject.warningColorStyle;
        }
        
        // deactivate warning ui
        public void WarningDisable()
        {
            // remove the warning icon
            foreach (var icon in warningIcons)
            {
                // Unity's bool conversion is false for missing or destroyed objects, so a missing
                // reference is logged and skipped and the remaining elements are still reset.
                if (icon)
                {
                    icon.gameObject.SetActive(false);
                    icon.color = Color.clear;
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"Warning icon is null. continuing.");
                }
            }
            
            foreach (var icon in normalIcons)
            {
                if (icon)
                {
                    // Brings back the normal icons that WarningEnable hid.
                    icon.gameObject.SetActive(true);
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"Warning icon is null. continuing.");
                }
            }
            
            // remove the warning text
            foreach (var text in warningTexts)
            {
                if (text)
                {
                    text.text = "";
                    text.color = Color.clear;
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"Warning text is null. continuing.");
                }
            }
            
            // remove the warning sub text
            foreach (var text in warningSubTexts)
            {
                if (text)
                {
                    text.text = "";
                    text.color = Color.clear;
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"Warning text is null. continuing.");
                }
            }
            
            foreach (var text in warningTextsOldStyle)
            {
                if (text)
                {
                    text.text = "";
                    text.color = Color.clear;
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace($"Warning text is null. continuing.");
                }
            }

            warningEnabled = false;
            currentPriority = -1;
        }
    }
}
