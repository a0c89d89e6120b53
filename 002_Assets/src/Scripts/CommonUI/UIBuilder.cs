/*
 * Builds dialog-style UI at runtime from prefabs. SpawnMasterFrame creates a centred, padded root
 * frame and stores its RectTransform, and every other Spawn and Add method builds either on that
 * stored root or on a frame the caller passes in. Sub-frames are always parented to the current
 * master, so SpawnMasterFrame must run before SpawnSubFrame, the Add...Frame helpers, AddImage
 * with automatic width, or the Get methods. Content methods instantiate text, title, button,
 * checkbox, image and input-field prefabs from UIBuilderSerializedVars into a given frame and
 * return the created component for further setup. A new SpawnMasterFrame call replaces the stored
 * master, so later sub-frames go under the newest root.
 */
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIBuilder
{
    /// <summary>
    /// The most recent root frame. It is null until SpawnMasterFrame has run, and SpawnSubFrame,
    /// AddImage and both Get methods read it.
    /// </summary>
    private RectTransform masterTransform;

    public RectTransform SpawnMasterFrame(Transform parentTransform, int posX, int posY, int width,UIBuilderLayoutGroup layoutType = UIBuilderLayoutGroup.Vertical, string frameName = "")
    {
        UIBuilderFrame frame = UIBuilderUtil.InstantiateNewFrame(parentTransform, layoutType, frameName);

        frame.SetPos(posX, posY);
        // Height starts at 0. The enabled ContentSizeFitter, with vertical PreferredSize set
        // below, grows it to fit the children while the width stays fixed.
        frame.SetSize(width, 0);
        frame.SetContentSizeFitterState(true);

        var compLayoutGroup = frame.GetLayoutGroup() as HorizontalOrVerticalLayoutGroup;
        // Padding of 24 on every side and spacing of 8 are applied only to horizontal or vertical
        // layouts. A Grid or None frame yields null here and keeps its prefab values.
        if (compLayoutGroup != null)
        {
            compLayoutGroup.padding.left = 24;
            compLayoutGroup.padding.right = 24;
            compLayoutGroup.padding.top = 24;
            compLayoutGroup.padding.bottom = 24;
            compLayoutGroup.spacing = 8;
        }

        frame.SetAnchor(UIBuilderAnchorX.Center, UIBuilderAnchorY.Center);
        frame.SetPivot(UIBuilderPivotX.Center, UIBuilderPivotY.Center);

        frame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.PreferredSize);

        masterTransform = frame.GetComponent<RectTransform>();
        return masterTransform;
    }

    public UIBuilderFrame SpawnSubFrame(UIBuilderLayoutGroup layoutType = UIBuilderLayoutGroup.None, string name = "SubFrame")
    {
        // Always parented to masterTransform, not to any caller frame, so nesting needs a later
        // reparent, as AddSpacerFrame does. The name is set after instantiation.
        UIBuilderFrame frame = UIBuilderUtil.InstantiateNewFrame(masterTransform, layoutType);
        frame.gameObject.name = name;
        frame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.PreferredSize);
        return frame;
    }

    public (UIBuilderFrame, ScrollRect) AddScrollFrame(UIBuilderFrame frame, int height)
    {
        GameObject scrollView = frame.AddPrefabToFrame(UIBuilderSerializedVars.GetDefaultScrollViewPrefab());
        var scrollRect = scrollView.GetComponent<ScrollRect>();

        LayoutElement scrollLayout = scrollView.GetComponent<LayoutElement>();
        // Setting min and preferred height to the same value makes the parent layout size the
        // scroll view to this height rather than to its content.
        scrollLayout.preferredHeight = height;
        scrollLayout.minHeight = height;

        // The inner frame sits under the ScrollRect content and is stretched with top 8, right 16,
        // bottom 8 and left 0. The cast to VerticalLayoutGroup relies on the Vertical type
        // requested here. Callers add items to the returned frame.
        UIBuilderFrame scrollFrame = UIBuilderUtil.InstantiateNewFrame(scrollRect.content, UIBuilderLayoutGroup.Vertical);
        scrollFrame.SetStretchOffset(8, 16, 8, 0);
        scrollFrame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.PreferredSize);
        VerticalLayoutGroup scrollFrameLayout = (VerticalLayoutGroup)scrollFrame.GetLayoutGroup();
        scrollFrameLayout.childAlignment = TextAnchor.UpperCenter;
        scrollFrameLayout.spacing = 8;

        return (scrollFrame, scrollRect);
    }

    public UnityEngine.UI.Button AddButtonActive(UIBuilderFrame frame, string buttonString)
    {
        return AddButton(
            UIBuilderSerializedVars.GetDefaultButtonPrefab(),
            frame,
            buttonString
        );
    }

    public UnityEngine.UI.Button AddButtonText(UIBuilderFrame frame, string buttonString)
    {
        return AddButton(
            UIBuilderSerializedVars.GetDefaultButtonTextPrefab(),
            frame,
            buttonString
        );
    }

    /// <summary>
    /// Shared by both public button methods. It disables the button's localization event component
    /// before writing the caller's literal text. It then rebuilds the frame's layout at once, so
    /// the button is already sized when it is returned.
    /// </summary>
    private UnityEngine.UI.Button AddButton(GameObject buttonPrefab, UIBuilderFrame frame, string buttonString)
    {
        GameObject obj = frame.AddPrefabToFrame(buttonPrefab);
        obj.GetComponent<ButtonSerializedValues>().buttonLocalizationEvent.enabled = false;
        obj.GetComponent<ButtonSerializedValues>().buttonText.text = buttonString;
        UIBuilderFrameRebuilderUtil.RebuildFrame(frame);
        return obj.GetComponent<UnityEngine.UI.Button>();
    }


    /// <summary>
    /// The frame must use a horizontal layout group: the explicit cast throws on any other group
    /// type, and a None frame gives null, which fails on the alignment line. autoInit is turned off
    /// so Init runs only after the plain labels, the left-side labels and the localized strings are
    /// set. The frame's minimum size then follows the checkbox rect, rounded, so a 180.4 by 39.6
    /// rect gives 180 by 40.
    /// </summary>
    public ToggleButtonHandler AddCheckBox(UIBuilderFrame frame, UnityEngine.Localization.LocalizedString textOn, UnityEngine.Localization.LocalizedString textOff, bool textLeft)
    {
        ToggleButtonHandler buttonTest = frame.AddPrefabToFrame(UIBuilderSerializedVars.GetDefaultCheckboxPrefab()).GetComponent<ToggleButtonHandler>();
        buttonTest.autoInit = false;
        buttonTest.textOn.text = textOn.GetLocalizedString();
        buttonTest.textOnLeft.text = textOn.GetLocalizedString();
        buttonTest.textOff.text = textOff.GetLocalizedString();
        buttonTest.textOffLeft.text = textOff.GetLocalizedString();
        buttonTest.textOnStringLocalized = textOn;
        buttonTest.textOffStringLocalized = textOff;
        buttonTest.textLeftSide = textLeft;
        RectTransform rTransform = buttonTest.gameObject.GetComponent<RectTransform>();
        var layoutGroup = (HorizontalLayoutGroup)frame.GetLayoutGroup();
        // Text on the left aligns the row to the right, so the label and box end at the right
        // edge; otherwise the row is aligned left.
        if (textLeft)
        {
            layoutGroup.childAlignment = TextAnchor.MiddleRight;
        }
        else
        {
            layoutGroup.childAlignment = TextAnchor.MiddleLeft;
        }

        buttonTest.Init();

        frame.SetMinSize(Mathf.RoundToInt(rTransform.rect.width), Mathf.RoundToInt(rTransform.rect.height));

        return buttonTest;
    }


    public TMPro.TextMeshProUGUI AddText(UIBuilderFrame frame, string textString, TextBaseType textType, ColorStyleNames colorStyle = ColorStyleNames.TEXTNORMAL)
    {
        // Unlike AddButton, text and title do not force a layout rebuild. The colour comes from
        // the named style, normal text by default.
        var titleString = UnityEngine.Object.Instantiate(UIBuilderSerializedVars.GetTextPrefab(textType), frame.transform).GetComponent<TextMeshProUGUI>();
        titleString.text = textString;
        titleString.color = ColorStyleUtil.GetColorFromStyle(colorStyle);
        return titleString;
    }


    public TMPro.TextMeshProUGUI AddTitle(UIBuilderFrame frame, string titleString, TextTitleType titleType, ColorStyleNames colorStyle = ColorStyleNames.TEXTNORMAL)
    {
        var tmpPro = UnityEngine.Object.Instantiate(UIBuilderSerializedVars.GetTitlePrefab(titleType), frame.transform).GetComponent<TextMeshProUGUI>();
        tmpPro.text = titleString;
        tmpPro.color = ColorStyleUtil.GetColorFromStyle(colorStyle);
        return tmpPro;
    }

    public UnityEngine.UI.Image AddImage(UIBuilderFrame frame, Sprite sprite, int minWidth = 0, bool ignoreLayout = false)
    {
        GameObject imgFrame = UnityEngine.Object.Instantiate(UIBuilderSerializedVars.GetDefaultImagePrefab(), frame.transform);

        UnityEngine.UI.Image image = imgFrame.GetComponent<UnityEngine.UI.Image>();
        image.sprite = sprite;

        // A minWidth of 0 or less means automatic. The available width is the master's width minus
        // its left and right padding, and the texture's own width is used unless it is wider.
        // Example: a master 600 wide with padding 24 on each side leaves 552, so a 1000 by 500
        // texture gets 552 and a 400 by 200 texture keeps 400.
        if(minWidth <= 0)
        {     
            //spriteWidth = inner frame width for spawning 
            int spriteWidth = (int)masterTransform.sizeDelta.x;
            spriteWidth -= masterTransform.GetComponent<LayoutGroup>().padding.left;
            spriteWidth -= masterTransform.GetComponent<LayoutGroup>().padding.right;

            //if the texture is wider than the available space, take the available space
            if (sprite.texture.width > spriteWidth)
            {
                minWidth = spriteWidth;

            //otherwise take the texture width
            } else
            {
                minWidth = sprite.texture.width;
            }
        }

        //size based on min width taken together with the actual texture width ratio
        float ratioWidthHeight = sprite.texture.width / (float)sprite.texture.height;

        // Truncated to an int: 552 at ratio 2.0 gives 276, and 400 at ratio 2.0 gives 200. A
        // texture with zero height would make the ratio infinite.
        int newMinHeight = (int)(minWidth / ratioWidthHeight);

        LayoutElement layoutElement = imgFrame.GetComponent<LayoutElement>();
        layoutElement.minHeight = newMinHeight;
        layoutElement.minWidth = minWidth;

        layoutElement.preferredHeight = newMinHeight;
        layoutElement.preferredWidth = minWidth;
        
        // With ignoreLayout the parent layout group skips the image, so only the sizeDelta below
        // sizes it. Otherwise a ContentSizeFitter sizes it from the LayoutElement's preferred
        // values.
        layoutElement.ignoreLayout = ignoreLayout;
        imgFrame.GetComponent<RectTransform>().sizeDelta = new Vector2(minWidth, newMinHeight);
        if(!ignoreLayout)
        {
            ContentSizeFitter slayoutElement = imgFrame.AddComponent<ContentSizeFitter>();
            slayoutElement.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            slayoutElement.verticalFit = ContentSizeFitter.FitMode.PreferredSize;    
        }
        
        return image;
    }


    public TMP_InputField AddInputField(UIBuilderFrame frame, string defaultInput = "")
    {
        var test =  UnityEngine.Object.Instantiate(UIBuilderSerializedVars.GetDefaultInputFieldPrefab(), frame.transform);
        TMP_InputField input = test.GetComponent<TMP_InputField>();
        input.text = defaultInput;

        return input;
    }

    /// <summary>
    /// Creates a stretched, layout-ignoring sub-frame of the master that carries a sliced sprite,
    /// so the border follows the master's size. An Image already on the frame prefab is reused. A
    /// null sprite falls back to the default border. A pixelsPerUnitMultiplier of 2 draws the slice
    /// borders at half size.
    /// </summary>
    public UIBuilderFrame AddBorderFrame(ColorStyleNames borderColor = ColorStyleNames.BACKGROUND, Sprite borderSprite = null)
    {
        UIBuilderFrame testFrame = SpawnSubFrame();

        testFrame.SetFullStretch();
       
        Image img = testFrame.gameObject.GetComponent<Image>();
        if (img == null)
        {
            img = testFrame.gameObject.AddComponent<Image>();
        }

        if (borderSprite == null)
        {
            img.sprite = UIBuilderSerializedVars.GetDefaultBorder();
        }
        else
        {
            img.sprite = borderSprite;
        }
        img.type = Image.Type.Sliced;
        img.pixelsPerUnitMultiplier = 2;
        img.color = ColorStyleUtil.GetColorFromStyle(borderColor);

        return testFrame;
    }

    public UIBuilderFrame AddShadow(Sprite shadowSprite = null, float transparency = 0.9f)
    {
        UIBuilderFrame shadowFrame = SpawnSubFrame();

        if (shadowSprite == null)
        {
            shadowSprite = UIBuilderSerializedVars.GetDefaultShadowSprite();
        }

        // Sprite.border holds left, bottom, right and top, so z is the right border and y the
        // bottom one. The stretched frame is pushed out by these amounts to the right and
        // downward. For example, a border of 12 right and 12 bottom gives offsetMax (12, 0) and
        // offsetMin (0, -12).
        float rightMod = shadowSprite.border.z;
        float bottomMod = -shadowSprite.border.y;

        shadowFrame.SetFullStretch();

        RectTransform paddingTransform = shadowFrame.gameObject.GetComponent<RectTransform>();
        paddingTransform.offsetMin = new Vector2(0, bottomMod);
        paddingTransform.offsetMax = new Vector2(rightMod, 0);

        Image shadowImg = shadowFrame.gameObject.AddComponent<Image>();
        shadowImg.sprite = shadowSprite;
        shadowImg.type = Image.Type.Sliced;

        // A white tint leaves the sprite's own colours unchanged and uses transparency as the
        // alpha, 0.9 by default.
        shadowImg.color = new Color(1, 1, 1, transparency);

        return shadowFrame;
    }

    /// <summary>
    /// Title and content frames are the same vertical sub-frame and differ only in how the caller
    /// uses them.
    /// </summary>
    public UIBuilderFrame AddTitleFrame()
    {
        return SpawnSubFrame(UIBuilderLayoutGroup.Vertical);
    }


    public UIBuilderFrame AddContentFrame()
    {
        return SpawnSubFrame(UIBuilderLayoutGroup.Vertical);
    }

    public UIBuilderFrame AddContentFrameHorizontal()
    {
        return SpawnSubFrame(UIBuilderLayoutGroup.Horizontal);
    }

    /// <summary>
    /// frame to add space between elements. Position must be given by later positioning the frame where it should be, do not use a layout group
    /// </summary>
    /// <param name="spacingOffset"></param>
    public UIBuilderFrame AddSpacerFrame(int spacingOffset = 0, UIBuilderFrame parentFrame = null)
    {
        // Spawned under the master, then reparented when a parent frame is given. Size and minimum
        // size are both spacingOffset on each axis, so a square of that size reserves the space.
        UIBuilderFrame spacerFrame = SpawnSubFrame();
        if(parentFrame != null)
        {
            spacerFrame.transform.SetParent(parentFrame.transform);
        }

        spacerFrame.SetSize(spacingOffset, spacingOffset);
        spacerFrame.SetMinSize(spacingOffset, spacingOffset);

        return spacerFrame;
    }

    /// <summary>
    /// The row's minimum height is the default button prefab's height, so even an empty row
    /// reserves one button's height, and buttons sit 16 apart. AddButtonLink below does the same
    /// with upper-left alignment by default.
    /// </summary>
    public UIBuilderFrame AddButtonFrame(TextAnchor alignment = TextAnchor.UpperRight)
    {
        UIBuilderFrame buttonFrame = SpawnSubFrame(UIBuilderLayoutGroup.Horizontal);
        int buttonHeight = (int)UIBuilderSerializedVars.GetDefaultButtonPrefab().GetComponent<RectTransform>().sizeDelta.y;
        buttonFrame.SetMinSize(0, buttonHeight);
        HorizontalLayoutGroup layoutGroup = (HorizontalLayoutGroup)buttonFrame.GetLayoutGroup();
        layoutGroup.childAlignment = alignment;
        layoutGroup.spacing = 16;

        return buttonFrame;
    }

    public UIBuilderFrame AddButtonLink(TextAnchor alignment = TextAnchor.UpperLeft)
    {
        UIBuilderFrame buttonFrame = SpawnSubFrame(UIBuilderLayoutGroup.Horizontal);
        int buttonHeight = (int)UIBuilderSerializedVars.GetDefaultButtonPrefab().GetComponent<RectTransform>().sizeDelta.y;
        buttonFrame.SetMinSize(0, buttonHeight);
        HorizontalLayoutGroup layoutGroup = (HorizontalLayoutGroup)buttonFrame.GetLayoutGroup();
        layoutGroup.childAlignment = alignment;
        layoutGroup.spacing = 16;

        return buttonFrame;
    }

    public UIBuilderFrame AddBackgroundFrame()
    {
        // Ignoring layout and leaving size fitting unconstrained keeps the 2560 by 2560 fade image
        // centred on the master at a fixed size, however large the master becomes.
        UIBuilderFrame backgroundFrame = SpawnSubFrame();
        backgroundFrame.SetIgnoreLayoutState(true);
        backgroundFrame.SetContentSizeConstraints(ContentSizeFitter.FitMode.Unconstrained, ContentSizeFitter.FitMode.Unconstrained);
        backgroundFrame.SetAnchor(UIBuilderAnchorX.Center, UIBuilderAnchorY.Center);
        backgroundFrame.SetPivot(UIBuilderPivotX.Center, UIBuilderPivotY.Center);
        backgroundFrame.SetSize(2560, 2560);

        Image img = backgroundFrame.gameObject.GetComponent<Image>();
        if (img == null)
        {
            img = backgroundFrame.gameObject.AddComponent<Image>();
        }
        img.color = ColorStyleUtil.GetColorFromStyle(ColorStyleNames.BACKGROUNDFADE);

        return backgroundFrame;
    }

    public RectTransform GetCurrentMasterTransform()
    {
        return masterTransform;
    }

    /// <summary>
    /// Relies on the master carrying a UIBuilderFrame component, which holds when it came from
    /// SpawnMasterFrame.
    /// </summary>
    public UIBuilderFrame GetCurrentMasterFrame()
    {
        return masterTransform.GetComponent<UIBuilderFrame>();
    }

}
