using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Seagull.Librarian.Core;
using Seagull.Librarian.Properties;
using Seagull.Security;

namespace Seagull.Librarian
{
    /// <summary>
    /// A list of one vault folder's folders and files, with their values in columns. Ending the
    /// label edit of a new folder creates it in the vault; ending a rename renames the item there.
    /// </summary>
    internal class VaultView : ListView
    {
        /// <summary>
        /// The ways the view shows its items.
        /// </summary>
        public enum VaultViewStyle
        {
            /// <summary>Rows with the columns.</summary>
            Detail,
            /// <summary>Tiles.</summary>
            Tile,
            /// <summary>A list of names.</summary>
            List,
            /// <summary>Large icons.</summary>
            Thumbnail
        }

        /// <summary>
        /// The message a control gets when its context menu is asked for.
        /// </summary>
        private const int WM_CONTEXTMENU = 0x007B;

        /// <summary>
        /// The ListView views of the VaultViewStyle values, in their order.
        /// </summary>
        private static readonly View[] _views = { View.Details, View.Tile, View.List, View.LargeIcon };

        /// <summary>
        /// The width of each column when shown.
        /// </summary>
        private readonly int[] _widths = { 200, 60, 70, 120, 100, 100, 200 };

        private VaultViewStyle _viewStyle;

        /// <summary>
        /// The placeholder of the folder being named, or null.
        /// </summary>
        private VaultViewItem _newFolderItem;

        /// <summary>
        /// Whether the last context menu was asked for over the column header.
        /// </summary>
        private bool _headerClicked;

        /// <summary>
        /// Creates the view with its columns, in Detail style.
        /// </summary>
        public VaultView()
        {
            string[] names = ColumnNames;
            for ( int i = 0; i < names.Length; i++ )
            {
                Columns.Add( names[ i ], _widths[ i ] );
            }
            ViewStyle = VaultViewStyle.Detail;
        }

        /// <summary>
        /// Raised when AddVaultItemsForPath has filled the list.
        /// </summary>
        public event EventHandler AfterFill;

        /// <summary>
        /// Gets the column header texts: Name, Revision, Size, Modified, Modified By, Computer, Comment.
        /// </summary>
        internal static string[] ColumnNames
        {
            get
            {
                return new[] { Resources._Name, Resources.revisionColumn, Resources._Size, Resources.modifiedColumn,
                    Resources.modifiedByColumn, Resources.computerColumn, Resources.commentColumn };
            }
        }

        /// <summary>
        /// Gets or sets the patterns, such as "*.txt;*.doc", that listed files must match; empty lists all.
        /// Folders are always listed.
        /// </summary>
        public string FilePattern { get; set; }

        /// <summary>
        /// Gets the keys that reach KeyDown instead of being taken by the form.
        /// </summary>
        public List<Keys> TrappedKeys { get; } = new List<Keys>();

        /// <summary>
        /// Gets or sets whether the rename permission was checked before the label edit began; the
        /// end of the edit resets it.
        /// </summary>
        public bool RenamePermissionChecked { get; set; }

