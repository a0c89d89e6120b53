/*
 * Shows or hides the showroom button from a static flag that any code can set through
 * SetShowroomState. The change is applied on the next LateUpdate. Disabling it hides the button
 * and invokes the calibration button's click listeners. The flags are static and shared by all
 * instances, and the first instance to apply a change clears stateChanged.
 */
using MyBox;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ProductGraphics
{
    using Button = UnityEngine.UI.Button;
    public class ShowroomHandler : MonoBehaviour
    {
        public Button calibrationButton;
        public GameObject showroomButton;
        
        /// <summary>
        /// Starts true, so the button shows until SetShowroomState(false) is called.
        /// </summary>
        static bool showroomEnabled = true;
        static bool stateChanged = false;

        //LateUpdate because otherwise some weirdness happens
        //where the graphics are stuck in a specific mode
        private void LateUpdate()
        {
            if (stateChanged)
            {
                ShowroomStateCheck();
            }
        }

        private void ShowroomStateCheck()
        {
            if (showroomEnabled)
            {
                showroomButton.SetActive(true);
            }
            else
            {
                showroomButton.SetActive(false);
                calibrationButton.onClick.Invoke();
            }
            // Clearing the flag makes the calibration click fire once per disable call, not every
            // frame.
            stateChanged = false;
        }

        public static void SetShowroomState(bool state)
        {
            showroomEnabled = state;
            stateChanged = true;
        }
    }
}
