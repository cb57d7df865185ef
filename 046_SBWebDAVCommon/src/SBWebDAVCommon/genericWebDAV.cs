/*
 * Defines WebDAV exceptions: a generic error derived from ESecureBlackboxError, plus client-side
 * and server-side subclasses, so callers can catch one side or both. Each class only forwards its
 * constructor arguments to its base and adds no state.
 */
namespace SBWebDAVCommon
{
	#region Import Libraries


	using SBUtils;
	using System.Runtime.InteropServices;
	using SBXMLParser;
	using SBXMLDefs;

	#endregion


	#region TElWebDavError

	/// <summary>
	/// Generic WebDAV exception.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElWebDavError : ESecureBlackboxError
	{
		
		/// <summary>
		/// Message-only form: no error code is passed to the base.
		/// </summary>
		public TElWebDavError(string Message) : base(Message)
		{
		}

		/// <summary>
		/// Message, Code and Fake are passed unchanged to the base, with Fake 0 when omitted.
		/// </summary>
		public TElWebDavError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		/// <summary>
		/// Like the code form, but also forwards InsertCodeToErrorMessage, whose effect the base
		/// class decides.
		/// </summary>
		public TElWebDavError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	#endregion


	#region TElWebDavClientError

	/// <summary>
	/// Client-side WebDAV exception.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElWebDavClientError : TElWebDavError
	{
		
		/// <summary>
		/// A handler for TElWebDavError also catches this type, since it derives from it.
		/// </summary>
		public TElWebDavClientError(string Message) : base(Message)
		{
		}

		public TElWebDavClientError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public TElWebDavClientError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	#endregion


	#region TElWebDavServerError

	/// <summary>
	/// Server-side WebDAV exception.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElWebDavServerError : TElWebDavError
	{
		
		/// <summary>
		/// A handler for TElWebDavError also catches this type, while client-side errors are not
		/// caught here.
		/// </summary>
		public TElWebDavServerError(string Message) : base(Message)
		{
		}

		public TElWebDavServerError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
		{
		}

		public TElWebDavServerError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	#endregion
}
