using System.Globalization;
using System.Windows.Forms;
using Seagull.Librarian.Core;
using Seagull.Librarian.Properties;

namespace Seagull.Librarian
{
    /// <summary>
    /// A row of the VaultView: one vault folder or file with its values in the view's columns.
    /// </summary>
    internal class VaultViewItem : ListViewItem
    {
        /// <summary>
        /// Creates the row of a vault item.
        /// </summary>
        public VaultViewItem( VaultItem item )
            : base( GetTexts( item ) )
        {
            Tag = item;
        }

        /// <summary>
        /// Gets or sets the vault item shown; Tag is the same object. Setting it shows the new values.
        /// </summary>
        public VaultItem VaultItem
        {
            get
            {
                return Tag as VaultItem;
            }
            set
            {
                Tag = value;
                string[] texts = GetTexts( value );
                for ( int i = 0; i < texts.Length; i++ )
                {
                    SubItems[ i ].Text = texts[ i ];
                }
            }
        }

        /// <summary>
        /// Whether the row is a folder.
        /// </summary>
        public bool IsFolder()
        {
            return VaultItem != null && VaultItem.IsDirectory;
        }

        /// <summary>
        /// Gets an item's values in the order of VaultView.ColumnNames; a folder's revision and size are blank.
        /// </summary>
        internal static string[] GetTexts( VaultItem item )
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            return new[]
            {
                item.Name,
                item.IsDirectory ? string.Empty : item.Revision.ToString( culture ),
                item.IsDirectory ? string.Empty : string.Format( culture, Resources.sizeKilobytes, ( ( item.Size + 1023 ) / 1024 ).ToString( "N0", culture ) ),
                item.Modified.ToString( "g", culture ),
                item.ModifiedBy ?? string.Empty,
                item.Computer ?? string.Empty,
                item.Comment ?? string.Empty
            };
        }
    }
}
