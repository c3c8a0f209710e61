/*
 * Helpers for the running process and its windows: the executable's path and folder, a display
 * title computed once when the class is first used, and lookup of an already open WPF window by
 * type and optional name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification.Interop;

namespace DM_TaskbarWorldClock
{
    public static class DMUtils
    {
        public static string assemblyTitle;
        static DMUtils()
        {
            assemblyTitle = GetAssemblyTitle();
        }
        /// <summary>
        /// Uses the first AssemblyTitle attribute if its text is non-empty, otherwise the
        /// executable's file name without extension.
        /// </summary>
        private static String GetAssemblyTitle()
        {
            // First Check for AssemblyTitle set
            // if this doesn't work, default to exe file name

            object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                if (titleAttribute.Title != "")
                {
                    return titleAttribute.Title;
                }
            }
            return Path.GetFileNameWithoutExtension(DMUtils.GetCurrentExecutableFullName());
        }
        public static String GetCurrentExecutableFullName()
        {
            return Process.GetCurrentProcess().MainModule.FileName;
        }
        public static String GetExecutingAssemblyDirectory()
        {
            return Path.GetDirectoryName(DMUtils.GetCurrentExecutableFullName());
        }
        /// <summary>
        /// Returns null when nothing matches; the name must match exactly, case included, and an
        /// empty or null name takes the first window of type T.
        /// </summary>
        public static Window GetOpenWindow<T>(String name = "") where T : Window
        {
            return string.IsNullOrEmpty(name)
                ? Application.Current.Windows.OfType<T>().FirstOrDefault()
                : Application.Current.Windows.OfType<T>().Where(w => w.Name.Equals(name)).FirstOrDefault();
        }
    }
}
