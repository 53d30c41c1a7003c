using System;

namespace Seagull.Security
{
    /// <summary>
    /// What may be done to a vault path, as bit flags.
    /// </summary>
    [Flags]
    public enum FileSystemPermission : uint
    {
        /// <summary>List a folder's contents.</summary>
        List = 1,
        /// <summary>Delete or rename the item.</summary>
        Delete = 2,
        /// <summary>Get a revision of a file.</summary>
        GetRevision = 4
    }
}
