/*
 * Exposes the encryption of a source stream as a pull-only stream: each Read first serves
 * ciphertext spooled by earlier calls, then pulls up to 32 KB of plaintext at a time, encrypts it
 * with PKCS5 padding, copies out what fits and spools the rest. When the source runs dry the
 * cipher is finalized once and that output is served the same way. Length is predicted up front,
 * Position counts bytes handed out, and writing or resizing does nothing.
 */
using System;
using System.IO;
using SBSymmetricCrypto;

namespace SBMessages
{
	internal class TElChunkedEncryptingStream : Stream, IDisposable
	{
		private Stream FSourceStream;
		private TElSymmetricCrypto FCrypto;
		private TElSymmetricKeyMaterial FKeyMaterial;
		private long FRead;
		private long FWritten;
		private byte[] FSpool;
		private long FTotalIn;
		private long FTotalOut;
		private bool FFinalized;
		protected internal SBUtils.TSBProgressEvent FOnProgress;
		protected internal bool FDisposed;

		/// <summary>
		/// Copies up to Size bytes from the front of the spool and shifts the rest down, so a
		/// 10-byte spool read with Size 4 returns 4 and keeps 6.
		/// </summary>
		private int ReadFromSpool(byte[] Buffer, int StartIndex, int Size)
		{
			int count = (int)SBUtils.__Global.Min((long)Size, (long)SBUtils.__Global.GetLength(FSpool));
			SBUtils.__Global.Move(FSpool, 0, Buffer, StartIndex, count);
			SBUtils.__Global.Move(FSpool, count, FSpool, 0, SBUtils.__Global.GetLength(FSpool) - count);
			SBUtils.__Global.SetLength(ref FSpool, SBUtils.__Global.GetLength(FSpool) - count);
			return count;
		}

		private void WriteToSpool(byte[] Buffer, int StartIndex, int Size)
		{
			int oldLength = SBUtils.__Global.GetLength(FSpool);
			SBUtils.__Global.SetLength(ref FSpool, oldLength + Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FSpool, oldLength, Size);
		}

		protected internal new void Dispose()
		{
			if (!FDisposed)
			{
				object obj;
				if (FCrypto != null)
				{
					obj = FCrypto;
					SBUtils.__Global.FreeAndNil(ref obj);
					FCrypto = obj as TElSymmetricCrypto;
				}
				if (FKeyMaterial != null)
				{
					obj = FKeyMaterial;
					SBUtils.__Global.FreeAndNil(ref obj);
					FKeyMaterial = obj as TElSymmetricKeyMaterial;
				}
				FDisposed = true;
			}
		}

		/// <summary>
		/// Routes IDisposable calls, such as a using block, to the Dispose above, which frees the
		/// cipher and key material once.
		/// </summary>
		void IDisposable.Dispose()
		{
			this.Dispose();
		}

		public TElChunkedEncryptingStream(Stream SourceStream, int Algorithm, byte[] Key, byte[] IV, int Count = 0)
		{
			TElSymmetricCryptoFactory cryptoFactory = new TElSymmetricCryptoFactory();
			try
			{
				TSBSymmetricCryptoMode mode;
				// Algorithm 28673 gets the default mode; every other ID asks the factory for CBC.
				if (Algorithm != 28673)
					mode = TSBSymmetricCryptoMode.cmCBC;
				else
					mode = TSBSymmetricCryptoMode.cmDefault;
				FCrypto = cryptoFactory.CreateInstance(Algorithm, mode);
			}
			finally
			{
				object factoryObj = cryptoFactory;
				SBUtils.__Global.FreeAndNil(ref factoryObj);
				cryptoFactory = factoryObj as TElSymmetricCryptoFactory;
			}
			if (FCrypto != null)
			{
				FKeyMaterial = new TElSymmetricKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null);
				FKeyMaterial.Key = Key;
				FKeyMaterial.IV = IV;
				FCrypto.KeyMaterial = FKeyMaterial;
				FCrypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;
			}
			else
				throw new EElMessageException(string.Format("Unsupported algorithm: {0}", Algorithm));

