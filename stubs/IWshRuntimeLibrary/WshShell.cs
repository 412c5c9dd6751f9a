// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which no registry
// serves and which exists only on Windows. It holds only the members the installer
// (TVTInstaller) calls: WshShell.SpecialFolders.Item, WshShell.CreateShortcut and
// IWshShortcut's Description/TargetPath/WorkingDirectory/Save.
// A real .lnk (Shell Link binary) is not made: Save writes a plain text file at the path asked
// for, holding the target, working directory and description as "Name=value" lines.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The special folders of the user, looked up by their WSH name ("Desktop", "Startup", ...).
    /// </summary>
    public interface IWshCollection
    {
        object Item(ref object Index);
    }

    /// <summary>
    /// A shortcut to be written by Save at the path given to WshShell.CreateShortcut.
    /// </summary>
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public IWshCollection SpecialFolders { get; } = new WshSpecialFolders();

        /// <summary>
        /// Returns the shortcut for the given path; nothing is written until Save.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }

        class WshSpecialFolders : IWshCollection
        {
            /// <summary>
            /// Folder path for a WSH folder name that matches an Environment.SpecialFolder name
            /// (case ignored); an unknown name gives an empty string.
            /// </summary>
            public object Item(ref object Index)
            {
                Environment.SpecialFolder folder;
                if (Index != null && Enum.TryParse(Index.ToString(), true, out folder))
                    return Environment.GetFolderPath(folder);
                return "";
            }
        }

        class WshShortcut : IWshShortcut
        {
            readonly string fullName;

            public WshShortcut(string pathLink)
            {
                fullName = pathLink;
            }

            public string Description { get; set; } = "";
            public string TargetPath { get; set; } = "";
            public string WorkingDirectory { get; set; } = "";

            public void Save()
            {
                File.WriteAllLines(fullName, new[]
                {
                    "[Shortcut]",
                    "TargetPath=" + TargetPath,
                    "WorkingDirectory=" + WorkingDirectory,
                    "Description=" + Description
                });
            }
        }
    }
}
