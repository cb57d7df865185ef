using System;
using System.IO;

using SBMIMEStream;

namespace SBMIME
{
	/// <summary>
	/// Base of the part handlers: attached to a part, it is called at each step of assembling and
	/// parsing the part and may write or read the part in its own way. OnAssemble and OnParse
	/// return 0, or an error code whose text SetError puts into ErrorText.
	/// </summary>
	public class TElMessagePartHandler : SBUtils.TSBDisposableBase
	{
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual Type ActualType
			{
				get { return typeof(TElMessagePartHandler); }
			}

			protected internal virtual bool IsText(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
			{
				return false;
			}

			protected internal virtual bool IsTextPlain(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
			{
				return false;
			}

			protected internal virtual bool IsMultipart(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
			{
				return false;
			}

			protected internal virtual bool IsSupportedThisContentType(string wsContentType, TElMessageHeaderField ContentTypeField, TElMessageHeader Header)
			{
				return false;
			}

			public virtual string GetDescription()
			{
				return "";
			}

			public virtual object @new(object aParams)
			{
				return new TElMessagePartHandler(aParams);
			}
		}

		protected internal TElMessagePart fElMessagePart;
		protected internal TElMessagePart fDecodedPart;
		protected internal string fErrorText = "";

		public TElMessagePartHandler(object aParams)
		{
		}

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		protected internal virtual void Clear()
		{
			fErrorText = "";
		}

		protected internal virtual TElMessagePartHandler Clone()
		{
			return (TElMessagePartHandler)GetMetaClass().@new(null);
		}

		protected internal virtual int OnAssemble(TAnsiStringMIMEStream Destination, string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding, TElOnAssembleState State, int Item, string sBoundary, ref bool bIsHandled, ref bool bStopAssemble)
		{
			return 0;
		}

		protected internal virtual int OnParse(Stream Source, string Boundary, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers, TElOnParseState State, int Item, ref bool bIsHandled, ref bool bStopParse)
		{
			return 0;
		}

		protected internal virtual void SetError()
		{
		}

		public override void Destroy()
		{
			if (fDecodedPart != null && fDecodedPart != fElMessagePart)
				fDecodedPart.Dispose();
			fDecodedPart = null;
			base.Destroy();
		}

		/// <summary>
		/// The part this handler is attached to.
		/// </summary>
		public TElMessagePart MessagePart
		{
			get { return fElMessagePart; }
		}

		/// <summary>
		/// The part the handler made out of its part when parsing (decrypted, keys read, ...).
		/// </summary>
		public TElMessagePart DecodedPart
		{
			get { return fDecodedPart; }
		}

		public string ErrorText
		{
			get
			{
				SetError();
				return fErrorText;
			}
		}
	}
}
