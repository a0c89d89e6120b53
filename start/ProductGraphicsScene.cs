using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo;
using UI.ProductGraphics;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.UI;
using static RaceHub.Start.RaceHubStart;

namespace RaceHub.Start
{
    /// <summary>
    /// The main scene's product graphics panel: the images of each device page that show the connected product (picture, LED
    /// overlay, background, logos), and a graphics data handler for each device kind. Which products the scene lists the
    /// commit does not say: the Forte of the maker for the pedals, the wheelbase, the handbrake and the shifter, its sprites
    /// blank; no steering wheel.
    /// </summary>
    public static class ProductGraphicsScene
    {
        public static void Build()
        {
            On<PanelProductGraphicsHandler>(m =>
            {
                m.pedalImageTargets = ImageTargets(m.gameObject, "Pedal");
                m.pedalProductGraphicsDataHandlers = Forte<ProductGraphicsPedalIdentifier>();
                m.wheelbaseImageTargets = ImageTargets(m.gameObject, "Wheelbase");
                m.wheelbaseProductGraphicsDataHandlers = Forte<ProductGraphicsWheelbaseIdentifier>();
                m.steeringWheelImageTargets = ImageTargets(m.gameObject, "SteeringWheel");
                m.SteeringWheelProductGraphicsDataHandlers = new List<ProductGraphicsDataHandler<ProductGraphicsSteeringWheelIdentifier>>();
                m.handbrakeImageTargets = ImageTargets(m.gameObject, "Handbrake");
                m.HandbrakeProductGraphicsDataHandlers = Forte<ProductGraphicsHandbrakeIdentifier>();
                m.shifterImageTargets = ImageTargets(m.gameObject, "Shifter");
                m.ShifterProductGraphicsDataHandlers = Forte<ProductGraphicsShifterIdentifier>();
            });
        }

        /// <summary>A device page's product images: one of each kind.</summary>
        private static ProductGraphicsImageTargets ImageTargets(GameObject parent, string device)
        {
            var page = Child(parent, device + "Graphics");
            return new ProductGraphicsImageTargets
            {
                productImages = new List<Image> { Child<Image>(page, "Product") },
                ProductLEDImages = new List<Image> { Child<Image>(page, "ProductLeds") },
                productBackgroundImages = new List<Image> { Child<Image>(page, "Background") },
                productLogoImages = new List<Image> { Child<Image>(page, "Logo") },
                productLogoBottomImages = new List<Image> { Child<Image>(page, "LogoBottom") },
            };
        }

        private static List<ProductGraphicsDataHandler<T>> Forte<T>() where T : ProductGraphicsDeviceIdentifier => new()
        {
            new ProductGraphicsDataHandler<T> { deviceClass = SimDeviceClass.Forte, deviceManufacturer = SimDeviceManufacturer.Calvelin },
        };
    }
}
