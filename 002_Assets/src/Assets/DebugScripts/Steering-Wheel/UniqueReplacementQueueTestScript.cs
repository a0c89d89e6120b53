/*
 * Runs inspector-triggered tests against the first steering wheel's DeviceUsbCommunicatorHidV2
 * queues. Ticking runFunctionalityTest or runDelayTest runs that test once on the next Update and
 * clears the flag. The functionality test pushes entries under two UniqueReplacementQueueCommand
 * keys, some from background tasks, and each callback logs through ErrorInformer, so the log shows
 * which entries actually ran. The delay test places a blocking sleep in the regular queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.DeviceCommunication;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Time = UnityEngine.Time;

namespace DebugScripts.Steering_Wheel
{
    using UnityEngine;
    public class UniqueReplacementQueueTestScript : MonoBehaviour
    {
        private RenroTorSteeringWheel _steeringWheel;

        /// <summary>
        /// Milliseconds the delay test's queued action blocks; the default is 3000.
        /// </summary>
        public int delayTestSleepTime = 3000;
        public bool runFunctionalityTest;
        public bool runDelayTest;

        private DeviceUsbCommunicatorHidV2 daoExtended;
        private void TestDelayInRegularQueue()
        {
            List<RenroTorSteeringWheel> renroTorSteeringWheels =
                GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            _steeringWheel = renroTorSteeringWheels.Count > 0 ? renroTorSteeringWheels[0] : null;

            if (_steeringWheel == null)
            {
                return;
            }

            daoExtended = _steeringWheel.DeviceCommunicator;

            // Thread.Sleep blocks whichever thread runs this queue item for the full delay.
            daoExtended.AddToQueue(() => { 
                Thread.Sleep(delayTestSleepTime);
            });
        }
        
        private void Update()
        {
            if (runFunctionalityTest)
            {
                runFunctionalityTest = false;
                TestUniqueReplacementQueue();
            }

            if (runDelayTest)
            {
                runDelayTest = false;
                TestDelayInRegularQueue();
            }
        }
        
        private void TestUniqueReplacementQueue()
        {
            List<RenroTorSteeringWheel> renroTorSteeringWheels =
                GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

            _steeringWheel = renroTorSteeringWheels.Count > 0 ? renroTorSteeringWheels[0] : null;

            if (_steeringWheel == null)
            {
                return;
            }

            daoExtended = _steeringWheel.DeviceCommunicator;

            // The same command and callback are queued twice in a row.
            daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBufferFlag, TestMethodNoArgs);
            daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBufferFlag, TestMethodNoArgs);
            
            AddToQueueWithData(15969);
            AddToQueueWithData(9549);
            AddToQueueWithData(10000);
            AddToQueueWithData(5000);

            // Ten tasks each sleep 0–4 ms (Random.Range with int bounds excludes the upper one)
            // and then queue their own index; i1 copies i so each task sends its own value, and
            // rnd is drawn before Task.Run on the calling thread.
            for (ushort i = 0; i < 10; i++)
            {
                int rnd = Random.Range(0, 5);
                var i1 = i;
                Task.Run((() =>
                {
                    Thread.Sleep(rnd);
                    AddToQueueWithData(i1);
                }));
            }


            Task.Run((() =>
            {
                for (var i = 0; i < 10; i++)
                {
                    Thread.Sleep(1); 
                }
            }));
        }
        
        private void TestMethodNoArgs()
        {
            ErrorInformer.AddErrorMessage("Test method no args");
        }
        
        /// <summary>
        /// Every data entry uses the SetRpm key; the lambda captures data so the callback logs the
        /// value it was queued with.
        /// </summary>
        private void AddToQueueWithData(ushort data)
        {
            daoExtended.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetRpm, () => TestMethodWithArgs(data));


        }
        
        private void TestMethodWithArgs(ushort data)
        {
            ErrorInformer.AddErrorMessage(($"Test method with data: {data}"));
        }
    }
}
