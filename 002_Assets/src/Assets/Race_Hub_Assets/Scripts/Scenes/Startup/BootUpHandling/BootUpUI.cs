/*
 * Runs the first, small boot window and then hands off to the main scene. Start marks a resolution
 * change as in progress, sets a 30 fps cap and low background loading priority, shows the version,
 * and starts HandleResolution to shrink and center a borderless window. LateUpdate waits at least
 * one frame and for SingleInstanceCheck.noInstanceDetected before it starts LoadAsyncScene once.
 * Both coroutines do nothing in the editor.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class BootUpUI : MonoBehaviour
{
    private bool firstFrame;
    private bool loading;

    public string mainSceneName;
    public string loadingSceneName;

    [SerializeField]
    public RaceHubWindowHandler windowHandler;

    [SerializeField] public TMP_Text version;

    [SerializeField] private GameObject blackoutObject;

    private void Start()
    {
        windowHandler.UpdateCurrentWindowInformation(true);
        ResolutionChangeUtil.resolutionChangeHappening = true;
        StartCoroutine(HandleResolution());
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        Application.targetFrameRate = 30;
        version.text = Application.version;
    }

    private void LateUpdate()
    {
        // The first call only sets firstFrame, so loading starts one frame later at the earliest.
        // Until the single-instance flag is true, this check repeats every frame, and the loading
        // flag keeps the coroutine from starting twice.
        if (firstFrame && !loading && SingleInstanceCheck.noInstanceDetected)
        {
            StartCoroutine(LoadAsyncScene());
            loading = true;
        }
        else
        {
            firstFrame = true;
        }
    }

    private IEnumerator HandleResolution()
    {
        if (Application.isEditor)
        {
            yield break;
        }
        var width = 300;
        var height = 400;
        // Centers the 300x400 window on the monitor, e.g. 1920x1080 gives xPos 960-150=810 and
        // yPos 540-200=340.
        var xPos = Screen.currentResolution.width / 2 - width / 2;
        var yPos = Screen.currentResolution.height / 2 - height / 2;
        Screen.SetResolution(width, height, false);
        // Each step waits for the end of the frame, so the resize takes effect before the move and
        // the move before the border change.
        yield return new WaitForEndOfFrame();
        windowHandler.SetNewWindowPos(xPos,yPos,(short)width,(short)height);
        yield return new WaitForEndOfFrame(); 
        windowHandler.ShowWindowBorders(false);
        yield return new WaitForEndOfFrame();
    }

    private IEnumerator LoadAsyncScene()
    {
        if (Application.isEditor)
        {
            yield break;
        }

        // The Application loads the Scene in the background as the current Scene runs.
        var asyncLoad =
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(mainSceneName);

        // Wait until the asynchronous scene fully loads
        while (!asyncLoad.isDone) yield return new WaitForEndOfFrame();

        // The blackout is shown once the main scene is done loading and a frame before the loading
        // scene is unloaded.
        blackoutObject.SetActive(true);
        yield return new WaitForEndOfFrame();
        UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(loadingSceneName);
    }
}
