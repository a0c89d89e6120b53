/*
 * Tests the mirrored side-to-center slider ruleset on five shift-light limits, stored as outer,
 * inner, center, inner, outer. A moved limit pushes or pulls its neighbours so the order toward
 * the center holds, and the other side copies its side. Values also convert to and from
 * left-to-right order.
 */
using System.Collections.Generic;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The shift-light slider group: moving one limit keeps the others in order and mirrors the sides.
    public class SliderGroupRulesetTests
    {
        [Fact]
        public void MovingAnOuterLimitUpPushesTheLimitsTowardsTheCenterUpAndMirrorsTheOtherSide()
        {
            var ruleset = new SliderGroupRulesetSideToCenterMirrored();
            var values = new List<float> { 0.1f, 0.3f, 0.5f, 0.3f, 0.1f };

            // The new 0.4 passes the inner 0.3, so that inner rises to 0.4; the center's 0.5 is
            // already higher, and the right side mirrors as 0.4, 0.4.
            values[0] = 0.4f;
            var result = ruleset.ValidateValues(values, 0);

            Assert.Equal(new List<float> { 0.4f, 0.4f, 0.5f, 0.4f, 0.4f }, result);
        }

        [Fact]
        public void MovingTheCenterLimitDownPullsEveryLimitDown()
        {
            var ruleset = new SliderGroupRulesetSideToCenterMirrored();
            var values = new List<float> { 0.1f, 0.3f, 0.5f, 0.3f, 0.1f };

            // At 0.2 the center falls below both inners (0.3), which are pulled to 0.2; the
            // outers' 0.1 is already lower.
            values[2] = 0.2f;
            var result = ruleset.ValidateValues(values, 2);

            Assert.Equal(new List<float> { 0.1f, 0.2f, 0.2f, 0.2f, 0.1f }, result);
        }

        [Fact]
        public void LeftToRightValuesComeBackToTheRulesetOrder()
        {
            var ruleset = new SliderGroupRulesetSideToCenterMirrored();
            var leftToRight = ruleset.ConvertValuesToLeftToRight(new List<float> { 0.1f, 0.3f, 0.5f, 0.3f, 0.1f });

            AssertValues(new List<float> { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f }, leftToRight);
            AssertValues(new List<float> { 0.1f, 0.3f, 0.5f, 0.3f, 0.1f }, ruleset.ConvertValuesFromLeftToRightToRuleset(leftToRight));
        }

        /// <summary>
        /// Compares to four decimals, because the converted float values need not match exactly.
        /// </summary>
        private static void AssertValues(List<float> expected, List<float> actual)
        {
            Assert.Equal(expected.Count, actual.Count);
            for (int i = 0; i < expected.Count; i++)
                Assert.Equal(expected[i], actual[i], 4);
        }
    }
}
