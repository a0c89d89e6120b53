/*
 * Scene-wide lookup from handle type to sprite. The first instance to run Awake registers itself
 * in a static field, and later copies destroy their GameObject. The static getter returns the
 * sprite of the first list entry whose type matches.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UnityEngine;

public class SliderHandleUtil : MonoBehaviour
{
    
    [SerializeField] private List<SliderHandle> sliderHandles;
    
    private static SliderHandleUtil _instance;
    public static SliderHandleUtil instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        SingletonInstanceCheck();
    }
    
    void SingletonInstanceCheck()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    public static Sprite GetSliderHandleSprite(SliderHandleType handleType)
    {
        // Needs an instance to have passed Awake first; with none registered, reading its list
        // throws.
        foreach (var sliderHandle in instance.sliderHandles)
        {
            if (sliderHandle.validate(handleType)) return sliderHandle.GetSprite();
        }
        
        ErrorInformer.AddErrorMessage("No matching handle sprite found. Returning null.");
        return null;
    }
}
