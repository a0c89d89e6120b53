/*
 * Ordering rules applied to chart entries while a point is edited. SortDataPoints moves the edited
 * entry one place toward sorted order per call and returns its new index, never moving the first
 * or last entry. AlignDataPoints instead clamps the other entries so that positions and values
 * never decrease across the list.
 */
using System.Collections.Generic;
using AwesomeCharts;
using Race_Hub_Scripts.Utils;

public abstract class LineChartRuleset
{
    public abstract int SortDataPoints(List<LineEntry> values, int listIndex);
    public abstract void AlignDataPoints(List<LineEntry> dataPointList, int indexEntry);
}

public class LineChartRulesetAlignment : LineChartRuleset
{
    public override int SortDataPoints(List<LineEntry> values, int listIndex)
    {
        // Endpoints never change place, so the curve keeps its first and last entries.
        if (listIndex == values.Count - 1 || listIndex == 0) return listIndex;

        // Moves only one step per call, so an entry dragged past several neighbours needs repeated
        // calls, each given the index returned by the previous one.
        if (values[listIndex].Position > values[listIndex + 1].Position)
        {
            ListUtil.MoveItem(values, listIndex, listIndex + 1);
            listIndex++;
            return listIndex;
        }

        if (values[listIndex].Position < values[listIndex - 1].Position)
        {
            ListUtil.MoveItem(values, listIndex, listIndex - 1);
            listIndex--;
            return listIndex;
        }

        return listIndex;
    }

    /// <summary>
    /// Example: positions 0.2, 0.5, 0.4 with indexEntry 1 raise the third position to 0.5; values
    /// are clamped the same way, leaving both non-decreasing.
    /// </summary>
    public override void AlignDataPoints(List<LineEntry> dataPointList, int indexEntry)
    {
        // When i is 0 the pressed entry is compared with itself, so each loop covers that entry
        // and runs to the list's end or start.
        for (int i = 0; i < dataPointList.Count - indexEntry; i++)
        {
            // points after 'indexEntry' are raised to at least the pressed point
            if (dataPointList[indexEntry].Position > dataPointList[indexEntry + i].Position)
            {
                dataPointList[indexEntry + i].Position = dataPointList[indexEntry].Position;
            }
            
            if (dataPointList[indexEntry].Value > dataPointList[indexEntry + i].Value)
            {
                dataPointList[indexEntry + i].Value = dataPointList[indexEntry].Value;
            }
        }

        for (int i = 0; i <= indexEntry; i++)
        {
            // points before 'indexEntry' are lowered to at most the pressed point
            if (dataPointList[indexEntry].Position < dataPointList[indexEntry - i].Position)
            {
                dataPointList[indexEntry - i].Position = dataPointList[indexEntry].Position;
            }
            
            if (dataPointList[indexEntry].Value < dataPointList[indexEntry - i].Value)
            {
                dataPointList[indexEntry - i].Value = dataPointList[indexEntry].Value;
            }
        }
    }
}
