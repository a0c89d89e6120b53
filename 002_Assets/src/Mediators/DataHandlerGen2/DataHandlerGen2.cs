/*
 * Connects a UI control to a back-end value in both directions through a converter.
 * AddDataHandlerObject builds a DataHandlerGen2Object whose front-end callback is subscribed on
 * UIBus for the control described by a DataHandlerGen2Info. A user change is converted to the
 * back-end type and handed to info.backEndAction. The returned action goes the other way: it
 * converts a back-end value and publishes it to the same control through UIBus. The public entry
 * points pick the converter and return both this action and the converter so the caller can push
 * values and adjust the conversion later.
 */
using System;
using UnityEngine;

namespace Mediators.DataHandlerGen2
{
    public static class DataHandlerGen2
    {
        private static Action<K> AddDataHandlerObject<T, K>(DataHandlerGen2Object<T, K>.ConvertFrontEndValueToBackEndValue frontEndToBackEnd, DataHandlerGen2Object<T, K>.ConvertBackEndValueToFrontEndValue backEndToFrontEnd, DataHandlerGen2Info<K> info)
        {
            // The constructor takes the back-to-front converter first, which is why the arguments
            // are passed in this crossed order.
            var dataObject = new DataHandlerGen2Object<T, K>(
                backEndToFrontEnd,
                frontEndToBackEnd,
                info.backEndAction,
                newFrontValue =>
                {
                    UIBus.PublishControlValue(info.uiIdentifier, newFrontValue, info.uiHandlerType);
                }
            );

            // Subscribing here means user interaction on the matching identifier, interaction kind
            // and handler type flows into OnFrontendDataChanged. From there it is converted and
            // passed to info.backEndAction.
            UIBus.SubscribeToUserInteractionWithValue<T>(dataObject.OnFrontendDataChanged, info.uiIdentifier, info.uiHandlerInteraction, info.uiHandlerType);

            // Callers invoke this whenever the back-end value changes, and the UI control is
            // updated with the converted value.
            return dataObject.OnBackendDataChanged;
        }

        /// <summary>
        /// Front end is float and back end is int. The converter is returned so the caller can
        /// later change the range with SetMinMaxValues, which affects the already-wired delegates
        /// because they are bound to this same instance.
        /// </summary>
        public static DataHandlerGen2ReturnObject<int, DataConverterNormalized> AddDataHandlerNormalized(DataHandlerGen2Info<int> info, int backEndMin, int backEndMax)
        {
            DataConverterNormalized converter = new(backEndMin, backEndMax);

            var action = AddDataHandlerObject<float, int>(converter.ConvertFrontEndToBackEnd, converter.ConvertBackEndToFrontEnd, info);

            return new(action, converter);
        }

        public static DataHandlerGen2ReturnObject<T, DataConverterPassthrough> AddDataHandlerPassthrough<T>(DataHandlerGen2Info<T> info)
        {
            DataConverterPassthrough converter = new();

            var action = AddDataHandlerObject<T, T>(converter.ConvertFrontEndToBackEnd, converter.ConvertBackEndToFrontEnd, info);

            return new(action, converter);
        }
    }

    public class DataHandlerGen2Info<T>
    {
        public UIIdentifier uiIdentifier;

        public UIHandlerInteraction uiHandlerInteraction;

        public UIHandlerType uiHandlerType;

        public Action<T> backEndAction;

        /// <summary>
        /// Interaction and handler type default to All, so without them the handler reacts to and
        /// publishes for every kind registered under the identifier.
        /// </summary>
        public DataHandlerGen2Info(Action<T> backEndAction, UIIdentifier uiIdentifier, UIHandlerInteraction interaction = UIHandlerInteraction.All, UIHandlerType type = UIHandlerType.All)
        {
            this.uiIdentifier = uiIdentifier;
            this.backEndAction = backEndAction;
            uiHandlerInteraction = interaction;
            uiHandlerType = type;
        }
    }

    public class DataHandlerGen2Object<Tfront, Tback>
    {
        public delegate Tfront ConvertBackEndValueToFrontEndValue(Tback value);

        public delegate Tback ConvertFrontEndValueToBackEndValue(Tfront value);

        public Action<Tback> OnBackendDataChanged;

        public Action<Tfront> OnFrontendDataChanged;

        public ConvertFrontEndValueToBackEndValue ConvertFrontEndValueToBackEndValueFunc;

        public ConvertBackEndValueToFrontEndValue ConvertBackEndValueToFrontEndValueFunc;

        public DataHandlerGen2Object(
            ConvertBackEndValueToFrontEndValue convertBackEndValueToFrontEndValue,
            ConvertFrontEndValueToBackEndValue convertFrontEndValueToBackEndValue,
            Action<Tback> backEndAction,
            Action<Tfront> frontEndAction
        )
        {
            ConvertBackEndValueToFrontEndValueFunc = convertBackEndValueToFrontEndValue;
            ConvertFrontEndValueToBackEndValueFunc = convertFrontEndValueToBackEndValue;

            // The lambda reads ConvertBackEndValueToFrontEndValueFunc at call time, so reassigning
            // that field after construction changes conversion. frontEndAction, by contrast, is
            // captured once from the constructor argument.
            OnBackendDataChanged = (value) =>
            {
                Tfront newFrontValue = ConvertBackEndValueToFrontEndValueFunc(value);
                frontEndAction(newFrontValue);
            };

            // This is the mirror of the back-end path. The converter field is read on each call,
            // and backEndAction stays the one given at construction.
            OnFrontendDataChanged = (value) =>
            {
                Tback newBackValue = ConvertFrontEndValueToBackEndValueFunc(value);
                backEndAction(newBackValue);
            };
        }
    }

    public class DataHandlerGen2ReturnObject<TbackEnd, Tconverter> where Tconverter : DataConverterBase
    {
        /// <summary>
        /// This is the action returned by AddDataHandlerObject. Invoking it converts a back-end
        /// value and publishes it to the UI.
        /// </summary>
        public Action<TbackEnd> backendAction;

        public Tconverter converter;

        public DataHandlerGen2ReturnObject(Action<TbackEnd> backendAction, Tconverter converter)
        {
            this.backendAction = backendAction;
            this.converter = converter;
        }
    }
}
