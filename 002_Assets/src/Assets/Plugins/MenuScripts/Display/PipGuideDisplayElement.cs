/*
 * Sizes a circular pip scale to the largest value a game data channel reaches, then passes that
 * scale to a PipGuideHandler and to texture elements. Each frame, GetAndCheckGameData reads the
 * game value into dataAmountMax and raises dataAmountChanged. CheckDataChanged then turns
 * dataAmountMax into a pip count, rounds it to whole labelled groups, and hands the handler a new
 * maximum and pip count. The flag is the only state the two steps share, and Start forces one
 * build even when nothing has changed.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Display
{
    public class PipGuideDisplayElement : MonoBehaviour
    {
        [SerializeField] private PipGuideHandler pipGuideHandler;
        [SerializeField] private List<DisplayLayoutElementTexture> elementTexture;
        [SerializeField] private bool useGameMaxData = false;
        
        [ConditionalField(nameof(useGameMaxData), true)]
        [SearchableEnum]
        [SerializeField] private GameDataIdentifier identifier;
        
        [ConditionalField(nameof(useGameMaxData), true)]
        [SerializeField]
        private float dataAmountMax = 0;
        
        [ConditionalField(nameof(useGameMaxData), true)]
        [SerializeField]
        private float dataAmountPerPip = 1000;
        
        [ConditionalField(nameof(useGameMaxData), false)]
        [SearchableEnum]
        [SerializeField] private GameDataIdentifier gameDataIdentifier;
        
        private bool dataAmountChanged = false;

        private void Start()
        {
            GetAndCheckGameData();
            CheckDataChanged(true);
        }

        private void Update()
        {
            GetAndCheckGameData();
            CheckDataChanged();
        }

        /// <summary>
        /// With useGameMaxData, the maximum follows gameDataIdentifier whenever it reads positive,
        /// so it can also shrink. Otherwise it tracks identifier and only ever grows, so the scale
        /// keeps the peak value seen.
        /// </summary>
        private void GetAndCheckGameData()
        {
            if (useGameMaxData)
            {
                float tempValue = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataFloat(gameDataIdentifier);
                if (tempValue != dataAmountMax && tempValue > 0)
                {
                    dataAmountMax = tempValue;
                    dataAmountChanged = true;
                }
            }
            else
            {
                float tempValue = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataFloat(identifier);
                if (tempValue > dataAmountMax)
                {
                    dataAmountMax = tempValue;
                    dataAmountChanged = true;
                }
            }
        }

        private void CheckDataChanged(bool skipCheck = false)
        {
            if (dataAmountChanged | skipCheck)
            {
                int amountOfPips = Mathf.CeilToInt(dataAmountMax / dataAmountPerPip);

                // Rounds the pip count up to a multiple of SubPipPerPip + 1 so the scale ends on a
                // labelled pip. For example, 9500 with 1000 per pip gives 10 pips; with 3 sub-pips
                // the rest is 2, giving 12 pips and a newMax of 12000.
                if (pipGuideHandler.SubPipPerPip > 0)
                {
                    var remain = pipGuideHandler.SubPipPerPip + 1;
                    if (remain > 0)
                    {
                        var rest = amountOfPips % remain;
                        if (rest != 0)
                        {
                            amountOfPips = amountOfPips - rest + pipGuideHandler.SubPipPerPip + 1;
                        }
                    }
                }

                float newMax = dataAmountPerPip * amountOfPips;

                pipGuideHandler.SetMinAndMaxPipValue(newMax);
                // A maximum of 0 gives 0 pips, so at least one pip is still requested and the
                // handler's per-pip value is not divided by zero.
                pipGuideHandler.SetPipAmount((amountOfPips > 0 ? amountOfPips : 1));

                foreach (var element in elementTexture)
                {
                    element.SetMinAndMaxNormalizedInputValues(0, newMax);
                }
                dataAmountChanged = false;
            }
        }
    }
}
