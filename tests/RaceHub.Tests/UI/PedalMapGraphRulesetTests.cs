/*
 * Tests the pedal map's ruleset and graph editor on a five-point map: a dragged point is re-sorted
 * by position, output values are kept rising after an edit, and the pedal curve's first output is
 * read from the first point.
 */
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The pedal map graph: a point dragged past its neighbour changes places with it, and the points keep rising; the pedals
    // get the curve through the points.
    [Collection("Engine")]
    public class PedalMapGraphRulesetTests
    {
        /// <summary>
        /// Built fresh on each call, so one test's edits never reach another's map; positions and
        /// values both rise from 0 to 100.
        /// </summary>
        private static List<LineEntry> Map() => new List<LineEntry>
        {
            new LineEntry(0, 0), new LineEntry(20, 10), new LineEntry(40, 30), new LineEntry(60, 50), new LineEntry(100, 100)
        };

        [Fact]
        public void APointDraggedPastTheNextOneChangesPlacesWithIt()
        {
            var ruleset = new LineChartRulesetAlignment();
            var map = Map();

            // Position 40 becomes 70, which passes 60, so the point ends at index 3 and 60 moves
            // down to index 2.
            map[2].Position = 70;
            int newIndex = ruleset.SortDataPoints(map, 2);

            Assert.Equal(3, newIndex);
            Assert.Equal(new float[] { 0, 20, 60, 70, 100 }, map.Select(x => x.Position));
        }

        [Fact]
        public void APointRaisedAboveTheLaterOnesRaisesThemAndLowersNoneBefore()
        {
            var ruleset = new LineChartRulesetAlignment();
            var map = Map();

            // The new 80 tops index 3's 50, so index 3 is raised to 80, while index 4's 100 is
            // already higher and index 1's 10 stays as it is.
            map[2].Value = 80;
            ruleset.AlignDataPoints(map, 2);

            Assert.Equal(new float[] { 0, 10, 80, 80, 100 }, map.Select(x => x.Value));
        }

        [Fact]
        public void APointLoweredBelowTheFirstOneLowersTheFirstToo()
        {
            var ruleset = new LineChartRulesetAlignment();
            var map = Map();
            // Setting the first point to 10 lets the edit at index 1 fall below it.
            map[0].Value = 10;

            map[1].Value = 5;
            ruleset.AlignDataPoints(map, 1);

            Assert.Equal(new float[] { 5, 5, 30, 50, 100 }, map.Select(x => x.Value));
        }

        [Fact]
        public void ThePedalsCurveStartsAtTheOutputOfTheFirstPoint()
        {
            // Resetting before and after keeps shared engine state from passing between tests in
            // the Engine collection.
            EngineHost.Reset();
            try
            {
                var editor = new GameObject("GraphEditor").AddComponent<GraphEditorComponentPoint>();
                var map = new List<LineEntry> { new LineEntry(0, 0.2f), new LineEntry(0.5f, 0.6f), new LineEntry(1, 1) };

                // the pedals' curve is read at evenly spaced travels from the start of the travel on
                Assert.Equal(0.2f, editor.GetYValuesFromExternalEntries(new[] { 0f, 0.5f, 1f }, map)[0]);
            }
            finally
            {
                EngineHost.Reset();
            }
        }
    }
}
