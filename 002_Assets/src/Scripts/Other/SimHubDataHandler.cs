/*
 * Shares a memory-mapped file with another process. Start sizes the offset and pointer arrays,
 * calls OpenMemoryMappedFileAndGetPointers and starts two coroutines, while
 * GetPointerAndBufferOffsets records each buffer's byte offset and raw pointer in the
 * SimHubMmfMeta layout. While the file is open, one coroutine rereads the shared struct each
 * presence-check period; the other, after every frame, runs queued end-of-frame actions, clears
 * per-frame flags and writes RaceHubIsReading false. Display and flag pointers alternate between
 * two buffers by the parity of FrameCount. Static setters change RaceHubData in the cached struct,
 * write it to offset 0 and reread the whole struct.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo;
using ServicesAndManagers;
using UnityEngine;

public partial class SimHubDataHandler : SingletonMonoBehaviour<SimHubDataHandler>
{
    private const int Version = 2;

    private const int DisplayResolutionX = 800;
    private const int DisplayResolutionY = 480;
    private const int RevLedCount = 15;
    private const int FlagLedCount = 6;

    /// <summary>
    /// 800 × 480 pixels at 4 bytes each is 1,536,000 bytes; the LED buffers also use 4 bytes per
    /// LED, 60 bytes for 15 rev LEDs and 24 for 6 flag LEDs.
    /// </summary>
    public const int BufferSizeDisplay = (DisplayResolutionX * DisplayResolutionY) * 4 * sizeof(byte);
    public const int BufferSizeRevLed = (RevLedCount) * 4;
    public const int BufferSizeFlagLed = (FlagLedCount) * 4;

    [SerializeField] private string mmfName = "RaceHubXSimHub";
    [SerializeField] private float simHubPresenceCheckWaitTimeSeconds = 1.0f;

    [SerializeField] private bool useDisplayData;
    [SerializeField] private bool testDisplayBuffer;

    private WaitForSecondsRealtime _simHubPresenceWaitForSecondsRealtime;

    /// <summary>
    /// Base address of the mapped view, acquired in GetPointerAndBufferOffsets and released in
    /// CloseMmf.
    /// </summary>
    private unsafe byte* pointer = null;
    private SimHubMmfMeta _simHubMmfData;

    private SimHubMmfDataNoBuffer _raceHubMmfData;

    private MemoryMappedFile _mmf;
    private MemoryMappedViewAccessor accessor = null;
    private MemoryMappedViewStream ViewStr;

    private IntPtr ptrToMmfBuffer;
    /// <summary>
    /// Both arrays are indexed by the integer value of MmfBufferIndexType and sized to its member
    /// count in Start.
    /// </summary>
    private int[] memoryMappedFileBufferOffsets;
    private IntPtr[] memoryMappedFileBufferPtrs;

    int OffsetToBufferSelect;

    int OffsetToSimHubPresent;

    private bool readDataThisFrame;

    public static bool MemoryMappedFileOpen { get; private set; }
    public static bool UseDisplayData => Instance.useDisplayData;

    /// <summary>
    /// Reads the cached struct, so the value is only as fresh as the last read, from either the
    /// periodic check or a write with readback.
    /// </summary>
    public static bool SimHubPresent => Instance._raceHubMmfData.SimHubPresent;

    private static byte[] DisplayLedBuffer = new byte[BufferSizeDisplay];
    private static byte[] RevLedBuffer = new byte[BufferSizeRevLed];
    private static byte[] FlagLedBuffer = new byte[BufferSizeFlagLed];


    private readonly WaitForEndOfFrame _waitForEndOfFrame = new();

    public static readonly List<Action> OnCloseActions = new();
    private static readonly List<Action> EndOfFrameActions = new();

    public Color testColor;

    //True at START OF FRAME
    private static bool _frameUpdated;

    private uint _frameCountLast;
    private bool _bufferSelect;

    public static bool FrameUpdated
    {
        get => _frameUpdated;
    }

    void Start()
    {
        MemoryMappedFileOpen = false;

        // The arrays must exist before the pointers are fetched, since the offset loop writes into
        // them.
        var numberOfBuffers = Enum.GetValues(typeof(MmfBufferIndexType)).Length;

        memoryMappedFileBufferOffsets = new int[numberOfBuffers];
        memoryMappedFileBufferPtrs = new IntPtr[numberOfBuffers];
        OpenMemoryMappedFileAndGetPointers();

        _simHubPresenceWaitForSecondsRealtime =
            new WaitForSecondsRealtime(simHubPresenceCheckWaitTimeSeconds);
        StartCoroutine(CO_PeriodicSimHubPresenceCheck());
        StartCoroutine(CO_EndOfFrameFieldReset());

        GlobalDeviceManager.MediatorDeviceChangedEvent += OnMediatorSteeringWheelChanged;

        var wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();

        // Publishes a wheel that is already connected; later connects and disconnects arrive
        // through OnMediatorSteeringWheelChanged.
        if (wheel != null)
            SetWheelInfo(wheel.GetSteeringWheelIdentifier(), wheel.LedCountUsedRev, wheel.LedCountUsedFlag);
    }

    void Update()
    {
        // Test path: paints the buffer with testColor as three planes of 512,000 bytes (red,
        // green, then blue), which together fill the 1,536,000-byte display buffer, then writes it
        // at the offset stored for buffer index 0.
        if (!testDisplayBuffer) return;

        Color32 col = testColor;
        
        Array.Fill(_simHubMmfData.DisplayBuffer1, col.r, 0, 512_000);
        Array.Fill(_simHubMmfData.DisplayBuffer1, col.g, 512_000, 512_000);
        Array.Fill(_simHubMmfData.DisplayBuffer1, col.b, 1024_000, 512_000);
        
        accessor.WriteArray(memoryMappedFileBufferOffsets[0], _simHubMmfData.DisplayBuffer1, 0, BufferSizeDisplay);
    }


    private void OnMediatorSteeringWheelChanged(object sender, DeviceChangedEventArgs args)
    {
        if (args.deviceIdentifier.DeviceType != SimDeviceType.SteeringWheel) return;

        if (args.eventType == DeviceChangedEventType.Added)
        {
            if (args.deviceIdentifier is RenroTorSteeringWheelIdentifier steeringWheelIdentifier)
            {
                var wheel =
                    (RenroTorSteeringWheel)GlobalDeviceManager.ConnectedMelteNo[args.deviceId];
                SetWheelInfo(steeringWheelIdentifier, wheel.LedCountUsedRev, wheel.LedCountUsedFlag);
            }
        }
        else if (args.eventType == DeviceChangedEventType.Removed)
        {
            // On removal, a default identifier with the full 15 rev and 6 flag LED counts is
            // published in place of the removed wheel.
            SetWheelInfo(
                new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.None,
                    SimDeviceManufacturer.Calvelin,
                    SimDeviceWheelType.Formula, false, RenroTorWheelHardwareId.Default), RevLedCount, FlagLedCount);
        }
    }

    public static void AddEndOfFrameAction(Action action)
    {
        // Null is ignored; the same action may be added more than once, and Remove drops only its
        // first occurrence.
        if (action == null) return;
        EndOfFrameActions.Add(action);
    }

    public static void RemoveEndOfFrameAction(Action action)
    {
        if (action == null) return;
        EndOfFrameActions.Remove(action);
    }

    /// <summary>
    /// Writes the RaceHub-Struct to the memory mapped file
    /// </summary>
    void WriteRaceMmfData(bool readback = false)
    {
        if (accessor == null) return;
        if (!accessor.CanWrite) return;

        // Only the RaceHubData part is written, at offset 0, so it occupies the start of the
        // shared layout and the rest of the mapped struct is left as it is.
        accessor?.Write(0, ref _raceHubMmfData.RaceHubData);

        if (readback)
            ReadRaceHubMmfData();
    }

    /// <summary>
    /// Reads the RaceHub-Struct from the memory mapped file
    /// </summary>
    void ReadRaceHubMmfData()
    {
        if (accessor == null) return;
        if (!accessor.CanRead) return;

        // Reads the whole struct at offset 0, refreshing RaceHubData together with FrameCount and
        // SimHubPresent.
        accessor?.Read(0, out _raceHubMmfData);
        readDataThisFrame = true;

        //now check the frame count to see if it matches the last frame count
        if (_raceHubMmfData.FrameCount != _frameCountLast)
        {
            // Stays true until the end-of-frame coroutine clears it.
            _frameUpdated = true;
            _frameCountLast = _raceHubMmfData.FrameCount;
            // An odd frame count selects buffer 2 and an even one buffer 1; e.g. FrameCount 7
            // selects DisplayBuffer2 and FlagLedBuffer2.
            _bufferSelect = (_frameCountLast & 1) == 1;
        }
    }

    private IEnumerator CO_PeriodicSimHubPresenceCheck()
    {
        while (Application.isPlaying)
        {
            //no need to check if MMF wasn't open in the first place
            if (!MemoryMappedFileOpen)
                yield break;

            GetSimHubPresent();

            // WaitForSecondsRealtime ignores Time.timeScale, so the checks go on while the game is
            // paused.
            yield return _simHubPresenceWaitForSecondsRealtime;
        }
    }

    private IEnumerator CO_EndOfFrameFieldReset()
    {
        while (Application.isPlaying)
        {
            // Resumes after the frame is rendered, so flags set during the frame stay visible to
            // all Update and render code of that frame.
            yield return _waitForEndOfFrame;

            if (!MemoryMappedFileOpen)
                yield break;

            ActionUtil.RunActionList(EndOfFrameActions);
            readDataThisFrame = false;
            _frameUpdated = false;
            // Writing RaceHubIsReading false with readback also refreshes the cached struct once
            // per frame.
            UnsetReadingState();
        }
    }

    void CloseMmf()
    {
        MemoryMappedFileOpen = false;

        // Each action is removed before it runs, so each queued action runs once, and actions
        // added while draining also run.
        while (OnCloseActions.Count > 0)
        {
            var action = OnCloseActions[0];
            OnCloseActions.Remove(action);

            action?.Invoke();
        }

        // Releases the pointer acquired in GetPointerAndBufferOffsets before the accessor, stream
        // and file are disposed.
        accessor?.SafeMemoryMappedViewHandle?.ReleasePointer();

        accessor?.Dispose();
        ViewStr?.Dispose();
        _mmf?.Dispose();
    }

    unsafe void GetPointerAndBufferOffsets()
    {
        accessor = _mmf?.CreateViewAccessor();
        accessor?.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
        ViewStr = _mmf?.CreateViewStream();

        ptrToMmfBuffer = new IntPtr(pointer);
        var buffers = Enum.GetValues(typeof(MmfBufferIndexType));

        foreach (MmfBufferIndexType bufferType in buffers)
        {
            int index = (int)bufferType;
            // Marshal.OffsetOf takes the enum member's name as a field name, so each
            // MmfBufferIndexType member must match a field of SimHubMmfMeta or the call throws
            // ArgumentException; the pointer is the view's base address plus that offset.
            memoryMappedFileBufferOffsets[index] = (int)Marshal.OffsetOf(typeof(SimHubMmfMeta), bufferType.ToString());
            memoryMappedFileBufferPtrs[index] = Instance.ptrToMmfBuffer + memoryMappedFileBufferOffsets[index];
        }
        
        // Holds the offset of FrameCount, whose parity selects the buffer.
        OffsetToBufferSelect = (int)Marshal.OffsetOf(typeof(SimHubMmfMeta), nameof(SimHubMmfMeta.FrameCount));
        OffsetToSimHubPresent = (int)Marshal.OffsetOf(typeof(SimHubMmfMeta), nameof(SimHubMmfMeta.SimHubPresent));
    }

    public static void GetBufferSelect()
    {
        Instance.ReadRaceHubMmfData();
    }

    private static void GetSimHubPresent()
    {
        Instance.ReadRaceHubMmfData();
    }
    
    public static IntPtr GetPointerToDisplayData(bool setReadingState)
    {
        // Callers get IntPtr.Zero when the file is closed or display data is off, and must check
        // for it.
        if (!MemoryMappedFileOpen || !UseDisplayData)
            return IntPtr.Zero;
        
        // Reading is flagged before the struct is reread, so the buffer select is taken after the
        // flag is written.
        if (setReadingState)
        {
            SetReadingState();
            GetBufferSelect();
        }
        
        if (Instance._bufferSelect)
            return Instance.memoryMappedFileBufferPtrs[(int)MmfBufferIndexType.DisplayBuffer2];

        return Instance.memoryMappedFileBufferPtrs[(int)MmfBufferIndexType.DisplayBuffer1];
    }

    public static IntPtr GetPointerToRevData(bool setReadingState)
    {
        if (!MemoryMappedFileOpen)
            return IntPtr.Zero;

        if (setReadingState)
        {
            SetReadingState();
            GetBufferSelect();
        }

        // Rev data always comes from RevLedBuffer1, whatever the buffer select.
        return Instance.memoryMappedFileBufferPtrs[(int)MmfBufferIndexType.RevLedBuffer1];
    }

    public static IntPtr GetPointerToFlagData(bool setReadingState)
    {
        if (!MemoryMappedFileOpen)
            return IntPtr.Zero;

        if (setReadingState)
        {
            SetReadingState();
            GetBufferSelect();
        }
        
        if (Instance._bufferSelect)
            return Instance.memoryMappedFileBufferPtrs[(int)MmfBufferIndexType.FlagLedBuffer2];

        return Instance.memoryMappedFileBufferPtrs[(int)MmfBufferIndexType.FlagLedBuffer1];
    }

    public static void SetReadingState()
    {
        if (!MemoryMappedFileOpen)
            return;

        Instance._raceHubMmfData.RaceHubData.RaceHubIsReading = true;
        Instance.WriteRaceMmfData(true);
    }

    public static void UnsetReadingState()
    {
        if (!MemoryMappedFileOpen)
            return;

        Instance._raceHubMmfData.RaceHubData.RaceHubIsReading = false;
        Instance.WriteRaceMmfData(true);
    }

    public static void SetDisplayDataUsageState(bool state)
    {
        if (!MemoryMappedFileOpen)
            return;

        // When the file is closed the call returns before useDisplayData changes, so the local
        // setting stays as it was.
        Instance.useDisplayData = state;
        Instance._raceHubMmfData.RaceHubData.DataInUseDisplay = UseDisplayData;
        Instance.WriteRaceMmfData(true);
    }

    public static void SetLedDataUsageState(bool state)
    {
        if (!MemoryMappedFileOpen)
            return;

        Instance._raceHubMmfData.RaceHubData.DataInUseLeds = state;
        Instance.WriteRaceMmfData(true);
    }

    public static void SetWheelInfo(RenroTorSteeringWheelIdentifier steeringWheelIdentifier, int revLedCount,
        int flagLedCount)
    {
        if (steeringWheelIdentifier == null)
            return;

        if (!MemoryMappedFileOpen)
            return;

        // The identifier is converted to its SteeringWheelIdentifierMmf form before it is stored
        // in the shared struct.
        Instance._raceHubMmfData.RaceHubData.SteeringWheelIdentifier = new SteeringWheelIdentifierMmf(
            steeringWheelIdentifier);
        Instance._raceHubMmfData.RaceHubData.RevLedCount = revLedCount;
        Instance._raceHubMmfData.RaceHubData.FlagLedCount = flagLedCount;
        Instance.WriteRaceMmfData(true);
    }
}
