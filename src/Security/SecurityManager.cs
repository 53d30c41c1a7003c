namespace Seagull.Security
{
    /// <summary>
    /// The types that permission checks are asked with.
    /// </summary>
    public static class SecurityManager
    {
        /// <summary>
        /// A question about the file system permissions on one path, answered in allowed.
        /// </summary>
        public class FileSecurityQuery
        {
            /// <summary>The vault path asked about.</summary>
            public string path;

            /// <summary>The FileSystemPermission bits asked for.</summary>
            public uint requested;

            /// <summary>The requested bits that are granted, filled in by HasPermissions.</summary>
            public uint allowed;

            /// <summary>
            /// Creates an empty query, for an object initialiser.
            /// </summary>
            public FileSecurityQuery()
            {
            }

            /// <summary>
            /// Creates a query for a path.
            /// </summary>
            public FileSecurityQuery( string path, uint requested )
            {
                this.path = path;
                this.requested = requested;
            }
        }
    }
}
