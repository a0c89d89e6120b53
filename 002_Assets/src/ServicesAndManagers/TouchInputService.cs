/*
 * Turns touch status from a display device into classified touch events and broadcasts them to
 * registered callbacks. The display's PropertyChangedEvent delivers status objects to
 * OnTouchInput, which only stores the latest one. The owner must call FixedUpdate regularly. Each
 * call maps the device event to a pressed or released state. CalculateTouch then compares the
 * current position with the one recorded at touch start to choose between tap, drag, drag end and
 * press. The resulting TouchInput goes to every callback in a static list, which all instances
 * share and Dispose empties.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Mediators.Display;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using ServicesAndManagers;
using Race_Hub_Scripts.MelteNo.DataObjects.Display;

namespace ServicesAndManagers
{
    [Serializable]
    public class TouchInputService : IDisposable 
    {
        #region Variables

        /// <summary>
        /// Latest status from the display; it stays null until the first touch property event,
        /// which keeps FixedUpdate idle.
        /// </summary>
        private Race_Hub_Scripts.MelteNo.DataObjects.Display.DisplayTouchStatus displayTouchStatus;
        [SerializeField] private TouchInputType touchInputType;

        #region Touch Positions

        [SerializeField] private Vector2 touchPositionStart;
        [SerializeField] private Vector2 touchPositionStartRaw;
        [SerializeField] private Vector2 touchPositionCurrentRaw;
        [SerializeField] private Vector2 touchPositionCurrent;
        [SerializeField] private Vector2 touchPositionNewest;
        [SerializeField] private Vector2 touchPositionVector;
        [SerializeField] private Vector2 touchPositionVectorRaw;
        [SerializeField] private float touchMagnitude;
        /// <summary>
        /// Set when a new status arrives and cleared once FixedUpdate processes a step, so a
        /// released touch is reported once rather than every step.
        /// </summary>
        private bool touchUpdated;

        #endregion

        #region Touch Time

        [Space]
        [SerializeField] private float timeTouchStart;
        [SerializeField] private float timeTouchNewest;
        [SerializeField] private float touchDuration;

        #endregion

        #region Touch Metadata

        /// <summary>
        /// Shared by all events of one gesture; it advances after a ButtonUp or DragStop event is
        /// built, so the next gesture gets a new ID.
        /// </summary>
        [SerializeField] private int touchID;

        #endregion

        #region Components

        #region Display

        private RenroTorDisplay display;

        #endregion

        #endregion

        #region Actions

        /// <summary>
        /// Static, so callbacks added here receive events from every TouchInputService instance,
        /// and any instance's Dispose removes them all.
        /// </summary>
        private static List<Action<TouchInput>> actionList = new List<Action<TouchInput>>();
        #endregion

        #region Input Mapping

        /// <summary>
        /// inputTypeMapped is the state of the current step and inputTypeMappedLast that of the
        /// previous one; a change from ButtonUp to anything else marks a new touch.
        /// </summary>
        [SerializeField] private TouchInputType inputTypeMapped = TouchInputType.ButtonUp;
        [SerializeField] private TouchInputType inputTypeMappedLast = TouchInputType.ButtonUp;

        #endregion

        #region Deadzones Ranges

        //When this value is reached, it is counted as "Dragging" and not an actual touch input
        [Space]
        [SerializeField] private float touchDragDeadzone = 0.1f;
        private TouchInput touchInput;

        #endregion

        #endregion

        #region Methoden
        /// <summary>
        /// The unity "Start()" Method, is not in a MonoBehaviour file, therefore we need an explicit method to run it.
        /// </summary>
        public TouchInputService(RenroTorDisplay display)
        {
            // With a null display nothing is subscribed, and FixedUpdate returns at once.
            if (display == null) 
                return;

            this.display = display;
            display.PropertyChangedEvent += OnTouchInput;
        }

        /// <summary>
        /// The unity "FixedUpdate()" Method, is not in a MonoBehaviour file, therefore we need an explicit method to run it.
        /// </summary>
        public void FixedUpdate()
        {
            if (display == null) 
                return;
            if (displayTouchStatus == null)
                return;

            // Only the normalized position is copied here; the raw position is read in
            // CalculateTouch.
            touchPositionNewest.x = displayTouchStatus.TouchInputNormalized.X;
            touchPositionNewest.y = displayTouchStatus.TouchInputNormalized.Y;

            MapTouchInput();

            // With no new status and a released touch nothing is sent; while a touch is held, the
            // last status is re-evaluated every step, so Drag or DragLessThanDeadzone events
            // repeat.
            if (!touchUpdated && inputTypeMapped == TouchInputType.ButtonUp) 
                return;

            touchUpdated = false;
            if (CalculateTouch())
            {
                ActionUtil.RunActionListWithArguments(actionList, touchInput);
            }
        }

        private void MapTouchInput()
        {
            switch (displayTouchStatus.TouchEvent)
            {
                // No-event is treated like a move, so a held touch keeps being processed; unknown
                // events count as released.
                case DISPLAY_TOUCH_EVENT.TE_NO_EVENT:
                case DISPLAY_TOUCH_EVENT.TE_MOVE: 
                    inputTypeMapped = TouchInputType.Drag; 
                    break;
                case DISPLAY_TOUCH_EVENT.TE_DOWN: 
                    inputTypeMapped = TouchInputType.ButtonDown; 
                    break;
                case DISPLAY_TOUCH_EVENT.TE_UP: 
                    inputTypeMapped = TouchInputType.ButtonUp; 
                    break;
                default:
                    inputTypeMapped = TouchInputType.ButtonUp;
                    break;
            }    
        }

        private bool CalculateTouch()
        {
            bool firstEvent = false;
            touchPositionCurrent = touchPositionNewest;
            touchPositionCurrentRaw.x = displayTouchStatus.TouchInputRaw.X;
            touchPositionCurrentRaw.y = displayTouchStatus.TouchInputRaw.Y;


            //Set to newest touch when there is no current event in action
            if (inputTypeMappedLast == TouchInputType.ButtonUp && inputTypeMapped != TouchInputType.ButtonUp)
            {
                firstEvent = true;
                touchPositionStart = touchPositionCurrent;
                touchPositionStartRaw = touchPositionCurrentRaw;
                // Start time and positions are captured only on this transition; touchDuration and
                // both vectors are measured from them until release.
                timeTouchStart = Time.time;
            }
           
            timeTouchNewest = Time.time;
            touchDuration = timeTouchNewest - timeTouchStart;
            inputTypeMappedLast = inputTypeMapped;
            // The vector points from the current position back to the start. With deadzone 0.1,
            // start (0.2, 0.3) and newest (0.2, 0.45) give (0, -0.15), magnitude 0.15: Drag while
            // held, DragStop on release. Newest (0.25, 0.3) gives 0.05: DragLessThanDeadzone while
            // held, ButtonUp on release.
            touchPositionVector = touchPositionStart - touchPositionNewest;
            touchMagnitude = touchPositionVector.magnitude;

            touchPositionVectorRaw = touchPositionStartRaw - touchPositionCurrentRaw;

            //Create Touch Struct if a "up" input was concluded
            if (inputTypeMapped == TouchInputType.ButtonUp && touchMagnitude < touchDragDeadzone)
            {
                timeTouchStart = Time.time;
                touchInput = CreateTouchInput(TouchInputType.ButtonUp);
                return true;
            }

            //End Dragging
            if (inputTypeMapped == TouchInputType.ButtonUp && touchMagnitude > touchDragDeadzone)
            {
                // A release at exactly the deadzone distance matches neither release check and
                // falls through to the Drag case below.
                timeTouchStart = Time.time;
                touchInput = CreateTouchInput(TouchInputType.DragStop);
                return true;
            }

            //Dragging
            if (touchMagnitude >= touchDragDeadzone)
            {
                touchInput = CreateTouchInput(TouchInputType.Drag);
                return true;
            }


            //First Event and does not match any other input. Dragging percentage set to 0.
            if (firstEvent)
            {
                touchInput = CreateTouchInput(TouchInputType.ButtonDown);
                return true;
            }

            // Later steps of a held touch still inside the deadzone end here; every path returns
            // true, so each processed step notifies the callbacks.
            touchInput = CreateTouchInput(TouchInputType.DragLessThanDeadzone);
            return true;
        }

        private void OnTouchInput(object sender, DevicePropertyEventArgs eventArgs)
        {
            if (eventArgs.property != DevicePropertyEventType.TouchInput) 
                return;

            // The as cast yields null for a value of another type, which makes FixedUpdate return
            // early.
            displayTouchStatus = eventArgs.value as Race_Hub_Scripts.MelteNo.DataObjects.Display.DisplayTouchStatus;
            touchUpdated = true;
        }

        private TouchInput CreateTouchInput(TouchInputType inputType)
        {
            touchInputType = inputType;
            TouchInput tP = new TouchInput
                (touchInputType, 
                touchPositionStart, 
                touchPositionNewest, 
                touchDragDeadzone, 
                touchMagnitude, 
                touchPositionVector, 
                touchPositionCurrentRaw,
                touchPositionVectorRaw,
                touchPositionStartRaw,
                touchDuration, 
                touchID);

            // The ID advances after the event is built, so the release event still carries its
            // gesture's ID.
            if (inputType == TouchInputType.ButtonUp || inputType == TouchInputType.DragStop)
                touchID += 1;

            return tP;
        }

        public static void AddActionToList(Action<TouchInput> action)
        {
            actionList.Add(action);
        }

        public static void RemoveActionFromList(Action<TouchInput> action)
        {
            actionList.Remove(action);
        }

        /// <summary>
        /// After unsubscribing no new statuses reach OnTouchInput, and with display null later
        /// FixedUpdate calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (display == null)
            {
                display = null;
                return;
            }
            actionList.Clear();
            display.PropertyChangedEvent -= OnTouchInput;
            display = null;
        }

        #endregion
    }

    /// <summary>
    /// Snapshot of one classified touch step; positions and vectors come from the normalized device
    /// values, except the Raw ones, which come from the raw device values.
    /// </summary>
    public class TouchInput
    {
        #region Variables

        public TouchInputType TouchInputType;
        public Vector2 TouchPositionStart;
        public Vector2 TouchPositionStartRaw;
        public Vector2 TouchPositionNow;
        public Vector2 TouchPositionVector;
        public Vector2 TouchPositionRaw;
        public Vector2 TouchPositionVectorRaw;
        public float TouchMagnitude;
        public float TouchDragDeadzone;
        public float TouchDuration;

        public readonly int TouchID;

        #endregion

        #region Constructor

        /// <summary>
        /// Parameter order differs from field order, so callers such as CreateTouchInput must pass
        /// the current raw position before the raw vector and the raw start.
        /// </summary>
        public TouchInput(TouchInputType touchInputType, Vector2 touchPositionStart, Vector2 touchPositionNow, float touchDragDeadzone, float touchMagnitude, Vector2 touchPositionVector,
            Vector2 touchPositionRaw , Vector2 touchPositionVectorRaw, Vector2 touchPositionStartRaw, float touchDuration, int touchID)
        {
            this.TouchInputType = touchInputType;
            this.TouchPositionStart = touchPositionStart;
            this.TouchPositionNow = touchPositionNow;
            this.TouchDragDeadzone = touchDragDeadzone;
            this.TouchMagnitude = touchMagnitude;
            this.TouchPositionVector = touchPositionVector;
            this.TouchPositionRaw = touchPositionRaw;
            this.TouchPositionVectorRaw = touchPositionVectorRaw;
            this.TouchPositionStartRaw = touchPositionStartRaw;
            this.TouchDuration = touchDuration;
            this.TouchID = touchID;
        }

        #endregion
    }
}
