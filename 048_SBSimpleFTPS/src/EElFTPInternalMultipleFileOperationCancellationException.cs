/*
 * Defines an exception type derived from ESecureBlackboxError that adds no state or behaviour of
 * its own. Each constructor has an empty body and passes its arguments, in the same order, to the
 * base constructor with the matching signature. The argument types at the call site decide which
 * overload is used. What happens to the message format and the error codes is left entirely to
 * ESecureBlackboxError.
 */
using System;
using SBUtils;
using SBStrUtils;

namespace SBSimpleFTPS
{
	/// <summary>
	/// Derives from ESecureBlackboxError, so a handler that catches that type also catches this
	/// one.
	/// </summary>
	public class EElFTPInternalMultipleFileOperationCancellationException :
		ESecureBlackboxError
	{

		/// <summary>
		/// Overloads that take ASupplErrorCode forward it as the second base argument; callers with
		/// no supplementary code use the overloads without it.
		/// </summary>
		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			int ASupplErrorCode, string AMessageFormat, string Param1,
			string Param2) : base(AErrorCode, ASupplErrorCode,
				AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			int ASupplErrorCode, string AMessageFormat, int Param1,
			string Param2) : base(AErrorCode, ASupplErrorCode,
				AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			int ASupplErrorCode, string AMessageFormat, int Param1,
			int Param2) : base(AErrorCode, ASupplErrorCode,
				AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			int ASupplErrorCode, string AMessageFormat, int Param1) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			int ASupplErrorCode, string AMessageFormat, string Param1) :
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The widest overload without a supplementary code carries four int format parameters; the
		/// overloads below cover other mixes of string and int parameters, from three down to one.
		/// </summary>
		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, int Param1, int Param2, int Param3,
			int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2,
				Param3, Param4)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, int Param1, int Param2, int Param3) :
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, string Param1, int Param2,
			int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2,
				Param3)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, string Param1, string Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, int Param1, int Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, int Param1, string Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, string Param1, int Param2) :
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, int Param1) :
			base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessageFormat, string Param1) :
			base(AErrorCode, AMessageFormat, Param1)
		{
		}

		/// <summary>
		/// The flag is passed through unchanged, so the base class decides whether the error code
		/// is put into the message.
		/// </summary>
		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessage, bool AInsertErrorCodeToMessage) :
			base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		/// <summary>
		/// Forwarding the inner exception keeps the original failure reachable from this one.
		/// </summary>
		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessage, Exception InnerException) :
			base(AErrorCode, AMessage, InnerException)
		{
			
		}
		
		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			int ASupplErrorCode, string AMessage) :
			base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElFTPInternalMultipleFileOperationCancellationException(int AErrorCode,
			string AMessage) :
			base(AErrorCode, AMessage)
		{
		}

		/// <summary>
		/// The only overload without an error code; it hands just the message to the base
		/// constructor.
		/// </summary>
		public EElFTPInternalMultipleFileOperationCancellationException(string AMessage)
			: base(AMessage)
		{
		}
	}
}
