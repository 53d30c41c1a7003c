using System;
using Seagull.Framework;

namespace Seagull.Librarian
{
    /// <summary>
    /// The host's entry for saving the file it has open as a draft into the vault.
    /// </summary>
    public static class SaveDraft
    {
        /// <summary>
        /// Saves a draft of the file into the vault that Vault.Open set.
        /// </summary>
        /// <param name="path">The path of the host's open file</param>
        /// <param name="parentWindow">The host's window</param>
        /// <returns>True when the draft was saved; false when the file could not be locked or stored</returns>
        public static bool Run( string path, IntPtr parentWindow )
        {
            return new SaveDraftOperation( new RepositoryClientSupport(), path, parentWindow ).Run();
        }
    }
}
