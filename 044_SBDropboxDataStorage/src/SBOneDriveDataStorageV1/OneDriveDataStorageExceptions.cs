/*
 * Defines the two exception types thrown by the OneDrive storage classes.
 * EElSkyDriveDataStorageError is for failures detected on the client side, such as the
 * missing-storage and empty-ID checks in TElSkyDriveUserInfo. EElSkyDriveServerError carries an
 * error object that the server returns as JSON. The first type forwards every constructor overload
 * unchanged to EElDataStorageError, so message formatting and error-code handling live entirely in
 * that base class. The second keeps the server's own error code and description as strings,
 * alongside the numeric error code.
 */
using System;
using SBJSON;
using SBUtils;
using SBConstants;
using SBDataStorage;

namespace SBSkyDriveDataStorage
{
    #region Auxiliary types         

    // OneDrive data storage errors, such as invalid credentials, invalid object ID, abscent permissions, invalid operations, etc.
    
    /// <summary>
    /// An exception raised when errors occur in OneDrive Data Storage component.
    /// </summary>
    public class EElSkyDriveDataStorageError : EElDataStorageError
    {
        /// <summary>
        /// This overload and the next four take a main error code, a supplementary error code and a
        /// format string, plus one or two int or string arguments. The argument types select which
        /// base overload formats the message.
        /// </summary>
        public EElSkyDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
        {
        }

        /// <summary>
        /// These overloads take no supplementary code and accept up to four format arguments in the
        /// int and string combinations listed. Each passes its arguments to the base in the same
        /// order.
        /// </summary>
        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
            : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
            : base(AErrorCode, AMessageFormat, Param1, Param2)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, int Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessageFormat, string Param1)
            : base(AErrorCode, AMessageFormat, Param1)
        {
        }

        /// <summary>
        /// The flag is handed to the base unchanged, and its effect on the message is decided
        /// there.
        /// </summary>
        public EElSkyDriveDataStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
            : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
        {
        }

        /// <summary>
        /// Keeps the causing exception by passing InnerException to the base constructor.
        /// </summary>
        public EElSkyDriveDataStorageError(int AErrorCode, string AMessage, Exception InnerException)
            : base(AErrorCode, AMessage, InnerException)
        {
        }

        public EElSkyDriveDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage)
            : base(AErrorCode, ASupplErrorCode, AMessage)
        {

        }

        public EElSkyDriveDataStorageError(int AErrorCode, string AMessage)
            : base(AErrorCode, AMessage)
        {
        }

        /// <summary>
        /// Message-only form, with no error code argument.
        /// </summary>
        public EElSkyDriveDataStorageError(string AMessage)
            : base(AMessage)
        {

        }
    }

    // Data storage service errors, such as invalid access token, request limit reached, etc.

	/// <summary>
	/// An exception raised when errors occur on SkyDrive server.
	/// </summary>
	
    public partial class EElSkyDriveServerError : ESecureBlackboxError
    {
        /// <summary>
        /// The server-side error code as text, kept separate from the numeric AErrorCode.
        /// </summary>
        protected string FCode;
        protected string FDescription;

        /// <summary>
        /// Delegates to the three-argument overload with a supplementary code of 0. Callers with no
        /// supplementary code can therefore pass just the error code and the server's JSON error
        /// object.
        /// </summary>
        public EElSkyDriveServerError(int AErrorCode, TElJsonObject AError)
            : this(AErrorCode, 0, AError)
        {

        }

		/// <summary>
        /// Contains server's error code.
        /// </summary>

        public string Code
        {
            get { return FCode; }
        }

        /// <summary>
        /// Read-only access to FDescription. Because the field is protected, only this class or a
        /// derived class can change it.
        /// </summary>
        public string Description
        {
            get { return FDescription; }
        }
    }
    #endregion
}
