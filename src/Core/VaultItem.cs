using System;

namespace Seagull.Librarian.Core
{
    /// <summary>
    /// A folder or file in the vault, or one revision of a file, with the values the views show.
    /// </summary>
    public class VaultItem
    {
        /// <summary>
        /// The vault path, rooted at '\'.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Whether the item is a folder.
        /// </summary>
        public bool IsDirectory { get; set; }

        /// <summary>
        /// The file's (latest) revision number; 0 for a folder.
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// The size of the revision's content in bytes; 0 for a folder.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// When the item was last changed.
        /// </summary>
        public DateTime Modified { get; set; }

        /// <summary>
        /// Who last changed the item.
        /// </summary>
        public string ModifiedBy { get; set; }

        /// <summary>
        /// The computer the item was last changed from.
        /// </summary>
        public string Computer { get; set; }

        /// <summary>
        /// The comment of the last change.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// The last part of the path; the root's name is the path itself.
        /// </summary>
        public string Name
        {
            get
            {
                string name = Path.TrimEnd( '\\' );
                return name.Length == 0 ? Path : name.Substring( name.LastIndexOf( '\\' ) + 1 );
            }
        }
    }
}
