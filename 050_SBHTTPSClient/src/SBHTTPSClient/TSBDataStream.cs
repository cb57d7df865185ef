/*
 * Wraps a stream together with the position it had when wrapped, and releases that stream on
 * Dispose only when FreeOnSent is set.
 */
using System;
using System.IO;
using SBUtils;
using System.Runtime.InteropServices;


namespace SBHTTPSClient
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TSBDataStream : IDisposable
	{
		protected long FStart;
		protected Stream FStream;
		protected bool FFreeOnSent;

		public TSBDataStream(Stream LStream, bool LFreeOnSent)
			: base()
		{
			FStream = LStream;
			// Start is captured once here, so replacing Stream later leaves it pointing into the
			// first stream.
			FStart = LStream.Position;
			FFreeOnSent = LFreeOnSent;
		}

		public virtual void Dispose()
		{
			// FStream is reassigned from whatever reference FreeAndNil leaves behind.
			if (FFreeOnSent) { object streamObj = FStream; SBUtils.__Global.FreeAndNil(ref streamObj); FStream = streamObj as Stream; }
		}


		public long Start
		{
			get { return FStart; }
		}

		public Stream Stream
		{
			get { return FStream; }
			set { FStream = value; }
		}

		public bool FreeOnSent
		{
			get { return FFreeOnSent; }
			set { FFreeOnSent = value; }
		}
	}


}
