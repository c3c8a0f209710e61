/*
 * Lets only one copy of the app run for each machine, user and entry assembly, using a named
 * mutex, and then sets up settings and the tray icon. OnStartup takes the mutex first, and a
 * second copy shows a message and shuts down before anything else runs. Whether the settings store
 * is empty is read before migration, because migration can fill it. That earlier answer decides
 * whether the first-run balloon and the configuration window appear. OnExit disposes the icon and
 * the mutex created at startup.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace DM_TaskbarWorldClock
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private DMTaskbarIcon notifyIcon;
        private Mutex mutexSingleAppInstance;

        protected override void OnStartup(StartupEventArgs e)
        {
            string strUniqueName = GetMutexUniqueName();

            bool bAcquired;
            // bAcquired is the mutex's createdNew result: it is true only when this call created
            // the named mutex, so false means another process already holds that name.
            mutexSingleAppInstance = new Mutex(true, strUniqueName, out bAcquired);

            if (!bAcquired)
            {
                //release the mutex handle - otherwise the running instance will not be able to operate properly
                mutexSingleAppInstance = null;

                MessageBox.Show("App is already running. Check the icon in the taskbar notification area.", DMUtils.assemblyTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                Current.Shutdown();
                return;
            }

            bool bIsSettingsStoreEmpty = DMAppSettings.Shared.IsEmpty();

            // The /LaunchedFromInstaller argument decides whether migration also uninstalls an
            // older version; migration does nothing when settings already exist.
            AppMigration.MigrateFromOlderVersion(e.Args.Contains("/LaunchedFromInstaller"));

            base.OnStartup(e);

            Microsoft.Win32.SystemEvents.TimeChanged +=
                (sender, y) => {
                    // Clearing the cached zone data after a system time change makes later
                    // TimeZoneInfo lookups read fresh rules.
                    TimeZoneInfo.ClearCachedData();
                }
            ;
            // The icon is declared as the NotifyIcon resource, and FindResource throws if that key
            // is missing.
            notifyIcon = (DMTaskbarIcon)FindResource("NotifyIcon");

            if (bIsSettingsStoreEmpty)
            {
                string strMessage = "Application is running in the background and can be accessed through the notification icon";
                notifyIcon.ShowBalloonTip(DMUtils.assemblyTitle, strMessage, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);

                var window = new WinConfiguration(0);
                window.Show();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Any failure while disposing is swallowed so base.OnExit still runs.
            try
            {
                notifyIcon.Dispose();
                mutexSingleAppInstance.Dispose();
            }
            catch (Exception) { }

            base.OnExit(e);
        }

        private string GetMutexUniqueName()
        {
            string strAppName = System.IO.Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            string strUserName = Environment.UserName;
            string strMachineName = Environment.MachineName;
            // For example, machine PC1, user user1 and assembly DM_TaskbarWorldClock give
            // PC1_user1_DM_TaskbarWorldClock, so another user on the same machine gets a separate
            // name and can run their own copy.
            string strUniqueName = String.Format("{0}_{1}_{2}", strMachineName, strUserName, strAppName);

            return strUniqueName;
        }
    }
}
