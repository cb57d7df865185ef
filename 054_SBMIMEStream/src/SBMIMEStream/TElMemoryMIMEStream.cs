/*
 * Plain byte memory stream with no behaviour of its own. Its constructors pass straight to the
 * memory-stream base, and its overridden properties call the same base helpers that read and write
 * fMemory. A nested metaclass singleton supplies new instances for factory creation.
 */
using System;

namespace SBMIMEStream
{
	/// <summary>
	/// Memory stream class.
	/// </summary>
	public class TElMemoryMIMEStream : TElCustomMemoryMIMEStream
    {

		#region Create
        public TElMemoryMIMEStream()
            : base()
        { }
        /// <summary>
        /// Only the buffer is preallocated; the stream still starts with size 0.
        /// </summary>
        public TElMemoryMIMEStream(Int64 ACapacity)
            : base(ACapacity)
        { }
		#endregion
		#region Metaclass
        /// <summary>
        /// Created once by the static constructor; GetMetaClass returns this single instance.
        /// </summary>
        public class MetaClass : TElCustomMemoryMIMEStream.MetaClass
        {
            internal static readonly TElMemoryMIMEStream.MetaClass fInstance;

            public MetaClass()
                : base()
            { }
            public static TElMemoryMIMEStream.MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TElMemoryMIMEStream); } }
            static MetaClass()
            {
                fInstance = new TElMemoryMIMEStream.MetaClass();
            }
            public override object @new()
            {
                return new TElMemoryMIMEStream();
            }
            public override object @new(Int64 ACapacity)
            {
                return new TElMemoryMIMEStream(ACapacity);
            }
        }
		#endregion

		#region Properties
		/// <summary>
		/// Routes to the base byte helpers, so an empty stream reads back as a zero-length array.
		/// </summary>
		protected override Byte[] AnsiData
		{
			get {return  GetAnsiString(); }
			set {SetAnsiString(value); }
		}
		
		protected override String WideData
		{
			get {return  GetWideString(); }
			set {SetWideString(value); }
		}

        #region Indexer
        /// <summary>
        /// 1-based byte access; out-of-range reads give 0 and out-of-range writes are dropped.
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

        #region Words
        /// <summary>
        /// Word Index counts 2-byte units from 1, taking the low byte first.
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
        #endregion
        
		#region GetMetaClass
        public override TElCustomMIMEStream.MetaClass GetMetaClass()
        {
            return TElMemoryMIMEStream.MetaClass.fInstance;
        }
		#endregion
    }
}
