using System;
using System.IO;

using SBMIMEStream;

namespace SBMIME
{
	/// <summary>
	/// An e-mail message (RFC 5322 with MIME): its main part holds the message header and the
	/// content.
	/// </summary>
	public class TElMessage : SBUtils.TSBDisposableBase
	{
		protected internal TElMessagePart FMainPart;
		protected internal string FMailer;

		public TElMessage() : this("")
		{
		}

		public TElMessage(string AMailer)
		{
			FMailer = AMailer ?? "";
			FMainPart = new TElMessagePart();
			FMainPart.FParentMessage = this;
		}

		public TElMessagePart MainPart
		{
			get { return FMainPart; }
		}

		/// <summary>
		/// Writes the message, adding the MIME-Version and Date fields it lacks. Returns 0, or a part
		/// handler's error code.
		/// </summary>
		public int AssembleMessage(Stream Destination)
		{
			TElMessageHeader H = FMainPart.Header;
			if (H.GetField("MIME-Version", 0) == null)
				H.SetField("MIME-Version", "1.0", 0, false);
			if (H.GetField("Date", 0) == null)
				H.SetField("Date", DateTime.Now.ToString("ddd, dd MMM yyyy HH:mm:ss ", System.Globalization.CultureInfo.InvariantCulture) + DateTime.Now.ToString("zzz").Replace(":", ""), 0, false);
			if (FMailer.Length > 0 && H.GetField("X-Mailer", 0) == null)
				H.SetField("X-Mailer", FMailer, 0, false);
			TAnsiStringMIMEStream Buffer = new TAnsiStringMIMEStream();
			int Result = FMainPart.Assemble(Buffer, "utf-8", TElHeaderEncoding.heBase64, "base64", "base64");
			if (Result == 0)
			{
				Buffer.Position = 0;
				SBMIMEStream.__Global.WriteStreamToStream(Buffer, Destination, -1);
			}
			Buffer.Dispose();
			return Result;
		}

		/// <summary>
		/// Reads a message from the stream's position on; part handlers are attached and run with
		/// ActivatePartHandlers. Returns 0, or a handler's error code.
		/// </summary>
		public int ParseMessage(Stream Source, string HeaderCharset, string BodyCharset, short Options, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool ActivatePartHandlers)
		{
			long Start = Source.Position;
			byte[] HeaderBytes = __Global.GetHeaderFromStream(Source);
			TElMessageHeader Header = new TElMessageHeader();
			string Charset = HeaderCharset;
			Header.Parse(HeaderBytes, ref Charset, IgnoreHeaderNativeCharset);
			Header.StreamPosBegin = (int)Start;
			Header.BodyLen = HeaderBytes.Length;
			FMainPart.Dispose();
			FMainPart = TElMessagePart.MetaClass.Instance.CreatePartForHeader(Header, this, null);
			return FMainPart.Parse(Header, Source, "", Charset, BodyCharset, Options, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, ActivatePartHandlers);
		}

		public override void Destroy()
		{
			if (FMainPart != null)
				FMainPart.Dispose();
			FMainPart = null;
			base.Destroy();
		}
	}
}
