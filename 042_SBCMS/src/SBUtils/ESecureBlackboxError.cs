using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// Root of the library's exceptions. ErrorCode (and SupplErrorCode) tell the cause; a message
	/// given as a format is filled with string.Format.
	/// </summary>
	public partial class ESecureBlackboxError : Exception
	{
		protected int FErrorCode;
		protected int FSupplErrorCode;

		public ESecureBlackboxError() : base() {}

		public ESecureBlackboxError(string Message) : base(Message) {}

		public ESecureBlackboxError(string Message, Exception InnerException) : base(Message, InnerException) {}

		public ESecureBlackboxError(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake) : base(Message)
		{
			FErrorCode = Code;
		}

		/// <summary>
		/// With InsertCodeToErrorMessage the code is appended to the message text.
		/// </summary>
		public ESecureBlackboxError(string Message, int Code, bool InsertCodeToErrorMessage, [Optional, DefaultParameterValue(0)] int Fake)
			: base(InsertCodeToErrorMessage ? CodedMessage(Message, Code) : Message)
		{
			FErrorCode = Code;
		}

		public ESecureBlackboxError(int ErrorCode, string Message) : this(Message, ErrorCode) {}

		public ESecureBlackboxError(int ErrorCode, string Message, bool InsertErrorCodeToMessage) : this(Message, ErrorCode, InsertErrorCodeToMessage) {}

		public ESecureBlackboxError(int ErrorCode, string Message, Exception InnerException) : base(Message, InnerException)
		{
			FErrorCode = ErrorCode;
		}

		public ESecureBlackboxError(int ErrorCode, int SupplErrorCode, string Message) : this(Message, ErrorCode)
		{
			FSupplErrorCode = SupplErrorCode;
		}

		public ESecureBlackboxError(int ErrorCode, string MessageFormat, params object[] Args) : this(FormatMessage(MessageFormat, Args), ErrorCode) {}

		public ESecureBlackboxError(int ErrorCode, int SupplErrorCode, string MessageFormat, params object[] Args) : this(FormatMessage(MessageFormat, Args), ErrorCode)
		{
			FSupplErrorCode = SupplErrorCode;
		}

		public int ErrorCode
		{
			get { return FErrorCode; }
		}

		public int SupplErrorCode
		{
			get { return FSupplErrorCode; }
		}

		/// <summary>
		/// The class reference of ESecureBlackboxError; descendants' references derive from it.
		/// </summary>
		public class ESecureBlackboxErrorClass : SecureBlackbox.System.TClassReference
		{
			public static ESecureBlackboxErrorClass Instance = new ESecureBlackboxErrorClass();

			public ESecureBlackboxErrorClass()
			{
				FInstanceTypeHandle = typeof(ESecureBlackboxError).TypeHandle;
			}

			public override object CreateInstance()
			{
				return new ESecureBlackboxError();
			}

			public override object CreateInstance(string Message)
			{
				return new ESecureBlackboxError(Message);
			}

			public virtual object CreateInstance(string Message, int Code, [Optional, DefaultParameterValue(0)] int Fake)
			{
				return new ESecureBlackboxError(Message, Code, Fake);
			}

			public override object CreateInstance(string Message, Exception InnerException)
			{
				return new ESecureBlackboxError(Message, InnerException);
			}
		}

		static string CodedMessage(string Message, int Code)
		{
			return Message + " (error code " + Code.ToString() + ")";
		}

		static string FormatMessage(string MessageFormat, object[] Args)
		{
			if (Args == null || Args.Length == 0)
				return MessageFormat;
			if (MessageFormat != null && MessageFormat.IndexOf('%') >= 0 && MessageFormat.IndexOf('{') < 0)
				MessageFormat = __Global.UnifyFormatString(MessageFormat);
			try
			{
				return string.Format(MessageFormat, Args);
			}
			catch (FormatException)
			{
				return MessageFormat;
			}
		}
	}
}
