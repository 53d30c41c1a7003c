using System.Drawing;

using LogicNP.FolderViewControl;

namespace Seagull.Librarian
{
    ///<summary>
    ///This class defines shortcut button item. Its value is kept on FileDailog's Shortcut ListView.
    ///</summary>
    public class ShortcutButtonItem
    {
        /// <summary>
        /// Only one of the PIDL or the path is filled by a constructor. The other one stays null
        /// until its property is set.
        /// </summary>
        private string _text;
        private Image _icon;
        private PIDL _pidl;
        private string _path;

        ///<summary>
        ///Initializes a new instance of ShortcutButtonItem class.
        ///</summary>
        public ShortcutButtonItem()
        {
        }

        ///<summary>
        ///Initializes a new instance of ShortcutButtonItem class with defined properties.
        ///</summary>
        ///<param name="text">The text of shortcut button item.</param>
        ///<param name="icon">The image that represents the icon of this item.</param>
        ///<param name="pidl">The pidl of its corresponding FileDialog's shortcut button item.</param>
        public ShortcutButtonItem(string text, Image icon, PIDL pidl)
        {
            // This constructor leaves Path null.
            this._text = text;
            this._icon = icon;
            this._pidl = pidl;
        }

        ///<summary>
        ///Initializes a new instance of ShortcutButtonItem class with defined properties.
        ///</summary>
        ///<param name="text">The text of shortcut button item.</param>
        ///<param name="icon">The image that represents the icon of this item.</param>
        ///<param name="path">The path of its corresponding FileDialog's shortcut button item.</param>
        public ShortcutButtonItem(string text, Image icon, string path)
        {
            // This constructor leaves PIDL null.
            this._text = text;
            this._icon = icon;
            this._path = path;
        }

        ///<summary>
        ///Gets or sets the text of shortcut button item.
        ///</summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        ///<summary>
        ///Gets or sets the image that represents the icon of this item.
        ///</summary>
        public Image Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        ///<summary>
        ///Gets or sets the pidl of its corresponding FileDialog's shortcut button item.
        ///</summary>
        public PIDL PIDL
        {
            get { return _pidl; }
            set { _pidl = value; }
        }

        /// <summary>
        /// Gets or sets the path of this shortcut button item
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }
    }
}
