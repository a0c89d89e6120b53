/*
 * Lets the user drag the points of a line chart's first data set, using normalized 0 to 1
 * coordinates for both Position (x) and Value (y). GraphPointSetterStart runs the GraphPointSetter
 * coroutine. Each frame it converts the mouse movement since the press into chart units, merges or
 * deletes points that come too close, fades neighbours nearing merge distance, writes the new
 * coordinates, shows them as percentages and redraws the chart. indicatorList holds one on-screen
 * indicator per point by position, and every removal pops its last entry. The first point can't be
 * dragged, and the last point can't be deleted or moved sideways.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AwesomeCharts;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LineChartWrapper : MonoBehaviour
{
    //for PedalEditor
    [SerializeField] private LineChart _lineChartGraph;

    /// <summary>
    /// Orders and aligns points during a drag: SortDataPoints runs before merging, and
    /// AlignDataPoints runs after the new coordinates are written.
    /// </summary>
    [SerializeField] private LineChartRuleset _lineChartRuleset = new LineChartRulesetAlignment();
    private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
    /// <summary>
    /// Full alpha as a byte; CheckFadeForDataPoint scales it down for fading neighbours.
    /// </summary>
    private int maxAlphaValue = 255;
    [SerializeField] private CanvasScaler _canvasScaler;

    /// <summary>
    /// Distances are measured in normalized chart units, where the chart spans 0 to 1 on both axes.
    /// A neighbour closer than this to the dragged point starts fading, and once it is closer than
    /// DistanceValueToRemoveDatapoint it is merged away.
    /// </summary>
    [SerializeField] private float dataPointMergeIndicationDistanceStart = 0.15f;
    [SerializeField] private float DistanceValueToRemoveDatapoint = 0.05f;

    [SerializeField] private TextMeshProUGUI _inputValue;
    [SerializeField] private TextMeshProUGUI _outputValue;

    /// <summary>
    /// Same full-alpha value, used when merges and ResetDataPointsState make an indicator fully
    /// opaque again.
    /// </summary>
    private int maxValue = 255;

    public bool wrapperEnabled = false;

    /// <summary>
    /// Position at or beyond which a dragged non-last point triggers CheckMergeMaxDataPoint.
    /// </summary>
    private float maxGraphValue = 1f;


    /// <summary>
    /// Indicators are addressed by list position, not by key. Removals always drop the last entry,
    /// so after a merge the remaining indicators are reused by index for the shifted points.
    /// </summary>
    public List<SerializableKeyValuePair<int, LineEntryIdicator>> indicatorList = new List<SerializableKeyValuePair<int, LineEntryIdicator>>();
    /// <summary>
    /// Run only when a drag ends with the point somewhere other than where it started.
    /// </summary>
    public List<Action> InteractionEndedActions = new List<Action>();


    /// <summary>
    /// True for the length of a drag; a second GraphPointSetter is refused while it is set, and
    /// CalculatePercentageCoordinate reads it.
    /// </summary>
    public bool currentlyDraggingPoint = false;
    RectTransform GraphTransform;

    private float canvasHeight, canvasWidth, screenheight, screenWidth;
    [SerializeField] private float minDataPointFadeAmount = 0f;
    public float AlphaValue;

    /// <summary>
    /// Chart size in canvas units and canvas-per-screen-pixel ratios, filled by
    /// CalculateScaleFactors and used by GetMousePos to turn pixel movement into chart units.
    /// </summary>
    [HideInInspector] public float graphWidth, graphHeight;
    [HideInInspector] public float scaleWidth, scaleHeight;

    Vector2 mousePos = default;
    Vector2 mousePosLast = default;

    bool pointDragged = false;

    /// <summary>
    /// Entries of the first data set; refreshed on enable and at the start of each drag, and read
    /// by CalculatePercentageCoordinate and DeleteDataPoint.
    /// </summary>
    List<LineEntry> _dataPointList;
    /// <summary>
    /// Index of the dragged point, kept current as merges and removals shift the list; HoverIndex
    /// mirrors it.
    /// </summary>
    public int indexDraggedPoint;

    public bool IsOverDataPoint;

    public int HoverIndex;

    private void Awake()
    {
        indicatorList.Clear();
    }


    private void Start()
    {
        _canvasScaler = GetComponentInParent<CanvasScaler>();
        CalculateScaleFactors();
        // Recalculates the ratios whenever the window resolution changes, so drag conversion keeps
        // matching the screen.
        ResolutionChangeUtil.OnWindowResolutionChanged += CalculateScaleFactors;
    }

    private void OnEnable()
    {
        _dataPointList = _lineChartGraph.data.DataSets[0].Entries;
    }


    public void GraphPointSetterStart(int indexNumber)
    {
        StartCoroutine(GraphPointSetter(indexNumber));
    }

    /// <summary>
    /// Drives one drag until the left mouse button is released, then clears the drag flags and sets
    /// the point's button colour back to normal.
    /// </summary>
    public IEnumerator GraphPointSetter(int indexNumber)
    {
        // Index 0 is the first point, which stays fixed.
        if (currentlyDraggingPoint || indexNumber == 0)
        {
            Debug.LogWarning("Attempted to drag point while already dragging another point. This shouldn't be possible.");
            yield break;
        }

        currentlyDraggingPoint = true;

        indexDraggedPoint = indexNumber;
        HoverIndex = indexDraggedPoint;

        var dataPointList = _lineChartGraph.data.DataSets[0].Entries;

        var startPointPos = new Vector2(dataPointList[indexDraggedPoint].Position,
            dataPointList[indexDraggedPoint].Value);

        // The point follows the mouse offset from where the press started rather than the absolute
        // cursor position, so grabbing a point off-centre does not make it jump.
        var mouseStartPosition = Input.mousePosition;
        // Seeding with the start point means an unmoved mouse equals mousePosLast;
        // firstDraggedFrame forces the first frame to run anyway.
        mousePosLast = startPointPos;

        _dataPointList = dataPointList;

        var firstDraggedFrame = true;

        //drag loop
        while (true)
        {
            mousePos = GetMousePos(mouseStartPosition, startPointPos);

            if (!Input.GetMouseButton(0))
            {
                // A click without movement releases here without running the interaction-ended
                // actions.
                if (startPointPos != mousePos) ActionUtil.RunActionList(InteractionEndedActions);
                break;
            }

            //Nothing changed for the mouse position? No need to compute anything then
            if (mousePos == mousePosLast && !firstDraggedFrame)
            {
                yield return _waitForEndOfFrame;
                continue;
            }

            //if we are over the maximum, check if we can collect more datapoints for deletion
            if (dataPointList[indexDraggedPoint].Position >= maxGraphValue &&
                indexDraggedPoint != dataPointList.Count - 1)
            {
                indexDraggedPoint = CheckMergeMaxDataPoint(dataPointList, indexDraggedPoint);
                HoverIndex = indexDraggedPoint;
            }

            _lineChartRuleset.SortDataPoints(dataPointList, indexDraggedPoint);


            //Check current distances for fading
            CheckForFadeOnDataPoint(dataPointList, indexDraggedPoint);

            //distance check for merging
            var pointMerged = MergeDataPoints(dataPointList, indexDraggedPoint, out var stayIndex);

            indexDraggedPoint = stayIndex;
            HoverIndex = indexDraggedPoint;

            //set the new data points according to dragging
            //Value is y, x is position
            dataPointList[indexDraggedPoint].Value = mousePos.y;
            // The last point keeps its Position and only moves vertically.
            if (indexDraggedPoint != dataPointList.Count - 1)
                dataPointList[indexDraggedPoint].Position = mousePos.x;

            CalculatePercentageCoordinate(dataPointList[indexDraggedPoint]);

            _lineChartRuleset.AlignDataPoints(dataPointList, indexDraggedPoint);

            //Merge datapoints that are too close together based on a threshold
            var datapointsToRemove = new List<int>();

            // The full-list pass runs only in frames without a direct merge. Each removed index
            // below the dragged point shifts it down by one: removals at 1 and 5 with the point at
            // 3 move it to 2.
            if (!pointMerged)
                datapointsToRemove = ValidateGraphEditorValues();

            var datapointsExpunged = datapointsToRemove.Count(x => x < indexDraggedPoint);

            indexDraggedPoint -= datapointsExpunged;
            HoverIndex = indexDraggedPoint;

            // Redraws the chart from the mutated entries.
            _lineChartGraph.OnConfigChanged();

            mousePosLast = mousePos;
            firstDraggedFrame = false;
            yield return _waitForEndOfFrame;
        }

        currentlyDraggingPoint = false;

        IsOverDataPoint = false;
        GetButtonColorHandlerFromIndicatorList(indexDraggedPoint).SetButtonColorToNormal();
    }

    private Vector2 GetMousePos(Vector3 mouseStartPosition, Vector2 startPos)
    {
        // Worked example: a 100-pixel move right on a 1920-pixel screen, with a 1920 reference
        // width and a 400-unit chart, gives 100 / 400 * 1 = 0.25 added to the start x. On a
        // 3840-pixel screen the ratio is 0.5, so it adds 0.125.
        var pos = Input.mousePosition - mouseStartPosition;
        var resultX = pos.x / graphWidth * scaleWidth + startPos.x;
        var resultY = pos.y / graphHeight * scaleHeight + startPos.y;

        // Keeps the point inside the chart area.
        resultX = Mathf.Clamp(resultX, 0, 1);
        resultY = Mathf.Clamp(resultY, 0, 1);

        return new Vector2(resultX, resultY);
    }


    /// <summary>
    /// Merges the point at indexEntry with a neighbour closer than DistanceValueToRemoveDatapoint,
    /// checking the next neighbour before the previous one; the first and last points never start a
    /// merge. Returns true if a point was removed. newIndex stays indexEntry unless the previous
    /// neighbour was removed, in which case it is indexEntry - 1.
    /// </summary>
    public bool MergeDataPoints(List<LineEntry> dataPoints, int indexEntry, out int newIndex)
    {
        newIndex = indexEntry;
        //No merges on the last points
        if (indexEntry == dataPoints.Count - 1)
            return false;

        var currentPoint = new Vector2(dataPoints[indexEntry].Position,
            dataPoints[indexEntry].Value);
        var pointNext = new Vector2(dataPoints[indexEntry + 1].Position,
            dataPoints[indexEntry + 1].Value);
        var distanceNext = Vector2.Distance(currentPoint, pointNext);

        //No merges on the first points
        if (indexEntry == 0)
            return false;

        var pointPrevious = new Vector2(dataPoints[indexEntry - 1].Position,
            dataPoints[indexEntry - 1].Value);
        var distancePrevious = Vector2.Distance(currentPoint, pointPrevious);

        if (distanceNext < DistanceValueToRemoveDatapoint)
            return CheckMergeForNextPoint(dataPoints, indexEntry);

        if (distancePrevious < DistanceValueToRemoveDatapoint)
            return CheckMergePreviousPoint(dataPoints, indexEntry, out newIndex);

        return false;
    }

    /// <summary>
    /// Acts only for interior points and fades their neighbours, not the dragged point. Each
    /// neighbour within dataPointMergeIndicationDistanceStart gets an alpha derived from its
    /// distance.
    /// </summary>
    private void CheckForFadeOnDataPoint(List<LineEntry> dataPoints, int indexEntry)
    {
        if (indexEntry <= 0 || indexEntry >= dataPoints.Count - 1)
            return;

        var currentPoint = new Vector2(dataPoints[indexEntry].Position,
            dataPoints[indexEntry].Value);
        var pointNext = new Vector2(dataPoints[indexEntry + 1].Position,
            dataPoints[indexEntry + 1].Value);
        var distanceNext = Vector2.Distance(currentPoint, pointNext);

        var pointLast = new Vector2(dataPoints[indexEntry - 1].Position,
            dataPoints[indexEntry - 1].Value);
        var distanceLast = Vector2.Distance(currentPoint, pointLast);

        if (distanceNext < dataPointMergeIndicationDistanceStart) CheckFadeForDataPoint(distanceNext, indexEntry + 1);

        if (distanceLast < dataPointMergeIndicationDistanceStart) CheckFadeForDataPoint(distanceLast, indexEntry - 1);
    }

    /// <summary>
    /// If the next point is the last one, the dragged point itself is removed so the last point
    /// survives; index indexEntry then refers to the last point, whose indicator gets full alpha
    /// back. Otherwise the next point is removed and the dragged point's button is set to the
    /// pressed state.
    /// </summary>
    private bool CheckMergeForNextPoint(List<LineEntry> dataPoints, int indexEntry)
    {
        if (indexEntry + 1 == dataPoints.Count - 1)
        {
            dataPoints.RemoveAt(indexEntry);
            indicatorList.Remove(indicatorList.Last());

            //only styling changes, point unteracted with won't be updated the rest of the time
            var color = (Color32)indicatorList[indexEntry].Value.image.color;
            color.a = (byte)maxValue;
            indicatorList[indexEntry].Value.image.color = color;

            return true;
        }

        if (indexEntry != 0)
        {
            dataPoints.RemoveAt(indexEntry + 1);
            indicatorList.Remove(indicatorList.Last());

            //only styling changes, point unteracted with won't be updated the rest of the time
            var color = (Color32)Color.white;
            color.a = (byte)maxValue;
            indicatorList[indexEntry + 1].Value.image.color = color;

            var buttonColorHandler = GetButtonColorHandlerFromIndicatorList(indexEntry);
            buttonColorHandler.mousePressed = true;
            buttonColorHandler.SetbuttonColorHandlerState(ButtonState.PRESSED);

            return true;
        }

        return false;
    }

    /// <summary>
    /// A previous neighbour that is the first point is never removed, so no merge happens.
    /// Otherwise the previous point is removed and the dragged point moves down to indexEntry - 1.
    /// That indicator takes the colour of the one at indexEntry, at full alpha.
    /// </summary>
    private bool CheckMergePreviousPoint(List<LineEntry> dataPoints, int indexEntry, out int newIndex)
    {
        if (indexEntry - 1 == 0)
        {
            newIndex = indexEntry;
            return false;
        }

        dataPoints.RemoveAt(indexEntry - 1);
        indicatorList.Remove(indicatorList.Last());
        newIndex = indexEntry - 1;


        var color = (Color32)indicatorList[indexEntry].Value.image.color;
        color.a = (byte)maxValue;
        indicatorList[indexEntry - 1].Value.image.color = color;
        return true;
    }

    /// <summary>
    /// Removes every non-last point whose Position is at or past 1 and pops one indicator per
    /// removal, then redraws. Returns the last index, so the drag carries on with the last point.
    /// </summary>
    private int CheckMergeMaxDataPoint(List<LineEntry> dataPoints, int indexEntry)
    {
        var size = dataPoints.Count;
        var dataPointsToRemove = new List<int>();
        for (var idx = 0; idx < size; idx++)
        {
            if (dataPoints[idx].Position >= 1f && idx != dataPoints.Count - 1)
            {
                dataPointsToRemove.Add(idx);
                indicatorList.Remove(indicatorList.Last());
            }
        }

        dataPoints.RemoveAll(x => dataPointsToRemove.Contains(dataPoints.IndexOf(x)));

        _lineChartGraph.OnConfigChanged();
        return dataPoints.Count - 1;
    }

    /// <summary>
    /// Normalizes the distance between the merge and fade-start distances, then maps it into
    /// minDataPointFadeAmount to 1 before scaling it to a byte alpha. An empty indicator list is
    /// skipped silently, while an index past its end is reported through ErrorInformer.
    /// </summary>
    private void CheckFadeForDataPoint(float distanceToNext, int indexEntry)
    {
        var alpha = NormalizationUtil.GetNormalizedValue(distanceToNext, DistanceValueToRemoveDatapoint,
            dataPointMergeIndicationDistanceStart, false, false);

        if (indicatorList.Count == 0)
        {
            return;
        }

        if (indexEntry >= indicatorList.Count)
        {
            ErrorInformer.AddErrorMessage(
                $"Pedal map data point index {indexEntry} is too large for count {indicatorList.Count}");
            return;
        }

        indicatorList[indexEntry].Value.button.enabled = false;

        AlphaValue = maxAlphaValue *
                      NormalizationUtil.GetRawValue(alpha, minDataPointFadeAmount, 1f, false);
        var color = (Color32)indicatorList[indexEntry].Value.image.color;
        color.a = (byte)AlphaValue;
        indicatorList[indexEntry].Value.image.color = color;

        indicatorList[indexEntry].Value.button.enabled = true;
    }

    /// <summary>
    /// Runs MergeDataPoints on every point of the first data set and returns each removed point's
    /// index at the moment it was removed. That is idx - 1 for a previous-neighbour merge, idx when
    /// the point itself went because its next neighbour is last, and idx + 1 otherwise.
    /// </summary>
    public List<int> ValidateGraphEditorValues()
    {
        var dataPoints = _lineChartGraph.data.DataSets[0].Entries;

        var removeIndexes = new List<int>();
        var validatedIndex = 0;
        for (var idx = 0; idx < dataPoints.Count; idx++)
        {
            var countBeforeMerge = dataPoints.Count;
            if (MergeDataPoints(dataPoints, idx, out var mergedIndex))
            {
                removeIndexes.Add(mergedIndex != idx ? idx - 1 : (idx + 1 == countBeforeMerge - 1 ? idx : idx + 1));
                // The list shrank, so the same index is checked again against its new neighbours.
                idx--;
            }

            validatedIndex++;
        }

        return removeIndexes;
    }

    /// <summary>
    /// GetComponentInParent checks this object first, so the chart rect is the first RectTransform
    /// on it or its parents. The scale ratios are reference resolution divided by screen pixels.
    /// </summary>
    public void CalculateScaleFactors()
    {
        GraphTransform = GetComponentInParent<RectTransform>();
        graphWidth = GraphTransform.rect.width;
        graphHeight = GraphTransform.rect.height;

        canvasHeight = _canvasScaler.referenceResolution.y;
        canvasWidth = _canvasScaler.referenceResolution.x;

        screenheight = Screen.height;
        screenWidth = Screen.width;

        scaleHeight = canvasHeight / screenheight;
        scaleWidth = canvasWidth / screenWidth;
    }

    /// <summary>
    /// Writes the entry as whole percentages to the input and output labels.
    /// </summary>
    public void CalculatePercentageCoordinate(LineEntry currentCoordinate)
    {
        int inputPercentage = 0;
        int outputPercentage = 0;

        //Custom rounding function for this case due to UI inconsistencies with weird numbers like 99 or 0
        Vector2 percentageValue = new Vector2(currentCoordinate.Position, currentCoordinate.Value) * 100f;

        var y = percentageValue.y;
        // Values strictly between 99 and 100 show 99, and values strictly between 0 and 1 show 1,
        // so only exact 0 and 100 display as 0 and 100. For example, 0.996 shows 99 and 0.004
        // shows 1.
        if (y > 99 && y < 100)
            y = 99;
        else if (y > 0 && y < 1) y = 1;

        outputPercentage = y.RoundToInt();

        var x = percentageValue.x;
        if (x > 99 && x < 100)
            x = 99;
        else if (x > 0 && x < 1) x = 1;

        inputPercentage = x.RoundToInt();

        // While the last point is dragged, its labels come from the list's last entry with plain
        // rounding, without the 1 and 99 limits.
        if (currentlyDraggingPoint)
            if (indexDraggedPoint == _dataPointList.Count - 1)
            {
                //update current coordinates with the last values from the dragging
                currentCoordinate = _dataPointList.Last();

                inputPercentage = (currentCoordinate.Position * 100f).RoundToInt();
                outputPercentage = (currentCoordinate.Value * 100f).RoundToInt();
            }

        _inputValue.text = inputPercentage.ToString();
        _outputValue.text = outputPercentage.ToString();
    }

    /// <summary>
    /// The last point can't be deleted. Any other index is removed, the last indicator is popped
    /// and the chart redrawn.
    /// </summary>
    public void DeleteDataPoint(int Index)
    {
        if (Index == _dataPointList.Count - 1)
            return;

        _dataPointList.RemoveAt(Index);
        indicatorList.Remove(indicatorList.Last());
        _lineChartGraph.OnConfigChanged();
    }


    /// <summary>
    /// Sets every indicator back to full alpha, undoing any fade.
    /// </summary>
    public void ResetDataPointsState()
    {
        foreach (var indicator in indicatorList)
        {
            var color = (Color32)indicator.Value.image.color;
            color.a = (byte)maxValue;
            indicator.Value.image.color = color;
        }
    }

    public ButtonColorHandler GetButtonColorHandlerFromIndicatorList(int index)
    {
        return indicatorList[index].Value.GetComponent<ButtonColorHandler>();
    }
}
