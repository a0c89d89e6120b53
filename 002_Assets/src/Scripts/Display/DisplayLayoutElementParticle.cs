/*
 * Turns a particle system on and off from game data. Each frame DataUpdated decides on or off from
 * bool data, or from float data above floatLimit. During an active override timer it uses the
 * override flag instead. Play or Stop is called only when that result differs from the stored
 * state. Stop requests, override end and deactivation while off all go through StopEffect, which
 * clears particles and resets state so the next frame can start again.
 */
using Race_Hub_Scripts.Services;
using System.Collections.Generic;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementParticle : DisplayLayoutElementBase
    {
        /// <summary>
        /// Last on/off value applied to the particle system; comparing against it keeps Play from
        /// being called every frame while data stays true.
        /// </summary>
        private bool state;

        [SerializeField]
        private ParticleSystem particleSystem;

        [SerializeField]
        private bool clearOnStop;

        /// <summary>
        /// Strict threshold: with a limit of 50, a reading of 50 stays off and 50.1 turns on.
        /// </summary>
        [SerializeField]
        private float floatLimit;

        [SerializeField]
        private LayoutElementParticleDataType dataType;
        protected override void DataUpdated()
        {
            var shouldBeOn = false;
            shouldBeOn = GetNewState();
            // The base Update calls DataUpdated before decrementing the timer, so the override
            // still wins on the frame the timer runs out.
            if (overrideElementTime > 0f)
            {
                shouldBeOn = overrideElementData;
            }
            if (shouldBeOn == state)
            {
                return;
            }
            state = shouldBeOn;
            if (state)
            {
                particleSystem.Play();
            }
            else
            {
                // clearOnStop removes particles already emitted; otherwise they finish their
                // lifetime after emission stops.
                if (clearOnStop)
                {
                    particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                else
                {
                    particleSystem.Stop();
                }
            }
        }

        protected override void Setup()
        {
            if (particleSystem == null)
            {
                particleSystem = gameObject.GetComponent<ParticleSystem>();
                if (particleSystem == null)
                {
                    ErrorInformer.AddErrorWithTrace("DisplayLayoutElementParticle- No particle element found, disabling gameObject", null);
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// When the element is not emitting, leftover particles are cleared on a state change; a
        /// running emission is left alone.
        /// </summary>
        protected override void ObjectStateChanged()
        {
            if (!state)
            {
                StopEffect();
            }
        }

        /// <summary>
        /// Resetting state here lets the next DataUpdated restart emission if the data still calls
        /// for it.
        /// </summary>
        protected override void OverrideStateEnd()
        {
            StopEffect();
        }

        protected override void StopEffect()
        {
            particleSystem.Stop();
            particleSystem.Clear();
            state = false;
        }

        /// <summary>
        /// Returns true on the first identifier that matches; an empty data list or any other
        /// dataType yields false.
        /// </summary>
        private bool GetNewState()
        {
            switch (dataType)
            {
                case LayoutElementParticleDataType.BOOL:
                    {
                        foreach (var item1 in data)
                        {
                            if (Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataBool(item1))
                            {
                                return true;
                            }
                        }
                        break;
                    }

                case LayoutElementParticleDataType.FLOAT:
                    {
                        foreach (var item1 in data)
                        {
                            var result = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper.GameDataMediator.GetGameDataFloat(item1);
                            if (result > floatLimit)
                            {
                                return true;
                            }
                        }
                        break;
                    }
            }
            return false;
        }

        public override Color GetColor()
        {
            // Reads the constant color of the main module's start color, which is what the LED
            // registry sees through GetColorPattern.
            return particleSystem.main.startColor.color;
        }

        public override List<Color> GetColorPattern()
        {
            return new List<Color>() { GetColor() };
        }

        /// <summary>
        /// The new limit is applied on the next DataUpdated.
        /// </summary>
        public void SetFloatLimit(float limit)
        {
            floatLimit = limit;
        }
    }
}
