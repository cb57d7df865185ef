namespace SBSimpleSFTPServer
{
    using System.IO;
    using SBSftpCommon;

    /// <summary>
    /// Holds the standard error message texts used by the simple file server.
    /// </summary>
    public class __Global
    {
        /// <summary>
        /// File not found error occurred.
        /// </summary>
        public const string SFileNotFound = "File not found";
        /// <summary>
        /// The client does not have the permisions to perform the operation.
        /// </summary>
        public const string SPermissionDenied = "Permission denied";
        /// <summary>
        /// The operation failed.
        /// </summary>
        public const string SOperationFailed = "Operation failed";
        /// <summary>
        /// File write operation failed.
        /// </summary>
        public const string SFileWriteOpFailed = "Write operation failed";
        /// <summary>
        /// File read operation failed.
        /// </summary>
        public const string SFileReadOpFailed = "Read operation failed";

        public __Global()
        {
        }
    }

    /// <summary>
    /// Derives from __Global, so the message constants are also reachable through Unit.
    /// </summary>
    public class Unit : __Global
    {
        public Unit()
        {
        }
    }
}
