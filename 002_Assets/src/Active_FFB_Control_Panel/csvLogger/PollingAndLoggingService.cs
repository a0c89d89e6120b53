/*
 * Records pedal input from the current pedal device into CSV files in a timestamped folder.
 * StartStopLogging toggles logging. StartLogging snapshots calibration, deadzone and
 * response-curve settings through GetDeviceReference and starts a BackgroundWorker. The InputValue
 * handlers and the worker loop then append rows to two pairs of buffers. When a buffer reaches
 * about linesPerFile rows it is written as a numbered file, with a header built from the snapshot,
 * while the other buffer of its pair takes new rows; stopping flushes whatever is left. A shared
 * isWriting2File flag allows one write at a time, and a change to the device's settings ends
 * logging.
 */
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services;

public class PollingAndLoggingService : MonoBehaviour
{
    /// <summary>
    /// Latest readings for throttle, brake and clutch, indexed 0 to 2 to match axeNames; every pass
    /// of the worker loop overwrites them.
    /// </summary>
    PedalInputHolder[]       pedalInputHolders      = new PedalInputHolder[3];
    RenroTorPedal           _pedalInvicta;
    public static Text       textObject;
    enum Mode                { Off, EventDriven, Polling }
    /// <summary>
    /// Mode that StartLogging switches to; if it is Off, StartLogging returns without starting
    /// anything.
    /// </summary>
    Mode                     modeUsed               = Mode.EventDriven;
    /// <summary>
    /// Row count that triggers a file write; each CSV file holds one buffer, so roughly this many
    /// data rows.
    /// </summary>
    int                      linesPerFile           = 20000;
    /// <summary>
    /// cultureArr, seperatorArr and decimalArr are picked together by idxCulture: 0 gives en-GB
    /// with ',' and '.', and 1 gives da-DK with ';' and ','.
    /// </summary>
    CultureInfo[]            cultureArr             = { CultureInfo.CreateSpecificCulture("en-GB"), CultureInfo.CreateSpecificCulture("da-DK") };
    string[]                 seperatorArr           = { ",", ";" };
    string[]                 decimalArr             = { ".", "," };
    /// <summary>
    /// With 1, files use ';' between fields and ',' before fractions, matching da-DK number
    /// formatting.
    /// </summary>
    int                      idxCulture             = 1;
    int                      axeNumber              = 3;
    string[]                 axeNames               = { "Throttle", "Brake", "Clutch" };
    string[]                 axeNamesShort          = { "_(X)", "_(Y)", "_(Z)" };
    List<PollItem>[]         csvPollArray           = { new List<PollItem>(), new List<PollItem>() }; //0 and 1, 2 arrays to jungle with, when on is writing, the othe recieves new data //Polling is Async
    List<CSV_Event>[]        csvEventsArray         = { new List<CSV_Event>(), new List<CSV_Event>() }; //0 and 1, 2 arrays to jungle with, when on is writing, the othe recieves new data. //Polling is Async
    int                      brake                  = 1;
    int                      clutch                 = 2;
    /// <summary>
    /// Per-axis limits copied from the device by GetDeviceReference. The WithDeadzone pair is the
    /// calibrated range shrunk by the deadzones, and the input handlers use it to map strength back
    /// to a sensor value.
    /// </summary>
    int[]                    anCalWithDeadzoneMax   = new int[3];
    int[]                    anCalWithDeadzoneMin   = new int[3];
    int[]                    anCalMax               = new int[3];
    int[]                    anCalMin               = new int[3];
    int[]                    deadzoneMax            = new int[3];
    int[]                    deadzoneMin            = new int[3];
    string                   firmWareString         = "Unknown";

    /// <summary>
    /// One worker-loop sample: the raw sensor value per axis, plus either the response-curve value
    /// or the gamepad value, chosen per axis in the worker loop.
    /// </summary>
    struct PollItem
    {
        public DateTime     dateTime;
        public int[]        sensorValue;
        public int[]        winValue;
    }

    /// <summary>
    /// One input callback. axe is 0, 1 or 2; value is strength scaled to 0–65535; winPercent is
    /// strength in percent; percent is the mapped sensor value as a percent of 65535.
    /// </summary>
    struct CSV_Event
    {
        public DateTime     dateTime;
        public int          axe;
        public int          value;
        public float        percent;
        public float        winPercent;
    }

