/*
 * Provides LZMA decompression and compression for zip entries. The decompressor is push-driven:
 * the library context is sized from the entry's file size at InitializeProcessing, each block is
 * decompressed, and output comes back through a callback that updates the CRC and forwards the
 * bytes. The compressor is pull-driven: the library reads input through DoInput, which reads from
 * InputStream and updates the CRC, and writes through DoOutput, bound to DoOutputData. Its
 * ProcessBlock does not use Buffer's contents, so InputStream must be set before ProcessBlock,
 * which dereferences it.
 */
using System;
using System.IO;
using SBLzma;

namespace MelnoDex
{
    public class TElZipLzmaDecompressingUnit : TElZipProcessingUnit
    {
        protected TLzmaContext FLzmaCtx;
        protected void DecomprOutput(System.Byte[] Buffer, System.Int32 index, System.Int32 Size)
        {
            // The CRC is taken over decompressed bytes, before they are forwarded.
            UpdateCRC32(Buffer, 0, Size);
            DoOutputData(Buffer, 0, Size);
        }

        public TElZipLzmaDecompressingUnit() : base()
        {
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            SBLzma.__Global.InitializeDecompression(ref FLzmaCtx, this.ProcessingEntry.GetFileSize());
        }

        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            if (Size > 0)
            {
                SBLzma.__Global.Decompress(ref FLzmaCtx, Buffer, (System.UInt32)Size, new SBLzma.TSBLzmaOutputFunc(DecomprOutput));
            }
        }

        public override void FinalizeProcessing()
        {
            SBLzma.__Global.FinalizeDecompression(ref FLzmaCtx);
            base.FinalizeProcessing();
        }
    }

    public class TElZipLzmaCompressingUnit : TElZipProcessingUnit
    {
        protected TLzmaContext FLzmaCtx;
        protected Stream FInputStream;
        protected TSBLzmaOnProgressFunc DoProgressFunc;

        protected TSBLzmaInputFunc DoInputFunc;
        protected TSBLzmaOutputFunc DoOutputFunc;
        protected System.UInt32 FCompressionLevel;

        public TElZipLzmaCompressingUnit()
        {
            // Input and output delegates are bound here, so they are already set when
            // InitializeProcessing passes them to the library. DoProgress stays null unless it is
            // assigned.
            this.DoInput = new TSBLzmaInputFunc(this.DoInputData);
            this.DoOutput = new TSBLzmaOutputFunc(this.DoOutputData);
            FCompressionLevel = 5;
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            SBLzma.__Global.InitializeCompression(ref FLzmaCtx, (System.Int32)FCompressionLevel, DoInput, DoOutput, DoProgress);
        }

        public override void Destroy()
        {
            // Only the reference is dropped; the stream is not closed here.
            FInputStream = null;
            base.Destroy();
        }

        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            if (Size > 0)
            {
                // The stream is rewound and the library pulls the whole entry through DoInputData
                // in one Compress call. Size then reports the entry's full file size.
                this.InputStream.Position = 0;
                SBLzma.__Global.Compress(ref FLzmaCtx);
                Size = (System.Int32)this.ProcessingEntry.GetFileSize();
            }
        }

        public override void FinalizeProcessing()
        {
            SBLzma.__Global.FinalizeCompression(ref FLzmaCtx);
            base.FinalizeProcessing();
        }

        public System.Int32 DoInputData(System.Byte[] Buffer, System.Int32 index, System.Int32 Size)
        {
            System.Int32 Result = 0;
            if (this.InputStream != null)
            {
                Result = this.InputStream.Read(Buffer, index, Size);
                // The CRC covers only the bytes actually read, so a short final read is counted
                // correctly. Without a stream, 0 is returned.
                UpdateCRC32(Buffer, index, Result);
            }
            return Result;
        }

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

        public Stream InputStream
        {
            get
            {
                return FInputStream;
            }
            set
            {
                FInputStream = value;
            }
        }

        public TSBLzmaOnProgressFunc DoProgress
        {
            get
            {
                return DoProgressFunc;
            }
            set
            {
                DoProgressFunc = value;
            }
        }

        public TSBLzmaInputFunc DoInput
        {
            get
            {
                return DoInputFunc;
            }
            set
            {
                DoInputFunc = value;
            }
        }

        public TSBLzmaOutputFunc DoOutput
        {
            get
            {
                return DoOutputFunc;
            }
            set
            {
                DoOutputFunc = value;
            }
        }
    }
}
