/*
 * Provides stream adapters and parameter holders for a storage component.
 * TElGoogleBase64EncodingStream wraps a source stream and serves its bytes on Read as base64 split
 * into lines. It works out the full encoded length up front, so Length is known before any data is
 * read. TElGoogleBase64DecodingStream works the other way: it decodes base64 as it is written,
 * keeps one decoder context across writes and sends the decoded bytes on to a destination stream,
 * with the last partial group flushed at Dispose. TElGooglePrefixedMetadataProcessingStream
 * collects written bytes into a prefix buffer until the prefix is marked processed, then passes
 * later writes straight through. The parameter classes hold constructor values behind read-only
 * properties, and each stream frees its inner stream on Dispose only when its release flag is set.
 */
using System.IO;
using SBTypes;
using SBConstants;
using SBUtils;
using SBEncoding;
using SBPEM;
namespace SBGoogleDataStorage {
public enum TSBGoogleAuthType {gatClientLogin,gatAuthSub,gatOAuth}
public enum TSBGDataVersion {gvV2,gvV3}
public delegate void TSBGoogleAuthAttemptEvent(object Sender);
/// <summary>
/// Cancel is passed by reference, so a value the handler assigns to it can be read back by whoever
/// raised the event.
/// </summary>
public delegate void TSBGoogleAuthAttemptFailedEvent(object Sender, string ErrorMsg, string PageUrl, ref bool Cancel);
/// <summary>
/// Captcha is a ref parameter, so a handler's answer is returned to the caller through it.
/// </summary>
public delegate void TSBGoogleAuthCaptchaRequestEvent(object Sender, string CaptchaUrl, string PageUrl, ref string Captcha);
public enum TSBGoogleDataStorageEncoding {gdeNone,gdeBase64}
public enum TSBGoogleDocType {gdtDocument,gdtSpreadsheet,gdtPresentation,gdtUnknown}
public enum TSBGoogleEntryOrder {geoTitle,geoStarred,geoLastModified,geoLastViewed,geoUnspecified}
public delegate void TSBGooglePrefixedMetadataProcessingStreamMetadataFunc(object Sender, byte[] Metadata);
/// <summary>
/// A read-only adapter that encodes bytes from FSourceStream into base64 lines as they are read. It
/// refills an internal spool one line at a time and stops after exactly FTotalOut bytes.
/// </summary>
public class TElGoogleBase64EncodingStream : System.IO.Stream, System.IDisposable
{
    protected System.IO.Stream FSourceStream;
    protected bool FReleaseSourceStream;
    /// <summary>
    /// Line-end bytes added after every encoded line, including the last one; the array is empty
    /// for emNone.
    /// </summary>
    protected byte[] FEOL;
    /// <summary>
    /// Number of source bytes to encode, counted from the source stream's position when the
    /// constructor ran.
    /// </summary>
    protected long FDocLen;
    protected int FEOLLen;
    protected int FLineLen;
    /// <summary>
    /// Precomputed size of the encoded output including all line ends; Read serves bytes until
    /// FWritten reaches this value.
    /// </summary>
    protected long FTotalOut;
    /// <summary>
    /// Encoded bytes already handed to callers; Position and Seek(0, Current) report this value.
    /// </summary>
    protected long FWritten;
    /// <summary>
    /// 64 KiB buffer of encoded lines waiting to be read. FSpoolLen counts the valid bytes in it
    /// and FSpoolOffset counts how many of those have already been copied out.
    /// </summary>
    protected byte[] FSpool;
    protected int FSpoolLen;
    protected long FSpoolOffset;
    protected bool FDisposed;
    /// <summary>
    /// FDisposed makes repeated calls do nothing. The source stream is freed, and the EOL and spool
    /// arrays cleared, only when this stream owns the source.
    /// </summary>
    protected void Dispose()
    {
        if ( !FDisposed )
        {
            if ( FReleaseSourceStream )
            {
                {
                    object sourceStream = FSourceStream;
                    SBUtils.__Global.FreeAndNil( ref sourceStream);
                    FSourceStream = (System.IO.Stream)sourceStream;
                }
                FEOL = null;
                FSpool = null;
            }
            FDisposed = true;
        }
    }
    /// <summary>
    /// Sends IDisposable calls, such as the end of a using block, to the Dispose method above.
    /// </summary>
    void System.IDisposable.Dispose()
    {
        this.Dispose();
    }

