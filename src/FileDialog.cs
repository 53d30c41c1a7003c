namespace Seagull.Librarian
{
    /// <summary>
    /// The host's entry to the file dialog.
    /// </summary>
    public class FileDialog
    {
        /// <summary>
        /// The text of the vault's root item in the dialog's "Look in" combo.
        /// </summary>
        public const string VaultRootName = Core.Identity.Product.Name;

        /// <summary>
        /// How the dialog's list shows its items.
        /// </summary>
        public enum ViewType
        {
            Detail,
            Icons,
            List,
            Thumbnail,
        }
    }
}
