/*
 * Fades one or several UI images from transparent to opaque or the reverse over fadeTime seconds,
 * then stops itself. Awake folds a single imageToFade into the imagesToFade array so the rest of
 * the code only iterates that array. OnEnable sets the starting alpha and timer for the chosen
 * direction, and Update advances the timer each frame until it reaches its end. On finishing, the
 * images may be hidden, the optional background is deactivated, and both fadeActive and the
 * component are switched off.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using MyBox;
using UnityEngine.UI;

public class FadeUpImage : MonoBehaviour
{
    [SerializeField]
    public bool fadeActive = true;
    public float fadeTime;
    private float fadeTimeCurrent;
    [SerializeField]
    private bool useList = false;
    [ConditionalField(nameof(useList), true)]
    public Image imageToFade;
    [ConditionalField(new[] { nameof(useList) })]
    public CollectionWrapper<Image> imagesToFade;

    public GameObject background;
    public FadeType fadeType;
    public bool destroyOnFinish;
    
    void Awake()
    {
        if (!useList)
        {
            // Only slot 0 is overwritten, so in single-image mode any further serialized array
            // entries stay in the loop alongside imageToFade.
            if (imagesToFade.Value.Length == 0)
            {
                imagesToFade.Value = new Image[1];
            }
            imagesToFade.Value[0] = imageToFade;
        }
    }

    void OnEnable()
    {
        if (fadeType.Equals(FadeType.FadeOut))
        {
            foreach (var image  in imagesToFade.Value)
            {
                image.color = new Color(image.color.r,image.color.g,image.color.b, 1);
                image.enabled = true;
            }
            // Fade-out counts the timer down from fadeTime to 0, while fade-in below counts up
            // from 0, so in both directions alpha is the timer divided by fadeTime.
            fadeTimeCurrent = fadeTime;
        }
        else
        {
            foreach (var image in imagesToFade.Value)
            {
                image.color = new Color(image.color.r,image.color.g,image.color.b, 0);
                image.enabled = true;
            }
            fadeTimeCurrent = 0;
        }
    }

    void Update()
    {
        if (!fadeActive) return;
        if (fadeType.Equals(FadeType.FadeIn))
        {
            FadeInUpdate();
        }
        else
        {
            FadeOutUpdate();
        }
    }


    void FadeInUpdate()
    {
        if (fadeTimeCurrent < fadeTime)
        {
            fadeTimeCurrent += Time.deltaTime;
            // Example: with fadeTime 2 and 0.5 s elapsed, alpha is 0.25. With fadeTime 0 the else
            // branch runs on the first frame and the image snaps to opaque.
            var alpha = fadeTimeCurrent / fadeTime;
            foreach (var image in imagesToFade.Value)
            {  
                image.color = new Color(image.color.r,image.color.g,image.color.b, alpha);
            }
        }
        else
        {
            foreach (var image in imagesToFade.Value)
            {
                image.color = new Color(image.color.r,image.color.g,image.color.b, 1);
            }

            if (destroyOnFinish)
            {
                foreach (var image in imagesToFade.Value)
                {
                    image.enabled = false;
                }
            }

            if (background != null)
            {
                background.SetActive(false);
            }

            // After this, re-enabling the component resets the timer in OnEnable, but Update stays
            // idle until SetFadeState(true) is called.
            fadeActive = false;
            enabled = false;
        }
    }

    void FadeOutUpdate()
    {
        if (fadeTimeCurrent > 0)
        {
            fadeTimeCurrent -= Time.deltaTime;
            var alpha = fadeTimeCurrent / fadeTime;
            foreach (var image in imagesToFade.Value)
            {  
                image.color = new Color(image.color.r,image.color.g,image.color.b, alpha);
            }
        }
        else
        {
            foreach (var image in imagesToFade.Value)
            {
                image.color = new Color(image.color.r,image.color.g,image.color.b, 0);
                image.enabled = false;
            }
            
            if (destroyOnFinish)
            {
                foreach (var image in imagesToFade.Value)
                {
                    image.enabled = false;
                }
            }
            if (background != null)
            {
                background.SetActive(false);
            }
            fadeActive = false;
            enabled = false;
        }
    }
    public void SetFadeState(bool state)
    {
        fadeActive = state;
    }


}
