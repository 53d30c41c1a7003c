using System;
using System.Windows.Forms;
using LogicNP.FolderViewControl;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
    /// <summary>
    /// The dialog's left side: the shortcut items above the file system tree or the vault tree,
    /// whose nodes carry their VaultItem in UserData.
    /// </summary>
    internal class ShortCutFolderView : UserControl
    {
        private readonly ListView _shortcutList = new ListView();
        private readonly FolderView _fileTree = new FolderView();
        private readonly FolderView _vaultTree = new FolderView();

        /// <summary>
        /// Creates the shortcut list and both trees, with the file system tree shown.
        /// </summary>
        public ShortCutFolderView()
        {
            this._shortcutList.Dock = DockStyle.Top;
            this._shortcutList.View = View.List;
            this._shortcutList.MultiSelect = false;
            this._shortcutList.SelectedIndexChanged += new EventHandler( this.shortcutList_SelectedIndexChanged );
            foreach ( FolderView tree in new[] { this._fileTree, this._vaultTree } )
            {
                tree.Dock = DockStyle.Fill;
                tree.HideSelection = false;
                this.Controls.Add( tree );
            }
            this._vaultTree.Visible = false;
            this.Controls.Add( this._shortcutList );
        }

        /// <summary>
        /// The tree of the file system.
        /// </summary>
        public FolderView FileTree
        {
            get
            {
                return this._fileTree;
            }
        }

        /// <summary>
        /// The tree of the vault's folders.
        /// </summary>
        public FolderView VaultTree
        {
            get
            {
                return this._vaultTree;
            }
        }

        /// <summary>
        /// Gets or sets whether the vault tree is shown instead of the file system tree.
        /// </summary>
        public bool VaultTreeVisible
        {
            get
            {
                return this._vaultTree.Visible;
            }
            set
            {
                this._vaultTree.Visible = value;
                this._fileTree.Visible = !value;
            }
        }

        /// <summary>
        /// Lists a shortcut item; clicking it opens its folder in the file system tree.
        /// </summary>
        public void AddShortcut( ShortcutButtonItem item )
        {
            this._shortcutList.Items.Add( new ListViewItem( item.Text ) { Tag = item } );
        }

        /// <summary>
        /// Fills a vault tree node with nodes for the subfolders of its folder.
        /// </summary>
        public void FillVaultNode( FolderViewNode node )
        {
            node.Nodes.Clear();
            foreach ( VaultItem item in Vault.GetItems( ( (VaultItem)node.UserData ).Path ) )
            {
                if ( item.IsDirectory )
                {
                    node.Nodes.Add( new FolderViewNode( item.Name, null ) { UserData = item } );
                }
            }
        }

        /// <summary>
        /// Adds the node of a folder just created in the vault.
        /// </summary>
        public void AddNewVaultTreeNode( FolderViewNode parent, string name )
        {
            VaultItem item = Vault.GetItem( Vault.Combine( ( (VaultItem)parent.UserData ).Path, name ) );
            parent.Nodes.Add( new FolderViewNode( item.Name, null ) { UserData = item } );
        }

        /// <summary>
        /// Renames the node of a folder renamed in the vault.
        /// </summary>
        public void RenameVaultNode( FolderViewNode parent, string oldName, string newName )
        {
            FolderViewNode node = parent.FindChild( oldName );
            if ( node != null )
            {
                node.Text = newName;
                node.UserData = Vault.GetItem( Vault.Combine( ( (VaultItem)parent.UserData ).Path, newName ) );
                this.FillVaultNode( node );
            }
        }

        /// <summary>
        /// Removes the node of a folder deleted from the vault.
        /// </summary>
        public void RemoveNodeByPath( string path )
        {
            FolderViewNode node = FindVaultNode( this._vaultTree.Nodes, path );
            if ( node != null )
            {
                node.Remove();
            }
        }

        /// <summary>
        /// Finds the vault tree node of a path below the given nodes.
        /// </summary>
        private static FolderViewNode FindVaultNode( TreeNodeCollection nodes, string path )
        {
            foreach ( FolderViewNode node in nodes )
            {
                FolderViewNode found = string.Equals( ( (VaultItem)node.UserData ).Path, path, StringComparison.OrdinalIgnoreCase )
                    ? node : FindVaultNode( node.Nodes, path );
                if ( found != null )
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the folder of the clicked shortcut item.
        /// </summary>
        private void shortcutList_SelectedIndexChanged( object sender, EventArgs e )
        {
            if ( this._shortcutList.SelectedItems.Count > 0 )
            {
                ListViewItem clicked = this._shortcutList.SelectedItems[ 0 ];
                // The selection is cleared so that clicking the same item again opens it again.
                clicked.Selected = false;
                this.VaultTreeVisible = false;
                this._fileTree.SelectPath( ( (ShortcutButtonItem)clicked.Tag ).Path );
            }
        }
    }
}
