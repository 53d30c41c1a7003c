using System;
using System.IO;
using Seagull.Librarian.Core;

namespace Seagull.Framework
{
    /// <summary>
    /// What the repository client's operations do in the vault.
    /// </summary>
    public class RepositoryClientSupport
    {
        /// <summary>
        /// Stores the file's content in the vault as a draft, with the user, the computer and a comment.
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <returns>True when the draft was stored</returns>
        public bool CopyToDraft( string path )
        {
            try
            {
                Vault.StoreDraft( path, File.ReadAllBytes( path ),
                    string.Format( Seagull.Librarian.Properties.Resources.defaultCommentDraft, Path.GetFileName( path ) ) );
                return true;
            }
            catch ( Exception )
            {
                return false;
            }
        }
    }
}
