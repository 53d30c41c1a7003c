// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;

namespace LogicNP.FileViewControl
{
    /// <summary>The border of a <see cref="FileView"/> (the values of System.Windows.Forms.BorderStyle).</summary>
    public enum BorderStyles { None, FixedSingle, Fixed3D }

    /// <summary>How a <see cref="FileView"/> shows its items.</summary>
    public enum ViewStyles { Detail, LargeIcon, List, Thumbnail }

    /// <summary>The commands a <see cref="FileView"/> runs.</summary>
    public enum ShellCommands { NewFolder, Delete, Rename, Property }

    /// <summary>Special folders: each one with a folder on this machine has its Environment.SpecialFolder value; the virtual ones are negative.</summary>
    public enum SpecialFolders
    {
        Desktop = (int)Environment.SpecialFolder.Desktop, Drives = -1, Personal = (int)Environment.SpecialFolder.Personal,
        MyMusic = (int)Environment.SpecialFolder.MyMusic, MyPictures = (int)Environment.SpecialFolder.MyPictures,
        MyVideo = (int)Environment.SpecialFolder.MyVideos, Network = -2,
    }

    /// <summary>Handles <see cref="FileView.BeforeFill"/>.</summary>
    public delegate void BeforeFillEventHandler(object sender, EventArgs e);

    /// <summary>Handles <see cref="FileView.AfterFill"/>.</summary>
    public delegate void AfterFillEventHandler(object sender, EventArgs e);

    /// <summary>Handles <see cref="FileView.AfterItemAdd"/>.</summary>
    public delegate void AfterItemAddEventHandler(object sender, FileViewEventArgs e);

    /// <summary>Handles <see cref="FileView.AfterSelectionChange"/>.</summary>
    public delegate void AfterSelectionChangeEventHandler(object sender, FileViewEventArgs e);

    /// <summary>Handles <see cref="FileView.BeforeShellCommandExecute"/>.</summary>
    public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);

    /// <summary>Handles <see cref="FileView.BeforeLabelEdit"/>.</summary>
    public delegate void BeforeLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);

    /// <summary>Handles <see cref="FileView.AfterLabelEdit"/>.</summary>
    public delegate void AfterLabelEditEventHandler(object sender, ItemLabelEditEventArgs e);
}
