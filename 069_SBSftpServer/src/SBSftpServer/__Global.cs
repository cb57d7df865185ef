/*
 * Shared constants and a counter for the SFTP server: bounds on protocol versions, buffer and
 * handle limits, and the text of status and disconnect messages.
 */
using System;
using SBConstants;
using SBUtils;
using Unit = System.Boolean;

namespace SBSftpServer
{
    static public class __Global {
        /// <summary>
        /// Together with the maximum, this gives an inclusive version range of 2 through 6.
        /// </summary>
        internal const int SFTP_MIN_VERSION = 2;
        internal const int SFTP_MAX_VERSION = 6;
        internal const int BUFFER_SIZE = 132072;
        internal const int DEFAULT_HANDLE_COUNT = 16;
        /// <summary>
        /// Ceiling on handles, above the default of 16 declared just before it.
        /// </summary>
        internal const int MAX_HANDLE_COUNT = 128;
        internal const int DEFAULT_FILELIST_COUNT = 64;
        internal const string SDisconnectInvalidPacketSize = "Invalid packet size";
        internal const string SNoMoreHandlesAvailable = "No more file handles available";
        internal const string SInvalidHandle = "Invalid handle";
        internal const string SInvalidPacket = "Invalid packet";
        internal const string SUnsupportedPacketType = "Unsupported packet type";
        internal const string SNoFiles = "No files";
        internal const string SSuccess = "Success";
        internal const string SUnsupportedExtension = "Unsupported extension";
        internal const string SUnsupportedValue = "Unsupported value";
        internal const string SUnsupportedVersion = "Unsupported version";
        internal static long G_TickCounter = 0;
        /// <summary>
        /// Each call adds one to the static counter shared by all callers, and the result is always
        /// true.
        /// </summary>
        internal static bool TickCounter() {
            SBSftpServer.__Global.G_TickCounter++;
            return true;
        }
    }
}
