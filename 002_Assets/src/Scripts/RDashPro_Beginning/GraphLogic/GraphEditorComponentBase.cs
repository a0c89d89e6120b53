using System;
using System.Collections.Generic;
using AwesomeCharts;
using UnityEngine;
using static System.String;
using static GraphComponentBase;

//This class is the activator for the GraphComponent AND GraphEditorComponent
//This is done via the serialized fields, which over the inspector, hook up the nodes which need to be activated upon enabling.
public abstract class GraphEditorComponentBase : MonoBehaviour
{
    //sets up the relationship between the editor and the graph component. Much like a goldfish and its container.
    [SerializeField] private GraphComponentBase graphComponent;

    protected ButtonColorHandler ButtonColorHandler;
    
    /// <summary>
    /// Actions are only ever added, never removed; adding the same action twice runs it twice.
    /// </summary>
    private readonly List<Action> valueUpdateActions = new List<Action>();
    private readonly List<Action> valueUpdateEndActions = new List<Action>();
    
    protected bool GraphEnabled;

    public abstract float GetYValue(float x);

    //Called when dataPoint gets moved
    public abstract void UserInteractionAction();

    //Called when UserInteractionAction Ended
    public abstract void UserInteractionEndedAction();

    public abstract void CheckDistanceBetweenPoints();

    public abstract bool CheckDataPointsForValidDistance();

    public abstract List<LineEntry> GetLineChartEntries();

    public abstract void SetLineChartEntries(List<LineEntry> entries);

   public abstract float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries);

    public abstract void ValidateGraphEditorValues();

    /// <summary>
    /// Listeners run before the graph is recalculated, so anything reading the graph's entries
    /// inside them still sees the previous y values.
    /// </summary>
    protected void ValueUpdated()
    {
        //invokes the actions in the list valueUpdateActions
        //main usage of invoking this and not executing the command directly is because in a future version you may want 
        //to send multiple points, however this would require edits in both the editor and graph component.
        ActionUtil.RunActionList(valueUpdateActions);

        //passes GetYValue as a delegate, the graph component evaluates it for each of its entries
        graphComponent.SetYValues(GetYValue);
    }
    
    /// <summary>
    /// Unlike ValueUpdated, this does not refresh the graph, so end listeners see whatever the last
    /// ValueUpdated produced.
    /// </summary>
    protected void ValueUpdatedEnd()
    {
        //invokes the actions in the list valueUpdateEndActions
        //main usage of invoking this and not executing the command directly is because in a future version you may want 
        //to send multiple points, however this would require edits in both the editor and graph component.
        ActionUtil.RunActionList(valueUpdateEndActions);
    }

    //actions to be called
    public void AddValueUpdateActions(Action action)
    {
        valueUpdateActions.Add(action);
    }

    public void AddValueUpdateEndedActions(Action action)
    {
        valueUpdateEndActions.Add(action);
    }

    /// <summary>
    /// Overrides should call base so GraphEnabled stays in step with the state passed in.
    /// </summary>
    public virtual void SetGraphEnabledState(bool state)
    {
        GraphEnabled = state;
    }

    public virtual void SetButtonColorHandler(ButtonColorHandler buttonColorHandler)
    {
       ButtonColorHandler = buttonColorHandler;
    }
}
