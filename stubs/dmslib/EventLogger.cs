// Stands in for the outside dmslib event store. The events of a job are kept in events.xml in the
// job's folder of the server's store folder (see DB).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace dmslib
{
    public class EventType
    {
        public enum Types { undefined, information, warning, alarm }
        /// <summary>
        /// transitioning ends an active event of the same sender.
        /// </summary>
        public enum States { undefined, active, transitioning }

        public int databaseID;
        public int eventID;
        public DateTime Datetime;
        public string Text = "";
        public bool IsReadOnly;
        public string SenderName = "";
        public int TypeOfEventInt;
        public int EventStateInt;
        public bool Deleted;
        public DateTime ModificationDateTimeUTC;

        [XmlIgnore]
        public Types TypeOfEvent { get { return (Types)TypeOfEventInt; } set { TypeOfEventInt = (int)value; } }
        [XmlIgnore]
        public States EventState { get { return (States)EventStateInt; } set { EventStateInt = (int)value; } }
    }

    public class EventLogger
    {
        static readonly object fileLock = new object();
        readonly string path;

        public EventLogger(string identifier, MainData mainData, string ip)
        {
            path = Path.Combine(DB.ServerFolder(mainData, ip), identifier, "events.xml");
        }

        List<EventType> Load()
        {
            return File.Exists(path) ? Serialization.DeserializeObject<List<EventType>>(path) : new List<EventType>();
        }

        /// <summary>
        /// Events modified after modifiedAfter whose time lies within the job bounds; a default bound is open.
        /// Deleted events are included unless withoutDeleted, so readers can drop them. False when the store
        /// can't be read; events is then empty.
        /// </summary>
        public bool TryGetSavedEvents(ref List<EventType> events, DateTime modifiedAfter, bool withoutDeleted, DateTime jobStart, DateTime jobEnd)
        {
            events = new List<EventType>();
            List<EventType> all;
            lock (fileLock) all = Load();
            if (all == null) return false;
            events = all.Where(e => e.ModificationDateTimeUTC > modifiedAfter
                && (jobStart == new DateTime() || e.Datetime >= jobStart)
                && (jobEnd == new DateTime() || e.Datetime <= jobEnd)
                && !(withoutDeleted && e.Deleted)).ToList();
            return true;
        }

        /// <summary>
        /// Numbers the events that are not deleted 1, 2, ... in time order; deleted ones get 0.
        /// </summary>
        public static void AssignEventIDs(List<EventType> events)
        {
            int id = 1;
            foreach (var e in events.OrderBy(x => x.Datetime).ThenBy(x => x.databaseID))
                e.eventID = e.Deleted ? 0 : id++;
        }

        static bool Ends(EventType later, EventType ev)
        {
            return later.EventState == EventType.States.transitioning && !later.Deleted && !string.IsNullOrEmpty(ev.SenderName)
                && later.SenderName == ev.SenderName && later.Datetime >= ev.Datetime && later.databaseID != ev.databaseID;
        }

        /// <summary>
        /// Active or undefined events that no later transitioning event of the same sender has ended.
        /// </summary>
        public static List<EventType> GetActiveEvents(List<EventType> events)
        {
            return events.Where(e => (e.EventState == EventType.States.active || e.EventState == EventType.States.undefined)
                && !events.Exists(x => Ends(x, e))).ToList();
        }

        /// <summary>
        /// Events that are no longer active after newEvents: the transitioning or deleted new ones, and the
        /// events of allEvents that one of them ends.
        /// </summary>
        public static List<EventType> GetDeactivatedEvents(List<EventType> allEvents, List<EventType> newEvents)
        {
            var result = newEvents.Where(e => e.EventState == EventType.States.transitioning || e.Deleted).ToList();
            result.AddRange(allEvents.Where(e => !result.Contains(e) && newEvents.Exists(x => Ends(x, e))));
            return result;
        }

        void Change(Action<List<EventType>> change)
        {
            lock (fileLock)
            {
                var all = Load() ?? new List<EventType>();
                change(all);
                Serialization.SerializeObject(path, all);
            }
        }

        /// <summary>
        /// Stores a new event under the next free databaseID.
        /// </summary>
        public void AddEvent(EventType ev)
        {
            Change(all =>
            {
                ev.databaseID = all.Count == 0 ? 1 : all.Max(x => x.databaseID) + 1;
                ev.ModificationDateTimeUTC = DateTime.UtcNow;
                all.Add(ev);
            });
        }

        /// <summary>
        /// Replaces the stored event with the same databaseID; read-only events stay as they are.
        /// </summary>
        public void EditEvent(EventType ev)
        {
            Change(all =>
            {
                int i = all.FindIndex(x => x.databaseID == ev.databaseID);
                if (i == -1 || all[i].IsReadOnly) return;
                ev.ModificationDateTimeUTC = DateTime.UtcNow;
                all[i] = ev;
            });
        }

        /// <summary>
        /// Marks the event deleted, so the next read hands the deletion to the readers.
        /// </summary>
        public void DeleteEvent(int databaseID)
        {
            Change(all =>
            {
                var ev = all.Find(x => x.databaseID == databaseID);
                if (ev == null || ev.IsReadOnly) return;
                ev.Deleted = true;
                ev.ModificationDateTimeUTC = DateTime.UtcNow;
            });
        }
    }
}
