/*
 * Declares a GZIP exception type that adds no state or behaviour to EElGZipError; every
 * constructor passes its arguments straight to the matching base overload. Because it derives from
 * EElGZipError, a handler for that type also catches it. A handler that must treat the two
 * differently therefore has to test for or catch this type first.
 */
using System;

using SBUtils;



namespace SBArcGZip

{
	// Fatal exception class for GZIP archives

	internal class EElGZipFatalError : EElGZipError
	{
		/// <summary>
		/// Overloads with ASupplErrorCode keep a second code next to the main one and take up to
		/// two format parameters.
		/// </summary>
		public EElGZipFatalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string
			 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string
			 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int 
			Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base
			(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		public EElGZipFatalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		/// <summary>
		/// Overloads without a supplementary code take up to four int or string parameters for
		/// AMessageFormat.
		/// </summary>
		public EElGZipFatalError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int
			 Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3
			) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(
			AErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat
			, Param1)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat
			, Param1)
		{
		}


		/// <summary>
		/// The boolean flag and the inner exception variants reach EElGZipError unchanged.
		/// </summary>
		public EElGZipFatalError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode
			, AMessage, AInsertErrorCodeToMessage)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode
			, AMessage, InnerException)
		{
		}


		public EElGZipFatalError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode
			, AMessage)
		{
		}


		public EElGZipFatalError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}


		/// <summary>
		/// Message-only form with no error code.
		/// </summary>
		public EElGZipFatalError(string AMessage) : base(AMessage)
		{
		}
	}
}