			FCrypto.InitializeEncryption();

			FSourceStream = SourceStream;
			FRead = 0;
			FWritten = 0;
			SBUtils.__Global.SetLength(ref FSpool, 0);
			// Count 0 means everything from the source's current position to its end; otherwise
			// Count is capped at what remains.
			if (Count == 0)
				FTotalIn = SourceStream.Length - SourceStream.Position;
			else
				FTotalIn = SBUtils.__Global.Min((long)Count, SourceStream.Length - SourceStream.Position);
			// Rounds up to the next whole block, adding a full block when already aligned: 20
			// bytes with a 16-byte block give (1+1)*16 = 32, and 32 bytes give 48.
			if ((FCrypto.BlockSize != 1) && (FCrypto.BlockSize != 0))
				FTotalOut = (FTotalIn / FCrypto.BlockSize + 1L) * FCrypto.BlockSize;
			else
				FTotalOut = FTotalIn;
			FFinalized = false;

			FDisposed = false;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return FTotalOut; }
		}

		public override long Position
		{
			get { return FWritten; }
			set { }
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Only End+0 and Current+0 are answered, with Length and Position; any other request
		/// returns 0 without moving.
		/// </summary>
		public override long Seek(long Offset, SeekOrigin Origin)
		{
			if ((Origin == SeekOrigin.End) && (Offset == 0))
				return FTotalOut;
			else if ((Origin == SeekOrigin.Current) && (Offset == 0))
				return FWritten;
			else
				return 0;
		}

		public override void SetLength(long Value)
		{
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			byte[] s = new byte[32768];
			byte[] buf = null;
			int i, j, w, len;
			bool cancel;
			int result = 0;
			w = Count;
			j = Offset;
			i = ReadFromSpool(Buffer, j, w);
			j += i;
			w -= i;
			FWritten += i;
			result += i;
			// Loops until Count bytes are delivered or the cipher is finalized with an empty
			// spool; progress is reported after each source read, and a set cancel flag throws.
			while (w > 0)
			{
				// read from stream and encrypt
				i = FSourceStream.Read(s, 0, (int)SBUtils.__Global.Min((long)s.Length, FTotalIn - FRead));
				FRead += i;
				cancel = false;
				if (FOnProgress != null)
					FOnProgress(this, FTotalIn, FRead, ref cancel);
				if (cancel)
					throw new EElMessageException("Cancelled by user");

				if (i > 0)
				{
					len = 0;
					// Takes len from a first call with an empty buffer, sizes buf to it (one block
					// when it comes back 0), then repeats the call with the sized buffer.
					FCrypto.EncryptUpdate(s, 0, i, ref buf, 0, ref len);
					if (len == 0) len = FCrypto.BlockSize;
					SBUtils.__Global.SetLength(ref buf, len);
					FCrypto.EncryptUpdate(s, 0, i, ref buf, 0, ref len);
				}
				else if (!FFinalized)
				{
					len = FCrypto.BlockSize;
					SBUtils.__Global.SetLength(ref buf, len);
					FCrypto.FinalizeEncryption(ref buf, 0, ref len);
					FFinalized = true;
				}
				else
					len = 0;

				i = (int)SBUtils.__Global.Min((long)len, (long)w);
				SBUtils.__Global.Move(buf, 0, Buffer, j, i);
				j += i;

				FWritten += i;
				result += i;
				w -= i;
				if (len > i)
					WriteToSpool(buf, i, len - i);

				if (FFinalized && (SBUtils.__Global.GetLength(FSpool) == 0))
					break;
			}
			return result;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
		}

		public event SBUtils.TSBProgressEvent OnProgress
		{
			add
			{
				FOnProgress = Delegate.Combine(FOnProgress, value) as SBUtils.TSBProgressEvent;
			}
			remove
			{
				FOnProgress = Delegate.Remove(FOnProgress, value) as SBUtils.TSBProgressEvent;
			}
		}
	}
}
