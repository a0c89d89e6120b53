/*
 * Holds one editor entry that describes which device it fits (type, class, manufacturer and an
 * optional specific identifier) and the sprites, logos and optional 3D model to show for it. The
 * panel first hands it shared image lists and a device type. When it is chosen,
 * UpdateGraphicsToFitHandler writes its sprites into those lists, switching images on or off.
 * Pedals can show a 3D model instead of the device and LED images. Every other type uses the 2D
 * sprites, picked by the expansion state.
 */
using System;
using System.Collections.Generic;
using Optimization;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using ServicesAndManagers;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ProductGraphics
{
    /// <summary>
    /// This class servers as a data entity. All the data needed to specify a need for the device set up
    /// and details to set the right graphics.
    /// </summary>
    [Serializable]
    public class ProductGraphicsDataHandler<T> where T : ProductGraphicsDeviceIdentifier
    {
        
        /// <summary>
        /// SetDeviceType overwrites this during panel setup, so the serialized value no longer
        /// matters after that. Only Pedal changes the update path.
        /// </summary>
        public SimDeviceType deviceType;
        
        public SimDeviceClass deviceClass;
        public SimDeviceManufacturer deviceManufacturer;

        /// <summary>
        /// If no specific device is set set to None or unused.
        /// </summary>
        public T deviceSpecificIdentifier;

        public bool Use3DModel = false;
        public bool useLogo = false;

        public GameObject ModelObject3D;
        public Sprite sprite;
        public Sprite spriteWithExpansion;
        public Sprite LEDSprite;
        public Sprite LEDSpriteWithExpansion;
        public Sprite background;
        public Sprite logo;

        // Specific logo for the bottom image object. y Offset might be custom per device
        public Sprite logoBottom;

        /// <summary>
        /// Set only through SetExpansionState. It selects between the plain and the with-expansion
        /// device and LED sprites.
        /// </summary>
        private bool expansionEnabled;

        /// <summary>
        /// These start empty, so an update before SetImageLists changes nothing. After setup they
        /// are the panel's shared lists, not copies.
        /// </summary>
        private List<Image> deviceImages = new List<Image>();
        private List<Image> deviceLEDImages = new List<Image>();
        private List<Image> backgroundImages = new List<Image>();
        private List<Image> logoImages = new List<Image>();
        private List<Image> logoBottomImages = new List<Image>();

        public void UpdateGraphicsToFitHandler()
        {

            if (ApplicationQuitManager.IsQuitting)
            {
                return;
            }

            // Only pedals can use a 3D model. A pedal without one still calls
            // Set3DModelState(false), which hides the model, and then takes the 2D path below.
            if (deviceType == SimDeviceType.Pedal)
            {
                if (ModelObject3D == null && Use3DModel == true)
                {
                    ErrorInformer.AddErrorWithTrace(
                        "3D model is null in ProductGraphicsDataHandler while trying to use a 3D Model. This is not allowed.",
                        null);
                    return;
                }

                Set3DModelState(Use3DModel);

                // With a 3D model, the device and LED images are hidden and only the background
                // and logos are set. The early return skips the expansion sprites.
                if (Use3DModel)
                {
                    DisableImageList(deviceImages);
                    DisableImageList(deviceLEDImages);
                    
                    SetSpriteInImageList(backgroundImages, background);
                    
                    if (useLogo)
                    {
                        SetSpriteInImageList(logoImages, logo);
                        SetSpriteInImageList(logoBottomImages, logoBottom);
                    }
                    else
                    {
                        DisableImageList(logoBottomImages);
                        DisableImageList(logoImages);
                    }

                    return;
                }
            }

            if (expansionEnabled)
            {
                SetSpriteInImageList(deviceImages, spriteWithExpansion);
                SetSpriteInImageList(deviceLEDImages, LEDSpriteWithExpansion);
            }
            else
            {
                SetSpriteInImageList(deviceImages, sprite);
                SetSpriteInImageList(deviceLEDImages, LEDSprite);
            }

            if (useLogo)
            {
                SetSpriteInImageList(logoImages, logo);
                SetSpriteInImageList(logoBottomImages, logoBottom);
            }
            else
            {
                DisableImageList(logoBottomImages);
                DisableImageList(logoImages);
            }

            SetSpriteInImageList(backgroundImages, background);
        }

        /// <summary>
        /// Activates each image and assigns the sprite as given, even a null one. Null images are
        /// logged and skipped, so one missing reference does not stop the rest.
        /// </summary>
        private void SetSpriteInImageList(List<Image> images, Sprite spr)
        {
            foreach (Image img in images)
            {
                if (img == null)
                {
                    ErrorInformer.AddErrorWithTrace(
                        "Image or sprite is null in ProductGraphicsDataHandler. This is not allowed.",
                        null);
                    continue;
                }

                img.gameObject.SetActive(true);
                img.sprite = spr;
            }
        }

        /// <summary>
        /// Hides each image. Nulls are skipped without logging.
        /// </summary>
        private void DisableImageList(List<Image> images)
        {
            foreach (var img in images)
            {
                if (img == null)
                {
                    continue;
                }

                img.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// HandleRender1Frame runs whether or not a model is assigned.
        /// </summary>
        private void Set3DModelState(bool state)
        {
            if (ModelObject3D != null)
            {
                ModelObject3D.SetActive(state);
            }
            
            // Takes the RTT image and sends it to live UI
            RTT3DCameraUtil.instance.HandleRender1Frame();
        }

        public void SetImageLists(List<Image> deviceImg, List<Image> deviceImgLED, List<Image> backgroundImg, List<Image> logoImg, List<Image> logoBottomImg)
        {
            deviceImages = deviceImg;
            deviceLEDImages = deviceImgLED;
            backgroundImages = backgroundImg;
            logoImages = logoImg;
            logoBottomImages = logoBottomImg;
        }

        public void SetDeviceType(SimDeviceType type)
        {
            deviceType = type;
        }

        /// <summary>
        /// updateGraphics defaults to true. The panel passes false and redraws right after, so the
        /// graphics are drawn only once.
        /// </summary>
        public void SetExpansionState(bool state, bool updateGraphics = true)
        {
            expansionEnabled = state;
            if (updateGraphics)
            {
                UpdateGraphicsToFitHandler();
            }
        }
    }
}
