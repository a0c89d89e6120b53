/*
 * Checks three small helpers: counting the lines of a string, rounding to the nearest step, and
 * running a list of actions with one argument.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Utils;
using Xunit;

namespace RaceHub.Tests.Services
{
    public class UtilityRulesTests
    {
        [Fact]
        public void CountLines_CountsALastLineWithoutNewline()
        {
            // An empty string has no lines, a trailing newline adds none, and a last line without
            // newline still counts.
            Assert.Equal(0, StringUtil.CountLines(""));
            Assert.Equal(2, "a\nb\n".CountLines());
            Assert.Equal(3, "a\nb\nc".CountLines());
        }

        [Fact]
        public void RoundWithFactor_RoundsToTheNearestStep()
        {
            // The third argument is the number of decimals compared. 7.2 and 7.3 go to the nearest
            // multiple of 0.5, which is 7.0 and 7.5.
            Assert.Equal(7.0f, RoundingUtil.RoundWithFactor(7.2f, 0.5f), 3);
            Assert.Equal(7.5f, RoundingUtil.RoundWithFactor(7.3f, 0.5f), 3);
            // 7.5 / 5 = 1.5 steps, and the result is 2 steps, that is 10.
            Assert.Equal(10f, RoundingUtil.RoundWithFactor(7.5f, 5f), 3);
        }

        [Fact]
        public void RunActionListWithArguments_RunsEveryActionWhenOneRemovesItselfOnTheWay()
        {
            var ran = new List<int>();
            var actions = new List<Action<int>>();
            Action<int> once = null;
            // The first action removes itself from the list while the list is being run, and the
            // second must still run and add 10.
            once = v => { ran.Add(v); actions.Remove(once); };
            actions.Add(once);
            actions.Add(v => ran.Add(v * 10));

            actions.RunActionListWithArguments(1);

            Assert.Equal(new[] { 1, 10 }, ran);
        }
    }
}
