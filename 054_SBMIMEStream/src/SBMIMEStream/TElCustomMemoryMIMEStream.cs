/*
 * Growable in-memory byte stream used as the base of the byte, wide-string and plain memory
 * streams. fMemory holds the bytes, and its length is the capacity; fSize is the logical length
 * and fPosition the cursor, kept within 0..fSize by seeks and resizes. Reads, writes and the
 * 1-based byte and word accessors all act on this shared state. Load and save helpers copy between
 * it and a .NET Stream or file and restore the cursor afterwards, and nested metaclass singletons
 * serve as factories.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace SBMIMEStream
{
	///<summary>
	///Base for a memory stream class.
	///</summary>
	public class TElCustomMemoryMIMEStream : TElCustomMIMEStream
	{
		/// <summary>
		/// Logical length in bytes; it can be smaller than fMemory.Length.
		/// </summary>
		protected internal Int64 fSize;
		/// <summary>
		/// Current byte offset, 0-based, unlike the 1-based indexers.
		/// </summary>
		protected internal Int64 fPosition;
		/// <summary>
		/// Backing buffer; its length is what Capacity reports.
		/// </summary>
		protected internal Byte[] fMemory;
		/// <summary>
		/// Starts at 8192 and is kept at 1 or more by SetMemoryDelta.
		/// </summary>
		protected internal int fMemoryDelta;
		
		/// <summary>
		/// The result is clamped to 0..fSize, so seeking never grows the stream. soEnd adds the
		/// offset to the end, so Seek(-10, soEnd) on a 100-byte stream gives 90.
		/// </summary>
		protected internal Int64 internalSeek(Int64 Offset, TSeekOrigin Origin)
		{
			Int64 Result;

			switch(Origin)
			{
				case TSeekOrigin.soBeginning : Result = Offset; 
					break;
				
				case TSeekOrigin.soCurrent : Result = fPosition + Offset;
					break;

				// Covers soEnd and any other origin value.
				default : Result = fSize + Offset;
					break;
			}
			
			if (Result > fSize)
				Result = fSize; 
			else if (Result < 0)
				Result = 0;

			if (Result != fPosition)
				fPosition = Result;

			return fPosition;
		}

		/// <summary>
		/// The array is adopted as it stands: its whole length becomes the size and the position
		/// resets to 0, so assigning a 50-byte array gives size 50 and position 0.
		/// </summary>
		protected internal void _SetMemory(Byte[] Value)
		{
			fMemory = Value;
			fSize   = (fMemory != null ? fMemory.Length : 0);
			fPosition = 0;
		}

		protected internal void SetMemoryDelta(int Value)
		{
			// Zero or negative values fall back to 8192.
			if (Value < 1)
				Value = 8192;
			fMemoryDelta = Value;
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
		public Byte GetBytes(Int64 Index)
		{
			Byte Result;

			// 1-based: Index 1 reads fMemory[0] and Index fSize reads the last byte; out-of-range
			// gives 0, which looks the same as a stored zero byte.
			if ((Index > 0) && (Index <= fSize))
				Result = fMemory[Index - 1];
			else
				Result = 0;
			
			return Result;
		}


        [EditorBrowsable(EditorBrowsableState.Never)]
		public void SetBytes(Int64 Index, Byte Value)
		{
			// Out-of-range writes are dropped without error and never grow the stream.
			if ((Index > 0) && (Index <= fSize))
				fMemory[Index - 1] = Value;
		}


        [EditorBrowsable(EditorBrowsableState.Never)]
		public Byte GetChars(Int64 Index)
		{
			Byte Result;

			if ((Index > 0) && (Index <= fSize))
				Result = fMemory[Index - 1];
			else
				Result = 0;
			
			return Result;
		}


        [EditorBrowsable(EditorBrowsableState.Never)]
		public void SetChars(Int64 Index, Byte Value)
		{
			if ((Index > 0) && (Index <= fSize))
				fMemory[Index - 1] = Value;
		}


		/// <summary>
		/// The UTF-16 code unit at 1-based Index (little-endian), or 0 outside the data.
		/// </summary>
		public UInt16 GetWords(Int64 Index)
		{
			return (Index > 0) && (Index * 2 <= fSize) ? (UInt16)(fMemory[Index * 2 - 2] | (fMemory[Index * 2 - 1] << 8)) : (UInt16)0;
		}

		public void SetWords(Int64 Index, UInt16 Value)
		{
			// The low byte goes first: Index 2 writes fMemory[2] and fMemory[3]. On a 5-byte
			// stream, Index 3 needs 6 bytes and is ignored, so a trailing odd byte can't be
			// reached.
			if ((Index > 0) && (Index * 2 <= fSize))
			{
				fMemory[Index * 2 - 2] = (Byte)Value;
				fMemory[Index * 2 - 1] = (Byte)(Value >> 8);
			}
		}

		/// <summary>
		/// Grows the buffer to NewCapacity bytes, keeping the data.
		/// </summary>
		protected void internalSetCapacity(Int64 NewCapacity)
		{
			// Only the buffer changes; fSize and fPosition stay as they are.
			SBUtils.__Global.SetLength(ref fMemory, (int)NewCapacity);
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
		public Char GetWChars(Int64 Index)
		{
			// The code unit is reinterpreted as a char, with no surrogate pairing.
			return (Char)GetWords(Index);
		}


        [EditorBrowsable(EditorBrowsableState.Never)]
		public void SetWChars(Int64 Index, Char Value)
		{
			SetWords(Index, Value);
		}
		
		protected internal override Int64 GetCapacity()
		{
			// Buffer length, which can exceed the logical size.
			return ((fMemory != null) ? fMemory.Length : 0);
		}

        protected internal override void SetCapacity(Int64 NewCapacity)
        {
            // Negative values and the current capacity are ignored. Shrinking below the data
            // lowers Size to the new capacity, so 100 bytes cut to capacity 60 leave 60.
            if (NewCapacity >= 0 && NewCapacity != ((fMemory != null) ? fMemory.Length : 0))
            {
                SBUtils.__Global.SetLength(ref fMemory, (int)NewCapacity);
                if (fSize > NewCapacity)
                    Size = NewCapacity;
            }
        }

		/// <summary>
		/// Size and capacity move together here, unlike SetCapacity, and a position past the new
		/// end is pulled back to it, so a 10-byte stream leaves it at 10 at most.
		/// </summary>
		protected internal void internalSetSize(Int64 NewSize)
		{
			// Negative sizes become 0, which also empties the buffer.
			if (NewSize < 0)
				NewSize = 0;

			SBUtils.__Global.SetLength(ref fMemory, (int)NewSize);
			fSize = NewSize;

			if (fSize == 0)
				fPosition = 0;
			else if (fPosition > fSize)
				fPosition = fSize;
		}
		
		protected internal override void SetSize(Int64 NewSize)
		{
			internalSetSize(NewSize);
		}

		protected void SetAnsiString(Byte[] sValue)
		{
			// Empties the stream first, so a null or empty value leaves size and position at 0.
			Clear(0);
			if((sValue != null) && (sValue.Length > 0))
			{
				fMemory = SBUtils.__Global.BytesOf(sValue);
				Size = (fMemory != null) ? fMemory.Length : 0;
			}
		}
		
		protected void SetWideString(String wsValue)
		{
			Clear(0);
			if((wsValue != null) && (wsValue.Length > 0))
			{
				// The stream holds whatever byte form WideBytesOf produces, and Size is set to its
				// length.
				fMemory = SBUtils.__Global.WideBytesOf(wsValue);
				Size = (fMemory != null) ? fMemory.Length : 0;
			}
		}

		protected Byte[] GetAnsiString()
		{
			Byte[] Result = null;
			
			// An empty stream yields a zero-length array rather than null.
			if (fSize == 0)
			{
				SBUtils.__Global.SetLength(ref Result, 0);
				return Result;
			}
			else
				return SBStrUtils.__Global.StringOfEx(fMemory, 0, fSize - 1);
		}
		
		protected String GetWideString()
		{
			int L = (int)(fSize / 2);
			// Needs at least one full code unit: a 1-byte stream gives fSize / 2 = 0 and returns
			// "".
			if (L == 0)
			{
				string Result = "";
				return Result;
			}
			else
				return SBStrUtils.__Global.WideStringOfEx(fMemory, 0, fSize - 1);
		}

		public TElCustomMemoryMIMEStream()
			: base()

		{
			// Starts empty with the default delta; buffer, size and position are all zero.
			SBUtils.__Global.SetLength(ref fMemory, 0);
			fSize = 0;
			fPosition = 0;
			fMemoryDelta = 8192;
		}

        public TElCustomMemoryMIMEStream(Int64 ACapacity)
            : this()
        {
            // Only the buffer is preallocated; the size stays 0, so a new stream with capacity
            // 1024 has Length 0 and Capacity 1024.
            if (ACapacity > 0)
                SBUtils.__Global.SetLength(ref fMemory, (int)ACapacity);
        }

        public override void Destroy()
            {
                // Clear(0) drops the buffer before the base teardown runs.
                Clear(0);
                base.Destroy();
            }

		public void SetMemory(Byte[] Value, Int64 ASize)
		{
			fMemory = Value;
			Int64 Sz = ((fMemory != null) ? fMemory.Length : 0);
			// An ASize of zero or less, or one past the array, means the whole array: a 100-byte
			// array with ASize 40 gives size 40 and capacity 100.
			if ((ASize <= 0) || (ASize > Sz))
				ASize = Sz;
			fSize = ASize;
			fPosition = 0;
		}

		public Int64 SaveToStream(Stream Stream, Int64 Count = (-1))
		{
			Int64 result;
			// Nothing is written for an empty stream, a null target or a position already at the
			// end, and 0 is returned.
			if ((fSize != 0) && (fPosition < fSize) && (Stream != null))
			{
				Int64 tp = fPosition;
				try
				{
					// The copy runs from the current position; a Count of 0 or more caps it. With
					// size 100, position 30 and Count 50, s is 70 and then 50.
					Int64 s = (fSize - fPosition);
					if ((Count >= 0) && (Count < s))
						s = Count;
					result = _CopyTo(Stream, s);
				}
				finally
				{
					// The position is restored even on failure, so saving never moves the cursor.
					fPosition = tp;
				}
			}
			else
				result = 0;
			return result;
		}

		public Int64 SaveToFileEx(String FileName, Int64 Count = (-1))
		{
			// FileMode.Create truncates an existing file, and only the bytes from the current
			// position onward are written.
			using (FileStream fileStream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read))
				return SaveToStream(fileStream, Count);
		}

		public void SaveToFile(String FileName)
		{
			Int64 tp = fPosition;
			try
			{
				// The position is forced to 0 so the whole stream is written. An empty stream
				// writes 0 of 0 bytes, which passes the check and leaves an empty file.
				fPosition = 0;
				if (SaveToFileEx(FileName, fSize) != fSize)
					throw new ElStreamException("Stream write error");
			}
			finally
			{
				fPosition = tp;
			}
		}

		public Int64 LoadFromStream(Stream Stream, Int64 Count = (-1))
		{
			Int64 result = 0;
			// A null source or a Count of 0 reads nothing and returns 0.
			if ((Stream == null) || (Count == 0))
				return result;
			
			
			Int64 MaxCount = Stream.Length;
			// Sources whose length is 0, or whose position is already at or past the end, give 0.
			if ((MaxCount <= 0) || (Stream.Position >= MaxCount))
				return result;

			// A positive Count smaller than the source length caps the copy; -1 means the full
			// source length.
			if ((Count > 0) && (Count < MaxCount))
				MaxCount = Count;

			// Capacity is set to the expected count before copying.
			Capacity = MaxCount;
			Int64 tp = fPosition;
			
			try
			{
				
				result = __Global.WriteStreamToStream(Stream, this, MaxCount);
			}
			finally
			{
				// The cursor goes back to where it was, so loaded data does not move the position.
				fPosition = tp;
			}
			
			return result;
		}

		public Int64 LoadFromFileEx(String FileName, Int64 Count = (-1))
		{
			using (FileStream fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				return LoadFromStream(fileStream, Count);
		}

		public void LoadFromFile(String FileName)
		{
			// Loading writes from offset 0. After success the capacity is squeezed to the size and
			// the cursor reset; on any failure the stream is cleared before the exception is
			// rethrown.
			fPosition = 0;
			try
			{
				LoadFromFileEx(FileName, -1);
				Squeeze();
				fPosition = 0;
			}
			catch(Exception) 
			{
				Clear(0);
				throw;
			}
		}
		
    	protected internal override Int64 GetSize()
		{
			return fSize;
		} 
		public override int Read(Byte[] Buffer, int Offset, int Count)
		{
			// Reads stop at the logical size: with size 10 and position 8, a request for 5 copies
			// 2 bytes and moves the position to 10; at the end it returns 0.
			if ((fPosition >= 0) && (Count >= 0))
			{
				int c = (int)(fSize - fPosition);
				if (c > 0)
				{
					if (c > Count) c = Count;
					Array.Copy(fMemory, fPosition, Buffer, Offset, c);
					fPosition += c;
					return c;
				}
			}
			return 0;
		}
		public override int WriteEx(Byte[] Buffer, int Offset, int Count)
		{
			int Result = 0;
			// Nothing is written when Count is 0 or less, Buffer is null, or Offset is at or past
			// the buffer's end; 0 is returned then.
			if ((fPosition >= 0) && (Count > 0) && ((((Buffer != null) ? Buffer.Length : 0) - Offset) > 0))
			{
				Int64 NewPos = fPosition + Count;

				if (NewPos > 0)
				{
					// Writing past the end grows the buffer to exactly the new end, not by
					// MemoryDelta. With size 10, position 8 and Count 5, size and position become
					// 13 and 5 is returned.
					if (NewPos > fSize)
					{
						if (NewPos > Capacity)
							internalSetCapacity(NewPos);

						fSize = NewPos;
					}
					Array.Copy(Buffer, Offset, Memory, fPosition, Count);
					fPosition = NewPos;
					Result = Count;
				}
			}

			return Result;
		}

        #region Position
        public override Int64 Position
        {
            get
            {
                return fPosition;
            }
            set
            {
                // Goes through internalSeek, so setting 200 on a 100-byte stream leaves 100.
                internalSeek(value, TSeekOrigin.soBeginning);
            }
        }
        #endregion

		#region Length
		public override Int64 Length
        {
            get
            {
                return fSize;
            }
        }

        public override void SetLength(Int64 Value)
        {
			// Same path as SetSize: the buffer is resized to exactly the value.
			internalSetSize(Value);
        }
        #endregion
        
		#region Seek
        public override Int64 Seek(Int64 Offset, TSeekOrigin Origin)
        {
			return internalSeek(Offset, Origin);
		}

        public void Clear(Int64 NewCapacity = 0)
        {
			// A negative capacity becomes 0. Clear(4096) keeps a 4096-byte buffer with size and
			// position 0.
			if (NewCapacity < 0) 
				NewCapacity = 0;

			if (NewCapacity != ((Memory != null) ? Memory.Length : 0))
				SBUtils.__Global.SetLength(ref fMemory, (int)NewCapacity);

			fSize = 0;
			fPosition = 0;
		}

		public override void Squeeze()
		{
			// Trims the buffer to the logical size.
			if (Capacity != fSize)
				Capacity = fSize;
		}
		
        #endregion

        public override void Reserve(int Count)
        {
            if (Count > 0)
            {
                // Ensures Count free bytes after the data. Capacity 100, size 90 and Count 30 give
                // 10 free bytes, so capacity becomes 120; a zero capacity becomes Count.
                Int64 c = Capacity;
                if (c == 0)
                    Capacity = Count;
                else
                {
                    Int64 olds = c - fSize;

                    if (olds < Count)
                        Capacity = c + (Count - olds);
                }
            }
        }
        
		/// <summary>
		/// Bytes left to read from the current position.
		/// </summary>
		public Int64 SizePos()
		{
			return fSize - fPosition;
		}

		#region Metaclass
		public class MetaClass : TElCustomMIMEStream.MetaClass
        {
            internal static readonly TElCustomMemoryMIMEStream.MetaClass fInstance;

            public MetaClass()
                : base()
            { }
            public static TElCustomMemoryMIMEStream.MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElCustomMemoryMIMEStream); } }
            static MetaClass()
            {
                fInstance = new TElCustomMemoryMIMEStream.MetaClass();
            }
            public override object @new()
            {
                return new TElCustomMemoryMIMEStream();
            }
			public virtual object @new(Int64 ACapacity)
			{
				return new TElCustomMemoryMIMEStream(ACapacity);
			}
        }
		#endregion

		#region Properties
		protected virtual Byte[] AnsiData
		{
			get { return GetAnsiString(); }
			set { SetAnsiString(value); }
		}
		
		protected virtual String WideData
		{
			get { return GetWideString(); }
			set { SetWideString(value); }
		}
		
        #region Indexer
        /// <summary>
        /// Exposed to other .NET languages as Bytes; 1-based like GetBytes.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Bytes")]
        protected virtual Byte this[Int64 Index]
        {
            get
            {
                return GetBytes(Index);
            }
            set
            {
                SetBytes(Index, value);
            }
        }
        #endregion

        #region Words
        protected virtual UInt16 get_Words(Int64 Index)
        {
            return GetWords(Index);
        }

        protected virtual void set_Words(Int64 Index, UInt16 value)
        {
            SetWords(Index, value);
        }
        #endregion

        #region Chars
        protected virtual Byte get_Chars(Int64 Index)
        {
            return GetChars(Index);
        }

        protected virtual void set_Chars(Int64 Index, Byte value)
        {
            SetChars(Index, value);
        }
        #endregion

        #region wchars
        protected virtual Char get_WChars(Int64 Index)
        {
            return GetWChars(Index);
        }

        protected virtual void set_WChars(Int64 Index, Char value)
        {
            SetWChars(Index, value);
        }
        #endregion

        public Byte[] Memory
		{
			get { return fMemory; }
			// Assigning adopts the array as the data, so the size becomes its length and the
			// position resets to 0.
			set { _SetMemory(value); }
		}

		public int MemoryDelta
		{
			get { return fMemoryDelta; }
			// Values below 1 are stored as 8192.
			set { SetMemoryDelta(value); }
		}
		#endregion
        
		#region GetMetaClass
        public override TElCustomMIMEStream.MetaClass GetMetaClass()
        {
            return TElCustomMemoryMIMEStream.MetaClass.fInstance;
        } 
#endregion
	}
}
