/*
 * Hosts two interchangeable list views in one control: a shell FileView for the local file system
 * and a VaultView for vault contents. Callers switch between them through the visibility
 * properties. Select-all, delete, rename, properties and shell commands check which view is
 * visible or focused and route to that view; vault delete and rename first ask the security
 * context for permission. Both views' AfterFill handlers rebuild one shared autocomplete list of
 * file names and then raise this control's AfterFill event. Selection changes stamp _lastSelected
 * under a lock, and a 250 ms timer asks the dialog to refresh its preview once that stamp has gone
 * 500 ms without changing. The constructor opens a security transaction, and Dispose ends it
 * through Cleanup, which a flag limits to one call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using LogicNP.FileViewControl;

using Seagull.Framework.Utility;
using Seagull.Librarian.Core;
using Seagull.Security;
using Seagull.Support;

namespace Seagull.Librarian
{
    /// <summary>
    /// A User Control to encapsulate the FileView and VaultView.  Allows easier use of either the normal file system or the vault.
    /// </summary>
    /// <remarks>
    /// Division: Core
    /// </remarks>
    internal class VaultListControl : UserControl
    {
        #region Constants

        /// <summary>
        /// The path pattern for the vault root
        /// </summary>        
        private const string prefix = (@"\\192.168.1.1\"
        + @"IntraNet\");

        /// <summary>
        /// The license key
        /// </summary>        
        private const string licKey = (
        @"LICENSE_KEY_PLACEHOLDER");

        #endregion Constants

        #region Control Implementation
        
        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            // The container exists only after InitializeComponent has run, so it is checked for
            // null and disposed only on the managed (disposing) path.
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }

            // Cleanup runs whether disposing is true or false, so the security transaction begun
            // in the constructor is ended on both paths. Its needToEndTransaction flag stops a
            // second Dispose call from ending the transaction again.
            Cleanup();

            base.Dispose( disposing );
        }

        #endregion Dispose

        #region Components

        #region Designer Fields

        /// <summary>
        /// Owns the context menu, the FileView and the preview timer, because each is constructed
        /// with this container; disposing it disposes them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Both list views are added to Controls at once, and their Visible flags decide which one
        /// is the active view for SelectedCount, SelectAll and the command routing.
        /// </summary>
        private Seagull.Librarian.VaultView vaultListView;
        private LogicNP.FileViewControl.FileView fileView;
        private System.Windows.Forms.ContextMenuStrip VaultContextMenu;
        private System.Windows.Forms.ToolStripMenuItem VaultMenu_Explore;
        private System.Windows.Forms.ToolStripMenuItem VaultMenu_GetRevision;
        private System.Windows.Forms.ToolStripSeparator VaultMenu_ExploreGetRevision_Seperator;
        private System.Windows.Forms.ToolStripMenuItem VaultMenu_Delete;
        private System.Windows.Forms.ToolStripMenuItem VaultMenu_Rename;
        private System.Windows.Forms.ToolStripSeparator VaultMenu_DeleteRename_Seperator;
        private System.Windows.Forms.ToolStripMenuItem VaultMenu_Properties;
        private System.Windows.Forms.ToolStripSeparator vaultMenu_HeaderSeparator;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_Name;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_Revision;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_Size;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_Modified;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_ModifiedBy;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_Computer;
        private System.Windows.Forms.ToolStripMenuItem vaultMenu_Comment;
        /// <summary>
        /// Ticks every 250 ms once StartTimer is called. previewTimer_Tick compares the selection
        /// stamps to decide whether the preview needs refreshing.
        /// </summary>
        private System.Windows.Forms.Timer previewTimer;

        #endregion Designer Fields
        
        #region InitializeComponent

        /// <summary>
        /// Code for creating all the UI controls
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VaultListControl));
            this.vaultListView = new Seagull.Librarian.VaultView();
            this.VaultContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.VaultMenu_Explore = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_GetRevision = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_ExploreGetRevision_Seperator = new System.Windows.Forms.ToolStripSeparator();
            this.VaultMenu_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_Rename = new System.Windows.Forms.ToolStripMenuItem();
            this.VaultMenu_DeleteRename_Seperator = new System.Windows.Forms.ToolStripSeparator();
            this.VaultMenu_Properties = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_HeaderSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.vaultMenu_Name = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Revision = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Size = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Modified = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_ModifiedBy = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Computer = new System.Windows.Forms.ToolStripMenuItem();
            this.vaultMenu_Comment = new System.Windows.Forms.ToolStripMenuItem();
            this.fileView = new LogicNP.FileViewControl.FileView(this.components);
            this.previewTimer = new System.Windows.Forms.Timer(this.components);
            this.VaultContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // vaultListView
            // 
            this.vaultListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.vaultListView.ContextMenuStrip = this.VaultContextMenu;
            resources.ApplyResources(this.vaultListView, "vaultListView");
            this.vaultListView.FilePattern = "";
            this.vaultListView.FullRowSelect = true;
            this.vaultListView.LabelEdit = true;
            this.vaultListView.Name = "vaultListView";
            this.vaultListView.UseCompatibleStateImageBehavior = false;
            this.vaultListView.ViewStyle = Seagull.Librarian.VaultView.VaultViewStyle.Thumbnail;
            this.vaultListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.vaultListView_AfterLabelEdit);
            this.vaultListView.AfterFill += new System.EventHandler(this.vaultListView_AfterFill);
            this.vaultListView.DoubleClick += new System.EventHandler(this.vaultListView_DoubleClick);
            this.vaultListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.vaultListView_ItemSelectionChanged);
            this.vaultListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.vaultListView_KeyDown);
            // 
            // VaultContextMenu
            // 
                this.VaultContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                                                                                  this.VaultMenu_Explore,
                                                                                                  this.VaultMenu_GetRevision,
                                                                                                  this.VaultMenu_ExploreGetRevision_Seperator,
                                                                                                  this.VaultMenu_Delete,
                                                                                                  this.VaultMenu_Rename,
                                                                                                  this.VaultMenu_DeleteRename_Seperator,
                                                                                                  this.VaultMenu_Properties,
                                                                                                  this.vaultMenu_HeaderSeparator,
                                                                                                  this.vaultMenu_Name,
                                                                                                  this.vaultMenu_Revision,
                                                                                                  this.vaultMenu_Size,
                                                                                                  this.vaultMenu_Modified,
                                                                                                  this.vaultMenu_ModifiedBy,
                                                                                                  this.vaultMenu_Computer,
                                                                                                  this.vaultMenu_Comment});
            this.VaultContextMenu.Name = "VaultContextMenu";
            resources.ApplyResources(this.VaultContextMenu, "VaultContextMenu");
            this.VaultContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // VaultMenu_Explore
            // 
            this.VaultMenu_Explore.Name = "VaultMenu_Explore";
            resources.ApplyResources(this.VaultMenu_Explore, "VaultMenu_Explore");
            this.VaultMenu_Explore.Click += new System.EventHandler(this.VaultMenu_Explore_Click);
            // 
            // VaultMenu_GetRevision
            // 
            this.VaultMenu_GetRevision.Name = "VaultMenu_GetRevision";
            resources.ApplyResources(this.VaultMenu_GetRevision, "VaultMenu_GetRevision");
            this.VaultMenu_GetRevision.Click += new System.EventHandler(this.VaultMenu_GetRevision_Click);
            // 
            // VaultMenu_ExploreGetRevision_Seperator
            // 
            this.VaultMenu_ExploreGetRevision_Seperator.Name = "VaultMenu_ExploreGetRevision_Seperator";
            resources.ApplyResources(this.VaultMenu_ExploreGetRevision_Seperator, "VaultMenu_ExploreGetRevision_Seperator");
            // 
            // VaultMenu_Delete
            // 
            this.VaultMenu_Delete.Name = "VaultMenu_Delete";
            resources.ApplyResources(this.VaultMenu_Delete, "VaultMenu_Delete");
            this.VaultMenu_Delete.Click += new System.EventHandler(this.VaultMenu_Delete_Click);
            // 
            // VaultMenu_Rename
            // 
            this.VaultMenu_Rename.Name = "VaultMenu_Rename";
            resources.ApplyResources(this.VaultMenu_Rename, "VaultMenu_Rename");
            this.VaultMenu_Rename.Click += new System.EventHandler(this.VaultMenu_Rename_Click);
            // 
            // VaultMenu_DeleteRename_Seperator
            // 
            this.VaultMenu_DeleteRename_Seperator.Name = "VaultMenu_DeleteRename_Seperator";
            resources.ApplyResources(this.VaultMenu_DeleteRename_Seperator, "VaultMenu_DeleteRename_Seperator");
            // 
            // VaultMenu_Properties
            // 
            this.VaultMenu_Properties.Name = "VaultMenu_Properties";
            resources.ApplyResources(this.VaultMenu_Properties, "VaultMenu_Properties");
            this.VaultMenu_Properties.Click += new System.EventHandler(this.VaultMenu_Properties_Click);
            // 
            // vaultMenu_HeaderSeparator
            // 
            this.vaultMenu_HeaderSeparator.Name = "vaultMenu_HeaderSeparator";
            resources.ApplyResources(this.vaultMenu_HeaderSeparator, "vaultMenu_HeaderSeparator");
            // 
            // vaultMenu_Name
            // 
            this.vaultMenu_Name.Checked = true;
            this.vaultMenu_Name.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.vaultMenu_Name, "vaultMenu_Name");
            this.vaultMenu_Name.Name = "vaultMenu_Name";
            // 
            // vaultMenu_Revision
            // 
            this.vaultMenu_Revision.Checked = true;
            this.vaultMenu_Revision.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Revision.Name = "vaultMenu_Revision";
            resources.ApplyResources(this.vaultMenu_Revision, "vaultMenu_Revision");
            this.vaultMenu_Revision.Click += new System.EventHandler(this.vaultMenu_Revision_Click);
            // 
            // vaultMenu_Size
            // 
            this.vaultMenu_Size.Checked = true;
            this.vaultMenu_Size.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Size.Name = "vaultMenu_Size";
            resources.ApplyResources(this.vaultMenu_Size, "vaultMenu_Size");
            this.vaultMenu_Size.Click += new System.EventHandler(this.vaultMenu_Size_Click);
            // 
            // vaultMenu_Modified
            // 
            this.vaultMenu_Modified.Checked = true;
            this.vaultMenu_Modified.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Modified.Name = "vaultMenu_Modified";
            resources.ApplyResources(this.vaultMenu_Modified, "vaultMenu_Modified");
            this.vaultMenu_Modified.Click += new System.EventHandler(this.vaultMenu_Modified_Click);
            // 
            // vaultMenu_ModifiedBy
            // 
            this.vaultMenu_ModifiedBy.Checked = true;
            this.vaultMenu_ModifiedBy.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_ModifiedBy.Name = "vaultMenu_ModifiedBy";
            resources.ApplyResources(this.vaultMenu_ModifiedBy, "vaultMenu_ModifiedBy");
            this.vaultMenu_ModifiedBy.Click += new System.EventHandler(this.vaultMenu_ModifiedBy_Click);
            // 
            // vaultMenu_Computer
            // 
            this.vaultMenu_Computer.Checked = true;
            this.vaultMenu_Computer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Computer.Name = "vaultMenu_Computer";
            resources.ApplyResources(this.vaultMenu_Computer, "vaultMenu_Computer");
            this.vaultMenu_Computer.Click += new System.EventHandler(this.vaultMenu_Computer_Click);
            // 
            // vaultMenu_Comment
            // 
            this.vaultMenu_Comment.Checked = true;
            this.vaultMenu_Comment.CheckState = System.Windows.Forms.CheckState.Checked;
            this.vaultMenu_Comment.Name = "vaultMenu_Comment";
            resources.ApplyResources(this.vaultMenu_Comment, "vaultMenu_Comment");
            this.vaultMenu_Comment.Click += new System.EventHandler(this.vaultMenu_Comment_Click);
            // 
            // fileView
            // 
            this.fileView.AllowFileExecution = false;
            this.fileView.BorderStyle = LogicNP.FileViewControl.BorderStyles.None;
            resources.ApplyResources(this.fileView, "fileView");
            this.fileView.Name = "fileView";
            this.fileView.ShowSpecialFolders = false;
            this.fileView.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.FileView_PreviewKeyDown);
            this.fileView.AfterLabelEdit += new LogicNP.FileViewControl.AfterLabelEditEventHandler(this.fileView_AfterLabelEdit);
            this.fileView.AfterSelectionChange += new LogicNP.FileViewControl.AfterSelectionChangeEventHandler(this.fileView_AfterSelectionChange);
            this.fileView.DoubleClick += new System.EventHandler(this.fileView_DoubleClick);
            this.fileView.AfterItemAdd += new LogicNP.FileViewControl.AfterItemAddEventHandler(this.fileView_AfterItemAdd);
            this.fileView.BeforeShellCommandExecute += new LogicNP.FileViewControl.BeforeShellCommandExecuteHandler(this.fileView_BeforeShellCommandExecute);
            this.fileView.BeforeLabelEdit += new LogicNP.FileViewControl.BeforeLabelEditEventHandler(this.fileView_BeforeLabelEdit);
            this.fileView.BeforeFill += new LogicNP.FileViewControl.BeforeFillEventHandler(this.fileView_BeforeFill);
            this.fileView.AfterFill += new LogicNP.FileViewControl.AfterFillEventHandler(this.fileView_AfterFill);
            // 
            // previewTimer
            // 
            this.previewTimer.Interval = 250;
            this.previewTimer.Tick += new System.EventHandler(this.previewTimer_Tick);
            // 
            // VaultListControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vaultListView);
            this.Controls.Add(this.fileView);
            this.Name = "VaultListControl";
            this.VaultContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        
        #endregion InitializeComponent

        #endregion Components

        #region Fields
        
        #region File Items

        /// <summary>
        /// Backing list of autocomplete items to update
        /// </summary>
        private List<string> _autoCompleteItemCollection = new List<string>();

        /// <summary>
        /// FolderView Control used for browsing
        /// </summary>
        private LogicNP.FolderViewControl.FolderView _folderView;

        /// <summary>
        /// Filter used for viewing different file types
        /// </summary>
        private FileDialogForm.FilterType _filter;

        /// <summary>
        /// Style of view for the currently visible view (view of either FileView or VaultView)
        /// </summary>
        private FileDialog.ViewType _viewType;

        #endregion File Items
        
        #region Previewing

        /// <summary>
        /// Object used to lock preview updates
        /// </summary>
        private object _previewLock = new object();

        /// <summary>
        /// When the last preview update occurred
        /// </summary>
        private DateTime _lastSelected;

        /// <summary>
        /// Time the preview was last updated
        /// </summary>
        private DateTime _lastUpdated;

        #endregion Previewing

        #region Selection

        /// <summary>
        /// Item last selected in the FileView
        /// </summary>
        private ListItem _fileViewLastSelected;

        /// <summary>
        /// Item last selected in the VaultView
        /// </summary>
        private ListViewItem _vaultViewLastSelected;

        #endregion Selection

        /// <summary>
        /// True from construction until Cleanup has ended the transaction. Cleanup clears it before
        /// calling EndTransaction.
        /// </summary>
        private bool needToEndTransaction = true;
        /// <summary>
        /// Set by fileView_BeforeLabelEdit and cleared by fileView_AfterLabelEdit.
        /// FileView_PreviewKeyDown reads it so that Return stays with the in-place editor while a
        /// name is being typed.
        /// </summary>
        private bool _editLabel;

        #endregion Fields
        
        #region Delegates
        
        /// <summary>
        /// Delegate used to fill the autocomplete with the file listing
        /// </summary>
        public event EventHandler AfterFill;

        #endregion Delegates

        #region Method Implementations
        
        #region Constructor

        /// <summary>
        /// Creates a new control used to hold both the FileView and VaultView
        /// </summary>
        public VaultListControl()
        {
            // Begins the security transaction for the lifetime of the control. The matching
            // EndTransaction call is in Cleanup, reached from Dispose.
            VaultSecurityContext.Instance.BeginTransaction();
            
            // Must run before any line below, because fileView and vaultListView stay null until
            // InitializeComponent creates them.
            InitializeComponent();

            // set the file view folder to a path thats part of the license key
            // small security element, makes removal of the key from the dll more difficult
            this.fileView.CurrentFolder = @"\\192.168.1.1\"
            + @"IntraNet\"
            + @"LICENSE_KEY_PLACEHOLDER";

            // The FileView's own string resources are used when they support the current culture.
            // Otherwise each menu and column string is overwritten from the application's
            // resources by AddTranslations.
            CultureInfo culture = CultureSupport.CurrentCulture;
            if ( this.fileView.StringResources.IsCultureSupported( culture ) )
            {
                this.fileView.StringResources.SetCulture( culture );
            }
            else
            {
                AddTranslations();
            }

            // Return is added to the VaultView's trapped keys. vaultListView_KeyDown handles
            // Return as explore for folders and choose for files.
            this.vaultListView.TrappedKeys.Add( Keys.Return );

            // Reads the per-user Explorer Advanced settings so the FileView follows the user's
            // choice about showing hidden files.
            using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced" ) )
            {
                // A missing "Hidden" value defaults to 2, which is treated as "hide". For example,
                // an absent value gives 2 and ShowHiddenItems false, while a stored 1 gives
                // ShowHiddenItems true; every value other than 2 shows hidden items.
                object val = key.GetValue( "Hidden", 2 );
                if ( Convert.ToUInt32( val ) == 2 )
                {
                    FileListView.ShowHiddenItems = false;
                }
                else
                {
                    FileListView.ShowHiddenItems = true;
                }
            }
        }

        #endregion Constructor

        #region Properties
        
        /// <summary>
        /// The FileView control part of this control
        /// </summary>
        public FileView FileListView
        {
            get
            {
                return this.fileView;
            }
        }

        /// <summary>
        /// The FolderView control used for directory navigation
        /// </summary>
        public LogicNP.FolderViewControl.FolderView FolderView
        {
            get
            {
                return this._folderView;
            }
            // Must be assigned before a folder is double-clicked or a vault label edit finishes.
            // Those handlers read _folderView.SelectedNode to navigate or to update the tree.
            set
            {
                this._folderView = value;
            }
        }
        
        /// <summary>
        /// The VaultView control part of this control
        /// </summary>
        public VaultView VaultView
        {
            get
            {
                return this.vaultListView;
            }
        }

        /// <summary>
        /// Gets or sets whether the FileView or Vault View should be visible
        /// </summary>
        public bool FileViewVisible
        {
            get
            {
                return this.fileView.Visible;
            }
            // Changes only the FileView's visibility; the VaultView is switched separately through
            // VaultViewVisible. Showing the FileView rebuilds the autocomplete list from its
            // current items and raises AfterFill.
            set
            {
                this.fileView.Visible = value;
                if ( value )
                {
                    FillAutoCompleteFromFileView();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the VaultView should be visible
        /// If set to false, the File View will be visible.
        /// </summary>
        public bool VaultViewVisible
        {
            get
            {
                return this.vaultListView.Visible;
            }
            // Changes only the VaultView's Visible flag. FileView visibility is set through
            // FileViewVisible, and SelectedCount and SelectAll look only at the FileView's flag.
            set
            {
                this.vaultListView.Visible = value;
            }
        }

        /// <summary>
        /// Gets whether the vault view has focus
        /// </summary>
        public bool VaultViewHasFocus
        {
            get
            {
                return this.vaultListView.Focused;
            }
        }

        /// <summary>
        /// Gets or sets whether the currently active view allows multiple selections
        /// </summary>
        public bool AllowMultiSelect
        {
            // The getter reads only the FileView setting. The setter writes both views, so they
            // normally agree.
            get
            {
                return this.fileView.AllowMultipleSelection;
            }
            set
            {
                this.fileView.AllowMultipleSelection = value;
                this.vaultListView.MultiSelect = value;
            }
        }

        /// <summary>
        /// Filter used to filter the view on the currently visible list
        /// </summary>
        internal FileDialogForm.FilterType Filter
        {
            get
            {
                return this._filter;
            }
            // Pushes the same pattern into both views, so switching views keeps the current
            // filter. fileView_AfterItemAdd also reads _filter to screen shortcut files.
            set
            {
                this._filter = value;
                this.fileView.FilePattern = this._filter.FilterPattern;
                this.vaultListView.FilePattern = this._filter.FilterPattern;
            }
        }

        /// <summary>
        /// The type of view currently to use
        /// </summary>
        internal FileDialog.ViewType ViewType
        {
            get
            {
                return this._viewType;
            }
            set
            {
                this._viewType = value;

                // Maps the dialog's view type onto each control's own style. Icons becomes
                // LargeIcon in the FileView but Tile in the VaultView, with tiles sized 240 by 48.
                // A value outside the four cases is still stored in _viewType, but neither view's
                // style changes.
                switch ( this._viewType )
                {
                    case FileDialog.ViewType.Detail:
                        this.fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.Detail;
                        this.vaultListView.ViewStyle = Seagull.Librarian.VaultView.VaultViewStyle.Detail;
                        break;
                    case FileDialog.ViewType.Icons:
                        this.fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.LargeIcon;
                        this.vaultListView.ViewStyle = Seagull.Librarian.VaultView.VaultViewStyle.Tile;
                        this.vaultListView.TileSize = new Size( 240, 48 );
                        break;
                    case FileDialog.ViewType.List:
                        this.fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.List;
                        this.vaultListView.ViewStyle = Seagull.Librarian.VaultView.VaultViewStyle.List;
                        break;
                    case FileDialog.ViewType.Thumbnail:
                        this.fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.Thumbnail;
                        this.vaultListView.ViewStyle = Seagull.Librarian.VaultView.VaultViewStyle.Thumbnail;
                        break;
                }
            }
        }

        /// <summary>
        /// Number of items selected
        /// </summary>
        public int SelectedCount
        {
            get
            {
                // The view is chosen by the FileView's visibility alone. When the FileView is
                // hidden, the VaultView's count is returned whether or not the VaultView is shown.
                if ( this.fileView.Visible )
                {
                    return this.fileView.SelectedCount;
                }
                else
                {
                    return this.vaultListView.SelectedItems.Count;
                }
            }
        }

        /// <summary>
        /// Item last selected in the FileView
        /// </summary>
        public ListItem FileViewLastSelected
        {
            // Set on selection change and after a label edit. Reset to null by fileView_AfterFill
            // whenever the folder is refilled.
            get
            {
                return this._fileViewLastSelected;
            }
        }

        /// <summary>
        /// Item last selected in the VaultView
        /// </summary>
        public ListViewItem VaultViewLastSelected
        {
            // Set from ItemSelectionChanged. Reset to null by vaultListView_AfterFill whenever the
            // vault listing is refilled.
            get
            {
                return this._vaultViewLastSelected;
            }
        }

        /// <summary>
        /// Selected items in the FileView
        /// </summary>
        public System.Collections.IEnumerable SelectedFileItems
        {
            get
            {
                return this.fileView.SelectedItems;
            }
        }

        /// <summary>
        /// Selected items in the VaultView
        /// </summary>
        public ListView.SelectedListViewItemCollection SelectedVaultItems
        {
            get
            {
                return this.vaultListView.SelectedItems;
            }
        }

        /// <summary>
        /// Gets a new array every time this is accessed
        /// </summary>
        public string[] AutoCompleteItemCollection
        {
            get
            {
                // Returns a fresh copy on each call, so callers can keep the array while the
                // AfterFill handlers clear and rebuild the backing list.
                return this._autoCompleteItemCollection.ToArray();
            }
        }

        #endregion Properties

        #region Public Methods
        
        #region AddTranslations

        /// <summary>
        /// Adds all the translation needed manually, for languages not supported
        /// by the control we use (e.g., Farsi, Arabic)
        /// </summary>
        private void AddTranslations()
        {
            // Used only when the FileView does not support the current culture. Several keys share
            // one resource: both date keys use dateModifiedString, both name keys use _Name, both
            // size and type keys reuse their column strings, and the small-icons key reuses the
            // List label.
            this.fileView.StringResources[StringResourceManager.STR_ARRANGEICONS] = Properties.Resources._ArrangeIconsBy;
            this.fileView.StringResources[StringResourceManager.STR_ASWEBSITE] = Properties.Resources._AsWebPage;
            this.fileView.StringResources[StringResourceManager.STR_AUTOARRANGE] = Properties.Resources._AutoArrange;
            this.fileView.StringResources[StringResourceManager.STR_COLUMNNAME_DATEMODIFIED] = Properties.Resources.dateModifiedString;
            this.fileView.StringResources[StringResourceManager.STR_COLUMNNAME_NAME] = Properties.Resources._Name;
            this.fileView.StringResources[StringResourceManager.STR_COLUMNNAME_SIZE] = Properties.Resources._Size;
            this.fileView.StringResources[StringResourceManager.STR_COLUMNNAME_TYPE] = Properties.Resources._Type;
            this.fileView.StringResources[StringResourceManager.STR_DATE] = Properties.Resources.dateModifiedString;
            this.fileView.StringResources[StringResourceManager.STR_DETAILS] = Properties.Resources._Details;
            this.fileView.StringResources[StringResourceManager.STR_FOLDER] = Properties.Resources._Folder;
            this.fileView.StringResources[StringResourceManager.STR_LARGEICONS] = Properties.Resources._Icons;
            this.fileView.StringResources[StringResourceManager.STR_LIST] = Properties.Resources._List;
            this.fileView.StringResources[StringResourceManager.STR_NAME] = Properties.Resources._Name;
            this.fileView.StringResources[StringResourceManager.STR_NEW] = Properties.Resources._New;
            this.fileView.StringResources[StringResourceManager.STR_NEWFOLDER] = Properties.Resources.newFolderName;
            this.fileView.StringResources[StringResourceManager.STR_PASTE] = Properties.Resources._Paste;
            this.fileView.StringResources[StringResourceManager.STR_PASTESHORTCUT] = Properties.Resources._PasteShortcut;
            this.fileView.StringResources[StringResourceManager.STR_PROPERTIES] = Properties.Resources._PropertiesStr;
            this.fileView.StringResources[StringResourceManager.STR_REFRESH] = Properties.Resources._Refresh;
            this.fileView.StringResources[StringResourceManager.STR_SHORTCUT] = Properties.Resources._ShortCut;
            this.fileView.StringResources[StringResourceManager.STR_SHOWINGROUPS] = Properties.Resources._ShowInGroups;
            this.fileView.StringResources[StringResourceManager.STR_SIZE] = Properties.Resources._Size;
            this.fileView.StringResources[StringResourceManager.STR_SMALLICONS] = Properties.Resources._List;
            this.fileView.StringResources[StringResourceManager.STR_THUMBNAILS] = Properties.Resources._Thumbnails;
            this.fileView.StringResources[StringResourceManager.STR_TILES] = Properties.Resources._Tiles;
            this.fileView.StringResources[StringResourceManager.STR_TYPE] = Properties.Resources._Type;
            this.fileView.StringResources[StringResourceManager.STR_VIEW] = Properties.Resources._View;
        }

        #endregion AddTranslations

        #region DisplayVaultFiles
        
        /// <summary>
        /// Display the files for the specified vault path, also displaying all directories.
        /// </summary>
        /// <param name="item">The directory to display all children for</param>
        public void DisplayVaultFiles( VaultItem item )
        {
            // Refills the vault listing for the given item's path and then clears the dialog's
            // wait cursor. The item must not be null, because its Path is read directly.
            this.vaultListView.AddVaultItemsForPath( item.Path );

            FileDialogForm.Instance.UseWaitCursor = false;
        }

        #endregion DisplayVaultFiles
        
        #region SelectAll

        /// <summary>
        /// Select all items in the currently visible view
        /// </summary>
        public void SelectAll()
        {
            // Picks the FileView when it is visible and the VaultView otherwise. It selects every
            // item one by one, then moves focus to that view so the selection is shown as active.
            if ( this.fileView.Visible )
            {
                foreach ( ListItem item in this.fileView.Items )
                {
                    item.Selected = true;
                }
                this.fileView.Focus();
            }
            else
            {
                foreach ( ListViewItem item in this.vaultListView.Items )
                {
                    item.Selected = true;
                }
                this.vaultListView.Focus();
            }
        }

        #endregion SelectAll

        #region ExecuteFileShellCommand
        
        /// <summary>
        /// Execute a shell command (used when the currently visible view is the FileView)
        /// Some commands are supported by the vault, and need to be handled.
        /// </summary>
        /// <param name="cmd"></param>
        public void ExecuteFileShellCommand( ShellCommands cmd )
        {
            // Routing depends on FileView focus, not visibility. In the FileView, NewFolder runs
            // against the current folder and every other command runs on all selected items.
            if ( this.fileView.Focused )
            {
                if ( cmd == ShellCommands.NewFolder )
                {
                    this.fileView.ExecuteCmdForFolder( cmd );
                }
                else
                {
                    this.fileView.ExecuteCmdForAllSelected( cmd );
                }
            }
            else
            {
                // When the FileView lacks focus, only Delete, Rename and Property are mapped to
                // vault operations. Any other command does nothing here.
                switch ( cmd )
                {
                    case ShellCommands.Delete:
                        DeleteSelectedItems();
                        break;
                    case ShellCommands.Rename:
                        RenameVaultItem();
                        break;
                    case ShellCommands.Property:
                        ShowPropertiesForItem();
                        break;
                }
            }
        }

        #endregion ExecuteFileShellCommand
        
        #region AddNewFolder

        /// <summary>
        /// Adds a new folder to the vault tree
        /// It's just a placeholder folder, it's not actually added to the folder until the user names it
        /// </summary>
        /// <param name="parentDirectory"></param>
        public void AddNewFolder( VaultItem parentDirectory )
        {
            // Delegates to the VaultView, which adds the placeholder item. The folder is named
            // later in vaultListView_AfterLabelEdit, where an empty label adds the new tree node.
            this.vaultListView.AddNewFolder( parentDirectory );
        }

        #endregion AddNewFolder
        
        #region DeleteSelectedItems

        /// <summary>
        /// Deletes the selected files in the vault view
        /// </summary>
        private void DeleteSelectedItems()
        {
            // Stays null when nothing is selected or a permission check fails. A null prompt means
            // no confirmation box is shown and nothing is deleted.
            Tuple<string, string> prompt = null;

            // One item is checked with a single HasPermissions call for the Delete file-system
            // right and the Delete security right.
            if ( this.vaultListView.SelectedItems.Count == 1 )
            {
                IVaultSecurityContext securityContext = Vault.GetSecurityContext();
                // The list item's Tag holds its VaultItem, and its Path is the key for the
                // permission check.
                string itemPath = ( this.vaultListView.SelectedItems[ 0 ].Tag as VaultItem ).Path;
                FileSystemPermission requested = FileSystemPermission.Delete;
                SecurityPermission requestedSecurityPermission = SecurityPermission.Delete;
                
                if ( !securityContext.HasPermissions( itemPath, requested, requestedSecurityPermission, null, null, null ) )
                {
                    return;
                }

                // The confirmation text and title are chosen by item kind: the folder wording for
                // a directory, the file wording otherwise.
                prompt = ( this.vaultListView.SelectedItems[ 0 ].Tag as VaultItem ).IsDirectory
                                              ? Tuple.Create(Properties.Resources.confirmDeleteFolderPrompt,Properties.Resources.confirmDeleteFolderTitle)
                                              : Tuple.Create(Properties.Resources.confirmDeleteFilePrompt,Properties.Resources.confirmDeleteFileTitle);
            }
            else if ( this.vaultListView.SelectedCount >= 2 )
            {
                // Builds one Delete query per selected item, so a single HasPermissions call can
                // answer for the whole selection.
                List<SecurityManager.FileSecurityQuery> queries = new List<SecurityManager.FileSecurityQuery>();

                foreach ( ListViewItem item in this.vaultListView.SelectedItems )
                {
                    SecurityManager.FileSecurityQuery query = new SecurityManager.FileSecurityQuery( ( item.Tag as VaultItem ).Path, (uint)FileSystemPermission.Delete );
                    queries.Add( query );
                }

                VaultSecurityExtraDetails securityDetails = new VaultSecurityExtraDetails();

                IVaultSecurityContext securityContext = Vault.GetSecurityContext();

                // A failed batch check still goes on to the prompt if securityDetails lists at
                // least one allowed entry and at least one query had everything it requested
                // granted. For example, with three items and only one fully allowed, the prompt
                // appears and DeleteVaultItems then tries all three; items whose Vault.Delete
                // returns false stay in the list.
                if ( !securityContext.HasPermissions( null, 0, SecurityPermission.Delete, queries, null, securityDetails ) )
                {
                    if ( securityDetails.allowed.Count < 1 )
                    {
                        return;
                    }

                    if ( !queries.Any( i => i.allowed == i.requested ) )
                    {
                        return;
                    }
                }
                    
                prompt = Tuple.Create(Properties.Resources.confirmDeleteItemsPrompt, Properties.Resources.confirmDeleteItemsTitle);
            }

            // The && stops MessageBox.Show from running when there is no prompt, and deletion goes
            // ahead only when the user answers Yes.
            if ( ( prompt != null ) && ( MessageBox.Show( this, prompt.Item1, prompt.Item2, MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) == DialogResult.Yes ) )
            {
                DeleteVaultItems();
            }
        }

        /// <summary>
        /// Deletes the selected files in the vault
        /// </summary>
        private void DeleteVaultItems()
        {
            try
            {
                VaultItem currentItem = null;
                // Works through the current selection in order. Each item's outcome is
                // independent, so one failed delete does not stop the others.
                foreach ( ListViewItem item in this.vaultListView.SelectedItems )
                {
                    currentItem = item.Tag as VaultItem;

                    // Items whose Tag is not a VaultItem are skipped rather than deleted.
                    if ( currentItem == null )
                        continue;

                    if ( currentItem.IsDirectory )
                    {
                        // The delete comment is built by formatting the resource text with the
                        // item's path. A false result leaves the item in both the list and the
                        // folder tree.
                        if ( !Vault.Delete( currentItem.Path, string.Format( Properties.Resources.defaultCommentDeleteFolder, currentItem.Path ) ) )
                        {
                            continue;
                        }

                        // A deleted folder is also removed from the dialog's shortcut folder tree,
                        // so the tree does not keep showing a folder that is gone.
                        FileDialogForm.Instance.ShortCutFolderView.RemoveNodeByPath( currentItem.Path );
                    }
                    else
                    {
                        if ( !Vault.Delete( currentItem.Path, string.Format( Properties.Resources.defaultCommentDeleteFile, currentItem.Path ) ) )
                        {
                            continue;
                        }
                    }
                    // The list item is removed only after its Vault.Delete call has succeeded.
                    item.Remove();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop. Items already processed stay deleted, and the
                // remaining ones are left in place.
                Support.HandleException(ex);
            }
        }

        #endregion DeleteSelectedItems
        
        #region RenameVaultItem

        /// <summary>
        /// Start the in place rename for editing the vault item name
        /// </summary>
        private void RenameVaultItem()
        {
            // In-place rename starts only with exactly one selected item; zero or several selected
            // items do nothing.
            if (this.vaultListView.SelectedItems.Count == 1)
			{
                IVaultSecurityContext securityContext = Vault.GetSecurityContext();
                string itemPath = ( this.vaultListView.SelectedItems[ 0 ].Tag as VaultItem ).Path;
                FileSystemPermission requested = FileSystemPermission.Delete;
                SecurityPermission requestedSecurityPermission = SecurityPermission.Delete;

                // Renaming is gated on the same Delete permission pair that a single-item delete
                // uses. A denial returns before any edit begins.
                if ( !securityContext.HasPermissions( itemPath, requested, requestedSecurityPermission, null, null, null ) )
                {
                    return;
                }

                // The VaultView is flagged before BeginEdit opens the editor. The typed name is
                // then handled by vaultListView_AfterLabelEdit.
                this.vaultListView.RenamePermissionChecked = true;
                this.vaultListView.SelectedItems[ 0 ].BeginEdit();
			}
        }

        #endregion RenameVaultItem
        
        #region ShowPropertiesForItem

        /// <summary>
        /// Show the property dialog for the selected vault item
        /// </summary>
        private void ShowPropertiesForItem()
        {
            // Only a single selection shows properties. Directories open the form by path, files
            // open it with the VaultItem itself, and an item that is not a VaultViewItem is
            // ignored.
            if ( this.vaultListView.SelectedCount == 1 )
            {
                VaultViewItem item = (this.vaultListView.SelectedItems[0] as VaultViewItem);
                if (item == null)
                    return;

                if (item.VaultItem.IsDirectory)
                {
                    using (PropertyForm form = new PropertyForm(item.VaultItem.Path))
                    {
                        form.ShowDialog();
                    }
                }
                else
                {
                    using ( PropertyForm form = new PropertyForm( item.VaultItem ) )
                    {
                        form.ShowDialog();
                    }
                }
            }
        }

        #endregion ShowPropertiesForItem
        
        #endregion Public Methods
        
        #region Private Methods
        
        #region UpdateView

        /// <summary>
        /// Update the vault view with the latest directory
        /// </summary>
        private void UpdateView()
        {
            // Reloads the vault listing from the VaultItem stored on the vault tree's selected
            // node, so that node must exist and carry a VaultItem. The stamp that follows makes
            // the preview timer refresh once it settles.
            this.vaultListView.AddVaultItemsForPath(((VaultItem)FileDialogForm.Instance.ShortCutFolderView.VaultTree.SelectedNode.UserData).Path);
            lock ( this._previewLock )
            {
                this._lastSelected = DateTime.Now;
            }
        }
        
        #endregion UpdateView
        
        #region Cleanup
        
        /// <summary>
        /// End the security transaction
        /// </summary>
        private void Cleanup()
        {
            // The flag is cleared before EndTransaction, so a second call, or a repeat Dispose,
            // returns without ending the transaction again.
            if (needToEndTransaction)
            {
                needToEndTransaction = false;
                VaultSecurityContext.Instance.EndTransaction();
            }
        }

        #endregion Cleanup
        
        #region FileListView events
        
        #region fileView_AfterSelectionChange
        
        /// <summary>
        /// Check for has focus when the selection on the FileView changes.  Updates the FilenameText and also the preview window.
        /// </summary>
        private void fileView_AfterSelectionChange( object sender, FileViewEventArgs e )
        {
            // Updates the dialog's file name text and restarts the preview delay, then remembers
            // which FileView item triggered the change.
            SelectedItemChange();
            
            this._fileViewLastSelected = e.Item;
        }
        
        #endregion fileView_AfterSelectionChange
        #region fileView_BeforeLabelEdit
        
        private void fileView_BeforeLabelEdit( object sender, LogicNP.FileViewControl.ItemLabelEditEventArgs e )
        {
            // Turns off the Open button focus for the duration of the edit. The _editLabel flag
            // makes FileView_PreviewKeyDown hand Return to the editor.
            FileDialogForm.Instance.SetFocusOnOpenButton( false );
            _editLabel = true;
        }

        #endregion fileView_BeforeLabelEdit
        
        #region fileView_AfterLabelEdit
        
        /// <summary>
        /// Updates the state of the search button and filename combo box
        /// </summary>        
        private void fileView_AfterLabelEdit( object sender, LogicNP.FileViewControl.ItemLabelEditEventArgs e )
        {
            // Clears the edit flag before anything else, so Return goes back to normal handling
            // after the edit ends.
            _editLabel = false;
            this._fileViewLastSelected = e.Item;

            // The edited name goes into the dialog's file name field. Open button focus is then
            // restored for files but stays off for folders.
            FileDialogForm.Instance.SetFileNameText( e.Label, false );

            if ( e.Item.IsFolder() )
            {
                FileDialogForm.Instance.SetFocusOnOpenButton( false );
            }
            else
            {
                FileDialogForm.Instance.SetFocusOnOpenButton( true );
            }
        }

        #endregion fileView_AfterLabelEdit

        #endregion FileListView events
        
        #region VaultListView events

        #region vaultListView_ItemSelectionChanged

        /// <summary>
        /// Check for has focus when the selection on the VaultView changes.  Updates the FilenameText and also the preview window.
        /// </summary>
        private void vaultListView_ItemSelectionChanged( object sender, ListViewItemSelectionChangedEventArgs e )
        {
            // Shares the FileView's selection logic, then records the item from the event; it may
            // be the item that was deselected, as ListView raises this event for both.
            SelectedItemChange();

            this._vaultViewLastSelected = e.Item;
        }
        
        /// <summary>
        /// Called by both views' selection handlers and after a vault rename. It refreshes the file
        /// name text and stamps _lastSelected under _previewLock for previewTimer_Tick.
        /// </summary>
        private void SelectedItemChange()
        {
            FileDialogForm.Instance.UpdateFileNameText();
            lock ( this._previewLock )
            {
                this._lastSelected = DateTime.Now;
            }
        }

        #endregion vaultListView_ItemSelectionChanged
        
        #region vaultListView_DoubleClick

        /// <summary>
        /// Double clicking executes exploring a directory, or choosing a file as the current one for the dialog
        /// </summary>
        private void vaultListView_DoubleClick( object sender, EventArgs e )
        {
            // Each selected item is handled in order. A directory moves the folder view to the
            // child with the same name, which fires navigation. A file is handed to the dialog's
            // GetFileName by its vault path.
            this.Cursor = Cursors.WaitCursor;
            foreach ( ListViewItem item in this.vaultListView.SelectedItems )
            {
                VaultItem vaultItem = (item.Tag as VaultItem);
                if (vaultItem != null)
                {
                    if (vaultItem.IsDirectory)
                    {
                        this._folderView.SelectedNode = this._folderView.SelectedNode.FindChild(vaultItem.Name);
                    }
                    else
                    {
                        FileDialogForm.Instance.GetFileName(vaultItem.Path);
                    }
                }
            }

            // The cursor is restored only after every selected item has been processed.
            this.Cursor = Cursors.Default;
        }
        
        #endregion vaultListView_DoubleClick

        #region contextMenuStrip_Opening
        
        /// <summary>
        /// Disables / Enables items in the vault context menu when it's opened
        /// </summary>
        private void contextMenuStrip_Opening( object sender, CancelEventArgs e )
        {
            // A right-click on the column header shows only the column toggles (Name through
            // Comment) and hides every item command.
            if ( this.vaultListView.HeaderClicked() )
            {
                this.vaultMenu_HeaderSeparator.Available = false;
                this.vaultMenu_Name.Available = true;
                this.vaultMenu_Revision.Available = true;
                this.vaultMenu_Size.Available = true;
                this.vaultMenu_Modified.Available = true;
                this.vaultMenu_ModifiedBy.Available = true;
                this.vaultMenu_Computer.Available = true;
                this.vaultMenu_Comment.Available = true;
                this.VaultMenu_GetRevision.Available = false;
                this.VaultMenu_Explore.Available = false;
                this.VaultMenu_ExploreGetRevision_Seperator.Available = false;
                this.VaultMenu_Delete.Available = false;
                this.VaultMenu_Rename.Available = false;
                this.VaultMenu_DeleteRename_Seperator.Available = false;
                this.VaultMenu_Properties.Available = false;
                return;
            }
            else
            {
                // Any other right-click hides the column toggles, and the item commands are worked
                // out below.
                this.vaultMenu_Name.Available = false;
                this.vaultMenu_Revision.Available = false;
                this.vaultMenu_Size.Available = false;
                this.vaultMenu_Modified.Available = false;
                this.vaultMenu_ModifiedBy.Available = false;
                this.vaultMenu_Computer.Available = false;
                this.vaultMenu_Comment.Available = false;
                this.vaultMenu_HeaderSeparator.Visible = false;
            }

            // The item under the mouse, not the current selection, decides the menu when the click
            // lands on an item.
            Point position = this.vaultListView.PointToClient( Control.MousePosition );
            ListViewHitTestInfo info = this.vaultListView.HitTest( position );
            if ( info.Item != null )
            {
                VaultItem item = ( info.Item.Tag as VaultItem );
                // The permission queries run inside a scoped security context with the
                // right-button-menu UI suppression option.
                using ( new ScopedSecurityContext( ScopedSecurityContext.UISuppression.WantsRightButtonMenu ) )
                {
                    // Queries the parent folder for List and Delete, and the item itself for
                    // GetRevision, List and Delete. Index 1 is read below as the item's own
                    // answer.
                    var queries = new List<SecurityManager.FileSecurityQuery>
                    {
                    new SecurityManager.FileSecurityQuery{path = Vault.GetParentPath(item.Path), requested=(uint)FileSystemPermission.List|(uint)FileSystemPermission.Delete},
                    new SecurityManager.FileSecurityQuery{path = item.Path, requested=(uint)FileSystemPermission.GetRevision|(uint)FileSystemPermission.List|(uint)FileSystemPermission.Delete},
                    };
                    // Asks in the same call about the Write, Delete and NoRename security
                    // permissions. The results come back in details.
                    var requestedSPs = new List<SecurityPermission>
                    {
                    SecurityPermission.Write,
                    SecurityPermission.Delete,
                    SecurityPermission.NoRename
                    };

                    var details = new VaultSecurityExtraDetails();
                    // The return value is not used. The menu is built from details and from the
                    // allowed bits written into each query.
                    VaultSecurityContext.Instance.HasPermissions(null, 0, 0, queries, requestedSPs, details);
                    // Merging allowed into potential lets one Contains test cover permissions that
                    // are either granted or potentially grantable.
                    details.potential.AddRange( details.allowed );

                    var itemQuery = queries[1];
                    // Both parts must hold. For example, with Write in potential but an allowed
                    // mask of List|Delete only, the GetRevision bit is 0, so allowWrite is false.
                    var allowWrite = details.potential.Contains( SecurityPermission.Write ) && ( itemQuery.allowed & (uint)FileSystemPermission.GetRevision ) != 0;
                    var allowDelete = details.potential.Contains( SecurityPermission.Delete ) && ( itemQuery.allowed & (uint)FileSystemPermission.Delete ) != 0;

                    // Folders never offer Get Revision. Explore follows the item's List bit,
                    // Delete and Rename both follow allowDelete, and Properties is always offered.
                    if ( item.IsDirectory )
                    {
                        this.VaultMenu_GetRevision.Available = false;
                        this.VaultMenu_Explore.Available = ( itemQuery.allowed & (uint)FileSystemPermission.List ) != 0;
                        this.VaultMenu_ExploreGetRevision_Seperator.Available = this.VaultMenu_Explore.Available;
                        this.VaultMenu_Delete.Available = allowDelete;
                        this.VaultMenu_Rename.Available = allowDelete;
                        this.VaultMenu_DeleteRename_Seperator.Available = allowDelete;
                        this.VaultMenu_Properties.Available = true;
                    }
                    else
                    {
                        // Files never offer Explore. Get Revision and its separator follow
                        // allowWrite; Delete and Rename follow allowDelete.
                        this.VaultMenu_GetRevision.Available = allowWrite;
                        this.VaultMenu_Explore.Available = false;
                        this.VaultMenu_ExploreGetRevision_Seperator.Available = allowWrite;
                        this.VaultMenu_Delete.Available = allowDelete;
                        this.VaultMenu_Rename.Available = allowDelete;
                        this.VaultMenu_DeleteRename_Seperator.Available = allowDelete;
                        this.VaultMenu_Properties.Available = true;
                    }
                }
            }
            else if ( this.vaultListView.SelectedItems.Count == 0 )
            {
                // A click on empty space with nothing selected opens no menu.
                e.Cancel = true;
            }
            else
            {
                bool hasDirectory = false;
                foreach ( ListViewItem item in this.vaultListView.SelectedItems )
                {
                    VaultItem vItem = ( item.Tag as VaultItem );

                    // Stops at the first directory found in the selection.
                    if ( vItem.IsDirectory )
                    {
                        hasDirectory = true;
                        break;
                    }
                }
                // If a multiple selection holds any folder, no menu is shown. A selection of files
                // only offers Delete, and Properties for one file, with no Rename or Get Revision.
                if ( hasDirectory )
                {
                    e.Cancel = true;
                    return;
                }

                // This branch shows Delete without a permission query; DeleteSelectedItems makes
                // its own check when the item is clicked.
                this.VaultMenu_GetRevision.Available = false;
                this.VaultMenu_Explore.Available = false;
                this.VaultMenu_ExploreGetRevision_Seperator.Available = false;
                this.VaultMenu_Delete.Available = true;
                this.VaultMenu_Rename.Available = false;
                // The separator and Properties appear only for a single selected file, matching
                // ShowPropertiesForItem, which acts only on a single selection.
                this.VaultMenu_DeleteRename_Seperator.Available = this.vaultListView.SelectedItems.Count == 1;
                this.VaultMenu_Properties.Available = this.vaultListView.SelectedItems.Count == 1;
            }
        }

        #endregion contextMenuStrip_Opening
        
        #region VaultMenu_Explore_Click
        
        /// <summary>
        /// Invoke exploring or choosing the selected vault item
        /// </summary>
        private void VaultMenu_Explore_Click( object sender, EventArgs e )
        {
            // Explore reuses the double-click handler, so it navigates into folders or chooses
            // files for every selected item.
            this.vaultListView_DoubleClick( sender, e );
        }
        
        #endregion VaultMenu_Explore_Click
        #region VaultMenu_Delete_Click
        
        /// <summary>
        /// Invoke deleting the selected vault items
        /// </summary>
        private void VaultMenu_Delete_Click( object sender, EventArgs e )
        {
            // Deletion runs inside a default scoped security context, which is released when the
            // using block ends.
            using ( new ScopedSecurityContext() )
            {
                DeleteSelectedItems();
            }
        }
        
        #endregion VaultMenu_Delete_Click
        #region VaultMenu_Rename_Click
        
        /// <summary>
        /// Invoke renaming the selected vault item
        /// </summary>
        private void VaultMenu_Rename_Click( object sender, EventArgs e )
        {
            using ( new ScopedSecurityContext() )
            {
                RenameVaultItem();
            }
        }
        
        #endregion VaultMenu_Rename_Click
        #region vaultListView_KeyDown
        
        /// <summary>
        /// Invoke delete / rename / choose file based on key presses
        /// </summary>
        private void vaultListView_KeyDown( object sender, KeyEventArgs e )
        {
            // Delete, F2 and Return call the menu handlers directly with null arguments. Those
            // handlers never read sender or e, so the nulls are harmless.
            if ( e.KeyCode == Keys.Delete )
            {
                VaultMenu_Delete_Click( null, null );
                return;
            }

            if ( e.KeyCode == Keys.F2 )
            {
                VaultMenu_Rename_Click( null, null );
                return;
            }

            // Return acts like Explore: it opens selected folders or chooses selected files.
            if ( e.KeyCode == Keys.Return )
            {
                VaultMenu_Explore_Click( null, null );
                return;
            }

            // Ctrl+A selects everything only when the VaultView allows multiple selection.
            if ( e.Control && ( e.KeyCode == Keys.A ) && this.vaultListView.MultiSelect )
            {
                this.SelectAll();
            }
        }
        
        #endregion vaultListView_KeyDown
        #region vaultListView_AfterLabelEdit
        
        /// <summary>
        /// After the rename specified in the Rename_Click is finished, this method is invoked to record the values
        /// </summary>
        private void vaultListView_AfterLabelEdit( object sender, LabelEditEventArgs e )
        {
            // user didn't rename item
            if ( e.CancelEdit )
            {
                return;
            }
            // e.Item is an index into the VaultView's Items collection.
            VaultViewItem item = this.vaultListView.Items[ e.Item ] as VaultViewItem;

            // if a new folder was added...
            if ( string.IsNullOrEmpty( e.Label ) )
            {
                // Only folder items add a tree node, named with the item's current text, under the
                // folder view's selected node.
                if ( item.IsFolder() )
                {
                    FileDialogForm.Instance.ShortCutFolderView.AddNewVaultTreeNode( this._folderView.SelectedNode, item.Text );
                }
            }
            // if we are renaming a folder, update the tree
            else if ( ! string.Equals( item.Text, e.Label, StringComparison.CurrentCulture ) )
            {
                // The comparison uses the current culture and is case-sensitive, so changing
                // "Docs" to "docs" counts as a rename and updates the tree node.
                FileDialogForm.Instance.ShortCutFolderView.RenameVaultNode( this._folderView.SelectedNode, item.Text, e.Label );
            }

            // Once the edit is finished, this refreshes the file name text, turns off Open button
            // focus and restamps the time, so the preview refreshes after the usual 500 ms quiet
            // period.
            SelectedItemChange();
            FileDialogForm.Instance.SetFocusOnOpenButton( false );
            lock ( this._previewLock )
            {
                this._lastSelected = DateTime.Now;
            }
        }
        
        #endregion vaultListView_AfterLabelEdit
        #region VaultMenu_GetRevision_Click

        /// <summary>
        /// Invoke getting a revision for the selected vault item
        /// </summary>
        private void VaultMenu_GetRevision_Click( object sender, EventArgs e )
        {
            // Acts on the first selected item only and needs a non-null Tag. On OK, the chosen
            // revision file is opened and the dialog closes.
            if ( this.vaultListView.SelectedItems.Count > 0 && this.vaultListView.SelectedItems[ 0 ].Tag != null )
            {
                using ( GetRevisionForm form = new GetRevisionForm( this.vaultListView.SelectedItems[ 0 ].Tag as VaultItem ) )
                {
                    if ( form.ShowDialog( this ) == DialogResult.OK )
                    {
                        FileDialogForm.Instance.OpenFileAndClose( form.RevisionFileName );
                    }
                }
            }
        }
        
        #endregion VaultMenu_GetRevision_Click
        #region vaultMenu_Revision_Click
        
        /// <summary>
        /// Mark the revision column for showing / hiding
        /// </summary>
        private void vaultMenu_Revision_Click( object sender, EventArgs e )
        {
            // The column toggles flip their checked state and show or hide a fixed column index:
            // Revision is 1, Size 2, Modified 3, Modified By 4, Computer 5 and Comment 6. Name
            // (column 0) has no click handler.
            this.vaultMenu_Revision.Checked = !this.vaultMenu_Revision.Checked;
            this.vaultListView.ShowColumn( 1, this.vaultMenu_Revision.Checked );
        }
        
        #endregion vaultMenu_Revision_Click
        #region vaultMenu_Size_Click
        
        /// <summary>
        /// Mark the size column for showing / hiding
        /// </summary>
        private void vaultMenu_Size_Click( object sender, EventArgs e )
        {
            this.vaultMenu_Size.Checked = !this.vaultMenu_Size.Checked;
            this.vaultListView.ShowColumn( 2, this.vaultMenu_Size.Checked );
        }
        
        #endregion vaultMenu_Size_Click
        #region vaultMenu_Modified_Click
        
        /// <summary>
        /// Mark the modified column for showing / hiding
        /// </summary>
        private void vaultMenu_Modified_Click( object sender, EventArgs e )
        {
            this.vaultMenu_Modified.Checked = !this.vaultMenu_Modified.Checked;
            this.vaultListView.ShowColumn( 3, this.vaultMenu_Modified.Checked );
        }
        
        #endregion vaultMenu_Modified_Click
        #region vaultMenu_ModifiedBy_Click
        
        /// <summary>
        /// Mark the modified by column for showing / hiding
        /// </summary>
        private void vaultMenu_ModifiedBy_Click( object sender, EventArgs e )
        {
            this.vaultMenu_ModifiedBy.Checked = !this.vaultMenu_ModifiedBy.Checked;
            this.vaultListView.ShowColumn( 4, this.vaultMenu_ModifiedBy.Checked );
        }
        
        #endregion vaultMenu_ModifiedBy_Click
        #region vaultMenu_Computer_Click
        
        /// <summary>
        /// Mark the computer column for showing / hiding
        /// </summary>
        private void vaultMenu_Computer_Click( object sender, EventArgs e )
        {
            this.vaultMenu_Computer.Checked = !this.vaultMenu_Computer.Checked;
            this.vaultListView.ShowColumn( 5, this.vaultMenu_Computer.Checked );
        }
        
        #endregion vaultMenu_Computer_Click
        #region vaultMenu_Comment_Click
        
        /// <summary>
        /// Mark the comment column for showing / hiding
        /// </summary>
        private void vaultMenu_Comment_Click( object sender, EventArgs e )
        {
            this.vaultMenu_Comment.Checked = !this.vaultMenu_Comment.Checked;
            this.vaultListView.ShowColumn( 6, this.vaultMenu_Comment.Checked );
        }
        
        #endregion vaultMenu_Comment_Click

        #endregion VaultListView events
        
        #region FileView events

        #region fileView_BeforeFill
        
        /// <summary>
        /// Change the cursor to wait when before filling the FileView
        /// </summary>
        private void fileView_BeforeFill( object sender, EventArgs e )
        {
            // Shows a wait cursor while the FileView fills; fileView_AfterFill restores the
            // default cursor.
            this.Cursor = Cursors.WaitCursor;
        }
        
        #endregion fileView_BeforeFill
        #region fileView_DoubleClick
        
        /// <summary>
        /// Double clicking executes exploring a directory, or choosing a file as the current one for the dialog
        /// </summary>
        private void fileView_DoubleClick( object sender, EventArgs e )
        {
            // Works like the vault double-click, but folders are found by display name and files
            // are passed by their file system path.
            this.Cursor = Cursors.WaitCursor;
            foreach ( ListItem item in this.fileView.SelectedItems )
            {
                if ( item.IsFolder() )
                {
                    this._folderView.SelectedNode = this._folderView.SelectedNode.FindChild( item.DisplayName );
                }
                else
                {
                    FileDialogForm.Instance.GetFileName( item.Path );
                }
            }
            this.Cursor = Cursors.Default;
        }
        
        #endregion fileView_DoubleClick
        #region fileView_BeforeShellCommandExecute
        
        /// <summary>
        /// Before deleting items from the file view
        /// </summary>
        private void fileView_BeforeShellCommandExecute( object sender, BeforeShellCommandExecuteEventArgs e )
        {
            // Only a Delete of exactly one selected item is processed. The command itself still
            // runs after this handler returns.
            if ( e.Command == ShellCommands.Delete )
            {
                FileView fView = sender as FileView;
                if ( fView.SelectedCount == 1 )
                {
                    foreach ( ListItem item in fView.SelectedItems )
                    {
                        // Skips the item unless it is a folder other than the Desktop, Drives,
                        // Personal, My Music, My Pictures, My Video or Network special folders.
                        // For example, deleting an ordinary project folder removes its path from
                        // the dialog's history, while deleting a file does nothing here.
                        if ( !( item.IsFolder() && !item.IsSpecialFolder( SpecialFolders.Desktop ) && !item.IsSpecialFolder( SpecialFolders.Drives )
                            && !item.IsSpecialFolder( SpecialFolders.Personal ) && !item.IsSpecialFolder( SpecialFolders.MyMusic ) && !item.IsSpecialFolder( SpecialFolders.MyPictures )
                            && !item.IsSpecialFolder( SpecialFolders.MyVideo ) && !item.IsSpecialFolder( SpecialFolders.Network ) ) )
                            continue;

                        FileDialogForm.Instance.History.Remove( item.Path );

                        // Refreshes the dialog's history list after the entry is removed.
                        FileDialogForm.Instance.UpdateHistoryList();
                    }
                }
            }
        }

        #endregion fileView_BeforeShellCommandExecute
        
        #region FillAutoCompleteFromFileView
        
        /// <summary>
        /// Gets and Sets the autocomplete list from the files in the FileView
        /// </summary>
        private void FillAutoCompleteFromFileView()
        {
            // Locks on the list itself, the same lock vaultListView_AfterFill takes, so the two
            // rebuilds do not interleave.
            lock ( this._autoCompleteItemCollection )
            {
                this._autoCompleteItemCollection.Clear();
                foreach ( ListItem item in this.fileView.Items )
                {
                    if ( !item.IsFolder() )
                    {
                        // Only file names are kept and folders are left out. For example, an item
                        // at C:\data\report.txt adds "report.txt".
                        this._autoCompleteItemCollection.Add( Path.GetFileName(item.Path) );
                    }
                }
            }
            // Raised after the lock is released, so handlers can read AutoCompleteItemCollection
            // without waiting on it.
            if ( this.AfterFill != null )
            {
                this.AfterFill( this, new EventArgs() );
            }
        }
        
        #endregion FillAutoCompleteFromFileView
        
        #region fileView_AfterFill

        /// <summary>
        /// Update the autocomplete source after filling the view with the current folder
        /// </summary>        
        private void fileView_AfterFill( object sender, EventArgs e )
        {
            this.FillAutoCompleteFromFileView();

            this.Cursor = Cursors.Default;
            // The previous selection belongs to the old listing, so it is cleared once the folder
            // has been refilled.
            this._fileViewLastSelected = null;
        }

        #endregion fileView_AfterFill
        
        #region fileView_AfterItemAdd

        /// <summary>
        /// Filters out .LNK files that dont match the current filter when they are added
        /// </summary>        
        private void fileView_AfterItemAdd( object sender, FileViewEventArgs e )
        {
            // Applies only to non-folder items whose path ends in ".lnk" in any letter case, and
            // only while a filter with a non-empty pattern is set.
            if ( e.Item != null && !e.Item.IsFolder() && !string.IsNullOrEmpty( e.Item.Path ) && e.Item.Path.ToLower().EndsWith( ".lnk" ) && this._filter != null
                && !string.IsNullOrEmpty( this._filter.FilterPattern ) )
            {
                // Turns the pattern into bare extensions. For example, "*.txt;*.doc" becomes
                // ["txt", "doc"], and "*.*" becomes "*". SystemShortCut.Parse then gets the
                // shortcut path with that list; an empty result means e.Item.Delete() is called
                // for the shortcut.
                string[] filters = this._filter.FilterPattern.Split( new char[] { ';' } );
                if ( filters != null && filters.Length > 0 )
                {
                    IList<string> filterList = new List<string>();
                    foreach ( string filter in filters )
                    {
                        filterList.Add( filter.Replace( "*.", string.Empty ) );
                    }

                    string result = SystemShortCut.Parse( e.Item.Path, filterList );
                    if ( string.IsNullOrEmpty( result ) )
                    {
                        e.Item.Delete();
                    }
                }
            }
        }

        #endregion fileView_AfterItemAdd
        
        #region previewTimer_Tick

        /// <summary>
        /// Timer for the preview window
        /// </summary>
        private void previewTimer_Tick( object sender, EventArgs e )
        {
            // Returns at once when no selection has changed since the last refresh. Otherwise it
            // waits for more than 500 ms of quiet: a change at 0 ms is not refreshed on the ticks
            // at 250 or 500 ms, but on the next tick after that.
            if ( this._lastSelected == _lastUpdated )
            {
                return;
            }
            if ( ( DateTime.Now - this._lastSelected ) > TimeSpan.FromMilliseconds( 500 ) )
            {
                // Copying the stamp before the update makes later ticks return early until another
                // selection change stamps a new time.
                this._lastUpdated = this._lastSelected;
                FileDialogForm.Instance.UpdatePreviewWindow();
            }
        }

        #endregion previewTimer_Tick

        #endregion FileView events
        
        #region VaultView events

        #region vaultListView_AfterFill

        /// <summary>
        /// Update the autocomplete source after filling the view with the vault items for the current folder
        /// </summary>        
        private void vaultListView_AfterFill( object sender, EventArgs e )
        {
            //Autocomplete
            lock ( this._autoCompleteItemCollection )
            {
                // Rebuilds the shared autocomplete list from the vault items under the same lock
                // as FillAutoCompleteFromFileView. Names come from each non-folder item's Text.
                this._autoCompleteItemCollection.Clear();
                foreach ( VaultViewItem item in this.vaultListView.Items )
                {
                    if ( !item.IsFolder() )
                    {
                        this._autoCompleteItemCollection.Add(Path.GetFileName(item.Text));
                    }
                }
            }
            // The previous vault selection belongs to the old listing, so it is cleared after the
            // refill.
            this._vaultViewLastSelected = null;

            if ( this.AfterFill != null )
            {
                this.AfterFill( this, new EventArgs() );
            }
        }

        #endregion vaultListView_AfterFill
        
        #region VaultMenu_Properties_Click

        /// <summary>
        /// Show the properties of the selected vault item
        /// </summary>
        private void VaultMenu_Properties_Click( object sender, EventArgs e )
        {
            // Goes through ExecuteFileShellCommand, which reaches ShowPropertiesForItem only while
            // the FileView does not have focus.
            this.ExecuteFileShellCommand( ShellCommands.Property );
        }

        #endregion VaultMenu_Properties_Click

        #endregion VaultView events

        /// <summary>
        /// The constructor does not start the timer. Preview refreshes happen only between
        /// StartTimer and StopTimer.
        /// </summary>
        public void StartTimer()
        {
            this.previewTimer.Start();
        }
        public void StopTimer()
        {
            this.previewTimer.Stop();
        }

        /// <summary>
        /// Passes the request to the VaultView's own background workers.
        /// </summary>
        public void StopBackgroundWorkers()
        {
            this.vaultListView.StopBackgroundWorkers();
        }

        private void FileView_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // While a FileView name is being edited, Return is marked as an input key. The
            // FileView then receives it instead of the form handling it as a dialog key.
            if ( ( e.KeyCode == Keys.Return ) && this._editLabel)
            {
                e.IsInputKey = true;
            }
        }
        
        #endregion Private Methods
        
        #endregion Method Implementations

        #endregion Control Implementation
    }
}
