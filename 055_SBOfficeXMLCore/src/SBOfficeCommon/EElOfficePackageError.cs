using System;
using SBUtils;

namespace SBOfficeCommon
{
	/// <summary>
	/// A package part or relationship is missing or malformed.
	/// </summary>
	public class EElOfficePackageError : EElOfficeError
	{
		public EElOfficePackageError(string Message) : base(Message) { }

		public EElOfficePackageError(int ErrorCode, string Message) : base(ErrorCode, Message) { }

		public EElOfficePackageError(int ErrorCode, string MessageFormat, params object[] Args) : base(ErrorCode, MessageFormat, Args) { }
	}
}
