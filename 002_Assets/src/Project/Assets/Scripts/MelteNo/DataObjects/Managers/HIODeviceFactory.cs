/*
 * Builds reusable descriptions of the controls on each configured steering wheel and pedal board,
 * and hands out independent copies of them as HIO_Device objects. On Awake it loads every
 * PcbToGameObjectManager asset under the "ConfiguredDevices" resources folder and files it by
 * hardware ID. It then turns each layout's PCB components into one flat list of
 * IHumanInterfaceObject templates. CreateHioDevice looks up both the layout and the template list
 * for a hardware ID through the singleton Instance, so it only works after Awake has filled the
 * four dictionaries. Inside a list, each composite control comes after the LEDs and HID inputs it
 * refers to.
 */
using System;
using System.Collections.Generic;
using DeepCopy;
using MyBox;
using Race_Hub_Scripts.Services;
using CsvService = Race_Hub_Scripts.Services.CsvService;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    /// Singleton component that owns the layout and template dictionaries declared at the bottom of
    /// the class; the static CreateHioDevice reaches them through Instance.
    /// </summary>
    public class HIODeviceFactory : SingletonMonoBehaviour<HIODeviceFactory>
    {
        #region HIO Generation

        /// <summary>
        /// The ButtonMethod attribute also exposes this as an inspector button, so the whole
        /// load-and-generate pass can be rerun by hand. Layouts must be loaded before generation,
        /// because GenerateHIOListsFromLayouts only iterates the layout dictionaries.
        /// </summary>
        [ButtonMethod(ButtonMethodDrawOrder.AfterInspector)]
        private void Awake()
        {
            GetPCBLayouts();
            GenerateHIOListsFromLayouts();
        }

        private void GetPCBLayouts()
        {
            // Emptied first so that a rerun drops layouts whose assets are gone instead of keeping
            // stale entries.
            WheelPCBLayouts.Clear();
            PedalPCBLayouts.Clear();

            // Loads every asset of this type from any Resources folder path named
            // ConfiguredDevices; an empty result leaves both dictionaries empty.
            var deviceDescriptions = Resources.LoadAll<PcbToGameObjectManager>("ConfiguredDevices");
            foreach (var deviceDescription in deviceDescriptions)
            {
                // Assigning through the indexer means two assets with the same hardware ID do not
                // throw; the one loaded later replaces the earlier one.
                switch (deviceDescription.deviceType)
                {
                    case SimDeviceType.SteeringWheel:
                        WheelPCBLayouts[deviceDescription.steeringWheelHardwareId] = deviceDescription;
                        break;
                    case SimDeviceType.Pedal:
                        PedalPCBLayouts[deviceDescription.pedalHardwareId] = deviceDescription;
                        break;
                    // Assets typed None are not registered, but the code still reaches
                    // FillComponentLists for them below.
                    case SimDeviceType.None:
                        break;
                    // An enum value outside the three handled cases aborts the whole load with an
                    // exception.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Runs after registration for each loaded asset, including ones of type None; the
                // component lists it fills are what GenerateHIOListForLayout reads.
                deviceDescription.FillComponentLists();
            }
        }

        /// <summary>
        /// Builds one template list per registered layout, keyed by the same hardware ID, so the
        /// layout and HIO dictionaries share keys.
        /// </summary>
        private void GenerateHIOListsFromLayouts()
        {
            foreach (var wheelLayout in WheelPCBLayouts)
            {
                var (hardwareId, layout) = wheelLayout;
                WheelHIOLists[hardwareId] = GenerateHIOListForLayout(layout);
            }

            foreach (var pedalLayout in PedalPCBLayouts)
            {
                var (hardwareId, layout) = pedalLayout;
                PedalHIOLists[hardwareId] = GenerateHIOListForLayout(layout);
            }
        }

        /// <summary>
        /// Creation order matters: LEDs are emitted first so that later buttons and rotaries can
        /// find them in the partially built list by LED index. Each creator appends its HID
        /// sub-inputs before the composite object that wraps them.
        /// </summary>
        private List<IHumanInterfaceObject> GenerateHIOListForLayout(PcbToGameObjectManager layout)
        {
            var ret = new List<IHumanInterfaceObject>();

            // LED components whose visual type is not one of the three cases below are skipped
            // without producing any object.
            foreach (var pcbComponentLed in layout.ComponentsLed)
            {
                switch (pcbComponentLed.visualMapping.VisualType)
                {
                    case SimDeviceVisualType.LEDRPM:
                        CreateHIO_RPMLED(layout, pcbComponentLed, ret);
                        break;
                    case SimDeviceVisualType.LEDFlag:
                        CreateHIO_FlagLED(layout, pcbComponentLed, ret);
                        break;
                    // Plain button LEDs become bare HIO_LED entries, which the button and rotary
                    // creators later pick up by index.
                    case SimDeviceVisualType.LEDButton:
                        CreateHIO_LED(pcbComponentLed, ret);
                        break;
                }
            }

            // Push buttons are built after all LEDs, because CreateHIO_Button searches the list
            // for the LEDs whose indices it names.
            foreach (var buttonComponent in layout.ComponentsPushButton)
            {
                CreateHIO_Button(layout, buttonComponent, ret);
            }

            foreach (var virtualButtonComponent in layout.ComponentsVirtualButton)
            {
                CreateHIO_VirtualButton(layout, virtualButtonComponent, ret);
            }

            foreach (var encoderComponent in layout.ComponentsEncoder)
            {
                CreateHIO_Encoder(layout, encoderComponent, ret);
            }

            foreach (var rotaryComponent in layout.ComponentsRotary)
            {
                CreateHIO_AbsoluteEncoder(layout, rotaryComponent, ret);
            }

            foreach (var rockerSwitchComponent in layout.ComponentsRockerSwitch)
            {
                CreateHIO_RockerSwitch(layout, rockerSwitchComponent, ret);
            }

            foreach (var kinkySwitchComponent in layout.ComponentsKinkySwitch)
            {
                CreateHIO_KinkySwitch(layout, kinkySwitchComponent, ret);
            }

            foreach (var hatComponent in layout.ComponentsHat)
            {
                CreateHIO_Hat(layout, hatComponent, ret);
            }

            // Hall sensors are split by paddle mode; any mode other than the three listed throws
            // and aborts generation for all layouts.
            foreach (var hallSensorComponent in layout.ComponentsHallSensor)
            {
                switch (hallSensorComponent.paddleMode)
                {
                    // Axis and Clutch modes are built the same way, as a paddle clutch with both
                    // an axis and a button.
                    case PaddleMode.Axis:
                    case PaddleMode.Clutch:
                        CreateHIO_PaddleClutch(layout, hallSensorComponent, ret);
                        break;
                    case PaddleMode.Button:
                        CreateHIO_Paddle(layout, hallSensorComponent, ret);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            foreach (var componentsDisplay in layout.ComponentsDisplay)
            {
                CreateHIO_Display(componentsDisplay, ret);
            }

            return ret;
        }

        /// <summary>
        /// Returns null whenever the ID has no layout or its enum type is neither hardware ID type;
        /// each such case is reported through ErrorInformer. T is limited to Enum, so the runtime
        /// type check below selects which pair of dictionaries to use.
        /// </summary>
        public static HIO_Device CreateHioDevice<T>(T hardwareId, RenroTorDevice renroTorDevice) where T : Enum
        {
            List<IHumanInterfaceObject> HIOs = null;

            // A generic T cannot be cast straight to a concrete enum, so the lookups box through
            // object before casting, as in (RenroTorWheelHardwareId)(object)hardwareId.
            var type = typeof(T);

            if (type == typeof(RenroTorWheelHardwareId))
            {
                if (!Instance.WheelHIOLists.TryGetValue((RenroTorWheelHardwareId)(object)hardwareId, out HIOs))
                {
                    ErrorInformer.AddMessageWithTrace($"No PCB Layout for hardware ID {hardwareId}");
                    return null;
                }
            }

            if (type == typeof(RenroTorPedalHardwareId))
            {
                if (!Instance.PedalHIOLists.TryGetValue((RenroTorPedalHardwareId)(object)hardwareId, out HIOs))
                {
                    ErrorInformer.AddMessageWithTrace($"No PCB Layout for hardware ID {hardwareId}");
                    return null;
                }
            }

            // Still null here only when T matched neither hardware ID type, because a failed
            // lookup has already returned.
            if (HIOs == null)
            {
                ErrorInformer.AddMessageWithTrace($"No PCB Layout for hardware ID type {type}");
                return null;
            }

            // The layout is fetched in a second lookup from the parallel dictionary, which is
            // keyed the same way as the template lists.
            PcbToGameObjectManager layout = null;

            if (type == typeof(RenroTorWheelHardwareId))
            {
                if (!Instance.WheelPCBLayouts.TryGetValue((RenroTorWheelHardwareId)(object)hardwareId, out layout))
                {
                    ErrorInformer.AddMessageWithTrace($"No PCB Layout for hardware ID {hardwareId}");
                    return null;
                }
            }

            if (type == typeof(RenroTorPedalHardwareId))
            {
                if (!Instance.PedalPCBLayouts.TryGetValue((RenroTorPedalHardwareId)(object)hardwareId, out layout))
                {
                    ErrorInformer.AddMessageWithTrace($"No PCB Layout for hardware ID {hardwareId}");
                    return null;
                }
            }

            if (layout == null)
            {
                ErrorInformer.AddMessageWithTrace($"No PCB Layout for hardware ID type {type}");
                return null;
            }

            // Builds the device from a copy of the template list, so the cached templates are not
            // shared with the device.
            var hio = Instance.InstantiateHIODeviceFromPrefab(layout, HIOs);

            // Attaches the caller's device object to the freshly built HIO_Device before handing
            // it back.
            hio.SetRenroTorDevice(renroTorDevice);

            return hio;
        }

        /// <summary>
        /// Only the layout's deviceSizemm is read; the device is always created with 0 and
        /// Vector3.zero for its first two arguments.
        /// </summary>
        private HIO_Device InstantiateHIODeviceFromPrefab(PcbToGameObjectManager prefab, List<IHumanInterfaceObject> HIOList)
        {
            // Deep-copies the whole template list, so state changes on one device's objects do not
            // affect the cached templates or other devices.
            var HIOClone = DeepCopier.Copy(HIOList);

            return new HIO_Device(0, Vector3.zero, prefab.deviceSizemm, HIOClone);
        }

        // ------------------------helpers-------------------------
        private static List<HIO_LED> ExtractHIOLedsFromHumanInterfaceObjects(List<IHumanInterfaceObject> humanInterfaceObjects,
            List<int> indices)
        {
            // Collects the HIO_LED entries whose Index appears in indices. It removes each matched
            // index from indices, so callers pass a copy to keep their component configuration
            // intact. Results follow list order, not index order. Example: indices [3, 1] over
            // LEDs with index 1, 2, 3 gives [LED1, LED3].
            List<HIO_LED> ret = new List<HIO_LED>();

            // With no indices requested, an empty list is returned without scanning.
            if (indices.Count <= 0)
            {
                return ret;
            }

            foreach (var hio in humanInterfaceObjects)
            {
                // Stops scanning once every requested index has been matched.
                if (indices.Count == 0)
                {
                    break;
                }

                if (!(hio is HIO_LED hio_led))
                {
                    continue;
                }

                // Each LED is matched against the remaining indices and consumed at most once. If
                // two LEDs share an index, only the first one in the list is taken, and indices
                // with no matching LED are dropped silently.
                for (int i = 0; i < indices.Count; i++)
                {
                    var index = indices[i];
                    if (hio_led.Index != index)
                    {
                        continue;
                    }

                    ret.Add(hio_led);
                    // Removing the index right after a match ensures a single requested index
                    // never collects two LEDs; the break keeps the loop from reading past the
                    // removed slot.
                    indices.RemoveAt(i);
                    break;
                }
            }

            return ret;
        }

        // -------------HID device referencing helpers-------------

        private HIO_HIDButton CreateHIO_HIDButton(float orientation, Vector3 position, int mappingIndex, int compositeIndex,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Every HID helper appends its object to the shared list itself, so HID inputs show up
            // in the flat list even when their owning composite is not added.
            var hio_hid = new HIO_HIDButton(orientation, position, mappingIndex, compositeIndex);

            humanInterfaceObjects.Add(hio_hid);
            return hio_hid;
        }

        private HIO_HIDAxis CreateHIO_HIDAxis(float orientation, Vector3 position, int mappingIndex, int compositeIndex,
            HIDInputRangeType rangeType, List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Same pattern as the button helper, with the range type passed on to the axis.
            var hio_hid = new HIO_HIDAxis(orientation, position, mappingIndex, rangeType, compositeIndex);

            humanInterfaceObjects.Add(hio_hid);
            return hio_hid;
        }

        private HIO_HIDHat CreateHIO_HIDHat(float orientation, Vector3 position, int mappingIndex, int compositeIndex,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Same pattern as the button helper, for a single hat input.
            var hio_hid = new HIO_HIDHat(orientation, position, mappingIndex, compositeIndex);

            humanInterfaceObjects.Add(hio_hid);
            return hio_hid;
        }

        // -------------Human interface component (LED) creators-------------
        private HIO_LED CreateHIO_LED(PcbToGameObject.PcbComponentLED pcbComponentLed, List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // The BOM object supplies position and rotation for every HIO built from this
            // component.
            var bom = pcbComponentLed.bomObject;
            // Rotation is divided by 360, turning BOM degrees into a fraction of a full turn; for
            // example, 90 degrees becomes 0.25. The same conversion is used by every creator
            // below.
            var hio_led = new HIO_LED(bom.rotation / 360f, new Vector3(bom.xCoord, bom.yCoord), pcbComponentLed.LEDIndex,
                pcbComponentLed.transmitLED, pcbComponentLed.LuminosityScale);

            humanInterfaceObjects.Add(hio_led);

            return hio_led;
        }

        private HIO_Display CreateHIO_Display(PcbToGameObject.PcbComponentDisplay pcbComponentDisplay, List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Uses the same degrees-to-turn conversion as LEDs, plus the display's index and
            // resolution.
            var hio_display = new HIO_Display(pcbComponentDisplay.bomObject.rotation / 360f, new Vector3(pcbComponentDisplay.bomObject.xCoord, pcbComponentDisplay.bomObject.yCoord),
                pcbComponentDisplay.displayIndex, pcbComponentDisplay.resolution);

            humanInterfaceObjects.Add(hio_display);

            return hio_display;
        }

        // -------------Human Interface Objects-------------
        private HIO_Button CreateHIO_Button(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentPushButton pcbComponentPushButton,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Delegates to the overload below, which does not add the button to the list, and then
            // adds it here. Rocker switches reuse that overload without adding their inner
            // buttons.
            var hio_button = CreateHIO_Button(pcbComponentPushButton.bomObject, pcbComponentPushButton.HidInputMapping,
                pcbComponentPushButton.InputMapping, pcbComponentPushButton.LEDIndices, pcbComponentPushButton.SupportedButtonModes,
                humanInterfaceObjects);

            // Added after its HID button, which the inner overload has already appended.
            humanInterfaceObjects.Add(hio_button);

            return hio_button;
        }

        private HIO_Button CreateHIO_Button(CsvService.BomObject bomObject,
            HIDInputMapping hidInputMapping,
            SimDeviceInputMapping inputMapping,
            List<int> LEDIndices, List<ButtonMode> supportedButtonModes,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Copies the configured indices because the extraction helper removes entries from the
            // list it is given.
            List<int> ledIndices = new List<int>();
            ledIndices.AddRange(LEDIndices);

            // Only LEDs already present in the list can be found, which is why LEDs are generated
            // before buttons.
            var LEDs = ExtractHIOLedsFromHumanInterfaceObjects(humanInterfaceObjects, ledIndices);
            var hio_hid = CreateHIO_HIDButton(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                hidInputMapping.Index, 0, humanInterfaceObjects);
            // The same BOM position and rotation are used for both the HID button and the button
            // that wraps it.
            var ret = new HIO_Button(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord), inputMapping,
                LEDs, supportedButtonModes, hio_hid);

            return ret;
        }

        private HIO_VirtualButton CreateHIO_VirtualButton(PcbToGameObjectManager prefab,
            PcbToGameObject.PcbComponentVirtualButton pcbComponentVirtualButton, List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var hio_virtual_button = CreateHIO_VirtualButton(pcbComponentVirtualButton.bomObject, pcbComponentVirtualButton.HidInputMapping,
                pcbComponentVirtualButton.InputMapping, pcbComponentVirtualButton.SupportedButtonModes, humanInterfaceObjects);

            humanInterfaceObjects.Add(hio_virtual_button);

            return hio_virtual_button;
        }

        private HIO_VirtualButton CreateHIO_VirtualButton(CsvService.BomObject bomObject,
            HIDInputMapping hidInputMapping,
            SimDeviceInputMapping inputMapping,
            List<ButtonMode> supportedButtonModes,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // Virtual buttons get a HID button but no LEDs.
            var hio_hid = CreateHIO_HIDButton(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                hidInputMapping.Index, 0, humanInterfaceObjects);
            var ret = new HIO_VirtualButton(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                inputMapping, supportedButtonModes, hio_hid);

            return ret;
        }

        private HIO_Encoder CreateHIO_Encoder(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentEncoder pcbComponentEncoder,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentEncoder.bomObject;

            List<HIO_HIDButton> HIDButtons = new List<HIO_HIDButton>();

            // The minus HID input is placed at three quarters of a turn with composite index 0,
            // and the plus input at a quarter turn with index 1. The fixed values ignore the BOM
            // rotation.
            var HIDButton0 = CreateHIO_HIDButton(0.75f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentEncoder.HidInputMappingMinus.Index, 0, humanInterfaceObjects);
            HIDButtons.Add(HIDButton0);

            // Composite index 1 distinguishes the plus input from the minus input within the same
            // encoder.
            var HIDButton1 = CreateHIO_HIDButton(0.25f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentEncoder.HidInputMappingPlus.Index, 1, humanInterfaceObjects);
            HIDButtons.Add(HIDButton1);

            var encoder = new HIO_Encoder(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord), pcbComponentEncoder.InputMapping,
                HIDButtons);

            humanInterfaceObjects.Add(encoder);

            return encoder;
        }

        private HIO_AbsoluteEncoder CreateHIO_AbsoluteEncoder(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentRotary pcbComponentRotary,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            // LEDs are extracted from a copy of the index list before any HID inputs are added for
            // this rotary.
            List<int> ledIndices = new List<int>();
            ledIndices.AddRange(pcbComponentRotary.LEDIndices);
            var LEDs = ExtractHIOLedsFromHumanInterfaceObjects(humanInterfaceObjects, ledIndices);

            var bomObject = pcbComponentRotary.bomObject;

            List<HIO_HIDButton> HIDButtonPulsedMinusPlus = new List<HIO_HIDButton>();

            var HIDButton0 = CreateHIO_HIDButton(0.75f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentRotary.HidInputMappingPulsedMinus.Index, 0, humanInterfaceObjects);
            HIDButtonPulsedMinusPlus.Add(HIDButton0);

            var HIDButton1 = CreateHIO_HIDButton(0.25f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentRotary.HidInputMappingPulsedPlus.Index, 1, humanInterfaceObjects);
            HIDButtonPulsedMinusPlus.Add(HIDButton1);

            List<HIO_HIDButton> HIDButtonPositions = new List<HIO_HIDButton>();

            // Spreads the absolute positions evenly over one turn; for example, Steps = 4 gives
            // orientations 0, 0.25, 0.5 and 0.75. With Steps = 0 the loop does not run.
            float orientationIncrement = 1.0f / pcbComponentRotary.Steps;

            // Requires HidInputMappingsAbsolute to hold at least Steps entries, otherwise indexing
            // throws. Each position's composite index equals its step number.
            for (int i = 0; i < pcbComponentRotary.Steps; i++)
            {
                var hidInputMapping = pcbComponentRotary.HidInputMappingsAbsolute[i];
                var hio_button = CreateHIO_HIDButton(orientationIncrement * i, new Vector3(bomObject.xCoord, bomObject.yCoord),
                    hidInputMapping.Index, i, humanInterfaceObjects);
                HIDButtonPositions.Add(hio_button);
            }

            var encoder = new HIO_AbsoluteEncoder(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentRotary.InputMapping, HIDButtonPositions, HIDButtonPulsedMinusPlus, pcbComponentRotary.Steps, LEDs,
                pcbComponentRotary.LEDLuminosityScale, pcbComponentRotary.SetLEDLuminosityScale, pcbComponentRotary.SupportsActiveIndexLighting);

            humanInterfaceObjects.Add(encoder);

            return encoder;
        }

        private HIO_KinkySwitch CreateHIO_KinkySwitch(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentKinkySwitch pcbComponentKinkySwitch,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentKinkySwitch.bomObject;

            List<HIO_HIDButton> HIDButtonPulsedMinusPlus = new List<HIO_HIDButton>();

            // Uses the same minus-at-0.75 and plus-at-0.25 placement as the encoders.
            var HIDButton0 = CreateHIO_HIDButton(0.75f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentKinkySwitch.HidInputMappingPulsedMinus.Index, 0, humanInterfaceObjects);
            HIDButtonPulsedMinusPlus.Add(HIDButton0);

            var HIDButton1 = CreateHIO_HIDButton(0.25f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentKinkySwitch.HidInputMappingPulsedPlus.Index, 1, humanInterfaceObjects);
            HIDButtonPulsedMinusPlus.Add(HIDButton1);

            // This inner encoder is not added to the list on its own; only its two HID buttons and
            // the enclosing kinky switch are.
            var encoder = new HIO_Encoder(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentKinkySwitch.InputMapping, HIDButtonPulsedMinusPlus);

            // The middle press gets orientation 0 and composite index 0, the same composite index
            // the pulsed minus input uses.
            var middle = CreateHIO_HIDButton(0, new Vector3(bomObject.xCoord, bomObject.yCoord), pcbComponentKinkySwitch.HidInputMappingMiddle.Index,
                0, humanInterfaceObjects);

            // Uses the hat overload that does not add the hat to the list, so the hat's HID inputs
            // are listed but the hat itself is reachable only through the kinky switch.
            var hat = CreateHIO_Hat(pcbComponentKinkySwitch.bomObject, pcbComponentKinkySwitch.HIOHatType,
                pcbComponentKinkySwitch.HidInputMappingHatButtons.HidButtonIndexes, pcbComponentKinkySwitch.HidInputMappingHat,
                pcbComponentKinkySwitch.InputMapping, humanInterfaceObjects);

            // Combines the middle button, the pulsed encoder and the hat into one composite, which
            // is the only kinky-switch-level entry added to the list.
            var kinkySwitch = new HIO_KinkySwitch(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentKinkySwitch.InputMapping, middle, encoder, hat);

            humanInterfaceObjects.Add(kinkySwitch);

            return kinkySwitch;
        }

        private HIO_Hat CreateHIO_Hat(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentHat pcbComponentHat,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var hio_hat = CreateHIO_Hat(pcbComponentHat.bomObject, pcbComponentHat.HIOHatType,
                pcbComponentHat.HidInputMappingHatButtons.HidButtonIndexes, pcbComponentHat.HidInputMappingHat,
                pcbComponentHat.InputMapping, humanInterfaceObjects);

            humanInterfaceObjects.Add(hio_hat);

            return hio_hat;
        }

        private HIO_Hat CreateHIO_Hat(CsvService.BomObject bomObject,
            HIOHatType hatType,
            List<HIDInputMapping> hidInputMappingHatButtons,
            HIDInputMapping hidInputMappingHat,
            SimDeviceInputMapping inputMapping,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            List<HIO_HIDButton> HIDButtons = new List<HIO_HIDButton>();

            HIO_HIDHat HIDHat = null;

            // Exactly one of HIDButtons and HIDHat is filled: button mode leaves HIDHat null, and
            // any other hat type leaves HIDButtons empty.
            if (hatType == HIOHatType.HIDButtons)
            {
                // Directions are spaced evenly around a turn; for example, 8 buttons gives steps
                // of 0.125. An empty mapping list produces no buttons.
                var orientationIncrement = 1.0f / hidInputMappingHatButtons.Count;
                for (int i = 0; i < hidInputMappingHatButtons.Count; i++)
                {
                    var hidInputMapping = hidInputMappingHatButtons[i];
                    var hio_button = CreateHIO_HIDButton(orientationIncrement * i, new Vector3(bomObject.xCoord, bomObject.yCoord),
                        hidInputMapping.Index, i, humanInterfaceObjects);
                    HIDButtons.Add(hio_button);
                }
            }
            else
            {
                // Any non-button hat type is represented by a single HID hat at orientation 0.
                HIDHat = CreateHIO_HIDHat(0, new Vector3(bomObject.xCoord, bomObject.yCoord),
                    hidInputMappingHat.Index, 0, humanInterfaceObjects);
            }

            // Not added to the list here; the component overload adds it, and kinky switches embed
            // it instead.
            var hat = new HIO_Hat(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord), inputMapping, HIDHat,
                hatType, HIDButtons);

            return hat;
        }


        private HIO_RockerSwitch CreateHIO_RockerSwitch(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentRockerSwitch pcbComponentRockerSwitch,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentRockerSwitch.bomObject;

            List<HIO_Button> buttons = new List<HIO_Button>();

            // The minus half is a full HIO_Button with input mapping index 0 of the rocker's input
            // type and its own LED indices. It is not added to the list separately.
            var buttonMinus =
                CreateHIO_Button(pcbComponentRockerSwitch.bomObject, pcbComponentRockerSwitch.HidInputMappingMinus,
                    new SimDeviceInputMapping(pcbComponentRockerSwitch.InputMapping.InputType, 0), pcbComponentRockerSwitch.LEDIndicesMinus,
                    pcbComponentRockerSwitch.SupportedButtonModes, humanInterfaceObjects);

            buttons.Add(buttonMinus);

            // The plus half uses index 1 of the same input type. Its LED search also runs over the
            // whole list, so LEDs taken by the minus half can be matched again.
            var buttonPlus =
                CreateHIO_Button(pcbComponentRockerSwitch.bomObject, pcbComponentRockerSwitch.HidInputMappingPlus,
                    new SimDeviceInputMapping(pcbComponentRockerSwitch.InputMapping.InputType, 1), pcbComponentRockerSwitch.LEDIndicesPlus,
                    pcbComponentRockerSwitch.SupportedButtonModes, humanInterfaceObjects);

            buttons.Add(buttonPlus);

            // Gathers both halves' LEDs into one list, minus LEDs first, for the rocker switch
            // itself.
            var LEDs = new List<HIO_LED>();

            foreach (var button in buttons)
            {
                LEDs.AddRange(button.HIO_LEDs);
            }

            var rockerSwitch = new HIO_RockerSwitch(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentRockerSwitch.InputMapping, buttons, LEDs);

            humanInterfaceObjects.Add(rockerSwitch);

            return rockerSwitch;
        }

        private HIO_Paddle CreateHIO_Paddle(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentHallSensor pcbComponentPaddle,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentPaddle.bomObject;

            // A button-mode paddle has only a HID button, with orientation 0 and composite index
            // 0.
            var button = CreateHIO_HIDButton(0, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentPaddle.hidInputMappingButton.Index, 0, humanInterfaceObjects);
            // Null is passed where CreateHIO_PaddleClutch passes its axis.
            var paddle = new HIO_Paddle(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord), pcbComponentPaddle.InputMapping,
                null, button);
            humanInterfaceObjects.Add(paddle);

            return paddle;
        }

        private HIO_PaddleClutch CreateHIO_PaddleClutch(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentHallSensor pcbComponentPaddle,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentPaddle.bomObject;

            var button = CreateHIO_HIDButton(0, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentPaddle.hidInputMappingButton.Index, 0, humanInterfaceObjects);
            // The axis also uses orientation 0 and composite index 0, and carries the sensor's
            // configured input range.
            var axis = CreateHIO_HIDAxis(0, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentPaddle.hidInputMappingAxis.Index, 0, pcbComponentPaddle.hidInputRange, humanInterfaceObjects);
            var paddleClutch = new HIO_PaddleClutch(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentPaddle.InputMapping, axis, button);
            humanInterfaceObjects.Add(paddleClutch);

            return paddleClutch;
        }

        private HIO_RPMLED CreateHIO_RPMLED(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentLED pcbComponentLED,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentLED.bomObject;

            List<HIO_LED> LEDs = new List<HIO_LED>();

            // CreateHIO_LED already appends the plain LED, so the list holds both that LED and
            // this RPM wrapper, and button LED lookups can match this LED by index.
            var led = CreateHIO_LED(pcbComponentLED, humanInterfaceObjects);
            LEDs.Add(led);

            // Wraps the single LED together with the component's visual mapping.
            var rpmLED = new HIO_RPMLED(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentLED.visualMapping, LEDs);
            humanInterfaceObjects.Add(rpmLED);

            return rpmLED;
        }

        private HIO_FlagLED CreateHIO_FlagLED(PcbToGameObjectManager prefab, PcbToGameObject.PcbComponentLED pcbComponentLED,
            List<IHumanInterfaceObject> humanInterfaceObjects)
        {
            var bomObject = pcbComponentLED.bomObject;

            List<HIO_LED> LEDs = new List<HIO_LED>();

            // Same structure as the RPM LED: the plain LED is listed first, then the flag wrapper
            // around a one-element LED list.
            var led = CreateHIO_LED(pcbComponentLED, humanInterfaceObjects);
            LEDs.Add(led);

            var flagLED = new HIO_FlagLED(bomObject.rotation / 360f, new Vector3(bomObject.xCoord, bomObject.yCoord),
                pcbComponentLED.visualMapping, LEDs);
            humanInterfaceObjects.Add(flagLED);

            return flagLED;
        }

        #endregion

        /// <summary>
        /// Layout assets by hardware ID, filled by GetPCBLayouts; CreateHioDevice reads
        /// deviceSizemm from the entry it finds here.
        /// </summary>
        private Dictionary<RenroTorWheelHardwareId, PcbToGameObjectManager> WheelPCBLayouts = new();
        private Dictionary<RenroTorPedalHardwareId, PcbToGameObjectManager> PedalPCBLayouts = new();

        /// <summary>
        /// Template HIO lists keyed by the same IDs as the layout dictionaries; CreateHioDevice
        /// deep-copies a list and never hands it out directly.
        /// </summary>
        private Dictionary<RenroTorWheelHardwareId, List<IHumanInterfaceObject>> WheelHIOLists = new();
        private Dictionary<RenroTorPedalHardwareId, List<IHumanInterfaceObject>> PedalHIOLists = new();
    }
}