    /// <summary>
    /// Count 0 means everything from the source's current position to its end; any other Count is
    /// capped at what remains. The source must report Length and Position, because both are read
    /// here.
    /// </summary>
    public TElGoogleBase64EncodingStream(System.IO.Stream SourceStream, long Count = 0L, int LineLen = 64, TSBEOLMarker EOL = TSBEOLMarker.emCRLF, bool ReleaseSourceStream = false) : base()
    {
        // Rejects zero, negative values and values such as 66. Each line must hold whole
        // 4-character groups, because Read fills a line from LineLen/4*3 source bytes.
        if ( LineLen > 0 ? !(LineLen % 4 == 0) : true )
        {
            throw new EElGoogleDataStorageError("Line length should be a positive value divisible by 4");
        }
        FSourceStream = SourceStream;
        FReleaseSourceStream = ReleaseSourceStream;
        if ( Count == 0 )
        {
            FDocLen = FSourceStream.Length - FSourceStream.Position;
        }
        else
        {
            FDocLen = SBUtils.__Global.Min(Count, FSourceStream.Length - FSourceStream.Position);
        }
        FLineLen = LineLen;
        // The last case produces unbroken base64 with no line ends.
        switch ( EOL )
        {
            case TSBEOLMarker.emCRLF:
                FEOL = SBConstants.__Global.CRLFByteArray;
                break;
            case TSBEOLMarker.emCR:
                FEOL = SBConstants.__Global.CRByteArray;
                break;
            case TSBEOLMarker.emLF:
                FEOL = SBConstants.__Global.LFByteArray;
                break;
            case TSBEOLMarker.emNone:
                FEOL = SBUtils.__Global.EmptyArray();
                break;
        }
        FEOLLen = SBUtils.__Global.GetLength(FEOL);
        // l1 is the number of base64 characters and l2 the number of lines. For example, FDocLen
        // 100 gives l1 = (99/3+1)*4 = 136 and, with LineLen 64, l2 = 135/64+1 = 3. With CRLF the
        // total is 136+2*3 = 142.
        long l1 = ((FDocLen - 1L) / 3L + 1L) * 4L;
        long l2 = (l1 - 1L) / LineLen + 1L;
        // An empty input needs this guard. With FDocLen 0 the formula would give l1 = ((−1)/3+1)*4
        // = 4 in C# integer division, and FTotalOut would be nonzero instead of 0.
        FTotalOut = FDocLen > 0 ? l1 + FEOLLen * l2 : 0L;
        FWritten = 0L;
        // The spool's fixed capacity sets how many lines one refill can produce.
        SBUtils.__Global.SetLength( ref FSpool, 65536);
        FSpoolLen = 0;
        FSpoolOffset = 0L;
        FDisposed = false;
    }
    public override bool CanRead
    {
        get
        {
            return true;
        }
    }
    public override bool CanSeek
    {
        get
        {
            return true;
        }
    }
    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// The full encoded size, known from the constructor onward and not from how much has been
    /// read.
    /// </summary>
    public override long Length
    {
        get
        {
            return FTotalOut;
        }
    }

    public override long Position
    {
        get
        {
            return FWritten;
        }
        set
        {
            
        }
    }

