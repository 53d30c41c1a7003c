/*
 * Tests the vault list view: filling it from a vault folder, naming a new folder, renaming a file
 * with and without permission, and choosing a revision in the get-revision dialog. A nested
 * subclass stands in for a user finishing a label edit by calling the protected event raiser
 * directly, and it logs what an AfterLabelEdit subscriber sees. The dialog test runs the modal
 * form for real and uses a UI timer to act once it is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Seagull.Librarian.Core;
using Seagull.Security;
using Xunit;

namespace Seagull.Librarian.Tests
{
    public class VaultViewTests
    {
        /// <summary>
        /// A VaultView whose label edits the test ends as ListView does, recording what AfterLabelEdit saw.
        /// </summary>
        private sealed class EditedView : VaultView
        {
            /// <summary>
            /// Each entry is label, item text at event time and CancelEdit joined by bars, for
            /// example b.txt|a.txt|False for an accepted rename of a.txt.
            /// </summary>
            public readonly List<string> Seen = new List<string>();

            public EditedView()
            {
                LabelEdit = true;
                AfterLabelEdit += ( s, e ) => Seen.Add( e.Label + "|" + Items[ e.Item ].Text + "|" + e.CancelEdit );
            }

            public void EndEdit( int index, string label )
            {
                // Raises AfterLabelEdit with no real edit session, so no native edit box is
                // involved.
                OnAfterLabelEdit( new LabelEditEventArgs( index, label ) );
            }
        }

        [Fact]
        public void AFolderListsItsSubfolderAndTheFilesTheFilterTakesWithTheirValues()
        {
            using ( TestVault vault = new TestVault() )
            using ( VaultView view = new VaultView { FilePattern = "*.txt;*.pdf" } )
            {
                vault.Add( @"\Docs" );
                vault.Add( @"\Docs\Sub" );
                vault.Add( @"\Docs\a.txt", "hello", 3, "first" );
                vault.Add( @"\Docs\b.doc", "skipped" );
                int fills = 0;
                view.AfterFill += ( s, e ) => fills++;

                view.AddVaultItemsForPath( @"\Docs" );

                Assert.Equal( 1, fills );
                // One fill gives two rows: the subfolder first, then a.txt.
                Assert.Equal( 2, view.Items.Count );
                VaultViewItem folder = (VaultViewItem)view.Items[ 0 ];
                Assert.True( folder.IsFolder() );
                Assert.Equal( new[] { "Sub", "", "" }, folder.SubItems.Cast<ListViewItem.ListViewSubItem>().Take( 3 ).Select( s => s.Text ) );
                VaultViewItem file = (VaultViewItem)view.Items[ 1 ];
                Assert.Same( file.Tag, file.VaultItem );
                // Columns are name, revision, size, modified time in the current culture's g
                // format, user, computer and comment; five bytes of content show as 1 KB.
                Assert.Equal( new[] { "a.txt", "3", "1 KB", new DateTime( 2026, 1, 2, 3, 4, 5 ).ToString( "g" ), "ann", "pc1", "first" },
                    file.SubItems.Cast<ListViewItem.ListViewSubItem>().Select( s => s.Text ) );
            }
        }

        [Fact]
        public void ANewFolderNamedInItsEditIsCreatedInTheVault()
        {
            using ( TestVault vault = new TestVault() )
            using ( Form form = new Form() )
            using ( EditedView view = new EditedView() )
            {
                vault.Add( @"\Docs" );
                form.Controls.Add( view );
                // Showing the form gives the view a window before the new folder is added.
                form.Show();

                view.AddNewFolder( Vault.GetItem( @"\Docs" ) );
                view.EndEdit( 0, "Reports" );

                Assert.True( Vault.GetItem( @"\Docs\Reports" ).IsDirectory );
                // The logged label is empty while the new row already reads Reports, and the edit
                // is not cancelled.
                Assert.Equal( "|Reports|False", view.Seen[ 0 ] );
                Assert.True( ( (VaultViewItem)view.Items[ 0 ] ).IsFolder() );
            }
        }

        [Fact]
        public void ARenameChangesTheVaultAndARefusedOneLeavesItUnchanged()
        {
            using ( TestVault vault = new TestVault() )
            using ( EditedView view = new EditedView() )
            using ( new ScopedSecurityContext( ScopedSecurityContext.UISuppression.WantsRightButtonMenu ) )
            {
                vault.Add( @"\Docs" );
                vault.Add( @"\Docs\a.txt", "text" );
                view.AddVaultItemsForPath( @"\Docs" );

                view.EndEdit( 0, "b.txt" );

                Assert.Null( Vault.GetItem( @"\Docs\a.txt" ) );
                // The content moves with the name and stays at revision 1.
                Assert.Equal( "text", System.Text.Encoding.UTF8.GetString( Vault.GetRevisionContent( @"\Docs\b.txt", 1 ) ) );
                Assert.Equal( "b.txt|a.txt|False", view.Seen[ 0 ] );
                Assert.Equal( "b.txt", view.Items[ 0 ].Text );

                // The denial on \Docs covers the renamed child too, so the second rename is
                // refused: CancelEdit comes back true and b.txt keeps its name.
                vault.Execute( @"insert into [Permissions] ([Path], [DeniedFileSystem]) values ('\Docs', 2)" );
                view.EndEdit( 0, "c.txt" );

                Assert.NotNull( Vault.GetItem( @"\Docs\b.txt" ) );
                Assert.Null( Vault.GetItem( @"\Docs\c.txt" ) );
                Assert.Equal( "c.txt|b.txt|True", view.Seen[ 1 ] );
            }
        }

        [Fact]
        public void GetRevisionOkWritesTheChosenRevisionToAFile()
        {
            using ( TestVault vault = new TestVault() )
            using ( Timer timer = new Timer { Interval = 100 } )
            {
                vault.Add( @"\a.txt", "one", 1 );
                vault.Add( @"\a.txt", "two", 2 );
                using ( GetRevisionForm form = new GetRevisionForm( Vault.GetItem( @"\a.txt" ) ) )
                {
                    timer.Tick += ( s, e ) =>
                    {
                        timer.Stop();
                        // The second row is picked, which the content check below ties to revision
                        // 1, holding one.
                        form.Controls.OfType<VaultView>().Single().Items[ 1 ].Selected = true;
                        ( (Button)form.AcceptButton ).PerformClick();
                        // If the click set no result, closing keeps ShowDialog from hanging, and
                        // the OK assertion then fails.
                        if ( form.DialogResult == DialogResult.None )
                        {
                            form.Close();
                        }
                    };
                    form.Shown += ( s, e ) => timer.Start();

                    Assert.Equal( DialogResult.OK, form.ShowDialog() );
                    Assert.Equal( "a.txt", Path.GetFileName( form.RevisionFileName ) );
                    Assert.Equal( "one", File.ReadAllText( form.RevisionFileName ) );
                    // The revision file sits in a directory of its own, removed here with its
                    // contents.
                    Directory.Delete( Path.GetDirectoryName( form.RevisionFileName ), true );
                }
            }
        }
    }
}
