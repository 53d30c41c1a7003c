// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;

namespace LogicNP.FileViewControl
{
    /// <summary>Names the <see cref="FileView"/> item whose name is edited, and the name.</summary>
    public class ItemLabelEditEventArgs : EventArgs
    {
        internal ItemLabelEditEventArgs(ListItem item, string label)
        {
            Item = item;
            Label = label;
        }

        /// <summary>The item.</summary>
        public ListItem Item { get; }

        /// <summary>When the edit ends, the item's name after it; null when it starts.</summary>
        public string Label { get; }
    }
}
