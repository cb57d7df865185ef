using System;
using System.Linq;
using System.IO;
namespace SBMIMEStream
{
    /// <summary>
    /// Null stream that stores no data and only counts the bytes that pass through.
    /// </summary>
	public class TNullMIMEStream : TElCustomMIMEStream
    {

		#region Desription
		/*
		TNullMIMEStream implements TElCustomMIMEStream in a way that no data that comes into/out from the stream is stored. 
		This stream only counts the bytes that pass through.
		*/
		#endregion

        protected internal Int64 fPosition; 
        protected internal Int64 fSize;

		#region SetSize
        /// <summary>
        /// Size only records a length; shrinking it pulls the position back so it never points past
        /// the end.
        /// </summary>
        protected internal override void SetSize(Int64 NewSize)
        {
            fSize = NewSize;
            if (fPosition > fSize)
                fPosition = fSize;
        } 
        #endregion

		#region Create
        public TNullMIMEStream()
            : base()
        {
            fPosition = 0;
            fSize = 0;
        }

		/// <summary>
		/// A negative or zero ASize gives an empty stream rather than a negative length.
		/// </summary>
		public TNullMIMEStream(Int64 ASize = 0)
			: this()
		{
			fPosition = 0;
			if (ASize > 0)
				fSize = ASize;
			else
				fSize = 0;
		}
        #endregion
		
		#region GetSize
		protected internal override Int64 GetSize()
		{
			return fSize;
		}
		#endregion

		#region Read
        /// <summary>
        /// Nothing is copied into Buffer; the call only advances the position, and reading past the
        /// end grows the recorded size the same way writing does.
        /// </summary>
        public override int Read(byte[] Buffer, int Offset, int Count)
        {
            fPosition += Count;
            if (fPosition > fSize)
                fSize = fPosition;

            return Count;
        } 
        #endregion

        #region WriteEx
        /// <summary>
        /// No bytes are kept; this is how the size of assembled output is measured without holding
        /// it in memory.
        /// </summary>
        public override int WriteEx(byte[] Buffer, int Offset, int Count)
        {
            fPosition += Count;
            if (fPosition > fSize)
                fSize = fPosition;
            return Count;
        }
        #endregion
        
		#region Position
		public override Int64 Position
		{
			get
			{
				return fPosition;
			}
			set
			{
				Seek(value, SeekOrigin.Begin);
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

        /// <summary>
        /// Intentionally empty: the length can only grow through Read, WriteEx or SetSize.
        /// </summary>
        public override void SetLength(Int64 Value)
        {
        } 
		#endregion
			
		#region Seek
		/// <summary>
		/// Positions are not clamped here, so a seek can go negative or past fSize; soEnd moves
		/// from the end, given by fSize.
		/// </summary>
		public override Int64 Seek(Int64 Offset, TSeekOrigin Origin)
		{
			switch (Origin)
			{
				case TSeekOrigin.soBeginning:
					fPosition = Offset;
					break;

				case TSeekOrigin.soCurrent:
					fPosition += Offset;
					break;

				case TSeekOrigin.soEnd:
					fPosition = fSize + Offset;
					break;
			}
			return fPosition;
		}
        #endregion

		#region MetaClass
        public class MetaClass : TElCustomMIMEStream.MetaClass
        {
            internal static readonly TNullMIMEStream.MetaClass fInstance;

            public MetaClass()
                : base()
            { }
            public static TNullMIMEStream.MetaClass Instance { get { return fInstance; } }
            public override Type ActualType { get { return typeof(TNullMIMEStream); } }
            static MetaClass()
            {
                fInstance = new TNullMIMEStream.MetaClass();
            }
            public override object @new()
            {
                return new TNullMIMEStream();
            }
			public object @new(Int64 ASize)
			{
				return new TNullMIMEStream(ASize);
			}

        }
		#endregion

		#region GetMetaClass
        public override TElCustomMIMEStream.MetaClass GetMetaClass()
        {
            return TNullMIMEStream.MetaClass.fInstance;
        } 
        #endregion
    }
}
