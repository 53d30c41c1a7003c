/*
 * Copies the given path to a draft when the base operation calls OnLocked, and reports success
 * from that copy's result.
 */
using System;
using Seagull.Framework;

namespace Seagull.Librarian
{
    internal class SaveDraftOperation : RepositoryClientOperation
    {
        private bool _saved;

        public SaveDraftOperation(RepositoryClientSupport support, string path, IntPtr parentWindow):
            base(support, path, parentWindow, true, false)
        {
        }

        protected override void OnLocked()
        {
            _saved = _support.CopyToDraft(_path);
        }

        /// <summary>
        /// Returns false unless OnLocked ran and CopyToDraft returned true, because _saved starts
        /// as false.
        /// </summary>
        protected override bool GetSuccess()
        {
            return _saved;
        }
    }

}
