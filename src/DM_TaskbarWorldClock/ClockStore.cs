/*
 * Defines the clock record and an observable collection of records that the app keeps in its
 * settings. ClockRecord holds a display name, a Windows time zone id, a visibility flag and a Guid
 * identity, and only TZ_ID raises PropertyChanged. ClockStore adds lookups by Guid, a shared list
 * of system time zones and a factory for a default set of clocks. Both types turn themselves into
 * JSON through ToString.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DM_TaskbarWorldClock
{
    public class ClockRecord : INotifyPropertyChanged
    {
        private string _TZ_ID;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the TZ_ID setter raises the
        /// event for "TZ_ID"; changes to ClockName and ShowClock raise nothing.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string ClockName { get; set; }

        /// <summary>
        /// The zone is looked up on every read; a null or unknown id makes FindSystemTimeZoneById
        /// throw, and the getter then returns an empty string.
        /// </summary>
        public string TimeZoneDisplayName
        {
            get
            {
                try
                {
                    var tz = TimeZoneInfo.FindSystemTimeZoneById(TZ_ID);
                    return tz.DisplayName;
                }
                catch (Exception )
                { }
                return "";
            }
        }

        [JsonInclude]
        public string TZ_ID
        {
            get { return _TZ_ID; }
            set
            {
                _TZ_ID = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// JsonInclude lets the deserializer set Id through its private setter, so a record read
        /// back keeps its stored Guid instead of the new one from the initializer.
        /// </summary>
        [JsonInclude]
        public Guid Id { get; private set; } = Guid.NewGuid();

        public bool ShowClock { get; set; } = true;

        public override string ToString()
        {
            // Serializes the public properties, including the computed TimeZoneDisplayName.
            return JsonSerializer.Serialize(this);
        }
    }

    internal class ClockStore : ObservableCollection<ClockRecord>
    {
        /// <summary>
        /// Built once per process from the system list, so later changes to time zones do not
        /// update it.
        /// </summary>
        public static IReadOnlyList<TimeZoneInfo> SystemTimeZones { get; } =
            new List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones()).AsReadOnly();

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Returns null when no clock has the id.
        /// </summary>
        internal ClockRecord FirstClockById(Guid id)
        {
            var index = FirstIndexOfClock(id);
            if (index < 0)
                return null;
            return this[index];
        }

        /// <summary>
        /// Scans linearly from the front, so with duplicate ids the earliest record wins; it
        /// returns -1 when the id is absent or the store is empty.
        /// </summary>
        internal int FirstIndexOfClock(Guid id)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Id == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Makes eight clocks, all shown, each with its own new Guid; Dallas and Chicago share
        /// Central Standard Time.
        /// </summary>
        internal static ClockStore CreateInitialPredefinedClocks()
        {
            ClockStore store = new ClockStore();

            ClockRecord clock;

            // A new ClockRecord is created for every entry, so each gets a distinct Guid; only the
            // variable is reused.
            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "London";
            clock.TZ_ID = "GMT Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "Paris";
            clock.TZ_ID = "Romance Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "India";
            clock.TZ_ID = "India Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "Singapore";
            clock.TZ_ID = "Singapore Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "Sydney";
            clock.TZ_ID = "AUS Eastern Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "Dallas";
            clock.TZ_ID = "Central Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "Chicago";
            clock.TZ_ID = "Central Standard Time";
            store.Add(clock);

            clock = new ClockRecord();
            clock.ShowClock = true;
            clock.ClockName = "Manila";
            clock.TZ_ID = "Taipei Standard Time";
            store.Add(clock);

            return store;
        }
    }
}
