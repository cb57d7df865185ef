using System;
using System.IO;
using SBSymmetricCrypto;

namespace SBEncStream
{
	/// <summary>
	/// Reads its source (Count bytes, or to its end when Count is 0 or -1) and gives it out
	/// encrypted in CTR mode from the keystream position Offset. With HashAlgorithm set it hashes
	/// what it gives out; once the source is done HashResult holds the digest and
	/// OnHashResultAvailable fires.
	/// </summary>
	public class TElChunkedEncryptingStream : Stream
	{
		protected Stream FSourceStream;
		protected bool FOwnSource;
		protected TElCTRKeystream FKeystream;
		protected long FOffset;
		protected long FCount;
		protected long FDone;
		protected int FHashAlgorithm;
		protected SBHashFunction.TElHashFunction FHash;
		protected byte[] FHashResult = new byte[0];
		protected bool FFinished;
		protected SBUtils.TNotifyEvent FOnHashResultAvailable;

		public TElChunkedEncryptingStream(Stream SourceStream, int Algorithm, TSBSymmetricCryptoMode Mode, byte[] Key, byte[] IV, long Offset, long Count, SBUtils.TSBProgressEvent OnProgress, bool OwnSource)
		{
			if (Mode != TSBSymmetricCryptoMode.cmCTR)
				throw new EElSymmetricCryptoError("Unsupported cipher mode");
			FSourceStream = SourceStream;
			FOwnSource = OwnSource;
			FKeystream = new TElCTRKeystream(Algorithm, Key, IV);
			FOffset = Offset;
			FCount = Count;
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			if (FCount > 0)
				Count = (int)Math.Min(Count, FCount - FDone);
			int N = Count > 0 ? FSourceStream.Read(Buffer, Offset, Count) : 0;
			if (N > 0)
			{
				FKeystream.Apply(Buffer, Offset, N, FOffset + FDone);
				FDone += N;
				if (FHashAlgorithm != 0)
				{
					if (FHash == null)
						FHash = new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
					FHash.Update(Buffer, Offset, N);
				}
			}
			else if (!FFinished)
			{
				FFinished = true;
				if (FHashAlgorithm != 0)
				{
					FHashResult = (FHash ?? new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null)).Finish();
					if (FOnHashResultAvailable != null)
						FOnHashResultAvailable(this);
				}
			}
			return N;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return false; } }

		public override long Length { get { return FCount > 0 ? FCount : FSourceStream.Length; } }

		public override long Position { get { return FDone; } set { throw new NotSupportedException(); } }

		public override void Flush()
		{
		}

		public override long Seek(long Offset, SeekOrigin Origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long Value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing && FOwnSource && FSourceStream != null)
				FSourceStream.Dispose();
			FSourceStream = null;
			base.Dispose(Disposing);
		}

		public Stream SourceStream { get { return FSourceStream; } }

		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }

		public byte[] HashResult { get { return FHashResult; } }

		public event SBUtils.TNotifyEvent OnHashResultAvailable { add { FOnHashResultAvailable += value; } remove { FOnHashResultAvailable -= value; } }
	}
}