    public override void Flush()
    {
        
    }
    /// <summary>
    /// Only two query forms are answered: (0, End) returns the total size and (0, Current) returns
    /// the bytes served so far. Every other request returns 0 and does not move the read position.
    /// </summary>
    public override long Seek(long Offset, System.IO.SeekOrigin Origin)
    {
        if ( Origin == System.IO.SeekOrigin.End && Offset == 0 )
        {
            return FTotalOut;
        }
        else
        if ( Origin == System.IO.SeekOrigin.Current && Offset == 0 )
        {
            return FWritten;
        }
        else
        {
            return 0L;
        }
    }
    public override void SetLength(long Value)     
    {
        return;
    }
    /// <summary>
    /// Copies spooled encoded bytes into Buffer. When the spool is used up, it refills it with as
    /// many complete lines as fit, reading LineLen/4*3 source bytes per line. The loop ends when
    /// Count is met, when FTotalOut bytes have been served, or when the source returns nothing and
    /// the spool is empty.
    /// </summary>
    public override int Read(byte[] Buffer, int Offset, int Count)     
    {
        int l1, l2, l3, l4;
        byte[] bin = null;
        int i1;
        try 
        {
            i1 = 0;
            l1 = Offset;
            // The FTotalOut check ends the call once the precomputed size has been delivered, even
            // if the spool still holds bytes.
            while ( Count > 0 && FWritten < FTotalOut )
            {
                if ( Count > 0 && FSpoolLen - FSpoolOffset > 0 )
                {
                    // Copies the smaller of what is left in the spool and what the caller still
                    // asked for.
                    l2 = (int)SBUtils.__Global.Min(FSpoolLen - FSpoolOffset, Count);
                    SBUtils.__Global.SBMove( FSpool, (int)FSpoolOffset, Buffer, l1, l2);
                    i1 = i1 + l2;
                    FWritten = FWritten + l2;
                    l1 = l1 + l2;
                    Count = Count - l2;
                    FSpoolOffset = FSpoolOffset + l2;
                }
                // The spool is refilled only when fully used up, so FSpoolOffset and FSpoolLen
                // both restart at 0 and each refill writes from the start of the buffer.
                if ( FSpoolLen - FSpoolOffset == 0 )
                {
                    FSpoolOffset = 0;
                    FSpoolLen = 0;
                    // Source bytes per line. For LineLen 64 this is 48 bytes, which encode to
                    // exactly 64 characters, so full lines never split a 3-byte group.
                    l4 = (FLineLen >> 2) * 3;
                    SBUtils.__Global.SetLength( ref bin, l4);
                    // Adds lines while there is room for more than one full line plus its line
                    // end. With LineLen 64 and CRLF, each line takes 66 bytes: 992 lines fill
                    // 65472 bytes, and the remaining 64 bytes stop the loop.
                    while ( SBUtils.__Global.GetLength(FSpool) - FSpoolLen > FLineLen + FEOLLen )
                    {
                        l3 = FSourceStream.Read(bin, 0, SBUtils.__Global.GetLength(bin));
                        if ( l3 > 0 )
                        {
                            // l4 is both input and output. It goes in as the space allowed for
                            // this line and comes back as the number of characters written, which
                            // is fewer than LineLen when the last read returns less than a full
                            // line of source bytes.
                            l4 = FLineLen;
                            if ( !SBEncoding.__Global.Base64Encode(bin, 0, l3, ref FSpool, FSpoolLen, ref l4, false) )
                            {
                                throw new EElGoogleDataStorageError("Internal error");
                            }
                            FSpoolLen = FSpoolLen + l4;
                            // A line end follows every encoded line, matching the per-line count
                            // used for FTotalOut in the constructor.
                            SBUtils.__Global.SBMove( FEOL, 0, FSpool, FSpoolLen, FEOLLen);
                            FSpoolLen = FSpoolLen + FEOLLen;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The source is exhausted and no new data was spooled, so the call ends early
                    // and returns the bytes copied so far.
                    if ( FSpoolLen == 0 )
                    {
                        break;
                    }
                }
            }
        }
        finally
        {
            bin = null;
        }
        // Returns the number of bytes copied into Buffer, which is 0 once FTotalOut has been
        // reached or the source has nothing left.
        return i1;
    }
    /// <summary>
    /// Written data is ignored; this stream only produces data through Read.
    /// </summary>
    public override void Write(byte[] Buffer, int Offset, int Count)     
    {
        return;
    }

}
/// <summary>
/// A write-only sink that decodes base64 chunks as they arrive and writes the decoded bytes to
/// FDestStream. Because decoder state lives in FContext, a 4-character group split across two Write
/// calls still decodes correctly.
/// </summary>
public class TElGoogleBase64DecodingStream : System.IO.Stream, System.IDisposable
{
    private System.IO.Stream FDestStream;
    private long FRead;
    private long FWritten;
    private bool FReleaseDestStream;
    /// <summary>
    /// Decoder state that spans the stream's whole life. The constructor initializes it, each Write
    /// feeds it, and Dispose finalizes it, and that order is required.
    /// </summary>
    private TSBBase64Context FContext;

    protected internal bool FDisposed;
    /// <summary>
    /// Finalizes the decoder and writes the bytes it still held to the destination before the
    /// destination is released, so the tail of the data is not lost. If the leftover input is
    /// malformed, the exception is thrown before FDisposed is set. The bytes written here are not
    /// added to FWritten.
    /// </summary>
    protected internal void Dispose()
    {
        byte[] bin = null;
        int l1;
        if ( !FDisposed )
        {
            l1 = 4;
            SBUtils.__Global.SetLength( ref bin, l1);
            // l1 goes in as the 4-byte capacity of bin and comes back as the number of final bytes
            // produced.
            if ( !SBPEM.__Global.B64FinalizeDecoding(ref FContext, ref bin, 0, ref l1) )
            {
                throw new EElGoogleBase64DecodingStreamError("Bad base64 data");
            }
            // This must run before FreeAndNil below, while the destination stream is still
            // present.
            FDestStream.Write(bin, 0, l1);
            if ( FReleaseDestStream )
            {
                {
                    object destStream = FDestStream;
                    SBUtils.__Global.FreeAndNil( ref destStream);
                    FDestStream = (System.IO.Stream)destStream;
                }
            }
            bin = null;
            FDisposed = true;
        }
    }
    void System.IDisposable.Dispose()
    {
        this.Dispose();
    }

    /// <summary>
    /// The decoding context is set up here, so Write can be called straight after construction.
    /// </summary>
    public TElGoogleBase64DecodingStream(System.IO.Stream DestStream, long Count = 0L, bool ReleaseDestStream = false) : base()
    {
        FDestStream = DestStream;
        FRead = 0L;
        FWritten = 0L;
        FReleaseDestStream = ReleaseDestStream;
        SBPEM.__Global.B64InitializeDecoding(ref FContext, true);
        FDisposed = false;
    }
    public System.IO.Stream DestStream
    {
        get
        {
            return FDestStream;
        }
    }
    public override bool CanRead
    {
        get
        {
            return false;
        }
    }
    public override bool CanSeek
    {
        get
        {
            return false;
        }
    }
    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Counts decoded bytes forwarded by Write, not base64 characters received.
    /// </summary>
    public override long Length
    {
        get
        {
            return FWritten;
        }
    }

    public override long Position
    {
        get
        {
            return FWritten;
        }
        set
        {
            
        }
    }

    public override void Flush()
    {
        
    }
    public override long Seek(long Offset, System.IO.SeekOrigin Origin)
    {
        if ( Origin == System.IO.SeekOrigin.End && Offset == 0 )
        {
            return FWritten;
        }
        else
        if ( Origin == System.IO.SeekOrigin.Current && Offset == 0 )
        {
            return FWritten;
        }
        else
        {
            return 0L;
        }
    }
    public override void SetLength(long Value)     
    {
        return;
    }
    /// <summary>
    /// Always throws; data can only be pushed in through Write.
    /// </summary>
    public override int Read(byte[] Buffer, int Offset, int Count)     
    {
        throw new EElGoogleBase64DecodingStreamError("Stream not readable");
    }
    public override void Write(byte[] Buffer, int Offset, int Count)     
    {
        byte[] bin = null;
        int l1;
        try 
        {
            // Partial groups carried from earlier writes can add to the output, so the buffer is
            // Count plus the decoder's at most 4 carried bytes. B64Decode sets l1 to the number of
            // bytes it actually produced, which can be 0 when only part of a group has arrived.
            l1 = Count + 4;
            SBUtils.__Global.SetLength( ref bin, l1);
            // If decoding fails, the exception is thrown before anything is written to the
            // destination or counted in FWritten.
            if ( !SBPEM.__Global.B64Decode(ref FContext, Buffer, Offset, Count, ref bin, 0, ref l1) )
            {
                throw new EElGoogleBase64DecodingStreamError("Bad base64 data");
            }
            FDestStream.Write(bin, 0, l1);
            FWritten = FWritten + l1;
        }
        finally
        {
            bin = null;
        }
    }
}
/// <summary>
/// Exception raised for malformed base64 and for reads on the decoding stream; every constructor
/// only passes its arguments to the base class.
/// </summary>
internal class EElGoogleBase64DecodingStreamError : SBUtils.ESecureBlackboxError
{
    public EElGoogleBase64DecodingStreamError(string AMessage) : base(AMessage)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
    {
        
    }
    public EElGoogleBase64DecodingStreamError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
        
    }
}
public partial class TElGooglePrefixedMetadataProcessingStream : System.IO.Stream, System.IDisposable
{
    private System.IO.Stream FDestStream;
    private byte[] FMetadataID;
    private TSBGooglePrefixedMetadataProcessingStreamMetadataFunc FOnMetadata;
    private SBUtils.TNotifyEvent FOnNoMetadata;
    /// <summary>
    /// Holds every byte written while FPrefixProcessed is false and grows by each chunk's full
    /// size.
    /// </summary>
    private byte[] FPrefix;
    /// <summary>
    /// Switches Write from collecting into FPrefix to passing data through to FDestStream.
    /// </summary>
    private bool FPrefixProcessed;
    private long FRead;
    /// <summary>
    /// Counts only bytes passed through after prefix processing; bytes collected into FPrefix are
    /// not included.
    /// </summary>
    private long FWritten;
    private bool FReleaseDestStream;
    private byte[] FMetadata;

