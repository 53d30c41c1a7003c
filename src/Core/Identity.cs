namespace Seagull.Librarian.Core
{
    /// <summary>
    /// The product's identity, as it is shown to the user.
    /// </summary>
    public static class Identity
    {
        /// <summary>
        /// The product itself.
        /// </summary>
        public static class Product
        {
            /// <summary>
            /// The plain product name.
            /// </summary>
            public const string Name = "Librarian";
        }
    }
}
