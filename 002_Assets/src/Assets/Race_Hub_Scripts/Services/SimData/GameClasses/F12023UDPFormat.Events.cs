/*
 * Turns a raw EventData23 into an EventDataNew: it copies the header, decodes the four code bytes
 * as UTF-8 text and picks the event type from that text. Only the flashback case reads the 12
 * detail bytes, as an F1 2021 structure; every other code leaves m_eventObject at its default
 * null.
 */
using System.Runtime.InteropServices;
using System.Text;
using Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // Event packets: the four letter code read into an event type, and the details each event reads its own way
    public partial class F12023UDPFormat
    {
        public static EventDataNew ToEventDataNew(EventData23 eventData)
        {
            EventDataNew eventDataNew = new EventDataNew();
            eventDataNew.m_header = eventData.m_header;
            // The four bytes must match a case exactly: any other bytes, including the same
            // letters in a different case, fall to Unknown.
            switch (Encoding.UTF8.GetString(eventData.m_eventStringCode))
            {
                case "SSTA":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.SessionStarted;
                    break;
                case "LGOT":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.LightsOut;
                    break;
                case "FLBK":
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Flashback;
                    // The structure is stored in an object field, so a reader must cast
                    // m_eventObject back to the F12021 Flashback type to use it.
                    eventDataNew.m_eventObject = ByteCaster.GetStructure<F12021UDPFormat.EventDataDetails.Flashback>(eventData.m_eventDetails);
                    break;
                default:
                    eventDataNew.eventType = EventDataDetails.EventTypeEnum.Unknown;
                    break;
            }
            return eventDataNew;
        }

        public class EventDataDetails
        {
            // the details of an event keep the layout of F1 2021 (F12021UDPFormat.EventDataDetails)
            public enum EventTypeEnum : int
            {
                SessionStarted = 1,
                LightsOut = 13,
                Flashback = 16,
                Unknown = 18,
            }
        }

        public class EventDataNew
        {
            public PacketHeader23 m_header;
            public EventDataDetails.EventTypeEnum eventType;
            public object m_eventObject;
        }
    }
}
