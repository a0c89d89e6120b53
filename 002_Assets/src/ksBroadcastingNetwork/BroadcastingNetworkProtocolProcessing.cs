// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ksBroadcastingNetwork.Structs;

namespace ksBroadcastingNetwork
{
    /// <summary>
    /// Reads the game's broadcasting messages (entry list, entry list cars, realtime updates, realtime car updates,
    /// track data, events) from the buffers a client received, and keeps the latest of each.
    /// </summary>
    public class BroadcastingNetworkProtocolProcessing
    {
        /// <summary>
        /// The first byte of each buffer selects one of these; any other value falls through the
        /// switch and the buffer is ignored.
        /// </summary>
        private const byte REALTIME_UPDATE = 2;
        private const byte REALTIME_CAR_UPDATE = 3;
        private const byte ENTRY_LIST = 4;
        private const byte TRACK_DATA = 5;
        private const byte ENTRY_LIST_CAR = 6;
        private const byte BROADCASTING_EVENT = 7;

        /// <summary>
        /// Kept in the order of the last ENTRY_LIST message; ENTRY_LIST_CAR and REALTIME_CAR_UPDATE
        /// only fill in cars already here.
        /// </summary>
        private List<CarInfo> entryListCars = new List<CarInfo>();
        /// <summary>
        /// A struct, so it holds default values until the first realtime update, and again after
        /// Clear.
        /// </summary>
        private RealtimeUpdate realtimeUpdate;
        /// <summary>
        /// Null until a TRACK_DATA message is read, and again after Clear.
        /// </summary>
        private TrackData trackData;
        /// <summary>
        /// Grows with every event until GetEventList hands it over.
        /// </summary>
        private List<BroadcastingEvent> events = new List<BroadcastingEvent>();

        public void Clear()
        {
            entryListCars = new List<CarInfo>();
            realtimeUpdate = new RealtimeUpdate();
            trackData = null;
            events = new List<BroadcastingEvent>();
        }

        /// <summary>
        /// Each buffer holds one message. A truncated buffer throws EndOfStreamException, which is
        /// swallowed. Most cases assign their result only at the end, so nothing is kept, but
        /// ENTRY_LIST_CAR writes into the car as it reads and can leave it partly updated.
        /// </summary>
        public void ProcessMessage(List<byte[]> buffers)
        {
            if (buffers == null) return;
            foreach (byte[] buffer in buffers)
            {
                try
                {
                    using (var br = new BinaryReader(new MemoryStream(buffer)))
                    {
                        ProcessMessage(br);
                    }
                }
                catch (EndOfStreamException)
                {
                }
            }
        }

