using System.Collections.Generic;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static RaceHub.Tests.UI.SceneObjects;

namespace RaceHub.Tests.UI
{
    // A colour style names a colour of the current theme; an offset scales it per channel (alpha too). A tint handler and a
    // button's colour handler tint their graphics with the style of their state, the button's again when the theme changes.
    [Collection("Engine")]
    public class ColorStyleRulesTests
    {
        static ColorStyle Style(ColorStyleNames name, Color color) => new ColorStyle { colorStyle = name, color = color };

        // the scene's palette, and its log file manager the errors of an undefined style go to
        static void Palette()
        {
            Holder<LogFileManager>();
            Holder<ColorStyleUtil>(u =>
            {
                // PRIMARY is (0.2, 0.4, 0.8, 1) in the base palette. The Tellaza theme below
                // overrides only PRIMARY.
                u.colorStyles = new[] { Style(ColorStyleNames.PRIMARY, new Color(0.2f, 0.4f, 0.8f, 1f)), Style(ColorStyleNames.ACCENT, new Color(1f, 0.5f, 0f, 1f)) };
                // Only the hover offset is defined, so BUTTONCLICKOFFSET is left undefined for the
                // third case.
                u.colorStyleOffsets = new[] { new ColorStyleOffset { r = 0.5f, g = 1f, b = 0.25f, a = 0.5f, colorStyleOffset = ColorStyleOffsets.BUTTONHOVEROFFSET } };
                // The themes field is private and is set by name.
                EngineHost.SetField(u, "themes", new[]
                {
                    new ColorStyleTheme { ThemeType = ColorStyleThemeType.Tellaza, colorStyles = new[] { Style(ColorStyleNames.PRIMARY, new Color(0.6f, 0.2f, 0.4f, 1f)) } },
                });
            });
        }

        // the log file manager stays: threads of other tests (devices, readers) may still log through it
        static void Clear() => SetInstance<ColorStyleUtil>(null);

        /// <summary>
        /// The hover case is PRIMARY times the offset: (0.2×0.5, 0.4×1, 0.8×0.25, 1×0.5) = (0.1,
        /// 0.4, 0.2, 0.5).
        /// </summary>
        [Theory]
        [InlineData(ColorStyleNames.ACCENT, ColorStyleOffsets.NONE, 1f, 0.5f, 0f, 1f)]                  // the style's own colour
        [InlineData(ColorStyleNames.PRIMARY, ColorStyleOffsets.BUTTONHOVEROFFSET, 0.1f, 0.4f, 0.2f, 0.5f)] // scaled by its offset
        [InlineData(ColorStyleNames.PRIMARY, ColorStyleOffsets.BUTTONCLICKOFFSET, 0f, 0f, 0f, 0f)]       // an offset not defined: clear
        [InlineData(ColorStyleNames.TEXTNORMAL, ColorStyleOffsets.NONE, 0f, 0f, 0f, 0f)]                 // a style not defined: clear
        public void AStyleGivesItsThemeColourScaledByItsOffset(ColorStyleNames style, ColorStyleOffsets offset, float r, float g, float b, float a)
        {
            Palette();
            // Unity's Color == allows a small tolerance, so products such as 0.8 × 0.25 compare
            // without exact float equality.
            try { Assert.True(new Color(r, g, b, a) == style.GetColorFromStyle(offset), style.GetColorFromStyle(offset).ToString()); }
            finally { Clear(); }
        }

        [Fact]
        public void ATintHandlerTintsItsGraphicWithTheStyleOfItsStateAndKeepsItsColourForAStateWithNoStyle()
        {
            Palette();
            var go = new GameObject("Control");
            var graphic = go.AddComponent<Image>();
            var tint = go.AddComponent<ColorStyleTintHandlerManual>();
            EngineHost.SetField(tint, "targetGraphic", graphic);
            EngineHost.SetField(tint, "hover", ColorStyleNames.ACCENT);
            // Pressed has no style, so after SetPressed the graphic keeps hover's ACCENT (1, 0.5,
            // 0, 1).
            EngineHost.SetField(tint, "pressed", ColorStyleNames.NONE);
            try { tint.SetHover(); tint.SetPressed(); Assert.True(new Color(1f, 0.5f, 0f, 1f) == graphic.color, graphic.color.ToString()); }
            finally { Clear(); }
        }

        [Fact]
        public void AButtonsImageTakesTheNewThemesColourOfItsStateWhenTheThemeChanges()
        {
            Palette();
            // the button as the scene holds it: its colour handler with its button, event trigger and an image that is
            // PRIMARY when normal and PRIMARY with the hover offset when highlighted
            var go = new GameObject("Button");
            // The object stays inactive while it is wired up, so the components' Awake and
            // OnEnable run only once button, trigger and images are set.
            go.SetActive(false);
            var image = go.AddComponent<Image>();
            var handler = go.AddComponent<ButtonColorHandler>();
            handler.button = go.AddComponent<Button>();
            handler.eventTrigger = go.AddComponent<EventTrigger>();
            handler.buttonColorImages = new List<ButtonColorImage>
            {
                new ButtonColorImage { colorNormal = ColorStyleNames.PRIMARY, colorHighlighted = ColorStyleNames.PRIMARY, colorHighlightedOffset = ColorStyleOffsets.BUTTONHOVEROFFSET, image = image },
            };
            go.SetActive(true);
            try
            {
                handler.SetbuttonColorHandlerState(ButtonState.HIGHLIGHTED);
                // Tellaza's PRIMARY (0.6, 0.2, 0.4, 1) times the hover offset (0.5, 1, 0.25, 0.5)
                // gives (0.3, 0.2, 0.1, 0.5).
                ColorStyleUtil.SetTheme(ColorStyleThemeType.Tellaza);
                Assert.True(new Color(0.3f, 0.2f, 0.1f, 0.5f) == image.color, image.color.ToString());
            }
            finally { go.SetActive(false); Clear(); }
        }
    }
}
