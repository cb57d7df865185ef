/*
 * Lets several streams write to separate ranges of one base stream at once. The constructor grows
 * the base stream by Size past its current length, and every part addresses offsets after that
 * original length. Parts stay in FAcquiredParts until released or until this object is freed. Each
 * part also takes FCS around its seek and read or write, since all parts share the base stream's
 * position.
 */
using System;
using System.Collections;
using SBSharedResource;
using SBUtils;

namespace SBSimpleFTPS
{
	public class TElMultipartStreamAccess : TSBDisposableBase
	{
		protected internal ArrayList FAcquiredParts;
		protected internal TElSharedResource FCS;
		protected internal System.IO.Stream FBaseStream;
		protected internal long FSize;
		protected internal long FOrigSize;

		protected internal void ReleaseAllParts()
		{
			FCS.WaitToWrite();
			try
			{
				// Frees parts that were never released, such as those of failed chunks or the
				// unthreaded first chunk.
				for (int i = 0; i <= FAcquiredParts.Count - 1; i++)
				{
					object Part = FAcquiredParts[i];
					FAcquiredParts[i] = null;
					SBUtils.__Global.FreeAndNil(ref Part);
				}
				FAcquiredParts.Clear();
			}
			finally
			{
				FCS.Done();
			}
		}

		public TElMultipartStreamAccess(System.IO.Stream Stream, long Size) : base()
		{
			FAcquiredParts = new ArrayList();
			FCS = new TElSharedResource();
			FBaseStream = Stream;
			FSize = Size;
			FOrigSize = FBaseStream.Length;

			FBaseStream.SetLength(FOrigSize + Size);
		}

		public override void Destroy()
		{
			ReleaseAllParts();
			object AcquiredParts = FAcquiredParts;
			SBUtils.__Global.FreeAndNil(ref AcquiredParts);
			FAcquiredParts = null;
			object CS = FCS;
			SBUtils.__Global.FreeAndNil(ref CS);
			FCS = null;
			FBaseStream = null;
			base.Destroy();
		}

		public System.IO.Stream AcquirePart(long StartPos, long Size)
		{
			System.IO.Stream Result;

			FCS.WaitToWrite();
			try
			{
				Result = new TElMultipartStreamPart(this, FBaseStream, FOrigSize, StartPos, Size);
				FAcquiredParts.Add(Result);
			}
			finally
			{
				FCS.Done();
			}
			return Result;
		}

		public void ReleasePart(System.IO.Stream Stream)
		{			
			FCS.WaitToWrite();
			try
			{
				// A stream that is not in the list is ignored, so a second release of the same
				// part does nothing.
				int Idx = FAcquiredParts.IndexOf(Stream);
				if (Idx >= 0)
				{
					FAcquiredParts.RemoveAt(Idx);
					object Part = Stream;
					SBUtils.__Global.FreeAndNil(ref Part);
				}
			}
			finally
			{
				FCS.Done();
			}
		}
	} /* TElMultipartStreamAccess */
}
