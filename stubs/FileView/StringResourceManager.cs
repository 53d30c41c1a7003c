// Stand-in for LogicNP's FileView control: a small working replacement, written from this project's calls.
using System;
using System.Globalization;

namespace LogicNP.FileViewControl
{
    /// <summary>The strings of a <see cref="FileView"/>, by id; English ones are built in.</summary>
    public class StringResourceManager
    {
        /// <summary>The string ids, in the order of the built-in English strings (the four column names in column order).</summary>
        public const int STR_ARRANGEICONS = 0, STR_ASWEBSITE = 1, STR_AUTOARRANGE = 2, STR_COLUMNNAME_NAME = 3,
            STR_COLUMNNAME_SIZE = 4, STR_COLUMNNAME_TYPE = 5, STR_COLUMNNAME_DATEMODIFIED = 6, STR_DATE = 7, STR_DETAILS = 8,
            STR_FOLDER = 9, STR_LARGEICONS = 10, STR_LIST = 11, STR_NAME = 12, STR_NEW = 13, STR_NEWFOLDER = 14,
            STR_PASTE = 15, STR_PASTESHORTCUT = 16, STR_PROPERTIES = 17, STR_REFRESH = 18, STR_SHORTCUT = 19,
            STR_SHOWINGROUPS = 20, STR_SIZE = 21, STR_SMALLICONS = 22, STR_THUMBNAILS = 23, STR_TILES = 24,
            STR_TYPE = 25, STR_VIEW = 26;

        private static readonly string[] _english =
        {
            "Arrange Icons By", "As Web Page", "Auto Arrange", "Name", "Size", "Type", "Date Modified", "Date", "Details",
            "File Folder", "Large Icons", "List", "Name", "New", "New Folder", "Paste", "Paste Shortcut", "Properties",
            "Refresh", "Shortcut", "Show in Groups", "Size", "Small Icons", "Thumbnails", "Tiles", "Type", "View",
        };
        private readonly string[] _strings = (string[])_english.Clone();
        private readonly Action _changed;

        internal StringResourceManager(Action changed)
        {
            _changed = changed;
        }

        /// <summary>Gets or sets a string; the view shows a new one at once.</summary>
        public string this[int id]
        {
            get => _strings[id];
            set
            {
                _strings[id] = value;
                _changed();
            }
        }

        /// <summary>Whether strings are built in for the culture: English (and the invariant culture).</summary>
        public bool IsCultureSupported(CultureInfo culture) => culture.TwoLetterISOLanguageName == "en" || culture.Equals(CultureInfo.InvariantCulture);

        /// <summary>Loads the built-in strings of a supported culture; any other culture changes nothing.</summary>
        public void SetCulture(CultureInfo culture)
        {
            if (IsCultureSupported(culture))
            {
                _english.CopyTo(_strings, 0);
                _changed();
            }
        }
    }
}
