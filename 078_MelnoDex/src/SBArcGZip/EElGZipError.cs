/*
 * Declares the base exception for GZIP archive errors, adding no state or behaviour of its own.
 * Each constructor forwards its arguments unchanged to the matching SBUtils base error overload.
 * The overloads differ only in which combination of error code, supplementary code, message format
 * and int or string parameters they take. EElGZipFatalError and EElGZipOperationCancelledError
 * derive from it, so a catch of this type also receives those.
 */
using System;

using SBUtils;



namespace SBArcGZip

{
	// Exception class for GZIP archives

	internal class EElGZipError : SBUtils.ESecureBlackboxError
	{
		/// <summary>
		/// Overloads with ASupplErrorCode carry a second code next to AErrorCode, plus up to two
		/// format parameters passed on with AMessageFormat.
		/// </summary>
		public EElGZipError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1,
			string Param2) : 
			base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string 
			Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2
			) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(
			AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		public EElGZipError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base
			(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}


		/// <summary>
		/// Overloads without a supplementary code accept up to four format parameters, each typed
		/// int or string.
		/// </summary>
		public EElGZipError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4
			) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base
			(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : 
			base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode
			, AMessageFormat, Param1, Param2)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat
			, Param1)
		{
		}


		public EElGZipError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat
			, Param1)
		{
		}


		/// <summary>
		/// AInsertErrorCodeToMessage is passed through to the base unchanged.
		/// </summary>
		public EElGZipError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode
			, AMessage, AInsertErrorCodeToMessage)
		{
		}


		/// <summary>
		/// Passes the causing exception to the base as InnerException.
		/// </summary>
		public EElGZipError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode
			, AMessage, InnerException)
		{
		}


		public EElGZipError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode
			, AMessage)
		{
		}


		public EElGZipError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}


		/// <summary>
		/// Message-only form, which supplies no error code.
		/// </summary>
		public EElGZipError(string AMessage) : base(AMessage)
		{
		}
	}
}
