using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
    /// <summary>
    /// The host's entry to the dialog: set the vault database, the folder and the filter, show it,
    /// and read the chosen file(s). A file chosen in the vault is given by its vault path ('\' first).
    /// </summary>
    public class FileDialog
    {
        /// <summary>
        /// The name of the vault's root item in the Look-in combo and the vault tree.
        /// </summary>
        public const string VaultRootName = Identity.Product.Name;

        /// <summary>
        /// How the items are shown.
        /// </summary>
        public enum ViewType
        {
            /// <summary>A row with columns each.</summary>
            Detail,
            /// <summary>Large icons.</summary>
            Icons,
            /// <summary>A list of names.</summary>
            List,
            /// <summary>Thumbnails.</summary>
            Thumbnail
        }

        private string[] _fileNames = new string[ 0 ];

        /// <summary>
        /// The vault database file; the vault is offered when it passes the schema check.
        /// </summary>
        public string VaultDatabasePath { get; set; }

        /// <summary>
        /// The file system folder shown first; the current folder when not set.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The filters, as "Description|*.txt;*.doc|Description|*.*".
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// How the items are shown.
        /// </summary>
        public ViewType View { get; set; }

        /// <summary>
        /// Whether several files can be chosen.
        /// </summary>
        public bool Multiselect { get; set; }

        /// <summary>
        /// The first chosen file, or an empty string.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileNames.Length > 0 ? _fileNames[ 0 ] : string.Empty;
            }
        }

        /// <summary>
        /// The chosen files.
        /// </summary>
        public string[] FileNames
        {
            get
            {
                return _fileNames;
            }
        }

        /// <summary>
        /// Shows the dialog until the user chooses a file or cancels.
        /// </summary>
        /// <param name="owner">The host's window, or null</param>
        /// <returns>OK when a file was chosen</returns>
        public DialogResult ShowDialog( IWin32Window owner )
        {
            Vault.Open( VaultDatabasePath );
            string[] parts = ( Filter ?? Properties.Resources.allFiles ).Split( '|' );
            List<FileDialogForm.FilterType> filters = new List<FileDialogForm.FilterType>();
            for ( int i = 0; i + 1 < parts.Length; i += 2 )
            {
                filters.Add( new FileDialogForm.FilterType { Description = parts[ i ], FilterPattern = parts[ i + 1 ] } );
            }
            using ( FileDialogForm form = new FileDialogForm( InitialDirectory ?? Environment.CurrentDirectory, filters, View, Multiselect ) )
            {
                DialogResult result = form.ShowDialog( owner );
                _fileNames = result == DialogResult.OK ? form.FileNames.ToArray() : new string[ 0 ];
                return result;
            }
        }
    }
}
