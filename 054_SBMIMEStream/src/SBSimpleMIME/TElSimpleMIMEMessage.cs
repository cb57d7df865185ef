using System;
using System.ComponentModel;
using System.IO;

using SBMIME;

namespace SBSimpleMIME
{
	/// <summary>
	/// A plain e-mail made from a few properties: sender, recipients, subject and text.
	/// AssembleMessage writes it; the S/MIME and PGP/MIME messages attach their handler to the main
	/// part in DoAssemble.
	/// </summary>
	[ToolboxItem(true)]
	public class TElSimpleMIMEMessage : SBUtils.TSBComponentBase
	{
		protected internal TElMessage FMessage;
		protected internal string FFrom = "";
		protected internal string FTo = "";
		protected internal string FCc = "";
		protected internal string FSubject = "";
		protected internal string FText = "";

		public TElSimpleMIMEMessage()
		{
		}

		/// <summary>
		/// The message being assembled, made from the properties on first use.
		/// </summary>
		protected internal TElMessage GetMessage()
		{
			if (FMessage == null)
			{
				FMessage = new TElMessage("");
				TElMessageHeader H = FMessage.MainPart.Header;
				H.SetField("From", FFrom, 0, false);
				H.SetField("To", FTo, 0, false);
				if (FCc.Length > 0)
					H.SetField("Cc", FCc, 0, false);
				H.SetField("Subject", FSubject, 0, false);
				FMessage.MainPart.SetText(FText, "text/plain");
			}
			return FMessage;
		}

		protected internal virtual int DoAssemble(Stream Stream)
		{
			try
			{
				return GetMessage().AssembleMessage(Stream);
			}
			finally
			{
				FMessage.Dispose();
				FMessage = null;
			}
		}

		/// <summary>
		/// Writes the message to the stream; a missing sender or recipient, or a part handler's error,
		/// raises ESecureBlackboxError.
		/// </summary>
		public void AssembleMessage(Stream Stream)
		{
			if (FFrom.Length == 0 || FTo.Length == 0)
				throw new SBUtils.ESecureBlackboxError(__Global.SMandatoryFieldEmpty.Replace("%s", FFrom.Length == 0 ? "From" : "To"));
			int Result = DoAssemble(Stream);
			if (Result != 0)
				throw new SBUtils.ESecureBlackboxError(__Global.SMessageAssemblyFailed.Replace("%d", Result.ToString()), Result);
		}

		public string From
		{
			get { return FFrom; }
			set { FFrom = value ?? ""; }
		}

		public string To
		{
			get { return FTo; }
			set { FTo = value ?? ""; }
		}

		public string Cc
		{
			get { return FCc; }
			set { FCc = value ?? ""; }
		}

		public string Subject
		{
			get { return FSubject; }
			set { FSubject = value ?? ""; }
		}

		public string Text
		{
			get { return FText; }
			set { FText = value ?? ""; }
		}
	}
}
