using System.Collections.Generic;
using System.Reflection;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RaceHub.Tests.UI
{
    // A display notification's text follows the colour it is shown on: bright on a dark colour, dim on a bright one.
    [Collection("Engine")]
    public class DisplayAutoColorTests
    {
        [Fact]
        public void TextTurnsBrightOnADarkFlagColourAndDimOnABrightOneKeepingItsAlpha()
        {
            var autoColor = new GameObject("Notification").AddComponent<GraphicsAutoColorBrightness>();
            var text = new GameObject("Text").AddComponent<Image>();
            // Alpha 0.4 differs from 1, so the asserts show the alpha is kept while red, green and
            // blue are replaced.
            text.color = new Color(0.5f, 0.5f, 0.5f, 0.4f);
            // The graphics list is private and set by reflection; renaming the field fails this
            // test only when it runs.
            typeof(GraphicsAutoColorBrightness).GetField("graphics", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(autoColor, new List<Graphic> { text });

            autoColor.UpdateAutoColor(new Color(0.1f, 0.1f, 0.6f)); // dark blue flag
            Assert.Equal(new Color(1, 1, 1, 0.4f), text.color);

            autoColor.UpdateAutoColor(new Color(1f, 0.92f, 0.02f)); // yellow flag
            Assert.Equal(new Color(0, 0, 0, 0.4f), text.color);
        }
    }
}
