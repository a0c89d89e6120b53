using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

//Script that ties to each data point allowing for interactivity.

namespace UI
{
    /// <summary>
    /// Attached to each chart data point. It hit-tests the mouse against its own rect every frame
    /// and forwards button presses to the chart wrapper.
    /// </summary>
    public class MouseOverUI : MonoBehaviour
    {
        RectTransform _gameObjectRect;
        LineChartWrapper _lineChartWrapper;
        AwesomeCharts.LineEntryIdicator _indicator;
        int _listIndex;
        bool _notOverDataPoint;
        AwesomeCharts.LineEntryIdicator _firstDatapoint;
        
        void Start()
        {
            if (gameObject.GetComponent<RectTransform>() == null)
            {
                gameObject.AddComponent<RectTransform>();
                _gameObjectRect = gameObject.GetComponent<RectTransform>();
            }
            else
            {
                _gameObjectRect = gameObject.GetComponent<RectTransform>();
            }
        }
        
        void Update()
        {
            // CoroutineInformation must run before the first Update, because _lineChartWrapper is
            // read without a null check.
            if (!_lineChartWrapper.wrapperEnabled)
            {
                return;
            }
            
                MouseOver();
        }
        
        public void CoroutineInformation(LineChartWrapper lineChartWrapper, AwesomeCharts.LineEntryIdicator indicator, int listIndex)
        {
            _lineChartWrapper = lineChartWrapper;
            _indicator = indicator;
            _listIndex = listIndex;

            // Hides only the image of the first point; hit testing uses the rect, so it still
            // reacts to the mouse.
            if (_listIndex == 0)
            {
                GetComponent<UnityEngine.UI.Image>().enabled = false;
            }

            UnityEngine.UI.ColorBlock colorVar = _indicator.button.colors;
            _indicator.button.colors = colorVar;
            SerializableKeyValuePair<int, AwesomeCharts.LineEntryIdicator> pair = new SerializableKeyValuePair<int, AwesomeCharts.LineEntryIdicator>
            {
                Key = listIndex,
                Value = _indicator
            };
            lineChartWrapper.indicatorList.Add(pair);
        }
        
        // Handles over detecting the data point module.
        void MouseOver()
        {
            // Treats screen pixels as world space, which holds for a screen-space overlay canvas.
            Vector2 mAxis = _gameObjectRect.InverseTransformPoint(Input.mousePosition);
            
            //When mouse is over.
            if (_gameObjectRect.rect.Contains(mAxis))
            {
                _lineChartWrapper.CalculatePercentageCoordinate(_indicator.entry);
                
                // These two check to see if we need to do anything with the data point. This calculation is done on each data point to create the draggable data point effect.
                if (Input.GetMouseButtonDown(0))
                {
                    _lineChartWrapper.GraphPointSetterStart(_listIndex);
                }
                if (Input.GetMouseButtonUp(0))
                {
                    _lineChartWrapper.ResetDataPointsState();
                }
                // Releasing the right button over the point deletes it.
                if (Input.GetMouseButtonUp(1))
                {
                    _lineChartWrapper.DeleteDataPoint(_listIndex);
                }
                
                // Every point under the cursor writes HoverIndex, so with overlapping points the
                // last one updated wins.
                _lineChartWrapper.IsOverDataPoint = true;
                _lineChartWrapper.HoverIndex = _listIndex;
                _notOverDataPoint = true;
            }
            
            //If mouse gameObject is not over gameObject and the object was on it previously, we run one more check that will reset the graph to be not showing any data or gui rendering of the position of your cursor, as well as the line.
            else if (_notOverDataPoint && !_lineChartWrapper.currentlyDraggingPoint)
            {
                _notOverDataPoint = false;
                _lineChartWrapper.IsOverDataPoint = false;
            }
        }
    }
}
