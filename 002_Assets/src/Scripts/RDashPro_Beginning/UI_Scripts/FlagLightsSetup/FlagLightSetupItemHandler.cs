/*
 * Sets up one flag-light configuration row. Init rebuilds the left and right LED selector groups
 * and wraps each selector in an LEDLightColor that holds a default color and an output index. It
 * then pushes those colors to the selectors, locks the selectors, fills in the title and
 * subscribes to the row's toggle button. A toggle change updates itemEnabled and the canvas-group
 * and shadow pair, then hands this handler to the registered toggle actions. LEDLightColor ties
 * one selector to its color and index and forwards the selector's click and color-change events to
 * its own listener lists, passing the index along.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using static UnityEngine.Color;

public class FlagLightSetupItemHandler : MonoBehaviour
{
   [SerializeField] private LEDSelectorGroup ledSelectorGroupRight;
   [SerializeField] private LEDSelectorGroup ledSelectorGroupLeft;
   [SerializeField] private ToggleButtonHandler toggleButtonHandler;
   [SerializeField] public FIA_Flags fiaFlag;

   [SerializeField] private TextMeshProUGUI titleText;
   [SerializeField] private string titleTextStart, titleTextEnd;
   [SerializeField] private LocalizedString titleLocalized;

   [SerializeField] private uint blinkRate;

   [SerializeField] private Color[] defaultFlagLightColors;

   /// <summary>
   /// Maps screen position to output index: position n, counting the left group first and then the
   /// right, gets flagLightColorIndexOverrides[n]. With three selectors per side, the left ones get
   /// 0..2 and the right ones 3..5. More selectors than entries here, or than entries in
   /// defaultFlagLightColors, throws an IndexOutOfRangeException.
   /// </summary>
   private int[] flagLightColorIndexOverrides = {0, 1, 2, 3, 4, 5};
   
   private List<LEDLightColor> flagLightColors = new List<LEDLightColor>();
   
   
   /// <summary>
   /// Kept out of Unity serialization, so this list is filled only at runtime through
   /// AddToggleAction.
   /// </summary>
   [NonSerialized]
   private List<Action<FlagLightSetupItemHandler>> toggleActions = new List<Action<FlagLightSetupItemHandler>>();

   [SerializeField] private CanvasGroup canvasGroup;
   [SerializeField]
   private GameObject shadow;

   public LocalizedString TitleLocalized
   {
      get => titleLocalized;
      set
      {
         titleLocalized = value;
         UpdateLocalizedTitleText();
      }
   }

   /// <summary>
   /// FormerlySerializedAs lets values saved under the old field name 'enabled' load into this
   /// field.
   /// </summary>
   [FormerlySerializedAs("enabled")] public bool itemEnabled;
   
   
   /// <summary>
   /// Order matters here: the selectors must be rebuilt before RepopulateFlagLightColors reads
   /// them, and each LEDLightColor gets its selector before any color is applied to it.
   /// </summary>
   public void Init()
   {
      RebuildSelectors();

      RepopulateFlagLightColors();

      ApplyColorsOnFlagLightColors();

      SetLEDSelectorGroupsInteractableState(false);

      UpdateLocalizedTitleText();

      SubscribeToToggleButtonAction();
      
      UpdateCanvasGroupState(!itemEnabled);
   }

   private void RebuildSelectors()
   {
      ledSelectorGroupLeft.RebuildSelectors();
      ledSelectorGroupRight.RebuildSelectors();
   }

   /// <summary>
   /// Recreates every LEDLightColor, so the new objects start with empty click and color-change
   /// listener lists, and nothing added to the old ones is carried over.
   /// </summary>
   private void RepopulateFlagLightColors()
   {
      flagLightColors.Clear();

      var fillIndex = 0;
      
      foreach (var ledSelectorHandler in ledSelectorGroupLeft.GetLEDSelectorHandlers())
      {
         AddNewFlagLightColor(ledSelectorHandler, flagLightColorIndexOverrides[fillIndex], fillIndex);
         fillIndex++;
      }

      foreach (var ledSelectorHandler in ledSelectorGroupRight.GetLEDSelectorHandlers())
      {
         AddNewFlagLightColor(ledSelectorHandler, flagLightColorIndexOverrides[fillIndex], fillIndex);
         fillIndex++;
      }
   }
   
   private void AddNewFlagLightColor(LEDSelectorHandler selector, int indexOverride, int uiIndex)
   {
      var ledLightColor = new LEDLightColor();
      ledLightColor.SetLEDSelector(selector);
      // uiIndex picks the default color by screen position, while indexOverride only sets the
      // output index. SetColor with its default argument also pushes the color to the selector
      // right away.
      ledLightColor.SetColor(defaultFlagLightColors[uiIndex]);
      ledLightColor.index = indexOverride;
      
      flagLightColors.Add(ledLightColor);
   }

   private void SetLEDSelectorGroupsInteractableState(bool state)
   {
      ledSelectorGroupLeft.SetGroupInteractableState(state);
      ledSelectorGroupRight.SetGroupInteractableState(state);
   }

   /// <summary>
   /// Keeps the caller's array itself rather than a copy. The rebuild resets every color to its
   /// default.
   /// </summary>
   public void ChangeFlagLightColorIndexOverride(int[] overrides)
   {
      flagLightColorIndexOverrides = overrides;
      RepopulateFlagLightColors();
   }
   
   private void ApplyColorsOnFlagLightColors()
   {
      foreach (var ledLightColor in flagLightColors)
      {
         ledLightColor.ApplyColorToLEDSelector(false);
      }
   }
   
   private void UpdateLocalizedTitleText()
   {
      titleText.text = titleTextStart + titleLocalized.GetLocalizedString() + titleTextEnd; //pattern that adds 'Respond to Flags ' wrapping around the actual title for that flag. By decision of the creator
   }

   private void SubscribeToToggleButtonAction()
   {
      // On each iteration, itemEnabled and the canvas state are set from the toggle value before
      // the action receives this handler, so a listener can read the new state from itemEnabled.
      toggleButtonHandler.AddToToggleButtonDelegate(toggleValue =>
      {
         foreach (var action in toggleActions)
         {
            itemEnabled = toggleValue;
            UpdateCanvasGroupState(!itemEnabled);
            action.Invoke(this); //give out new  state through reference to this class toggleActions.invoke(this)]
         }
      });
   }
   public void AddToggleAction(Action<FlagLightSetupItemHandler> action)
   {
      toggleActions.Add(action);
   }
   
   
   public List<LEDLightColor> GetFlagLightColors()
   {
      return flagLightColors;
   }

   public uint GetBlinkRate()
   {
      return blinkRate;
   }

   /// <summary>
   /// Stored as given. Any uint is accepted, and nothing else is refreshed here.
   /// </summary>
   public void SetBlinkRate(uint blinkRateNew)
   {
      blinkRate = blinkRateNew;
   }
   
   /// <summary>
   /// Callers pass !itemEnabled. An enabled row therefore gets its canvas group disabled and its
   /// shadow shown, and a disabled row gets the reverse.
   /// </summary>
   public void UpdateCanvasGroupState(bool state)
   {
      canvasGroup.enabled = state;
      shadow.SetActive(!state);
   }


   /// <summary>
   /// With noUpdate true, itemEnabled is written directly. Otherwise this method leaves itemEnabled
   /// to whatever SetButtonState triggers, and the canvas state follows the value itemEnabled holds
   /// afterwards.
   /// </summary>
   public void SetEnabledState(bool state, bool noUpdate = false)
   {
      toggleButtonHandler.SetButtonState(state, noUpdate);
      if (noUpdate)
      {
         itemEnabled = state;
      }
      
      UpdateCanvasGroupState(!itemEnabled);
   }
}

[Serializable]
public class LEDLightColor
{
   [SerializeField] private Color color;
   
   [SerializeField] private LEDSelectorHandler ledSelectorHandler;
   public Color Color => color;
   
   //represents the location in the current serial string, readY works like this:
   //<ID>:<r1>,<g1>,<b1>;<r2>,<g2>,<b2>;<r3>,<g3>,<b3>;<r4>,<g4>,<b4>;<r5>,<g5>,<b5>;<r6>,<g6>,<b6>;<blinkRate>|
   //<index> is the led index
   [SerializeField] public int index;

   //We use local delegates to hook up the remote actions in the start function of the calling class ie. FlaglightManager

   public void SetColor(Color value, bool noUpdate = false)
   {
      color = value;
      ApplyColorToLEDSelector(noUpdate);
   }

   public void ApplyColorToLEDSelector(bool noUpdate = false)
   {
      ledSelectorHandler.SetColor(color, noUpdate);
   }
   
   public void SetLEDSelector(LEDSelectorHandler selector)
   {
      ledSelectorHandler = selector;
   }

   #region Color click

   private List<Action<Color, int>> colorClickActions = new List<Action<Color, int>>();

   /// <summary>
   /// Only the first listener hooks RunColorClickActions to the selector, so the selector holds one
   /// subscription however many listeners are added. The same action added twice runs twice.
   /// SetLEDSelector must have been called before this.
   /// </summary>
   public void AddLEDLightColorClickAction(Action<Color,int> action)
   {
      colorClickActions.Add(action);
      
      if (colorClickActions.Count > 1) return;

      ledSelectorHandler.AddSelectorClickAction(RunColorClickActions);
   }
   
   /// <summary>
   /// List.Remove drops only the first matching entry. The selector is unhooked once the list is
   /// empty.
   /// </summary>
   public void RemoveLEDLightColorClickAction(Action<Color, int> action)
   {
      colorClickActions.Remove(action);
      
      if (colorClickActions.Count == 0) {
         ledSelectorHandler.RemoveSelectorClickAction(RunColorClickActions);
      }
   }
   
   /// <summary>
   /// Each listener gets the clicked color together with this entry's index, so one handler can
   /// serve several LEDs and tell them apart.
   /// </summary>
   private void RunColorClickActions(Color ledColor)
   {
      foreach (var act in colorClickActions)
      {
         act.Invoke(ledColor, index);
      }
   }

   #endregion

   #region Color change

   private List<Action<Color, int>> colorChangeActions = new List<Action<Color, int>>();
   
   /// <summary>
   /// Uses the same single-subscription scheme as the click actions: only the first add hooks
   /// RunColorChangedActions to the selector.
   /// </summary>
   public void AddLEDLightColorChangedAction(Action<Color, int> action)
   {
      colorChangeActions.Add(action);
      
      if (colorChangeActions.Count > 1) return;
      
      ledSelectorHandler.AddSelectorOnColorChangedAction(RunColorChangedActions);
   }
   
   public void RemoveLEDLightColorChangedAction(Action<Color, int> action)
   {
      colorChangeActions.Remove(action); 
      
      if (colorChangeActions.Count == 0) {
         ledSelectorHandler.RemoveSelectorOnColorChangedAction(RunColorChangedActions);
      }
   }
   
   private void RunColorChangedActions(Color ledColor)
   {
      foreach (var act in colorChangeActions)
      {
         {
            act.Invoke(ledColor, index);
         }
      }
   }
   #endregion
}
