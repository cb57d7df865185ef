/*
 * Byte-string memory stream that adds single-byte and byte-array writes and a length property to
 * the memory-stream base. Data enters through the byte[] constructor, which replaces the contents
 * via SetAnsiString, or through WriteChar and WriteString, which write at the current position. It
 * leaves through AnsiData and the 1-based indexers, which read the same fMemory and fSize state
 * kept by the base. A static metaclass singleton acts as the factory for new instances.
 */
using System;

namespace SBMIMEStream
{
	/// <summary>
	/// AnsiString (8 bit) stream class.
	/// </summary>
	public class TAnsiStringMIMEStream : TElCustomMemoryMIMEStream
    {
		#region Create
        /// <summary>
        /// Creation goes through the metaclass singleton, so a subclassed metaclass can change what
        /// is built; the default gives a new stream with zero capacity.
        /// </summary>
        public static TAnsiStringMIMEStream GetAnsiStringMIMEStream()
        {
            return TAnsiStringMIMEStream.MetaClass.fInstance.GetAnsiStringMIMEStream();
        }

        public TAnsiStringMIMEStream()
            : base()
		{ }

		public TAnsiStringMIMEStream(Byte[] sValue)
			: base()
		{
			// A null or empty array leaves the stream empty, with size and position 0.
			if(((sValue != null) ? sValue.Length : 0) > 0)
				SetAnsiString(sValue);
		}

        public TAnsiStringMIMEStream(Int64 ACapacity)
            : base(ACapacity)
        { }
		#endregion

		#region WriteChar
		/// <summary>
		/// The byte goes through WriteEx, so it lands at the current position, advances it by one
		/// and grows the size when written at the end.
		/// </summary>
		public void WriteChar(Byte ch)
		{
			byte[] b = new byte[1];
            b[0] = ch;
			WriteEx(b, 0, 1);
		}

		public Int64 WriteString(Byte[] S)
		{
			return __Global.WriteStringToStream(S, this, 0, -1);
		}
		#endregion

		#region AnsiLength
		/// <summary>
		/// Reading gives the logical size, not the buffer length.
		/// </summary>
		public Int64 AnsiLength
		{
			get
			{
				return fSize;
			}
			set
			{
				// internalSetSize resizes the buffer to exactly this many bytes and pulls a
				// position past the new end back to it.
				internalSetSize(value);
			}
		}
        #endregion

		#region Properties
		protected override Byte[] AnsiData
        {
            get
            {
                return GetAnsiString();
            }
            set
            {
                SetAnsiString(value);
            }
        }
        #region Indexer
        /// <summary>
        /// Indexes are 1-based: Index 1 is the first byte, and 0 or anything past the size reads as
        /// 0 and ignores writes.
        /// </summary>
        protected override Byte this[Int64 Index]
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
        #region Chars
        protected override Byte get_Chars(Int64 Index)
        {
            return GetChars(Index);
        }

        protected override void set_Chars(Int64 Index, Byte value)
        {
            SetChars(Index, value);
        }
        #endregion
        #endregion
        #region GetMetaClass
        #region Metaclass
        /// <summary>
        /// The static constructor creates the single fInstance, which GetMetaClass and the static
        /// factory both return.
        /// </summary>
        public class MetaClass : TElCustomMemoryMIMEStream.MetaClass
        {
            internal static readonly TAnsiStringMIMEStream.MetaClass fInstance;

            public MetaClass()
                : base()
            { }
            public static TAnsiStringMIMEStream.MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TAnsiStringMIMEStream); } }
            static MetaClass()
            {
                fInstance = new TAnsiStringMIMEStream.MetaClass();
            }
            /// <summary>
            /// Virtual so that a derived metaclass can supply a different stream.
            /// </summary>
            public virtual TAnsiStringMIMEStream GetAnsiStringMIMEStream()
            {
                return new TAnsiStringMIMEStream(0L);
            }
            public override object @new()
            {
                return new TAnsiStringMIMEStream();
            }
            public object @new(Byte[] sValue)
            {
                return new TAnsiStringMIMEStream(sValue);
            }
            public override object @new(Int64 ACapacity)
            {
                return new TAnsiStringMIMEStream(ACapacity);
            }

        }
        #endregion
        /// <summary>
        /// Gives the shared singleton, not a new metaclass per stream.
        /// </summary>
        public override TElCustomMIMEStream.MetaClass GetMetaClass()
        {
            return TAnsiStringMIMEStream.MetaClass.fInstance;
        }

        #endregion
    }
}
