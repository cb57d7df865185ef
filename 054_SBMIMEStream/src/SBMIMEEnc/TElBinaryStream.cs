/*
 * Provides the MIME "binary" transfer encoding by reusing the 8-bit stream's behaviour unchanged,
 * adding a singleton metaclass that reports the name and constructs instances.
 */
using System;
using System.IO;

using SBMIMEStream;


namespace SBMIMEEnc 
{
	/// <summary>
    /// Streams object for binary encoding.
    /// </summary>
	public class TElBinaryStream : TEl8BitStream 
    {
		/// <summary>
		/// Static entry point that delegates to the singleton metaclass, so it returns the same
		/// "binary" name as the instance path.
		/// </summary>
		public static string GetEncodingName()
		{
			return MetaClass.Instance.GetEncodingName();
		}

        /// <summary>
        /// Returns this class's own singleton rather than the base metaclass, so callers asking an
        /// instance for its factory create binary streams.
        /// </summary>
        public override SBMIMEStream.TElCustomMIMEStream.MetaClass GetMetaClass()
        {
            return TElBinaryStream.MetaClass.Instance;
        }


        /// <summary>
        /// Hides the base nested metaclass with "new" so that Instance and the factory methods
        /// yield the binary variants.
        /// </summary>
        public new class MetaClass : TEl8BitStream.MetaClass
        {
            // ReSharper disable once InconsistentNaming
            internal static readonly MetaClass fInstance = new MetaClass();

            public MetaClass()
            {
            }

            public static MetaClass Instance
            {
                get
                {
                    return fInstance;
                }
            }

            public override Type ActualType
            {
                get
                {
                    return typeof(TElBinaryStream);
                }
            }

            public override string GetEncodingName()
            {
                return "binary";
            }

            public override object @new()
            {
                return new TElBinaryStream();
            }

            /// <summary>
            /// Forwards all three arguments unchanged to the matching constructor.
            /// </summary>
            public override object @new(Stream Stream, int StreamLen, int SplitOnLen)
            {
                return new TElBinaryStream(Stream, StreamLen, SplitOnLen);
            }

        }



		public TElBinaryStream() : base()
		{
		}

		/// <summary>
		/// Adds nothing to the base constructor; the defaults are passed straight through.
		/// </summary>
		public TElBinaryStream(Stream Stream, int StreamLen = -1, int SplitOnLen = 0) : 
			base(Stream, StreamLen, SplitOnLen)
		{
		}

	}
}
