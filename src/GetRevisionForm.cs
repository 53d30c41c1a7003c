using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Seagull.Librarian.Core;
using Seagull.Librarian.Properties;

namespace Seagull.Librarian
{
    /// <summary>
    /// A dialog that lists a vault file's revisions; OK writes the chosen revision to a file.
    /// </summary>
    internal class GetRevisionForm : Form
    {
        /// <summary>
        /// The file's revisions, newest first and selected.
        /// </summary>
        private readonly VaultView _revisions = new VaultView { Dock = DockStyle.Fill, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        /// <summary>
        /// Creates the dialog for a vault file.
        /// </summary>
        public GetRevisionForm( VaultItem file )
        {
            _revisions.ShowColumn( 0, false );
            foreach ( VaultItem revision in Vault.GetRevisions( file.Path ) )
            {
                _revisions.Items.Add( new VaultViewItem( revision ) );
            }
            if ( _revisions.Items.Count > 0 )
            {
                _revisions.Items[ 0 ].Selected = true;
            }
            Button ok = new Button { Text = Resources.okButton };
            Button cancel = new Button { Text = Resources.cancelButton, DialogResult = DialogResult.Cancel };
            ok.Click += OkClick;
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 32 };
            buttons.Controls.AddRange( new Control[] { cancel, ok } );
            Controls.Add( _revisions );
            Controls.Add( buttons );
            Text = Resources.getRevisionTitle + " - " + file.Name;
            ClientSize = new Size( 560, 240 );
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Gets the file the chosen revision was written to, once OK was clicked.
        /// </summary>
        public string RevisionFileName { get; private set; }

        /// <summary>
        /// Writes the selected revision's content to a file named after the vault file, in a new
        /// temporary folder, and closes the dialog with OK.
        /// </summary>
        private void OkClick( object sender, EventArgs e )
        {
            if ( _revisions.SelectedItems.Count == 0 )
            {
                return;
            }
            VaultItem revision = ( (VaultViewItem)_revisions.SelectedItems[ 0 ] ).VaultItem;
            string folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) ) ).FullName;
            RevisionFileName = Path.Combine( folder, revision.Name );
            File.WriteAllBytes( RevisionFileName, Vault.GetRevisionContent( revision.Path, revision.Revision ) );
            DialogResult = DialogResult.OK;
        }
    }
}
