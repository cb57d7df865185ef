/*
 * Exception type for the FTPS server, made only of constructors that pass every argument unchanged
 * to SBUtils.ESecureBlackboxError. The overloads differ only in whether a supplementary error code
 * is given and in the number and types (int or string) of the message parameters.
 */
namespace SBFTPSServer
{
    /// <summary>
    /// Adds no fields or behaviour of its own; catching this type separates server errors from
    /// other errors derived from the same base.
    /// </summary>
    internal class EElFTPSServerError : SBUtils.ESecureBlackboxError
    {
        /// <summary>
        /// The first five overloads take ASupplErrorCode right after the main code; the remaining
        /// overloads omit it.
        /// </summary>
        public EElFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) :base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        /// <summary>
        /// Overloads without a supplementary code accept up to four parameters, while those with
        /// one accept at most two.
        /// </summary>
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) :base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) :base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) :base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, string Param2) :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, int Param2) :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, int Param1, string Param2) :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, string Param1, int Param2) :base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, int Param1) :base(AErrorCode, AMessageFormat, Param1)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessageFormat, string Param1) :base(AErrorCode, AMessageFormat, Param1)
        {
        }
        
        /// <summary>
        /// AInsertErrorCodeToMessage is handed to the base constructor, which decides how the flag
        /// is used.
        /// </summary>
        public EElFTPSServerError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) :base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }
        
        /// <summary>
        /// Passes InnerException on so the causing exception can be kept alongside the error code.
        /// </summary>
        public EElFTPSServerError(int AErrorCode, string AMessage, System.Exception InnerException) :base(AErrorCode, AMessage, InnerException)
        {
        }
        
        /// <summary>
        /// Plain-message form: it takes a finished message rather than a format and parameters.
        /// </summary>
        public EElFTPSServerError(int AErrorCode, int ASupplErrorCode, string AMessage) :base(AErrorCode, ASupplErrorCode, AMessage)
        {
        }
        
        public EElFTPSServerError(int AErrorCode, string AMessage) :base(AErrorCode, AMessage)
        {
        }
        
        /// <summary>
        /// Message only; no error code is supplied at this level.
        /// </summary>
        public EElFTPSServerError(string AMessage) :base(AMessage)
        {
        }
    }
}
