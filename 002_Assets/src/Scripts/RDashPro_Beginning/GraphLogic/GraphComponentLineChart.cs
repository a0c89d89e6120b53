using UnityEngine;
using AwesomeCharts;
using static AwesomeCharts.LineEntry;
using static NormalizationUtil;
using static GraphComponentBase;

public class GraphComponentLineChart : GraphComponentBase
{
    [SerializeField] private LineChart lineChart;
    private float linechartsWidth;
    private float linechartsHeight;

    void Awake()
    {
        //initial Boundaries of the graph editor, X Increase to the Right; Y Increase Upward, 
        lineChart.AxisConfig.HorizontalAxisConfig.Bounds.Min = 0f;
        // Both axes span 0 to 1, the range the entries from PlotPoints() and the editor's y values
        // are expected to fall in.
        lineChart.AxisConfig.HorizontalAxisConfig.Bounds.Max = 1f;
        lineChart.AxisConfig.VerticalAxisConfig.Bounds.Min = 0f;
        lineChart.AxisConfig.VerticalAxisConfig.Bounds.Max = 1f;
        //disables the weird indicator that shows the Euclidean distance between points, too cool for its own good.
        lineChart.Config.ShowValueIndicators = false;
    }

    void Start()
    {
        
        //creates the 1/1 Graph in Unity, So for every Unit in LocalSpace there's Exactly 1 point, (width, width)
        linechartsWidth = lineChart.gameObject.GetComponent<RectTransform>().rect.width;
        linechartsHeight = lineChart.gameObject.GetComponent<RectTransform>().rect.height;
        // PlotPoints appends to DataSets[0] without clearing it, so calling it again duplicates
        // every entry. The chart must already hold at least one data set.
        PlotPoints();
    }

    public override float PlotPoints(float point)
    {
        //NOTE this looks stupid, but this takes the x-value of the graph editor and maps it onto the internal LineChart.
        //If your question is Why? then look at the setYValues comments. This recalculates, and makes sure no errors will occur. IE - no real reason, just legacy and niceness.
       return point;
    }
    
    public override void SetYValues(GetYDelegate getYFunc)
    {
        //simple loop, for every point plot, execute Y through get value of X-Editor, set internal to it.
        foreach(LineEntry Entry in lineChart.data.DataSets[0].Entries)
        {
            // Only Value is replaced; Position is kept, so the number of entries and their x
            // spacing never change after Start.
            Entry.Value = getYFunc(Entry.Position);
        }
        //This is a public Unity method on what to do when you make changes to the Linechart. - copied from linechart, no clue if it does anything do not delete.
        lineChart.OnConfigChanged();
    }

    public void PlotPoints()
    {
        //repeatedly plots the point at x,x position entry at intervals of 1.
        //"+1f" the ONLY reason for this is because you need complete the "right side". ie without this then the line wont complete
        for (float i = 0; i < linechartsWidth + 1f; i++)
        { float point = NormalizationUtil.GetNormalizedValue(i, 0f, linechartsWidth); 
          // Each entry starts with value equal to position, a diagonal line, until SetYValues
          // overwrites the values.
          LineEntry newEntry = new LineEntry(point,point);
          lineChart.data.DataSets[0].Entries.Add(newEntry);
        } 
    }
}
