using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;
using Seagull.Librarian.Core;
using Xunit;

// The vault and the dialog are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Seagull.Librarian.Tests
{
    /// <summary>
    /// A vault database made from the shipped schema in a temporary file, opened as the vault.
    /// </summary>
    internal sealed class TestVault : IDisposable
    {
        public string DatabasePath { get; } = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".db" );

        public TestVault( bool withSchema = true )
        {
            if ( withSchema )
            {
                Execute( File.ReadAllText( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Vault.sql" ) ) );
            }
            Vault.Open( DatabasePath );
        }

        public SqliteConnection Connect()
        {
            return new SqliteConnection( "Data Source=" + DatabasePath );
        }

        /// <summary>
        /// Runs SQL with parameters @p0, @p1, ... and gives the first value of its result.
        /// </summary>
        public object Execute( string sql, params object[] values )
        {
            using ( SqliteConnection connection = Connect() )
            using ( DbCommand command = connection.CreateCommand() )
            {
                connection.Open();
                command.CommandText = sql;
                for ( int i = 0; i < values.Length; i++ )
                {
                    command.Parameters.Add( new SqliteParameter( "@p" + i, values[ i ] ) );
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Puts a folder, or a file revision with its content, into the vault.
        /// </summary>
        public void Add( string path, string content = null, int revision = 1, string comment = null )
        {
            Execute( "insert or ignore into [VaultItems] ([Path], [IsDirectory], [Modified]) values (@p0, @p1, '2026-01-02 03:04:05')",
                path, content == null ? 1 : 0 );
            if ( content != null )
            {
                Execute( "insert into [Revisions] values (@p0, @p1, @p2, '2026-01-02 03:04:05', 'ann', 'pc1', @p3)",
                    path, revision, System.Text.Encoding.UTF8.GetBytes( content ), comment );
            }
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete( DatabasePath );
        }
    }
}
