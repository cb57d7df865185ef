/*
 * Defines the error types and message texts for the simple SFTP client. Two exception classes
 * derive from ESecureBlackboxError and add no fields or behavior of their own. Every constructor
 * in them passes its arguments unchanged to a base constructor with the same parameter list. A
 * static class holds internal message strings, some with printf-style placeholders, and one
 * integer constant. This file only declares these items; no code here combines the strings with
 * the exceptions.
 */
using System;
using SBSimpleSftp;
using System.Net.Sockets;
using SBUtils;

namespace SBSimpleSftp
{
	/// <summary>
	/// Client error type with no state of its own, so it differs from its base only by type. That
	/// lets a catch clause pick out errors raised as this class.
	/// </summary>
	public class EElSimpleSFTPClientError : ESecureBlackboxError
	{
		/// <summary>
		/// Overloads that take ASupplErrorCode carry a second numeric code next to AErrorCode. The
		/// order and the int/string mix of Param1 and Param2 choose which base overload runs, so a
		/// call has to match one of these signatures.
		/// </summary>
		public EElSimpleSFTPClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

		public EElSimpleSFTPClientError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

		/// <summary>
		/// From here on the overloads take no supplementary code. This one accepts four integer
		/// format parameters, the most that any overload in the class takes.
		/// </summary>
		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}

		/// <summary>
		/// Takes a finished message rather than a format. The flag goes to the base unchanged.
		/// </summary>
		public EElSimpleSFTPClientError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

		/// <summary>
		/// Passes the causing exception to the base, so the earlier failure stays attached to this
		/// error.
		/// </summary>
		public EElSimpleSFTPClientError(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}

		public EElSimpleSFTPClientError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}

		public EElSimpleSFTPClientError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}

		/// <summary>
		/// Message-only form with no error code.
		/// </summary>
		public EElSimpleSFTPClientError(string AMessage) : base(AMessage) {}
	}

	/// <summary>
	/// Has the same constructor set as EElSimpleSFTPClientError but derives directly from
	/// ESecureBlackboxError, not from the client error. A handler that catches only
	/// EElSimpleSFTPClientError therefore does not catch this type, and the two must be handled
	/// separately.
	/// </summary>
	public class EElInternalMultipleFileOperationCancellationException : ESecureBlackboxError
	{
		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}

		public EElInternalMultipleFileOperationCancellationException(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}

		public EElInternalMultipleFileOperationCancellationException(string AMessage) : base(AMessage) {}
	}

	/// <summary>
	/// Holds message texts and one sizing constant. Each member is internal, so only code in the
	/// same assembly can read them.
	/// </summary>
	public static class __Global
	{
		/// <summary>
		/// Plain text with no placeholder.
		/// </summary>
		internal const string STextModeResumeUnsupported = "Resume is not available with ASCII transfers";
		/// <summary>
		/// Carries one %d placeholder for an integer offset.
		/// </summary>
		internal const string SResumeOffsetTooLarge = "Resume offset %d is too large";

		/// <summary>
		/// %s takes the name of the source entry. The text covers the case where that entry exists
		/// but cannot be read as a file.
		/// </summary>
		internal const string SLocalSourceNotFile = "Source entry %s exists and is not a file - can not read";
		/// <summary>
		/// %s takes the destination entry name. It pairs with the source text above but covers
		/// overwriting rather than reading.
		/// </summary>
		internal const string SLocalTargetNotFile = "Destination entry %s exists and is not a file - can not override";

		/// <summary>
		/// Fixed text with no placeholders, like the write-side message below.
		/// </summary>
		internal const string SFailedToReadFileAttributes = "Failed to read file attributes";

		internal const string SFailedToWriteFileAttributes = "Failed to write file attributes";

		/// <summary>
		/// Wording that matches the internal cancellation exception declared above.
		/// </summary>
		internal const string SMultiElementOperationCancelledIntl = "Multi-element operation cancelled (internal)";

		internal const string SUnsupportedDigestAlgorithm = "Unsupported digest algorithm";

		/// <summary>
		/// %d takes an integer error code for the command tunnel.
		/// </summary>
		internal const string SSecondaryChannelError = "Command tunnel error %d";

		/// <summary>
		/// Evaluates at compile time to 1124 (2048 minus 924). Code that reads the constant sees
		/// only the result, not the two literals.
		/// </summary>
		internal const int SB_SFTP_BLOCK_REDUCER = 2048 - 924;
	}
}
