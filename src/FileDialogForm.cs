using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using LogicNP.FolderViewControl;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
    /// <summary>
    /// The dialog's window: the Look-in combo and the commands above, the shortcut items and the
    /// trees on the left, the list of the file system or the vault, the preview on the right, and
    /// the file-name box, the filter list, Open and Cancel below.
    /// </summary>
    internal class FileDialogForm : Form
    {
        /// <summary>
        /// A filter the user can choose: its description and its patterns, e.g. "*.txt;*.doc".
        /// </summary>
        internal class FilterType
        {
            /// <summary>The text shown in the filter list.</summary>
            public string Description { get; set; }

            /// <summary>The patterns, separated by ';'.</summary>
            public string FilterPattern { get; set; }

            /// <summary>Gets the description.</summary>
            public override string ToString()
            {
                return this.Description;
            }
        }

        /// <summary>How much of a file the preview shows.</summary>
        private const int PreviewLength = 4096;

        private static FileDialogForm _instance;

        private readonly List<string> _history = new List<string>();
        private readonly List<string> _fileNames = new List<string>();
        private readonly VaultListControl _vaultListControl = new VaultListControl();
        private readonly ToolStripSHComboBox _lookIn = new ToolStripSHComboBox();
        private readonly ToolStripComboBox _historyBox = new ToolStripComboBox();
        private readonly ShortCutFolderView _shortCutFolderView = new ShortCutFolderView();
        private readonly TextBox _preview = new TextBox();
        private readonly TextBox _fileNameBox = new TextBox();
        private readonly ComboBox _filterBox = new ComboBox();
        private readonly Button _openButton = new Button();
        private readonly Button _cancelButton = new Button();

        /// <summary>
        /// Creates the dialog on a folder of the file system, with the vault when the vault
        /// database passes the schema check.
        /// </summary>
        /// <param name="initialDirectory">The folder shown first</param>
        /// <param name="filters">The filters to choose from; the first is used first</param>
        /// <param name="viewType">How the items are shown</param>
        /// <param name="multiSelect">Whether several items can be chosen</param>
        public FileDialogForm( string initialDirectory, IList<FilterType> filters, FileDialog.ViewType viewType, bool multiSelect )
        {
            _instance = this;
            this.InitializeComponent();

            this._vaultListControl.FolderView = this._shortCutFolderView.FileTree;
            this._vaultListControl.AllowMultiSelect = multiSelect;
            this._vaultListControl.ViewType = viewType;
            this._filterBox.Items.AddRange( filters.ToArray() );
            this._filterBox.SelectedIndex = 0;

            bool vaultValid = false;
            if ( Vault.DatabasePath != null )
            {
                using ( DbConnection connection = Vault.CreateConnection() )
                {
                    vaultValid = LibrarianSchema.ValidateLibrarianWorkflowSchema( connection );
                }
            }
            if ( vaultValid )
            {
                this._lookIn.AddVaultRootItem();
                this._lookIn.ChangeVaultPath( Vault.DatabasePath );
                this._shortCutFolderView.VaultTree.Nodes.Add( new FolderViewNode( FileDialog.VaultRootName, null ) { UserData = Vault.GetItem( Vault.RootPath ) } );
            }

            foreach ( string path in new[] { Environment.SpecialFolder.Desktop, Environment.SpecialFolder.Personal, Environment.SpecialFolder.UserProfile }
                .Select( Environment.GetFolderPath ).Distinct() )
            {
                if ( Directory.Exists( path ) )
                {
                    this._shortCutFolderView.AddShortcut( new ShortcutButtonItem( Path.GetFileName( path ), null, path ) );
                }
            }

            this._shortCutFolderView.FileTree.RootFolder = Path.GetPathRoot( Path.GetFullPath( initialDirectory ) );
            this._shortCutFolderView.FileTree.SelectPath( initialDirectory );
        }

        #region Properties

        /// <summary>
        /// The open dialog.
        /// </summary>
        public static FileDialogForm Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The shortcut items and the trees.
        /// </summary>
        public ShortCutFolderView ShortCutFolderView
        {
            get
            {
                return this._shortCutFolderView;
            }
        }

        /// <summary>
        /// The list of the file system or the vault.
        /// </summary>
        public VaultListControl VaultListControl
        {
            get
            {
                return this._vaultListControl;
            }
        }

        /// <summary>
        /// The Look-in combo.
        /// </summary>
        public ToolStripSHComboBox LookIn
        {
            get
            {
                return this._lookIn;
            }
        }

        /// <summary>
        /// The file system folders visited, the latest first.
        /// </summary>
        public List<string> History
        {
            get
            {
                return this._history;
            }
        }

        /// <summary>
        /// The chosen files' paths.
        /// </summary>
        public List<string> FileNames
        {
            get
            {
                return this._fileNames;
            }
        }

        /// <summary>
        /// The text of the file-name box.
        /// </summary>
        public TextBox FileNameBox
        {
            get
            {
                return this._fileNameBox;
            }
        }

        /// <summary>
        /// The preview of the selected item.
        /// </summary>
        public TextBox Preview
        {
            get
            {
                return this._preview;
            }
        }

        #endregion Properties

        #region Methods VaultListControl calls

        /// <summary>
        /// Makes Open the button that Enter presses, or lets Enter go to the lists.
        /// </summary>
        public void SetFocusOnOpenButton( bool focus )
        {
            this.AcceptButton = focus ? this._openButton : null;
        }

        /// <summary>
        /// Puts text into the file-name box.
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="selectText">Whether the text is selected</param>
        public void SetFileNameText( string text, bool selectText )
        {
            this._fileNameBox.Text = text ?? string.Empty;
            this._fileNameBox.Select( selectText ? 0 : this._fileNameBox.TextLength, selectText ? this._fileNameBox.TextLength : 0 );
        }

        /// <summary>
        /// Puts the names of the selected files into the file-name box, quoted when there are several.
        /// </summary>
        public void UpdateFileNameText()
        {
            List<string> names = this._vaultListControl.VaultViewVisible
                ? this._vaultListControl.SelectedVaultItems.Cast<ListViewItem>().Select( i => i.Tag as VaultItem )
                    .Where( i => i != null && !i.IsDirectory ).Select( i => i.Name ).ToList()
                : this._vaultListControl.SelectedFileItems.Cast<ListItem>().Where( i => !i.IsFolder() ).Select( i => Path.GetFileName( i.Path ) ).ToList();
            if ( names.Count > 0 )
            {
                this.SetFileNameText( names.Count == 1 ? names[ 0 ] : string.Join( " ", names.Select( n => "\"" + n + "\"" ) ), false );
                this.SetFocusOnOpenButton( true );
            }
        }

        /// <summary>
        /// Chooses a file; the dialog closes with it once the current event is handled.
        /// </summary>
        public void GetFileName( string path )
        {
            this._fileNames.Add( path );
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Chooses just this file and closes the dialog.
        /// </summary>
        public void OpenFileAndClose( string path )
        {
            this._fileNames.Clear();
            this.GetFileName( path );
        }

        /// <summary>
        /// Shows the History list as it is now.
        /// </summary>
        public void UpdateHistoryList()
        {
            this._historyBox.Items.Clear();
            this._historyBox.Items.AddRange( this._history.ToArray() );
        }

        /// <summary>
        /// Shows the selected item's name and the start of its content in the preview.
        /// </summary>
        public void UpdatePreviewWindow()
        {
            string name = null;
            byte[] content = null;
            if ( this._vaultListControl.VaultViewVisible )
            {
                VaultItem item = this._vaultListControl.VaultViewLastSelected == null ? null : this._vaultListControl.VaultViewLastSelected.Tag as VaultItem;
                if ( item != null )
                {
                    name = item.Name;
                    content = item.IsDirectory ? null : Vault.GetRevisionContent( item.Path, item.Revision );
                }
            }
            else if ( this._vaultListControl.FileViewLastSelected != null )
            {
                ListItem item = this._vaultListControl.FileViewLastSelected;
                name = item.DisplayName;
                content = item.IsFolder() ? null : ReadStart( item.Path );
            }
            this._preview.Text = name == null ? string.Empty
                : name + Environment.NewLine + Environment.NewLine + ( content == null ? string.Empty : Encoding.UTF8.GetString( content, 0, Math.Min( content.Length, PreviewLength ) ) );
        }

        #endregion Methods VaultListControl calls

        #region Navigation

        /// <summary>
        /// Shows a file system folder chosen in the tree.
        /// </summary>
        private void fileTree_AfterSelect( object sender, TreeViewEventArgs e )
        {
            string path = ( (FolderViewNode)e.Node ).Path;
            this._vaultListControl.FolderView = this._shortCutFolderView.FileTree;
            this._vaultListControl.VaultViewVisible = false;
            this._vaultListControl.FileListView.CurrentFolder = path;
            this._vaultListControl.FileViewVisible = true;
            this._lookIn.ShComboBoxControl.SetPath( path );
            if ( !this._history.Contains( path ) )
            {
                this._history.Insert( 0, path );
                this.UpdateHistoryList();
            }
        }

        /// <summary>
        /// Shows a vault folder chosen in the vault tree.
        /// </summary>
        private void vaultTree_AfterSelect( object sender, TreeViewEventArgs e )
        {
            FolderViewNode node = (FolderViewNode)e.Node;
            this._shortCutFolderView.FillVaultNode( node );
            node.Expand();
            this._vaultListControl.FolderView = this._shortCutFolderView.VaultTree;
            this._vaultListControl.FileViewVisible = false;
            this._vaultListControl.VaultViewVisible = true;
            this.UseWaitCursor = true;
            this._vaultListControl.DisplayVaultFiles( (VaultItem)node.UserData );
            this._lookIn.SelectVault();
        }

        /// <summary>
        /// Opens the vault, or a file system folder, chosen in the Look-in combo.
        /// </summary>
        private void lookIn_SelectionChanged( object sender, EventArgs e )
        {
            // A change the dialog made itself (SelectVault) is not acted on again.
            if ( !this._lookIn.ProcessSelectionChange )
            {
                this._lookIn.ProcessSelectionChange = true;
                return;
            }
            var item = this._lookIn.ShComboBoxControl.SelectedItem;
            if ( item == null )
            {
                return;
            }
            this._shortCutFolderView.VaultTreeVisible = item.IsCustom;
            if ( !item.IsCustom )
            {
                this._shortCutFolderView.FileTree.SelectPath( item.Path );
            }
            else if ( this._shortCutFolderView.VaultTree.SelectedNode == this._shortCutFolderView.VaultTree.Nodes[ 0 ] )
            {
                this.vaultTree_AfterSelect( this, new TreeViewEventArgs( this._shortCutFolderView.VaultTree.SelectedNode ) );
            }
            else
            {
                this._shortCutFolderView.VaultTree.SelectedNode = (FolderViewNode)this._shortCutFolderView.VaultTree.Nodes[ 0 ];
            }
        }

        /// <summary>
        /// Opens a folder chosen in the History list.
        /// </summary>
        private void historyBox_SelectionChangeCommitted( object sender, EventArgs e )
        {
            this._shortCutFolderView.VaultTreeVisible = false;
            this._shortCutFolderView.FileTree.SelectPath( (string)this._historyBox.SelectedItem );
        }

        /// <summary>
        /// Opens the folder, or chooses the file(s), named in the file-name box.
        /// </summary>
        private void openButton_Click( object sender, EventArgs e )
        {
            MatchCollection quoted = Regex.Matches( this._fileNameBox.Text, "\"([^\"]+)\"" );
            IEnumerable<string> names = quoted.Count > 0 ? quoted.Cast<Match>().Select( m => m.Groups[ 1 ].Value ) : new[] { this._fileNameBox.Text.Trim() };
            foreach ( string name in names )
            {
                if ( this._vaultListControl.VaultViewVisible )
                {
                    FolderViewNode folder = this._shortCutFolderView.VaultTree.SelectedNode;
                    VaultItem item = Vault.GetItem( Vault.Combine( ( (VaultItem)folder.UserData ).Path, name ) );
                    if ( item != null && item.IsDirectory )
                    {
                        this._shortCutFolderView.VaultTree.SelectedNode = folder.FindChild( item.Name );
                    }
                    else if ( item != null )
                    {
                        this.GetFileName( item.Path );
                    }
                }
                else
                {
                    string path = Path.Combine( this._vaultListControl.FileListView.CurrentFolder, name );
                    if ( Directory.Exists( path ) )
                    {
                        this._shortCutFolderView.FileTree.SelectPath( path );
                    }
                    else if ( File.Exists( path ) )
                    {
                        this.GetFileName( path );
                    }
                }
            }
        }

        /// <summary>
        /// Runs a command of the toolbar on the list that is shown.
        /// </summary>
        private void RunCommand( ShellCommands command )
        {
            if ( this._vaultListControl.VaultViewVisible )
            {
                if ( command == ShellCommands.NewFolder )
                {
                    this._vaultListControl.AddNewFolder( (VaultItem)this._shortCutFolderView.VaultTree.SelectedNode.UserData );
                    return;
                }
                this._vaultListControl.VaultView.Focus();
            }
            else
            {
                this._vaultListControl.FileListView.Focus();
            }
            this._vaultListControl.ExecuteFileShellCommand( command );
        }

        #endregion Navigation

        /// <summary>
        /// Reads the start of a file for the preview.
        /// </summary>
        private static byte[] ReadStart( string path )
        {
            using ( FileStream stream = File.OpenRead( path ) )
            {
                byte[] buffer = new byte[ Math.Min( stream.Length, PreviewLength ) ];
                stream.Read( buffer, 0, buffer.Length );
                return buffer;
            }
        }

        /// <summary>
        /// Lays out the dialog's controls and joins their events.
        /// </summary>
        private void InitializeComponent()
        {
            ToolStrip toolStrip = new ToolStrip();
            ToolStripDropDownButton viewButton = new ToolStripDropDownButton( Properties.Resources._View );
            foreach ( FileDialog.ViewType viewType in Enum.GetValues( typeof( FileDialog.ViewType ) ) )
            {
                FileDialog.ViewType type = viewType;
                viewButton.DropDownItems.Add( type.ToString(), null, ( s, e ) => this._vaultListControl.ViewType = type );
            }
            this._lookIn.AutoSize = false;
            this._lookIn.Width = 300;
            this._historyBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._historyBox.ComboBox.SelectionChangeCommitted += new EventHandler( this.historyBox_SelectionChangeCommitted );
            toolStrip.Items.AddRange( new ToolStripItem[] {
                new ToolStripLabel( Properties.Resources.lookIn ), this._lookIn, new ToolStripSeparator(),
                new ToolStripButton( Properties.Resources.newFolderName, null, ( s, e ) => this.RunCommand( ShellCommands.NewFolder ) ),
                new ToolStripButton( Properties.Resources.delete, null, ( s, e ) => this.RunCommand( ShellCommands.Delete ) ),
                new ToolStripButton( Properties.Resources.rename, null, ( s, e ) => this.RunCommand( ShellCommands.Rename ) ),
                new ToolStripButton( Properties.Resources._PropertiesStr, null, ( s, e ) => this.RunCommand( ShellCommands.Property ) ),
                viewButton, new ToolStripLabel( Properties.Resources.history ), this._historyBox } );
            this._lookIn.ShComboBoxControl.SelectionChanged += new EventHandler( this.lookIn_SelectionChanged );

            this._shortCutFolderView.Dock = DockStyle.Left;
            this._shortCutFolderView.Width = 200;
            this._shortCutFolderView.FileTree.AfterSelect += new TreeViewEventHandler( this.fileTree_AfterSelect );
            this._shortCutFolderView.VaultTree.AfterSelect += new TreeViewEventHandler( this.vaultTree_AfterSelect );
            this._preview.Dock = DockStyle.Right;
            this._preview.Width = 200;
            this._preview.Multiline = true;
            this._preview.ReadOnly = true;
            this._preview.ScrollBars = ScrollBars.Vertical;
            this._vaultListControl.Dock = DockStyle.Fill;
            this._vaultListControl.AfterFill += ( s, e ) =>
            {
                this._fileNameBox.AutoCompleteCustomSource.Clear();
                this._fileNameBox.AutoCompleteCustomSource.AddRange( this._vaultListControl.AutoCompleteItemCollection );
            };

            this._fileNameBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this._fileNameBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            this._fileNameBox.Dock = DockStyle.Fill;
            this._filterBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._filterBox.Dock = DockStyle.Fill;
            this._filterBox.SelectedIndexChanged += ( s, e ) => this._vaultListControl.Filter = (FilterType)this._filterBox.SelectedItem;
            this._openButton.Text = Properties.Resources.open;
            this._openButton.Click += new EventHandler( this.openButton_Click );
            this._cancelButton.Text = Properties.Resources.cancelButton;
            this._cancelButton.DialogResult = DialogResult.Cancel;
            TableLayoutPanel bottom = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = 64, ColumnCount = 3, RowCount = 2 };
            bottom.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );
            bottom.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100 ) );
            bottom.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );
            bottom.Controls.AddRange( new Control[] {
                new Label { Text = Properties.Resources.fileName, AutoSize = true, Anchor = AnchorStyles.Left }, this._fileNameBox, this._openButton,
                new Label { Text = Properties.Resources.filesOfType, AutoSize = true, Anchor = AnchorStyles.Left }, this._filterBox, this._cancelButton } );

            this.Text = Properties.Resources.open;
            this.ClientSize = new Size( 900, 520 );
            this.AcceptButton = this._openButton;
            this.CancelButton = this._cancelButton;
            this.Controls.AddRange( new Control[] { this._vaultListControl, this._preview, this._shortCutFolderView, bottom, toolStrip } );
            this.Shown += ( s, e ) => this._vaultListControl.StartTimer();
            this.FormClosing += ( s, e ) =>
            {
                this._vaultListControl.StopTimer();
                this._vaultListControl.StopBackgroundWorkers();
            };
        }
    }
}
