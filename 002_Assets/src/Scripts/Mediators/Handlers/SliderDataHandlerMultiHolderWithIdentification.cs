using System;
using UnityEngine;

namespace Mediators.Handlers
{
    /// <summary>
    /// A wrapper class for SliderDataHandlerMultiHolder, which is used for subscibing to certain datasets with enums, instead of indicies,
    /// and for supplying normalizationRanges, with hardcoded values, e.g. A slider with the range -1 to 1 is normalized to -1 to 2 (this is for upshift grip activation).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="K"></typeparam>
    [Serializable]
    public class SliderDataHandlerMultiHolderWithIdenfication<T, K> where T : Enum where K : Enum
    {
        //The identification of the holder, can be used maybe in the future, but for now is just nice to identify which
        //index a holder is, instead of just using the index.
        public K identification;
        
        /// <summary>
        /// If we should normalize the value in the slider, used without a foreach loop since a slider contains a set of the same datasets.
        /// normalizee e.g. from 0 to 100, to between 10 to 50.
        /// </summary>
        public int normalizationRangeMin;
        
        /// <summary>
        /// If we should normalize the value in the slider, used without a foreach loop since a slider contains a set of the same datasets.
        /// normalizee e.g. from 0 to 100, to between 10 to 50.
        /// </summary>
        public int normalizationRangeMax;
        
        //A wrapper for SliderDataHandlerMuliHolder
        public SliderDataHandlerMultiHolder<T> holder;

        //Inits all of the SliderDataHandlerMultiHolders.
        //Hack: This is redundant, should trigger an init in the UIMediator only, since this class is completly redundant.
        public void Init()
        {
            // Only delegates, so this must run once before the slider is used, or its delegates
            // are never registered.
            holder.Init();
        }

        /// <summary>
        /// Add a raw value return action to all dataHandlers in the holder.
        ///
        /// The return action is triggered when the slider is let go, since we do not want to save data until then.
        /// </summary>
        /// <param name="action">The action to run, should contain a raw value</param>
        public void AddRawRangeReturnAction(Action<int, T> action)
        {
            holder.AddRawRangeReturnAction(action);
        }

        /// <summary>
        /// Adds a delegate, when the slider-drag ends, that returns the raw value (normalized numbers).
        /// </summary>
        /// <param name="action"></param>
        public void AddToSliderDragEndDelegate(Action<int> action)
        {
            holder.slider.AddToSliderDelegateDragEnd((float val) =>
            {
                // Maps the slider's 0 to 1 into normalizationRangeMin to normalizationRangeMax,
                // then truncates to int.
                int normalizedVal = (int)NormalizationUtil.GetRawValue(val, normalizationRangeMin, normalizationRangeMax, true);
                action(normalizedVal);
                // This delegate supplies no display string. The holder's own drag-end delegates
                // return one.
                return null;
            });
        }
    }
}
