/*
 * Wraps a graph editor component: its value-update and update-ended events are forwarded to this
 * handler's own action lists, and entry, Y-value and validation calls are passed straight through
 * to it. Init must be called once to hook the editor events. Actions added before or after Init
 * both run, because each list is read when the event fires.
 */
using System;
using System.Collections.Generic;
using AwesomeCharts;
using UnityEngine;

namespace Mediators.Handlers.Pedals
{
	[Serializable]
	public class PedalMapComponentHandler : MonoBehaviour
	{
		[SerializeField] private GraphEditorComponentBase graphEditor;
		[SerializeField] private GraphComponentBase graph;
		/// <summary>
		/// Subscribers are stored in order, and every one of them runs on each edit event.
		/// </summary>
		private readonly List<Action> graphEditedAction = new List<Action>();
		private readonly List<Action> graphEditedEndAction = new List<Action>();

		/// <summary>
		/// Calling Init more than once would register the forwarders again.
		/// </summary>
		public void Init()
		{
			graphEditor.AddValueUpdateActions(OnGraphEdited);
			graphEditor.AddValueUpdateEndedActions(OnGraphEditedEnd);
		}

		private void OnGraphEdited()
		{
			graphEditedAction.RunActionList();
		}

		private void OnGraphEditedEnd()
		{
			graphEditedEndAction.RunActionList();
		}

		/// <summary>
		/// Reads Y for a given X from the edited curve held by the editor.
		/// </summary>
		public float GetGraphYValue(float x)
		{
			return graphEditor.GetYValue(x);
		}

		public void AddOnGraphEditedAction(Action action)
		{
			graphEditedAction.Add(action);
		}

		public void AddOnGraphEditedEndAction(Action action)
		{
			graphEditedEndAction.Add(action);
		}

		public List<LineEntry> GetLineChartEntries()
		{
			return graphEditor.GetLineChartEntries();
		}

		public void SetLineChartEntries(List<LineEntry> entries)
		{
			graphEditor.SetLineChartEntries(entries);
		}

		/// <summary>
		/// Evaluates the given entries rather than the editor's current curve.
		/// </summary>
		public float[] GetYValuesFromExternalEntries(float[] xValues, List<LineEntry> lineEntries)
		{
			return graphEditor.GetYValuesFromExternalEntries(xValues, lineEntries);
		}

		public void SetGraphEditorEnabledState(bool state)
		{
			graphEditor.SetGraphEnabledState(state);
		}

		public void SetMinDataPointsForGraph()
		{
			graphEditor.CheckDistanceBetweenPoints();
		}


		public bool CheckDataPointsForValidDistance()
		{
			return graphEditor.CheckDataPointsForValidDistance();
		}


		public void ValidateGraphEditorValues()
		{
			graphEditor.ValidateGraphEditorValues();
		}


		public void SetButtonColorHandlerInGraphEditor(ButtonColorHandler buttonColorHandler)
		{
			graphEditor.SetButtonColorHandler(buttonColorHandler);
		}
	}
}
