using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// Answers whether the user may do something in the vault.
    /// </summary>
    public interface IVaultSecurityContext
    {
        /// <summary>
        /// Checks file system permissions on a path and on each query's path, and security permissions.
        /// </summary>
        /// <param name="path">A vault path to check requested on, or null</param>
        /// <param name="requested">The file system permissions asked for on path</param>
        /// <param name="requestedSecurityPermission">A security permission asked for, or 0</param>
        /// <param name="queries">More paths to check; each query's allowed is filled in; or null</param>
        /// <param name="requestedSecurityPermissions">More security permissions asked for, or null</param>
        /// <param name="details">Filled with the security permissions found, or null</param>
        /// <returns>True when everything asked for is allowed</returns>
        bool HasPermissions( string path, FileSystemPermission requested, SecurityPermission requestedSecurityPermission,
            IEnumerable<SecurityManager.FileSecurityQuery> queries, IEnumerable<SecurityPermission> requestedSecurityPermissions,
            VaultSecurityExtraDetails details );
    }
}
