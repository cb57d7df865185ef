/*
 * Declares an internal exception type that adds nothing to System.Exception beyond the standard
 * constructors.
 */
using System;

namespace SBDiskFSAdapter
{
    #region DiskWin32Exception

    internal class DiskWin32Exception: System.Exception
    {
        /// <summary>
        /// Serialization constructor that passes the stored state to the base class.
        /// </summary>
        public DiskWin32Exception(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public DiskWin32Exception(string message, System.Exception innerException) : base(message, innerException) { }

        public DiskWin32Exception(string message) : base(message) { }

        public DiskWin32Exception() { }
    }

    #endregion

}
