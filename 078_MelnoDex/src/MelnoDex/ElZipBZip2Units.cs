/*
 * Provides BZip2 decompression and compression for zip entries on top of TElZipProcessingUnit.
 * Each unit keeps a bzip2 context in FBZip2Ctx, so calls must run in order: InitializeProcessing
 * creates the context, each ProcessBlock feeds it, and FinalizeProcessing finishes it. The library
 * hands its output to a callback, which forwards it to DoOutputData. Both units compute the CRC-32
 * over uncompressed bytes: the decompressor on its output, the compressor on its input.
 */
using System;
using SBBzip2;

namespace MelnoDex
{
    public class TElZipBZip2DecompressingUnit : TElZipProcessingUnit
    {
        protected TBzip2Context FBZip2Ctx;
        protected System.UInt32 FCompressionLevel;
        /// <summary>
        /// Output callback for decompression, so these bytes are already plain data and belong in
        /// the entry's CRC-32; it returns true every time.
        /// </summary>
        protected System.Boolean DecomprOutput(System.Byte[] Buffer, System.Int32 StartIndex, System.Int32 Size, Object Param)
        {
            UpdateCRC32(Buffer, StartIndex, Size);
            DoOutputData(Buffer, StartIndex, Size);
            return true;
        }

        public TElZipBZip2DecompressingUnit() : base()
        {
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            SBBzip2.__Global.InitializeDecompression(ref FBZip2Ctx, 0, false);
        }

        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            // A Size of zero or less is skipped, so the library is never called with an empty
            // block.
            if (Size > 0)
            {
                SBBzip2.__Global.Decompress(ref FBZip2Ctx, Buffer, Index, (System.UInt32)Size, new SBBzip2.TSBBzip2OutputFunc(DecomprOutput), null);
            }
        }

        public override void FinalizeProcessing()
        {
            // The finalizer gets the same output callback, so any bytes it produces at the end are
            // still added to the CRC and output before the base finalization runs.
            SBBzip2.__Global.FinalizeDecompression(ref FBZip2Ctx, new SBBzip2.TSBBzip2OutputFunc(DecomprOutput), null);
            base.FinalizeProcessing();
        }
    }

    public class TElZipBZip2CompressingUnit : TElZipProcessingUnit
    {
        protected TBzip2Context FBZip2Ctx;
        protected System.UInt32 FCompressionLevel;
        /// <summary>
        /// Unlike the decompressor's callback, this one leaves the CRC alone, because these bytes
        /// are compressed; the CRC is taken from the input in ProcessBlock.
        /// </summary>
        protected System.Boolean ComprOutput(System.Byte[] Buffer, System.Int32 StartIndex, System.Int32 Size, Object Param)
        {
            DoOutputData(Buffer, StartIndex, Size);
            return true;
        }

        public TElZipBZip2CompressingUnit() : base()
        {
            // Level 9 applies unless CompressionLevel is changed before InitializeProcessing.
            FCompressionLevel = 9;
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            // The level is read only here, so setting CompressionLevel after initialization does
            // not affect the current context.
            SBBzip2.__Global.InitializeCompression(ref FBZip2Ctx, (System.Int32)FCompressionLevel, 0, 30);
        }

        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            if (Size > 0)
            {
                // The CRC-32 is read from Index, the same offset Compress is given, so the two
                // always agree.
                UpdateCRC32(Buffer, Index, Size);
                SBBzip2.__Global.Compress(ref FBZip2Ctx, Buffer, Index, (System.UInt32)Size, new SBBzip2.TSBBzip2OutputFunc(ComprOutput), null);
            }
        }

        public override void FinalizeProcessing()
        {
            SBBzip2.__Global.FinalizeCompression(ref FBZip2Ctx, new SBBzip2.TSBBzip2OutputFunc(ComprOutput), null);
            base.FinalizeProcessing();
        }

        /// <summary>
        /// There is no range check; the value is cast to Int32 when the context is created.
        /// </summary>
        public System.UInt32 CompressionLevel
        {
            get
            {
                return FCompressionLevel;
            }
            set
            {
                FCompressionLevel = value;
            }
        }
    }
}
