/*
 * Exposes a UI Image's color to layout effects. Setup takes the serialized image or one on the
 * same object, disabling the object when none exists. SetColor and GetColor then read and write
 * image.color directly.
 */
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Display
{
    public class DisplayLayoutElementImage : DisplayLayoutElementBase
    {
        [SerializeField]
        private Image image;

        protected override void DataUpdated()
        {

        }

        protected override void Setup()
        {
            if (image == null)
            {
                image = GetComponent<Image>();
                if (image == null)
                {
                    ErrorInformer.AddErrorWithTrace("DisplayLayoutElementImage- No image element found, disabling gameObject", null);
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The whole Color is assigned, so the caller's alpha replaces the Image's alpha as well.
        /// </summary>
        public override void SetColor(Color color)
        {
            image.color = color;
        }

        public override Color GetColor()
        {
            return image.color;
        }
    }
}
