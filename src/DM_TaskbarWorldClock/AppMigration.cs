/*
 * On first run, when settings are empty, copies clocks and the launch-at-login flag from the older
 * version's per-user registry entries into DMAppSettings.Shared. It can then uninstall that older
 * MSI-installed product, and a topmost progress window is shown meanwhile. MigrateFromOlderVersion
 * is the entry point: it shows the window, calls ImportAndUninstall and closes the window. The
 * registry is read and settings are persisted before any uninstall step. The registry key, the Run
 * value, the WMI product, the processes and the data folder are all found through appName.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Diagnostics;
using System.Management;

namespace DM_TaskbarWorldClock
{
    internal static class AppMigration
    {
        /// <summary>
        /// The full executable name with path and extension removed; for example,
        /// C:\Apps\DM_TaskbarWorldClock.exe gives DM_TaskbarWorldClock.
        /// </summary>
        private static string appName = Path.GetFileNameWithoutExtension(DMUtils.GetCurrentExecutableFullName());

        internal static bool MigrateFromOlderVersion(bool performUninstall)
        {
            // A non-empty store means there are settings already, so it reports success without
            // reading the registry or uninstalling anything.
            if (!DMAppSettings.Shared.IsEmpty())
            {
                return true;
            }

            // 250 caps the width of the message panel in device-independent units, so longer text
            // wraps instead of widening the window.
            Window windowIndeterminateProgressBar = CreateIndeterminateProgressBar("Please wait while " + DMUtils.assemblyTitle + " starts for the first time...", 250);
            windowIndeterminateProgressBar.Show();
            // The window stays open for the whole import and uninstall and is closed whatever the
            // result.
            bool bSuccess = ImportAndUninstall(performUninstall);
            windowIndeterminateProgressBar.Close();
            return bSuccess;
        }

        private static bool ImportAndUninstall(bool performUninstall)
        {
            // ----------  Get data from Registry and load it into the DMAppSettings.Shared Store. ----------
            try
            {
                ClockStore storeClocks = GetClocksFromRegistry();

                // Clocks replace the store only when the registry held at least one; a missing key
                // (null) or a key with no subkeys leaves the store as it was.
                if (storeClocks != null && storeClocks.Count > 0)
                {
                    DMAppSettings.Shared.ClockStore = storeClocks;
                    DMAppSettings.Shared.Persist();
                }

                bool bLaunchOnLogin = GetIsLaunchOnStartupFromRegistry();
                // LaunchOnLogin is set whether or not clocks were found; any exception while
                // reading returns false and skips the uninstall.
                DMAppSettings.Shared.LaunchOnLogin = bLaunchOnLogin;
            }
            catch (Exception) { return false; }

            if (performUninstall)
                UninstallOlderVersion();
            return true;
        }

        private static bool GetIsLaunchOnStartupFromRegistry()
        {
            using RegistryKey rkStart = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
            // Only the presence of a value named appName under the Run key matters, not what it
            // contains.
            bool bLaunchOnLogin = (rkStart.GetValue(appName ?? "") != null);
            return bLaunchOnLogin;
        }

        private static ClockStore GetClocksFromRegistry()
        {
            string strSubKeyPath = @"SOFTWARE";
            // For example, this gives SOFTWARE\DM_TaskbarWorldClock, opened under
            // HKEY_CURRENT_USER.
            string strAppRegKey = strSubKeyPath + @"\" + appName;

            ClockStore storeClocks = new ClockStore();
            using RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(strAppRegKey);
            if (rkApp == null) return null;
            // Each subkey is one clock; the subkey names themselves are not stored.
            foreach (string strSubKeyName in rkApp.GetSubKeyNames())
            {
                ClockRecord rec = new ClockRecord();

                using RegistryKey rkSubKey = rkApp.OpenSubKey(strSubKeyName);
                rec.ClockName = (string)rkSubKey.GetValue("ClockName");
                rec.TZ_ID = (string)rkSubKey.GetValue("TZ_ID");
                // ShowClock must be a DWORD, and any non-zero value means shown; if the value is
                // missing, unboxing null throws, and ImportAndUninstall turns that into a false
                // result.
                rec.ShowClock = ((int)rkSubKey.GetValue("ShowClock") == 0 ? false : true);
                storeClocks.Add(rec);
            }
            return storeClocks;
        }

        private static bool UninstallOlderVersion()
        {
            // A product is removed only if its version compares lower than 2.0; for example, 1.5
            // is removed and 2.0 is kept, and an unparsable version leaves installedVersion null,
            // which CompareTo also ranks lower.
            Version OlderVersionMaximum = new Version(2, 0);
            try
            {
                // Query for any matching products installed with the MSI installer
                string escapedAppName = (appName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                // Backslashes and single quotes in the name are escaped before it goes inside the
                // quoted WQL string.
                ManagementObjectSearcher searcher =
                   new ManagementObjectSearcher("SELECT * FROM Win32_Product WHERE NAME = '" + escapedAppName + "'");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    try
                    {
                        Version installedVersion = null;
                        Version.TryParse((string)queryObj["Version"], out installedVersion);

                        // The returned Name is also checked for an exact match before anything is
                        // removed.
                        if ((queryObj["Name"].ToString() == appName) && (OlderVersionMaximum.CompareTo(installedVersion) > 0))
                        {
                            int currentProcessId = Process.GetCurrentProcess().Id;
                            int currentSessionID = Process.GetCurrentProcess().SessionId;
                            // Same-named processes in the current session are killed before the
                            // uninstall, and the current process is skipped by its id.
                            foreach (Process process in Process.GetProcessesByName(appName).Where(pr => pr.SessionId == currentSessionID))
                            {
                                if (process.Id != currentProcessId)
                                    process.Kill();
                            }

                            // If installed, uninstall...
                            uint iResult = (uint)queryObj.InvokeMethod("Uninstall", null);
                            // A non-zero return code from the WMI Uninstall method counts as
                            // failure and stops processing of any further products.
                            if (iResult != 0)
                            {
                                return false;
                            }

                            try
                            {
                                // Deletes the app's folder under local application data; any
                                // failure here, such as the folder being absent, is ignored and
                                // does not change the result.
                                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
                                Directory.Delete(folderPath, recursive: true);
                            }
                            catch (Exception) { }
                        }

                    }
                    catch (Exception exc)
                    {
                        // An error on one product shows a message and returns false without trying
                        // the rest.
                        MessageBox.Show("Failed to uninstall older version. " + exc.Message, appName + ": Uninstall Older Version", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Failed to uninstall older version. " + exc.Message, appName + ": Uninstall Older Version", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Builds the window but does not show it; the caller owns Show and Close. The window is
        /// borderless, non-resizable, centred and topmost, sizes to its content, and its width is
        /// limited by the panel's MaxWidth.
        /// </summary>
        private static Window CreateIndeterminateProgressBar(string strMessage, double maxWidth)
        {
            Window window = new Window();
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Background = Brushes.LemonChiffon;
            window.Topmost = true;

            TextBlock text = new TextBlock
            {
                Text = strMessage,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 10),
            };

            ProgressBar progressBar = new ProgressBar
            {
                IsIndeterminate = true,
                Orientation = Orientation.Horizontal,
                Height = 15,
            };

            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(15),
                MaxWidth = maxWidth
            };

            stackPanel.Children.Add(text);
            stackPanel.Children.Add(progressBar);

            window.Content = stackPanel;

            return window;
        }
    }
}
