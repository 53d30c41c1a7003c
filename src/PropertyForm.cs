using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Seagull.Librarian.Core;
using Seagull.Librarian.Properties;

namespace Seagull.Librarian
{
    /// <summary>
    /// A dialog that shows a vault folder's or file's name, path and column values.
    /// </summary>
    internal class PropertyForm : Form
    {
        /// <summary>
        /// Creates the dialog for the vault folder at a path.
        /// </summary>
        public PropertyForm( string folderPath )
            : this( Vault.GetItem( folderPath ) )
        {
        }

        /// <summary>
        /// Creates the dialog for a vault item.
        /// </summary>
        public PropertyForm( VaultItem file )
        {
            ListView values = new ListView { View = View.Details, HeaderStyle = ColumnHeaderStyle.None, FullRowSelect = true, Dock = DockStyle.Fill };
            values.Columns.Add( string.Empty, 100 );
            values.Columns.Add( string.Empty, 260 );
            List<string> names = new List<string>( VaultView.ColumnNames );
            List<string> texts = new List<string>( VaultViewItem.GetTexts( file ) );
            names.Insert( 1, Resources.pathLabel );
            texts.Insert( 1, file.Path );
            for ( int i = 0; i < names.Count; i++ )
            {
                values.Items.Add( new ListViewItem( new[] { names[ i ], texts[ i ] } ) );
            }
            Button ok = new Button { Text = Resources.okButton, DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add( values );
            Controls.Add( ok );
            Text = Resources._PropertiesStr;
            ClientSize = new Size( 380, 200 );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
