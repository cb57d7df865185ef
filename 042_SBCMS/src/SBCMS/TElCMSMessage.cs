using System;
using System.IO;
using SBUtils;
using SBPKCS7;

namespace SBCMS
{
	/// <summary>
	/// The base of the CMS message classes: a PKCS#7 message (FMessage) and the content it
	/// carries or that goes beside it (FContent). Descendants check the loaded message in
	/// AfterLoad, write their parts into FMessage in BeforeSave and set up an empty message of
	/// their kind in Reset.
	/// </summary>
	public partial class TElCMSMessage : TSBDisposableBase
	{
		protected internal TElPKCS7Message FMessage;
		protected internal TElCMSContent FContent;
		protected internal bool FUseUndefSize;

		public TElCMSMessage()
		{
			FMessage = new TElPKCS7Message();
			FUseUndefSize = true;
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed && Disposing)
			{
				if (FContent != null)
					FContent.Dispose();
				FContent = null;
				if (FMessage != null)
					FMessage.Dispose();
				FMessage = null;
			}
			base.Dispose(Disposing);
		}

		protected internal virtual void AfterLoad()
		{
		}

		protected internal virtual void BeforeSave()
		{
		}

		/// <summary>
		/// Empties the message and its content.
		/// </summary>
		protected internal virtual void Reset()
		{
			FMessage.Reset();
			if (FContent != null)
				FContent.Dispose();
			FContent = null;
		}

		/// <summary>
		/// Starts a new message over Count bytes of Buffer from StartIndex (the content is read
		/// from the buffer when the message is saved, so it must stay unchanged until then).
		/// </summary>
		public void CreateNew(byte[] Buffer, int StartIndex, int Count)
		{
			Reset();
			FContent = new TElCMSContent();
			FContent.Init(Buffer, StartIndex, Count);
		}

		/// <summary>
		/// Starts a new message over Size bytes of Stream from Offset (Size 0: to the end).
		/// </summary>
		public void CreateNew(Stream Stream, long Offset, long Size)
		{
			Reset();
			if (Size == 0)
				Size = Stream.Length - Offset;
			FContent = new TElCMSContent();
			FContent.Init(Stream, Offset, Size);
		}

		/// <summary>
		/// Loads the message from Stream (from Offset, Size bytes; Size 0: to the end). A detached
		/// message takes its content from DataStream (the whole stream).
		/// </summary>
		public void Open(Stream Stream, Stream DataStream, long Offset, long Size)
		{
			SBUtils.__Global.CheckLicenseKey();
			OpenChecked(Stream, DataStream, Offset, Size);
		}

		/// <summary>What Open does once the licence is checked (the PKCS#7 load's check).</summary>
		internal void OpenChecked(Stream Stream, Stream DataStream, long Offset, long Size)
		{
			Reset();
			if (Size == 0)
				Size = Stream.Length - Offset;
			Stream.Position = Offset;
			int res = FMessage.LoadFromStreamChecked(Stream, (int)Size);
			if (res != 0)
				throw new EElCMSError(res, "Failed to load the CMS message, error " + res.ToString());
			if (DataStream != null)
			{
				FContent = new TElCMSContent();
				FContent.Init(DataStream, 0, DataStream.Length);
			}
			AfterLoad();
		}

		public void Open(byte[] Buffer, byte[] Data)
		{
			MemoryStream ms = new MemoryStream(Buffer ?? new byte[0], false);
			MemoryStream ds = Data != null ? new MemoryStream(Data, false) : null;
			Open(ms, ds, 0, 0);
		}

		/// <summary>
		/// Writes the message (in its current state) to Stream.
		/// </summary>
		public void Save(Stream Stream)
		{
			BeforeSave();
			FMessage.UseUndefSize = FUseUndefSize;
			FMessage.SaveToStream(Stream);
		}

		public byte[] SaveToBuffer()
		{
			MemoryStream ms = new MemoryStream();
			Save(ms);
			return ms.ToArray();
		}

		public TElCMSContent Content
		{
			get
			{
				if (FContent == null)
					FContent = new TElCMSContent();
				return FContent;
			}
		}

		public bool UseUndefSize
		{
			get { return FUseUndefSize; }
			set { FUseUndefSize = value; }
		}

		public TElPKCS7Message Message
		{
			get { return FMessage; }
		}
	}
}
