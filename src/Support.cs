using System;
using System.Windows.Forms;

namespace Seagull.Librarian
{
    /// <summary>
    /// What the dialog does with an error it cannot handle.
    /// </summary>
    internal static class Support
    {
        /// <summary>
        /// Shows the error to the user.
        /// </summary>
        public static void HandleException( Exception ex )
        {
            MessageBox.Show( ex.Message, Core.Identity.Product.Name, MessageBoxButtons.OK, MessageBoxIcon.Error );
        }
    }
}
