/*
 * Colors tire and brake temperature readouts from the thresholds stored in the current display
 * profile. Start pulls the profile's WheelInfoElementData, then builds one color matcher per
 * layout element and caps the brake particle at the critical brake temperature. The two text
 * elements use the text normal color and the brake graphic uses the graphics one, while the
 * warning and critical colors are shared by all three.
 */
using Display.Profile;
using UnityEngine;
using ProfileManagement;

public class WheelInfoElement : MonoBehaviour {

  [SerializeField] 
  private WheelInfoElementData elementData;

  [SerializeField]
  private Display.DisplayLayoutElementColor tireTextColor;

  [SerializeField]
  private Display.DisplayLayoutElementColor brakeTextColor;

  [SerializeField]
  private Display.DisplayLayoutElementColor brakeGraphicColor;

  [SerializeField]
  private Display.DisplayLayoutElementParticle brakeParticle;

  [SerializeField]
  private ColorStyleNamesDisplay normalColorGraphics = ColorStyleNamesDisplay.COLORPOP1_LIGHTBLUE;
  [SerializeField]
  private ColorStyleNamesDisplay nornalColorText;
  
  [SerializeField]
  private ColorStyleNamesDisplay warningColor = ColorStyleNamesDisplay.WARNING_YELLOW;
  
  [SerializeField]
  private ColorStyleNamesDisplay criticalColor = ColorStyleNamesDisplay.NEGATIVE_RED;
  

  void Start()
  {
    GetProfileSettings();
  }
  
  private void GetProfileSettings() {
    var serializables = ProfileManagerHandler.Display.GetCurrentProfileSerializablesSingle();
    // With no profile loaded nothing is applied: the matchers and the particle limit are left as
    // they were, and elementData keeps its serialized values.
    if (serializables == null) {
      return;
    }
    
    elementData = serializables.wheelInfoElementData;
    UpdateDisplayLayoutElementsWithData();
  }

  private void UpdateDisplayLayoutElementsWithData() {
    brakeParticle.SetFloatLimit(elementData.brakeTempCritical);
    
    tireTextColor.UpdateFloatMatcher(CreateFloatMatcher(elementData.wheelTempNormal, elementData.wheelTempWarning, elementData.wheelTempCritical, true));
    brakeTextColor.UpdateFloatMatcher(CreateFloatMatcher(elementData.brakeTempNormal, elementData.brakeTempWarning, elementData.brakeTempCritical, true));
    brakeGraphicColor.UpdateFloatMatcher(CreateFloatMatcher(elementData.brakeTempNormal, elementData.brakeTempWarning, elementData.brakeTempCritical, false));
  }

  Display.DisplayColorFloatMatch CreateFloatMatcher(float normal, float warning, float critical, bool forTextElement) {
    Display.DisplayColorFloatMatch floatMatcher = new();
    var normalCol = forTextElement ? nornalColorText : normalColorGraphics;
    // Breakpoints go in ascending order when the thresholds do; with the tire defaults they are 0
    // grey, float.Epsilon normal, 85 normal, 100 warning and 120 critical, so exactly zero has its
    // own grey entry apart from every positive value.
    floatMatcher.AddMatch(0, ColorStyleNamesDisplay.SUBTLE_GREY);
    floatMatcher.AddMatch(float.Epsilon, normalCol);
    floatMatcher.AddMatch(normal, normalCol);
    floatMatcher.AddMatch(warning, warningColor);
    floatMatcher.AddMatch(critical, criticalColor);

    return floatMatcher;
  }
}
