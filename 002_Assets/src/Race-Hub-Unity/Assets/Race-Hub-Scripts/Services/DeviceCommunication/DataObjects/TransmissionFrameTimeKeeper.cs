/*
 * Paces repeated device transmissions against a target frame rate. The caller sets the rate and
 * the packet count, restarts the stopwatches around each transmission, and records each
 * transmission's total time with SetTransmissionTimeTotal. The sleep-time methods then feed that
 * last total into a ring buffer of recent totals. From it they derive an average and an overrun
 * correction, which shorten or offset the wait before the next transmission. Per-packet timestamps
 * collected during a sequence are turned into per-packet durations when the totals are logged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Mediators.Display;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
    [Serializable]
    public class TransmissionFrameTimeKeeper
    {
        /// <summary>
        /// Measures a whole transmission from RestartStopwatchTotalTime; it feeds both the recorded
        /// last total and the sleep calculation.
        /// </summary>
        private readonly Stopwatch _stopwatchTotal = new Stopwatch();
        private Stopwatch _stopwatchSequence = new Stopwatch();
        private Stopwatch _stopwatchSequenceTransmissionTimes = new Stopwatch();

        /// <summary>
        /// A ring buffer holding one slot per frame of the target rate; it exists only after
        /// SetFrameTimeTargetAndBufferSize, which must run before any sleep query.
        /// </summary>
        private long[] _previousTransmissionTimes;
        private float _frameTimeTarget = 33.33f;

        private double _averageTransmissionTimes;
        private int _frameRateTarget = 30;

        private double _transmissionTimeDifference;
        private int _previousTransmissionTimesIndex;

        private long _transmissionTimeLast;

        private DateTime _timeLastDisplayTransmissionStart = DateTime.Now;

        private DateTime _timeLastDisplayTransmissionEnd = DateTime.Now;

        private TimeSpan _timeSpanLastDisplayTransmissionEnd = TimeSpan.Zero;

        /// <summary>
        /// Maximum time per frame that the transmission should take - calculated by subtracting an acceptable percentage from the frame time target
        /// </summary>
        private float _safeTotalTransmissionTime;

        private int _packetsPerTransmission = 1;

        private long _timeToFrameTimeTarget;

        private int[] _waitTimes;

        private long[] _totalTimesAtEachPacketAfterTransmission;
        private long[] _transmissionTimesForEachPacket;
        private long[] _totalTimesForEachPacket;

        private int _totalWaitTime;
        private long _totalElapsedTransmissionTime;

        /// <summary>
        /// Starts at uint.MaxValue so that the first frame count passed in always differs from it.
        /// </summary>
        private uint _lastFrameCount = uint.MaxValue;

        public void RestartStopwatchTotalTime()
        {
            _stopwatchTotal.Restart();
        }

        public void RestartStopwatchForTransmissionSequence()
        {
            _stopwatchSequence.Restart();
        }
        public void RestartStopwatchForPacketTransmission()
        {
            _stopwatchSequenceTransmissionTimes.Restart();
        }

        /// <summary>
        /// For example, 50 fps gives a 20 ms frame and, after taking 90% and truncating to whole
        /// milliseconds, an 18 ms safe budget.
        /// </summary>
        public void SetFrameTimeTargetAndBufferSize(int frameRate, int packetsPerTransmission)
        {
            _frameRateTarget = frameRate;
            _frameTimeTarget = 1000f / _frameRateTarget;
            _safeTotalTransmissionTime = (long)(_frameTimeTarget * .9f);

            // Every history slot starts at the safe budget, so the first averages equal that
            // budget rather than zero.
            _previousTransmissionTimes = Enumerable.Repeat((long)_safeTotalTransmissionTime, _frameRateTarget).ToArray();

            _averageTransmissionTimes = 0;
            _transmissionTimeDifference = 0;
            _previousTransmissionTimesIndex = 0;
            _transmissionTimeLast = 0;
            
            _packetsPerTransmission = packetsPerTransmission;
            // The per-packet arrays are sized to the packet count, and any index passed to the
            // setters must be below it.
            _waitTimes = new int[packetsPerTransmission];
            _totalTimesAtEachPacketAfterTransmission = new long[packetsPerTransmission];
            _transmissionTimesForEachPacket = new long[packetsPerTransmission];
            _totalTimesForEachPacket = new long[packetsPerTransmission];
        }

        public long GetSleepTimeUntilNextTransmissionStart()
        {
            UpdateTransmissionTimeAverage();

            // The overrun of the last transmission is added to the real elapsed time, so a slow
            // transmission shortens the next sleep.
            var totalTimeElapsedThisFrame = _stopwatchTotal.ElapsedMilliseconds + _transmissionTimeDifference;

            if (totalTimeElapsedThisFrame < _frameTimeTarget)
            {
                // With a 20 ms target, 12 ms elapsed and a 3 ms overrun, the result is 5 ms; once
                // the sum reaches the target, no sleep is returned.
                _timeToFrameTimeTarget = (long)Math.Clamp(_frameTimeTarget - totalTimeElapsedThisFrame, 0, _frameTimeTarget);
            }
            else
            {
                _timeToFrameTimeTarget = 0;
            }

            return _timeToFrameTimeTarget;
        }

        /// <summary>
        /// Each call stores at most one sample, so calling both sleep methods in one frame advances
        /// the buffer twice.
        /// </summary>
        private void UpdateTransmissionTimeAverage()
        {
            // The overrun is measured against the average from the previous call, before that
            // average is recomputed below, and is clamped to zero when the last total came in
            // under it.
            _transmissionTimeDifference = Math.Clamp(_transmissionTimeLast - _averageTransmissionTimes, 0, double.MaxValue);
            _averageTransmissionTimes = _previousTransmissionTimes.Average();

            // Outliers are left out of the history unless the slot is empty. With an average of 18
            // ms, a total of 40 ms (overrun 22, under 27) is stored, while 50 ms (overrun 32) is
            // skipped and the index stays put.
            if (_previousTransmissionTimes[_previousTransmissionTimesIndex] == 0 || 
            _transmissionTimeDifference < _averageTransmissionTimes * 1.5f)
            {
                _previousTransmissionTimes[_previousTransmissionTimesIndex] = _transmissionTimeLast;

                _previousTransmissionTimesIndex++;

                if (_previousTransmissionTimesIndex >= _previousTransmissionTimes.Length)
                    _previousTransmissionTimesIndex = 0;
            }
        }

        public long GetSleepTimeWithDateTimes(uint timeSinceBufferSwap, uint frameCount)
        {
            var frameTimeTarget = _frameTimeTarget;
            // The time since the buffer swap is reduced to a position within the current frame and
            // truncated to whole milliseconds.
            var timeCurrent = (uint)(timeSinceBufferSwap % frameTimeTarget);

            UpdateTransmissionTimeAverage();

            var dateTimeDisplayTransmissionShouldStart = MediatorDisplayMaster.TimeLastImageProcessed + TimeSpan.FromMilliseconds(_frameTimeTarget);
            var dateTimeNow = DateTime.Now;

            var timeUntilTransmissionStart = Mathf.Abs((float)(dateTimeDisplayTransmissionShouldStart - dateTimeNow).TotalMilliseconds) % _frameTimeTarget;

            // This is the time left in the current frame; for example, 47 ms since the swap with a
            // 20 ms target gives position 7 and 13 ms remaining.
            var sleepTimeMs = frameTimeTarget - (timeCurrent % frameTimeTarget);

            // Adds a margin of 5% of the frame time to the average transmission time.
            var averageMsErrorMargin = _averageTransmissionTimes + (_frameTimeTarget * .05f);
            if (!frameCount.Equals(_lastFrameCount))
            {
                _lastFrameCount = frameCount;
            }

            // Half the frame time not used by an average transmission is added as a centering
            // offset. With a 20 ms target and a 10 ms average the margin is 11, the offset is 4.5,
            // and 13 + 4.5 returns 17. If the average exceeds 95% of the target, the offset is
            // negative.
            var transmissionOffset = (frameTimeTarget - averageMsErrorMargin) / 2;
            var additionalWait = sleepTimeMs + transmissionOffset;

            _ = additionalWait / _frameTimeTarget;

            return (long)additionalWait;
        }

        public void SetTransmissionTimeTotal()
        {
            // The stopwatch's elapsed time becomes the sample that the next sleep query adds to
            // the history.
            _transmissionTimeLast = _stopwatchTotal.ElapsedMilliseconds;
        }

        public void SetTransmissionTimeForPacket(long time, int index)
        {
            _transmissionTimesForEachPacket[index] = time;
        }

        public void SetTotalTimeAfterPacketTransmission(long time, int index)
        {
            _totalTimesAtEachPacketAfterTransmission[index] = time;
        }

        public void SetTransmissionTimeStart(DateTime time)
        {
            _timeLastDisplayTransmissionStart = time;
        }

        public void SetTransmissionTimeEnd(DateTime time)
        {
            _timeLastDisplayTransmissionEnd = time;
            // The span is measured from the most recent start, so SetTransmissionTimeStart must be
            // called before the matching end.
            _timeSpanLastDisplayTransmissionEnd = this._timeLastDisplayTransmissionEnd - this._timeLastDisplayTransmissionStart;
        }

        /// <summary>
        /// Spreads the time left in the safe budget evenly over the packets still to send, minus 1
        /// ms.
        /// </summary>
        private int GetWaitTimeUntilNextPacket(int index)
        {
            var xRemainingPackets = _packetsPerTransmission - index;
            var yRemainingTimeNow = _safeTotalTransmissionTime - _stopwatchSequence.ElapsedMilliseconds;

            if (yRemainingTimeNow == 0)
                return 0;

            // With an 18 ms budget, 6 ms elapsed and index 2 of 4 packets, 12 / 2 - 1 gives 5 ms;
            // an overrun budget clamps to 0.
            return (int)Math.Clamp((int)(yRemainingTimeNow / xRemainingPackets) - 1, 0, _safeTotalTransmissionTime);
        }

        public void CalculateAndLogTotalTransmissionTimes(string prefix = "")
        {
            // The stored values are cumulative times, so successive differences give each packet's
            // own time; for example, [4, 9, 15] becomes [4, 5, 6].
            _totalTimesForEachPacket[0] = _totalTimesAtEachPacketAfterTransmission[0];
            for (var i = 1; i < _packetsPerTransmission; i++)
            {
                _totalTimesForEachPacket[i] = _totalTimesAtEachPacketAfterTransmission[i] - _totalTimesAtEachPacketAfterTransmission[i - 1];
            }

            _totalElapsedTransmissionTime = _stopwatchSequence.ElapsedMilliseconds;
            // The log shows the last computed sleep, the summed per-packet waits and the last
            // recorded total.
            _totalWaitTime = _waitTimes.Sum();

            ErrorInformer.AddMessage(
                $"{prefix} | Wait Time Before Transmit: {_timeToFrameTimeTarget} Total Wait Time: {_totalWaitTime} | Total Time: {_transmissionTimeLast}");
        }
    }

}