    /// <summary>
    /// Runs the sampling loop off the main thread. Start wires its handlers, and RunWorkerAsync
    /// throws if the worker is busy, which is why each start is guarded by IsBusy.
    /// </summary>
    BackgroundWorker backgroundWorkerPolling = new BackgroundWorker();
    AnalogSettings   analogSettings;
    /// <summary>
    /// True while the UI wants live readings; the start coroutine stops retrying once this is
    /// cleared.
    /// </summary>
    bool             isUpdatingUI;
    /// <summary>
    /// Starts as Off, the enum's first member. StartLogging sets it to modeUsed and StopLogging
    /// sets it back to Off; the worker loop, the flush methods and the input handlers all read it
    /// to decide what to do.
    /// </summary>
    Mode             currMode;
    /// <summary>
    /// Keeps OnPropertyChanged from being added to the pedal's event more than once.
    /// </summary>
    bool             isSignedUpForEvent;
    string           savingDir;          //Saving directroy
    string           savingName;
    int              incrementNumber;    //Incrementor to keep track of CSV files

    /// <summary>
    /// Set while a CSV write runs. It is volatile because several callers read it, and the waits in
    /// RunWorkerCompleted and StopLogging poll it.
    /// </summary>
    volatile bool    isWriting2File = false;
    /// <summary>
    /// Guards only the test-and-set of isWriting2File, so two writers can't both claim the flag;
    /// the write itself runs outside the lock.
    /// </summary>
    readonly object  writeLock      = new object();
    /// <summary>
    /// The add index names the buffer that takes new rows, and the write index names the buffer the
    /// next flush writes. A flush first moves the add index to the other buffer and afterwards
    /// flips the write index, so both indices end on the same buffer again.
    /// </summary>
    int              currentPollAddIndex    = 0; //Indices for the poll buffers, kept apart from the event buffers
    int              currentPollWriteIndex  = 0;
    int              currentAddIndex     = 0; //0 and 1, 2 arrays to jungle with, when on is writing, the othe recieves new data //Polling is Async
    int              currentWriteIndex   = 0; //0 and 1, 2 arrays to jungle with, when on is writing, the othe recieves new data //Pedal Events are async

    /// <summary>
    /// throttle, brake and clutch hold the axis indices 0, 1 and 2 used by the input handlers.
    /// </summary>
    int              throttle = 0;
    /// <summary>
    /// Response-curve points per axis, copied by GetDeviceReference, or null when that axis has no
    /// active curve; the header prints "Off" for null.
    /// </summary>
    ushort[]         pedalMapX;
    ushort[]         pedalMapY;
    ushort[]         pedalMapZ;

    public int             pollingWaitTimeMs;
    public TMP_InputField  inputField;

    void Start()
    {
        backgroundWorkerPolling.WorkerSupportsCancellation = true;
        backgroundWorkerPolling.DoWork += backgroundWorkerPolling_DoWork;
        backgroundWorkerPolling.RunWorkerCompleted += backgroundWorkerPolling_RunWorkerCompleted;

        // Default delay in milliseconds between worker samples; OnWaitTimeEdit can change it.
        pollingWaitTimeMs       = 1;
    }

    /// <summary>
    /// Quitting clears the UI flag and stops logging.
    /// </summary>
    private void OnApplicationQuit()
    {
        StopPollingforUI();
        StopLogging();
    }

    /// <summary>
    /// Unity button events
    /// </summary>

    public void OnWaitTimeEdit(string str)
    {
        // Parses the typed delay. Text that isn't a number gives 13, negatives become 0, and the
        // result is written back to the field, so "-5" shows as 0 and "abc" shows as 13.
        int tmp = int.TryParse(str, out tmp) ? tmp : 13;
        tmp = tmp < 0 ? 0 : tmp;
        pollingWaitTimeMs = tmp;
        inputField.text = tmp.ToString();
    }

    /// <summary>
    /// Polling start
    /// </summary>
    public void StartPollingforUI()
    {
        // Device data is fetched here only when logging is off; while logging, StartLogging has
        // already fetched it.
        if (currMode == Mode.Off)
            if (!GetDeviceReference())
                return;

        isUpdatingUI = true;

        if (currMode != Mode.Polling)
        {
            // Tries to start the worker only when not in Polling mode; the coroutine retries each
            // frame for up to one second.
            StartCoroutine(StartPollingRoutineWithTimeout(timeOutLimit: 1));
        }
    }

    private System.Collections.IEnumerator StartPollingRoutineWithTimeout(float timeOutLimit)
    {
        float timeStart = Time.time;
        // Retries until the timeout, or until StopPollingforUI clears isUpdatingUI. RunWorkerAsync
        // is called only on an idle worker.
        while (Time.time - timeStart < timeOutLimit)
        {
            if (!isUpdatingUI)
                break;

            if (!backgroundWorkerPolling.IsBusy)
                backgroundWorkerPolling.RunWorkerAsync();

            yield return new WaitForEndOfFrame();
        }
    }

