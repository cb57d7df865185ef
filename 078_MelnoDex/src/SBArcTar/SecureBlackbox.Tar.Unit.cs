/*
 * Holds the tar unit's shared helper, which copies a byte range from one stream position to
 * another in chunks of up to 256 KB, and the integer codes for tar events and the actions chosen
 * in reply. When both positions are in the same stream, the copy direction is picked so that
 * overlapping ranges are moved without losing bytes.
 */
using System.IO;

namespace SBArcTar
{
    public class __Global
    {
        /// <summary>
        /// Copies Size bytes from SourcePosition to DestPosition, seeking explicitly, so the
        /// streams' current positions are ignored and left wherever the last read or write ends.
        /// </summary>
        internal static void CopyStreamPart(Stream Source, long SourcePosition, Stream Dest, long DestPosition, long Size)
        {
            byte[] Buf = null;
            SBUtils.__Global.SetLength(ref Buf,256 * 1024);
            int ToRead;
            int ActuallyRead;
            // Separate streams cannot overlap, so one seek on each side is enough and sequential
            // reads and writes advance both positions.
            if (!ReferenceEquals(Source, Dest))
            {
                Source.Seek(SourcePosition, SeekOrigin.Begin);
                Dest.Seek(DestPosition, SeekOrigin.Begin);
                while (Size > 0)
                {
                    ToRead = (int)SBUtils.__Global.Min(Size, (long)256 * 1024);
                    ActuallyRead = Source.Read(Buf, 0, ToRead);
                    Dest.Write(Buf, 0, ActuallyRead);
                    Size = Size - ActuallyRead;
                    // A zero-length read means the source ended early; breaking here keeps the
                    // loop from spinning with Size unchanged.
                    if (ActuallyRead == 0)
                        break;
                }
            }
            else
            {
                // Source and Dest are the same - need care moving
                if (SourcePosition > DestPosition)
                {
                    // With the destination before the source, a forward copy only overwrites bytes
                    // already read, because each write ends before the next unread source byte.
                    while (Size > 0)
                    {
                        ToRead = (int)SBUtils.__Global.Min(Size, (long)256 * 1024);
                        Source.Seek(SourcePosition, SeekOrigin.Begin);
                        ActuallyRead = Source.Read(Buf, 0, ToRead);
                        Dest.Seek(DestPosition, SeekOrigin.Begin);
                        Dest.Write(Buf, 0, ActuallyRead);
                        Size = Size - ActuallyRead;
                        SourcePosition = SourcePosition + ActuallyRead;
                        DestPosition = DestPosition + ActuallyRead;
                        if (ActuallyRead == 0)
                            break;
                    }
                }
                else
                {
                    // otherwise we need to start from the end of both streams and go to the beginning
                    if (SourcePosition < DestPosition)
                    {
                        // Copying backward from the end reads later source bytes before they are
                        // overwritten. For example, Source 0, Dest 100K, Size 300K first moves
                        // [44K,300K) to [144K,400K), then [0,44K) to [100K,144K). Equal positions
                        // copy nothing.
                        SourcePosition = SourcePosition + Size;
                        DestPosition = DestPosition + Size;
                        while (Size > 0)
                        {
                            ToRead = (int)SBUtils.__Global.Min(Size, (long)256 * 1024);
                            Source.Seek(SourcePosition - ToRead, SeekOrigin.Begin);
                            ActuallyRead = Source.Read(Buf, 0, ToRead);
                            /* Actually, it is to make sure that the position is set to SourcePosition-ActuallyRead rather than SourcePosition-ToRead */
                            Dest.Seek(DestPosition - ActuallyRead, SeekOrigin.Begin);
                            Dest.Write(Buf, 0, ActuallyRead);
                            SourcePosition = SourcePosition - ActuallyRead;
                            DestPosition = DestPosition - ActuallyRead;
                            Size = Size - ActuallyRead;
                            if (ActuallyRead == 0)
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event and action codes share numeric values, so a value is read as one or the other only
        /// by context.
        /// </summary>
        public const int
            TAR_EVENT_EXTRACTION_FAILED = 0x00001001,
            TAR_EVENT_FILE_ALREADY_EXISTS = 0x00001002,
            TAR_EVENT_CANNOT_CREATE_FILE = 0x00001003,
            TAR_EVENT_DIR_ALREADY_EXISTS = 0x00001004,
            TAR_EVENT_FILE_ALREADY_ADDED = 0x00001005,
            TAR_EVENT_CRC_MISMATCH = 0x00001006,

            TAR_ACTION_IGNORE = 0x00001001,
            TAR_ACTION_ABORT = 0x00001002,
            TAR_ACTION_RETRY = 0x00001003,
            TAR_ACTION_SKIP = 0x00001004;

    }
    /// <summary>
    /// Unit adds no members and exposes the same static members as __Global.
    /// </summary>
    public class Unit: __Global
    {
    }
}