    protected internal bool FDisposed;
    /// <summary>
    /// Runs once. The destination stream is freed, and the prefix, metadata-ID and metadata arrays
    /// cleared, only when this stream owns the destination.
    /// </summary>
    protected internal void Dispose()
    {
        if ( !FDisposed )
        {
            if ( FReleaseDestStream )
            {
                {
                    object destStream = FDestStream;
                    SBUtils.__Global.FreeAndNil( ref destStream);
                    FDestStream = (System.IO.Stream)destStream;
                }
                FMetadataID = null;
                FPrefix = null;
                FMetadata = null;
            }
            FDisposed = true;
        }
    }
    void System.IDisposable.Dispose()
    {
        this.Dispose();
    }

    public TElGooglePrefixedMetadataProcessingStream(System.IO.Stream DestStream, byte[] MetadataID, TSBGooglePrefixedMetadataProcessingStreamMetadataFunc OnMetadata, SBUtils.TNotifyEvent OnNoMetadata, bool ReleaseDestStream = false) : base()
    {
        FDestStream = DestStream;
        FRead = 0L;
        FWritten = 0L;
        FReleaseDestStream = ReleaseDestStream;
        // Starts the prefix and metadata as empty arrays, so the first Write appends to a
        // zero-length buffer and Metadata is never null after construction.
        SBUtils.__Global.SetLength( ref FPrefix, 0);
        FPrefixProcessed = false;
        FMetadataID = MetadataID;
        FOnMetadata = OnMetadata;
        FOnNoMetadata = OnNoMetadata;
        SBUtils.__Global.SetLength( ref FMetadata, 0);
        FDisposed = false;
    }
    public System.IO.Stream DestStream
    {
        get
        {
            return FDestStream;
        }
    }
    /// <summary>
    /// Returns the empty array set in the constructor unless something later replaces FMetadata.
    /// </summary>
    public byte[] Metadata
    {
        get
        {
            return FMetadata;
        }
    }
    public override bool CanRead
    {
        get
        {
            return false;
        }
    }
    public override bool CanSeek
    {
        get
        {
            return false;
        }
    }
    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }
    public override long Length
    {
        get
        {
            return FWritten;
        }
    }

