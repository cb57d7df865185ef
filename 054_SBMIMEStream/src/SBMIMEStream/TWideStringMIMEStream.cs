/*
 * Memory stream that treats its bytes as 16-bit code units, adding character writes, a length in
 * code units and a peek at the code unit under the cursor. Strings come in through the constructor
 * or WideData, which replace the contents, or through WriteWChar and WriteWString, which write at
 * the current position. All of these share the base's fMemory, fSize and fPosition. A metaclass
 * singleton serves as the factory.
 */
using System;

namespace SBMIMEStream
{
	/// <summary>
	/// WideString (16 bit) stream class.
	/// </summary>
	public class TWideStringMIMEStream : TElCustomMemoryMIMEStream
    {
		#region Length...
		protected internal Int64 GetWLength()
		{
			// Rounds up, so an odd trailing byte counts as a unit: 5 bytes give 3.
			return (fSize + 2 - 1) / 2;
		}

        protected internal void SetWLength(Int64 Value)
        {
            // Negative values are ignored; 3 sets the byte size to 6.
            if (Value >= 0)
                Size = Value * 2;
        }
		#endregion
		
		#region Create
        public TWideStringMIMEStream()
            : base()
        { }

		public TWideStringMIMEStream(String wsValue)
			: base()
		{
			// A null or empty string leaves the stream empty.
			if ( ((wsValue != null) ? wsValue.Length : 0) > 0)
				SetWideString(wsValue);
		}

        public TWideStringMIMEStream(Int64 ACapacity)
            : base(ACapacity)
        { }
		#endregion

		#region WriteWChar
		public void WriteWChar(Char ch)
		{
			// The character is turned into bytes, written at the current position, and the
			// temporary array is then released.
			byte[] ws = SBUtils.__Global.WideBytesOf(new string(ch, 1));
			this.WriteEx(ws,0, (ws!=null)?ws.Length : 0);
            SBUtils.__Global.ReleaseArray(ref ws);
		}

		public Int64 WriteWString(String S)
		{
			return __Global.WriteWideStringToStream(S, this);
		}
		#endregion

		#region CurrentWord
		/// <summary>
		/// The UTF-16 code unit at the position, or -1 when less than two bytes are left.
		/// </summary>
		protected Int32 GetCurrentWord()
		{
			// Unlike the 1-based word accessors, this uses the 0-based byte position: position 4
			// in a 5-byte stream needs 6 bytes, so it gives -1.
			return fPosition + 2 <= fSize ? (Memory[fPosition] | (Memory[fPosition + 1] << 8)) : -1;
		}

		public Int32 CurrentWord 
		{
			get 
			{
				// Peeks without moving the position.
				return GetCurrentWord();
			}
		}
		#endregion

		#region Properties
		protected override String WideData
		{
			get { return GetWideString(); }
			set { SetWideString(value); }
		}
		
		#region WideLength
		/// <summary>
		/// Counts 2-byte units, so setting it resizes the byte buffer to twice the value.
		/// </summary>
		public Int64 WideLength
		{
			get
			{
				return GetWLength();
			}
			set
			{
				SetWLength(value);
			}
		}
		#endregion
		
		#region Words
		/// <summary>
		/// Index counts code units from 1; a unit that is only partly stored reads as 0.
		/// </summary>
		protected override UInt16 get_Words(Int64 Index)
        {
            return GetWords(Index);
        }

		protected override void set_Words(Int64 Index, UInt16 value)
        {
            SetWords(Index, value);
        }
        #endregion

        #region wchars
        protected override Char get_WChars(Int64 Index)
        {
            return GetWChars(Index);
        }

        protected override void set_WChars(Int64 Index, Char value)
        {
            SetWChars(Index, value);
        }
        #endregion
        #endregion
        #region GetMetaClass
        #region Metaclass
        /// <summary>
        /// Singleton factory; its string overload builds a stream pre-filled with that text.
        /// </summary>
        public class MetaClass : TElCustomMemoryMIMEStream.MetaClass
        {
            internal static readonly TWideStringMIMEStream.MetaClass fInstance;

            public MetaClass()
                : base()
            { }
            public static TWideStringMIMEStream.MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TWideStringMIMEStream); } }
            static MetaClass()
            {
                fInstance = new TWideStringMIMEStream.MetaClass();
            }
            public override object @new()
            {
                return new TWideStringMIMEStream();
            }
			public object @new(String wsValue)
			{
				return new TWideStringMIMEStream(wsValue);
			}
            public override object @new(Int64 ACapacity)
            {
                return new TWideStringMIMEStream(ACapacity);
            }

        }
        #endregion
        public override TElCustomMIMEStream.MetaClass GetMetaClass()
        {
            return TWideStringMIMEStream.MetaClass.fInstance;
        } 

        #endregion
	}
}
