/*
 * Plays an audio clip from boolean data in one of two modes. In one-shot mode it plays on each
 * rising edge; in constant mode it loops, fading in while the data is true and out while it is
 * false. DataUpdated ORs all data flags, records whether the state flipped and then plays or
 * fades. LateUpdate counts down the replay cooldown and the blocked-playback timer. An optional
 * string progression both gates playback and, through a registered callback, can mute and stop the
 * sound for a short time. The target volume comes from the current steering wheel's stored audio
 * setting or from SetVolumeLevel.
 */
using System.Collections;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementSound : DisplayLayoutElementBase
    {
        /// <summary>
        /// state is the last combined data flag; stateChanged marks a flip that has not been
        /// handled yet and is cleared after each check.
        /// </summary>
        private bool state;
        private bool stateChanged;
        [SerializeField] private AudioSource sound;
        [SerializeField] private bool playConstant;
        [SerializeField] private float playConstantLerpFactor = 0.1f;
        [SerializeField] private float MinimumDelayBetweenPlays = 0.0f;
        [SerializeField] private float soundPlayAllowedAutoDisableTime = 0.2f;
        [SerializeField] private DisplayLayoutElementStringProgression stringProgression;
        [SerializeField] private int deferPlaybackByFrames = 0;

        /// <summary>
        /// Seconds left before soundPlayAllowed is set back to true; zero or less means no
        /// countdown is running.
        /// </summary>
        private float soundPlayAllowedAutoDisableTimeCurrent = 0.0f;
        private float MinimumDelayBetweenPlaysCurrent = 0.0f;
        /// <summary>
        /// Target volume used when playback starts and as the goal of the fade-in.
        /// </summary>
        private float originalVolume;
        private bool soundPlayAllowed = true;

        private void OnEnable()
        {
            GetSavedVolumeLevel();
            // The loop is started once here and keeps running; after that, CheckStateAndPlay only
            // changes its volume.
            if (playConstant)
            {
                sound.loop = true;
                sound.volume = 0.0f;
                PlaySound(0);
            }
        }

        private void LateUpdate()
        {
            if (MinimumDelayBetweenPlaysCurrent > 0.0f)
            {
                MinimumDelayBetweenPlaysCurrent -= Time.deltaTime;
            }
            if (soundPlayAllowedAutoDisableTimeCurrent > 0.0f)
            {
                soundPlayAllowedAutoDisableTimeCurrent -= Time.deltaTime;
                // When the block runs out, playback is allowed again without another callback.
                if (soundPlayAllowedAutoDisableTimeCurrent <= 0.0f)
                {
                    soundPlayAllowed = true;
                }
            }
        }

        protected override void DataUpdated()
        {
            bool newState = GetNewState();
            CheckStateChange(newState);
            CheckStateAndPlay();
            
        }

        protected override void Setup()
        {
            if (sound == null)
            {
                sound = gameObject.GetComponent<AudioSource>();
                if (sound == null)
                {
                    ErrorInformer.AddErrorWithTrace($"{nameof(DisplayLayoutElementParticle)}- No sound element found, disabling gameObject");
                    gameObject.SetActive(false);
                }
            }
            if (stringProgression != null)
            {
                stringProgression.AddStringIndexChangedAction(SoundPlayAllowed);
            }
        }

        private bool GetNewState()
        {
            bool newState = false;
            // Returns true as soon as any identifier reports true; with no identifiers the state
            // is false.
            foreach (var gameDataIdentifier in data)
            {
                if (GameDataMediator.GetGameDataBool(gameDataIdentifier))
                {
                    newState = true;
                    break;
                }
            }
            return newState;
        }

        private void CheckStateChange(bool newState)
        {
            if (state != newState)
            {
                stateChanged = true;
                state = newState;
            }
        }

        private void CheckStateAndPlay()
        {
            // One-shot mode reacts only to the rising edge. A rising edge that arrives during an
            // active cooldown or while the sound is playing is dropped, not queued.
            if (state && (stateChanged || playConstant))
            {
                if (!playConstant && !sound.isPlaying)
                {
                    if (MinimumDelayBetweenPlaysCurrent <= 0.0f)
                    {
                        PlaySound(deferPlaybackByFrames);
                        MinimumDelayBetweenPlaysCurrent = MinimumDelayBetweenPlays - MinimumDelayBetweenPlaysCurrent % 1.0f;
                    }
                }
                else
                {
                    // Lerp closes a fixed share of the gap on each data update, not per second.
                    // With factor 0.1, a volume rising from 0 toward 1 reads 0.1, then 0.19, then
                    // 0.271.
                    sound.volume = Mathf.Lerp(sound.volume, originalVolume, playConstantLerpFactor);
                }
            }
            else if (playConstant)
            {
                // In constant mode a false state fades the looping sound toward silence without
                // stopping it.
                sound.volume = Mathf.Lerp(sound.volume, 0, playConstantLerpFactor);
            }
            // Clearing the flag here makes each state flip count only once.
            stateChanged = false;
        }

        /// <summary>
        /// called by an external script to set the volume level. <br/>
        /// returns a resultant string for use in explaining it to the user.
        /// </summary>
        public string SetVolumeLevel(float volume)
        {
            // Example: 0.755 stays 0.755 and returns "75%" because the cast truncates; 1.4 is
            // clamped to 1 and returns "100%".
            volume = Mathf.Clamp(volume, 0, 1);
            sound.volume = volume;
            originalVolume = sound.volume;
            return ((int)(originalVolume * 100)) + "%";
        }

        public float GetSavedVolumeLevel()
        {
            var ssw = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
            // Without a current steering wheel, the volume on the source is left unchanged.
            if (ssw == null)
            {
                return originalVolume;
            }

            var volume = ssw.LedDataHolder.OSPAudioVolume;
            sound.volume = volume;
            originalVolume = sound.volume;
                    
            return originalVolume;
        }

        private void SoundPlayAllowed(bool allowed)
        {
            soundPlayAllowed = allowed;
            // When a settings pane is clicked it takes away focus from the main window
            // and may abort the playback. Therefore the volume is quickly set to zero and
            // sound is restored after a short delay.
            if (!allowed)
            {
                soundPlayAllowedAutoDisableTimeCurrent = soundPlayAllowedAutoDisableTime;
                sound.volume = 0.0f;
                sound.Stop();
            }
            else
            {
                // Allowing playback again cancels any pending countdown.
                soundPlayAllowedAutoDisableTimeCurrent = 0.0f;
            }
        }

        private void PlaySound(int framesToDefer)
        {
            // Calls are ignored while playback is blocked or the sound is already playing. The
            // progression check also refreshes the progression's own stored index and direction.
            if (!soundPlayAllowed || sound.isPlaying || (stringProgression != null && !stringProgression.GetStringProgressionState()))
            {
                return;
            }

            // Deferred playback goes through the coroutine, which calls back with zero frames so
            // the same checks run again at play time.
            if (framesToDefer > 0)
            {
                base.StartCoroutine(PlaySoundInFrames(framesToDefer));
                return;
            }
            // Playback always starts at the target volume, overriding any fade level.
            sound.volume = originalVolume;
            sound.Play();
        }

        private IEnumerator PlaySoundInFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Each wait ends at the end of one frame, so the sound starts after the given
                // number of frames.
                yield return new WaitForEndOfFrame();
            }
            PlaySound(0);
        }

        public override string GenerateName()
        {
            // Uses the clip's name, so both sound and its clip must be set.
            return sound.clip.name;
        }

        protected override void StopEffect()
        {
            // Stopping takes the same path as a lost-focus callback: the sound is muted, stopped
            // and blocked for soundPlayAllowedAutoDisableTime seconds.
            SoundPlayAllowed(false);
        }

        protected override void OverrideStateStart(float timeToOverride)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            // Plays directly, skipping the block, cooldown and progression checks.
            sound.Play();
        }
    }
}
