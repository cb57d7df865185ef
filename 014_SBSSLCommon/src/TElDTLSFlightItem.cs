/*
 * Represents one buffered DTLS message in a flight. It is either a whole record built from a
 * header and a payload, a single handshake fragment with its sequence and offset data, or a bare
 * ChangeCipherSpec marker. Each constructor fills only the fields that apply to its kind and
 * leaves the rest at zero. A comparer orders items by fragment offset so that the fragments of a
 * message can be laid out in sequence.
 */
using System.Collections;

namespace SBSSLCommon
{
    using SBSSLConstants;

    public class TElDTLSFlightItem : SBUtils.TSBDisposableBase
    {
        protected internal byte[] FData;

        protected internal TSSL3ContentType FContentType;

        protected internal int FEpoch;


        // handshake message
        protected internal int FLength;

        protected internal int FMessageSeq;

        protected internal int FFragmentOffset;

        protected internal int FFragmentLength;

        protected internal int FHandshakeType;

        public TElDTLSFlightItem(TSSL3ContentType ContentType, byte[] Header, int HeaderStartIndex,
            int HeaderLen, byte[] Data, int DataStartIndex, int DataLen, int Epoch)
            : base()
        {
            this.FContentType = ContentType;
            this.FEpoch = Epoch;
            // The buffer holds the header followed by the payload: a 13-byte header and a 20-byte
            // payload give a 33-byte FData, with the payload starting at offset 13.
            SBUtils.__Global.SetLength(ref FData, HeaderLen + DataLen);
            SBUtils.__Global.SBMove(Header, HeaderStartIndex, this.FData, 0, HeaderLen);
            SBUtils.__Global.SBMove(Data, DataStartIndex, this.FData, HeaderLen, DataLen);
        }

        /// <summary>
        /// Len is the full handshake message length, while only FragmentLength bytes are copied
        /// from the fragment; Epoch stays 0 in this form.
        /// </summary>
        public TElDTLSFlightItem(int HandshakeType, int Len, int MessageSeq, int FragmentOffset, int FragmentLength,
            byte[] Fragment, int FragmentStartIndex)
            : base()
        {
            this.FLength = Len;
            this.FMessageSeq = MessageSeq;
            this.FFragmentOffset = FragmentOffset;
            this.FFragmentLength = FragmentLength;
            SBUtils.__Global.SetLength(ref FData, FFragmentLength);
            SBUtils.__Global.SBMove(Fragment, FragmentStartIndex, this.FData, 0, FFragmentLength);
            this.FHandshakeType = HandshakeType;
            FContentType = TSSL3ContentType.ctHandshake;
        }

        public TElDTLSFlightItem(TSSL3ContentType ContentType) : base()
        {
            // Only ChangeCipherSpec is accepted here, and any other type raises "Internal error".
            // FData is never allocated, so Data stays null for this kind.
            if (ContentType != TSSL3ContentType.ctChangeCipherSpec)
                throw new SBUtils.ESecureBlackboxError("Internal error");
            this.FLength = 0;
            this.FMessageSeq = 0;
            this.FFragmentOffset = 0;
            this.FFragmentLength = 0;

            FContentType = TSSL3ContentType.ctChangeCipherSpec;
        }

        public override void Destroy()
        {
            {
                SBUtils.__Global.ReleaseArray(ref FData);
                base.Destroy();
            }
        }

        public int Epoch
        {
            get { return this.FEpoch; }
        }

        public TSSL3ContentType ContentType
        {
            get { return this.FContentType; }
        }

        /// <summary>
        /// Hands out the internal array itself, which Destroy later releases.
        /// </summary>
        public byte[] Data
        {
            get { return this.FData; }
        }

        public int Length
        {
            get { return this.FLength; }
        }

        public int MessageSeq
        {
            get { return this.FMessageSeq; }
        }

        public int FragmentOffset
        {
            get { return this.FFragmentOffset; }
        }

        public int FragmentLength
        {
            get { return this.FFragmentLength; }
        }

        public int HandshakeType
        {
            get { return this.FHandshakeType; }
        }
    }

    internal class TFlightItemFragmentOffsetSortFunc : IComparer
    {
        public int Compare(object X, object Y)
        {
            // Sorts ascending by offset using subtraction: offsets 100 and 40 give 60, so the item
            // at 40 sorts first.
            return (((X as TElDTLSFlightItem))).FFragmentOffset - (((Y as TElDTLSFlightItem))).FFragmentOffset;
        }

    }
}
