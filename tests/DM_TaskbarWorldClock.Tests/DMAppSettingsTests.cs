/*
 * Writes JSON to a temporary file, runs DMAppSettings' private Load on it through reflection, and
 * reads the result's properties by name. The file is deleted afterwards even when Load throws. The
 * test checks that saved values are taken and absent ones keep their defaults, and that a
 * truncated, empty or null document gives default settings.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using DM_TaskbarWorldClock;
using Xunit;

namespace DM_TaskbarWorldClock.Tests
{
    /// <summary>
    /// DMAppSettings cannot be constructed without WPF (its constructor asks DMUtils for the executable's
    /// folder), so its own Load is called on an instance that skipped the constructor.
    /// </summary>
    public class DMAppSettingsTests
    {
        private static object Load(string json)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, json);
            try
            {
                object settings = RuntimeHelpers.GetUninitializedObject(typeof(DMAppSettings));
                MethodInfo load = typeof(DMAppSettings).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Instance);
                // The settings checked are the ones Load returns, not the uninitialized receiver.
                return load.Invoke(settings, new object[] { file });
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static object Read(object settings, string name)
        {
            return settings.GetType().GetProperty(name).GetValue(settings);
        }

        [Fact]
        public void SettingsFileIsReadAndATruncatedOrNullFileGivesTheDefaults()
        {
            object saved = Load("{\"FontSize\": 14.0, \"Use24HClockFormat\": false}");
            Assert.Equal(14.0, Read(saved, "FontSize"));
            Assert.Equal(false, Read(saved, "Use24HClockFormat"));
            // The file names no clocks, so the store falls back to the eight predefined ones.
            Assert.Equal(8, ((ClockStore)Read(saved, "ClockStore")).Count);

            foreach (string broken in new[] { "{\"FontSize\": 14", "", "null" })
            {
                object settings = Load(broken);
                // 12 and "Verdana" are the default font size and family.
                Assert.Equal(12.0, Read(settings, "FontSize"));
                Assert.Equal("Verdana", Read(settings, "FontFamily"));
            }
        }
    }
}
