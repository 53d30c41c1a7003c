// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;
using System.IO;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
    /// <summary>An item of a <see cref="FileView"/>: a real file or folder, with its size, type and date modified.</summary>
    public class ListItem : ListViewItem
    {
        internal ListItem(FileSystemInfo info, string folderType)
            : base(info.Name)
        {
            Info = info;
            FileInfo file = info as FileInfo;
            SubItems.Add(file == null ? "" : (file.Length + 1023) / 1024 + " KB");
            SubItems.Add(file == null ? folderType : file.Extension.TrimStart('.').ToUpperInvariant());
            SubItems.Add(info.LastWriteTime.ToString("g"));
        }

        /// <summary>The file or folder; a rename moves it.</summary>
        internal FileSystemInfo Info { get; }

        /// <summary>The full path of the file or folder.</summary>
        public string Path => Info.FullName;

        /// <summary>The name the view shows.</summary>
        public string DisplayName => Text;

        /// <summary>Whether the item is a folder.</summary>
        public bool IsFolder() => Info is DirectoryInfo;

        /// <summary>Whether the item is this machine's folder for <paramref name="folder"/>; false for the virtual ones (Drives, Network).</summary>
        public bool IsSpecialFolder(SpecialFolders folder) =>
            folder >= 0 && IsFolder() && Environment.GetFolderPath((Environment.SpecialFolder)folder) == Path.TrimEnd(System.IO.Path.DirectorySeparatorChar);

        /// <summary>Removes the item from the view (the file stays).</summary>
        public void Delete() => Remove();
    }
}
