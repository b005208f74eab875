/*
 * Holds one loading notification: an identifier, a stage kind, and optionally a text message and a
 * duration, with four constructors for the combinations and properties that stay settable
 * afterwards.
 */
using System;

namespace RPT.Data
{
    public class LoadingEvent
    {             
        public enum LoadingEventType
        {
            Start,
            Finish,
            Success,
            Failed,
        }
        /// <summary>
        /// Message stays null and Duration stays 0 here, so a reader cannot tell an omitted
        /// duration from a real zero.
        /// </summary>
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
        /// Message is left null when only a duration is given.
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
    }
}
