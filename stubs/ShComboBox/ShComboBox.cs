// Stand-in for LogicNP's ShComboBox control: a small working replacement, written from this project's calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LogicNP.ShComboBoxControl
{
    /// <summary>A drop-down list of real folders (each set folder with the folders above it) and of custom items with icons.</summary>
    public class ShComboBox : ComboBox
    {
        private readonly List<Image> _icons = new List<Image>();

        /// <summary>Creates an empty list.</summary>
        public ShComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>Raised when the selected item changes, by the user or by <see cref="SelectItem"/>.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Whether virtual (non file system) folders are offered; the real file system has none, so nothing changes with it.</summary>
        public bool ShowVirtualFolders { get; set; }

        /// <summary>The border: None draws a flat combo box, Fixed3D the standard one.</summary>
        public BorderStyles BorderStyle
        {
            get => FlatStyle == FlatStyle.Flat ? BorderStyles.None : BorderStyles.Fixed3D;
            set => FlatStyle = value == BorderStyles.None ? FlatStyle.Flat : FlatStyle.Standard;
        }

        /// <summary>The number of items, folders and custom ones.</summary>
        public int ItemsCount => Items.Count;

        /// <summary>The selected item, or null.</summary>
        public new ShComboBoxItem SelectedItem => (ShComboBoxItem)base.SelectedItem;

        /// <summary>Keeps an image for custom items and returns its icon index.</summary>
        public int AddCustomIcon(Image image)
        {
            _icons.Add(image);
            return _icons.Count - 1;
        }

        /// <summary>Adds a custom item (no folder) at the end, under the root level (the only one), with an icon index or -1.</summary>
        public void AddCustomItem(CustomItemParents parent, string text, int iconIndex) => Items.Add(new ShComboBoxItem(this, text, null, iconIndex));

        /// <summary>Gets the item at an index.</summary>
        public ShComboBoxItem GetComboBoxItem(int index) => (ShComboBoxItem)Items[index];

        /// <summary>Removes the first custom item with this text.</summary>
        public void DeleteCustomItem(string text)
        {
            foreach (ShComboBoxItem item in Items)
            {
                if (item.IsCustom && item.Text == text)
                {
                    Items.Remove(item);
                    return;
                }
            }
        }

        /// <summary>Selects the item at an index.</summary>
        public void SelectItem(int index) => SelectedIndex = index;

        /// <summary>Selects a real folder, adding it and the folders above it as items; a path that does not exist changes nothing.</summary>
        public void SetPath(string path)
        {
            if (Directory.Exists(path))
            {
                SelectedIndex = AddFolder(new DirectoryInfo(Path.GetFullPath(Path.Combine(path, "."))));
            }
        }

        /// <summary>Returns the folder's item index, inserting it after its parent's item when it is missing.</summary>
        private int AddFolder(DirectoryInfo folder)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (GetComboBoxItem(i).Path == folder.FullName)
                {
                    return i;
                }
            }
            int at = folder.Parent == null ? 0 : AddFolder(folder.Parent) + 1;
            Items.Insert(at, new ShComboBoxItem(this, folder.Parent == null ? folder.FullName : folder.Name, folder.FullName, -1));
            return at;
        }

        /// <summary>Draws an item with its icon, if it has one, before its text.</summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                ShComboBoxItem item = GetComboBoxItem(e.Index);
                int x = e.Bounds.X;
                if (item.IconIndex >= 0)
                {
                    e.Graphics.DrawImage(_icons[item.IconIndex], x, e.Bounds.Y, e.Bounds.Height, e.Bounds.Height);
                    x += e.Bounds.Height + 2;
                }
                TextRenderer.DrawText(e.Graphics, item.Text, e.Font, new Point(x, e.Bounds.Y), e.ForeColor);
            }
            base.OnDrawItem(e);
        }

        /// <summary>Raises <see cref="SelectionChanged"/> after the selected index changes.</summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