    public void StopPollingforUI()
    {
        isUpdatingUI = false;

        // In Polling mode the worker keeps running, because logging still needs it.
        if (currMode != Mode.Polling)
            backgroundWorkerPolling.CancelAsync();
    }

    /// <summary>
    /// Runs after the worker loop exits. In Polling mode it restarts the loop at once. In Off mode
    /// it is the last step of stopping: it waits up to 1000 × 5 ms = 5 s for a write in progress,
    /// then writes both buffers and unsubscribes from device events. With the mode Off, the
    /// linesPerFile threshold no longer applies, so partial buffers are written.
    /// </summary>
    private void backgroundWorkerPolling_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (currMode == Mode.Polling)
        {
            backgroundWorkerPolling.RunWorkerAsync();
        }
        else if(currMode == Mode.Off)
        {
            for (int i=0;i<1000;i++)
            {
                if (!isWriting2File)
                    break;
                Thread.Sleep(5);
            }
            CSVWritePolls();
            CSVWriteEvents();

            if (isSignedUpForEvent)
            {
                _pedalInvicta.PropertyChangedEvent -= OnPropertyChanged; //No longer signed up for event.
                isSignedUpForEvent = false;
            }
        }




        if (isUpdatingUI && backgroundWorkerPolling.IsBusy)
            backgroundWorkerPolling.RunWorkerAsync();
    }

    /// <summary>
    /// Loops until CancelAsync. Each pass refreshes all three readings. Samples are buffered only
    /// while currMode is EventDriven; in any other mode a pass just refreshes pedalInputHolders and
    /// sleeps.
    /// </summary>
    private void backgroundWorkerPolling_DoWork(object sender, DoWorkEventArgs e)
    {
        while (!backgroundWorkerPolling.CancellationPending)
        {
            pedalInputHolders[0] = _pedalInvicta.GetPedalInputHolder(PedalPin.Throttle);
            pedalInputHolders[1] = _pedalInvicta.GetPedalInputHolder(PedalPin.Brake);
            pedalInputHolders[2] = _pedalInvicta.GetPedalInputHolder(PedalPin.Clutch);

            if (currMode != PollingAndLoggingService.Mode.EventDriven)
            {
                Thread.Sleep(pollingWaitTimeMs);
            }
            else 
            {
                PollItem pollItem = new PollItem();
                pollItem.dateTime = System.DateTime.Now;
                pollItem.sensorValue = new int[3];
                pollItem.winValue = new int[3];

                for (int i = 0; i < 3; i++)
                {
                    pollItem.sensorValue[i] = pedalInputHolders[i].raw;

                    // Records the response-curve value when that pin's curve is active, and the
                    // gamepad value otherwise.
                    if (analogSettings.AnalogPins[i].ResponseCurveActive)
                        pollItem.winValue[i] = pedalInputHolders[i].responseCurve;
                    else
                        pollItem.winValue[i] = pedalInputHolders[i].gamepad;
                }

                csvPollArray[currentPollAddIndex].Add(pollItem);

                // Flushes once the buffer passes linesPerFile, that is at 20001 rows. After each
                // earlier flush, CSVWritePolls' write index matches the add index used here. If
                // another write holds the flag, the flush is skipped and tried again on the next
                // sample.
                if (csvPollArray[currentPollAddIndex].Count > linesPerFile)
                {
                    CSVWritePolls();
                }

                // Delay set by OnWaitTimeEdit; a value of 0 only gives up the rest of the thread's
                // time slice.
                Thread.Sleep(pollingWaitTimeMs);
            }
        }
    }

    /// <summary>
    /// Reacts only to the active pedal, and only while logging. Any change to calibration,
    /// deadzones, response curve or clutch connection ends logging. Each file's header repeats the
    /// settings read when logging started, so rows recorded after the change would no longer match
    /// it.
    /// </summary>
    private void OnPropertyChanged(object sender, DevicePropertyEventArgs args)
    {
        if (sender == _pedalInvicta && currMode != Mode.Off)
        {
            if (
                args.property               == DevicePropertyEventType.CalibrationMin           ||
                args.property               == DevicePropertyEventType.CalibrationsAndDeadzones ||
                args.property               == DevicePropertyEventType.ClutchConnection         ||
                args.property               == DevicePropertyEventType.DeadzoneMax              ||
                args.property               == DevicePropertyEventType.DeadzoneMin              ||
                args.property               == DevicePropertyEventType.ResponseCurve            ||
                args.property               == DevicePropertyEventType.ResponseCurveActive)
            {
                StopLogging();
                ButtonUpdateText();
            }
        }
    }

    /// <summary>
    /// Input handler for the throttle axis; it records only in EventDriven mode.
    /// </summary>
    public void OnThrottle(InputValue value)
    {
        if (currMode == Mode.EventDriven)
        {
            float strength = value.Get<float>();
            CSV_Event ev   = new CSV_Event();

            // Maps strength back onto the calibrated range minus deadzones. Example:
            // CalibrationMin 1000, DeadzoneMin 500, CalibrationMax 60000 and DeadzoneMax 500 give
            // 1500 and 59500. Strength 0.5 then gives 0.5 × 58000 + 1500 = 30500, so percent =
            // 30500 / 65535 × 100 ≈ 46.5, while winPercent is 50 and value is
            // Convert.ToInt32(32767.5) = 32768.
            float val = strength * (anCalWithDeadzoneMax[throttle] - anCalWithDeadzoneMin[throttle]) + anCalWithDeadzoneMin[throttle];

            ev.axe         = throttle;
            ev.value       = Convert.ToInt32(65535*strength);
            ev.percent     = (val / 65535*100f);
            ev.winPercent  = (strength*100f);
            ev.dateTime    = DateTime.Now;

            // The fullness check runs before adding, so a buffer is written once it holds
            // linesPerFile rows. If another write holds isWriting2File, the flush is skipped but
            // the event is still added, so the buffer can grow past linesPerFile until a later
            // call writes it.
            if(csvEventsArray[currentAddIndex].Count >= linesPerFile)
            {
                CSVWriteEvents();
            }

            csvEventsArray[currentAddIndex].Add(ev);
        }
    }

    /// <summary>
    /// Same as OnThrottle, for the brake axis (index 1).
    /// </summary>
    public void OnBrake(InputValue value)
    {
        if (currMode == Mode.EventDriven)
        {
            float strength = value.Get<float>();
            CSV_Event ev = new CSV_Event();

            float val = strength * (anCalWithDeadzoneMax[brake] - anCalWithDeadzoneMin[brake]) + anCalWithDeadzoneMin[brake];

            ev.axe = brake;
            ev.value = Convert.ToInt32(65535 * strength);
            ev.percent = (val / 65535*100f);
            ev.winPercent = (strength * 100f);
            ev.dateTime = DateTime.Now;

            if (csvEventsArray[currentAddIndex].Count >= linesPerFile)
            {
                CSVWriteEvents();
            }

            csvEventsArray[currentAddIndex].Add(ev);
        }
    }

    /// <summary>
    /// Same as OnThrottle, for the clutch axis (index 2).
    /// </summary>
    public void OnClutch(InputValue value)
    {
        if (currMode == Mode.EventDriven)
        {
            float strength = value.Get<float>();
            CSV_Event ev = new CSV_Event();

            float val = strength * (anCalWithDeadzoneMax[clutch] - anCalWithDeadzoneMin[clutch]) + anCalWithDeadzoneMin[clutch];

            ev.axe = clutch;
            ev.value = Convert.ToInt32(65535 * strength);
            ev.percent = (val / 65535 * 100f);
            ev.winPercent = (strength * 100f);
            ev.dateTime = DateTime.Now;

            if (csvEventsArray[currentAddIndex].Count >= linesPerFile)
            {
                CSVWriteEvents();
            }

            csvEventsArray[currentAddIndex].Add(ev);
        }
    }


    public void StartStopLogging()
    {
        try
        {
            // Looks up the button label once. If the object or its Text isn't found, the exception
            // is swallowed and the label is simply not updated.
            if (textObject == null)
                textObject = GameObject.Find("ButtonCSVLogging").GetComponentInChildren<Text>();
        }
        catch
        {
            //Ignore
        }

        // Toggles on currMode. If StartLogging can't get the device, currMode stays Off and the
        // label keeps "Start Logging".
        if (currMode == Mode.Off)
        {
            StartLogging();
        }
        else
        {
            StopLogging();
        }

        ButtonUpdateText();
    }


    /// <summary>
    /// Loads the current pedal and copies its settings into this class's fields. Returns false when
    /// there is no pedal, no analog settings, or an exception while reading the pins; after an
    /// exception the arrays may be only partly updated.
    /// </summary>
    public bool GetDeviceReference()
    {
        _pedalInvicta               = MediatorPedalsMaster.CurrentPedal;

        if (_pedalInvicta == null)
            return false;

        analogSettings              = _pedalInvicta.analogSettings;
        firmWareString              = _pedalInvicta.GetFirmwareString();

        if (analogSettings == null)
            return false;

        try
        {
            for (int i = 0; i < 3; i++)
            {
                anCalMax[i]                 = analogSettings.AnalogPins[i].CalibrationMax;
                anCalMin[i]                 = analogSettings.AnalogPins[i].CalibrationMin;
                deadzoneMax[i]              = analogSettings.AnalogPins[i].DeadzoneMax;
                deadzoneMin[i]              = analogSettings.AnalogPins[i].DeadzoneMin;

                // Effective range once the deadzones are cut from both ends; for example,
                // 1000..60000 with 500 on each side gives 1500..59500.
                anCalWithDeadzoneMax[i]     = analogSettings.AnalogPins[i].CalibrationMax - analogSettings.AnalogPins[i].DeadzoneMax;
                anCalWithDeadzoneMin[i]     = analogSettings.AnalogPins[i].CalibrationMin + analogSettings.AnalogPins[i].DeadzoneMin;

                // With an active curve, a fresh 101-slot map is created and curve points 0 to 5
                // are copied in, leaving the other slots at 0; Get_CSV_Header prints every slot.
                // With no active curve, the map is set to null so the header shows "Off".
                if (analogSettings.AnalogPins[i].ResponseCurveActive)
                {
                    if (i == 0)
                        pedalMapX = new ushort[101];
                    else if (i == 1)
                        pedalMapY = new ushort[101];
                    else if (i == 2)
                        pedalMapZ = new ushort[101];

                    for (int k = 0; k < 6; k++)
                            if (i == 0)
                                pedalMapX[k] = analogSettings.AnalogPins[i].ResponseCurve[k];
                            else if (i == 1)
                                pedalMapY[k] = analogSettings.AnalogPins[i].ResponseCurve[k];
                            else if (i == 2)
                                pedalMapZ[k] = analogSettings.AnalogPins[i].ResponseCurve[k];
                }
                else
                {
                    if (i == 0)
                        pedalMapX = null;
                    else if (i == 1)
                        pedalMapY = null;
                    else if (i == 2)
                        pedalMapZ = null;
                }
            }
        }
        catch (Exception ex)
        {
            // Reports the exception and returns false, which makes StartLogging and
            // StartPollingforUI give up.
            ErrorInformer.AddException(ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the label text from currMode; any error is swallowed.
    /// </summary>
    private void ButtonUpdateText()
    {
        try
        {
            if (textObject != null)
            {
                if (currMode == Mode.Off)
                {
                    textObject.text = "Start Logging";
                }
                else
                {
                    textObject.text = "Stop Logging";
                }
            }
        }
        catch
        { 
            //Ignore error
        }
    }


    /// <summary>
    /// Polling Events
    /// </summary>

    void StartLogging()
    {
        // Refreshes the settings snapshot so that the new files' headers reflect the device as it
        // is now; on failure nothing else changes.
        if (!GetDeviceReference()) //Update Variables
            return;

        // Folder and file base name: the local time as yyyy_MM_dd-HH_mm_ss-, followed by E for
        // EventDriven or P for Polling.
        savingName = DateTime.Now.ToString("yyyy_MM_dd-HH_mm_ss-");

        // Both modes start the same worker; DoWork decides per mode what gets recorded. A modeUsed
        // of Off returns below with nothing started.
        if (modeUsed == Mode.EventDriven)
        {
            savingName += "E";

            if (!backgroundWorkerPolling.IsBusy)
                backgroundWorkerPolling.RunWorkerAsync();
        }
        else if (modeUsed == Mode.Polling)
        {
            savingName += "P";

            if (!backgroundWorkerPolling.IsBusy)
                backgroundWorkerPolling.RunWorkerAsync();
        }
        else
            return;


        // Each session gets its own folder inside CSV_Logs under the user data path.
        savingDir           = SoftwareUpdateService.GetWinUserDataPath() + @"CSV_Logs\" + savingName +@"\";
        // File numbers restart at 00000 each session and are shared by poll and event files.
        incrementNumber     = 0;
        // Set after the worker starts. The worker and the input handlers check currMode, so rows
        // are kept only from here on.
        currMode            = modeUsed;

        if (!isSignedUpForEvent)
        {
            _pedalInvicta.PropertyChangedEvent += OnPropertyChanged;
            isSignedUpForEvent = true;
        }
    }

    /// <summary>
    /// Does nothing when already Off. In EventDriven mode it sets Off and cancels the worker;
    /// RunWorkerCompleted then writes the last rows and removes the handler once the loop exits. In
    /// other modes it waits up to 5 s for a running write, flushes the poll buffer here and removes
    /// the handler.
    /// </summary>
    void StopLogging()
    {
        if (currMode == Mode.Off)
            return;

        if (currMode == Mode.EventDriven)
        {
            currMode = Mode.Off;
            backgroundWorkerPolling.CancelAsync();
        }
        else
        {
            currMode = Mode.Off;

            for (int i = 0; i < 1000; i++)
            {
                if (!isWriting2File)
                    break;
                Thread.Sleep(5);
            }
            CSVWritePolls();

            if (isSignedUpForEvent)
                _pedalInvicta.PropertyChangedEvent -= OnPropertyChanged;
        }
    }

    /// <summary>
    /// Builds the metadata block at the top of every file from the snapshot taken by
    /// GetDeviceReference, using the culture's separator. Rows, in order: version with
    /// Low/High/Range labels per axis, culture name, deadzones, calibration, final range, firmware
    /// string, pedal-map labels, one map row per axis, then a blank line.
    /// </summary>
    List<String>    Get_CSV_Header              ()
    {
        List<string> lines = new List<string>();

        string strLow  = "v1.2" + seperatorArr[idxCulture];

        for (int i = 0;i<3;i++)
        {
            strLow += "Low"    + axeNamesShort[i] + seperatorArr[idxCulture];
            strLow += "High"   + axeNamesShort[i] + seperatorArr[idxCulture];
            strLow += "Range"  + axeNamesShort[i] + seperatorArr[idxCulture];
        }

        lines.Add(strLow);

        // CultureInfo.ToString gives the culture name, so "da-DK" with idxCulture 1.
        lines.Add(cultureArr[idxCulture].ToString());


        strLow = "DeadZone" + seperatorArr[idxCulture];

        for (int i = 0; i < 3; i++)
        {
            strLow += deadzoneMin[i].ToString() + seperatorArr[idxCulture];
            strLow += deadzoneMax[i].ToString() + seperatorArr[idxCulture];
            // The empty third cell keeps the deadzone values under the Low and High labels and
            // leaves Range blank.
            strLow += "" + seperatorArr[idxCulture];
        }

        lines.Add(strLow);


        strLow = "Calibration" + seperatorArr[idxCulture];

        for (int i = 0; i < 3; i++)
        {
            strLow += anCalMin[i].ToString()                    + seperatorArr[idxCulture];
            strLow += anCalMax[i].ToString()                    + seperatorArr[idxCulture];
            strLow += (anCalMax[i]- anCalMin[i]).ToString()     + seperatorArr[idxCulture];
        }

        lines.Add(strLow);


        // Final range per axis; with calibration 1000..60000 and deadzones of 500 and 500, this
        // row reads 1500, 59500 and 58000.
        strLow = "Final" + seperatorArr[idxCulture];

        for (int i = 0; i < 3; i++)
        {
            int min = anCalMin[i] + deadzoneMin[i];
            int max = anCalMax[i] - deadzoneMax[i];

            strLow += min.ToString()        + seperatorArr[idxCulture];
            strLow += max.ToString()         + seperatorArr[idxCulture];
            strLow += (max - min).ToString() + seperatorArr[idxCulture];
        }

        lines.Add(strLow);

        lines.Add(firmWareString);

        // Labels for six curve points in 20 % steps.
        strLow = "PedalMaps" + seperatorArr[idxCulture] + "0 %" + seperatorArr[idxCulture] + "20 %" + seperatorArr[idxCulture] + "40 %" + seperatorArr[idxCulture] + "60 %" + seperatorArr[idxCulture] + "80 %" + seperatorArr[idxCulture] + "100 %";

        lines.Add(strLow);

        for (int i = 0; i <3; i++)
        {
            strLow = axeNames[i] + axeNamesShort[i] + seperatorArr[idxCulture];

            if (i == 0)
            {
                if (pedalMapX != null)
                    for (int j = 0; j < pedalMapX.Length; j++)
                        strLow += pedalMapX[j].ToString() + seperatorArr[idxCulture];
                else
                    strLow += "Off" + seperatorArr[idxCulture];
            }
            else if (i == 1)
            {
                if (pedalMapY != null)
                    for (int j = 0; j < pedalMapY.Length; j++)
                        strLow += pedalMapY[j].ToString() + seperatorArr[idxCulture];
                else
                    strLow += "Off" + seperatorArr[idxCulture];
            }
            else if (i == 2)
            {
                if (pedalMapZ != null)
                    for (int j = 0; j < pedalMapZ.Length; j++)
                        strLow += pedalMapZ[j].ToString() + seperatorArr[idxCulture];
                else
                    strLow += "Off" + seperatorArr[idxCulture];
            }

            lines.Add(strLow);
        }

        // Blank line separating the header from the column labels written next.
        lines.Add("");

        return lines;
    }

    /// <summary>
    /// Writes one poll buffer to a file of its own. It is called from the worker loop when the
    /// buffer fills, and from RunWorkerCompleted or StopLogging when stopping.
    /// </summary>
    private void CSVWritePolls()
    {
        // Claims the write flag; if another write already holds it, this call returns at once and
        // writes nothing.
        lock (writeLock)
        {
            if (isWriting2File)
                return;

            isWriting2File = true;
        }

        // Once the mode is Off this size check is skipped, so a partly filled buffer is still
        // written as the last file.
        if (csvPollArray[currentPollWriteIndex].Count < linesPerFile && currMode != Mode.Off)    //Not enough lines have been added since last save
        {
            isWriting2File = false;                                 //Abort saving process, go back to what we were doing
            return;                                                 //Abort saving process, go back to what we were doing
        }

        if (csvPollArray[currentPollWriteIndex].Count <= 0)             //Count is zero
        {
            isWriting2File = false;                                 //Abort saving process, go back to what we were doing
            return;
        }

        // New rows go to the other buffer from here on, so this one can be written and cleared
        // without losing them.
        if (currentPollWriteIndex == 0)                                 
            currentPollAddIndex     = 1;
        else
            currentPollAddIndex     = 0;
        
        List<PollItem> pollItemArr  = csvPollArray[currentPollWriteIndex];

        // savingDir must end with a backslash, because file names are appended to it directly.
        if (!savingDir.EndsWith(@"\"))
            savingDir += @"\";

        if (!Directory.Exists(savingDir))
            Directory.CreateDirectory(savingDir);

        // A file name is the zero-padded counter plus savingName; for example, counter 3 gives
        // 00003-<savingName>.csv.
        string fileName     = incrementNumber.ToString("00000") + "-" + savingName + ".csv";
        using (var csvFile   = new StreamWriter(savingDir + fileName))
        {
            foreach (string dd in Get_CSV_Header())
                csvFile.WriteLine(dd);

            // Column labels: a time column, then for each axis the recorded value followed by the
            // raw sensor value.
            string line         = "DateTime / Diff" + seperatorArr[idxCulture];

            for (int i = 0; i < 3; i++)
            {
                line = line + axeNames[i] + axeNamesShort[i] + seperatorArr[idxCulture];
                line = line + axeNames[i] + axeNamesShort[i] + "_Sensor" + seperatorArr[idxCulture];
            }

            csvFile.WriteLine(line);
            csvFile.WriteLine("");


            for (int j = 0; j < pollItemArr.Count; j++)
            {
                line = "";

                // The first row holds the full local timestamp. Later rows hold the gap since the
                // previous row as whole seconds, the culture's decimal mark, then ffff
                // (ten-thousandths of a second). With da-DK, a 1.25 s gap gives 1,2500 and a 3.1
                // ms gap gives 0,0031.
                if (j > 0)
                {
                    var diff = pollItemArr[j].dateTime - pollItemArr[j-1].dateTime;

                    if (diff.Days > 0 || diff.Hours > 0 || diff.Minutes > 0 || diff.Seconds > 0 )
                    {
                        // Folds days, hours and minutes back into seconds, because TimeSpan keeps
                        // them as separate components.
                        int seconds = diff.Days * 24 * 3600 + diff.Hours * 3600 + diff.Minutes * 60 + diff.Seconds;
                        line +=  seconds.ToString() + decimalArr[idxCulture] + diff.ToString(@"ffff");
                    }
                    else
                        line +=  "0" + decimalArr[idxCulture] + diff.ToString(@"ffff");

                }
                else
                    line += pollItemArr[j].dateTime.ToString();

                line += seperatorArr[idxCulture];

                // Same column order as the labels: the value, then the sensor reading, for each
                // axis.
                for (int i = 0; i < 3; i++)
                {
                    line += pollItemArr[j].winValue[i].ToString() + seperatorArr[idxCulture];
                    line += pollItemArr[j].sensorValue[i].ToString() + seperatorArr[idxCulture];
                }


                csvFile.WriteLine(line);
            }
        }

        // The counter, the clear and the index flip happen only after a complete write.
        incrementNumber++;
        csvPollArray[currentPollWriteIndex].Clear();                    //All lines have been written to disk and can be cleared from memory

        // The write index now follows the add index to the buffer that is filling.
        if (currentPollWriteIndex == 0)
            currentPollWriteIndex = 1;
        else
            currentPollWriteIndex = 0;
        
        isWriting2File = false;                                     //Done save to csv, thread is open for next round
    }

    /// <summary>
    /// Same flow as CSVWritePolls, but for the event buffers, using currentAddIndex and
    /// currentWriteIndex; the input handlers also call it when a buffer is full.
    /// </summary>
    private void CSVWriteEvents()
    {
        lock (writeLock)
        {
            if (isWriting2File)
                return;

            isWriting2File = true;
        }

        if (csvEventsArray[currentWriteIndex].Count < linesPerFile && currMode != Mode.Off)    //Not enough lines have been added since last save
        {
            isWriting2File = false;                                 //Abort saving process, go back to what we were doing
            return;                                                 //Abort saving process, go back to what we were doing
        }

        if (csvEventsArray[currentWriteIndex].Count <= 0)           //Count is zero
        {
            isWriting2File = false;                                 //Abort saving process, go back to what we were doing
            return;                                                 //Abort saving process, go back to what we were doing
        }

        if (currentWriteIndex == 0)
            currentAddIndex     = 1;
        else
            currentAddIndex     = 0;

        List<CSV_Event> fileEvents  = csvEventsArray[currentWriteIndex];

        if (!savingDir.EndsWith(@"\"))
            savingDir += @"\";

        if (!Directory.Exists(savingDir))
            Directory.CreateDirectory(savingDir);

        string fileName     = incrementNumber.ToString("00000") + "-" + savingName +".csv";
        using (var csvFile   = new StreamWriter(savingDir + fileName))
        {
            //Add Header

            foreach(string dd in Get_CSV_Header())
                csvFile.WriteLine(dd);


            // Three columns per axis: value (0–65535), percent from strength, and percent from the
            // mapped sensor value.
            string line         = "DateTime / Diff" + seperatorArr[idxCulture];

            for (int i = 0; i < axeNumber; i++)
            {
                if (i == 0)
                {
                    line = line + "Throttle_(X)" + seperatorArr[idxCulture];
                    line = line + "%_Win_(X)" + seperatorArr[idxCulture];
                    line = line + "%_Sensor_(X)" + seperatorArr[idxCulture];
                }
                else if (i == 1)
                {
                    line = line + "Brake_(Y)" + seperatorArr[idxCulture];
                    line = line + "%_Win_(Y)" + seperatorArr[idxCulture];
                    line = line + "%_Sensor_(Y)" + seperatorArr[idxCulture];
                }
                else if (i == 2)
                {
                    line = line + "Clutch_(Z)" + seperatorArr[idxCulture];
                    line = line + "%_Win_(Z)" + seperatorArr[idxCulture];
                    line = line + "%_Sensor_(Z)" + seperatorArr[idxCulture];
                }
            }

            csvFile.WriteLine(line);
            csvFile.WriteLine("");

            for (int j = 0; j < fileEvents.Count; j++)
            {
                line = "";

                if (j > 0)
                {
                    var diff = fileEvents[j].dateTime - fileEvents[j - 1].dateTime;

                    if (diff.Days > 0 || diff.Hours > 0 || diff.Minutes > 0 || diff.Seconds > 0)
                    {
                        int seconds     = diff.Days * 24 * 3600 + diff.Hours * 3600 + diff.Minutes * 60 + diff.Seconds;
                        line           +=  seconds.ToString() + decimalArr[idxCulture] + diff.ToString(@"ffff");
                    }
                    else
                        line += "0" + decimalArr[idxCulture] + diff.ToString(@"ffff");

                }
                else
                    line += fileEvents[j].dateTime.ToString();

                line += seperatorArr[idxCulture];

                for (int i = 0; i < axeNumber; i++)
                {
                    // Each event touches one axis, so only that axis's three cells are filled and
                    // the others stay empty, which keeps the columns aligned. The floats use the
                    // selected culture, so they get decimal commas with da-DK.
                    if (i == fileEvents[j].axe)
                    {
                        line    += fileEvents[j].value.ToString() + seperatorArr[idxCulture];
                        line    += fileEvents[j].winPercent.ToString(cultureArr[idxCulture]) + seperatorArr[idxCulture];
                        line    += fileEvents[j].percent.ToString(cultureArr[idxCulture]) + seperatorArr[idxCulture];

                    }
                    else
                    {
                        line    += seperatorArr[idxCulture];
                        line    += seperatorArr[idxCulture];
                        line    += seperatorArr[idxCulture];
                    }
                }


                csvFile.WriteLine(line);
            }
        }

        // The counter is shared with poll files, so file numbers don't repeat within a session.
        incrementNumber++;
        csvEventsArray[currentWriteIndex].Clear();                  //All lines have been written to disk and can be cleared from memory

        if (currentWriteIndex == 0)
            currentWriteIndex = 1;
        else
            currentWriteIndex = 0;

        isWriting2File = false;                                     //Done save to csv, thread is open for next round
    }
}