        /// <summary>
        /// Gets the number of selected items.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                return SelectedItems.Count;
            }
        }

        /// <summary>
        /// Gets or sets how the items are shown; Thumbnail shows large icons.
        /// </summary>
        public VaultViewStyle ViewStyle
        {
            get
            {
                return _viewStyle;
            }
            set
            {
                _viewStyle = value;
                View = _views[ (int)value ];
            }
        }

        /// <summary>
        /// Fills the list with a vault folder's folders and the files that FilePattern takes, then raises AfterFill.
        /// </summary>
        public void AddVaultItemsForPath( string path )
        {
            BeginUpdate();
            Items.Clear();
            foreach ( VaultItem item in Vault.GetItems( path ) )
            {
                if ( item.IsDirectory || Matches( item.Name ) )
                {
                    Items.Add( new VaultViewItem( item ) );
                }
            }
            EndUpdate();
            AfterFill?.Invoke( this, EventArgs.Empty );
        }

        /// <summary>
        /// Stops filling work running off the UI thread. The view fills on the UI thread, so no
        /// such work is ever running and there is nothing to stop.
        /// </summary>
        public void StopBackgroundWorkers()
        {
        }

        /// <summary>
        /// Hides a column (width 0) or shows it again at the width it had.
        /// </summary>
        public void ShowColumn( int index, bool show )
        {
            ColumnHeader column = Columns[ index ];
            if ( !show && column.Width > 0 )
            {
                _widths[ index ] = column.Width;
            }
            column.Width = show ? _widths[ index ] : 0;
        }

        /// <summary>
        /// Whether the last context menu was asked for by a right click on the column header.
        /// </summary>
        public bool HeaderClicked()
        {
            return _headerClicked;
        }

        /// <summary>
        /// Adds a placeholder folder in a vault folder and begins its label edit; the folder is
        /// created when the edit ends.
        /// </summary>
        public void AddNewFolder( VaultItem parent )
        {
            _newFolderItem = new VaultViewItem( new VaultItem
            {
                Path = Vault.Combine( parent.Path, Resources.newFolderName ),
                IsDirectory = true,
                Modified = DateTime.Now
            } );
            Items.Add( _newFolderItem );
            _newFolderItem.EnsureVisible();
            _newFolderItem.BeginEdit();
        }

        /// <summary>
        /// Treats the trapped keys as input keys, so they reach KeyDown.
        /// </summary>
        protected override bool IsInputKey( Keys keyData )
        {
            return TrappedKeys.Contains( keyData ) || base.IsInputKey( keyData );
        }

        /// <summary>
        /// Notes whether a context menu is asked for over the column header: a right click above
        /// the first row in Detail view. A menu from the keyboard is never over the header.
        /// </summary>
        protected override void WndProc( ref Message m )
        {
            if ( m.Msg == WM_CONTEXTMENU )
            {
                int position = (int)m.LParam.ToInt64();
                int headerBottom = TopItem != null ? TopItem.Bounds.Top : Font.Height + 8;
                _headerClicked = View == View.Details && position != -1
                    && PointToClient( new Point( (short)position, (short)( position >> 16 ) ) ).Y < headerBottom;
            }
            base.WndProc( ref m );
        }

        /// <summary>
        /// Does the vault work of an ended label edit, then raises AfterLabelEdit. A new folder is
        /// created (with the default name when the label is unchanged) and raised with a null label
        /// and the item showing the folder; a failed one is removed. A rename is raised with the
        /// item's old text and the new label, then the item shows the renamed item; a refused or
        /// failed rename cancels the edit.
        /// </summary>
        protected override void OnAfterLabelEdit( LabelEditEventArgs e )
        {
            bool permissionChecked = RenamePermissionChecked;
            RenamePermissionChecked = false;
            VaultViewItem item = e.Item >= 0 && e.Item < Items.Count ? Items[ e.Item ] as VaultViewItem : null;
            if ( item == null )
            {
                // The item left the list while it was edited: nothing is left to change.
                e.CancelEdit = true;
                return;
            }
            if ( item == _newFolderItem )
            {
                _newFolderItem = null;
                string name = string.IsNullOrEmpty( e.Label ) ? item.Text : e.Label;
                VaultItem folder = e.CancelEdit || !IsValidName( name ) ? null
                    : Vault.CreateFolder( Vault.GetParentPath( item.VaultItem.Path ), name );
                if ( folder == null )
                {
                    e.CancelEdit = true;
                    base.OnAfterLabelEdit( e );
                    Items.Remove( item );
                    return;
                }
                item.VaultItem = folder;
                LabelEditEventArgs created = new LabelEditEventArgs( e.Item );
                base.OnAfterLabelEdit( created );
                e.CancelEdit = created.CancelEdit;
                return;
            }

            string path = item.VaultItem.Path;
            bool renamed = !e.CancelEdit && !string.IsNullOrEmpty( e.Label ) && e.Label != item.Text && IsValidName( e.Label )
                && ( permissionChecked || Vault.GetSecurityContext().HasPermissions( path, FileSystemPermission.Delete, SecurityPermission.Delete, null, null, null ) )
                && Vault.Rename( path, e.Label );
            e.CancelEdit = !renamed;
            base.OnAfterLabelEdit( e );
            if ( renamed )
            {
                item.VaultItem = Vault.GetItem( Vault.Combine( Vault.GetParentPath( path ), e.Label ) );
            }
        }

        /// <summary>
        /// Whether a name can be a vault item's name: not blank, and no '\' in it.
        /// </summary>
        private static bool IsValidName( string name )
        {
            return name.Trim().Length > 0 && name.IndexOf( '\\' ) < 0;
        }

        /// <summary>
        /// Whether a file name matches FilePattern; "*.*" matches every name.
        /// </summary>
        private bool Matches( string name )
        {
            return string.IsNullOrEmpty( FilePattern ) || FilePattern.Split( ';' ).Select( p => p.Trim() ).Any( p => p == "*.*"
                || Regex.IsMatch( name, "^" + Regex.Escape( p ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$", RegexOptions.IgnoreCase ) );
        }
    }
}
