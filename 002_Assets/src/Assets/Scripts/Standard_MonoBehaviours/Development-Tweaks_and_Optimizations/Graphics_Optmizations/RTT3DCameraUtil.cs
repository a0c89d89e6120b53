using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Optimization
{
    /// <summary>
    /// Reference-counts users of the 3D render-texture camera by instance ID. The camera and its
    /// effects stay active while any subscriber remains.
    /// </summary>
    public class RTT3DCameraUtil : MonoBehaviour {

        public GameObject RTT3DCamera;              //Used for large, 3D renders (OOF, tutorial sequence, etc..)
        public GameObject RTT3DCameraEffects;
        public GameObject[] RTT3DLayers;            //The RenderTextures corresponding to the above 3DCamera usage

        static GameObject RTT3DCameraStatic;       //The static method for the 3DCamera required for enabling/disabling
        static GameObject RTT3DCameraEffectsStatic;

        static List<int> subscribers = new List<int>();

        static RTT3DCameraUtil _instance;
        public static RTT3DCameraUtil instance
        {
            get
            {
                return _instance;
            }
        }

        // Use this for initialization
        void Start()
        {
            // The static methods use these references, so they depend on Start having run first.
            RTT3DCameraStatic = RTT3DCamera;
            RTT3DCameraEffectsStatic = RTT3DCameraEffects;

            EnableRTTRenderLayers();
        }

        void Awake()
        {
            SingletonInstanceCheck();
        }

        private void SingletonInstanceCheck()
        {
            if (_instance != null && _instance != this)
            {
                // A duplicate destroys its whole GameObject, not just this component.
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        private static bool _alreadyRenderingAFrame = false;
        private static float _timeRenderCorotineStarted = 0f;

        //Enable/Disable the 3DCamera, normally off, renders at 180*240 if fed with a 1 FPS stream
        public static void EnableRTT3DCamera(int subscriberInstanceID)
        {
            // Subscribing twice is ignored, so a single Disable releases an ID.
            if(subscribers.Contains(subscriberInstanceID))
            {
                return;
            }

            if(!RTT3DCameraStatic.activeSelf)
            {
                RTT3DCameraStatic.SetActive(true);
            }

            if(!RTT3DCameraEffectsStatic.activeSelf)
            {
                RTT3DCameraEffectsStatic.SetActive(true);
            }

            subscribers.Add(subscriberInstanceID);
        }

        public static void DisableRTT3DCamera(int subscriberInstanceID)
        {
            // Unknown IDs are ignored.
            if(subscribers.Contains(subscriberInstanceID))
            {
                subscribers.Remove(subscriberInstanceID);

                //Might be unneccesary, let's keep it tidy
                subscribers.TrimExcess();

                //Check for null neccesitated by device lost coroutines
                if (RTT3DCameraStatic == null || RTT3DCameraEffectsStatic == null)
                {
                    return;
                }

                //No more objects or coroutines using the camera
                if (RTT3DCameraStatic.activeSelf && subscribers.Count == 0)
                {
                    RTT3DCameraStatic.SetActive(false);
                }
                if (RTT3DCameraEffectsStatic.activeSelf && subscribers.Count == 0)
                {
                    RTT3DCameraEffectsStatic.SetActive(false);
                }
            }
        }

        //Calling RTT3DCameraUtil.Render1Frame() should ensure the RTT3D camera is rendered at least once after disable/enable
        //Without Graphics Optimization, this is not necessary due to the camera rendering at startup
        public static IEnumerator Render1Frame()
        {
            // Only one render runs at a time. A render flagged more than 0.1 s ago is treated as
            // stale and replaced.
            if(!_alreadyRenderingAFrame || (Time.time - _timeRenderCorotineStarted > 0.1f)) 
            {
                _alreadyRenderingAFrame = true;
                _timeRenderCorotineStarted = Time.time;
            }
            else
            {
                yield break;
            }
            
            //Only render a frame if there are no other users of the camera right now
            if(subscribers.Count == 0)
            {
                RTT3DCameraStatic.SetActive(true);
                RTT3DCameraEffectsStatic.SetActive(true);
                yield return new WaitForEndOfFrame();
                // Waiting two end-of-frames makes sure at least one full frame renders while the
                // camera is active.
                yield return new WaitForEndOfFrame();

                // Someone may have subscribed during the wait, so the camera is switched off only
                // if it is still unused.
                if(subscribers.Count == 0)
                {
                    RTT3DCameraStatic.SetActive(false);
                    RTT3DCameraEffectsStatic.SetActive(false);
                }
            }
            _alreadyRenderingAFrame = false;
        }

        //Call this from anything attempting to use the 3DCamera that subscribes to its RenderTexture
        //Only the first call per frame will call the corotine
        public void HandleRender1Frame()
        {
            // Calls made while a render is in progress, within 0.1 s, exit immediately.
            StartCoroutine(Render1Frame());
        }

        //Enables a layer that will render at the end of a scene (first off animations, such as the OOB turning the handle)
        public void EnableRTTRenderLayers()
        {
            foreach(GameObject obj in RTT3DLayers)
            {
                // Null entries are skipped.
                if(obj != null)
                {
                    obj.SetActive(true);
                }
            }
        }
    }
}
