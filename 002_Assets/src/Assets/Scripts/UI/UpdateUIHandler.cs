/*
 * Shows update download progress through a loading bar and two labels, and hides the update button
 * while loading. Static methods store the requested visibility, progress and texts in static
 * fields and raise flags. The singleton's Update applies those values to the scene objects, so
 * callers need no instance reference.
 */
using ServicesAndManagers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class UpdateUIHandler : SingletonMonoBehaviour<UpdateUIHandler>
    {
        //ui
        [SerializeField] private LoadingBarHandler loadingBar;
        [SerializeField] private TMP_Text loadingText;
        [SerializeField] private TMP_Text loadingTextRight;
        [SerializeField] private GameObject updateButton;
        
        //updater
        private static bool loadingUIStateChanged;
        private static bool loadingUIState;
        
        private static bool loadingStateChanged;
        private static float loadNormalized;
        private static string loadText;
        private static string loadTextRight;

        private void OnEnable()
        {
            // On enable the loading widgets start hidden; updateButton keeps its current state.
            loadingBar.gameObject.SetActive(false);
            loadingText.gameObject.SetActive(false);
            loadingTextRight.gameObject.SetActive(false);
        }

        void Update()
        {
            // The flags are never cleared here, so after the first call the stored values are
            // reapplied every frame.
            if (loadingUIStateChanged)
            {
                loadingBar.gameObject.SetActive(loadingUIState);
                loadingText.gameObject.SetActive(loadingUIState);
                loadingTextRight.gameObject.SetActive(loadingUIState);
                updateButton.gameObject.SetActive(!loadingUIState);
            }

            if (loadingStateChanged)
            {
                loadingBar.SetLoadingBarValueNormalized(loadNormalized);
                loadingText.text = loadText;
                loadingTextRight.text = loadTextRight;
            }
        }

        public static void LoadingUIState(bool state)
        {
            loadingUIState = state;
            loadingUIStateChanged = true;
        }

        public static void UpdateLoadingState(float normalizedLoad, string text, string textRight = "")
        {
            loadNormalized = normalizedLoad;

            // An empty string keeps the previous label text; textRight defaults to empty, so
            // omitting it keeps the right label unchanged.
            if (text != string.Empty)
            {
                loadText = text;
            }
            
            if (textRight != string.Empty)
            {
                loadTextRight = textRight;
            }
            
            loadingStateChanged = true;
        }
    }
}
