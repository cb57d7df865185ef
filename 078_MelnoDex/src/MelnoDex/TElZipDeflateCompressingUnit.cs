/*
 * Compresses zip entries with Deflate or Deflate64 through a zlib context that lives from
 * InitializeProcessing to FinalizeProcessing. Each block is added to the entry's CRC-32,
 * compressed into a freshly allocated buffer, and passed to DoOutputData. Finalization flushes the
 * remaining compressed bytes.
 */
using System;
using SBZlib;

namespace MelnoDex
{
    public class TElZipDeflateCompressingUnit : TElZipProcessingUnit
    {
        protected TZlibContext FZLibCtx;
        protected System.UInt32 FCompressionLevel;
        protected System.Boolean FDeflate64;
        public TElZipDeflateCompressingUnit() : base()
        {
            // The defaults are level 6 and plain Deflate; both are read only in
            // InitializeProcessing.
            FCompressionLevel = (System.UInt32)6;
            FDeflate64 = false;
        }

        public override void InitializeProcessing()
        {
            base.InitializeProcessing();
            // The last argument is the window-bits value: 15 gives Deflate's 32 KB window, and 16
            // gives Deflate64's 64 KB window.
            if (!FDeflate64)
            {
                SBZlib.__Global.InitializeCompressionEx(ref FZLibCtx, (System.Int32)FCompressionLevel, 15);
            }
            else
            {
                SBZlib.__Global.InitializeCompressionEx(ref FZLibCtx, (System.Int32)FCompressionLevel, 16);
            }
        }

        public override void ProcessBlock(System.Byte[] Buffer, System.Int32 Index, ref System.Int32 Size)
        {
            System.Byte[] OutBuffer = null;
            if (Size > 0)
            {
                UpdateCRC32(Buffer, Index, Size);
                System.Byte[] InputCopy;
                // The output capacity is the input plus 33280 bytes; for example, Size 4096 gives
                // 37376. OutSize goes in as the capacity and comes back as the compressed byte
                // count.
                System.UInt32 OutSize = (System.UInt32)(Size + 32768 + 512);
                SBUtils.__Global.SetLength(ref OutBuffer, (System.Int32)OutSize);
                // CompressEx takes no offset, so a slice starting after index 0 is copied to a new
                // array that starts at 0.
                if (Index > 0)
                {
                    InputCopy = SBUtils.__Global.Copy(Buffer, Index, Size);
                    SBZlib.__Global.CompressEx(ref FZLibCtx, InputCopy, (System.UInt32)Size, ref OutBuffer, ref OutSize, false);
                    SBUtils.__Global.ReleaseArray(ref InputCopy);
                }
                else
                {
                    SBZlib.__Global.CompressEx(ref FZLibCtx, Buffer, (System.UInt32)Size, ref OutBuffer, ref OutSize, false);
                }

                DoOutputData(OutBuffer, 0, (System.Int32)OutSize);
                SBUtils.__Global.ReleaseArray(ref OutBuffer);
            }

        }

        public override void FinalizeProcessing()
        {
            System.Byte[] OutBuffer = null;
            // A 65536-byte buffer receives the final flush, and OutSize comes back as the byte
            // count written there.
            System.UInt32 OutSize = 65536;
            SBUtils.__Global.SetLength(ref OutBuffer, (System.Int32)OutSize);
            SBZlib.__Global.FinalizeCompressionEx(ref FZLibCtx, ref OutBuffer, ref OutSize);
            DoOutputData(OutBuffer, 0, (System.Int32)OutSize);
            SBUtils.__Global.ReleaseArray(ref OutBuffer);
            base.FinalizeProcessing();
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

        public System.Boolean Deflate64
        {
            get
            {
                return FDeflate64;
            }
            set
            {
                FDeflate64 = value;
            }
        }
    }
}
