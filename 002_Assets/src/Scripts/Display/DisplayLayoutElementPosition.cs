/*
 * Moves a target object between fixed world positions chosen by a string data value. Each key in
 * stringToTransform names a transform, and that transform's position becomes the target when the
 * data string equals the key. DataUpdated picks the target and either starts a timed move or jumps
 * straight there. LateUpdate then waits out the delay, eases the object from oldPos to newPos
 * along the chosen tween curve, and snaps to newPos at the end. In linear mode only moves between
 * neighbouring list entries are animated, and a jump switches tweening off until the next animated
 * move.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Serialization;

namespace Display
{
    public class DisplayLayoutElementPosition : DisplayLayoutElementBase
    {
        [SerializeField] private GameObject positionObject;
        /// <summary>
        /// List order matters when mustMoveLinearThroughTransforms is set, because only
        /// neighbouring entries in this list animate between each other.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<string, Transform>> stringToTransform;
        [SerializeField] private bool mustMoveLinearThroughTransforms = false;
        [SerializeField] private float moveDelayTime = 0.0f;
        [SerializeField] private bool invertTween = false;
        [SerializeField] private TweenType positionChangeMethod = TweenType.NONE;
        [SerializeField] private TweenLinear tweenLinear = null;
        [SerializeField] private TweenExponential tweenExponential = null;
        [SerializeField] private TweenSigmoid tweenSigmoid = null;
        [SerializeField] private bool disableTweeningOnNonLinear = true;
        [SerializeField] private float moveTime = 2.0f;

        /// <summary>
        /// Holds the last data string seen, whether it matched a key or not; the linear check
        /// compares each new string against it.
        /// </summary>
        private string currentString = string.Empty;
        /// <summary>
        /// Set while a jump has overridden positionChangeMethod and moveDelayTime; the saved fields
        /// below hold the values to restore.
        /// </summary>
        private bool tweeningDisabled = false;
        private TweenType savedChangeMethod = TweenType.NONE;
        private float savedDelayTime = 0.0f;
        private float moveTimeCurrent = 0.0f;
        private float moveDelayTimeCurrent = 0.0f;

        private Vector3 newPos = new();
        private Vector3 oldPos = new();
        
        private TweenBase tween;

        /// <summary>
        /// Runs every frame, and once both timers reach their limits nothing changes, which is how
        /// a finished or cancelled move idles. For example, with moveDelayTime 0.5 and moveTime 2,
        /// the first half second only counts the delay and the object then tweens for two seconds.
        /// </summary>
        private new void LateUpdate()
        {
            if (moveDelayTimeCurrent < moveDelayTime)
            {
                moveDelayTimeCurrent += Time.deltaTime;
            }
            else if (moveTimeCurrent < moveTime)
            {
                moveTimeCurrent += Time.deltaTime;
                // When the last frame overshoots moveTime, the object lands exactly on newPos
                // instead of being tweened past the end.
                if (moveTimeCurrent > moveTime)
                {
                    positionObject.transform.position = newPos;
                }
                else
                {
                    float value = NormalizationUtil.GetNormalizedValue(moveTimeCurrent, 0.0f, moveTime, false, false);
                    // Inverting runs the curve input the other way round, so 0.25 becomes 0.75.
                    if (invertTween)
                    {
                        value = 1 - value;
                    }
                    Vector3 tweenPos = GetTweenPosition(value);

                    positionObject.transform.position = tweenPos;
                }
            }
        }

        protected override void DataUpdated()
        {
            // Only the first data identifier is read.
            string str = GameDataMediator.GetGameDataString(data[0]);
            if (str == currentString)
            {
                return;
            }
            // currentString is updated after the lookup because the linear check still needs the
            // previous string.
            GetStringMatchingTransform(str);
            currentString = str;
        }

        private void GetStringMatchingTransform(string str)
        {
            // Every entry is tested, so with duplicate keys each match runs and the last one wins;
            // if no key matches, the object stays where it is.
            for (int i = 0; i < stringToTransform.Count; ++i)
            {
                var kv = stringToTransform[i];
                string compareStr = kv.Key;
                if (compareStr == str && compareStr != currentString)
                {
                    var pos = kv.Value.position;
                    if (mustMoveLinearThroughTransforms)
                    {
                        CheckLinearMode(i, pos);
                    }
                    else
                    {
                        SetNewAndOldPosAndStartTimer(pos);
                    }
                }
            }
        }

        private void CheckLinearMode(int index, Vector3 pos)
        {
            // With keys "A", "B", "C", moving from A to B or from C to B animates, while A to C
            // jumps. Each end has only one neighbour, which is checked through index 1 or the
            // second-to-last entry.
            if (index == 0)
            {
                if (currentString == stringToTransform[1].Key)
                {
                    SetNewAndOldPosAndStartTimer(pos);
                }
                else
                {
                    SetNewPosAndCancelTimer(pos);
                }
                return;
            }
            if (index == stringToTransform.Count - 1)
            {
                if (currentString == stringToTransform[^2].Key)
                {
                    SetNewAndOldPosAndStartTimer(pos);
                }
                else
                {
                    SetNewPosAndCancelTimer(pos);
                }
                return;
            }

            if (currentString == stringToTransform[index -1].Key || currentString == stringToTransform[index + 1].Key)
            {
                SetNewAndOldPosAndStartTimer(pos);
            }
            else
            {
                SetNewPosAndCancelTimer(pos);
            }
        }

        private void SetNewAndOldPosAndStartTimer(Vector3 newPosition)
        {
            newPos = newPosition;
            // Starting from the object's current position lets an interrupted move continue from
            // where the object is, not from the previous target.
            oldPos = positionObject.transform.position;
            // An animated move that follows a jump brings back the tween method and delay that
            // SetNewPosAndCancelTimer saved.
            if (tweeningDisabled)
            {
                positionChangeMethod = savedChangeMethod;
                moveDelayTime = savedDelayTime;
                tweeningDisabled = false;
            }
            SetTimer();
        }

        private void SetNewPosAndCancelTimer(Vector3 newPosition)
        {
            SetPosition(newPosition);
            // Marking both timers as finished stops LateUpdate from moving the object any further.
            moveTimeCurrent = moveTime;
            moveDelayTimeCurrent = moveDelayTime;
            if (disableTweeningOnNonLinear)
            {
                // This guard keeps the first saved values, so a second jump in a row does not
                // overwrite them with the forced NONE.
                if (!tweeningDisabled)
                {
                    savedChangeMethod = positionChangeMethod;
                    savedDelayTime = moveDelayTime;
                    tweeningDisabled = true;
                }
                positionChangeMethod = TweenType.NONE;
                moveDelayTime = 0;
            }
        }

        /// <summary>
        /// tweenTime is the normalised progress, and the curve's output is the fraction of the way
        /// from oldPos to newPos. Slerp treats the positions as vectors from the world origin, so
        /// the path changes direction and length along an arc rather than following a straight
        /// line.
        /// </summary>
        private Vector3 GetTweenPosition(float tweenTime)
        {
            float posTime = 0.0f;
            switch(positionChangeMethod)
            {
                // NONE skips the curve and puts the object on the target for the whole move.
                case TweenType.NONE:
                    return newPos;
                case TweenType.LINEAR:
                    posTime = tweenLinear.TweenValue(tweenTime);
                    break;
                case TweenType.EXPONENTIAL:
                    posTime = tweenExponential.TweenValue(tweenTime);
                    break;
                case TweenType.SIGMOID:
                    posTime = tweenSigmoid.TweenValue(tweenTime);
                    break;
                // An unlisted method leaves posTime at 0, which keeps the object at oldPos.
                default:
                    break;
            }

            return Vector3.Slerp(oldPos, newPos, posTime);
        }

        private void SetTimer()
        {
            moveTimeCurrent = 0.0f;
            moveDelayTimeCurrent = 0.0f;
        }

        private void SetPosition(Vector3 pos)
        {
            positionObject.transform.position = pos;
            // Keeping oldPos in step means a later tween starts from this position.
            oldPos = pos;
        }

        protected override void Setup()
        {
            // When no target is assigned, the component's own GameObject is used.
            if (positionObject == null)
            {
                positionObject = gameObject;
                if (positionObject == null)
                {
                    ErrorInformer.AddErrorWithTrace($"{nameof(DisplayLayoutElementRotate)}- No rotation element found, disabling gameObject");
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
