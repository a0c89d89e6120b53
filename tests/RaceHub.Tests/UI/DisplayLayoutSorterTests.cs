using System.Collections.Generic;
using System.Linq;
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
        /// layoutName and layoutRenderer are private and set by reflection; namePriority is public.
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
            // Listed out of order: Default (priority 10) must come ahead of GT and Rally (priority
            // 0), which follow by name, and Idle clock stands alone in its renderer's group.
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

            // layoutsSorted and _supportedLayoutsSorted are static, read through the type rather
            // than the sorter instance.
            Assert.True(DisplayLayoutSorter.layoutsSorted);
            Assert.Equal(new[] { "Default", "GT", "Rally" },
                DisplayLayoutSorter._supportedLayoutsSorted[DisplayLayoutRenderer.CanvasLayout].Select(l => l.LayoutName));
            Assert.Equal(new[] { "Idle clock" },
                DisplayLayoutSorter._supportedLayoutsSorted[DisplayLayoutRenderer.CanvasLayoutIdle].Select(l => l.LayoutName));
            EngineHost.Reset();
        }
    }
}
