/*
 * Runs the file dialog modally through FileDialog.ShowDialog on a fresh temporary folder and a
 * TestVault, and runs each test's steps from a Windows Forms timer once FileDialogForm.Instance is
 * visible. A timer is needed because ShowDialog blocks the test until the form closes, and the
 * timer ticks on the UI thread inside the dialog's own message loop. Failures in the steps are
 * caught there and rethrown after ShowDialog returns. WaitFor pumps messages so work that finishes
 * later can complete. AnswerNextPrompt must be started before the action that shows a prompt,
 * because that prompt blocks the action.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using Microsoft.Win32;
using Seagull.Librarian.Core;
using Xunit;

namespace Seagull.Librarian.Tests
{
    /// <summary>
    /// The dialog as a host opens it: FileDialog.ShowDialog on a vault and a folder, with the
    /// test's steps run on the open FileDialogForm.
    /// </summary>
    public sealed class DialogTests : IDisposable
    {
        private readonly TestVault _vault = new TestVault();
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own uniquely named
        /// folder; Dispose deletes it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() ) ).FullName;

        public DialogTests()
        {
            // Hidden starts at 2, so .hidden.txt is left out of the expected listings; the one
            // test that sets 1 restores 2 in its finally block.
            SetHidden( 2 );
            File.WriteAllText( Path.Combine( _folder, "a.txt" ), "alpha text" );
            File.WriteAllText( Path.Combine( _folder, "b.doc" ), "bravo" );
            // c.log matches neither pattern of the Documents filter, so it is absent from the
            // expected file list.
            File.WriteAllText( Path.Combine( _folder, "c.log" ), "charlie" );
            File.WriteAllText( Path.Combine( _folder, ".hidden.txt" ), "hidden" );
            Directory.CreateDirectory( Path.Combine( _folder, "sub" ) );
            _vault.Add( @"\Docs" );
            _vault.Add( @"\Docs\Old" );
            // Two revisions of one file: the tests expect revision "2", comment "second" and
            // preview text "report v2", the latest.
            _vault.Add( @"\Docs\report.txt", "report v1", 1, "first" );
            _vault.Add( @"\Docs\report.txt", "report v2", 2, "second" );
            // photo.png does not match *.txt;*.doc, and the expected Docs listing holds only Old
            // and report.txt.
            _vault.Add( @"\Docs\photo.png", "png" );
        }

        /// <summary>
        /// Writes Explorer's Hidden value as Windows keeps it (2: hidden items not shown); Mono's registry starts empty.
        /// </summary>
        private static void SetHidden( int value )
        {
            using ( RegistryKey key = Registry.CurrentUser.CreateSubKey( @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced" ) )
            {
                // An int value is stored as a DWORD, the type Explorer uses for this value.
                key.SetValue( "Hidden", value );
            }
        }

        public void Dispose()
        {
            _vault.Dispose();
            Directory.Delete( _folder, true );
        }

        /// <summary>
        /// Shows the dialog, runs the steps once it is open, and closes it if they did not.
        /// </summary>
        private FileDialog Show( Action<FileDialogForm> steps, bool multiselect = false )
        {
            // The expected listings assume the Documents filter is in effect and the view opens on
            // _folder.
            FileDialog dialog = new FileDialog
            {
                VaultDatabasePath = _vault.DatabasePath,
                InitialDirectory = _folder,
                Filter = "Documents|*.txt;*.doc|All files|*.*",
                View = FileDialog.ViewType.Detail,
                Multiselect = multiselect
            };
            // An exception thrown inside the tick handler would surface inside the modal loop, so
            // it is kept here and rethrown after the dialog closes.
            Exception failure = null;
            System.Windows.Forms.Timer start = new System.Windows.Forms.Timer { Interval = 50 };
            start.Tick += ( s, e ) =>
            {
                FileDialogForm form = FileDialogForm.Instance;
                // On early ticks the form may not exist or be shown yet; the timer simply polls
                // again 50 ms later.
                if ( form == null || !form.Visible )
                {
                    return;
                }
                // Stopped before the steps, because WaitFor pumps messages and a running timer
                // would tick again and rerun them.
                start.Stop();
                try
                {
                    steps( form );
                }
                catch ( Exception ex )
                {
                    failure = ex;
                }
                // A step that closed the dialog itself, such as a double-click on a file, has set
                // a result, so only a dialog still open is closed here.
                if ( form.DialogResult == DialogResult.None )
                {
                    form.Close();
                }
            };
            start.Start();
            dialog.ShowDialog( null );
            start.Dispose();
            if ( failure != null )
            {
                // The original exception is kept as the inner one, preserving its stack trace.
                throw new Exception( failure.Message, failure );
            }
            return dialog;
        }

        /// <summary>
        /// Lets the dialog handle its events until the condition holds or time runs out.
        /// </summary>
        private static bool WaitFor( Func<bool> condition, int milliseconds = 3000 )
        {
            // With the default 3000 ms this makes roughly 300 passes of DoEvents and a 10 ms
            // sleep; the final check still reports true if the condition became true on the last
            // pass.
            Stopwatch watch = Stopwatch.StartNew();
            while ( !condition() && watch.ElapsedMilliseconds < milliseconds )
            {
                Application.DoEvents();
                Thread.Sleep( 10 );
            }
            return condition();
        }

        /// <summary>
        /// Answers the next prompt the dialog shows by clicking its button named after the answer.
        /// </summary>
        private static void AnswerNextPrompt( DialogResult answer )
        {
            // The prompt blocks the code that opened it, so a timer ticking inside the prompt's
            // message loop finds it and clicks the button.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += ( s, e ) =>
            {
                // Takes the last visible form that is not the dialog, the most recently opened
                // prompt.
                Form prompt = Application.OpenForms.Cast<Form>().LastOrDefault( f => !( f is FileDialogForm ) && f.Visible );
                // Mnemonic ampersands are removed before comparing, so "&Yes" matches
                // DialogResult.Yes.ToString().
                Button button = prompt == null ? null : prompt.Controls.OfType<Button>().FirstOrDefault( b => b.Text.Replace( "&", "" ) == answer.ToString() );
                if ( button != null )
                {
                    // Disposed before clicking, so the timer cannot tick again while the prompt
                    // closes.
                    timer.Dispose();
                    button.PerformClick();
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Raises a control's protected event method, as Windows does for a user's input.
        /// </summary>
        private static void Raise( Control control, string method, EventArgs args )
        {
            // GetMethod looks up the protected method whose parameter type exactly matches args,
            // for example OnKeyDown(KeyEventArgs); Invoke dispatches virtually, so the control's
            // overrides and its event handlers run.
            typeof( Control ).GetMethod( method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null )
                .Invoke( control, new object[] { args } );
        }

        private static string[] Names( FileView view )
        {
            return view.Items.Cast<ListItem>().Select( i => i.DisplayName ).ToArray();
        }

        /// <summary>
        /// Writes a Windows shortcut whose link info points at the target.
        /// </summary>
        private static void WriteShortcut( string path, string target )
        {
            // Two trailing nulls: the first ends the path, and the second is the empty string that
            // the last offset points at.
            byte[] text = Encoding.Default.GetBytes( target + "\0\0" );
            using ( BinaryWriter writer = new BinaryWriter( File.Create( path ) ) )
            {
                // The header is 4 bytes of size, 16 zero bytes, 4 bytes of flags and 0x4C - 24 =
                // 52 zero bytes, for 0x4C = 76 bytes in all.
                writer.Write( 0x4C );
                writer.Write( new byte[ 16 ] );
                writer.Write( 0x2 );
                writer.Write( new byte[ 0x4C - 24 ] );
                // Seven ints make a 0x1C = 28 byte link info header, so the text starts at offset
                // 0x1C. For "C:\docs\target.txt" the text is 20 bytes, the size is 48 and the last
                // offset is 47, the second null.
                foreach ( int value in new[] { 0x1C + text.Length, 0x1C, 1, 0, 0x1C, 0, 0x1C + text.Length - 1 } )
                {
                    writer.Write( value );
                }
                writer.Write( text );
            }
        }

        private static void SelectVault( FileDialogForm form )
        {
            var combo = form.LookIn.ShComboBoxControl;
            // The vault is the custom item in Look In; First throws when there is none, failing
            // the test.
            combo.SelectItem( Enumerable.Range( 0, combo.ItemsCount ).First( i => combo.GetComboBoxItem( i ).IsCustom ) );
        }

        private static void OpenVaultFolder( FileDialogForm form, string name )
        {
            SelectVault( form );
            VaultView view = form.VaultListControl.VaultView;
            // The vault root is listed after selection, so the test waits for any item before
            // looking for the named folder.
            Assert.True( WaitFor( () => view.Items.Count > 0 ) );
            view.Items.Cast<ListViewItem>().First( i => i.Text == name ).Selected = true;
            Raise( view, "OnDoubleClick", EventArgs.Empty );
            // Waits for report.txt, so this helper only confirms opening Docs.
            Assert.True( WaitFor( () => view.Items.Cast<ListViewItem>().Any( i => i.Text == "report.txt" ) ) );
        }

        [Fact]
        public void FileSystemFolderIsListedWithTheFilterTheViewHiddenItemsAndShortcutsJudgedByTarget()
        {
            // keep.lnk points at a .txt target and drop.lnk at a .log one, so only keep.lnk passes
            // the filter; the targets need not exist.
            WriteShortcut( Path.Combine( _folder, "keep.lnk" ), @"C:\docs\target.txt" );
            WriteShortcut( Path.Combine( _folder, "drop.lnk" ), @"C:\docs\target.log" );
            Show( form =>
            {
                FileView view = form.VaultListControl.FileListView;
                Assert.True( view.Visible );
                // The folder comes first, then the matching files and the shortcut.
                Assert.Equal( new[] { "sub", "a.txt", "b.doc", "keep.lnk" }, Names( view ) );
                Assert.Equal( ViewStyles.Detail, view.ViewStyle );
                // The file name box autocompletes file names only, not the folder sub.
                Assert.Equal( new[] { "a.txt", "b.doc", "keep.lnk" }, form.FileNameBox.AutoCompleteCustomSource.Cast<string>().ToArray() );
            } );
        }

        [Fact]
        public void TheFileViewShowsHiddenItemsWhenExplorerDoesAndTakesTheLibrarysStringsForACultureItLacks()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            SetHidden( 1 );
            // The file view's built-in strings cover only English and the invariant culture, so
            // fa-IR makes it take the library's own resource for the folder type.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo( "fa-IR" );
            try
            {
                using ( VaultListControl control = new VaultListControl() )
                {
                    FileView view = control.FileListView;
                    view.CurrentFolder = _folder;
                    Assert.Contains( ".hidden.txt", Names( view ) );
                    // SubItems[2] is the Type column, after Name and Size.
                    Assert.Equal( Properties.Resources._Folder, view.Items.Cast<ListItem>().First( i => i.DisplayName == "sub" ).SubItems[ 2 ].Text );
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                SetHidden( 2 );
            }
        }

        [Fact]
        public void ChoosingTheVaultInLookInListsItsFoldersWithTheirColumnsAndTheHeaderMenuHidesOne()
        {
            Show( form =>
            {
                OpenVaultFolder( form, "Docs" );
                VaultView view = form.VaultListControl.VaultView;
                Assert.False( form.VaultListControl.FileViewVisible );
                Assert.Equal( new[] { "Old", "report.txt" }, view.Items.Cast<ListViewItem>().Select( i => i.Text ).ToArray() );
                // Columns 0, 1 and 6 hold the name, the revision and the revision comment.
                Assert.Equal( new[] { "report.txt", "2", "second" }, new[] { 0, 1, 6 }.Select( c => view.Items[ 1 ].SubItems[ c ].Text ).ToArray() );
                Assert.Equal( "Docs", form.ShortCutFolderView.VaultTree.SelectedNode.Text );

                // The header menu item hides the revision column by setting its width to 0.
                view.ContextMenuStrip.Items[ "vaultMenu_Revision" ].PerformClick();
                Assert.Equal( 0, view.Columns[ 1 ].Width );
            } );
        }

        [Fact]
        public void RightClickOnAFileInAFolderWithDeleteDeniedOffersGetRevisionAndPropertiesOnly()
        {
            // Adds a permission row for \Docs; the test expects report.txt's menu to offer only
            // Get Revision, its separator and Properties.
            _vault.Execute( @"insert into [Permissions] ([Path], [DeniedFileSystem]) values ('\Docs', 2)" );
            Show( form =>
            {
                OpenVaultFolder( form, "Docs" );
                VaultView view = form.VaultListControl.VaultView;
                Rectangle bounds = view.Items.Cast<ListViewItem>().First( i => i.Text == "report.txt" ).Bounds;
                Point point = new Point( bounds.X + 5, bounds.Y + bounds.Height / 2 );
                // The pointer is placed over the file before the menu is shown at that point, as
                // for a right-click on it.
                Cursor.Position = view.PointToScreen( point );
                view.ContextMenuStrip.Show( view, point );
                try
                {
                    Assert.Equal( new[] { "VaultMenu_GetRevision", "VaultMenu_ExploreGetRevision_Seperator", "VaultMenu_Properties" },
                        view.ContextMenuStrip.Items.Cast<ToolStripItem>().Where( i => i.Available ).Select( i => i.Name ) );
                }
                finally
                {
                    // Closed in finally so an open menu does not outlive a failed assertion.
                    view.ContextMenuStrip.Close();
                }
            } );
        }

        [Fact]
        public void TheVaultIsNotOfferedWhenItsDatabaseFailsTheSchemaCheck()
        {
            // Dropping a table makes the database fail the schema check, so neither Look In nor
            // the vault tree should offer the vault.
            _vault.Execute( "drop table [LibWorkFlows]" );
            Show( form =>
            {
                var combo = form.LookIn.ShComboBoxControl;
                Assert.DoesNotContain( Enumerable.Range( 0, combo.ItemsCount ), i => combo.GetComboBoxItem( i ).IsCustom );
                Assert.Empty( form.ShortCutFolderView.VaultTree.Nodes );
            } );
        }

        [Fact]
        public void DoubleClickOnAFileClosesTheDialogWithItsPath()
        {
            FileDialog dialog = Show( form =>
            {
                FileView view = form.VaultListControl.FileListView;
                // Selecting a file fills the file name box; the double-click then closes the
                // dialog with a result set, so Show does not close it.
                view.Items.Cast<ListItem>().First( i => i.DisplayName == "a.txt" ).Selected = true;
                Assert.Equal( "a.txt", form.FileNameBox.Text );
                Raise( view, "OnDoubleClick", EventArgs.Empty );
            } );
            Assert.Equal( Path.Combine( _folder, "a.txt" ), dialog.FileName );
        }

        [Fact]
        public void DeletingAVaultFolderAnsweredYesRemovesItAndItsTreeNode()
        {
            Show( form =>
            {
                OpenVaultFolder( form, "Docs" );
                VaultView view = form.VaultListControl.VaultView;
                view.Items.Cast<ListViewItem>().First( i => i.Text == "Old" ).Selected = true;
                // Started before the key press, because the delete confirmation blocks until it is
                // answered.
                AnswerNextPrompt( DialogResult.Yes );
                Raise( view, "OnKeyDown", new KeyEventArgs( Keys.Delete ) );

                Assert.Null( Vault.GetItem( @"\Docs\Old" ) );
                Assert.Equal( new[] { "report.txt" }, view.Items.Cast<ListViewItem>().Select( i => i.Text ).ToArray() );
                // The selected tree node is Docs, which has no child left once Old is deleted.
                Assert.Empty( form.ShortCutFolderView.VaultTree.SelectedNode.Nodes );
            } );
        }

        [Fact]
        public void DeletingAFileSystemFolderDropsItFromHistory()
        {
            string sub = Path.Combine( _folder, "sub" );
            Show( form =>
            {
                // Visiting sub and then going back to _folder puts sub into History.
                form.ShortCutFolderView.FileTree.SelectPath( sub );
                form.ShortCutFolderView.FileTree.SelectPath( _folder );
                Assert.Contains( sub, form.History );
                FileView view = form.VaultListControl.FileListView;
                view.Items.Cast<ListItem>().First( i => i.DisplayName == "sub" ).Selected = true;
                view.Focus();
                form.VaultListControl.ExecuteFileShellCommand( ShellCommands.Delete );

                Assert.False( Directory.Exists( sub ) );
                Assert.DoesNotContain( sub, form.History );
            } );
        }

        [Fact]
        public void PreviewShowsTheSelectedFileOnceTheSelectionSettles()
        {
            Show( form =>
            {
                OpenVaultFolder( form, "Docs" );
                form.VaultListControl.VaultView.Items.Cast<ListViewItem>().First( i => i.Text == "report.txt" ).Selected = true;
                Assert.DoesNotContain( "report v2", form.Preview.Text );
                // The preview does not change at once on selection, so the test waits up to 3
                // seconds for the latest revision's text.
                Assert.True( WaitFor( () => form.Preview.Text.Contains( "report v2" ) ) );
            } );
        }

        [Fact]
        public void AShortcutItemOpensItsFolder()
        {
            string home = Environment.GetFolderPath( Environment.SpecialFolder.UserProfile );
            Show( form =>
            {
                // The shortcut pane is the single ListView in ShortCutFolderView; each item's Tag
                // holds a ShortcutButtonItem with its Path.
                ListView shortcuts = form.ShortCutFolderView.Controls.OfType<ListView>().Single();
                shortcuts.Items.Cast<ListViewItem>().First( i => ( (ShortcutButtonItem)i.Tag ).Path == home ).Selected = true;
                // Selecting the item opens the folder before the assertion runs, with no waiting.
                Assert.Equal( home, form.VaultListControl.FileListView.CurrentFolder );
            } );
        }
    }
}
