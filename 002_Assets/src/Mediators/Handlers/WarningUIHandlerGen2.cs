/*
 * Shows warnings through UIBus. WarningEnable builds one row of strings: the localized title (or
 * UIDataState.NullString), each non-empty subtext, then the error ID. For each warningColors entry
 * whose key matches the warning type, it publishes visibility and content, and it also publishes
 * the style color when that color differs from the last one sent. The generic overload unpacks a
 * WarningUIObject<T> into that call. WarningUIObject and WarningUIObject<T> hold the per-warning
 * setup data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using MyBox;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Mediators.Handlers.Shifter;
using Display.Profile;
using UnityEngine.UIElements;

namespace Mediators.Handlers
{
    [System.Serializable]
    //This one is on the actual UI Object
    public class WarningUIHandlerGen2 : SingletonMonoBehaviour<WarningUIHandlerGen2>
    {
        [SerializeField]
        List<SerializableKeyValuePair<WarningType, ColorStyleNames>> warningColors;

        /// <summary>
        /// Last color published by this instance. It is shared across all identifiers, so a second
        /// identifier whose color equals the previous warning's color does not receive a color
        /// value.
        /// </summary>
        Color LatestColor;

        WarningUIObject warningUIObject;
        public static void WarningEnable(UIIdentifier identifier, WarningType type, string errorID,
            LocalizedString Title, List<LocalizedString> warningSubTexts = null)
        {
            // WarningType.None returns before anything is published.
            if (type == WarningType.None)
                return;

            // The work is deferred until the singleton instance exists, since the code reads
            // Instance fields.
            RunActionWhenInstanceExists(() =>
            {
                // The published value is a list holding a single inner list of strings.
                var newContent = new List<List<string>>
                {
                    new List<string>()
                };


                // The title is tested on its TableReference, while subtexts are tested on their
                // TableEntryReference.
                if (Title.TableReference.ReferenceType == UnityEngine.Localization.Tables.TableReference.Type.Empty)
                {
                    newContent[0].Add(UIDataState.NullString);
                }
                else
                {
                    newContent[0].Add(Title.GetLocalizedString());
                }


                if (warningSubTexts != null)
                {
                    for (var i = 0; i < warningSubTexts.Count; i++)
                    {
                        var warningSubText = warningSubTexts[i];
                        if (warningSubText.TableEntryReference.ReferenceType !=
                            UnityEngine.Localization.Tables.TableEntryReference.Type.Empty)
                        {
                            newContent[0].Add(warningSubText.GetLocalizedString());
                        }
                    }
                }

                // The error ID always goes last. For example, a title, one subtext and an ID give
                // three strings.
                newContent[0].Add(errorID);

                if (Instance.warningColors != null)
                {
                    foreach (var col in Instance.warningColors)
                    {
                        // If no entry matches the type, nothing is published and the warning is
                        // not shown. Each matching entry publishes again.
                        if (col.Key == type)
                        {
                            UIBus.PublishControlVisibility(identifier, true, UIHandlerType.All);
                            UIBus.PublishControlValue(identifier, newContent, UIHandlerType.All);

                            if (Instance.LatestColor != col.Value.GetColorFromStyle())
                            {
                                UIBus.PublishControlValue(identifier, col.Value.GetColorFromStyle(),
                                    UIHandlerType.All);
                                Instance.LatestColor = col.Value.GetColorFromStyle();
                            }
                        }
                    }
                }
            });
        }

        //this is what you will use everytime you want to enable a warning
        public static void WarningEnable<T>(UIIdentifier identifier, WarningUIObject<T> warningUIObjects, WarningType minimumWarningLevel = WarningType.None) where T : Enum
        {
            // The single subtext is always added here. WarningEnable drops it if its entry
            // reference is empty.
            List<LocalizedString> warningSubTexts = new();
            warningSubTexts.Add(warningUIObjects.warningSubText);
            WarningEnable(identifier, warningUIObjects.warningtype, warningUIObjects.ErrorId,
                warningUIObjects.warningMessage, warningSubTexts);
        }

        public static void DisableWarning(WarningUIObject warningUIObject)
        {
        }
    }

    [System.Serializable]
    //This one is set up in the mediator
    public abstract class WarningUIObject
    {

        public WarningType warningtype;
        [SearchableEnum]
        public UIIdentifier warningUIIdentifier;
        public LocalizedString warningMessage;

        [NonSerialized]
        public string ErrorId = "ErrorID has not been set";

        public LocalizedString warningSubText;
        public int priority;
        public Sprite customImage;
        public bool dontShowErrorId;
        public List<uint> errorIdsToIgnore;
    }

    [System.Serializable]
    //This one is set up in the mediator
    public class WarningUIObject<T> : WarningUIObject where T : Enum
    {
        /// <summary>
        /// Enum value tying this warning setup to its source through the generic type T.
        /// </summary>
        public T warningIdentifier;
    }
}
