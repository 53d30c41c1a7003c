using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Seagull.Librarian.Core;

namespace Seagull.Security
{
    /// <summary>
    /// The vault's permission checks, answered from the permissions denied in the vault database.
    /// A path is refused what is denied on it or on a folder above it; nothing stored means allowed.
    /// Inside a transaction the stored permissions are read once and the checks answer from that.
    /// </summary>
    public class VaultSecurityContext : IVaultSecurityContext
    {
        private static readonly VaultSecurityContext _instance = new VaultSecurityContext();

        /// <summary>
        /// How many transactions are open.
        /// </summary>
        private int _transactionDepth;

        /// <summary>
        /// The permissions read for the open transaction, or null outside one.
        /// </summary>
        private Dictionary<string, uint[]> _transactionPermissions;

        /// <summary>
        /// Gets the vault's security context.
        /// </summary>
        public static VaultSecurityContext Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Opens a transaction; the checks answer from the permissions as they are now until
        /// the matching EndTransaction.
        /// </summary>
        public void BeginTransaction()
        {
            _transactionDepth++;
        }

        /// <summary>
        /// Ends the transaction that the matching BeginTransaction opened.
        /// </summary>
        public void EndTransaction()
        {
            if ( --_transactionDepth == 0 )
            {
                _transactionPermissions = null;
            }
        }

        /// <inheritdoc/>
        public bool HasPermissions( string path, FileSystemPermission requested, SecurityPermission requestedSecurityPermission,
            IEnumerable<SecurityManager.FileSecurityQuery> queries, IEnumerable<SecurityPermission> requestedSecurityPermissions,
            VaultSecurityExtraDetails details )
        {
            Dictionary<string, uint[]> denied = _transactionPermissions ?? ReadPermissions();
            if ( _transactionDepth > 0 )
            {
                _transactionPermissions = denied;
            }

            bool allowed = true;
            List<string> paths = new List<string>();
            if ( path != null )
            {
                allowed = ( (uint)requested & ~GetDenied( denied, path )[ 0 ] ) == (uint)requested;
                paths.Add( path );
            }
            foreach ( SecurityManager.FileSecurityQuery query in queries ?? Enumerable.Empty<SecurityManager.FileSecurityQuery>() )
            {
                query.allowed = query.requested & ~GetDenied( denied, query.path )[ 0 ];
                allowed &= query.allowed == query.requested;
                paths.Add( query.path );
            }
            if ( paths.Count == 0 )
            {
                paths.Add( Vault.RootPath );
            }

            List<SecurityPermission> wanted = new List<SecurityPermission>( requestedSecurityPermissions ?? Enumerable.Empty<SecurityPermission>() );
            if ( requestedSecurityPermission != 0 )
            {
                wanted.Add( requestedSecurityPermission );
            }
            foreach ( SecurityPermission permission in wanted.Distinct() )
            {
                int grantedOn = paths.Count( p => ( GetDenied( denied, p )[ 1 ] & (uint)permission ) == 0 );
                allowed &= grantedOn == paths.Count;
                if ( details != null && grantedOn > 0 )
                {
                    ( grantedOn == paths.Count ? details.allowed : details.potential ).Add( permission );
                }
            }

            if ( !allowed && ScopedSecurityContext.CurrentSuppression != ScopedSecurityContext.UISuppression.WantsRightButtonMenu )
            {
                MessageBox.Show( Seagull.Librarian.Properties.Resources.permissionDeniedPrompt, Identity.Product.Name,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
            }
            return allowed;
        }

        /// <summary>
        /// Gets the file system and security bits denied on a path and the folders above it.
        /// </summary>
        private static uint[] GetDenied( Dictionary<string, uint[]> denied, string path )
        {
            uint[] result = new uint[ 2 ];
            for ( string p = path; p != null; p = Vault.GetParentPath( p ) )
            {
                uint[] row;
                if ( denied.TryGetValue( p, out row ) )
                {
                    result[ 0 ] |= row[ 0 ];
                    result[ 1 ] |= row[ 1 ];
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the permissions stored in the vault database.
        /// </summary>
        private static Dictionary<string, uint[]> ReadPermissions()
        {
            Dictionary<string, uint[]> denied = new Dictionary<string, uint[]>( StringComparer.OrdinalIgnoreCase );
            using ( DbConnection connection = Vault.CreateConnection() )
            using ( DbCommand command = connection.CreateCommand() )
            {
                connection.Open();
                command.CommandText = "select [Path], [DeniedFileSystem], [DeniedSecurity] from [Permissions]";
                using ( DbDataReader reader = command.ExecuteReader() )
                {
                    while ( reader.Read() )
                    {
                        denied[ reader.GetString( 0 ) ] = new[] { Convert.ToUInt32( reader.GetValue( 1 ) ), Convert.ToUInt32( reader.GetValue( 2 ) ) };
                    }
                }
            }
            return denied;
        }
    }
}
