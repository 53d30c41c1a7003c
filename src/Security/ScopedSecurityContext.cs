using System;
using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// A scope for permission checks, which says whether a refusal inside it may be told to the user.
    /// </summary>
    public sealed class ScopedSecurityContext : IDisposable
    {
        /// <summary>
        /// What a scope keeps from the user.
        /// </summary>
        public enum UISuppression
        {
            /// <summary>Refusals are told to the user.</summary>
            None,
            /// <summary>The checks fill a right-button menu, which greys what is refused: nothing is told.</summary>
            WantsRightButtonMenu
        }

        /// <summary>
        /// The open scopes, innermost on top.
        /// </summary>
        [ThreadStatic]
        private static Stack<ScopedSecurityContext> _scopes;

        private readonly UISuppression _suppression;

        /// <summary>
        /// Opens a scope whose refusals are told to the user.
        /// </summary>
        public ScopedSecurityContext()
            : this( UISuppression.None )
        {
        }

        /// <summary>
        /// Opens a scope with the given suppression.
        /// </summary>
        public ScopedSecurityContext( UISuppression suppression )
        {
            _suppression = suppression;
            ( _scopes = _scopes ?? new Stack<ScopedSecurityContext>() ).Push( this );
        }

        /// <summary>
        /// Gets what the innermost open scope keeps from the user.
        /// </summary>
        public static UISuppression CurrentSuppression
        {
            get
            {
                return _scopes == null || _scopes.Count == 0 ? UISuppression.None : _scopes.Peek()._suppression;
            }
        }

        /// <summary>
        /// Closes the scope.
        /// </summary>
        public void Dispose()
        {
            _scopes.Pop();
        }
    }
}
