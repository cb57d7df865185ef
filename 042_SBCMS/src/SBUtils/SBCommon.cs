/*
 * Declares an exception hierarchy: a storage error type derived from ESecureBlackboxError, and two
 * types derived from it, so a handler that catches the storage error also catches both. Every
 * constructor passes its arguments unchanged, in the same order, to the base constructor with the
 * matching parameter list.
 */
using System.Runtime.InteropServices;

namespace SBUtils
{
	#region UnitImplementation

	#region SBCommon-utilityExceptions

	#region TElCustomCertStorage

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class EElCertStorageError : ESecureBlackboxError
	{
		public EElCertStorageError(string Message)
		: base(Message) {}

		public EElCertStorageError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
		: base(Message, Code, Fake) {}

		/// <summary>
		/// Same as the overload above, plus InsertCodeToErrorMessage; all four arguments go to the
		/// base as given.
		/// </summary>
		public EElCertStorageError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake)
		: base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}

	/// <summary>
	/// A catch for this type must come before a catch for EElCertStorageError in the same try,
	/// because C# rejects the reverse order.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElDuplicateCertError : EElCertStorageError
	{
		public EElDuplicateCertError(string Message)
		: base(Message) {}

		public EElDuplicateCertError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
		: base(Message, Code, Fake) {}

		public EElDuplicateCertError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) 
		: base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}

	/// <summary>
	/// This type is also derived from EElCertStorageError, so the same catch-order rule applies to
	/// it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElCertNotFoundError : EElCertStorageError
	{
		public EElCertNotFoundError(string Message)
		: base(Message) {}

		public EElCertNotFoundError(string Message, int Code, [DefaultParameterValue(0)] int Fake)
		: base(Message, Code, Fake) {}

		public EElCertNotFoundError(string Message, int Code, bool InsertCodeToErrorMessage, [DefaultParameterValue(0)] int Fake) 
		: base(Message, Code, InsertCodeToErrorMessage, Fake) {}
	}

	#endregion

	#endregion SBCommon-utilityExceptions

	#endregion // UnitImplementation
}
