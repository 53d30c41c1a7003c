using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// The security permissions a permission check found: allowed on every path it was asked
    /// about, or potential, allowed on some of them only.
    /// </summary>
    public class VaultSecurityExtraDetails
    {
        /// <summary>The requested security permissions granted on every path asked about.</summary>
        public List<SecurityPermission> allowed = new List<SecurityPermission>();

        /// <summary>The requested security permissions granted on some of the paths only.</summary>
        public List<SecurityPermission> potential = new List<SecurityPermission>();
    }
}