        private void ProcessMessage(BinaryReader br)
        {
            switch (br.ReadByte())
            {
                case ENTRY_LIST:
                    {
                        br.ReadInt32(); // connection id
                        // The list is rebuilt in the message's order, and existing CarInfo objects
                        // are reused by id so their details and last car update survive. For
                        // example, old ids [5,7] and message ids [7,9] give [old 7, new 9], and
                        // car 5 is dropped.
                        ushort count = br.ReadUInt16();
                        var cars = new List<CarInfo>();
                        for (int i = 0; i < count; i++)
                        {
                            int carId = br.ReadUInt16();
                            cars.Add(entryListCars.FirstOrDefault(c => c.CarId == carId) ?? new CarInfo(carId));
                        }
                        entryListCars = cars;
                        break;
                    }
                case ENTRY_LIST_CAR:
                    {
                        int carId = br.ReadUInt16();
                        CarInfo car = entryListCars.FirstOrDefault(c => c.CarId == carId);
                        // Details for a car that is not in the entry list are dropped without
                        // reading the rest, so the entry list must arrive first.
                        if (car == null) return;
                        car.CarModelType = br.ReadByte();
                        car.TeamName = BroadcastingNetworkProtocol.ReadString(br);
                        car.RaceNumber = br.ReadInt32();
                        car.CupCategory = br.ReadByte();
                        car.CurrentDriverIndex = br.ReadByte();
                        car.Nationality = br.ReadUInt16();
                        int driverCount = br.ReadByte();
                        // Cleared first, so a repeated message for the same car does not duplicate
                        // its drivers.
                        car.Drivers.Clear();
                        for (int i = 0; i < driverCount; i++)
                        {
                            car.Drivers.Add(new DriverInfo
                            {
                                FirstName = BroadcastingNetworkProtocol.ReadString(br),
                                LastName = BroadcastingNetworkProtocol.ReadString(br),
                                ShortName = BroadcastingNetworkProtocol.ReadString(br),
                                Category = br.ReadByte(),
                                Nationality = br.ReadUInt16(),
                            });
                        }
                        break;
                    }
                case REALTIME_UPDATE:
                    {
                        var update = new RealtimeUpdate();
                        update.EventIndex = br.ReadUInt16();
                        update.SessionIndex = br.ReadUInt16();
                        update.SessionType = br.ReadByte();
                        update.Phase = (SessionPhase)br.ReadByte();
                        // The float is read as milliseconds, so 90000 becomes 1 minute 30 seconds.
                        update.SessionTime = TimeSpan.FromMilliseconds(br.ReadSingle());
                        update.SessionEndTime = TimeSpan.FromMilliseconds(br.ReadSingle());
                        update.FocusedCarIndex = br.ReadInt32();
                        // These strings are read only to move the reader past them to the fields
                        // that follow.
                        BroadcastingNetworkProtocol.ReadString(br); // active camera set
                        BroadcastingNetworkProtocol.ReadString(br); // active camera
                        BroadcastingNetworkProtocol.ReadString(br); // current HUD page
                        update.IsReplayPlaying = br.ReadByte() > 0;
                        // The two replay floats are present only while a replay plays, so they are
                        // read only when the flag is set; otherwise every later field would be
                        // misaligned.
                        if (update.IsReplayPlaying)
                        {
                            br.ReadSingle(); // replay session time
                            br.ReadSingle(); // replay remaining time
                        }
                        br.ReadSingle(); // time of day
                        update.AmbientTemp = br.ReadByte();
                        update.TrackTemp = br.ReadByte();
                        br.ReadBytes(3); // clouds, rain level, wetness
                        update.BestSessionLap = ReadLap(br);
                        realtimeUpdate = update;
                        break;
                    }
                case REALTIME_CAR_UPDATE:
                    {
                        var carUpdate = new RealtimeCarUpdate();
                        carUpdate.CarIndex = br.ReadUInt16();
                        carUpdate.DriverIndex = br.ReadUInt16();
                        br.ReadByte(); // driver count
                        // The raw byte is offset by two: raw 0 gives -2, and raw 2 gives 0.
                        carUpdate.Gear = br.ReadByte() - 2;
                        carUpdate.WorldPosX = br.ReadSingle();
                        carUpdate.WorldPosY = br.ReadSingle();
                        carUpdate.Yaw = br.ReadSingle();
                        carUpdate.CarLocation = (CarLocationEnum)br.ReadByte();
                        carUpdate.Kmh = br.ReadUInt16();
                        carUpdate.Position = br.ReadUInt16();
                        br.ReadUInt16(); // cup position
                        carUpdate.TrackPosition = br.ReadUInt16();
                        carUpdate.SplinePosition = br.ReadSingle();
                        carUpdate.Laps = br.ReadUInt16();
                        carUpdate.Delta = br.ReadInt32();
                        carUpdate.BestSessionLap = ReadLap(br);
                        carUpdate.LastLap = ReadLap(br);
                        carUpdate.CurrentLap = ReadLap(br);
                        // Matched by CarIndex against CarId. An update for an unknown car is
                        // discarded, and the previous update is replaced, not merged.
                        CarInfo car = entryListCars.FirstOrDefault(c => c.CarId == carUpdate.CarIndex);
                        if (car != null) car.carUpdate = carUpdate;
                        break;
                    }
                case TRACK_DATA:
                    {
                        br.ReadInt32(); // connection id
                        var track = new TrackData();
                        track.TrackName = BroadcastingNetworkProtocol.ReadString(br);
                        track.TrackId = br.ReadInt32();
                        track.TrackMeters = br.ReadInt32();
                        trackData = track;
                        break;
                    }
                case BROADCASTING_EVENT:
                    {
                        var evt = new BroadcastingEvent();
                        evt.Type = br.ReadByte();
                        evt.Msg = BroadcastingNetworkProtocol.ReadString(br);
                        evt.TimeMs = br.ReadInt32();
                        evt.CarId = br.ReadInt32();
                        events.Add(evt);
                        break;
                    }
            }
        }

        /// <summary>
        /// An int.MaxValue lap time or split becomes null. Splits are padded with nulls to at least
        /// three: one split of 31000 gives [31000, null, null].
        /// </summary>
        private static LapInfo ReadLap(BinaryReader br)
        {
            var lap = new LapInfo();
            int laptime = br.ReadInt32();
            lap.LaptimeMS = laptime == int.MaxValue ? null : laptime;
            lap.CarIndex = br.ReadUInt16();
            lap.DriverIndex = br.ReadUInt16();
            int splitCount = br.ReadByte();
            for (int i = 0; i < splitCount; i++)
            {
                int split = br.ReadInt32();
                lap.Splits.Add(split == int.MaxValue ? null : split);
            }
            while (lap.Splits.Count < 3) lap.Splits.Add(null);
            lap.IsInvalid = br.ReadByte() > 0;
            lap.IsValidForBest = br.ReadByte() > 0;
            br.ReadByte(); // is out lap
            br.ReadByte(); // is in lap
            return lap;
        }

        /// <summary>
        /// True only when the list is non-empty, every car has at least one driver (its
        /// ENTRY_LIST_CAR has been read), and carId is among the cars.
        /// </summary>
        public bool EntryListValid(int carId)
        {
            return entryListCars.Count > 0 && entryListCars.All(c => c.Drivers.Count > 0) && entryListCars.Any(c => c.CarId == carId);
        }

        /// <summary>
        /// Returns the live list. The next ENTRY_LIST replaces it, and ENTRY_LIST_CAR changes the
        /// cars inside it.
        /// </summary>
        public List<CarInfo> GetEntryList() => entryListCars;

        public RealtimeUpdate GetRealtimeUpdate() => realtimeUpdate;

        public TrackData GetTrackData() => trackData;

        /// <summary>
        /// Swaps in a fresh list, so each event is returned by exactly one call.
        /// </summary>
        public List<BroadcastingEvent> GetEventList()
        {
            var list = events;
            events = new List<BroadcastingEvent>();
            return list;
        }
    }
}
