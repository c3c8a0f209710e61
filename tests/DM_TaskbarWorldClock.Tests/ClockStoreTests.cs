/*
 * Checks ClockStore and ClockRecord against fixed expectations: the eight predefined clocks,
 * lookup by Id, a JSON round trip through ToString, the zone display name, and change notification
 * for TZ_ID. Each test builds its own store from CreateInitialPredefinedClocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using DM_TaskbarWorldClock;
using Xunit;

namespace DM_TaskbarWorldClock.Tests
{
    public class ClockStoreTests
    {
        [Fact]
        public void PredefinedStoreHoldsTheDefaultClocksWithDistinctIds()
        {
            ClockStore store = ClockStore.CreateInitialPredefinedClocks();

            Assert.Equal(new[] { "London", "Paris", "India", "Singapore", "Sydney", "Dallas", "Chicago", "Manila" },
                store.Select(c => c.ClockName));
            Assert.Equal("GMT Standard Time", store[0].TZ_ID);
            // Dallas and Chicago share one zone, so TZ_IDs may repeat while Ids must not.
            Assert.Equal(store[5].TZ_ID, store[6].TZ_ID);
            Assert.All(store, c => Assert.True(c.ShowClock));
            Assert.Equal(store.Count, store.Select(c => c.Id).Distinct().Count());
        }

        [Fact]
        public void ClockIsFoundByIdAndAnAbsentIdFindsNothing()
        {
            ClockStore store = ClockStore.CreateInitialPredefinedClocks();
            ClockRecord third = store[2];

            Assert.Equal(2, store.FirstIndexOfClock(third.Id));
            Assert.Same(third, store.FirstClockById(third.Id));
            // A fresh Guid matches no clock, so the index lookup gives -1 and the clock lookup
            // gives null.
            Assert.Equal(-1, store.FirstIndexOfClock(Guid.NewGuid()));
            Assert.Null(store.FirstClockById(Guid.NewGuid()));
        }

        [Fact]
        public void StoreWrittenAsJsonReadsBackWithItsIdsNamesZonesAndShowFlags()
        {
            ClockStore store = ClockStore.CreateInitialPredefinedClocks();
            store[1].ShowClock = false;
            store.Add(new ClockRecord { ClockName = "Added" });

            // ToString is read back as JSON, so it must write the store in a form System.Text.Json
            // can rebuild, including the changed flag and the added clock.
            ClockStore read = JsonSerializer.Deserialize<ClockStore>(store.ToString());

            Assert.Equal(
                store.Select(c => (c.Id, c.ClockName, c.TZ_ID, c.ShowClock)),
                read.Select(c => (c.Id, c.ClockName, c.TZ_ID, c.ShowClock)));
        }

        [Fact]
        public void TimeZoneDisplayNameIsTheZonesOrEmptyWhenTheZoneIsUnknown()
        {
            TimeZoneInfo zone = ClockStore.SystemTimeZones[0];

            Assert.Equal(zone.DisplayName, new ClockRecord { TZ_ID = zone.Id }.TimeZoneDisplayName);
            // Both an unknown id and an unset one give an empty string rather than an exception.
            Assert.Equal("", new ClockRecord { TZ_ID = "No Such Zone" }.TimeZoneDisplayName);
            Assert.Equal("", new ClockRecord().TimeZoneDisplayName);
        }

        [Fact]
        public void SettingTheZoneRaisesPropertyChangedForIt()
        {
            ClockRecord clock = new ClockRecord();
            List<string> changed = new List<string>();
            clock.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            clock.TZ_ID = "Tokyo Standard Time";

            // Exactly one notification is expected, named TZ_ID; no other property is reported.
            Assert.Equal(new[] { "TZ_ID" }, changed);
        }
    }
}
