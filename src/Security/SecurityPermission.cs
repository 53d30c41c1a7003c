namespace Seagull.Security
{
    /// <summary>
    /// The user's security permissions in the vault; the values are the bits kept in the database.
    /// </summary>
    public enum SecurityPermission
    {
        /// <summary>Write to the vault.</summary>
        Write = 1,
        /// <summary>Delete from the vault.</summary>
        Delete = 2,
        /// <summary>The right that items keep their names.</summary>
        NoRename = 4
    }
}
