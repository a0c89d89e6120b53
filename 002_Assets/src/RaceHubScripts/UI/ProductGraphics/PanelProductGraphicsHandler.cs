/*
 * Chooses and shows product graphics for five device types: pedals, wheelbase, steering wheel,
 * handbrake and shifter. OnEnable gives every handler set up in the editor the shared image lists
 * of its type's ImageTargets, and tags the handler with that type. Start then subscribes to device
 * change events. When a device is added, ActivateCurrentDevice reads that type's current device
 * from its mediator, scores the handlers of that type, and lets the winner write its sprites into
 * the shared images. When a device is removed, that type's images are cleared only if the removed
 * serial number matches the current device.
 */
using System.Collections.Generic;
using System.Linq;
using Mediators;
using Mediators.Shifter;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.Manager;
using ServicesAndManagers;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ProductGraphics
{

    /// <summary>
    /// This class is used to dynamically change graphics according to what is set as the current devices.
    /// If one/all devices are changed the items that represent them from the device manager has to be
    /// added to <see cref="pedalProductGraphicsDataHandlers"/> or similar.
    /// </summary>
    public class PanelProductGraphicsHandler : SingletonMonoBehaviour<PanelProductGraphicsHandler>
    {
        /// <summary>
        /// Each ImageTargets field holds the image lists that every handler in the list below it
        /// writes into. Handlers of one type share these images, so the handler applied last
        /// decides what is shown.
        /// </summary>
        public ProductGraphicsImageTargets pedalImageTargets;
        public List<ProductGraphicsDataHandler<ProductGraphicsPedalIdentifier>> pedalProductGraphicsDataHandlers;
        
        public ProductGraphicsImageTargets wheelbaseImageTargets;
        public List<ProductGraphicsDataHandler<ProductGraphicsWheelbaseIdentifier>> wheelbaseProductGraphicsDataHandlers;
        
        public ProductGraphicsImageTargets steeringWheelImageTargets;
        public List<ProductGraphicsDataHandler<ProductGraphicsSteeringWheelIdentifier>> SteeringWheelProductGraphicsDataHandlers;
        
        public ProductGraphicsImageTargets handbrakeImageTargets;        
        public List<ProductGraphicsDataHandler<ProductGraphicsHandbrakeIdentifier>> HandbrakeProductGraphicsDataHandlers;
        
        public ProductGraphicsImageTargets shifterImageTargets;        
        public List<ProductGraphicsDataHandler<ProductGraphicsShifterIdentifier>> ShifterProductGraphicsDataHandlers;
        
        /// <summary>
        /// Runs before Start subscribes to events. ClearAllGraphics resets each type's images, and
        /// then every handler gets its lists and its device type. UpdateProductGraphicsToFitDevice
        /// and DisableAllRenderersForType read deviceType from these handlers, so an activation
        /// before this setup would read the serialized values instead.
        /// </summary>
        private void OnEnable()
        {            
            SetupDataHandlers(pedalImageTargets,pedalProductGraphicsDataHandlers, SimDeviceType.Pedal);
            SetupDataHandlers(wheelbaseImageTargets, wheelbaseProductGraphicsDataHandlers, SimDeviceType.Wheelbase);
            SetupDataHandlers(steeringWheelImageTargets, SteeringWheelProductGraphicsDataHandlers, SimDeviceType.SteeringWheel);
            SetupDataHandlers(handbrakeImageTargets, HandbrakeProductGraphicsDataHandlers, SimDeviceType.Handbrake);
            SetupDataHandlers(shifterImageTargets, ShifterProductGraphicsDataHandlers, SimDeviceType.GearShifter);
        }

        void Start()
        {
            // Subscribing here rather than in OnEnable means device events are handled only after
            // OnEnable has set up the handlers.
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
        }

        /// <summary>
        /// Returns the ImageTargets' own LED list, so a caller that changes it changes the images
        /// the handlers write into. SteeringWheel and every type not listed fall through to a new
        /// empty list.
        /// </summary>
        public static List<Image> GetLEDImages(SimDeviceType deviceType)
        {
            switch (deviceType)
            {
                case SimDeviceType.Pedal:
                    return Instance.pedalImageTargets.ProductLEDImages;
                case SimDeviceType.Wheelbase:
                    return Instance.wheelbaseImageTargets.ProductLEDImages;
                case SimDeviceType.Handbrake:
                    return Instance.handbrakeImageTargets.ProductLEDImages;
                case SimDeviceType.GearShifter:
                    return Instance.shifterImageTargets.ProductLEDImages;
            }

            return new List<Image>();
        }

        /// <summary>
        /// Only Added and Removed are handled. An add does not use the added device itself:
        /// ActivateCurrentDevice re-reads whichever device the mediator reports as current for that
        /// type.
        /// </summary>
        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            switch (deviceChangedEventArgs.eventType)
            {
                case DeviceChangedEventType.Added:
                    ActivateCurrentDevice(deviceChangedEventArgs.deviceIdentifier.DeviceType);
                    break;
                case DeviceChangedEventType.Removed:
                    ClearDeviceImagesForClass(deviceChangedEventArgs.deviceIdentifier.DeviceType, deviceChangedEventArgs.serialNumber);
                    break;
            }
        }

        /// <summary>
        /// The parameter named graphicsDataHandler is the ImageTargets for the type. Its five lists
        /// are handed over as references, so all handlers of one type end up writing into the same
        /// Image objects.
        /// </summary>
        private void SetupDataHandlers<T>(ProductGraphicsImageTargets graphicsDataHandler, List<ProductGraphicsDataHandler<T>> dataHandlers, SimDeviceType deviceType) where T : ProductGraphicsDeviceIdentifier
        {
            ErrorInformer.AddMessage("Setting up graphics data handlers for " + deviceType);
            graphicsDataHandler.ClearAllGraphics();

            foreach (var productGraphicsDataHandler in dataHandlers)
            {
                productGraphicsDataHandler.SetImageLists(graphicsDataHandler.productImages, graphicsDataHandler.ProductLEDImages,graphicsDataHandler.productBackgroundImages, graphicsDataHandler.productLogoImages, graphicsDataHandler.productLogoBottomImages);
                productGraphicsDataHandler.SetDeviceType(deviceType);
            }
            
            ErrorInformer.AddMessage("Graphics data handler setup done for " + deviceType);
        }

        /// <summary>
        /// Loops through supplied dataHandler list and sets images based on the current device class and manufacturer
        /// </summary>
        /// <param name="deviceClass"></param>
        /// <param name="deviceManufacturer"></param>
        /// <param name="dataHandler"></param>
        /// <param name="deviceIdentifier"></param>
        /// <param name="deviceExpansionEnabled"></param>
        private static void UpdateProductGraphicsToFitDevice<T>(SimDeviceClass deviceClass,
            SimDeviceManufacturer deviceManufacturer, List<ProductGraphicsDataHandler<T>> dataHandler,
            T deviceIdentifier, bool deviceExpansionEnabled = false) where T : ProductGraphicsDeviceIdentifier
        {   
            // Hides pedal 3D models before a new handler is chosen. The type is read from the
            // first handler, which SetupDataHandlers tagged; for types other than pedals this call
            // does nothing.
            DisableAllRenderersForType(dataHandler.First().deviceType);
            // Holds one score per handler checked: 1 when the class matches, 2 when class and
            // manufacturer match, and 3 when the specific identifier also matches, which ends the
            // loop at once.
            List<int> bestMatch = new List<int>();
            bool foundBestMatch = false;
            
            ProductGraphicsDataHandler<T> returnValue = null;
            // Example: handlers A (class only), B (class and manufacturer) and C (neither) score
            // 1, 2 and 0. No handler matches exactly, so max is 2 and IndexOf picks B. On a tie,
            // the handler earlier in the list wins.
            for (int i = 0; i < dataHandler.Count; i++)
            {
                returnValue = dataHandler[i];
                bestMatch.Add(0);
                if (returnValue.deviceClass.Equals(deviceClass))
                {
                    bestMatch[i]++;
                    if (returnValue.deviceManufacturer.Equals(deviceManufacturer))
                    {
                        bestMatch[i]++;
                        // The identifier is compared only after class and manufacturer match. A
                        // handler with the right identifier but a different class therefore scores
                        // 0.
                        if (deviceIdentifier == returnValue.deviceSpecificIdentifier)
                        {
                            bestMatch[i]++;
                            foundBestMatch = true;
                            break;
                        }
                    }
                }
            }
            
            // max is 0 when no handler shares the device class. Nothing is applied then, and the
            // images stay as they were, except that pedal models were already hidden above.
            int max = bestMatch.Max();

            if (max == 0)
            {
                ErrorInformer.AddMessage(
                    "Couldn't find graphics data handler fitting current device. This needs to be set up in the ProductGraphicsHandler in the editor.");
                return;
            }
            
            // On an exact match, returnValue still holds the matched handler because the loop
            // broke there. Otherwise the first top-scoring entry is used.
            if (foundBestMatch == false)
            {
                int index = bestMatch.IndexOf(max);
                returnValue = dataHandler[index];
                ErrorInformer.AddMessage("Couldn't find graphics data handler fitting current device - Using best match");
            }
            
            // Passing false stops SetExpansionState from redrawing by itself, so the graphics are
            // drawn once, by the next call, with the new expansion state.
            returnValue.SetExpansionState(deviceExpansionEnabled, false);
            returnValue.UpdateGraphicsToFitHandler();
        }

        /// <summary>
        /// Loops through supplied dataHandler list and sets images based on the current device class and manufacturer
        /// </summary>
        /// <param name="deviceClass"></param>
        /// <param name="deviceManufacturer"></param>
        /// <param name="dataHandler"></param>
        /// <param name="wheelIdentifier"></param>
        private static void UpdateProductGraphicsToFitWheelDevice<T>(SimDeviceClass deviceClass,
            SimDeviceManufacturer deviceManufacturer, List<ProductGraphicsDataHandler<T>> dataHandler,
            ProductGraphicsSteeringWheelIdentifier wheelIdentifier)where T : ProductGraphicsDeviceIdentifier
        {
            // Steering wheels get no best-match fallback: a handler is used only when class,
            // manufacturer and identifier all match, and the first such handler wins. The
            // expansion state is never set here. DisableAllRenderersForType acts only on pedals,
            // so this call changes nothing.
            DisableAllRenderersForType(SimDeviceType.SteeringWheel);
            foreach (var returnValue in dataHandler)
            {
                if (returnValue.deviceClass.Equals(deviceClass) &&
                    returnValue.deviceManufacturer.Equals(deviceManufacturer) &&
                    wheelIdentifier == returnValue.deviceSpecificIdentifier)
                {
                    returnValue.UpdateGraphicsToFitHandler();
                    return;
                }
            }

            // Without a match the images are left as they were, and an error is logged rather than
            // a plain message.
            ErrorInformer.AddErrorMessage(
                "Couldn't find graphics data handler fitting current device. This needs to be set up in the ProductGraphicsHandler in the editor.");
        }

        /// <summary>
        /// Clears a type's images only for the device its mediator reports as current, so removing
        /// a second device that isn't shown leaves the graphics alone.
        /// </summary>
        private static void ClearDeviceImagesForClass(SimDeviceType deviceType, string serialNumber)
        {            
            void LogDisable()
            {
                ErrorInformer.AddMessageWithTrace("Disabling product graphics for: " + deviceType, null);
            }
            
            switch (deviceType)
            {
                case SimDeviceType.SteeringWheel:
                    RenroTorSteeringWheel wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
                    // The steering wheel is also cleared when there is no current wheel at all.
                    if (wheel == null || serialNumber == wheel.SerialNumber)
                    {
                        LogDisable();
                        Instance.steeringWheelImageTargets.ClearAllGraphics();
                    }
                    break;
                case SimDeviceType.Wheelbase:
                    var wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
                    // For this type and the ones below, the null-conditional gives null when there
                    // is no current device. The images then clear only if the removed serial
                    // number is null too.
                    if (serialNumber == wheelbase?.SerialNumber)
                    {
                        LogDisable();
                        Instance.wheelbaseImageTargets.ClearAllGraphics();
                    }
                    break;
                case SimDeviceType.Pedal:
                    var pedal = MediatorPedalsMaster.CurrentPedal;
                    if (serialNumber == pedal?.SerialNumber)
                    {
                        LogDisable();
                        Instance.pedalImageTargets.ClearAllGraphics();
                    }
                    break;
                case SimDeviceType.Handbrake:
                    var handbrake = Mediators.Handbrake.MediatorHandbrakeMaster.CurrentHandbrake;
                    if (serialNumber == handbrake?.SerialNumber)
                    {
                        LogDisable();
                        Instance.handbrakeImageTargets.ClearAllGraphics();
                    }
                    break;
                case SimDeviceType.GearShifter:
                    var shifter = MediatorShifterMaster.CurrentShifter;
                    if (serialNumber == shifter?.SerialNumber)
                    {
                        LogDisable();
                        Instance.shifterImageTargets.ClearAllGraphics();
                    }
                    break;
            }
        }
        
        /// <summary>
        /// This method calls GameObject.SetActive false in all 3D Models of a given type before we set the new active device.
        /// Hopefully it will reduce the amount of times 3D models and graphics will show on the wrong device.
        /// </summary>
        /// <param name="deviceType"></param>
        private static void DisableAllRenderersForType(SimDeviceType deviceType)
        {
            // Only pedal handlers are touched. Each one that uses a 3D model has the model
            // deactivated; a missing model is logged and skipped.
            if (deviceType == SimDeviceType.Pedal)
            {
                foreach (var handler in Instance.pedalProductGraphicsDataHandlers)
                {
                    if (handler.Use3DModel)
                    {
                        if (handler.ModelObject3D != null)
                        {
                            handler.ModelObject3D.SetActive(false);
                        }
                        else
                        {
                            ErrorInformer.AddErrorMessage("Gameobject in ProductGraphicsHandler was null. Skipping");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// This method will find and create correct data handler for a current set up device. If no suitable device can be found
        /// the best match will be chosen. Method is public and can be called from other scripts to enforce graphical update.
        /// </summary>
        public static void ActivateCurrentDevice(SimDeviceType identifier)
        {
            // Each case reads the current device from its mediator at call time, so calling this
            // again after a device switch redraws for the new device.
            ErrorInformer.AddMessage("Activating product graphics for: " + identifier);
            switch (identifier)
            {
                case SimDeviceType.Pedal:
                    ActivatePedalDevice(MediatorPedalsMaster.CurrentPedal);
                    break;
                case SimDeviceType.Wheelbase:
                    ActivateWheelbaseDevice(WheelbaseDataMediator.GetCurrentRenroTorWheelbase());
                    break;
                case SimDeviceType.SteeringWheel:
                    ActivateWheelDevice(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel());
                    break;
                // Display, ButtonBox and MotionRig have no graphics here and do nothing.
                case SimDeviceType.Display:
                    break;
                case SimDeviceType.Handbrake:
                    ActivateHandbrakeDevice(Mediators.Handbrake.MediatorHandbrakeMaster.CurrentHandbrake);
                    break;
                case SimDeviceType.ButtonBox:
                    break;
                case SimDeviceType.GearShifter:
                    ActivateShifterDevice(Mediators.Shifter.MediatorShifterMaster.CurrentShifter);
                    break;
                case SimDeviceType.MotionRig:
                    break;
            }
        }

        private static void ActivatePedalDevice(RenroTorPedal renroTorPedal)
        {
            // A missing pedal returns without logging, unlike the other device types, which log an
            // error.
            if (renroTorPedal == null)
            {
                return;
            }
            
            RenroTorPedalIdentifier identifier = (renroTorPedal.GetPedalIdentifier());
            if (identifier == null)
            {
                ErrorInformer.AddErrorWithTrace("Something went wrong when trying to cast to pedal identifier. Identifier is null.", null);
                return;
            }

            SimDeviceClass deviceClass;
            SimDeviceManufacturer manufacturer;
            
            // While pedal overrides are active, the class comes from the override and the
            // manufacturer is set to one fixed value. If the override yields None, both values
            // fall back to the pedal's own identifier.
            if (MediatorPedalsMaster.ActivePedalsHaveOverrides())
            {
                deviceClass = DeviceUpgradeMediator.FindPedalClassFromOverride(MediatorPedalsMaster.CurrentPedal);
                manufacturer = SimDeviceManufacturer.Calvelin;

                if (deviceClass == SimDeviceClass.None)
                {
                    deviceClass = identifier.DeviceClass;
                    manufacturer = identifier.DeviceManufacturer;
                }
            }
            else
            {
                deviceClass = identifier.DeviceClass;
                manufacturer = identifier.DeviceManufacturer;
            }
            
            var deviceIdentifier = new ProductGraphicsPedalIdentifier(renroTorPedal);

            // Whether a clutch is connected is passed as the expansion flag, which selects the
            // handler's with-expansion sprites.
            UpdateProductGraphicsToFitDevice(deviceClass, manufacturer,
                Instance.pedalProductGraphicsDataHandlers, deviceIdentifier, renroTorPedal.ClutchConnected);
        }

        private static void ActivateWheelbaseDevice(RenroTorWheelbase wheelbase)
        {
            if (wheelbase == null)
            {
                ErrorInformer.AddErrorWithTrace("Wheelbase is null. Product graphics won't be set", null);
                return;
            }
            
            // Wheelbase, handbrake and shifter all follow this pattern: class and manufacturer
            // come from the device's own identifier, and the expansion flag keeps its default of
            // false.
            RenroTorDeviceIdentifier identifier = wheelbase.GetDeviceIdentifier();
            var deviceIdentifier = new ProductGraphicsWheelbaseIdentifier(wheelbase);


            UpdateProductGraphicsToFitDevice(identifier.DeviceClass, identifier.DeviceManufacturer,
                Instance.wheelbaseProductGraphicsDataHandlers, deviceIdentifier);
        }

        private static void ActivateWheelDevice(RenroTorSteeringWheel steeringWheel)
        {
            if (steeringWheel == null)
            {
                ErrorInformer.AddErrorWithTrace("Steeringwheel is null. Product graphics won't be set", null);
                return;
            }
            
            // Class and manufacturer come from the wheel's identifier. The product graphics
            // identifier wraps the wheel itself and is used for the exact-match test.
            RenroTorSteeringWheelIdentifier wheelIdentifier = steeringWheel.GetSteeringWheelIdentifier();
            var deviceIdentifier = new ProductGraphicsSteeringWheelIdentifier(steeringWheel);


            UpdateProductGraphicsToFitWheelDevice(wheelIdentifier.DeviceClass, wheelIdentifier.DeviceManufacturer,
                Instance.SteeringWheelProductGraphicsDataHandlers, deviceIdentifier);
        }

        private static void ActivateHandbrakeDevice(RenroTorHandbrake handbrake)
        {
            if (handbrake == null)
            {
                ErrorInformer.AddErrorWithTrace("Handbrake is null. Product graphics won't be set", null);
                return;
            }
            
            RenroTorDeviceIdentifier identifier = handbrake.GetDeviceIdentifier();
            var deviceIdentifier = new ProductGraphicsHandbrakeIdentifier(handbrake);


            UpdateProductGraphicsToFitDevice(identifier.DeviceClass, identifier.DeviceManufacturer,
                Instance.HandbrakeProductGraphicsDataHandlers, deviceIdentifier);
        }

        private static void ActivateShifterDevice(RenroTorShifter shifter)
        {
            if (shifter == null)
            {
                ErrorInformer.AddErrorWithTrace("Shifter is null. Product graphics won't be set", null);
                return;
            }
            
            RenroTorDeviceIdentifier identifier = shifter.GetDeviceIdentifier();
            var deviceIdentifier = new ProductGraphicsShifterIdentifier(shifter);

            UpdateProductGraphicsToFitDevice<ProductGraphicsShifterIdentifier>(identifier.DeviceClass, identifier.DeviceManufacturer,
                Instance.ShifterProductGraphicsDataHandlers, deviceIdentifier);
        }
    }
}
