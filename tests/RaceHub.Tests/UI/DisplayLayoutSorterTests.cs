/*
 * Checks how DisplayLayoutSorter groups and orders layouts, and how DisplayLayoutHandler reports
 * whether a renderer's current layout is external. Both tests build their layouts with the Layout
 * helper and start from a reset engine host. The sorter test gives the sorter an unordered list,
 * runs one frame for Start, and reads the static sorted dictionary. The handler test sets the
 * current layout for each renderer and receives the answer through a callback.
 */
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The display's layouts are grouped by the renderer they are drawn on; in each group the higher name priority
    // comes first, the others by name.
    [Collection("Engine")]
    public class DisplayLayoutSorterTests
    {
        /// <summary>
        /// The name and renderer are private fields set by reflection, while namePriority is set
        /// directly. The GameObject takes the same name as the layout.
        /// </summary>
        private static DisplayLayout Layout(string name, DisplayLayoutRenderer renderer, int priority)
        {
            var layout = new GameObject(name).AddComponent<DisplayLayout>();
            EngineHost.SetField(layout, "layoutName", name);
            EngineHost.SetField(layout, "layoutRenderer", renderer);
            layout.namePriority = priority;
            return layout;
        }

        [Fact]
        public void LayoutsAreGroupedByRendererWithTheHigherPriorityFirstThenByName()
        {
            EngineHost.Reset();
            // Worked case: CanvasLayout holds Rally 0, Default 10 and GT 0, so Default comes first
            // by priority, then GT and Rally by name. Idle clock forms a group of its own.
            var layouts = new List<DisplayLayout>
            {
                Layout("Rally", DisplayLayoutRenderer.CanvasLayout, 0),
                Layout("Idle clock", DisplayLayoutRenderer.CanvasLayoutIdle, 0),
                Layout("Default", DisplayLayoutRenderer.CanvasLayout, 10),
                Layout("GT", DisplayLayoutRenderer.CanvasLayout, 0),
            };
            var sorter = new GameObject("DisplayLayoutSorter").AddComponent<DisplayLayoutSorter>();
            EngineHost.SetField(sorter, "supportedLayouts", layouts);
            SceneObjects.SetInstance(sorter);

            EngineHost.Frame(); // Start sorts

            Assert.True(DisplayLayoutSorter.layoutsSorted);
            Assert.Equal(new[] { "Default", "GT", "Rally" },
                DisplayLayoutSorter._supportedLayoutsSorted[DisplayLayoutRenderer.CanvasLayout].Select(l => l.LayoutName));
            Assert.Equal(new[] { "Idle clock" },
                DisplayLayoutSorter._supportedLayoutsSorted[DisplayLayoutRenderer.CanvasLayoutIdle].Select(l => l.LayoutName));
            EngineHost.Reset();
        }

        // The display layout handler tells of the renderer asked about whether its current layout is an external one.
        [Fact]
        public void TheExternalFlagToldIsThatOfTheCurrentLayoutOfTheRendererAskedAbout()
        {
            EngineHost.Reset();
            var game = Layout("Gear", DisplayLayoutRenderer.CanvasLayout, 0);
            var buttonBox = Layout("Button box", DisplayLayoutRenderer.CanvasVirtualButtons, 0);
            // Only the button box is external, so the check fails if the answer comes from the
            // CanvasLayout's Gear layout instead.
            buttonBox.externalLayout = true;
            SceneObjects.Holder<DisplayLayoutHandler>(h => EngineHost.SetField(h, "currentDisplayLayouts",
                new List<SerializableKeyValuePair<DisplayLayoutRenderer, DisplayLayout>>
                    { new(DisplayLayoutRenderer.CanvasLayout, game), new(DisplayLayoutRenderer.CanvasVirtualButtons, buttonBox) }));
            try
            {
                // Starting from null makes Assert.True fail if the action is never invoked, not
                // only if it reports false.
                bool? external = null;
                DisplayLayoutHandler.IsCurrentLayoutExternalWithAction(DisplayLayoutRenderer.CanvasVirtualButtons, e => external = e);
                Assert.True(external);
            }
            finally
            {
                SceneObjects.SetInstance<DisplayLayoutHandler>(null);
                EngineHost.Reset();
            }
        }
    }
}
