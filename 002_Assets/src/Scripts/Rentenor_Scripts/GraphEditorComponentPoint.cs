/*
 * Drives an interactive curve editor over a line chart whose entries map an input to an output.
 * Start wires the change and end-of-interaction callbacks, builds the hover visuals and caches the
 * entry lists and the hit rectangle; UpdateWindowSize and SetLineChartEntries refresh those
 * caches. Each frame, while the graph is enabled, DetectIfMouseIsOnUI tracks the cursor, previews
 * and inserts new points, and places guide lines for input and output. GetYValuePoint evaluates
 * the curve by linear interpolation, and the two distance methods add midpoints to sparse curves
 * or drop crowded points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using Mediators.Handlers.Pedals;
using Race_Hub_Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class GraphEditorComponentPoint : GraphEditorComponentBase
{
    /// <summary>
    /// Target size for CheckDistanceBetweenPoints, which keeps inserting midpoints while the curve
    /// has this many entries or fewer, so the default of 4 ends with 5.
    /// </summary>
    [SerializeField] private int DefaultAmountOfDatapoints = 4;
    [SerializeField] private LineChart lineChart;
    /// <summary>
    /// Entries of this chart drive hover tracking in DetectIfMouseIsOnUI, while lineChart holds the
    /// entries being edited.
    /// </summary>
    [SerializeField] private LineChart lineGraph;
    /// <summary>
    /// Semi-transparent marker that previews where a click would insert a point; its components are
    /// added at runtime by CreateShadowPoint.
    /// </summary>
    [SerializeField] private LineEntryIdicator Shadowpoint;
    [SerializeField] private LineEntryIdicator inputDashedLine;
    [SerializeField] private LineEntryIdicator outputDashedLine;
    [SerializeField] private LineChartWrapper lineChartWrapper;
    [SerializeField] private PedalMapDataHandler pedalMapDataHandler;
    /// <summary>
    /// Enlarges the hit-test rect; only the size changes, so the extra area lies past the right and
    /// top edges.
    /// </summary>
    [SerializeField] private Vector2 vectorOffset = new Vector2(10f, 10f);
    
    /// <summary>
    /// Minimum distance, in chart units, between the preview position and every existing point
    /// before a click may add a new point.
    /// </summary>
    public float MinDistanceFromPoint = 0.1f;
    public float scale = 0.5f;
    public float testX;
    public bool enableTest;
    
    /// <summary>
    /// Cached entries of lineGraph, read only for hover tracking.
    /// </summary>
    private List<LineEntry> lineChartPoints = new List<LineEntry>();
    /// <summary>
    /// Cached entries of lineChart; points are inserted into and removed from this list.
    /// </summary>
    private List<LineEntry> graphDataPoints = new List<LineEntry>();
    private Vector2 shadowPointPos;
    private RectTransform lineChartRect;
    /// <summary>
    /// Cursor hit area in lineChartRect local space; see vectorOffset.
    /// </summary>
    private Rect offsetRect;

    public bool showShadowPoint = true;
    /// <summary>
    /// Caps how many leading segments each distance check inspects.
    /// </summary>
    private int MaxRecusiveAmount = 5;

    /// <summary>
    /// Widest gap found by the last CheckDistanceBetweenPoints pass, as segment start index and
    /// length.
    /// </summary>
    public KeyValuePair<int, float> indexWithHighestDistance;
    /// <summary>
    /// Screen y of the output guide line, updated on each hover frame.
    /// </summary>
    public float outputlineYValue;
    
    // Start is called before the first frame update
    void Start()
    {
        lineChart.AddOnChangeAction(ValueUpdated);
        
        CreateShadowPoint();
        
        // Entry lists are cached once the charts exist; whenever a chart's list is replaced these
        // caches must be re-read.
        lineChartPoints = lineGraph.data.DataSets[0].Entries;
        graphDataPoints = lineChart.data.DataSets[0].Entries;
        
        lineChartRect = lineChart.gameObject.GetComponent<RectTransform>();
        offsetRect = lineChartRect.rect;
        // Example: a rect at (-100, -50) sized 200 by 100 becomes 210 by 110 with the default
        // offset, still starting at (-100, -50).
        offsetRect.size = lineChartRect.rect.size + vectorOffset;

        lineChartWrapper.InteractionEndedActions.Add(UserInteractionEndedAction);

        // A window resize changes the chart rect, so the hit area has to be rebuilt.
        ResolutionChangeUtil.OnWindowResolutionChanged += UpdateWindowSize;
    }

    /// <summary>
    /// Repeats the cache setup from Start after a resolution change.
    /// </summary>
    private void UpdateWindowSize()
    {
        lineChartPoints = lineGraph.data.DataSets[0].Entries;
        graphDataPoints = lineChart.data.DataSets[0].Entries;
        
        lineChartRect = lineChart.gameObject.GetComponent<RectTransform>();
        offsetRect = lineChartRect.rect;
        offsetRect.size = lineChartRect.rect.size + vectorOffset;
    }

    // Update is called once per frame
    void Update()
    {
        // Debug aid that logs the curve's output at testX every frame.
        if (enableTest)
        {
            Debug.Log(GetYValue(testX));
        }

        if (GraphEnabled)
        {
            DetectIfMouseIsOnUI();
        }
    }

    /// <summary>
    /// Passes the same state to the wrapper, so dragging is switched together with hover tracking.
    /// </summary>
    public override void SetGraphEnabledState(bool state)
    {
        GraphEnabled = state;
        lineChartWrapper.wrapperEnabled = state;
    }

    public override void SetButtonColorHandler(ButtonColorHandler buttonColorHandler)
    {
        ButtonColorHandler = buttonColorHandler;
        lineChart.buttonColorHandlerForDataPoints = buttonColorHandler;
    }

    /// <summary>
    /// Recursively splits the longest gap among the first MaxRecusiveAmount segments at its
    /// midpoint until the list has more than DefaultAmountOfDatapoints entries. Example: with
    /// (0,0), (0.2,0.2) and (1,1) the second segment is longest, so (0.6,0.6) goes in at index 2.
    /// The next pass finds a tie at about 0.566 and keeps the earlier segment, inserting (0.4,0.4),
    /// which brings the count to five.
    /// </summary>
    public override void CheckDistanceBetweenPoints()
    {
        if (graphDataPoints.Count <= DefaultAmountOfDatapoints)
        {
            // Reset on each pass so the longest gap is searched again from zero.
            indexWithHighestDistance = new KeyValuePair<int, float>();
            for (int index = 0; index < graphDataPoints.Count; index++)
            {
                if (index >= MaxRecusiveAmount) break;

                if (graphDataPoints.Count > index + 1)
                {
                    LineEntry dataPointOne = graphDataPoints[index];
                    LineEntry dataPointTwo = graphDataPoints[index + 1];

                    Vector2 vectorPoint1 = new Vector2(dataPointOne.Position, dataPointOne.Value);
                    Vector2 vectorPoint2 = new Vector2(dataPointTwo.Position, dataPointTwo.Value);
                    
                    var firstkey = Vector2.Distance(vectorPoint1, vectorPoint2);
                    var secondKey = new KeyValuePair<int, float>(index, firstkey);

                    // The strict comparison keeps the earliest segment when gaps tie.
                    if (indexWithHighestDistance.Value < secondKey.Value)
                    {
                        indexWithHighestDistance = secondKey;
                    }
                }
            }
            
            CalculateMidPointAndInsertPoint(indexWithHighestDistance.Key);
            
            CheckDistanceBetweenPoints();
        }
    }

    /// <summary>
    /// Inserts the midpoint of the segment that starts at index and redraws the chart; it is called
    /// with the index just found by CheckDistanceBetweenPoints.
    /// </summary>
    void CalculateMidPointAndInsertPoint(int index)
    {
        Vector2 midPoint =
            new Vector2(
                (graphDataPoints[index].Position + graphDataPoints[index + 1].Position) / 2, 
                (graphDataPoints[index].Value + graphDataPoints[index + 1].Value) / 2);

        graphDataPoints.Insert(indexWithHighestDistance.Key + 1, new LineEntry(midPoint.x, midPoint.y));
        
        lineChart.OnConfigChanged();
    }

    /// <summary>
    /// Removes the first point of the earliest segment shorter than 0.05 among the first
    /// MaxRecusiveAmount segments, then rechecks recursively; returns true if anything was removed.
    /// Example: points at x 0.30 and 0.32 with equal values are 0.02 apart, so the point at 0.30 is
    /// dropped.
    /// </summary>
    public override bool CheckDataPointsForValidDistance()
    {
        for (int index = 0; index < graphDataPoints.Count; index++)
        {
            if (index >= MaxRecusiveAmount) break;

            if (graphDataPoints.Count > index + 1)
            {
                LineEntry dataPointOne = graphDataPoints[index];
                LineEntry dataPointTwo = graphDataPoints[index + 1];

                Vector2 vectorPoint1 = new Vector2(dataPointOne.Position, dataPointOne.Value);
                Vector2 vectorPoint2 = new Vector2(dataPointTwo.Position, dataPointTwo.Value);

                var distance = Vector2.Distance(vectorPoint1, vectorPoint2);

                if (distance < 0.05f)
                {
                    graphDataPoints.RemoveAt(index);
                    CheckDataPointsForValidDistance();

                    return true;
                }
            }
        }

        return false;
    }
    

    /// <summary>
    /// Evaluates the edited curve and only logs an error, without clamping, when the result leaves
    /// 0..1.
    /// </summary>
    public override float GetYValue(float x)
    {
        float result = GetYValuePoint(x);

        if (result < 0f || result > 1f)
        {
            Debug.LogError("Result in graph Y-value is invalid, Please check you Graph Component");
        }

        return result;
    }
    

    public override List<LineEntry> GetLineChartEntries()
    {
        return lineChart.data.DataSets[0].Entries;
    }

    /// <summary>
    /// Swaps in new entries and re-reads both caches, so later inserts and removals act on the new
    /// list, then redraws.
    /// </summary>
    public override void SetLineChartEntries(List<LineEntry> entries)
    {
        lineChart.data.DataSets[0].Entries = entries;
        
        lineChartPoints = lineGraph.data.DataSets[0].Entries;
        graphDataPoints = lineChart.data.DataSets[0].Entries;
        
        lineChart.OnConfigChanged();
    }

    /// <summary>
    /// Defaults to the edited chart's entries and expects them sorted by Position. It lerps across
    /// the first segment with Position &lt; x &lt;= next Position. Example: entries (0,0),
    /// (0.5,0.8), (1,1) and x = 0.25 select segment 0 and return a value between 0 and 0.8.
    /// </summary>
    private float GetYValuePoint(float x, List<LineEntry> lineEntries = null)
    {
        float x1 = 0;
        float x2 = 1;
        float y1 = 0;
        float y2 = 1;

        if (lineEntries == null)
        {
            lineEntries = lineChart.data.DataSets[0].Entries;
        }
        
        for (int i = 0; i < lineEntries.Count + 1; i++)
        {
            // Reached only when no segment contains x: an x at or below the first Position returns
            // the first value, and any other x returns the last value. A single entry returns its
            // own value for every x.
            if (i == lineEntries.Count - 1)
            {
                return x <= lineEntries.First().Position ? lineEntries.First().Value : lineEntries.Last().Value;
            }

            LineEntry dataEntry = lineEntries[i];
            var distanceToNextPoint = lineEntries[i + 1].Position;

            if (x > dataEntry.Position && x <= distanceToNextPoint)
            {
                x1 = dataEntry.Position;
                y1 = dataEntry.Value;

                x2 = lineEntries[i + 1].Position;
                y2 = lineEntries[i + 1].Value;

                break;
            }
        }

        float time = NormalizationUtil.GetNormalizedValue(x, x1, x2, false);

        // Mathf.Lerp clamps time to 0..1, so the result stays between y1 and y2.
        return Mathf.Lerp(y1, y2, time);
    }

    /// <summary>
    /// Evaluates a caller-supplied list at each x and clamps every output to 0..1 instead of
    /// logging; the input and output arrays match by index.
    /// </summary>
    public override float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries)
    {
        float[] yValues = new float[xValues.Length];

        for (int i = 0; i < xValues.Length; i++)
        {
            yValues[i] = Mathf.Clamp(GetYValuePoint(xValues[i], lineEntries), 0f, 1f);
        }

        return yValues;
    }
    
    public override void ValidateGraphEditorValues()
    {
        lineChartWrapper.ValidateGraphEditorValues();
    }
    

    public override void UserInteractionAction()
    {
        lineChart.AddOnChangeAction(ValueUpdated);
    }

    /// <summary>
    /// Registered with the wrapper in Start, so ValueUpdatedEnd runs when a drag or other
    /// interaction finishes.
    /// </summary>
    public override void UserInteractionEndedAction()
    {
        ValueUpdatedEnd();
    }


    /// <summary>
    /// Called once from Start. Gives the shadow point a Button and a half-transparent white circle
    /// Image sized like the chart's value indicators. Gives each dashed line a Button over its
    /// existing image, and parks all three hidden at this object's position.
    /// </summary>
    private void CreateShadowPoint()
    {
        Shadowpoint.button = Shadowpoint.gameObject.AddComponent<Button>();
        Shadowpoint.image = Shadowpoint.gameObject.AddComponent<Image>();
        Shadowpoint.image.sprite = Resources.Load<Sprite>("sprites/line_chart_circle");
        Shadowpoint.button.targetGraphic = Shadowpoint.image;
        Shadowpoint.GetComponent<RectTransform>().sizeDelta = new Vector2(
            lineChart.Config.ValueIndicatorSize, lineChart.Config.ValueIndicatorSize);
        Color c = Color.white;
        c.a = 0.5f;
        Shadowpoint.image.color = c;

        Shadowpoint.gameObject.transform.position = gameObject.transform.position;
        Shadowpoint.gameObject.SetActive(false);

        inputDashedLine.button = inputDashedLine.gameObject.AddComponent<Button>();
        inputDashedLine.button.targetGraphic = inputDashedLine.image;
        inputDashedLine.gameObject.transform.position = gameObject.transform.position;
        inputDashedLine.gameObject.SetActive(false);

        outputDashedLine.button = outputDashedLine.gameObject.AddComponent<Button>();
        outputDashedLine.button.targetGraphic = outputDashedLine.image;
        outputDashedLine.gameObject.transform.position = gameObject.transform.position;
        outputDashedLine.gameObject.SetActive(false);
    }


    public void DetectIfMouseIsOnUI()
    {
        // Hit testing uses the chart's local space, while all placement below uses the
        // screen-space mouse and world corner coordinates.
        Vector2 localPoint = lineChartRect.InverseTransformPoint(Input.mousePosition);
        Vector3 mousePosition = Input.mousePosition;

        if (offsetRect.Contains(localPoint))
        {
            Vector3[] fourCornersArray = new Vector3[4];
            lineChartRect.GetWorldCorners(fourCornersArray);

            Vector2 bottomLeft = fourCornersArray[0];
            float mousePosXSubtractedBottomLeftX = mousePosition.x - bottomLeft.x;

            // Converts the cursor's horizontal offset from the bottom-left corner into chart
            // units; despite its name, yscale measures along x.
            float yscale = (mousePosXSubtractedBottomLeftX * lineChartWrapper.scaleHeight / lineChartWrapper.graphHeight);

            float yPercentage = 0.0f;
            float xPercentage = 0.0f;

            // Finds the lineGraph segment around the cursor and records its start as the preview
            // position used by DistanceToNearestPoint.
            for (int i = 0; i < lineChartPoints.Count - 1; i++)
            {
                if (lineChartPoints[i].Position > yscale && yscale < lineChartPoints[i + 1].Position)
                {
                    yPercentage = lineChartPoints[i].Value;
                    xPercentage = lineChartPoints[i].Position;

                    shadowPointPos = new Vector2(xPercentage, yPercentage);
                    
                    // A click creates a point only when the preview is at least
                    // MinDistanceFromPoint from every point and no drag is running.
                    if (Input.GetMouseButtonDown(0) && DistanceToNearestPoint() && !lineChartWrapper.currentlyDraggingPoint)
                    {
                        for (int j = 0; j < graphDataPoints.Count; j++)
                        {
                            if (graphDataPoints[j].Position < yscale && yscale < graphDataPoints[j + 1].Position)
                            {
                                // The new point goes after the edited segment that brackets the
                                // cursor. Its indicator is marked pressed and the wrapper starts
                                // dragging it at once, so one click both adds and grabs the point.
                                graphDataPoints.Insert(j + 1, new LineEntry(xPercentage, yPercentage));
                                lineChart.OnConfigChanged();

                                var buttonColorHandlerFromIndicatorList =
                                    lineChartWrapper.GetButtonColorHandlerFromIndicatorList(j + 1);
                                buttonColorHandlerFromIndicatorList.mousePressed = true;
                                buttonColorHandlerFromIndicatorList.SetbuttonColorHandlerState(ButtonState.PRESSED);
                                
                                lineChartWrapper.GraphPointSetterStart(j + 1);

                                break;
                            }
                        }
                    }

                    break;
                }
            }

            // If no segment was found (both coordinates still zero) and nothing is being dragged,
            // the guides keep their state from the last frame.
            if (xPercentage == 0f && yPercentage == 0f && !lineChartWrapper.currentlyDraggingPoint) { return; }
            
            lineChartWrapper.CalculatePercentageCoordinate(new LineEntry(xPercentage, yPercentage));

            // (xpercentage/ WIDTH) * (actualWidth) + bottomLeftX
            xPercentage = ((yscale / lineChartWrapper.scaleHeight) * lineChartWrapper.graphWidth) + bottomLeft.x;
            // (ypercentage/ HEIGHT) * (actualHeight) + bottomLeftY
            yPercentage = ((yPercentage / lineChartWrapper.scaleHeight) * lineChartWrapper.graphHeight) + bottomLeft.y;

            // Cursor input is normalized across the chart width, run through the curve, and mapped
            // back to a screen y between the bottom edge and the chart's top.
            float inputNormalized = NormalizationUtil.GetNormalizedValue(mousePosXSubtractedBottomLeftX, 0f,
                lineChartWrapper.graphWidth / lineChartWrapper.scaleWidth, true);

            float outputNormalized = GetYValue(inputNormalized);

            float outputRaw = NormalizationUtil.GetRawValue(outputNormalized, bottomLeft.y,
                bottomLeft.y + (lineChartWrapper.graphHeight / lineChartWrapper.scaleHeight));

            // While a point is dragged or hovered, the guides show that point's stored input and
            // output instead of the cursor's; hovering wins when both apply.
            if (lineChartWrapper.currentlyDraggingPoint || lineChartWrapper.IsOverDataPoint)
            {
                Shadowpoint.gameObject.SetActive(false);

                LineEntry draggedLineEntry = new LineEntry();
                if (lineChartWrapper.currentlyDraggingPoint)
                {
                    draggedLineEntry = GetLineChartEntries()[lineChartWrapper.indexDraggedPoint];
                }
                
                if (lineChartWrapper.IsOverDataPoint)
                {
                    draggedLineEntry = GetLineChartEntries()[lineChartWrapper.HoverIndex];
                }
                
                inputNormalized = draggedLineEntry.Position;
                outputNormalized = draggedLineEntry.Value;
                
                outputRaw = NormalizationUtil.GetRawValue(outputNormalized, bottomLeft.y,
                    bottomLeft.y + (lineChartWrapper.graphHeight / lineChartWrapper.scaleHeight));
            }

            // The input guide sits at the cursor's x and fills by the output value, while the
            // output guide sits at the output's screen y and fills by the input value.
            inputDashedLine.GetComponent<Image>().fillAmount = outputNormalized;
            inputDashedLine.gameObject.transform.position =
                new Vector2(mousePosition.x, inputDashedLine.gameObject.transform.position.y);
            inputDashedLine.gameObject.SetActive(true);

            // While the last point is dragged, the input guide is pinned to the chart's right
            // edge.
            if (lineChartWrapper.currentlyDraggingPoint &&
                lineChartWrapper.indexDraggedPoint == GetLineChartEntries().Count - 1)
            {
                inputDashedLine.gameObject.transform.position =
                    new Vector2(bottomLeft.x + (lineChartWrapper.graphWidth / lineChartWrapper.scaleWidth),
                        inputDashedLine.gameObject.transform.position.y);
            }

            outputDashedLine.GetComponent<Image>().fillAmount = inputNormalized;
            outputDashedLine.gameObject.transform.position =
                new Vector2(outputDashedLine.gameObject.transform.position.x, outputRaw);

            outputlineYValue = outputRaw;
            outputDashedLine.gameObject.SetActive(true);

            // The preview shows only when no drag is running and it is far enough from every
            // existing point.
            if (!lineChartWrapper.currentlyDraggingPoint && DistanceToNearestPoint())
            {
                Shadowpoint.gameObject.transform.position = new Vector2(xPercentage, yPercentage);
                Shadowpoint.gameObject.SetActive(true);
            }
            return;
        }

        // When the cursor is outside the hit area, all three hover visuals are hidden.
        Shadowpoint.gameObject.SetActive(false);
        inputDashedLine.gameObject.SetActive(false);
        outputDashedLine.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns whether shadowPointPos is at least MinDistanceFromPoint from every edited point, and
    /// hides the shadow point as a side effect when it is not. With no entries the minimum stays
    /// float.MaxValue, so the result is true.
    /// </summary>
    private bool DistanceToNearestPoint()
    {
        List<LineEntry> lineEntries = lineChart.data.DataSets[0].Entries;
        
        float reference = float.MaxValue;
        
        for (int i = 0; i < lineEntries.Count; i++)
        {
            Vector2 vecPoint = new Vector2(lineEntries[i].Position, lineEntries[i].Value);
            float distance = Vector2.Distance(shadowPointPos, vecPoint);

            if (distance < reference)
            {
                reference = distance;
            }
        }

        if (reference < MinDistanceFromPoint)
        {
            Shadowpoint.gameObject.SetActive(false);
            return false;
        }
        
        return true;
    }
}
