using System;
using System.IO;

namespace Seagull.Framework
{
    /// <summary>
    /// An operation on one file of a repository client: the file is locked against other writers
    /// while OnLocked runs, and GetSuccess gives the answer.
    /// </summary>
    public abstract class RepositoryClientOperation
    {
        /// <summary>
        /// The client support the operation works through.
        /// </summary>
        protected RepositoryClientSupport _support;

        /// <summary>
        /// The path of the file the operation is on.
        /// </summary>
        protected string _path;

        /// <summary>
        /// The window that owns anything the operation shows.
        /// </summary>
        protected IntPtr _parentWindow;

        /// <summary>
        /// Whether the operation only reads the file.
        /// </summary>
        protected bool _readOnly;

        /// <summary>
        /// Whether the operation changes the file's state in the repository (a check-in, not a draft).
        /// </summary>
        protected bool _changesRepositoryState;

        /// <summary>
        /// Creates an operation on a file.
        /// </summary>
        /// <param name="support">The client support the operation works through</param>
        /// <param name="path">The path of the file</param>
        /// <param name="parentWindow">The window that owns anything the operation shows</param>
        /// <param name="readOnly">Whether the operation only reads the file</param>
        /// <param name="changesRepositoryState">Whether the operation changes the file's state in the repository</param>
        protected RepositoryClientOperation( RepositoryClientSupport support, string path, IntPtr parentWindow, bool readOnly, bool changesRepositoryState )
        {
            _support = support;
            _path = path;
            _parentWindow = parentWindow;
            _readOnly = readOnly;
            _changesRepositoryState = changesRepositoryState;
        }

        /// <summary>
        /// Locks the file so that no other writer can touch it, runs OnLocked, and lets go.
        /// </summary>
        /// <returns>GetSuccess(); false when the file could not be locked</returns>
        public bool Run()
        {
            FileStream lockStream;
            try
            {
                lockStream = new FileStream( _path, FileMode.Open, FileAccess.Read, FileShare.Read );
            }
            catch ( IOException )
            {
                return false;
            }
            catch ( UnauthorizedAccessException )
            {
                return false;
            }
            using ( lockStream )
            {
                OnLocked();
            }
            return GetSuccess();
        }

        /// <summary>
        /// The operation's work, done while the file is locked.
        /// </summary>
        protected abstract void OnLocked();

        /// <summary>
        /// Whether the operation succeeded.
        /// </summary>
        protected abstract bool GetSuccess();
    }
}
