// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary), which no registry here serves: only the
// members DMAppSettings calls, each handed on by late binding to the real WScript.Shell COM server.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        private readonly dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        /// <summary>
        /// Opens the .lnk at that path, or makes an unsaved one in memory when there is none.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(shell.CreateShortcut(pathLink));
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly dynamic shortcut;

            internal WshShortcut(object shortcut)
            {
                this.shortcut = shortcut;
            }

            public string TargetPath
            {
                get { return shortcut.TargetPath; }
                set { shortcut.TargetPath = value; }
            }

            public void Save()
            {
                shortcut.Save();
            }
        }
    }
}
