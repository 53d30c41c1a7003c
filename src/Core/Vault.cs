using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// The vault: folders, files with their revisions, drafts and history, kept in the vault
    /// database (a SQLite file made from Vault.sql).
    /// </summary>
    public static class Vault
    {
        /// <summary>
        /// The format dates are kept in.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The path of the vault's root folder.
        /// </summary>
        public const string RootPath = @"\";

        /// <summary>
        /// The vault database file that Open set.
        /// </summary>
        private static string _databasePath;

        /// <summary>
        /// Gets the vault database file in use.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                return _databasePath;
            }
        }

        /// <summary>
        /// Uses the vault kept in the given database file from now on.
        /// </summary>
        /// <param name="databasePath">The vault database file</param>
        public static void Open( string databasePath )
        {
            _databasePath = databasePath;
        }

        /// <summary>
        /// Creates a connection to the vault database, not yet open.
        /// </summary>
        public static DbConnection CreateConnection()
        {
            return new SqliteConnection( "Data Source=" + _databasePath + ";FailIfMissing=True" );
        }

        /// <summary>
        /// Gets the security context that answers permission checks on the vault.
        /// </summary>
        public static Seagull.Security.IVaultSecurityContext GetSecurityContext()
        {
            return Seagull.Security.VaultSecurityContext.Instance;
        }

        /// <summary>
        /// Gets the folder that holds the path, or null for the root.
        /// </summary>
        public static string GetParentPath( string path )
        {
            string trimmed = path.TrimEnd( '\\' );
            if ( trimmed.Length == 0 )
            {
                return null;
            }
            int index = trimmed.LastIndexOf( '\\' );
            return index <= 0 ? RootPath : trimmed.Substring( 0, index );
        }

        /// <summary>
        /// Joins a folder path and a name.
        /// </summary>
        public static string Combine( string folderPath, string name )
        {
            return folderPath.TrimEnd( '\\' ) + @"\" + name;
        }

        /// <summary>
        /// Gets one folder or file, or null when the vault has no such item.
        /// </summary>
        public static VaultItem GetItem( string path )
        {
            List<VaultItem> items = Query( ItemQuery + " where i.[Path] = @path", "@path", path );
            return items.Count > 0 ? items[ 0 ] : null;
        }

        /// <summary>
        /// Lists the folders and files directly inside a folder, folders first, by name.
        /// </summary>
        public static List<VaultItem> GetItems( string folderPath )
        {
            string prefix = folderPath.TrimEnd( '\\' ) + @"\";
            List<VaultItem> items = Query( ItemQuery + " where i.[Path] like @prefix escape '!' and i.[Path] <> @root",
                "@prefix", EscapeLike( prefix ) + "%", "@root", RootPath );
            items.RemoveAll( i => i.Path.IndexOf( '\\', prefix.Length ) >= 0 );
            items.Sort( ( a, b ) => a.IsDirectory != b.IsDirectory ? ( a.IsDirectory ? -1 : 1 )
                : string.Compare( a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase ) );
            return items;
        }

        /// <summary>
        /// Lists a file's revisions, newest first.
        /// </summary>
        public static List<VaultItem> GetRevisions( string path )
        {
            return Query( "select [Path], 0, [Revision], length([Content]), [Modified], [ModifiedBy], [Computer], [Comment] from [Revisions]"
                + " where [Path] = @path order by [Revision] desc", "@path", path );
        }

        /// <summary>
        /// Gets the content of one revision of a file, or null when there is no such revision.
        /// </summary>
        public static byte[] GetRevisionContent( string path, int revision )
        {
            using ( DbConnection connection = OpenConnection() )
            using ( DbCommand command = CreateCommand( connection, "select [Content] from [Revisions] where [Path] = @path and [Revision] = @revision",
                "@path", path, "@revision", revision ) )
            {
                return command.ExecuteScalar() as byte[];
            }
        }

        /// <summary>
        /// Creates a folder inside another.
        /// </summary>
        /// <returns>The new folder, or null when the parent is missing or the name is taken</returns>
        public static VaultItem CreateFolder( string parentPath, string name )
        {
            string path = Combine( parentPath, name );
            if ( GetItem( parentPath ) == null || GetItem( path ) != null )
            {
                return null;
            }
            using ( DbConnection connection = OpenConnection() )
            {
                Execute( connection, "insert into [VaultItems] ([Path], [IsDirectory], [Modified], [ModifiedBy], [Computer])"
                    + " values (@path, 1, @modified, @user, @computer)", Stamp( "@path", path ) );
            }
            return GetItem( path );
        }

        /// <summary>
        /// Gives a folder or file a new name; a folder's contents move with it.
        /// </summary>
        /// <returns>False when the item is missing or the new name is taken</returns>
        public static bool Rename( string path, string newName )
        {
            string newPath = Combine( GetParentPath( path ), newName );
            if ( GetItem( path ) == null || GetItem( newPath ) != null )
            {
                return false;
            }
            using ( DbConnection connection = OpenConnection() )
            using ( DbTransaction transaction = connection.BeginTransaction() )
            {
                foreach ( string table in new[] { "[VaultItems]", "[Revisions]" } )
                {
                    Execute( connection, "update " + table + " set [Path] = @newPath || substr([Path], length(@path) + 1)"
                        + " where [Path] = @path or [Path] like @below escape '!'",
                        new object[] { "@path", path, "@newPath", newPath, "@below", EscapeLike( path + @"\" ) + "%" } );
                }
                AddHistory( connection, path, "Rename", newPath );
                transaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// Deletes a folder with everything in it, or a file with its revisions. The deletion is
        /// kept in the history with its comment.
        /// </summary>
        /// <returns>False when the item is missing or is the root</returns>
        public static bool Delete( string path, string comment )
        {
            if ( GetParentPath( path ) == null || GetItem( path ) == null )
            {
                return false;
            }
            using ( DbConnection connection = OpenConnection() )
            using ( DbTransaction transaction = connection.BeginTransaction() )
            {
                foreach ( string table in new[] { "[VaultItems]", "[Revisions]" } )
                {
                    Execute( connection, "delete from " + table + " where [Path] = @path or [Path] like @below escape '!'",
                        new object[] { "@path", path, "@below", EscapeLike( path + @"\" ) + "%" } );
                }
                AddHistory( connection, path, "Delete", comment );
                transaction.Commit();
            }
            return true;
        }

        /// <summary>
        /// Stores a file's content as a draft, with the user, the computer and a comment.
        /// </summary>
        public static void StoreDraft( string path, byte[] content, string comment )
        {
            using ( DbConnection connection = OpenConnection() )
            {
                Execute( connection, "insert into [Drafts] ([Path], [Content], [Modified], [ModifiedBy], [Computer], [Comment])"
                    + " values (@path, @content, @modified, @user, @computer, @comment)",
                    Stamp( "@path", path, "@content", content, "@comment", comment ) );
            }
        }

        #region Helpers

        /// <summary>
        /// The select that reads items with the values of their latest revision.
        /// </summary>
        private const string ItemQuery = "select i.[Path], i.[IsDirectory], coalesce(r.[Revision], 0), coalesce(length(r.[Content]), 0),"
            + " coalesce(r.[Modified], i.[Modified]), coalesce(r.[ModifiedBy], i.[ModifiedBy]), coalesce(r.[Computer], i.[Computer]),"
            + " coalesce(r.[Comment], i.[Comment]) from [VaultItems] i left join [Revisions] r on r.[Path] = i.[Path]"
            + " and r.[Revision] = (select max([Revision]) from [Revisions] where [Path] = i.[Path])";

        /// <summary>
        /// Keeps what was done to a path in the history, with its comment.
        /// </summary>
        private static void AddHistory( DbConnection connection, string path, string action, string comment )
        {
            Execute( connection, "insert into [History] ([Path], [Action], [Comment], [Modified], [ModifiedBy], [Computer])"
                + " values (@path, @action, @comment, @modified, @user, @computer)", Stamp( "@path", path, "@action", action, "@comment", comment ) );
        }

        /// <summary>
        /// Opens a connection to the vault database.
        /// </summary>
        private static DbConnection OpenConnection()
        {
            DbConnection connection = CreateConnection();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Creates a command with its parameters given as name, value pairs.
        /// </summary>
        private static DbCommand CreateCommand( DbConnection connection, string sql, params object[] parameters )
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for ( int i = 0; i < parameters.Length; i += 2 )
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = (string)parameters[ i ];
                parameter.Value = parameters[ i + 1 ] ?? DBNull.Value;
                command.Parameters.Add( parameter );
            }
            return command;
        }

        /// <summary>
        /// Runs a statement that returns no rows.
        /// </summary>
        private static void Execute( DbConnection connection, string sql, object[] parameters )
        {
            using ( DbCommand command = CreateCommand( connection, sql, parameters ) )
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the time, the user and the computer of a change to its parameters.
        /// </summary>
        private static object[] Stamp( params object[] parameters )
        {
            List<object> all = new List<object>( parameters );
            all.AddRange( new object[] { "@modified", DateTime.Now.ToString( DateFormat, CultureInfo.InvariantCulture ),
                "@user", Environment.UserName, "@computer", Environment.MachineName } );
            return all.ToArray();
        }

        /// <summary>
        /// Escapes the wildcards of a LIKE pattern with '!'.
        /// </summary>
        private static string EscapeLike( string text )
        {
            return text.Replace( "!", "!!" ).Replace( "%", "!%" ).Replace( "_", "!_" );
        }

        /// <summary>
        /// Reads items from a select of path, is-directory, revision, size, modified, modified by,
        /// computer and comment.
        /// </summary>
        private static List<VaultItem> Query( string sql, params object[] parameters )
        {
            List<VaultItem> items = new List<VaultItem>();
            using ( DbConnection connection = OpenConnection() )
            using ( DbCommand command = CreateCommand( connection, sql, parameters ) )
            using ( DbDataReader reader = command.ExecuteReader() )
            {
                while ( reader.Read() )
                {
                    items.Add( new VaultItem
                    {
                        Path = reader.GetString( 0 ),
                        IsDirectory = Convert.ToInt64( reader.GetValue( 1 ) ) != 0,
                        Revision = Convert.ToInt32( reader.GetValue( 2 ) ),
                        Size = Convert.ToInt64( reader.GetValue( 3 ) ),
                        Modified = DateTime.ParseExact( Convert.ToString( reader.GetValue( 4 ), CultureInfo.InvariantCulture ), DateFormat, CultureInfo.InvariantCulture ),
                        ModifiedBy = reader.IsDBNull( 5 ) ? null : reader.GetString( 5 ),
                        Computer = reader.IsDBNull( 6 ) ? null : reader.GetString( 6 ),
                        Comment = reader.IsDBNull( 7 ) ? null : reader.GetString( 7 )
                    } );
                }
            }
            return items;
        }

        #endregion Helpers
    }
}
