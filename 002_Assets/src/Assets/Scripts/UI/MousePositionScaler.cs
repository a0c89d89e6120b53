/*
 * Draws a software mouse cursor and fakes pointer events for a UI rendered into a render texture
 * whose canvas size differs from the screen. Each LateUpdate rescales the mouse position from
 * screen size to the render-texture canvas size and raycasts the EventSystem at that point. It
 * tracks the top hit in objectFound and sends enter, exit, down, click, drag and up messages by
 * name through SendMessageUpwards. The shared PointerEventData carries position, press position
 * and drag state between the helper methods. objectFoundClick, clicked and dragging hold a press
 * across frames.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    /// set the ui canvas reference size in camera (scaler for performance), update with the screen size and this script will scale the mouse accordingly
    /// </summary>
    public class MousePositionScaler : MonoBehaviour
    {
        public RenderTexture RenderTexture;
        public Canvas canvas;
        public Canvas canvasRTT;
        public Camera ScreenSpaceUICam;
        public RectTransform mouseGraphic;
        public RectTransform mouseGraphicRender;
        public RectTransform mouseGraphicRenderOffset;
        public int screenX;
        public int screenY;
        public float canvasX;
        public float canvasY;
        public float canvasRTTX;
        public float canvasRTTY;
        public float mouseScaleFactorX = 1;
        public float mouseScaleFactorY = 1;
        public float mouseScaleDistanceX;
        public float mouseScaleDistanceY;
    
        public  float tempX;
        public  float tempY;
        public  float tempAspectRatio;

        PointerEventData m_PointerEventData;
        
        [SerializeField] EventSystem eventSystem;
        
        public int objectFoundID;
        public GameObject objectFound;
        public GameObject objectFoundClick;
        public bool clicked;
        public bool dragging;
        
        // Start is called before the first frame update
        void Start()
        {
            // Find a reference for the event system
            eventSystem = EventSystem.current;
            // One PointerEventData is created here and reused every frame; the helpers change its
            // position, pressPosition, dragging and pointerDrag, so those values carry over
            // between frames.
            m_PointerEventData = new PointerEventData(eventSystem);
        }

        // Update is called once per frame
        void LateUpdate()
        {
            //get the RTT and canvas scales for calculation
            screenX = Screen.width;
            screenY = Screen.height;
            canvasX = canvas.pixelRect.width;
            canvasY = canvas.pixelRect.height;
            canvasRTTX = canvasRTT.pixelRect.width;
            canvasRTTY = canvasRTT.pixelRect.height;
            
            // Ratio of render-texture canvas pixels to screen pixels; canvasRTTX is a float, so
            // the division is floating point. Example: 960 over 1920 gives 0.5.
            mouseScaleFactorX = (canvasRTTX / screenX);
            mouseScaleFactorY = (canvasRTTY / screenY);
            
            //distance between canvasscale and screenscale. half of the distance will act as an offset.
            mouseScaleDistanceX = screenX - canvasRTTX;
            mouseScaleDistanceY = screenY - canvasRTTY;

            tempAspectRatio = screenX / screenY;

            var mousePosition = Input.mousePosition;
            
            //this is needed for the non-rTT mouse icon to move.
            mouseGraphicRender.transform.position = ScreenSpaceUICam.ScreenToWorldPoint(mousePosition);
            // Both cursor graphics start at the camera-projected mouse point; only
            // mouseGraphicRender is then rescaled below, while mouseGraphicRenderOffset keeps the
            // unscaled position.
            mouseGraphicRenderOffset.transform.position = ScreenSpaceUICam.ScreenToWorldPoint(mousePosition);
            
            // Scales the local position by the canvas ratio and shifts it by half the size
            // difference, also scaled. Example: screen 1920, canvas 960, local x 800 gives 800*0.5
            // - 480*0.5 = 160.
            tempX = (mouseGraphicRender.transform.localPosition.x * mouseScaleFactorX) - ((mouseScaleDistanceX / 2) * mouseScaleFactorX);
            tempY = (mouseGraphicRender.transform.localPosition.y * mouseScaleFactorY) - ((mouseScaleDistanceY / 2) * mouseScaleFactorY);
            mouseGraphicRender.transform.localPosition = new Vector3(tempX, tempY, mouseGraphicRender.transform.position.z);
            
            //perform raycast to find the UI element we hit
            //Set up the new Pointer Event
            m_PointerEventData.position = new Vector3(tempX + (canvasRTTX / 2), tempY + (canvasRTTY / 2), 0);
            // The pointer position set just above adds half the canvas size to tempX and tempY,
            // turning the centred value into a bottom-left pixel coordinate; with a 960-wide
            // canvas, tempX 160 becomes 640.
            List<RaycastResult> results = new List<RaycastResult>();

            //Raycast using the Graphics Raycaster and mouse click position
            eventSystem.RaycastAll(m_PointerEventData, results);

            // Only the first RaycastResult is used as the hovered object, and press, drag and
            // release are handled only on frames where the raycast hits something.
            if (results.Count > 0)
            {
                //send OnPointerEnter/Exit calls and OnPointerDown/up calls
                if (objectFoundID != results[0].gameObject.GetInstanceID())
                {
                    ErrorInformer.AddMessage("hitting new object: " + results[0].gameObject.name);
                    
                    // A new hover target is detected by instance ID; the previous object gets
                    // OnPointerExit before the new one is stored and gets OnPointerEnter.
                    if (objectFound != null)
                    {
                        SendOnPointerExit(objectFound);
                    }
                
                    objectFoundID= results[0].gameObject.GetInstanceID();
                    objectFound = results[0].gameObject;
                        
                    SendOnPointerEnter(objectFound);
                }

                // This runs before the press check below, so clicked is still false on the press
                // frame. A drag begins on the first later frame with the button still held and
                // continues on each such frame, aimed at objectFoundClick rather than the current
                // hover target.
                if (Input.GetMouseButton(0) && clicked)
                {
                    if (!dragging)
                    {
                        SendOnPointerDragBegin(objectFoundClick);
                        dragging = true;
                    }
                    // Also true right after the begin branch sets dragging, so the first drag
                    // frame sends both the begin and a drag message.
                    if (dragging)
                    {
                        SendOnPointerDrag(objectFoundClick);
                    }
                }
                
                // The press goes to the hovered object, which SendOnPointerDown also records as
                // objectFoundClick.
                if (Input.GetMouseButtonDown(0))
                {
                    m_PointerEventData.button = PointerEventData.InputButton.Left;
                    SendOnPointerDown(objectFound);
                    clicked = true;
                }
                
                // Release is sent to the object that took the press, not the one under the cursor,
                // and only if a press was recorded.
                if (Input.GetMouseButtonUp(0) && clicked)
                {
                    if (dragging)
                    {
                        SendOnPointerDragEnd(objectFoundClick);
                    }
                
                    SendOnPointerUp();
                }
            }
            else
            {
                // Nothing was hit: the last hovered object gets an exit, and the ID is reset to -1
                // so the next hit counts as a new object.
                if (objectFound != null)
                {
                    SendOnPointerExit(objectFound);
                }
                
                objectFoundID = -1;
                objectFound = null;
            }
            
            //final mouse icon position render fix.
            mouseGraphic.transform.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, mouseGraphic.transform.position.z);
        }

        /// These are just helper methods for performing the event call  
        private void SendOnPointerDown(GameObject gameObjectToSendFrom)
        {
            ErrorInformer.AddMessage("Clicking " + gameObjectToSendFrom.name);
            // Stores the press target for the drag and up helpers; OnPointerClick is sent together
            // with OnPointerDown, so a click fires on press.
            objectFoundClick = gameObjectToSendFrom;
            // SendMessageUpwards calls the named method on this object and its parents;
            // DontRequireReceiver means no error when none of them has it.
            gameObjectToSendFrom.SendMessageUpwards("OnPointerDown", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
            gameObjectToSendFrom.SendMessageUpwards("OnPointerClick", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
        
        private  void SendOnPointerDragBegin(GameObject gameObjectToSendFrom)
        {
            ErrorInformer.AddMessage("Drag begin: " + gameObjectToSendFrom.name);
            //send drag events
            m_PointerEventData.dragging = true;
            m_PointerEventData.pointerDrag = gameObjectToSendFrom;
            //these work differently than the basic events, we want to keep track of the difference in man vs desired move.
            m_PointerEventData.pressPosition = m_PointerEventData.position;
            m_PointerEventData.position = m_PointerEventData.pressPosition - m_PointerEventData.position;
            
            gameObjectToSendFrom.SendMessageUpwards("OnBeginDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
            gameObjectToSendFrom.SendMessageUpwards("OnMouseDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
        
        private  void SendOnPointerDrag(GameObject gameObjectToSendFrom)
        {
            ErrorInformer.AddMessage("Dragging: " + gameObjectToSendFrom.name);
            // position was set to the raycast point earlier this LateUpdate, so this replaces it
            // with the vector from the current pointer back to the press point. Example: press
            // (100,100) and pointer (130,90) give (-30,10).
            m_PointerEventData.position = m_PointerEventData.pressPosition - m_PointerEventData.position;
            
            gameObjectToSendFrom.SendMessageUpwards("OnDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
            gameObjectToSendFrom.SendMessageUpwards("OnMouseDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
        
        private  void SendOnPointerDragEnd(GameObject gameObjectToSendFrom)
        {
            ErrorInformer.AddMessage("Drag end: " + gameObjectToSendFrom.name);
            // Drag state on the shared event data is cleared before OnEndDrag is sent.
            m_PointerEventData.dragging = false;
            m_PointerEventData.pointerDrag = null;
            m_PointerEventData.position = m_PointerEventData.pressPosition - m_PointerEventData.position;
            
            gameObjectToSendFrom.SendMessageUpwards("OnEndDrag", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }


        private void SendOnPointerUp()
        {
            ErrorInformer.AddMessage("pointer up from: " + objectFoundClick.name);
            objectFoundClick.SendMessageUpwards("OnPointerUp", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
            // Resetting both flags ends the press, so drag handling stops until a new button-down.
            clicked = false;
            dragging = false;
        }
        
        //hovering
        private  void SendOnPointerOver(GameObject gameObjectToSendFrom)
        {
            ErrorInformer.AddMessage("hovering over: " + gameObjectToSendFrom.name);
            gameObjectToSendFrom.SendMessageUpwards("OnPointerOver", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
            gameObjectToSendFrom.SendMessageUpwards("OnMouseOver", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
        
        private  void SendOnPointerEnter(GameObject gameObjectToSendFrom)
        {
            gameObjectToSendFrom.SendMessageUpwards("OnPointerEnter", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
        
        private  void SendOnPointerExit(GameObject gameObjectToSendFrom)
        {
            gameObjectToSendFrom.SendMessageUpwards("OnPointerExit", m_PointerEventData, SendMessageOptions.DontRequireReceiver);
        }
    }
}
