/*
 * A pooled USB result that holds a status and a byte buffer of fixed size. It remembers the pool
 * that made it, and ReturnToPool hands it back to that pool. When that pool is resettable, Reset
 * runs on return: the status goes back to ErrorUnknown and the buffer is zeroed, keeping its
 * length.
 */
using System;
using Race_Hub_Scripts.Services.DeviceCommunication;
using RaceHub.Scripts.Patterns;
using RaceHub.Scripts.Patterns.ObjectPools;
using UnityEngine;

namespace RaceHub.ScriptsBackend.Services.DeviceCommunication.DataObjects
{
    public class UsbCommunicationResult : IPoolObject, IDisposable, IResettableObject
    {
        private readonly ObjectPoolBase _owner;
        public CommunicationResult CommunicationResult { get; set; } = CommunicationResult.ErrorUnknown;

        public UsbCommunicationResult(ObjectPoolBase owner, int bufferSize)
        {
            _owner = owner;
            Data = new byte[bufferSize];
        }

        public byte[] Data { get; set; }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public void ReturnToPool()
        {
            _owner.Return(this);
        }

        public void Reset()
        {
            CommunicationResult = CommunicationResult.ErrorUnknown;
            Array.Clear(Data, 0, Data.Length);
        }

        public static implicit operator bool(UsbCommunicationResult usbCommunicationResult)
        {
            // A null result converts to false, because the null-conditional yields null, which is
            // not Success.
            return usbCommunicationResult?.CommunicationResult == CommunicationResult.Success;
        }
    }
}
