using UnityEngine;
using static AwesomeCharts.LineEntry;
using static NormalizationUtil;
using System.Reflection.Emit;

public abstract class GraphComponentBase : MonoBehaviour
{
    //this delegate does get GetY(x) splash magic. it just basically has the setYValues(ThisDelegate) specifically pass the ref to the unimplemented function
    //ie in this case GetY(x) through the delegate itself. think of it as advanced passing by ref, except this can also nest much more deeply.
    public delegate float GetYDelegate(float sliderVal);
    public abstract float PlotPoints(float X);
    /// <summary>
    /// Implementations evaluate getYFunc at each of their own x positions and keep the result; the
    /// caller supplies only the curve.
    /// </summary>
    public abstract void SetYValues(GetYDelegate getYFunc);
}
