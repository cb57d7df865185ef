/*
 * Defines the exception type raised for S/MIME failures, plus an empty Unit class that derives
 * from __Global so that its constants and helpers can also be reached through Unit.
 * ElSMimeException adds no state or logic: each constructor hands its arguments, in the same
 * order, to the ElMimePartHandlerException constructor with the matching signature, and all
 * message building happens there.
 */
using System;

using SBMIME;

namespace SBSMIMECore
{
	/// <summary>
	/// Empty class: it declares nothing itself and only inherits from __Global.
	/// </summary>
	public class Unit : __Global
	{
	}

	/// <summary>
	/// Callers that catch ElMimePartHandlerException also catch this type, because it derives from
	/// it.
	/// </summary>
	public class ElSMimeException : ElMimePartHandlerException
	{
		/// <summary>
		/// Message-only form: no error code is passed to the base.
		/// </summary>
		public ElSMimeException(string AMessage) : base(AMessage) {}
		public ElSMimeException(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {}
		/// <summary>
		/// Carries a supplementary code next to the main error code, both forwarded to the base
		/// unchanged.
		/// </summary>
		public ElSMimeException(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {}
		/// <summary>
		/// Passing the caught exception keeps the underlying cause linked as the inner exception.
		/// </summary>
		public ElSMimeException(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) { }
		public ElSMimeException(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) { }
		/// <summary>
		/// From here on, each overload takes a format string plus one to four string or int
		/// parameters; the arguments go to the base as they are.
		/// </summary>
		public ElSMimeException(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {}
		public ElSMimeException(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) { }
		public ElSMimeException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) { }
		/// <summary>
		/// These overloads combine the supplementary code with a format string and its parameters.
		/// </summary>
		public ElSMimeException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public ElSMimeException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public ElSMimeException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
		public ElSMimeException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
		public ElSMimeException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
	}
}
