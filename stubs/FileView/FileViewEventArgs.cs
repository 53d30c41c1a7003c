// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;

namespace LogicNP.FileViewControl
{
    /// <summary>Names the <see cref="FileView"/> item an event is about.</summary>
    public class FileViewEventArgs : EventArgs
    {
        internal FileViewEventArgs(ListItem item)
        {
            Item = item;
        }

        /// <summary>The item.</summary>
        public ListItem Item { get; }
    }
}
