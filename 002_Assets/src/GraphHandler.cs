/*
 * Lays a LineRenderer over a RectTransform area, using one line position per pixel of the area's
 * width. Each point's x comes from its index along the area, and its y comes from a 0..1 value
 * between the area's bottom and top world corners. Start must run before
 * SetGraphPositionFromNormalizedValue is called, because Start sets positionCount and the bounds
 * it relies on.
 */
using System.Security;
using Race_Hub_Scripts.Services;
using UnityEngine;

public class GraphHandler : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public RectTransform lineRendererArea;

    private float startX;
    private float endX;
    private float topY;
    private float bottomY;
    private float lineRendererAreaPixelsX;
    private float lineRendererAreaPixelsY;

    public float topYoffset = 1f;

    private float factorX;
    private float factorY;

    private float tempPosX;
    private float tempPosY;
    private Vector3 tempPos;
    private Vector3[] tempV3Array = new Vector3[4];

    void Start()
    {
        GetInitialVariableValues();
        GraphSetup();
    }

    void GetInitialVariableValues()
    {
        // GetWorldCorners returns bottom-left, top-left, top-right and bottom-right, so index 0
        // gives the minimum corner and index 2 the maximum.
        lineRendererArea.GetWorldCorners(tempV3Array);
        // Adding 0.5 before the int cast in GraphSetup rounds to nearest: a width of 199.6 becomes
        // 200.1, giving 200 positions.
        lineRendererAreaPixelsX = lineRendererArea.rect.width + 0.5f;
        lineRendererAreaPixelsY = lineRendererArea.rect.height + 0.5f;

        startX = tempV3Array[0].x;
        endX = tempV3Array[2].x;
        topY = tempV3Array[2].y;
        bottomY = tempV3Array[0].y;
    }

    void GraphSetup()
    {
        lineRenderer.positionCount = (int)lineRendererAreaPixelsX;
    }

    void LinearGraphTest()
    {
        for (int i = 0; i < lineRenderer.positionCount; i++)
        {
            // Draws a diagonal from bottom-left upward as a visual check.
            factorX = (float)i / lineRenderer.positionCount;
            factorY = (float)i / lineRenderer.positionCount;
            SetGraphPositionFromNormalizedValue(i , factorY);
        }
    }

    void RandomGraphTest()
    {
        for (int i = 0; i < lineRenderer.positionCount; i++)
        {
            factorX = (float)i / lineRenderer.positionCount;
            factorY = Random.Range(0f, 1f);
            SetGraphPositionFromNormalizedValue(i , factorY);
        }
    }

    /// <summary>
    /// Input float values between 0 and 1
    /// </summary>
    public bool SetGraphPositionFromNormalizedValue(int index, float normalizedY)
    {
        if (index >= lineRenderer.positionCount || index < 0)
        {
            ErrorInformer.AddErrorMessage("Trying to set graph position outside of the array. Returning.");
            return false;
        }

        // Dividing by positionCount stops the last point one step short of endX; with 200
        // positions, index 199 sits at 0.995.
        tempPosX = Mathf.Lerp(startX, endX, (float)index / lineRenderer.positionCount);
        // Mathf.Lerp clamps t, so values outside 0..1 are pinned to the bottom or top edge.
        tempPosY = Mathf.Lerp(bottomY, topY, normalizedY);

        tempPos.Set(tempPosX, tempPosY, 0);

        lineRenderer.SetPosition(index, tempPos);
        return true;
    }

    public int getMaxGraphIndex()
    {
        // The highest valid index; it is -1 when the line has no positions.
        return lineRenderer.positionCount - 1;
    }
}
