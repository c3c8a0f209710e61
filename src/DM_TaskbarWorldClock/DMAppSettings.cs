/*
 * Keeps the application's settings in one shared instance that the UI binds to. The private
 * constructor loads a JSON file beside the executable into a private Settings object, and each
 * public property reads or writes that object and raises PropertyChanged. Changes stay in memory
 * until Persist writes the whole object back. Restore reloads the file and pushes every value
 * through the public setters, so bound controls refresh. LaunchOnLogin is not stored in the file;
 * it reflects whether the user's Startup folder holds a shortcut to the running executable.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using IWshRuntimeLibrary;

namespace DM_TaskbarWorldClock
{
    // Main Intent - Holds and Manages Application Settings
    //
    //             - Holds state in real time for UI buttons to set state

    class DMAppSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once by the static initializer, so the file is read the first time the class is
        /// touched; GetInstance returns this same object.
        /// </summary>
        internal static DMAppSettings Shared { get; } = new DMAppSettings();

        private Settings _settings;
        private readonly String settingsFile;

        public static DMAppSettings GetInstance()
        {
            return Shared;
        }

        private DMAppSettings()
        {
            string executingDirectory = DMUtils.GetExecutingAssemblyDirectory();
            // The settings live in the executable's own folder, not in a per-user folder.
            settingsFile = Path.Combine(executingDirectory, "DM_TaskbarWorldClockSettings.json");
            _settings = Load(settingsFile);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter below raises the
        /// event for itself without passing a string.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Persist()
        {
            // Serializes the whole Settings object, ClockStore included, and overwrites the file
            // in full; write errors are not caught here.
            string jsonOutput = JsonSerializer.Serialize(_settings, new JsonSerializerOptions { WriteIndented = true });
            using (StreamWriter sw = new StreamWriter(settingsFile))
            {
                sw.Write(jsonOutput);
            }
        }
        public void Restore()
        {
            // Loads saved version, and assigns to the properties
            // Warning : this doesn't persist HOWEVER we don't want to write blank settings because there was no file

            Settings tmpSettings = Load(settingsFile);
            // For each Settings property, sets the same-named public property on this object, so
            // every value goes through a setter and raises PropertyChanged; each Settings property
            // needs a public counterpart here.
            foreach (PropertyInfo property in _settings.GetType().GetProperties())
            {
                var value = property.GetValue(tmpSettings);

                var propertyInfo = this.GetType().GetProperty(property.Name);
                propertyInfo.SetValue(this, value);
            }
        }
        /// <summary>
        /// True when the file cannot be read, is not valid JSON, has a non-object root
        /// (EnumerateObject then throws and is caught), or is an object with no members; "{}" gives
        /// true, "{\"FontSize\":12}" gives false.
        /// </summary>
        public bool IsEmpty()
        {
            // check if there are any properties in JSON;

            string strOutput = "";
            try
            {
                using (StreamReader sr = new StreamReader(settingsFile))
                {
                    strOutput = sr.ReadToEnd();
                }
            }
            catch (IOException)
            {
                return true;
            }
            try
            {
                using JsonDocument doc = JsonDocument.Parse(strOutput);
                return !doc.RootElement.EnumerateObject().Any();
            }
            catch (Exception) 
            {
                return true;
            }
        }
        /// <summary>
        /// A missing, unreadable or malformed file, or one holding just "null", yields defaults
        /// from the Settings initialisers.
        /// </summary>
        private Settings Load(string settingsFile)
        {
            // Move JSON Output in Settings and End

            string strOutput = "";
            try
            {
                using (StreamReader sr = new StreamReader(settingsFile))
                {
                    strOutput = sr.ReadToEnd(); 
                }
            }
            catch (IOException)
            {
                return new Settings(); 
            }
            try
            {
                // Members absent from the file keep their initialiser values, so a file holding
                // only FontSize still gets the predefined clocks.
                return JsonSerializer.Deserialize<Settings>(strOutput) ?? new Settings();
            }
            catch (JsonException)
            {
                return new Settings();
            }
        }
        /// <summary>
        /// Manages a .lnk named after the executable in the current user's Startup folder, through
        /// the Windows Script Host COM object.
        /// </summary>
        private static class AppStartupShortcut
        {
            private static String shortcutFullPath;
            private static String targetFullPath;

            static AppStartupShortcut()
            {
                string startupSpecial = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                targetFullPath = DMUtils.GetCurrentExecutableFullName();
                String shortcutName = Path.GetFileNameWithoutExtension(targetFullPath) + ".lnk";
                shortcutFullPath = Path.Combine(startupSpecial, shortcutName);
            }
            internal static bool Exists()
            {
                WshShell wsh = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(shortcutFullPath);
                // CreateShortcut also returns an object for a path with no file, whose target is
                // empty, so this is true only when the shortcut exists and points at this exact
                // executable path; a copy run from another folder reports false.
                return (shortcut.TargetPath == targetFullPath);
            }
            internal static bool Create()
            {
                WshShell wsh = new WshShell();
                IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(shortcutFullPath);
                shortcut.TargetPath = targetFullPath;
                // Save writes or overwrites the .lnk; failures throw rather than return false.
                shortcut.Save();
                return true;
            }
            internal static bool Delete()
            {
                try
                {
                    // Deleting a file that is absent does not throw, so false means an error such
                    // as denied access.
                    System.IO.File.Delete(shortcutFullPath);
                }
                catch (Exception) {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Serialized shape of the file; the defaults below apply on first run and to members
        /// missing from the file.
        /// </summary>
        private class Settings
        {
            public bool Use24HClockFormat
            {
                get; set;
            } = true;
            public bool ShowLocalOffset
            {
                get; set;
            } = true;
            public bool ShowLocalClock
            {
                get; set;
            } = true;
            public bool ShowCurrentTimeZone
            {
                get; set;
            } = true;
            public String FontFamily
            {
                get; set;
            } = "Verdana";
            public double FontSize
            {
                get; set;
            } = 12.0;

            public ClockStore ClockStore
            {
                get; set;
            } = ClockStore.CreateInitialPredefinedClocks();

           public Settings()
            {
                // constructor called by JSON
            }
        }
        /// <summary>
        /// Setters do not compare old and new values, so assigning the same value still raises
        /// PropertyChanged.
        /// </summary>
        public bool Use24HClockFormat
        {
            get { return _settings.Use24HClockFormat; }
            set { _settings.Use24HClockFormat = value; 
                NotifyPropertyChanged();
            }
        }
        public bool ShowLocalOffset
        {
            get { return _settings.ShowLocalOffset; }
            set
            {
                _settings.ShowLocalOffset = value;
                NotifyPropertyChanged();
            }
        }
        public bool ShowLocalClock
        {
            get { return _settings.ShowLocalClock; }
            set
            {
                _settings.ShowLocalClock = value;
                NotifyPropertyChanged();
            }
        }
        public bool ShowCurrentTimeZone
        {
            get { return _settings.ShowCurrentTimeZone; }
            set
            {
                _settings.ShowCurrentTimeZone = value;
                NotifyPropertyChanged();
            }
        }
        public String FontFamily
        {
            get { return _settings.FontFamily; }
            set
            {
                _settings.FontFamily = value;
                NotifyPropertyChanged();
            }
        }
        public double FontSize
        {
            get { return _settings.FontSize; }
            set
            {
                _settings.FontSize= value;
                NotifyPropertyChanged();
            }
        }
        public ClockStore ClockStore
        {
            get { return _settings.ClockStore; }
            set 
            {
                // Fires only when the store reference is replaced; changes made inside the
                // ClockStore raise nothing here.
                _settings.ClockStore = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Nothing is cached: every read checks the shortcut on disk, and Persist and Restore leave
        /// it alone.
        /// </summary>
        public bool LaunchOnLogin
        {
            get
            {
                return AppStartupShortcut.Exists();
            }
            set
            {
                if (value == true)
                {
                    AppStartupShortcut.Create();
                }
                else
                {
                    AppStartupShortcut.Delete();
                }
                // Raised whether or not Create or Delete succeeded; listeners rereading the getter
                // see the actual disk state.
                NotifyPropertyChanged();
            }
        }

    }
}
