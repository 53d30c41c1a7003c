using System.Globalization;
using System.Threading;

namespace Seagull.Support
{
    /// <summary>
    /// The culture the user interface is shown in.
    /// </summary>
    public static class CultureSupport
    {
        /// <summary>
        /// Gets the current user interface culture.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                return Thread.CurrentThread.CurrentUICulture;
            }
        }
    }
}
