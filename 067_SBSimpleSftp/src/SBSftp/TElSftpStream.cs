/*
 * Presents a remote SFTP file as a System.IO.Stream by holding its handle, a local position and a
 * cached size, and passing reads, writes, size queries and close to the owning client's
 * synchronous calls. Each remote call saves the client's SynchronousMode, forces it to true and
 * restores it in a finally block. Writes mark the cached size stale, so the next Length or End
 * seek asks the server for attributes, which arrive through the OnFileAttributes event. Close and
 * Dispose both go through Cleanup, which releases the handle only once.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SBUtils;

using SBSftpCommon;


namespace SBSftp
{
	public class TElSftpStream : System.IO.Stream
	{
		private TElSftpClient FOwner;
		private byte[] FHandle;
		private TElSftpFileAttributes FAttributes;
		private long FPosition;
		private long FSize;
		/// <summary>
		/// When true, FSize is stale and must be refetched from the server; it starts true so the
		/// first size query always asks.
		/// </summary>
		private bool FModified;
		protected internal bool FClosed;
		
		/// <summary>
		/// Subscribed only while GetFileSize waits for the attributes reply; it copies the reply
		/// into FAttributes, which GetFileSize then reads.
		/// </summary>
		private void HandleAttributes(object Sender, TElSftpFileAttributes Attributes)
		{
			Attributes.CopyTo(FAttributes);
		}

		private long GetFileSize()
		{
			bool Save;
			if (!FModified)
			{
				return FSize;
			}
			else
			{
				Save = FOwner.SynchronousMode;
				FOwner.SynchronousMode = true;
				FOwner.OnFileAttributes += HandleAttributes;
				try
				{
					FOwner.RequestAttributesSync(FHandle);
				}
				catch (EElSFTPError)
				{
					// SFTP errors surface as a bare IOException without the server's message.
					throw new System.IO.IOException();
				}
				catch (Exception)
				{
					throw;
				}
				finally
				{
					FOwner.SynchronousMode = Save;
					FOwner.OnFileAttributes -= HandleAttributes;
				}
				FSize = FAttributes.Size;
				FModified = false;
				return FSize;
			}
		}

		/// <summary>
		/// Only grows the file, by writing zero bytes from the end in 1 MiB chunks. Growing by
		/// 2,621,440 bytes gives two full writes plus a 524,288-byte write, and the position is
		/// left at the new end.
		/// </summary>
		private void SetFileSize(long NewSize)
		{
			long Loops, LeftOver;
			byte[] B;
			long Size = GetFileSize();
			if (NewSize == Size)
				return;
			else
			{
				if (NewSize < Size)
					throw new NotSupportedException("New file size must be greater or equal than its current size");
				else
				{
					B = new byte[1*1024*1024];
					Loops = (NewSize - Size) / 1024/1024;
					LeftOver = (NewSize - Size) % (1024*1024);
					Seek(0, System.IO.SeekOrigin.End);
					for (; Loops > 0; Loops--)
					{
						Write(B, 0, 1024*1024);
					}
					if (LeftOver > 0)
						Write(B, 0, (int)LeftOver);
				}
			}
		}

		private void Cleanup()
		{
			bool Save;
			if (FClosed)
				return;
			// Set before the close request, so a second call or a throwing close never closes the
			// handle again.
			FClosed = true;
			Save = FOwner.SynchronousMode;
			FOwner.SynchronousMode = true;
			try
			{
				try
				{
					FOwner.CloseHandleSync(FHandle);
				}
				catch (Exception E)
				{
					// The error is rethrown only when DefaultExceptionHandler returns true;
					// otherwise cleanup continues and frees the attributes.
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
				}
				object t = FAttributes;
				SBUtils.__Global.FreeAndNil(ref t);
				FAttributes = (TElSftpFileAttributes) t;
			}
			finally
			{
				FOwner.SynchronousMode = Save;
			}
		}

		protected internal TElSftpStream(TElSftpClient AOwner, string Filename, int Modes)
		{
			FClosed = false;
			if (Filename == null)
			{
				throw new System.ArgumentNullException();
			}
			else
			{
				
				if (Filename.Length == 0)
				{
					throw new System.ArgumentException();
				}
				else
				{
					
					FAttributes = new TElSftpFileAttributes();
					FOwner = AOwner;
					FPosition = 0;
					FSize = 0;
					FModified = true;
					bool Save = FOwner.SynchronousMode;
					FOwner.SynchronousMode = true;
					try
					{
						FHandle = FOwner.OpenFileSync(Filename, Modes, null);
					}
					catch (EElSFTPError E)
					{
						// Any SFTP error while opening is reported as FileNotFoundException
						// carrying the server message.
						throw new System.IO.FileNotFoundException(E.Message);
					}
					catch (Exception)
					{
						throw;
					}
					finally
					{
						FOwner.SynchronousMode = Save;
					}
				}
			}
		}

		protected override void Dispose(bool Disposing)
		{
			Destroy();
			base.Dispose(Disposing);
		}

		public virtual void Destroy()
		{
			Cleanup();
		}

		public override bool CanRead
		{
			get
			{
				return !FClosed;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return !FClosed;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return !FClosed;
			}
		}

		public override long Length
		{
			get
			{
				return GetFileSize();
			}
		}

		public override long Position
		{
			get
			{
				return FPosition;
			}
			set
			{
				// No range check, so later reads and writes use whatever value is set here.
				FPosition = value;
			}
		}

		public override void Flush()
		{	
			// Method intentionally left empty.
		}

		public override void Close()
		{
			try
			{
				Cleanup();
			}
			finally
			{
				FClosed = true;
			}
		}

		public override void SetLength(long Value)
		{
			SetFileSize(Value);
		}

		public override long Seek(long Offset, System.IO.SeekOrigin Origin)
		{
			switch (Origin)
			{
				case System.IO.SeekOrigin.Begin:
					FPosition = Offset;
					break;
				case System.IO.SeekOrigin.Current:
					FPosition += Offset;
					break;
				case System.IO.SeekOrigin.End:
					// With a file size of 100 and Offset -10, the position becomes 90.
					FPosition = GetFileSize() + Offset;
					break;
			}
			return FPosition;
		}

		public override int Read(byte[] Buffer, int Offset, int Count)
		{
			bool Save = FOwner.SynchronousMode;
			FOwner.SynchronousMode = true;
			int Result;
			try
			{
				try
				{
					// ReadSync returns the number of bytes actually read, and only that amount
					// advances the position.
					Result = FOwner.ReadSync(FHandle, FPosition, Buffer, Offset, Count);
					FPosition += Result;
				}
				catch (EElSFTPError)
				{
					throw new System.IO.IOException();
				}
				catch (System.Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					// Swallowed errors report 0 bytes, which Stream callers take as end of file.
					Result = 0;
				}
			}
			finally
			{
				FOwner.SynchronousMode = Save;
			}
			return Result;
		}

		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			bool Save = FOwner.SynchronousMode;
			FOwner.SynchronousMode = true;
			try
			{
				try
				{
					FOwner.WriteSync(FHandle, FPosition, Buffer, Offset, Count);
					// The position advances by the full requested Count.
					FPosition += Count;
				}
				catch (EElSFTPError)
				{
					throw new System.IO.IOException();
				}
			}
			finally
			{
				FOwner.SynchronousMode = Save;
				// Set in finally, even on failure, so the next size query goes back to the server.
				FModified = true;
			}
		}

		public byte[] Handle
		{
			get
			{
				return FHandle;
			}
		}

	}

}
