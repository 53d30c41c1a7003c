using System;
using System.IO;
using System.Windows.Forms;

namespace Seagull.Librarian.Example
{
    /// <summary>
    /// A host's part and no more: opens the file dialog on a vault database and a folder, prints
    /// the chosen path, and saves a draft of a chosen file system file into the vault.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main( string[] args )
        {
            if ( args.Length != 2 )
            {
                Console.Error.WriteLine( "usage: Example.exe VAULT.db FOLDER" );
                return 2;
            }
            Application.EnableVisualStyles();
            FileDialog dialog = new FileDialog
            {
                VaultDatabasePath = Path.GetFullPath( args[ 0 ] ),
                InitialDirectory = Path.GetFullPath( args[ 1 ] ),
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                View = FileDialog.ViewType.Detail
            };
            if ( dialog.ShowDialog( null ) != DialogResult.OK )
            {
                Console.WriteLine( "Cancelled" );
                return 1;
            }
            Console.WriteLine( dialog.FileName );
            if ( File.Exists( dialog.FileName ) )
            {
                Console.WriteLine( "Draft saved: " + SaveDraft.Run( dialog.FileName, IntPtr.Zero ) );
            }
            return 0;
        }
    }
}
