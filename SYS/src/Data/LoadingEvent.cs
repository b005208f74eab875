/*
 * Carries one event record: an id, a type, and an optional message and duration. The four
 * constructors cover each mix of the optional fields, and any field not passed keeps its default.
 */
using System;

namespace SYS.Data
{
    public class LoadingEvent
    {
        public LoadingEvent(string id, LoadingEventType type)
        {
            Id = id;
            Type = type;
        }

        public LoadingEvent(string id, LoadingEventType type, string message)
        {
            Id = id;
            Type = type;
            Message = message;
        }

        public LoadingEvent(string id, LoadingEventType type, string message, long duration)
        {
            Id = id;
            Type = type;
            Message = message;
            Duration = duration;
        }

        /// <summary>
        /// Message stays null here, and the first two constructors likewise leave Duration at zero.
        /// </summary>
        public LoadingEvent(string id, LoadingEventType type, long duration)
        {
            Id = id;
            Type = type;
            Duration = duration;
        }

        public string Id { get; set; }

        public LoadingEventType Type { get; set; }

        public string Message { get; set; }

        public long Duration { get; set; }

        /// <summary>
        /// Nested, so outside code names it LoadingEvent.LoadingEventType; members carry explicit
        /// values 0 to 3.
        /// </summary>
        public enum LoadingEventType
        {
            Start = 0x00,
            Finish = 0x01,
            Success = 0x02,
            Failed = 0x03
        }
    }
}