    public override long Position
    {
        get
        {
            return FWritten;
        }
        set
        {
            
        }
    }

    public override void Flush()
    {
        
    }
    public override long Seek(long Offset, System.IO.SeekOrigin Origin)
    {
        if ( Origin == System.IO.SeekOrigin.End && Offset == 0 )
        {
            return FWritten;
        }
        else
        if ( Origin == System.IO.SeekOrigin.Current && Offset == 0 )
        {
            return FWritten;
        }
        else
        {
            return 0L;
        }
    }
    public override void SetLength(long Value)     
    {
        return;
    }
    /// <summary>
    /// Always throws; this stream accepts data only through Write.
    /// </summary>
    public override int Read(byte[] Buffer, int Offset, int Count)     
    {
        throw new EElGooglePrefixedMetadataProcessingStreamError("Stream not readable");
    }
    /// <summary>
    /// Before the prefix is processed, each chunk is added to FPrefix and ProcessPrefix is called
    /// again on the whole accumulated buffer. For example, writes of 10 and then 20 bytes give it
    /// 10 bytes and then 30 bytes. After processing, chunks go straight to the destination.
    /// </summary>
    public override void Write(byte[] Buffer, int Offset, int Count)     
    {
        TElGooglePrefixedMetadataProcessingStream self = this;
        if ( !FPrefixProcessed )
        {
            int l1 = SBUtils.__Global.GetLength(FPrefix);
            SBUtils.__Global.SetLength( ref FPrefix, l1 + Count);
            SBUtils.__Global.SBMove( Buffer, Offset, FPrefix, l1, Count);
            self.ProcessPrefix();
        }
        else
        {
            // With no destination stream the chunk is dropped but still counted in FWritten.
            if ( FDestStream != null )
            {
                FDestStream.Write(Buffer, Offset, Count);
            }
            FWritten = FWritten + Count;
        }
    }
}
/// <summary>
/// Exception raised when something tries to read from the prefix-processing stream; every
/// constructor only passes its arguments to the base class.
/// </summary>
internal class EElGooglePrefixedMetadataProcessingStreamError : SBUtils.ESecureBlackboxError
{
    public EElGooglePrefixedMetadataProcessingStreamError(string AMessage) : base(AMessage)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(string Message, int Code, int Fake = 0) : base(Message, Code, Fake)
    {
        
    }
    public EElGooglePrefixedMetadataProcessingStreamError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake)
    {
        
    }
}
/// <summary>
/// Empty common base class shared by the operation parameter classes below.
/// </summary>
internal class TElGoogleBaseParams
{
    public TElGoogleBaseParams()
    {
        
    }
}
/// <summary>
/// Holds the options for listing objects, all set in one constructor and exposed through read-only
/// properties.
/// </summary>
internal class TElGoogleObjectListParams : TElGoogleBaseParams
{
    protected string FBaseFolderID;
    protected string FQuery;
    protected string FAlt;
    protected string FAuthor;
    protected long FStartIndex;
    protected long FMaxResults;
    protected System.DateTime FUpdatedMin;
    protected System.DateTime FUpdatedMax;
    protected string FCategory;
    protected string FTitle;
    protected bool FExactTitle;
    protected System.DateTime FOpenedMin;
    protected System.DateTime FOpenedMax;
    protected string FOwner;
    protected string FWriter;
    protected string FReader;
    protected bool FShowFolders;
    protected bool FShowDeleted;
    protected TSBGoogleEntryOrder FOrderBy;
    public TElGoogleObjectListParams(string BaseFolderID, string Query, string Alt, string Author, long StartIndex, long MaxResults, System.DateTime UpdatedMin, System.DateTime UpdatedMax, string Category, string Title, bool ExactTitle, System.DateTime OpenedMin, System.DateTime OpenedMax, string Owner, string Writer, string Reader, bool ShowFolders, bool ShowDeleted, TSBGoogleEntryOrder OrderBy) : base()
    {
        FBaseFolderID = BaseFolderID;
        FQuery = Query;
        FAlt = Alt;
        FAuthor = Author;
        FStartIndex = StartIndex;
        FMaxResults = MaxResults;
        FUpdatedMin = UpdatedMin;
        FUpdatedMax = UpdatedMax;
        FCategory = Category;
        FTitle = Title;
        FExactTitle = ExactTitle;
        FOpenedMin = OpenedMin;
        FOpenedMax = OpenedMax;
        FOwner = Owner;
        FWriter = Writer;
        FReader = Reader;
        FShowFolders = ShowFolders;
        FShowDeleted = ShowDeleted;
        FOrderBy = OrderBy;
    }
    public string BaseFolderID
    {
        get
        {
            return FBaseFolderID;
        }
    }
    public string Query
    {
        get
        {
            return FQuery;
        }
    }
    public string Alt
    {
        get
        {
            return FAlt;
        }
    }
    public string Author
    {
        get
        {
            return FAuthor;
        }
    }
    public long StartIndex
    {
        get
        {
            return FStartIndex;
        }
    }
    public long MaxResults
    {
        get
        {
            return FMaxResults;
        }
    }
    public System.DateTime UpdatedMin
    {
        get
        {
            return FUpdatedMin;
        }
    }
    public System.DateTime UpdatedMax
    {
        get
        {
            return FUpdatedMax;
        }
    }
    public string Category
    {
        get
        {
            return FCategory;
        }
    }
    public string Title
    {
        get
        {
            return FTitle;
        }
    }
    public bool ExactTitle
    {
        get
        {
            return FExactTitle;
        }
    }
    public System.DateTime OpenedMin
    {
        get
        {
            return FOpenedMin;
        }
    }
    public System.DateTime OpenedMax
    {
        get
        {
            return FOpenedMax;
        }
    }
    public string Owner
    {
        get
        {
            return FOwner;
        }
    }
    public string Writer
    {
        get
        {
            return FWriter;
        }
    }
    public string Reader
    {
        get
        {
            return FReader;
        }
    }
    public bool ShowFolders
    {
        get
        {
            return FShowFolders;
        }
    }
    public bool ShowDeleted
    {
        get
        {
            return FShowDeleted;
        }
    }
    public TSBGoogleEntryOrder OrderBy
    {
        get
        {
            return FOrderBy;
        }
    }
}
/// <summary>
/// Holds the options for reading one object, addressed in one of two ways. The address form that is
/// not used is left at "" or gdtUnknown, so checking ContentSrc or DocType shows which constructor
/// built the object.
/// </summary>
internal class TElGoogleObjectReadParams : TElGoogleBaseParams
{
    protected string FContentSrc;
    protected TSBGoogleDocType FDocType;
    protected string FDocID;
    protected string FExportFormat;
    protected int FSpreadsheetPage;
    protected TSBGoogleDataStorageEncoding FEncoding;
    /// <summary>
    /// Addresses the object by ContentSrc. SpreadsheetPage defaults to −1 when not given.
    /// </summary>
    public TElGoogleObjectReadParams(string ContentSrc, string ExportFormat, TSBGoogleDataStorageEncoding Encoding, int SpreadsheetPage = -1) : base()
    {
        FContentSrc = ContentSrc;
        FExportFormat = ExportFormat;
        FDocType = TSBGoogleDocType.gdtUnknown;
        FDocID = "";
        FSpreadsheetPage = SpreadsheetPage;
        FEncoding = Encoding;
    }
    /// <summary>
    /// Addresses the object by DocType and DocID, and leaves ContentSrc empty.
    /// </summary>
    public TElGoogleObjectReadParams(TSBGoogleDocType DocType, string DocID, string ExportFormat, TSBGoogleDataStorageEncoding Encoding, int SpreadsheetPage = -1) : base()
    {
        FDocID = DocID;
        FDocType = DocType;
        FExportFormat = ExportFormat;
        FContentSrc = "";
        FSpreadsheetPage = SpreadsheetPage;
        FEncoding = Encoding;
    }
    public string ContentSrc
    {
        get
        {
            return FContentSrc;
        }
    }
    public string DocID
    {
        get
        {
            return FDocID;
        }
    }
    public TSBGoogleDocType DocType
    {
        get
        {
            return FDocType;
        }
    }
    public string ExportFormat
    {
        get
        {
            return FExportFormat;
        }
    }
    public int SpreadsheetPage
    {
        get
        {
            return FSpreadsheetPage;
        }
    }
    public TSBGoogleDataStorageEncoding Encoding
    {
        get
        {
            return FEncoding;
        }
    }
}
/// <summary>
/// Holds the options for writing an object, all set in the constructor and exposed through
/// read-only properties.
/// </summary>
internal class TElGoogleObjectWriteParams : TElGoogleBaseParams
{
    protected string FTitle;
    protected TSBGoogleDocType FDocType;
    protected string FContentType;
    protected bool FWritersCanInvite;
    protected bool FConvert;
    protected TSBGoogleDataStorageEncoding FEncoding;
    protected bool FUpdateObject;
    protected bool FOverwriteChanges;
    protected bool FAppend;
    public TElGoogleObjectWriteParams(string Title, TSBGoogleDocType DocType, string ContentType, bool WritersCanInvite, bool Convert, TSBGoogleDataStorageEncoding Encoding, bool UpdateObject, bool OverwriteChanges, bool Append) : base()
    {
        FTitle = Title;
        FDocType = DocType;
        FContentType = ContentType;
        FWritersCanInvite = WritersCanInvite;
        FConvert = Convert;
        FEncoding = Encoding;
        FUpdateObject = UpdateObject;
        FOverwriteChanges = OverwriteChanges;
        FAppend = Append;
    }
    public string Title
    {
        get
        {
            return FTitle;
        }
    }
    public TSBGoogleDocType DocType
    {
        get
        {
            return FDocType;
        }
    }
    public string ContentType
    {
        get
        {
            return FContentType;
        }
    }
    public bool WritersCanInvite
    {
        get
        {
            return FWritersCanInvite;
        }
    }
    public bool Convert
    {
        get
        {
            return FConvert;
        }
    }
    public TSBGoogleDataStorageEncoding Encoding
    {
        get
        {
            return FEncoding;
        }
    }
    public bool UpdateObject
    {
        get
        {
            return FUpdateObject;
        }
    }
    public bool OverwriteChanges
    {
        get
        {
            return FOverwriteChanges;
        }
    }
    public bool Append
    {
        get
        {
            return FAppend;
        }
    }
}
/// <summary>
/// Holds the single value, DestTitle, used for a copy.
/// </summary>
internal class TElGoogleObjectCopyParams : TElGoogleBaseParams
{
    private string FDestTitle;
    public TElGoogleObjectCopyParams(string DestTitle) : base()
    {
        FDestTitle = DestTitle;
    }
    public string DestTitle
    {
        get
        {
            return FDestTitle;
        }
    }
}
/// <summary>
/// Holds the DeletePermanently flag used for a delete.
/// </summary>
internal class TElGoogleObjectDeleteParams : TElGoogleBaseParams
{
    private bool FDeletePermanently;
    public TElGoogleObjectDeleteParams(bool DeletePermanently) : base()
    {
        FDeletePermanently = DeletePermanently;
    }
    public bool DeletePermanently
    {
        get
        {
            return FDeletePermanently;
        }
    }
}
/// <summary>
/// Holds the folder, title, type and ID used to locate an object. Unlike the other parameter
/// classes, its fields are protected internal, so code in the same assembly can change them after
/// construction.
/// </summary>
internal class TElGoogleObjectAcquireParams : TElGoogleBaseParams
{
    protected internal TElGoogleDataStorageObject FFolder;
    protected internal string FTitle;
    protected internal TSBGoogleDocType FDocType;
    protected internal string FDocID;
    public TElGoogleObjectAcquireParams(TElGoogleDataStorageObject Folder, string Title, TSBGoogleDocType DocType, string DocID) : base()
    {
        FFolder = Folder;
        FTitle = Title;
        FDocType = DocType;
        FDocID = DocID;
    }
    public TElGoogleDataStorageObject Folder
    {
        get
        {
            return FFolder;
        }
    }
    public string Title
    {
        get
        {
            return FTitle;
        }
    }
    public TSBGoogleDocType DocType
    {
        get
        {
            return FDocType;
        }
    }
    public string DocID
    {
        get
        {
            return FDocID;
        }
    }
}
}
