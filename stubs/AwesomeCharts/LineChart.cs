// Stand-in for AwesomeCharts, the Unity chart asset (namespace AwesomeCharts: LineChart, its data, config and
// entry indicators), in the form the program uses it (with its change actions and data point button colors).
// Nothing is drawn: the chart keeps its data and settings, and a config change runs the change actions.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AwesomeCharts
{
    [Serializable]
    public class LineEntry
    {
        [SerializeField] private float position;
        [SerializeField] private float value;

        public float Position { get => position; set => position = value; }
        public float Value { get => value; set => this.value = value; }

        public LineEntry() { }

        public LineEntry(float position, float value)
        {
            this.position = position;
            this.value = value;
        }
    }

    [Serializable]
    public class LineDataSet
    {
        [SerializeField] private List<LineEntry> entries = new List<LineEntry>();
        public List<LineEntry> Entries { get => entries; set => entries = value; }
    }

    [Serializable]
    public class LineData
    {
        [SerializeField] private List<LineDataSet> dataSets = new List<LineDataSet> { new LineDataSet() };
        public List<LineDataSet> DataSets { get => dataSets; set => dataSets = value; }
    }

    [Serializable]
    public class AxisBounds
    {
        public float Min { get; set; }
        public float Max { get; set; } = 1f;
    }

    [Serializable]
    public class AxisBaseConfig
    {
        public AxisBounds Bounds { get; set; } = new AxisBounds();
    }

    [Serializable]
    public class XYAxisConfig
    {
        public AxisBaseConfig HorizontalAxisConfig { get; set; } = new AxisBaseConfig();
        public AxisBaseConfig VerticalAxisConfig { get; set; } = new AxisBaseConfig();
    }

    [Serializable]
    public class LineChartConfig
    {
        public bool ShowValueIndicators { get; set; } = true;
        public float ValueIndicatorSize { get; set; } = 17f;
    }

    public class LineChart : MonoBehaviour
    {
        private readonly List<Action> _changeActions = new List<Action>();
        private bool _runningChangeActions;

        public LineData data = new LineData();
        /// <summary>The program's button color handler for the data point indicators (its own ButtonColorHandler).</summary>
        public MonoBehaviour buttonColorHandlerForDataPoints;

        public LineChartConfig Config { get; set; } = new LineChartConfig();
        public XYAxisConfig AxisConfig { get; set; } = new XYAxisConfig();

        public void AddOnChangeAction(Action action)
        {
            if (!_changeActions.Contains(action)) _changeActions.Add(action);
        }

        /// <summary>The chart takes its new data and config, and tells the change actions.</summary>
        public void OnConfigChanged()
        {
            if (_runningChangeActions) return;
            _runningChangeActions = true;
            try
            {
                foreach (var action in _changeActions.ToArray()) action();
            }
            finally
            {
                _runningChangeActions = false;
            }
        }
    }

    public class LineEntryIdicator : MonoBehaviour
    {
        public Button button;
        public Image image;
        public LineEntry entry;
    }
}
