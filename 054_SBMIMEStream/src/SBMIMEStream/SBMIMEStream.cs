/*
 * Defines an exception type for stream errors and an abstract Stream base class.
 * TElCustomMIMEStream routes the .NET Stream members to its own virtual hooks: Length and
 * SetLength go through Size to GetSize and SetSize, Write goes to WriteEx, and Seek with
 * SeekOrigin becomes a Seek taking TSeekOrigin. Most hooks here do nothing or return zero, so a
 * subclass must override Seek, Read, WriteEx and Position for the stream to carry data. CopyFrom
 * and _CopyTo move data in buffered chunks between this stream and another, measuring progress by
 * how far Position moves after each write.
 */
using System;
using System.IO;

namespace SBMIMEStream
{
	public class Unit : __Global
	{
		public Unit()
		{
		}
	}
	/// <summary>
	/// Each constructor only forwards its error code, optional supplementary code, message or
	/// format string and format arguments to ESecureBlackboxError, so this type adds only a
	/// distinct type to catch.
	/// </summary>
	public class ElStreamException : SBUtils.ESecureBlackboxError
	{
		public ElStreamException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		public ElStreamException(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		public ElStreamException(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
		{
		}
		public ElStreamException(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}
		public ElStreamException(int AErrorCode, string AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException)
		{
		}
		public ElStreamException(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}
		public ElStreamException(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}
		public ElStreamException(string AMessage) : base(AMessage)
		{
		}
	}
	//***************************************************************************
	public abstract class TElCustomMIMEStream : Stream
	{
		/// <summary>
		/// Describes the stream class at run time: one shared instance, created in the static
		/// constructor, is returned by Instance and by GetMetaClass.
		/// </summary>
		public class MetaClass
		{
			internal static readonly TElCustomMIMEStream.MetaClass fInstance;
			static MetaClass()
			{
				fInstance = new TElCustomMIMEStream.MetaClass();
			}
			public MetaClass()
			{
			}
			public static TElCustomMIMEStream.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			public virtual Type ActualType
			{
				get
				{
					return typeof(TElCustomMIMEStream);
				}
			}
			/// <summary>
			/// Throws because the described class is abstract and cannot be created through the
			/// metaclass.
			/// </summary>
			public virtual object @new()
			{
				throw new Exception("abstract method");
			}
		}
		/// <summary>
		/// Unless overridden, the capacity equals the current size.
		/// </summary>
		protected internal virtual long GetCapacity()
		{
			return Size;
		}
		protected internal virtual void SetCapacity(long NewCapacity)
		{
		}
		/// <summary>
		/// Finds the size by seeking to the end and taking the returned offset, then seeks back to
		/// the saved position so the caller's position is unchanged; it relies on the overridable
		/// Seek returning real offsets.
		/// </summary>
		protected internal virtual long GetSize()
		{
			long p, Result;
			p = Seek(0L, TSeekOrigin.soCurrent);
			Result = Seek(0L, TSeekOrigin.soEnd);
			Seek(p, TSeekOrigin.soBeginning);
			return Result;
		}
		protected internal virtual void SetSize(long NewSize)
		{
		}
		/// <summary>
		/// Destroy runs before the base Dispose, so a subclass's cleanup happens first.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			Destroy();
			base.Dispose(Disposing);
		}
		public TElCustomMIMEStream()
		{
		}
		public virtual void Destroy()
		{
		}
		/// <summary>
		/// Reads a single byte through the three-argument Read; when nothing is read, Buffer keeps
		/// its earlier value and the result is 0, so callers must check the count.
		/// </summary>
		public int Read(ref byte Buffer)
		{
			int Result;
			byte[] B = new byte[1];
			Result = Read(B, 0, 1);
			if (Result > 0)
			{
				Buffer = B[0];
			}
			return Result;
		}
		public virtual int WriteEx(byte[] Buffer, int Offset, int Count)
		{
			int Result = 0;
			return Result;
		}
		public virtual long Seek(long Offset, TSeekOrigin Origin)
		{
			long Result = 0;
			return Result;
		}
		/// <summary>
		/// Maps SeekOrigin to TSeekOrigin; Begin and any value not listed both become soBeginning.
		/// </summary>
		public override long Seek(long Offset, SeekOrigin Origin)
		{
			long Result;
			TSeekOrigin _Origin;
			switch (Origin)
			{
				case SeekOrigin.Current:_Origin = TSeekOrigin.soCurrent;
					break;
				case SeekOrigin.End:_Origin = TSeekOrigin.soEnd;
					break;
				default:_Origin = TSeekOrigin.soBeginning;
					break;
			}
			Result = Seek(Offset, _Origin);
			return Result;
		}
		public override void Flush()
		{
		}
		public override bool CanRead
		{
			get
			{
				bool Result;
				// Readable only while the stream is non-empty and the position has not reached the
				// end, e.g. Size 10 with Position 10 gives false.
				Result = Size > 0L && Position < Size;
				return Result;
			}
		}
		public override bool CanSeek
		{
			get
			{
				bool Result;
				// An empty stream reports itself as not seekable.
				Result = Size > 0L;
				return Result;
			}
		}
		public override bool CanWrite
		{
			get
			{
				bool Result;
				Result = true;
				return Result;
			}
		}
		public long Size
		{
			get
			{
				long Result;
				Result = GetSize();
				return Result;
			}
			set
			{
				SetSize(value);
			}
		}
		public override long Length
		{
			get
			{
				long Result;
				Result = Size;
				return Result;
			}
		}
		public override long Position
		{
			get
			{
				long Result;
				Result = 0;
				return Result;
			}
			set
			{
			}
		}
		public override void SetLength(long Value)
		{
			// Goes through the Size setter to SetSize, which does nothing unless a subclass
			// overrides it.
			Size = Value;
		}
		public long Capacity
		{
			get
			{
				long Result;
				Result = GetCapacity();
				return Result;
			}
			set
			{
				SetCapacity(value);
			}
		}
		/// <summary>
		/// The count returned by WriteEx is dropped, since Stream.Write returns nothing.
		/// </summary>
		public override void Write(byte[] Buffer, int Offset, int Count)
		{
			WriteEx(Buffer, Offset, Count);
		}
		/// <summary>
		/// Copies from SrcStream into this stream and returns the bytes written. A negative Count
		/// copies nothing; zero means copy everything, and rewinds the source to its start first.
		/// </summary>
		public virtual long CopyFrom(Stream SrcStream, long Count = 0L)
		{
			long Result;
			byte[] buf = null;
			long part;
			long srcium, chunk, toSave, savedCount;
			if (Count < 0)
			{
				Result = 0;
				return Result;
			}
			if (Count == 0)
			{
				Count = long.MaxValue;
				SrcStream.Position = 0;
			}
			Result = 0;
			srcium = SrcStream.Length;
			part = SrcStream.Position;
			// The buffer holds the rest of the source in one piece when its length is known, e.g.
			// length 100000 at position 40000 gives a 60000-byte buffer; an unknown or empty
			// length, or a position at or past the end, falls back to 32768.
			if (srcium > 0)
			{
				chunk = srcium - part;
				if (chunk <= 0)
				{
					chunk = 32768;
				}
			}
			else
			{
				chunk = 32768;
			}
			SBUtils.__Global.SetLength(ref buf, (int) chunk);
			while (true)
			{
				if (Result >= Count)
				{
					break;
				}
				toSave = Count - Result;
				if (toSave > chunk)
				{
					toSave = chunk;
				}
				// Each pass reads at most the smaller of the bytes still wanted and the buffer
				// size; a read that returns zero ends the copy.
				toSave = SrcStream.Read(buf, 0, (int) toSave);
				if (toSave > 0)
				{
					savedCount = 0;
					part = 0;
					// Writes may be partial, so the rest of the buffer is written again until all
					// of it is stored; bytes written are measured as the change in this stream's
					// Position, and a write that does not move it stops both loops.
					while (true)
					{
						if (savedCount >= toSave)
						{
							break;
						}
						part = Position;
						Write(buf, (int) savedCount, (int) (toSave - savedCount));
						part = Position - part;
						if (part > 0)
						{
							savedCount += part;
							Result += part;
						}
						else
						{
							break;
						}
					}
					if (part == 0)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
			SBUtils.__Global.ReleaseArray(ref buf);
			return Result;
		}
		/// <summary>
		/// Mirrors CopyFrom with the roles swapped: it reads from this stream and writes to
		/// DestStream, counting progress by DestStream.Position. A Count of zero rewinds this
		/// stream and copies to its end.
		/// </summary>
		public virtual long _CopyTo(Stream DestStream, long Count = 0L)
		{
			long Result;
			byte[] buf = null;
			long part;
			long srcium, chunk, toSave, savedCount;
			if (Count < 0)
			{
				Result = 0;
				return Result;
			}
			if (Count == 0)
			{
				Count = long.MaxValue;
				Position = 0;
			}
			Result = 0;
			srcium = Size;
			part = Position;
			if (srcium > 0)
			{
				chunk = srcium - part;
				if (chunk <= 0)
				{
					chunk = 32768;
				}
			}
			else
			{
				chunk = 32768;
			}
			SBUtils.__Global.SetLength(ref buf, (int) chunk);
			while (true)
			{
				if (Result >= Count)
				{
					break;
				}
				toSave = Count - Result;
				if (toSave > chunk)
				{
					toSave = chunk;
				}
				toSave = Read(buf, 0, (int) toSave);
				if (toSave > 0)
				{
					savedCount = 0;
					part = 0;
					while (true)
					{
						if (savedCount >= toSave)
						{
							break;
						}
						part = DestStream.Position;
						DestStream.Write(buf, (int) savedCount, (int) (toSave - savedCount));
						part = DestStream.Position - part;
						if (part > 0)
						{
							savedCount += part;
							Result += part;
						}
						else
						{
							break;
						}
					}
					if (part == 0)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
			// Releases the scratch buffer once the copy loop has ended.
			SBUtils.__Global.ReleaseArray(ref buf);
			return Result;
		}
		public virtual TElCustomMIMEStream.MetaClass GetMetaClass()
		{
			return TElCustomMIMEStream.MetaClass.fInstance;
		}
		public virtual void Squeeze()
		{
		}
		public virtual void Reserve(int Count)
		{
		}
	}
}
