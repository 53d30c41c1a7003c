/*
 * Tests the schema check and draft saving against throwaway vault databases. The schema check must
 * pass on the shipped schema and fail when the database holds only an unrelated table. It must
 * also leave the connection closed or open as it was given. Draft saving stores a file's content
 * with user, computer and a comment naming the file. It stores nothing when the file is missing or
 * is held open by another stream.
 */
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

namespace Seagull.Librarian.Tests
{
    public class VaultCoreTests
    {
        [Fact]
        public void SchemaCheckPassesOnTheShippedSchemaAndLeavesTheConnectionAsGiven()
        {
            using ( TestVault vault = new TestVault() )
            using ( SqliteConnection connection = vault.Connect() )
            {
                Assert.True( LibrarianSchema.ValidateLibrarianWorkflowSchema( connection ) );
                // A closed connection comes back closed; below, an open one comes back still open.
                Assert.Equal( ConnectionState.Closed, connection.State );

                connection.Open();
                Assert.True( LibrarianSchema.ValidateLibrarianWorkflowSchema( connection ) );
                Assert.Equal( ConnectionState.Open, connection.State );
            }
        }

        [Fact]
        public void SchemaCheckFailsWithoutLibWorkFlows()
        {
            using ( TestVault vault = new TestVault( withSchema: false ) )
            using ( SqliteConnection connection = vault.Connect() )
            {
                vault.Execute( "create table [Other] ([Id] integer)" );
                // Built without the schema, the database holds only the Other table, and the check
                // fails without opening the caller's connection.
                Assert.False( LibrarianSchema.ValidateLibrarianWorkflowSchema( connection ) );
                Assert.Equal( ConnectionState.Closed, connection.State );
            }
        }

        [Fact]
        public void SaveDraftStoresTheFileContentWithUserAndComputer()
        {
            using ( TestVault vault = new TestVault() )
            {
                string file = Path.GetTempFileName();
                File.WriteAllText( file, "draft text" );

                Assert.True( SaveDraft.Run( file, IntPtr.Zero ) );

                Assert.Equal( "draft text", System.Text.Encoding.UTF8.GetString( (byte[])vault.Execute( "select [Content] from [Drafts] where [Path] = @p0", file ) ) );
                Assert.Equal( Environment.UserName, vault.Execute( "select [ModifiedBy] from [Drafts]" ) );
                Assert.Equal( Environment.MachineName, vault.Execute( "select [Computer] from [Drafts]" ) );
                // The comment only has to contain the file name, not equal it.
                Assert.Contains( Path.GetFileName( file ), (string)vault.Execute( "select [Comment] from [Drafts]" ) );
                File.Delete( file );
            }
        }

        [Fact]
        public void SaveDraftOfAFileThatCannotBeLockedFailsAndStoresNothing()
        {
            using ( TestVault vault = new TestVault() )
            {
                string file = Path.GetTempFileName();
                // There are two failure cases: a path that does not exist, and a file held through
                // File.OpenWrite, which shares it with no other opener.
                Assert.False( SaveDraft.Run( file + ".missing", IntPtr.Zero ) );
                using ( File.OpenWrite( file ) )
                {
                    Assert.False( SaveDraft.Run( file, IntPtr.Zero ) );
                }
                // SQLite count(*) comes back as a 64-bit integer, hence 0L; zero rows shows
                // neither failed run left a partial draft.
                Assert.Equal( 0L, vault.Execute( "select count(*) from [Drafts]" ) );
                File.Delete( file );
            }
        }
    }
}
