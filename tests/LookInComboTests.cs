/*
 * Exercises the Look In combo box hosted in a tool strip and the vault combo box subclass it
 * relies on. The first test takes one vault root entry through add, select, rename and delete, in
 * that order, and checks item count, text or selection after each step. The second test checks
 * which characters the vault combo treats as input, and which raw keyboard messages raise its
 * KeyDown event.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LogicNP.ShComboBoxControl;
using Xunit;

namespace Seagull.Librarian.Tests
{
    public class LookInComboTests
    {
        [Fact]
        public void VaultRootItemIsAddedRenamedSelectedAndDeleted()
        {
            // A GUID-named temp folder keeps runs from colliding; it stays empty, so the plain
            // Delete at the end succeeds once the combo is disposed.
            string folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() ) ).FullName;
            using ( ToolStripSHComboBox lookIn = new ToolStripSHComboBox() )
            {
                ShComboBox combo = lookIn.ShComboBoxControl;
                Assert.Null( combo.SelectedItem );
                combo.SetPath( folder );
                Assert.Equal( folder, combo.SelectedItem.Path );
                // The count after SetPath is where the vault entry lands, so it serves as the new
                // item's index and as the count to return to after deletion.
                int folders = combo.ItemsCount;
                int changes = 0;
                combo.SelectionChanged += ( s, e ) => changes++;

                lookIn.AddVaultRootItem();
                ShComboBoxItem vault = combo.GetComboBoxItem( folders );
                Assert.Equal( folders + 1, combo.ItemsCount );
                Assert.True( vault.IsCustom );
                Assert.Equal( FileDialog.VaultRootName, vault.Text );
                Assert.True( vault.IconIndex >= 0 );

                lookIn.SelectVault();
                Assert.Same( vault, combo.SelectedItem );
                Assert.False( lookIn.ProcessSelectionChange );
                // The handler is attached after SetPath, so only SelectVault is counted, giving
                // exactly one SelectionChanged.
                Assert.Equal( 1, changes );

                lookIn.ChangeVaultPath( "/srv/vault.db" );
                Assert.Equal( "Librarian (/srv/vault.db)", vault.Text );
                Assert.Equal( vault.Text, combo.Text );

                lookIn.DeleteVaultComboItem();
                Assert.Equal( folders, combo.ItemsCount );
                Assert.Equal( -1, vault.ItemIndex );
            }
            Directory.Delete( folder );
        }

        [Fact]
        public void VaultComboTakesLNTAsInputAndRaisesKeyDownForPreprocessedKeyDownsOnly()
        {
            using ( Probe combo = new Probe() )
            {
                foreach ( char c in "LNTlnt" )
                {
                    Assert.True( combo.InputChar( c ) );
                }
                Keys pressed = Keys.None;
                combo.KeyDown += ( s, e ) => pressed = e.KeyCode;
                // 0x100 is WM_KEYDOWN; reading Handle creates the window the message is addressed
                // to.
                Message message = Message.Create( combo.Handle, 0x100, (IntPtr)Keys.L, IntPtr.Zero );
                combo.PreProcessMessage( ref message );
                Assert.Equal( Keys.L, pressed );

                pressed = Keys.None;
                // WM_KEYUP and WM_CHAR for N go through PreProcessMessage without raising KeyDown.
                foreach ( int keyUpOrChar in new[] { 0x101, 0x102 } )
                {
                    message = Message.Create( combo.Handle, keyUpOrChar, (IntPtr)Keys.N, IntPtr.Zero );
                    combo.PreProcessMessage( ref message );
                }
                Assert.Equal( Keys.None, pressed );
            }
        }

        /// <summary>
        /// Subclass exists only to reach the protected IsInputChar.
        /// </summary>
        private sealed class Probe : VaultComboBox
        {
            public bool InputChar( char c ) => IsInputChar( c );
        }
    }
}
