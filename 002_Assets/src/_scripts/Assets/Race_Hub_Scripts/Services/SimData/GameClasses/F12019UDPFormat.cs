/*
 * Defines the byte-exact layouts of the UDP packets handled here and converts each raw packet into
 * a class form that is easier to use. The raw structs use sequential layout with Pack = 1 and give
 * every per-car slot its own numbered field, so a whole packet maps onto one flat block of bytes
 * with no padding. The static To...New methods copy those numbered fields, in order, into
 * fixed-length arrays on the matching ...New classes. Event packets are decoded by their
 * four-character code, and their detail bytes are read into a typed struct through the
 * GetStructure helper. Participant names are turned from 48 raw bytes into trimmed strings. Each
 * converter holds no state: it takes a raw struct by value and returns a new object.
 */
using Race_Hub_Scripts.Services.Helpers;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
  /// <summary>
  /// Holds the raw packet structs, their class forms and the static converters between them. It has
  /// no instance fields, so nothing is shared between calls.
  /// </summary>
  public class F12019UDPFormat
  {
    /// <summary>
    /// Turns a raw event packet into an EventDataNew by decoding the four code bytes as UTF-8 and
    /// matching them against the known codes. The header is copied unchanged. For codes that carry
    /// extra data, the detail bytes are also read into the matching struct, which ends up boxed in
    /// m_eventObject. A reader must cast m_eventObject according to eventType.
    /// </summary>
    public static F12019UDPFormat.EventDataNew ToEventDataNew(
      F12019UDPFormat.EventData eventData)
    {
      // The result is built empty first, so each switch branch sets only the fields its code
      // needs. For codes that carry no detail struct, m_eventObject is left at its default of
      // null.
      F12019UDPFormat.EventDataNew eventDataNew = new F12019UDPFormat.EventDataNew();
      eventDataNew.m_header = eventData.m_header;
      // The match is exact and case-sensitive on the whole decoded string. The four bytes must
      // spell one of the listed codes, or the default branch yields Unknown. If m_eventStringCode
      // is null, as in a default-constructed EventData, Encoding.GetString throws
      // ArgumentNullException before any branch runs.
      switch (Encoding.UTF8.GetString(eventData.m_eventStringCode))
      {
        case "CHQF":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.ChequeredFlag;
          break;
        case "DRSD":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.DRSdisabled;
          break;
        case "DRSE":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.DRSenabled;
          break;
        case "FTLP":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.FastestLap;
          // FastestLap is one index byte plus a four-byte float, which with Pack = 1 is exactly
          // five bytes, the full length of m_eventDetails.
          eventDataNew.m_eventObject = eventData.m_eventDetails.GetStructure<F12019UDPFormat.EventDataDetails.FastestLap>();
          break;
        case "RCWN":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.RaceWinner;
          // RaceWinner, like Retirement and TeamMateInPits below, declares a single byte field. It
          // is therefore one byte wide, well within the five detail bytes.
          eventDataNew.m_eventObject = eventData.m_eventDetails.GetStructure<F12019UDPFormat.EventDataDetails.RaceWinner>();
          break;
        case "RTMT":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.Retirement;
          eventDataNew.m_eventObject = eventData.m_eventDetails.GetStructure<F12019UDPFormat.EventDataDetails.Retirement>();
          break;
        case "SEND":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.SessionEnded;
          break;
        case "SSTA":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.SessionStarted;
          break;
        case "TMPT":
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.TeamMateInPits;
          eventDataNew.m_eventObject = eventData.m_eventDetails.GetStructure<F12019UDPFormat.EventDataDetails.TeamMateInPits>();
          break;
        // Unrecognised codes are not rejected. The result still carries the original header, with
        // Unknown as the type and a null m_eventObject, so session and frame data remain available
        // to the caller.
        default:
          eventDataNew.eventType = F12019UDPFormat.EventDataDetails.EventTypeEnum.Unknown;
          break;
      }
      return eventDataNew;
    }

    /// <summary>
    /// Copies the header and every motion float one to one. It gathers the twenty numbered
    /// CarMotionData fields into an array, so element k holds m_carMotionData(k+1). Each element is
    /// a struct, so the array holds copies and changing them does not touch the packet value that
    /// was passed in.
    /// </summary>
    public static F12019UDPFormat.PacketMotionDataNew ToPacketMotionDataNew(
      F12019UDPFormat.PacketMotionData packetMotionData)
    {
      // The array initializer fixes the length at exactly twenty. Its order follows the order of
      // the fields in the raw struct, which under sequential layout is their byte order in the
      // packet.
      return new F12019UDPFormat.PacketMotionDataNew()
      {
        m_header = packetMotionData.m_header,
        m_carMotionData = new F12019UDPFormat.CarMotionData[20]
        {
          packetMotionData.m_carMotionData1,
          packetMotionData.m_carMotionData2,
          packetMotionData.m_carMotionData3,
          packetMotionData.m_carMotionData4,
          packetMotionData.m_carMotionData5,
          packetMotionData.m_carMotionData6,
          packetMotionData.m_carMotionData7,
          packetMotionData.m_carMotionData8,
          packetMotionData.m_carMotionData9,
          packetMotionData.m_carMotionData10,
          packetMotionData.m_carMotionData11,
          packetMotionData.m_carMotionData12,
          packetMotionData.m_carMotionData13,
          packetMotionData.m_carMotionData14,
          packetMotionData.m_carMotionData15,
          packetMotionData.m_carMotionData16,
          packetMotionData.m_carMotionData17,
          packetMotionData.m_carMotionData18,
          packetMotionData.m_carMotionData19,
          packetMotionData.m_carMotionData20
        },
        m_suspensionPositionRL = packetMotionData.m_suspensionPositionRL,
        m_suspensionPositionRR = packetMotionData.m_suspensionPositionRR,
        m_suspensionPositionFL = packetMotionData.m_suspensionPositionFL,
        m_suspensionPositionFR = packetMotionData.m_suspensionPositionFR,
        m_suspensionVelocityRL = packetMotionData.m_suspensionVelocityRL,
        m_suspensionVelocityRR = packetMotionData.m_suspensionVelocityRR,
        m_suspensionVelocityFL = packetMotionData.m_suspensionVelocityFL,
        m_suspensionVelocityFR = packetMotionData.m_suspensionVelocityFR,
        m_suspensionAccelerationRL = packetMotionData.m_suspensionAccelerationRL,
        m_suspensionAccelerationRR = packetMotionData.m_suspensionAccelerationRR,
        m_suspensionAccelerationFL = packetMotionData.m_suspensionAccelerationFL,
        m_suspensionAccelerationFR = packetMotionData.m_suspensionAccelerationFR,
        m_wheelSpeedRL = packetMotionData.m_wheelSpeedRL,
        m_wheelSpeedRR = packetMotionData.m_wheelSpeedRR,
        m_wheelSpeedFL = packetMotionData.m_wheelSpeedFL,
        m_wheelSpeedFR = packetMotionData.m_wheelSpeedFR,
        m_wheelSlipRL = packetMotionData.m_wheelSlipRL,
        m_wheelSlipRR = packetMotionData.m_wheelSlipRR,
        m_wheelSlipFL = packetMotionData.m_wheelSlipFL,
        m_wheelSlipFR = packetMotionData.m_wheelSlipFR,
        m_localVelocityX = packetMotionData.m_localVelocityX,
        m_localVelocityY = packetMotionData.m_localVelocityY,
        m_localVelocityZ = packetMotionData.m_localVelocityZ,
        m_angularVelocityX = packetMotionData.m_angularVelocityX,
        m_angularVelocityY = packetMotionData.m_angularVelocityY,
        m_angularVelocityZ = packetMotionData.m_angularVelocityZ,
        m_angularAccelerationX = packetMotionData.m_angularAccelerationX,
        m_angularAccelerationY = packetMotionData.m_angularAccelerationY,
        m_angularAccelerationZ = packetMotionData.m_angularAccelerationZ,
        m_frontWheelsAngle = packetMotionData.m_frontWheelsAngle
      };
    }

    /// <summary>
    /// Copies a raw session packet into PacketSessionDataNew. It converts the session type byte to
    /// the SessionType enum and gathers the 21 numbered marshal zones into an array.
    /// </summary>
    public static F12019UDPFormat.PacketSessionDataNew ToSessionDataNew(
      F12019UDPFormat.SessionData sessionData)
    {
      // The cast of m_sessionType does no validation. A byte of 10 becomes SessionType.Race, while
      // a byte such as 20 becomes an enum value with no declared name and passes through without
      // error. All 21 zones are copied whatever m_numMarshalZones says; the count is carried over
      // as its own field and is not applied to the array.
      return new F12019UDPFormat.PacketSessionDataNew()
      {
        m_header = sessionData.m_header,
        m_weather = sessionData.m_weather,
        m_trackTemperature = sessionData.m_trackTemperature,
        m_airTemperature = sessionData.m_airTemperature,
        m_totalLaps = sessionData.m_totalLaps,
        m_trackLength = sessionData.m_trackLength,
        m_sessionType = (F12019UDPFormat.SessionType) sessionData.m_sessionType,
        m_trackId = sessionData.m_trackId,
        m_formula = sessionData.m_formula,
        m_sessionTimeLeft = sessionData.m_sessionTimeLeft,
        m_sessionDuration = sessionData.m_sessionDuration,
        m_pitSpeedLimit = sessionData.m_pitSpeedLimit,
        m_gamePaused = sessionData.m_gamePaused,
        m_isSpectating = sessionData.m_isSpectating,
        m_spectatorCarIndex = sessionData.m_spectatorCarIndex,
        m_sliProNativeSupport = sessionData.m_sliProNativeSupport,
        m_numMarshalZones = sessionData.m_numMarshalZones,
        m_marshalZones = new F12019UDPFormat.MarshalZone[21]
        {
          sessionData.m_marshalZones1,
          sessionData.m_marshalZones2,
          sessionData.m_marshalZones3,
          sessionData.m_marshalZones4,
          sessionData.m_marshalZones5,
          sessionData.m_marshalZones6,
          sessionData.m_marshalZones7,
          sessionData.m_marshalZones8,
          sessionData.m_marshalZones9,
          sessionData.m_marshalZones10,
          sessionData.m_marshalZones11,
          sessionData.m_marshalZones12,
          sessionData.m_marshalZones13,
          sessionData.m_marshalZones14,
          sessionData.m_marshalZones15,
          sessionData.m_marshalZones16,
          sessionData.m_marshalZones17,
          sessionData.m_marshalZones18,
          sessionData.m_marshalZones19,
          sessionData.m_marshalZones20,
          sessionData.m_marshalZones21
        },
        m_safetyCarStatus = sessionData.m_safetyCarStatus,
        m_networkGame = sessionData.m_networkGame
      };
    }

    /// <summary>
    /// Copies the header and gathers the twenty numbered LapData fields into an array, with element
    /// k taken from m_lapData(k+1). The raw lap packet has no other fields.
    /// </summary>
    public static F12019UDPFormat.PacketLapDataNew ToPacketLapDataNew(
      F12019UDPFormat.PacketLapData packetLapData)
    {
      return new F12019UDPFormat.PacketLapDataNew()
      {
        m_header = packetLapData.m_header,
        m_lapData = new F12019UDPFormat.LapData[20]
        {
          packetLapData.m_lapData1,
          packetLapData.m_lapData2,
          packetLapData.m_lapData3,
          packetLapData.m_lapData4,
          packetLapData.m_lapData5,
          packetLapData.m_lapData6,
          packetLapData.m_lapData7,
          packetLapData.m_lapData8,
          packetLapData.m_lapData9,
          packetLapData.m_lapData10,
          packetLapData.m_lapData11,
          packetLapData.m_lapData12,
          packetLapData.m_lapData13,
          packetLapData.m_lapData14,
          packetLapData.m_lapData15,
          packetLapData.m_lapData16,
          packetLapData.m_lapData17,
          packetLapData.m_lapData18,
          packetLapData.m_lapData19,
          packetLapData.m_lapData20
        }
      };
    }

    /// <summary>
    /// Unlike the other packet converters, this one passes each participant slot through
    /// ToParticipantDataNew, because the name has to be decoded from raw bytes into a string.
    /// </summary>
    public static F12019UDPFormat.PacketParticipantDataNew ToPacketParticipantDataNew(
      F12019UDPFormat.PacketParticipantData packetParticipantData)
    {
      // All twenty slots are converted regardless of m_numActiveCars. Slots beyond the active
      // count still yield ParticipantDataNew objects, built from whatever bytes the packet held
      // there, so no element of the array is left null.
      return new F12019UDPFormat.PacketParticipantDataNew()
      {
        m_header = packetParticipantData.m_header,
        m_numActiveCars = packetParticipantData.m_numActiveCars,
        m_participants = new F12019UDPFormat.ParticipantDataNew[20]
        {
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants1),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants2),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants3),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants4),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants5),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants6),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants7),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants8),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants9),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants10),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants11),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants12),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants13),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants14),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants15),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants16),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants17),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants18),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants19),
          F12019UDPFormat.ToParticipantDataNew(packetParticipantData.m_participants20)
        }
      };
    }

    /// <summary>
    /// Copies the byte fields of one participant unchanged and replaces the 48 raw name bytes with
    /// the string produced by GetName. The name is the only field whose form changes.
    /// </summary>
    public static F12019UDPFormat.ParticipantDataNew ToParticipantDataNew(
      F12019UDPFormat.ParticipantData participantData)
    {
      return new F12019UDPFormat.ParticipantDataNew()
      {
        m_aiControlled = participantData.m_aiControlled,
        m_driverId = participantData.m_driverId,
        m_teamId = participantData.m_teamId,
        m_raceNumber = participantData.m_raceNumber,
        m_nationality = participantData.m_nationality,
        m_name = F12019UDPFormat.GetName(participantData.m_name_bytes),
        m_yourTelemetry = participantData.m_yourTelemetry
      };
    }

    /// <summary>
    /// Decodes a participant name in four steps. The 48 bytes are copied into an array in field
    /// order and decoded as UTF-8. Every NUL character is then stripped. Finally, the text is cut
    /// after the first ". " if one occurs past the start.
    /// </summary>
    private static string GetName(F12019UDPFormat.m_48Bytes m_name_bytes)
    {
      // Bytes that do not form valid UTF-8 decode to the replacement character U+FFFD instead of
      // throwing, because Encoding.UTF8 uses a replacement fallback. This includes a multi-byte
      // character split at the 48-byte limit.
      string str1 = Encoding.UTF8.GetString(new byte[48]
      {
        m_name_bytes.m_name1,
        m_name_bytes.m_name2,
        m_name_bytes.m_name3,
        m_name_bytes.m_name4,
        m_name_bytes.m_name5,
        m_name_bytes.m_name6,
        m_name_bytes.m_name7,
        m_name_bytes.m_name8,
        m_name_bytes.m_name9,
        m_name_bytes.m_name10,
        m_name_bytes.m_name11,
        m_name_bytes.m_name12,
        m_name_bytes.m_name13,
        m_name_bytes.m_name14,
        m_name_bytes.m_name15,
        m_name_bytes.m_name16,
        m_name_bytes.m_name17,
        m_name_bytes.m_name18,
        m_name_bytes.m_name19,
        m_name_bytes.m_name20,
        m_name_bytes.m_name21,
        m_name_bytes.m_name22,
        m_name_bytes.m_name23,
        m_name_bytes.m_name24,
        m_name_bytes.m_name25,
        m_name_bytes.m_name26,
        m_name_bytes.m_name27,
        m_name_bytes.m_name28,
        m_name_bytes.m_name29,
        m_name_bytes.m_name30,
        m_name_bytes.m_name31,
        m_name_bytes.m_name32,
        m_name_bytes.m_name33,
        m_name_bytes.m_name34,
        m_name_bytes.m_name35,
        m_name_bytes.m_name36,
        m_name_bytes.m_name37,
        m_name_bytes.m_name38,
        m_name_bytes.m_name39,
        m_name_bytes.m_name40,
        m_name_bytes.m_name41,
        m_name_bytes.m_name42,
        m_name_bytes.m_name43,
        m_name_bytes.m_name44,
        m_name_bytes.m_name45,
        m_name_bytes.m_name46,
        m_name_bytes.m_name47,
        m_name_bytes.m_name48
      });
      // Every NUL is removed, not only the trailing padding. Any non-zero bytes that follow the
      // first NUL are therefore kept and joined directly onto the text before them.
      string str2 = str1.Replace("\0", "");
      // Only the first occurrence counts. For example, "AB. CD" gives num = 2, so Substring(4)
      // returns "CD". A name with no ". " is returned unchanged.
      int num = str2.IndexOf(". ");
      // The test is num > 0, so a string that begins with ". " (num = 0) is not trimmed and keeps
      // its leading characters.
      if (num > 0)
        str2 = str2.Substring(num + 2);
      return str2;
    }

    /// <summary>
    /// Copies the header and gathers the twenty numbered CarSetupData fields into an array, with
    /// element k taken from m_carSetups(k+1).
    /// </summary>
    public static F12019UDPFormat.PacketCarSetupDataNew ToPacketCarSetupDataNew(
      F12019UDPFormat.PacketCarSetupData packetCarSetupData)
    {
      return new F12019UDPFormat.PacketCarSetupDataNew()
      {
        m_header = packetCarSetupData.m_header,
        m_carSetups = new F12019UDPFormat.CarSetupData[20]
        {
          packetCarSetupData.m_carSetups1,
          packetCarSetupData.m_carSetups2,
          packetCarSetupData.m_carSetups3,
          packetCarSetupData.m_carSetups4,
          packetCarSetupData.m_carSetups5,
          packetCarSetupData.m_carSetups6,
          packetCarSetupData.m_carSetups7,
          packetCarSetupData.m_carSetups8,
          packetCarSetupData.m_carSetups9,
          packetCarSetupData.m_carSetups10,
          packetCarSetupData.m_carSetups11,
          packetCarSetupData.m_carSetups12,
          packetCarSetupData.m_carSetups13,
          packetCarSetupData.m_carSetups14,
          packetCarSetupData.m_carSetups15,
          packetCarSetupData.m_carSetups16,
          packetCarSetupData.m_carSetups17,
          packetCarSetupData.m_carSetups18,
          packetCarSetupData.m_carSetups19,
          packetCarSetupData.m_carSetups20
        }
      };
    }

    /// <summary>
    /// Follows the same pattern as the other array converters, plus m_buttonStatus. That field sits
    /// after the twenty car slots in the raw struct and is copied as is.
    /// </summary>
    public static F12019UDPFormat.PacketCarTelemetryDataNew ToPacketCarTelemetryDataNew(
      F12019UDPFormat.PacketCarTelemetryData packetCarTelemetryData)
    {
      return new F12019UDPFormat.PacketCarTelemetryDataNew()
      {
        m_header = packetCarTelemetryData.m_header,
        m_carTelemetryData = new F12019UDPFormat.CarTelemetryData[20]
        {
          packetCarTelemetryData.m_carTelemetryData1,
          packetCarTelemetryData.m_carTelemetryData2,
          packetCarTelemetryData.m_carTelemetryData3,
          packetCarTelemetryData.m_carTelemetryData4,
          packetCarTelemetryData.m_carTelemetryData5,
          packetCarTelemetryData.m_carTelemetryData6,
          packetCarTelemetryData.m_carTelemetryData7,
          packetCarTelemetryData.m_carTelemetryData8,
          packetCarTelemetryData.m_carTelemetryData9,
          packetCarTelemetryData.m_carTelemetryData10,
          packetCarTelemetryData.m_carTelemetryData11,
          packetCarTelemetryData.m_carTelemetryData12,
          packetCarTelemetryData.m_carTelemetryData13,
          packetCarTelemetryData.m_carTelemetryData14,
          packetCarTelemetryData.m_carTelemetryData15,
          packetCarTelemetryData.m_carTelemetryData16,
          packetCarTelemetryData.m_carTelemetryData17,
          packetCarTelemetryData.m_carTelemetryData18,
          packetCarTelemetryData.m_carTelemetryData19,
          packetCarTelemetryData.m_carTelemetryData20
        },
        m_buttonStatus = packetCarTelemetryData.m_buttonStatus
      };
    }

    /// <summary>
    /// Copies the header and gathers the twenty numbered CarStatusData fields into an array, with
    /// element k taken from m_carStatusData(k+1).
    /// </summary>
    public static F12019UDPFormat.PacketCarStatusDataNew ToPacketCarStatusDataNew(
      F12019UDPFormat.PacketCarStatusData packetCarStatusData)
    {
      return new F12019UDPFormat.PacketCarStatusDataNew()
      {
        m_header = packetCarStatusData.m_header,
        m_carStatusData = new F12019UDPFormat.CarStatusData[20]
        {
          packetCarStatusData.m_carStatusData1,
          packetCarStatusData.m_carStatusData2,
          packetCarStatusData.m_carStatusData3,
          packetCarStatusData.m_carStatusData4,
          packetCarStatusData.m_carStatusData5,
          packetCarStatusData.m_carStatusData6,
          packetCarStatusData.m_carStatusData7,
          packetCarStatusData.m_carStatusData8,
          packetCarStatusData.m_carStatusData9,
          packetCarStatusData.m_carStatusData10,
          packetCarStatusData.m_carStatusData11,
          packetCarStatusData.m_carStatusData12,
          packetCarStatusData.m_carStatusData13,
          packetCarStatusData.m_carStatusData14,
          packetCarStatusData.m_carStatusData15,
          packetCarStatusData.m_carStatusData16,
          packetCarStatusData.m_carStatusData17,
          packetCarStatusData.m_carStatusData18,
          packetCarStatusData.m_carStatusData19,
          packetCarStatusData.m_carStatusData20
        }
      };
    }

    /// <summary>
    /// Holds the event kinds and the small structs that an event packet's detail bytes are read
    /// into.
    /// </summary>
    public class EventDataDetails
    {
      /// <summary>
      /// Members are numbered from 1, so default(EventTypeEnum), which is 0, matches no named
      /// member. ToEventDataNew always assigns one of the named values, falling back to Unknown
      /// (10).
      /// </summary>
      public enum EventTypeEnum
      {
        SessionStarted = 1,
        SessionEnded = 2,
        FastestLap = 3,
        Retirement = 4,
        DRSenabled = 5,
        DRSdisabled = 6,
        TeamMateInPits = 7,
        ChequeredFlag = 8,
        RaceWinner = 9,
        Unknown = 10,
      }

      /// <summary>
      /// With Pack = 1 the index byte is followed directly by the float, giving five bytes. Under
      /// default alignment the float would move to offset 4 and the struct would grow to eight
      /// bytes, larger than the five detail bytes.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct FastestLap
      {
        public byte vehicleIdx;
        public float lapTime;
      }

      /// <summary>
      /// A single vehicle index byte, the same shape as Retirement and TeamMateInPits. Because the
      /// three are separate types, a boxed value can be told apart by its runtime type as well as
      /// by eventType.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct RaceWinner
      {
        public byte vehicleIdx;
      }

      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct Retirement
      {
        public byte vehicleIdx;
      }

      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct TeamMateInPits
      {
        public byte vehicleIdx;
      }
    }

    /// <summary>
    /// Decoded form of an event packet. eventType says which struct, if any, is boxed in
    /// m_eventObject.
    /// </summary>
    public class EventDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.EventDataDetails.EventTypeEnum eventType;
      /// <summary>
      /// Holds a boxed FastestLap, RaceWinner, Retirement or TeamMateInPits for the matching
      /// eventType. It is null for every other type, including Unknown.
      /// </summary>
      public object m_eventObject;
    }

    /// <summary>
    /// Class form of the motion packet. It has the same fields as PacketMotionData, but the twenty
    /// per-car slots live in one array.
    /// </summary>
    public class PacketMotionDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      /// <summary>
      /// The field initializer only matters for an instance made with new alone, which then has
      /// twenty zeroed structs. ToPacketMotionDataNew replaces this array with its own.
      /// </summary>
      public F12019UDPFormat.CarMotionData[] m_carMotionData = new F12019UDPFormat.CarMotionData[20];
      public float m_suspensionPositionRL;
      public float m_suspensionPositionRR;
      public float m_suspensionPositionFL;
      public float m_suspensionPositionFR;
      public float m_suspensionVelocityRL;
      public float m_suspensionVelocityRR;
      public float m_suspensionVelocityFL;
      public float m_suspensionVelocityFR;
      public float m_suspensionAccelerationRL;
      public float m_suspensionAccelerationRR;
      public float m_suspensionAccelerationFL;
      public float m_suspensionAccelerationFR;
      public float m_wheelSpeedRL;
      public float m_wheelSpeedRR;
      public float m_wheelSpeedFL;
      public float m_wheelSpeedFR;
      public float m_wheelSlipRL;
      public float m_wheelSlipRR;
      public float m_wheelSlipFL;
      public float m_wheelSlipFR;
      public float m_localVelocityX;
      public float m_localVelocityY;
      public float m_localVelocityZ;
      public float m_angularVelocityX;
      public float m_angularVelocityY;
      public float m_angularVelocityZ;
      public float m_angularAccelerationX;
      public float m_angularAccelerationY;
      public float m_angularAccelerationZ;
      public float m_frontWheelsAngle;
    }

    /// <summary>
    /// Class form of the session packet. It carries no StructLayout, so its field order need not
    /// match SessionData; the marshal zones come last here, although they come before
    /// m_safetyCarStatus in the raw struct.
    /// </summary>
    public class PacketSessionDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public byte m_weather;
      public sbyte m_trackTemperature;
      public sbyte m_airTemperature;
      public byte m_totalLaps;
      public ushort m_trackLength;
      /// <summary>
      /// Typed as SessionType here, while SessionData keeps a plain byte. The conversion is an
      /// unchecked cast.
      /// </summary>
      public F12019UDPFormat.SessionType m_sessionType;
      public sbyte m_trackId;
      public byte m_formula;
      public ushort m_sessionTimeLeft;
      public ushort m_sessionDuration;
      public byte m_pitSpeedLimit;
      public byte m_gamePaused;
      public byte m_isSpectating;
      public byte m_spectatorCarIndex;
      public byte m_sliProNativeSupport;
      public byte m_numMarshalZones;
      public byte m_safetyCarStatus;
      public byte m_networkGame;
      /// <summary>
      /// Always holds 21 entries after conversion, independent of m_numMarshalZones.
      /// </summary>
      public F12019UDPFormat.MarshalZone[] m_marshalZones = new F12019UDPFormat.MarshalZone[21];
    }

    /// <summary>
    /// Class form of the lap packet: the header plus the twenty lap records as an array.
    /// </summary>
    public class PacketLapDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.LapData[] m_lapData = new F12019UDPFormat.LapData[20];
    }

    /// <summary>
    /// Class form of the participants packet. Each slot holds a decoded ParticipantDataNew rather
    /// than a raw struct.
    /// </summary>
    public class PacketParticipantDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public byte m_numActiveCars;
      /// <summary>
      /// Unlike the struct arrays, this default array holds twenty null references, because
      /// ParticipantDataNew is a class. ToPacketParticipantDataNew replaces it with an array whose
      /// every slot is filled.
      /// </summary>
      public F12019UDPFormat.ParticipantDataNew[] m_participants = new F12019UDPFormat.ParticipantDataNew[20];
    }

    /// <summary>
    /// Class form of one participant, with the name as a decoded string instead of 48 bytes.
    /// </summary>
    public class ParticipantDataNew
    {
      public byte m_aiControlled;
      public byte m_driverId;
      public byte m_teamId;
      public byte m_raceNumber;
      public byte m_nationality;
      /// <summary>
      /// Produced by GetName. NULs are removed, and any prefix up to and including the first ". "
      /// past position 0 is dropped.
      /// </summary>
      public string m_name;
      public byte m_yourTelemetry;
    }

    /// <summary>
    /// Class form of the setup packet: the header plus twenty setup records as an array.
    /// </summary>
    public class PacketCarSetupDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarSetupData[] m_carSetups = new F12019UDPFormat.CarSetupData[20];
    }

    /// <summary>
    /// Class form of the telemetry packet: the header, twenty telemetry records as an array, and
    /// the button word.
    /// </summary>
    public class PacketCarTelemetryDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarTelemetryData[] m_carTelemetryData = new F12019UDPFormat.CarTelemetryData[20];
      /// <summary>
      /// Copied from the raw packet, where it follows all twenty telemetry slots.
      /// </summary>
      public uint m_buttonStatus;
    }

    /// <summary>
    /// Class form of the status packet: the header plus twenty status records as an array.
    /// </summary>
    public class PacketCarStatusDataNew
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarStatusData[] m_carStatusData = new F12019UDPFormat.CarStatusData[20];
    }

    /// <summary>
    /// With Pack = 1, each car's motion record is 60 bytes (six floats, six shorts and six more
    /// floats) with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionData
    {
      public float m_worldPositionX;
      public float m_worldPositionY;
      public float m_worldPositionZ;
      public float m_worldVelocityX;
      public float m_worldVelocityY;
      public float m_worldVelocityZ;
      /// <summary>
      /// These direction components are stored as 16-bit integers, not floats. They are copied as
      /// raw shorts and are not scaled anywhere here.
      /// </summary>
      public short m_worldForwardDirX;
      public short m_worldForwardDirY;
      public short m_worldForwardDirZ;
      public short m_worldRightDirX;
      public short m_worldRightDirY;
      public short m_worldRightDirZ;
      public float m_gForceLateral;
      public float m_gForceLongitudinal;
      public float m_gForceVertical;
      public float m_yaw;
      public float m_pitch;
      public float m_roll;
    }

    /// <summary>
    /// Each car's setup record is 41 bytes with Pack = 1. m_fuelLoad starts at offset 37, an
    /// unaligned position that holds only because no padding is inserted.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetupData
    {
      public byte m_frontWing;
      public byte m_rearWing;
      public byte m_Differential_onThrottle;
      public byte m_Differential_offThrottle;
      public float m_frontCamber;
      public float m_rearCamber;
      public float m_frontToe;
      public float m_rearToe;
      public byte m_frontSuspension;
      public byte m_rearSuspension;
      public byte m_frontAntiRollBar;
      public byte m_rearAntiRollBar;
      public byte m_frontSuspensionHeight;
      public byte m_rearSuspensionHeight;
      public byte m_brakePressure;
      public byte m_brakeBias;
      public float m_frontTyrePressure;
      public float m_rearTyrePressure;
      public byte m_ballast;
      public float m_fuelLoad;
    }

    /// <summary>
    /// Each car's status record is 56 bytes with Pack = 1. m_fuelintank starts at offset 5,
    /// directly after five single-byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusData
    {
      public byte m_tractionControl;
      public byte m_antiLockBrakes;
      public byte m_fuelMix;
      public byte m_frontBrakeBias;
      public byte m_pitLimiterStatus;
      public float m_fuelintank;
      public float m_fuelCapacity;
      public float m_fuelRemainingLaps;
      public ushort m_maxRPM;
      public ushort m_idleRPM;
      public byte m_maxGears;
      public byte m_drsAllowed;
      public byte m_tyresWearRL;
      public byte m_tyresWearRR;
      public byte m_tyresWearFL;
      public byte m_tyresWearFR;
      public byte m_actualTyreCompound;
      public byte m_tyreVisualCompound;
      public byte m_tyresDamageRL;
      public byte m_tyresDamageRR;
      public byte m_tyresDamageFL;
      public byte m_tyresDamageFR;
      public byte m_frontLeftWingDamage;
      public byte m_frontRightWingDamage;
      public byte m_rearWingDamage;
      public byte m_engineDamage;
      public byte m_gearBoxDamage;
      /// <summary>
      /// Declared signed, unlike the byte fields around it, so a negative value keeps its sign
      /// through the copy.
      /// </summary>
      public sbyte m_vehicleFiaFlags;
      public float m_ersStoreEnergy;
      public byte m_ersDeployMode;
      public float m_ersHarvestedThisLapMGUK;
      public float m_ersHarvestedThisLapMGUH;
      public float m_ersDeployedThisLap;
    }

    /// <summary>
    /// Each car's telemetry record is 66 bytes with Pack = 1. m_throttle starts at offset 2,
    /// directly after the two-byte speed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryData
    {
      public ushort m_speed;
      public float m_throttle;
      public float m_steer;
      public float m_brake;
      public byte m_clutch;
      /// <summary>
      /// A signed byte, so values below zero are representable here, unlike in the unsigned fields
      /// nearby.
      /// </summary>
      public sbyte m_gear;
      public ushort m_engineRPM;
      public byte m_drs;
      public byte m_revLightsPercent;
      public ushort m_brakesTemperatureRL;
      public ushort m_brakesTemperatureRR;
      public ushort m_brakesTemperatureFL;
      public ushort m_brakesTemperatureFR;
      public ushort m_tyresSurfaceTemperatureRL;
      public ushort m_tyresSurfaceTemperatureRR;
      public ushort m_tyresSurfaceTemperatureFL;
      public ushort m_tyresSurfaceTemperatureFR;
      public ushort m_tyresInnerTemperatureRL;
      public ushort m_tyresInnerTemperatureRR;
      public ushort m_tyresInnerTemperatureFL;
      public ushort m_tyresInnerTemperatureFR;
      public ushort m_engineTemperature;
      public float m_tyresPressureRL;
      public float m_tyresPressureRR;
      public float m_tyresPressureFL;
      public float m_tyresPressureFR;
      public byte m_surfaceType1;
      public byte m_surfaceType2;
      public byte m_surfaceType3;
      public byte m_surfaceType4;
    }

    /// <summary>
    /// Raw event packet: the 23-byte header, four code bytes and five detail bytes, 32 bytes when
    /// marshalled. The two arrays are inlined by ByValArray, so this struct is not blittable, and
    /// its arrays are filled only when bytes are marshalled into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventData
    {
      public F12019UDPFormat.PacketHeader m_header;
      /// <summary>
      /// Four bytes that ToEventDataNew decodes as UTF-8 and matches against codes such as "CHQF"
      /// or "FTLP".
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      public byte[] m_eventStringCode;
      /// <summary>
      /// Five bytes, the size of the largest detail struct, FastestLap. The one-byte detail structs
      /// are narrower than this.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
      public byte[] m_eventDetails;
    }

    /// <summary>
    /// Each car's lap record is 41 bytes with Pack = 1: eight floats followed by nine single bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
      public float m_lastLapTime;
      public float m_currentLapTime;
      public float m_bestLapTime;
      public float m_sector1Time;
      public float m_sector2Time;
      public float m_lapDistance;
      public float m_totalDistance;
      public float m_safetyCarDelta;
      public byte m_carPosition;
      public byte m_currentLapNum;
      public byte m_pitStatus;
      public byte m_sector;
      public byte m_currentLapInvalid;
      public byte m_penalties;
      public byte m_gridPosition;
      public byte m_driverStatus;
      public byte m_resultStatus;
    }

    /// <summary>
    /// Five bytes per zone with Pack = 1. The 21 zones take up 105 bytes of SessionData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarshalZone
    {
      public float m_zoneStart;
      public sbyte m_zoneFlag;
    }

    /// <summary>
    /// Raw setup packet: the 23-byte header and twenty 41-byte setup records, 843 bytes with Pack =
    /// 1. The numbered fields keep every record inline, so the whole packet is one fixed block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarSetupData
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarSetupData m_carSetups1;
      public F12019UDPFormat.CarSetupData m_carSetups2;
      public F12019UDPFormat.CarSetupData m_carSetups3;
      public F12019UDPFormat.CarSetupData m_carSetups4;
      public F12019UDPFormat.CarSetupData m_carSetups5;
      public F12019UDPFormat.CarSetupData m_carSetups6;
      public F12019UDPFormat.CarSetupData m_carSetups7;
      public F12019UDPFormat.CarSetupData m_carSetups8;
      public F12019UDPFormat.CarSetupData m_carSetups9;
      public F12019UDPFormat.CarSetupData m_carSetups10;
      public F12019UDPFormat.CarSetupData m_carSetups11;
      public F12019UDPFormat.CarSetupData m_carSetups12;
      public F12019UDPFormat.CarSetupData m_carSetups13;
      public F12019UDPFormat.CarSetupData m_carSetups14;
      public F12019UDPFormat.CarSetupData m_carSetups15;
      public F12019UDPFormat.CarSetupData m_carSetups16;
      public F12019UDPFormat.CarSetupData m_carSetups17;
      public F12019UDPFormat.CarSetupData m_carSetups18;
      public F12019UDPFormat.CarSetupData m_carSetups19;
      public F12019UDPFormat.CarSetupData m_carSetups20;
    }

    /// <summary>
    /// Raw status packet: the 23-byte header plus twenty 56-byte records, 1143 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarStatusData
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarStatusData m_carStatusData1;
      public F12019UDPFormat.CarStatusData m_carStatusData2;
      public F12019UDPFormat.CarStatusData m_carStatusData3;
      public F12019UDPFormat.CarStatusData m_carStatusData4;
      public F12019UDPFormat.CarStatusData m_carStatusData5;
      public F12019UDPFormat.CarStatusData m_carStatusData6;
      public F12019UDPFormat.CarStatusData m_carStatusData7;
      public F12019UDPFormat.CarStatusData m_carStatusData8;
      public F12019UDPFormat.CarStatusData m_carStatusData9;
      public F12019UDPFormat.CarStatusData m_carStatusData10;
      public F12019UDPFormat.CarStatusData m_carStatusData11;
      public F12019UDPFormat.CarStatusData m_carStatusData12;
      public F12019UDPFormat.CarStatusData m_carStatusData13;
      public F12019UDPFormat.CarStatusData m_carStatusData14;
      public F12019UDPFormat.CarStatusData m_carStatusData15;
      public F12019UDPFormat.CarStatusData m_carStatusData16;
      public F12019UDPFormat.CarStatusData m_carStatusData17;
      public F12019UDPFormat.CarStatusData m_carStatusData18;
      public F12019UDPFormat.CarStatusData m_carStatusData19;
      public F12019UDPFormat.CarStatusData m_carStatusData20;
    }

    /// <summary>
    /// Raw telemetry packet: the header, twenty 66-byte records and a trailing four-byte
    /// m_buttonStatus, 1347 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarTelemetryData
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData1;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData2;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData3;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData4;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData5;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData6;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData7;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData8;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData9;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData10;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData11;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData12;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData13;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData14;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData15;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData16;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData17;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData18;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData19;
      public F12019UDPFormat.CarTelemetryData m_carTelemetryData20;
      /// <summary>
      /// Comes after the last car record, at offset 1343, so it is per packet rather than per car.
      /// </summary>
      public uint m_buttonStatus;
    }

    /// <summary>
    /// The common header at the start of every raw packet here, 23 bytes with Pack = 1.
    /// m_sessionUID sits at offset 6 with no alignment padding before it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
      public short m_packetFormat;
      public byte m_gameMajorVersion;
      public byte m_gameMinorVersion;
      public byte m_packetVersion;
      /// <summary>
      /// Declared as PacketType, whose underlying type is byte, so it still takes one byte of the
      /// layout. An id outside 0 to 7 is kept as an unnamed enum value.
      /// </summary>
      public F12019UDPFormat.PacketType m_packetId;
      public ulong m_sessionUID;
      public float m_sessionTime;
      public uint m_frameIdentifier;
      public byte m_playerCarIndex;
    }

    /// <summary>
    /// Raw lap packet: the header plus twenty 41-byte lap records, 843 bytes in all. This is the
    /// same length as PacketCarSetupData, so the two cannot be told apart by size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLapData
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.LapData m_lapData1;
      public F12019UDPFormat.LapData m_lapData2;
      public F12019UDPFormat.LapData m_lapData3;
      public F12019UDPFormat.LapData m_lapData4;
      public F12019UDPFormat.LapData m_lapData5;
      public F12019UDPFormat.LapData m_lapData6;
      public F12019UDPFormat.LapData m_lapData7;
      public F12019UDPFormat.LapData m_lapData8;
      public F12019UDPFormat.LapData m_lapData9;
      public F12019UDPFormat.LapData m_lapData10;
      public F12019UDPFormat.LapData m_lapData11;
      public F12019UDPFormat.LapData m_lapData12;
      public F12019UDPFormat.LapData m_lapData13;
      public F12019UDPFormat.LapData m_lapData14;
      public F12019UDPFormat.LapData m_lapData15;
      public F12019UDPFormat.LapData m_lapData16;
      public F12019UDPFormat.LapData m_lapData17;
      public F12019UDPFormat.LapData m_lapData18;
      public F12019UDPFormat.LapData m_lapData19;
      public F12019UDPFormat.LapData m_lapData20;
    }

    /// <summary>
    /// Raw motion packet: the header, twenty 60-byte car records, then thirty floats for the
    /// remaining fields, 1343 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketMotionData
    {
      public F12019UDPFormat.PacketHeader m_header;
      public F12019UDPFormat.CarMotionData m_carMotionData1;
      public F12019UDPFormat.CarMotionData m_carMotionData2;
      public F12019UDPFormat.CarMotionData m_carMotionData3;
      public F12019UDPFormat.CarMotionData m_carMotionData4;
      public F12019UDPFormat.CarMotionData m_carMotionData5;
      public F12019UDPFormat.CarMotionData m_carMotionData6;
      public F12019UDPFormat.CarMotionData m_carMotionData7;
      public F12019UDPFormat.CarMotionData m_carMotionData8;
      public F12019UDPFormat.CarMotionData m_carMotionData9;
      public F12019UDPFormat.CarMotionData m_carMotionData10;
      public F12019UDPFormat.CarMotionData m_carMotionData11;
      public F12019UDPFormat.CarMotionData m_carMotionData12;
      public F12019UDPFormat.CarMotionData m_carMotionData13;
      public F12019UDPFormat.CarMotionData m_carMotionData14;
      public F12019UDPFormat.CarMotionData m_carMotionData15;
      public F12019UDPFormat.CarMotionData m_carMotionData16;
      public F12019UDPFormat.CarMotionData m_carMotionData17;
      public F12019UDPFormat.CarMotionData m_carMotionData18;
      public F12019UDPFormat.CarMotionData m_carMotionData19;
      public F12019UDPFormat.CarMotionData m_carMotionData20;
      /// <summary>
      /// These thirty floats appear once per packet, after all twenty car records, not once per
      /// car.
      /// </summary>
      public float m_suspensionPositionRL;
      public float m_suspensionPositionRR;
      public float m_suspensionPositionFL;
      public float m_suspensionPositionFR;
      public float m_suspensionVelocityRL;
      public float m_suspensionVelocityRR;
      public float m_suspensionVelocityFL;
      public float m_suspensionVelocityFR;
      public float m_suspensionAccelerationRL;
      public float m_suspensionAccelerationRR;
      public float m_suspensionAccelerationFL;
      public float m_suspensionAccelerationFR;
      public float m_wheelSpeedRL;
      public float m_wheelSpeedRR;
      public float m_wheelSpeedFL;
      public float m_wheelSpeedFR;
      public float m_wheelSlipRL;
      public float m_wheelSlipRR;
      public float m_wheelSlipFL;
      public float m_wheelSlipFR;
      public float m_localVelocityX;
      public float m_localVelocityY;
      public float m_localVelocityZ;
      public float m_angularVelocityX;
      public float m_angularVelocityY;
      public float m_angularVelocityZ;
      public float m_angularAccelerationX;
      public float m_angularAccelerationY;
      public float m_angularAccelerationZ;
      public float m_frontWheelsAngle;
    }

    /// <summary>
    /// Raw participants packet: the header, one count byte and twenty 54-byte participant records,
    /// 1104 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantData
    {
      public F12019UDPFormat.PacketHeader m_header;
      /// <summary>
      /// Copied into PacketParticipantDataNew, but not used to limit which of the twenty slots are
      /// converted.
      /// </summary>
      public byte m_numActiveCars;
      public F12019UDPFormat.ParticipantData m_participants1;
      public F12019UDPFormat.ParticipantData m_participants2;
      public F12019UDPFormat.ParticipantData m_participants3;
      public F12019UDPFormat.ParticipantData m_participants4;
      public F12019UDPFormat.ParticipantData m_participants5;
      public F12019UDPFormat.ParticipantData m_participants6;
      public F12019UDPFormat.ParticipantData m_participants7;
      public F12019UDPFormat.ParticipantData m_participants8;
      public F12019UDPFormat.ParticipantData m_participants9;
      public F12019UDPFormat.ParticipantData m_participants10;
      public F12019UDPFormat.ParticipantData m_participants11;
      public F12019UDPFormat.ParticipantData m_participants12;
      public F12019UDPFormat.ParticipantData m_participants13;
      public F12019UDPFormat.ParticipantData m_participants14;
      public F12019UDPFormat.ParticipantData m_participants15;
      public F12019UDPFormat.ParticipantData m_participants16;
      public F12019UDPFormat.ParticipantData m_participants17;
      public F12019UDPFormat.ParticipantData m_participants18;
      public F12019UDPFormat.ParticipantData m_participants19;
      public F12019UDPFormat.ParticipantData m_participants20;
    }

    /// <summary>
    /// Byte-backed so it fits the one-byte id slot of PacketHeader. Members take the values 0 to 7
    /// in order, from Motion = 0 to Car_Status = 7.
    /// </summary>
    public enum PacketType : byte
    {
      Motion,
      Session,
      Lap_Data,
      Event,
      Participants,
      Car_Setups,
      Car_Telemetry,
      Car_Status,
    }

    /// <summary>
    /// One participant, 54 bytes with Pack = 1: five single bytes, 48 name bytes, then one more
    /// byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantData
    {
      public byte m_aiControlled;
      public byte m_driverId;
      public byte m_teamId;
      public byte m_raceNumber;
      public byte m_nationality;
      /// <summary>
      /// Kept as the m_48Bytes struct so the name stays inline in the fixed layout. GetName turns
      /// it into a string.
      /// </summary>
      public F12019UDPFormat.m_48Bytes m_name_bytes;
      public byte m_yourTelemetry;
    }

    /// <summary>
    /// Raw session packet, 149 bytes with Pack = 1: the 23-byte header, 19 bytes of scalar fields,
    /// 21 five-byte marshal zones and two trailing bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SessionData
    {
      public F12019UDPFormat.PacketHeader m_header;
      public byte m_weather;
      public sbyte m_trackTemperature;
      public sbyte m_airTemperature;
      public byte m_totalLaps;
      public ushort m_trackLength;
      /// <summary>
      /// A plain byte here. ToSessionDataNew casts it to SessionType without checking its range.
      /// </summary>
      public byte m_sessionType;
      public sbyte m_trackId;
      public byte m_formula;
      public ushort m_sessionTimeLeft;
      public ushort m_sessionDuration;
      public byte m_pitSpeedLimit;
      public byte m_gamePaused;
      public byte m_isSpectating;
      public byte m_spectatorCarIndex;
      public byte m_sliProNativeSupport;
      /// <summary>
      /// Copied across as is. It does not change how many of the 21 zone fields are read or
      /// converted.
      /// </summary>
      public byte m_numMarshalZones;
      /// <summary>
      /// The 21 zones start at offset 42 and are always present in the layout, whatever the count
      /// before them.
      /// </summary>
      public F12019UDPFormat.MarshalZone m_marshalZones1;
      public F12019UDPFormat.MarshalZone m_marshalZones2;
      public F12019UDPFormat.MarshalZone m_marshalZones3;
      public F12019UDPFormat.MarshalZone m_marshalZones4;
      public F12019UDPFormat.MarshalZone m_marshalZones5;
      public F12019UDPFormat.MarshalZone m_marshalZones6;
      public F12019UDPFormat.MarshalZone m_marshalZones7;
      public F12019UDPFormat.MarshalZone m_marshalZones8;
      public F12019UDPFormat.MarshalZone m_marshalZones9;
      public F12019UDPFormat.MarshalZone m_marshalZones10;
      public F12019UDPFormat.MarshalZone m_marshalZones11;
      public F12019UDPFormat.MarshalZone m_marshalZones12;
      public F12019UDPFormat.MarshalZone m_marshalZones13;
      public F12019UDPFormat.MarshalZone m_marshalZones14;
      public F12019UDPFormat.MarshalZone m_marshalZones15;
      public F12019UDPFormat.MarshalZone m_marshalZones16;
      public F12019UDPFormat.MarshalZone m_marshalZones17;
      public F12019UDPFormat.MarshalZone m_marshalZones18;
      public F12019UDPFormat.MarshalZone m_marshalZones19;
      public F12019UDPFormat.MarshalZone m_marshalZones20;
      public F12019UDPFormat.MarshalZone m_marshalZones21;
      public byte m_safetyCarStatus;
      public byte m_networkGame;
    }

    /// <summary>
    /// Byte-backed, with values 0 to 12 in declaration order; for example, 10 is Race and 12 is TT.
    /// </summary>
    public enum SessionType : byte
    {
      Unknown,
      P1,
      P2,
      P3,
      Short_P,
      Q1,
      Q2,
      Q3,
      Short_Q,
      OSQ,
      Race,
      Race_2,
      TT,
    }

    /// <summary>
    /// 48 separate byte fields form a fixed, inline 48-byte block that needs no array marshalling.
    /// GetName reads them in field order, m_name1 first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct m_48Bytes
    {
      public byte m_name1;
      public byte m_name2;
      public byte m_name3;
      public byte m_name4;
      public byte m_name5;
      public byte m_name6;
      public byte m_name7;
      public byte m_name8;
      public byte m_name9;
      public byte m_name10;
      public byte m_name11;
      public byte m_name12;
      public byte m_name13;
      public byte m_name14;
      public byte m_name15;
      public byte m_name16;
      public byte m_name17;
      public byte m_name18;
      public byte m_name19;
      public byte m_name20;
      public byte m_name21;
      public byte m_name22;
      public byte m_name23;
      public byte m_name24;
      public byte m_name25;
      public byte m_name26;
      public byte m_name27;
      public byte m_name28;
      public byte m_name29;
      public byte m_name30;
      public byte m_name31;
      public byte m_name32;
      public byte m_name33;
      public byte m_name34;
      public byte m_name35;
      public byte m_name36;
      public byte m_name37;
      public byte m_name38;
      public byte m_name39;
      public byte m_name40;
      public byte m_name41;
      public byte m_name42;
      public byte m_name43;
      public byte m_name44;
      public byte m_name45;
      public byte m_name46;
      public byte m_name47;
      public byte m_name48;
    }
  }
}
