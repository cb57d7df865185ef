/*
 * Message texts for server and channel errors plus one process-wide switch; SReadFailed and
 * SWriteFailed carry a %d placeholder for a numeric error code.
 */
using System.Net.Sockets;
namespace SBSimpleFTPSServer
{
    public class __Global
    {
        internal const string SServerIsNotOpened = "Server is not opened";
        
        internal const string SFailedToBindServerSocket = "Failed to bind server socket";
        
        internal const string SFailedToListenOnServerSocket = "Failed to listen on server socket";
        
        internal const string SOperationNotSupported = "Operation is not supported";
        
        internal const string SControlChannelTransferError = "Control channel transfer error";
        
        internal const string SDataChannelTransferError = "Data channel transfer error";
        
        internal const string SReadFailed = "Read operation failed due to error %d";
        
        internal const string SWriteFailed = "Write operation failed due to error %d";
        
        /// <summary>
        /// Public, static and writable, so any code can change it for every server in the process;
        /// it starts as true.
        /// </summary>
        public static bool G_FTPQuickListeningSocketDisposal = true;
    }
    
    public class Unit : __Global
    {
    }
}
