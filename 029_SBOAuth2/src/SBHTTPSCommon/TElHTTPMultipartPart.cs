using System;
using System.IO;

using SBUtils;

namespace SBHTTPSCommon
{
	/// <summary>
	/// One MIME part of a multipart request: its headers and the stream its body is read from.
	/// </summary>
	public class TElHTTPMultipartPart : TSBDisposableBase
	{
		protected string FContentID = "";
		protected string FContentType = "";
		protected string FContentTransferEncoding = "";
		protected Stream FStream;
		protected bool FCloseStream;

		/// <summary>
		/// The stream is closed here only when CloseStream is set.
		/// </summary>
		public override void Destroy()
		{
			if (FCloseStream && FStream != null)
				FStream.Dispose();
			FStream = null;
			base.Destroy();
		}

		public string ContentID
		{
			get { return FContentID; }
			set { FContentID = value; }
		}

		public string ContentType
		{
			get { return FContentType; }
			set { FContentType = value; }
		}

		public string ContentTransferEncoding
		{
			get { return FContentTransferEncoding; }
			set { FContentTransferEncoding = value; }
		}

		public Stream Stream
		{
			get { return FStream; }
			set { FStream = value; }
		}

		public bool CloseStream
		{
			get { return FCloseStream; }
			set { FCloseStream = value; }
		}
	}
}
