using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Reads Windows shortcut (.lnk) files.
    /// </summary>
    public static class SystemShortCut
    {
        private const int HasLinkTargetIdList = 0x1;
        private const int HasLinkInfo = 0x2;
        private const int VolumeIdAndLocalBasePath = 0x1;

        /// <summary>
        /// Gets a shortcut's target when the target's extension is one of the given ones.
        /// </summary>
        /// <param name="lnkPath">The shortcut file</param>
        /// <param name="extensions">Extensions without the dot; "*" takes any</param>
        /// <returns>The target's path, or an empty string when it has another extension or none can be read</returns>
        public static string Parse( string lnkPath, IList<string> extensions )
        {
            string target = ReadTarget( File.ReadAllBytes( lnkPath ) );
            string extension = Path.GetExtension( target ).TrimStart( '.' );
            return extensions.Any( e => e == "*" || string.Equals( e, extension, StringComparison.OrdinalIgnoreCase ) ) ? target : string.Empty;
        }

        /// <summary>
        /// Reads the local path a shortcut points at: its link info's local base path and common
        /// path suffix, after the header and the target's ID list.
        /// </summary>
        private static string ReadTarget( byte[] data )
        {
            int flags = BitConverter.ToInt32( data, 0x14 );
            int offset = BitConverter.ToInt32( data, 0 );
            if ( ( flags & HasLinkTargetIdList ) != 0 )
            {
                offset += 2 + BitConverter.ToUInt16( data, offset );
            }
            if ( ( flags & HasLinkInfo ) == 0 || ( BitConverter.ToInt32( data, offset + 8 ) & VolumeIdAndLocalBasePath ) == 0 )
            {
                return string.Empty;
            }
            return ReadString( data, offset + BitConverter.ToInt32( data, offset + 16 ) )
                + ReadString( data, offset + BitConverter.ToInt32( data, offset + 24 ) );
        }

        /// <summary>
        /// Reads a null-terminated string in the system's code page.
        /// </summary>
        private static string ReadString( byte[] data, int start )
        {
            int end = Array.IndexOf( data, (byte)0, start );
            return Encoding.Default.GetString( data, start, end - start );
        }
    }
}
