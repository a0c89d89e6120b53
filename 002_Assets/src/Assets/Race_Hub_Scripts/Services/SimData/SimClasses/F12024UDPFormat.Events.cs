/*
 * Turns the F1 23 event packet's four-letter code into the F1 24 event type, and decodes details
 * for the events that have them. Only the session start, lights out and flashback codes are
 * recognised; any other code becomes Unknown with no details object.
 */
using System.Runtime.InteropServices;
using System.Text;
using Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    // Event packets: the four letter code read into an event type, and the details each event reads its own way
    public partial class F12024UDPFormat
    {
        public static EventDataNew24 ToEventDataNew(F12023UDPFormat.EventData23 eventData)
        {
            EventDataNew24 eventDataNew = new EventDataNew24();
            // GetString uses every byte of the array, so an extra byte such as a trailing zero
            // makes the text differ and ends in Unknown.
            switch (Encoding.UTF8.GetString(eventData.m_eventStringCode))
            {
                case "SSTA":
                    eventDataNew.eventType = EventDataDetails24.EventTypeEnum.SessionStarted;
                    break;
                case "LGOT":
                    eventDataNew.eventType = EventDataDetails24.EventTypeEnum.LightsOut;
                    break;
                case "FLBK":
                    eventDataNew.eventType = EventDataDetails24.EventTypeEnum.Flashback;
                    // Only here is m_eventObject filled; for every other type it stays null.
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<EventDataDetails24.Flashback>(eventData.m_eventDetails);
                    break;
                default:
                    eventDataNew.eventType = EventDataDetails24.EventTypeEnum.Unknown;
                    break;
            }
            return eventDataNew;
        }

        public class EventDataDetails24
        {
            public enum EventTypeEnum : int
            {
                SessionStarted = 1,
                LightsOut = 13,
                Flashback = 16,
                Unknown = 99,
            }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Flashback
            {
                /// <summary>
                /// Eight bytes from the start of m_eventDetails: the frame identifier, then the
                /// session time.
                /// </summary>
                public uint flashbackFrameIdentifier;
                public float flashbackSessionTime;
            }
        }

        public class EventDataNew24
        {
            public EventDataDetails24.EventTypeEnum eventType;
            public object m_eventObject;
        }
    }
}
