/*
 * Declares the GZIP exception for a cancelled operation. It adds nothing to EElGZipError, and each
 * constructor forwards its arguments to the matching base overload. Since it derives from
 * EElGZipError, a catch for that type also receives cancellations. Code that must handle a
 * cancellation differently from a failure has to catch this type before the base type.
 */
using System;

using SBUtils;



namespace SBArcGZip

{
	// Exception raised when an operation is cancelled

	internal class EElGZipOperationCancelledError : EElGZipError
	{
		/// <summary>
		/// Overloads with ASupplErrorCode pass a second code alongside AErrorCode, plus up to two
		/// format values.
		/// </summary>
		public EElGZipOperationCancelledError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string
			 Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int 
			Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int 
			Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int 
			Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string
			 Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		/// <summary>
		/// Overloads without a supplementary code pass up to four int or string values for
		/// AMessageFormat.
		/// </summary>
		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, int Param1, int Param2, 
			int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, int Param1, int Param2, 
			int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, string Param1, int Param2
			, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, string Param1, string Param2
			) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : 
			base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, int Param1, string Param2
			) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, string Param1, int Param2
			) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode
			, AMessageFormat, Param1)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode
			, AMessageFormat, Param1)
		{
		}


		/// <summary>
		/// The flag and inner-exception forms go to the base unchanged.
		/// </summary>
		public EElGZipOperationCancelledError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage
			) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessage, System.Exception InnerException
			) : base(AErrorCode, AMessage, InnerException)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode
			, ASupplErrorCode, AMessage)
		{
		}


		public EElGZipOperationCancelledError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}


		/// <summary>
		/// Message-only form; no error code is given.
		/// </summary>
		public EElGZipOperationCancelledError(string AMessage) : base(AMessage)
		{
		}
	}
}
