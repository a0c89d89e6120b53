/*
 * Wraps a UI Button as a display layout element. Setup uses the serialized button, or one on the
 * same object, and attaches a click listener. It disables the object when no button exists.
 * DataUpdated is overridden empty so the base error is not logged every frame.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using UnityEngine;
using UnityEngine.UI;

namespace Display
{
    public class DisplayLayoutElementButton : DisplayLayoutElementBase
    {
        [SerializeField]
        private Button button;

        protected override void DataUpdated()
        {

        }

        protected override void Setup()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
                if (button == null)
                {
                    ErrorInformer.AddErrorWithTrace("DisplayLayoutElementButton - No button element found, disabling gameObject", null);
                    gameObject.SetActive(false);
                    // Returning here skips AddListener, which needs a button.
                    return;
                }
            }
            button.onClick.AddListener(OnButtonPress);
        }

        private void OnButtonPress()
        {

        }
    }
}
