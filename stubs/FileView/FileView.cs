// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LogicNP.FileViewControl
{
    /// <summary>Lists a real folder's subfolders and files, and runs New Folder, Delete, Rename and Properties on them.</summary>
    public class FileView : ListView
    {
        private static readonly View[] _views = { View.Details, View.LargeIcon, View.List, View.Tile };
        private string _currentFolder;
        private string _filePattern = "";
        private bool _showHiddenItems;

        /// <summary>Creates an empty view in Detail style, kept in <paramref name="container"/>.</summary>
        public FileView(IContainer container)
        {
            container.Add(this);
            LabelEdit = true;
            View = View.Details;
            foreach (int width in new[] { 200, 80, 80, 120 })
            {
                Columns.Add("", width);
            }
            StringResources = new StringResourceManager(ShowStrings);
            ShowStrings();
        }

        /// <summary>Raised before the view is filled.</summary>
        public event BeforeFillEventHandler BeforeFill;

        /// <summary>Raised after the view is filled.</summary>
        public event AfterFillEventHandler AfterFill;

        /// <summary>Raised for each item added while the view is filled; a handler may remove it with <see cref="ListItem.Delete"/>.</summary>
        public event AfterItemAddEventHandler AfterItemAdd;

        /// <summary>Raised when an item is selected or deselected.</summary>
        public event AfterSelectionChangeEventHandler AfterSelectionChange;

        /// <summary>Raised before a command runs.</summary>
        public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute;

        /// <summary>Raised when an item's name edit starts.</summary>
        public new event BeforeLabelEditEventHandler BeforeLabelEdit;

        /// <summary>Raised when an item's name edit ends (after the file is renamed).</summary>
        public new event AfterLabelEditEventHandler AfterLabelEdit;

        /// <summary>The view's strings (column headers, folder type, new folder name).</summary>
        public StringResourceManager StringResources { get; }

        /// <summary>The listed folder; a folder that does not exist lists nothing.</summary>
        public string CurrentFolder
        {
            get => _currentFolder;
            set
            {
                _currentFolder = value;
                Fill();
            }
        }

        /// <summary>File patterns such as "*.txt;*.doc" (any case); folders and shortcuts (.lnk, whose targets the caller judges) are always listed; empty lists every file.</summary>
        public string FilePattern
        {
            get => _filePattern;
            set
            {
                _filePattern = value ?? "";
                Fill();
            }
        }

        /// <summary>Whether hidden items (dot-files, FileAttributes.Hidden) are listed.</summary>
        public bool ShowHiddenItems
        {
            get => _showHiddenItems;
            set
            {
                _showHiddenItems = value;
                Fill();
            }
        }

        /// <summary>Whether virtual special folders are listed; a real folder holds none, so nothing changes with it.</summary>
        public bool ShowSpecialFolders { get; set; }

        /// <summary>Whether a double-click may run a file; this view leaves double-clicks to its handlers and runs no file.</summary>
        public bool AllowFileExecution { get; set; }

        /// <summary>The view's border.</summary>
        public new BorderStyles BorderStyle
        {
            get => (BorderStyles)base.BorderStyle;
            set => base.BorderStyle = (System.Windows.Forms.BorderStyle)value;
        }

        /// <summary>How items are shown: Detail, LargeIcon, List, or Thumbnail (shown as tiles).</summary>
        public ViewStyles ViewStyle
        {
            get => (ViewStyles)Array.IndexOf(_views, View);
            set => View = _views[(int)value];
        }

        /// <summary>Whether more than one item can be selected.</summary>
        public bool AllowMultipleSelection
        {
            get => MultiSelect;
            set => MultiSelect = value;
        }

        /// <summary>The number of selected items.</summary>
        public int SelectedCount => SelectedItems.Count;

        /// <summary>Runs a command on <see cref="CurrentFolder"/>: NewFolder creates a new, uniquely named folder there and starts its name edit.</summary>
        public void ExecuteCmdForFolder(ShellCommands command)
        {
            BeforeShellCommandExecute?.Invoke(this, new BeforeShellCommandExecuteEventArgs(command));
            if (command == ShellCommands.NewFolder && Directory.Exists(_currentFolder))
            {
                string name = StringResources[StringResourceManager.STR_NEWFOLDER];
                string path = Path.Combine(_currentFolder, name);
                for (int n = 2; Directory.Exists(path) || File.Exists(path); n++)
                {
                    path = Path.Combine(_currentFolder, name + " (" + n + ")");
                }
                Run(() =>
                {
                    ListItem item = Add(Directory.CreateDirectory(path));
                    SelectedItems.Clear();
                    item.Selected = true;
                    item.BeginEdit();
                });
            }
        }

        /// <summary>
        /// Runs a command on the selected items: Delete deletes them from the disk and the view, Rename starts the
        /// first one's name edit, Property shows the first one's path, size and dates.
        /// </summary>
        public void ExecuteCmdForAllSelected(ShellCommands command)
        {
            BeforeShellCommandExecute?.Invoke(this, new BeforeShellCommandExecuteEventArgs(command));
            ListItem[] items = SelectedItems.Cast<ListItem>().ToArray();
            if (command == ShellCommands.Delete)
            {
                foreach (ListItem item in items)
                {
                    Run(() =>
                    {
                        if (item.Info is DirectoryInfo folder)
                        {
                            folder.Delete(true);
                        }
                        else
                        {
                            item.Info.Delete();
                        }
                        item.Remove();
                    });
                }
            }
            else if (command == ShellCommands.Rename && items.Length > 0)
            {
                items[0].BeginEdit();
            }
            else if (command == ShellCommands.Property && items.Length > 0)
            {
                FileSystemInfo info = items[0].Info;
                info.Refresh();
                string size = info is FileInfo file ? "\n" + StringResources[StringResourceManager.STR_SIZE] + ": " + file.Length.ToString("N0") + " bytes" : "";
                MessageBox.Show(this, info.FullName + size + "\n" + StringResources[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED] + ": " + info.LastWriteTime
                    + "\nCreated: " + info.CreationTime, StringResources[StringResourceManager.STR_PROPERTIES]);
            }
        }

        /// <summary>Raises <see cref="BeforeLabelEdit"/>.</summary>
        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            base.OnBeforeLabelEdit(e);
            BeforeLabelEdit?.Invoke(this, new ItemLabelEditEventArgs((ListItem)Items[e.Item], e.Label));
        }

        /// <summary>Renames the file or folder to the new name (the edit is cancelled if that fails), then raises <see cref="AfterLabelEdit"/>.</summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            ListItem item = (ListItem)Items[e.Item];
            if (e.Label != null && e.Label != item.Text)
            {
                string target = Path.Combine(Path.GetDirectoryName(item.Path.TrimEnd(Path.DirectorySeparatorChar)), e.Label);
                e.CancelEdit = e.Label.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !Run(() =>
                {
                    if (item.Info is DirectoryInfo folder)
                    {
                        folder.MoveTo(target);
                    }
                    else
                    {
                        ((FileInfo)item.Info).MoveTo(target);
                    }
                });
            }
            AfterLabelEdit?.Invoke(this, new ItemLabelEditEventArgs(item, e.CancelEdit || e.Label == null ? item.Text : e.Label));
        }

        /// <summary>Raises <see cref="AfterSelectionChange"/>.</summary>
        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            base.OnItemSelectionChanged(e);
            AfterSelectionChange?.Invoke(this, new FileViewEventArgs((ListItem)e.Item));
        }

        /// <summary>Lists the current folder: its folders, then its files that match the pattern, each sorted by name.</summary>
        private void Fill()
        {
            BeforeFill?.Invoke(this, EventArgs.Empty);
            BeginUpdate();
            Items.Clear();
            if (Directory.Exists(_currentFolder))
            {
                string[] patterns = _filePattern.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                Regex match = new Regex("^(" + string.Join("|", patterns.Select(p => Regex.Escape(p.Trim()).Replace(@"\*\.\*", @"\*").Replace(@"\*", ".*").Replace(@"\?", "."))) + ")$", RegexOptions.IgnoreCase);
                DirectoryInfo folder = new DirectoryInfo(_currentFolder);
                Run(() =>
                {
                    foreach (FileSystemInfo info in folder.GetDirectories().OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase).Concat<FileSystemInfo>(
                        folder.GetFiles().Where(f => patterns.Length == 0 || match.IsMatch(f.Name) || f.Extension.Equals(".lnk", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f.Name, StringComparer.CurrentCultureIgnoreCase)))
                    {
                        if (_showHiddenItems || !(info.Name.StartsWith(".") || info.Attributes.HasFlag(FileAttributes.Hidden)))
                        {
                            ListItem item = Add(info);
                            AfterItemAdd?.Invoke(this, new FileViewEventArgs(item));
                        }
                    }
                });
            }
            EndUpdate();
            AfterFill?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Adds an item for a file or folder.</summary>
        private ListItem Add(FileSystemInfo info)
        {
            ListItem item = new ListItem(info, StringResources[StringResourceManager.STR_FOLDER]);
            Items.Add(item);
            return item;
        }

        /// <summary>Runs a file system action; if the file system refuses it, shows why and returns false.</summary>
        private bool Run(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                MessageBox.Show(this, e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>Shows the column names (Name, Size, Type, Date Modified: consecutive ids) in the headers.</summary>
        private void ShowStrings()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                Columns[i].Text = StringResources[StringResourceManager.STR_COLUMNNAME_NAME + i];
            }
        }
    }
}
