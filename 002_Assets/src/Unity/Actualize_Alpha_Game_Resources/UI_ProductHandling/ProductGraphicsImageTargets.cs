using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ProductGraphics
{
    [Serializable]
    public class ProductGraphicsImageTargets
    {

        public List<Image> productImages;
        public List<Image> ProductLEDImages;
        public List<Image> productBackgroundImages;
        public List<Image> productLogoImages;
        public List<Image> productLogoBottomImages;

        //Disables the images used by the ProductGraphics
        //can be used to make sure that no residue product graphics remain when loading new ones
        public void ClearAllGraphics()
        {
            DisableImageList(productImages);
            DisableImageList(ProductLEDImages);
            DisableImageList(productBackgroundImages);
            DisableImageList(productLogoImages);
            DisableImageList(productLogoBottomImages);
        }

        private void DisableImageList(List<Image> images)
        {
            foreach (Image image in images)
            {
                image.gameObject.SetActive(false);
            }
        }
    }
}
