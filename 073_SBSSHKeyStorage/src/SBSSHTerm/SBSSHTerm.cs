/*
 * Declares the terminal exception type, whose constructors only pass their arguments to Exception,
 * and a Unit class that inherits the SSH encoding helpers of SBSSHUtils.__Global.
 */
namespace SBSSHTerm
{
    using SBSSHConstants;
    using SBSSHUtils;
    using SBUtils;
    using SysUtils;
    using System;
    using System.Runtime.Serialization;

    public class EElTerminalException : Exception
    {
        public EElTerminalException()
        {
        }

        public EElTerminalException(string message) : base(message)
        {
        }

        public EElTerminalException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, used when an instance is rebuilt from SerializationInfo.
        /// </summary>
        public EElTerminalException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    public class Unit : SBSSHUtils.__Global
    {
    }
}
