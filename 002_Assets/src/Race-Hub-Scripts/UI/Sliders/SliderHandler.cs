/*
 * Drives a Unity Slider with optional snapping pips, a fill that can grow from the center, a
 * center snap zone, tooltips, and value text produced by caller-registered delegates. Event
 * handlers and SetSliderValue only record the new value and raise sliderUpdated; LateUpdate then
 * runs UpdateSlider once per frame, which snaps to pips, applies the center snap, refreshes text
 * when needed and recolors the fill. Setup is deferred to the first LateUpdate and repeated on
 * each theme change, rebuilding pips and gradient colors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;
using Optimization;
using UnityEngine;
using UnityEngine.UI;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine.Localization;

public class SliderHandler : MonoBehaviour
{
    public float SliderValue => sliderValue;
    
    /// <summary>
    /// Starts true so the first LateUpdate runs UpdateSlider; it is cleared at the end of each
    /// UpdateSlider and raised again by value changes, SetSliderValue and OnEnable.
    /// </summary>
    [SerializeField] private bool sliderUpdated = true;
    private List<SliderDelegate> sliderDelegate = new List<SliderDelegate>();
    private List<SliderDelegate> sliderDelegateDragEnd = new List<SliderDelegate>();
    /// <summary>
    /// A delegate returns the text to show for a normalized value; a null result leaves the current
    /// text unchanged.
    /// </summary>
    public delegate string SliderDelegate(float sliderVal);

    public CanvasGroup sliderCanvasGroup;
    public Slider slider;
    public RectTransform sliderArea;
    public GameObject pipPrefab;
    public GameObject valueHolder;
    public GameObject sliderImages;
    GameObject tempPip;
    float tempPipPositionX;
    float distanceBetweenPipsFactor;
    Vector3 tempPipPosition;
    public List<GameObject> pips;
    public GameObject pipHolder;
    public UIGradient fillUiGradient;
    public ColorStyleNames fillUiGradientColorLeft;
    public ColorStyleNames fillUiGradientColorRight;
    public ColorStyleNames SliderColor;
    public int pipCount = 0;
    public bool invisiblePips = false;
    public Image imageLeft;
    public Image imageRight;
    public TextMeshProUGUI textLeft;
    public TextMeshProUGUI textRight;
    /// <summary>
    /// Last snapped pip step, from 0 to pipCount - 1, compared against each new calculation to
    /// detect a step change.
    /// </summary>
    private int pipCurrentIndex = 0;
    public int pipCalculatedIndex;
    public float sliderValue;
    private float normalizedSliderValue;
    
    public TextMeshProUGUI sliderValueText;
    public TextMeshProUGUI sliderValueTextTop;
    public TextMeshProUGUI sliderTitle;

    private int iconAndTextDisableTitleXPos = -6;
    private bool pipChanged;
    private bool forceUpdateTextDelegates;
    
    //Only applicable for slideFromCenter
    public bool slideFromCenter;
    //Used for scenarios where the user has to be able to snap to the center (for example, suspension decay, where 0 is off, while 1 & -1 are both extremes)
    public bool centerSnap;
    /// <summary>
    /// Half-width of the snap zone around 0.5 in normalized units; 0.05 snaps anything strictly
    /// between 0.45 and 0.55.
    /// </summary>
    public float centerSnapAmount;
    /// <summary>
    /// centerSnapChanged marks an update where the snap state should refresh text; centerSnapActive
    /// is true while the value sits inside the zone.
    /// </summary>
    private bool centerSnapChanged;
    private bool centerSnapActive;

    /// <summary>
    /// Set once SetupSlider has first run; it also enables the delayed second pass in
    /// UpdateFillColor.
    /// </summary>
    private bool lateStart;
    public bool delegateTest;
    private bool dragging;
    private bool pointerOver;

    public Image handle;
    public Image handleShadow;
    public SliderHandleType sliderHandle;

    [SerializeField] GameObject TooltipFill;
    [SerializeField] GameObject TooltipHandle;
    [SerializeField] GameObject TooltipHolder;

    public LocalizedString stringTooltipFill;
    public LocalizedString stringTooltipHandle;

    public bool disableIconsAndText;
    public bool disableTitle;
    public bool disableValueText;
    public bool restretchSliderImages;
    public bool skipDelegatesOnEnable;
    public bool useTopValue;
    public bool useToolTipOnFill;
    public bool useToolTipOnHandle;
    public bool dragEndOnEnable;
    public int sliderIndex;

    private void LateUpdate() // After everything is done going through the slider
    {
        // Setup waits for the first LateUpdate rather than Start and runs once here; later runs
        // come only from theme changes.
        if (!lateStart)
        {
            SetupSlider();
            lateStart = true;
        }
        
        if (sliderUpdated)
        {
            UpdateSlider();
        }
    }

    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so only enabled sliders rebuild on a theme
        // change and re-enabling does not add a second subscription.
        ColorStyleUtil.ThemeChangedEvent += OnThemeChanged;
        ToggleValueGraphics(false);
        // Unless skipped, re-emits the current text and queues a full update so the slider shows
        // its state when shown again.
        if (!skipDelegatesOnEnable)
        {
            sliderUpdated = true;
            UpdateDelegates();
        }

        if (dragEndOnEnable)
        {
            // Runs the drag-end delegates after the end of this frame rather than immediately.
            StartCoroutine(DragEndOnEnable());
        }
    }

    private void OnDisable()
    {
        ColorStyleUtil.ThemeChangedEvent -= OnThemeChanged;
    }

    private IEnumerator DragEndOnEnable()
    {
        yield return new WaitForEndOfFrame();
        UpdateDelegatesDragEnd();
    }
    
    private void OnThemeChanged(object sender, EventArgs eventArgs)
    {
        SetupSlider();
    }

    private void Start()
    {
        CheckAndAddResolutionChangeAction();
        StartCoroutine(UpdateFillColor());
    }

    void CheckAndAddResolutionChangeAction()
    {
        // Only center-filled sliders register this: their fill anchors follow the handle, so they
        // are recomputed after a resolution change while the slider is active.
        if (slideFromCenter)
        {
            ResolutionChangeUtil.AddResolutionChangeAction(delegate
            {
                if (gameObject.activeInHierarchy) CenterSliderFill();
            });
        }
    }

    void SetupSlider()
    {
        ApplyFillUIGradientColorStyle(
            ColorStyleUtil.GetColorFromStyle(fillUiGradientColorLeft, ColorStyleOffsets.NONE),
            ColorStyleUtil.GetColorFromStyle(fillUiGradientColorRight, ColorStyleOffsets.NONE));

        if (pipCount > 0)
        {
            // A center-filled slider needs an odd step count so one step sits exactly at the
            // center; 4 becomes 5.
            if (slideFromCenter && pipCount % 2 != 1) //PIPCOUNT CHECK
            {
                pipCount++;
                ErrorInformer.AddErrorWithTrace("pipcount was not an odd number while slideFromCenter was true. This is not allowed. Pipcount changed from " + (pipCount-1) + " to " + pipCount, null);
            }
            // One step would make pipCount - 1 zero, which CheckPipIndexBasedOnSliderValue divides
            // by, so the slider falls back to having no steps.
            if (pipCount == 1) //PIPCOUNT CHECK
            {
                pipCount = 0;
                ErrorInformer.AddErrorWithTrace("pipcount was 1. This is not allowed.", null);
            }
            // Invisible pips on a center slider still get the single center marker; otherwise
            // invisible pips get no objects, though snapping still uses pipCount.
            if (invisiblePips && slideFromCenter)
            {
                GenerateCenterPip();
            }
            else if (!invisiblePips)
            {
                GeneratePips(pipCount);
            }
            
            setActivePips(0);
        }else if (slideFromCenter)
        {
            // With no steps, a center slider still shows the center marker.
            GenerateCenterPip();
        }
        
        if(disableIconsAndText)
        {
            sliderImages.SetActive(false);
            // Moves the title to a fixed x of -6, keeping y and z, to take the space of the hidden
            // icons.
            Vector3 tempPos = sliderTitle.rectTransform.localPosition;
            tempPos = new Vector3(iconAndTextDisableTitleXPos, tempPos.y, tempPos.z);
            sliderTitle.rectTransform.localPosition = tempPos;
        }

        if (disableTitle)
        {
            sliderTitle.gameObject.SetActive(false);
        }

        if (delegateTest)
        {
            AddToSliderDelegate(delegate(float value) { return value.ToString(); });
        }

        if (disableValueText)
        {
            valueHolder.SetActive(false);
        }

        if (restretchSliderImages)
        {
            // Makes each side image square at half its texture width, so a 128-pixel texture gives
            // 64 by 64.
            imageLeft.rectTransform.sizeDelta = new Vector2(imageLeft.sprite.texture.width / 2, imageLeft.sprite.texture.width / 2);
            imageRight.rectTransform.sizeDelta = new Vector2(imageRight.sprite.texture.width / 2, imageRight.sprite.texture.width / 2);
        }
        if (!useTopValue)
        {
            sliderValueTextTop.gameObject.SetActive(false);
        }

        UpdateSliderHandleStyle(sliderHandle);

        if(TooltipFill)
        {
            if(useToolTipOnFill)
            {
                TooltipFill.SetActive(true);
                TooltipFill.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringTooltipFill;

                // Reparenting waits until the end of the frame in SetTooltipParent, keeping the
                // tooltip's world position.
                if (TooltipHolder != null)
                    StartCoroutine(SetTooltipParent(TooltipFill));
                    
                
            }
            else
            {
                TooltipFill.SetActive(false);
            }

        }
        if (TooltipHandle)
        {
            if (useToolTipOnHandle)
            {
                TooltipHandle.SetActive(true);
                TooltipHandle.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringTooltipHandle;
            }
            else
            {
                TooltipHandle.SetActive(false);
            }
        }
    }

    public void SetInteractable(bool state)
    {
        if (sliderCanvasGroup)
        {
            // The canvas group is enabled while the slider is not interactable and disabled while
            // it is, so its settings apply only in the non-interactable state.
            sliderCanvasGroup.enabled = !state;
        }
    }

    private IEnumerator SetTooltipParent(GameObject tooltip)
    {
        yield return new WaitForEndOfFrame();
        tooltip.transform.SetParent(TooltipHolder.transform, true);
    }

    void GenerateCenterPip()
    {
        // GeneratePips(3) creates a single pip at half the width, because the two end steps never
        // get objects; that pip gets the left style color (lerp 0) and is shown active.
        GeneratePips(3);
        pips[0].GetComponent<SliderPipHandler>().SetPipColorValueActive(GetPipActiveColor(0));
        pips[0].GetComponent<SliderPipHandler>().SetPipColorActive();
    }

    public void UpdateSliderHandleStyle(SliderHandleType handleType)
    {
        // Only the standard handle keeps its shadow; the sprite is null when SliderHandleUtil has
        // no entry for the type.
        if(handleType != SliderHandleType.STANDARD)
            handleShadow.color = Color.clear;
        handle.sprite = SliderHandleUtil.GetSliderHandleSprite(handleType);
    }
    
    void UpdateDelegates()
    {
        // Every delegate writes the text in turn, so the last one returning non-null wins.
        foreach (var sliderDelegateFunction in sliderDelegate)
        {
            SetSliderValueText(sliderDelegateFunction.Invoke(sliderValue));
        }

        forceUpdateTextDelegates = false;
    }
    
    void UpdateDelegatesDragEnd()
    {
        foreach (var sliderDelegateFunction in sliderDelegateDragEnd)
        {
            SetSliderValueText(sliderDelegateFunction.Invoke(sliderValue));
        }
    }

    void SetSliderValueText(string text)
    {
        if (text != null)
        {
            sliderValueTextTop.text = text;
            sliderValueText.text = text;
        }
    }
    
    void UpdateSlider()
    {
        // Order matters: pip snapping may rewrite slider.value, so sliderValue is read after it,
        // and the center snap then overrides that.
        if (pipCount > 0)
        {
            pipChanged = CheckPipIndexBasedOnSliderValue();
        }

        UpdateSliderValue();
        
        if (centerSnap)
        {
            CheckCenterSnap();
        }

        // Text refreshes when there are no pips and either no center snap or a moved snap state
        // (every update outside the zone, once on entering it), when the value has just entered
        // the zone, when the pip step changed, or when SetSliderValue forced it.
        if (pipCount == 0 && (!centerSnap || centerSnapChanged) || (centerSnapChanged && centerSnapActive) || pipChanged || forceUpdateTextDelegates)
        {
            UpdateDelegates();
        }
        
        StartCoroutine(UpdateFillColor());
        sliderUpdated = false;
    }

    IEnumerator UpdateFillColor()
    {
        // The first pass runs at once; after setup, a second pass waits while
        // GraphicsOptimization.graphicsUpdateNotNeeded is true, then one more end of frame, and
        // repeats the same work.
        UpdateFillColorFinal();

        if (lateStart)
        {
            while (GraphicsOptimization.graphicsUpdateNotNeeded) yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UpdateFillColorFinal();
        }
    }

    void UpdateFillColorFinal()
    {
        // The fill runs between the handle and the center, so the keys are swapped below the
        // midpoint: the left style color always sits at the center and the right color at the
        // handle end.
        if (slideFromCenter)
        {
            CenterSliderFill();
            if (sliderValue > 0.5f)
            {
                ApplyFillUIGradientColorStyle(
                    ColorStyleUtil.GetColorFromStyle(fillUiGradientColorLeft, ColorStyleOffsets.NONE),
                    ColorStyleUtil.GetColorFromStyle(fillUiGradientColorRight, ColorStyleOffsets.NONE));
            }
            else
            {
                ApplyFillUIGradientColorStyle(
                    ColorStyleUtil.GetColorFromStyle(fillUiGradientColorRight, ColorStyleOffsets.NONE),
                    ColorStyleUtil.GetColorFromStyle(fillUiGradientColorLeft, ColorStyleOffsets.NONE));
            }
        }
        else
        {
            ApplyFillUIGradientColorStyle(
                ColorStyleUtil.GetColorFromStyle(fillUiGradientColorLeft, ColorStyleOffsets.NONE),
                ColorStyleUtil.GetColorFromStyle(fillUiGradientColorRight, ColorStyleOffsets.NONE));
        }

        // Disabling and re-enabling the gradient component makes it apply the keys just set.
        fillUiGradient.enabled = false;
        fillUiGradient.enabled = true;
    }

    void CenterSliderFill()
    {
        // Anchors span from the handle to the center in either direction: a handle at 0.3 gives
        // 0.3 to 0.5, and one at 0.8 gives 0.5 to 0.8; zero sizeDelta makes the fill match the
        // anchors exactly.
        slider.fillRect.anchorMin = new Vector2(Mathf.Clamp(slider.handleRect.anchorMin.x, 0, 0.5f), 0);
        slider.fillRect.anchorMax = new Vector2(Mathf.Clamp(slider.handleRect.anchorMin.x, 0.5f, 1), 1);
        slider.fillRect.sizeDelta = new Vector2(0f, 0f);
    }

    void UpdateSliderValue()
    {
        // With maxValue 10 and value 7, sliderValue becomes 0.7.
        sliderValue = slider.value / slider.maxValue;
    }

    public void SetSliderValue(float value, bool noUpdate = false, bool forceUpdateText = false)
    {
        // Values are normalized: 0 to 1, or -1 to 1 only for center sliders; anything else is
        // logged and ignored.
        if (value > 1 || value < -1)
        {
            ErrorInformer.AddErrorWithTrace("Tried to set slider value to " + value + " this is more than 1 or less than -1, this is not allowed. Use normalized slider values.", null);
            return;
        }

        if (value < 0 && !slideFromCenter)
        {
            ErrorInformer.AddErrorWithTrace("Tried to set slider value to " + value + " while slideFromCenter was false. This is less than 0. This is not allowed. Use normalized slider values.", null);
            return;
        }

        slider.value = slider.maxValue * value;

        if (forceUpdateText)
        {
            // Makes the next UpdateSlider run the text delegates even when no pip or snap change
            // occurred.
            forceUpdateTextDelegates = true;
        }
        
        SetNormalizedSliderValue();
        
        UpdateSliderValue();
        
        // With noUpdate the flag is left as it was, so LateUpdate does not snap, recolor or
        // refresh text for this value.
        if(!noUpdate)
            sliderUpdated = true;
    }
    
    void CheckCenterSnap()
    {
        // Inside the open interval around 0.5, the value and the slider are pinned to the center,
        // and centerSnapChanged is raised only on the entering call and cleared on later calls
        // inside; outside, it is raised on every call.
        if (sliderValue > 0.5f - centerSnapAmount && sliderValue < 0.5f + centerSnapAmount)
        {
            sliderValue = .5f;
            slider.value = sliderValue * slider.maxValue;
            if (!centerSnapActive)
            {
                centerSnapActive = true;
                centerSnapChanged = true;
                return;
            }
        }
        else
        {
            centerSnapActive = false;
            centerSnapChanged = true;
            return;
        }

        centerSnapChanged = false;
    }

    void ApplyFillUIGradientColorStyle(Color left, Color right)
    {
        // Two opaque keys, left color at time 0 and right at 1, replace the gradient of the fill
        // effect.
        GradientColorKey[] gck = new GradientColorKey[2];
        GradientAlphaKey[] gak = new GradientAlphaKey[2];

        gck[0].color = left;
        gck[0].time = 0;
        gck[1].color = right;
        gck[1].time = 1;
        gak[0].alpha = 1;
        gak[0].time = 0;
        gak[1].alpha = 1;
        gak[1].time = 1;
        fillUiGradient.EffectGradient.SetKeys(gck, gak);
    }

    void GeneratePips(int amountOfPips)
    {
        // Old pips are removed first so repeated setup, for example on a theme change, does not
        // stack pips.
        DestroyPips();
        // Only the inner steps get objects, amountOfPips - 2 of them; pip i sits at width * (i +
        // 1) / (amountOfPips - 1), so 5 steps place three pips at a quarter, a half and three
        // quarters of the width.
        for (int i = 0; i < amountOfPips - 2; i++)
        {
            tempPip = Instantiate<GameObject>(pipPrefab);
            distanceBetweenPipsFactor = 1f / (amountOfPips - 1);

            float width = sliderArea.rect.width;
            float dbp = width * distanceBetweenPipsFactor;
            float centerOffset = width * distanceBetweenPipsFactor * i;

            tempPip.transform.SetParent(pipHolder.transform);
            tempPipPositionX = dbp + centerOffset;
            tempPipPosition.Set(tempPipPositionX, 0, sliderArea.position.z);
            tempPip.GetComponent<RectTransform>().localPosition =
                tempPipPosition;
            GeneratePipColors(i, amountOfPips);
            pips.Add(tempPip);
        }
    }

    void GeneratePipColors(int index, int amountOfPips)
    {
        // Every generated pip gets the midpoint of the two style colors as its active color.
        tempPip.GetComponent<SliderPipHandler>().SetPipColorValueActive(GetPipActiveColor(0.5f));
    }

    Color GetPipActiveColor(float lerpValue)
    {
        // Blends only RGB between the two style colors and forces alpha to 1; lerp 0.5 gives the
        // midpoint.
        var leftColor = ColorStyleUtil.GetColorFromStyle(fillUiGradientColorLeft, ColorStyleOffsets.NONE);
        var rightColor = ColorStyleUtil.GetColorFromStyle(fillUiGradientColorRight, ColorStyleOffsets.NONE);
        
        var pipActiveColorR = Mathf.Lerp(leftColor.r, rightColor.r, lerpValue);
        var pipActiveColorG = Mathf.Lerp(leftColor.g, rightColor.g, lerpValue);
        var pipActiveColorB = Mathf.Lerp(leftColor.b, rightColor.b, lerpValue);

        return new Color(pipActiveColorR, pipActiveColorG, pipActiveColorB, 1f);
    }

    void setActivePips(int pipIndex)
    {
        for (int i = 0; i < pips.Count; i++)
        {
            // Position of pip i as a fraction, (i + 1) / pipCount.
            float pipIterDistance = (1f / pipCount) * (i+1);

            bool active = false;

            if (slideFromCenter)
            {
                // In center mode the middle pip is always lit; above the center, the lit pips are
                // those at or past 0.5 that the value exceeds, and below it, those at or before
                // 0.5 that the value is under.
                if (i == pips.Count / 2)
                {
                    active = true;
                }
                else if (normalizedSliderValue > 0.5f)
                {
                    if (pipIterDistance < 0.5f)
                        active = false;
                    else if (normalizedSliderValue > pipIterDistance)
                        active = true;
                }
                else
                {
                    if (pipIterDistance > 0.5f)
                        active = false;
                    else if (normalizedSliderValue < pipIterDistance)
                        active = true;
                }
            }
            else
            {
                // Pip i marks step i + 1, so step 2 lights pips 0 and 1.
                active = i < pipIndex; 
            }
            

            if(active)
                pips[i].GetComponent<SliderPipHandler>().SetPipColorActive();
            else
            {
                pips[i].GetComponent<SliderPipHandler>().SetPipColorInactive();
            }
        }
    }

    void DestroyPips()
    {
        foreach (GameObject TempPip in pips)
        {
            Destroy(TempPip);
        }
        pips.Clear();
    }

    public void OnSliderValueChanged()
    {
        SetNormalizedSliderValue();
        
        UpdateSliderValue();
        sliderUpdated = true;

        
    }

    public void OnSliderValueChangedOnPointerDown()
    {
        // Pointer down flags an update only when the value moved by more than 0.0001, so a press
        // without movement causes no work.
        var lastNormalizedSliderValue = normalizedSliderValue;

        SetNormalizedSliderValue();
        UpdateSliderValue();
        
        if (Math.Abs(lastNormalizedSliderValue - normalizedSliderValue) > 0.0001f)
        {
            sliderUpdated = true;
        }
    }

    public void OnSliderValueChangedPointerUp()
    {
        SetNormalizedSliderValue();
        UpdateSliderValue();
        // Drag-end delegates run immediately here, then the change is logged with the scene path,
        // the shown text and the internal value.
        UpdateDelegatesDragEnd();
        ErrorInformer.AddMessage("User changed slider value for slider: " + ScenePathUtil.GetTransformScenePath(transform) + " New value: " + sliderValueText.text + " with internal value: " + sliderValue);
    }

    public void SetNormalizedSliderValue()
    {
        normalizedSliderValue = slider.value / slider.maxValue;
    }

    public void AddToSliderDelegate(SliderDelegate sliderDelegateFunction)
    {
        sliderDelegate.Add(sliderDelegateFunction);
    }

    public void AddToSliderDelegateDragEnd(SliderDelegate sliderDelegateFunction)
    {
        sliderDelegateDragEnd.Add(sliderDelegateFunction);
    }

    //Normalized SLider Index
    public bool CheckPipIndexBasedOnSliderValue()
    {
        if (pipCount <= 0)
            return false;
        
        // A half-step bias makes the truncation below round to the nearest step: with 5 steps the
        // bias is 0.125, so 0.6 gives 2.9 and step 2, while 0.65 gives 3.1 and step 3.
        float normalizeBias = 1f / ((pipCount-1) * 2);
        
        float val = (normalizedSliderValue + normalizeBias) * (pipCount-1);
        pipCalculatedIndex = (int)val;

        // On the same step, slider.value is still snapped back onto it, but no change is reported.
        if (pipCalculatedIndex == pipCurrentIndex)
        {
            slider.value = slider.maxValue * pipCurrentIndex / (pipCount - 1);
            return false;
        }

        pipCurrentIndex = pipCalculatedIndex;

        // Keeps the stored index at most pipCount - 1.
        if (pipCurrentIndex > pipCount - 1)
        {
            pipCurrentIndex = pipCount - 1;
        }

        slider.value = slider.maxValue * pipCurrentIndex / (pipCount - 1);
        setActivePips(pipCurrentIndex);

        return true;
    }

    public void ToggleValueGraphics(bool toggle)
    {
        // Never shows the holder when value text is disabled.
        if (disableValueText)
            return;
        valueHolder.SetActive(toggle);
    }

    void UpdateValueGraphicsState()
    {
        // Value graphics are visible while dragging or hovering.
        if (dragging || pointerOver)
            ToggleValueGraphics(true);
        else
        {
            ToggleValueGraphics(false);
        }
    }

    public void SetDraggingState(bool state)
    {
        if (dragging == state) return;
        dragging = state;
        UpdateValueGraphicsState();
    }

    public void SetPointerOverState(bool state)
    {
        if (pointerOver == state) return;

        pointerOver = state;
        // While the left button is held, hover changes are only recorded, and visibility follows
        // the dragging state until release.
        if (!Input.GetMouseButton(0)) // Only update the state when not dragging
            UpdateValueGraphicsState();
    }
}
