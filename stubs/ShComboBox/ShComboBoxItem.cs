// Stand-in for LogicNP's ShComboBox control: a small working replacement, written from this project's calls.
namespace LogicNP.ShComboBoxControl
{
    /// <summary>An item of a <see cref="ShComboBox"/>: a real folder, or a custom item when it has no folder.</summary>
    public class ShComboBoxItem
    {
        private readonly ShComboBox _owner;
        private string _text;

        internal ShComboBoxItem(ShComboBox owner, string text, string path, int iconIndex)
        {
            _owner = owner;
            _text = text;
            Path = path;
            IconIndex = iconIndex;
        }

        /// <summary>The folder's path; null for a custom item.</summary>
        public string Path { get; }

        /// <summary>Whether this is a custom item rather than a folder.</summary>
        public bool IsCustom => Path == null;

        /// <summary>The index of the item's custom icon, or -1 when it has none.</summary>
        public int IconIndex { get; }

        /// <summary>The item's index in its combo box, or -1 once it has been removed.</summary>
        public int ItemIndex => _owner.Items.IndexOf(this);

        /// <summary>The text the combo box shows for the item.</summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                int index = ItemIndex;
                if (index >= 0)
                {
                    _owner.Items[index] = this;
                }
            }
        }

        /// <summary>Returns <see cref="Text"/>, which the combo box shows.</summary>
        public override string ToString() => _text;
    }
}
