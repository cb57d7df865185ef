using System;
using System.IO;
using SBSymmetricCrypto;

namespace SBEncStream
{
	/// <summary>
	/// Takes data encrypted in CTR mode from the keystream position Offset and writes it
	/// decrypted to DestStream (at most Count bytes when Count is above 0). With HashAlgorithm set
	/// it hashes the encrypted data it takes; FinalizeOutput ends the hash into HashResult and
	/// finalizes a destination of this library's kinds.
	/// </summary>
	public class TElChunkedDecryptingStream : Stream
	{
		protected Stream FDestStream;
		protected bool FOwnDest;
		protected TElCTRKeystream FKeystream;
		protected long FOffset;
		protected long FCount;
		protected long FDone;
		protected int FHashAlgorithm;
		protected SBHashFunction.TElHashFunction FHash;
		protected byte[] FHashResult = new byte[0];
		protected bool FFinalized;

		public TElChunkedDecryptingStream(Stream DestStream, int Algorithm, TSBSymmetricCryptoMode Mode, byte[] Key, byte[] IV, long Offset, long Count, SBUtils.TSBProgressEvent OnProgress, bool OwnDest)
		{
			if (Mode != TSBSymmetricCryptoMode.cmCTR)
				throw new EElSymmetricCryptoError("Unsupported cipher mode");
			FDestStream = DestStream;
			FOwnDest = OwnDest;
			FKeystream = new TElCTRKeystream(Algorithm, Key, IV);
			FOffset = Offset;
			FCount = Count;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			if (FCount > 0)
				Count = (int)Math.Max(0, Math.Min(Count, FCount - FDone));
			if (Count <= 0)
				return;
			byte[] Data = new byte[Count];
			Array.Copy(Buffer, Offset, Data, 0, Count);
			if (FHashAlgorithm != 0)
			{
				if (FHash == null)
					FHash = new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
				FHash.Update(Data, 0, Count);
			}
			FKeystream.Apply(Data, 0, Count, FOffset + FDone);
			FDone += Count;
			FDestStream.Write(Data, 0, Count);
		}

		/// <summary>Ends the data: the hash is finished and nothing more is taken.</summary>
		public void FinalizeOutput()
		{
			if (FFinalized)
				return;
			FFinalized = true;
			if (FHashAlgorithm != 0)
				FHashResult = (FHash ?? new SBHashFunction.TElHashFunction(FHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null)).Finish();
			FDestStream.Flush();
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			throw new NotSupportedException();
		}

		public override bool CanRead { get { return false; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return true; } }

		public override long Length { get { return FDone; } }

		public override long Position { get { return FDone; } set { throw new NotSupportedException(); } }

		public override void Flush()
		{
			FDestStream.Flush();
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
			if (Disposing && FOwnDest && FDestStream != null)
				FDestStream.Dispose();
			FDestStream = null;
			base.Dispose(Disposing);
		}

		public Stream DestStream { get { return FDestStream; } }

		public int HashAlgorithm { get { return FHashAlgorithm; } set { FHashAlgorithm = value; } }

		public byte[] HashResult { get { return FHashResult; } }
	}
}
