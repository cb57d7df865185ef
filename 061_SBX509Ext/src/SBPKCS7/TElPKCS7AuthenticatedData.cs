/*
 * Models a PKCS#7 authenticated-data structure as an in-memory object: version, originator
 * certificates, MAC and digest algorithm IDs, content type, content, authenticated and
 * unauthenticated attributes, the MAC value and a recipient list. Content is held as an ordered
 * list of ASN.1 data sources that can be added piece by piece, and the pieces are joined into one
 * array only when Content is read. The encoding of the authenticated attributes is cached on first
 * request. After editing AuthenticatedAttributes, call RecalculateAuthenticatedAttributes so that
 * later reads see the change.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using SBCustomCertStorage;
using SBASN1;
using SBASN1Tree;
using SBUtils;
using SBConstants;
using SBX509;
using SBRDN;
using SBPKCS12;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBStrUtils;
using SBCryptoProvBuiltInSym;
using SBCryptoProvBuiltIn;
using SBCryptoProvBuiltInPKI;
using SBSymmetricCrypto;
using SBSHA;
using SBRandom;
using SBPKIAsync;
using SBPKCS7Utils;

namespace SBPKCS7
{
    [StructLayout(LayoutKind.Auto)]
    public class TElPKCS7AuthenticatedData : System.IDisposable
    {
        internal int FVersion;

        internal TElCustomCertStorage FOriginatorCerts;

        internal byte[] FMacAlgorithm;

        internal byte[] FMacAlgorithmParams;

        internal byte[] FDigestAlgorithm;

        internal byte[] FDigestAlgorithmParams;

        internal byte[] FContentType;

        /// <summary>
        /// Ordered TElASN1DataSource pieces whose concatenation is the content; each added piece is
        /// a new object created by an AddContentPart overload.
        /// </summary>
        internal ArrayList FContentParts;

        internal TElPKCS7Attributes FAuthenticatedAttributes;

        internal TElPKCS7Attributes FUnauthenticatedAttributes;

        internal byte[] FMac;

        /// <summary>
        /// Holds TElPKCS7Recipient objects; indexes returned by AddRecipient refer into this list.
        /// </summary>
        internal ArrayList FRecipientList;

        /// <summary>
        /// Cached encoding of FAuthenticatedAttributes; null or empty means it has not been built
        /// yet.
        /// </summary>
        internal byte[] FAuthenticatedAttributesPlain;

        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        internal bool FDisposed;

        internal TElPKCS7Recipient GetRecipient(int Index)
        {
            TElPKCS7Recipient result;
            // An out-of-range index gives null instead of throwing.
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                result = FRecipientList[Index] as TElPKCS7Recipient;
            }
            else
            {
                result = null;
            }
            return result;
        }

        internal int GetRecipientCount()
        {
            int result;
            result = FRecipientList.Count;
            return result;
        }

        internal byte[] GetAuthenticatedAttributesPlain()
        {
            byte[] result;
            TElASN1ConstrainedTag Tag;
            int OldLen;
            // A non-empty cache is returned as is, even if the attributes have changed since it
            // was built.
            if ((FAuthenticatedAttributesPlain != null) && (FAuthenticatedAttributesPlain.Length > 0))
            {
                result = FAuthenticatedAttributesPlain;
            }
            else
            {
                Tag = new TElASN1ConstrainedTag();
                // The attributes are saved into the tag under tag byte 49.
                SBPKCS7Utils.Unit.SaveAttributes(Tag, FAuthenticatedAttributes, (byte)49);
                // The first SaveToBuffer call runs on an empty buffer with OldLen 0; the buffer is
                // then resized to the OldLen that call leaves, and the tag is saved again into a
                // buffer of that size.
                OldLen = 0;
                SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, OldLen);
                Tag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref OldLen);
                SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, OldLen);
                Tag.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref OldLen);
                result = FAuthenticatedAttributesPlain;
            }
            return result;
        }

        internal int AddContentPart(TElASN1DataSource DataSource)
        {
            int result;
            TElASN1DataSource DataSourceCopy;
            DataSourceCopy = new TElASN1DataSource();
            // The caller's source is cloned into a fresh object that the list holds, rather than
            // storing the caller's instance.
            DataSource.Clone(DataSourceCopy);
            // Returns the new part's index, which equals the part count before the call.
            result = FContentParts.Add(DataSourceCopy);
            return result;
        }

        internal int AddContentPart(byte[] Value)
        {
            int result;
            TElASN1DataSource DataSourceCopy;
            DataSourceCopy = new TElASN1DataSource();
            DataSourceCopy.Init(Value);
            result = FContentParts.Add(DataSourceCopy);
            return result;
        }

        internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
        {
            int result;
            TElASN1DataSource DataSourceCopy;
            DataSourceCopy = new TElASN1DataSource();
            DataSourceCopy.Init(Buffer, StartIndex, Size);
            result = FContentParts.Add(DataSourceCopy);
            return result;
        }

        internal void ClearContentParts()
        {
            FContentParts.Clear();
        }

        internal TElASN1DataSource GetContentPart(int Index)
        {
            TElASN1DataSource result;
            // No range check here: a bad index makes the ArrayList indexer throw.
            result = FContentParts[Index] as TElASN1DataSource;
            return result;
        }

        internal int GetContentPartCount()
        {
            int result;
            result = FContentParts.Count;
            return result;
        }

        internal byte[] GetContent()
        {
            byte[] result;
            result = SBUtils.__Global.EmptyBuffer;
            // Each pass copies the result so far plus the next part into a fresh array. Parts of 3
            // and 5 bytes give an 8-byte result, and no parts give the empty buffer.
            for (int i = 0; i < ContentPartCount; i++)
            {
                byte[] Part = get_ContentParts(i).ToBuffer();
                int ResultLen = result != null ? result.Length : 0;
                int PartLen = Part != null ? Part.Length : 0;
                byte[] Joined = new byte[ResultLen + PartLen];
                if (ResultLen > 0)
                {
                    Array.Copy(result, 0, Joined, 0, ResultLen);
                }
                if (PartLen > 0)
                {
                    Array.Copy(Part, 0, Joined, ResultLen, PartLen);
                }
                result = Joined;
            }
            return result;
        }

        internal void SetContent(byte[] Value)
        {
            // Replaces all existing parts with a single part holding Value.
            ClearContentParts();
            AddContentPart(Value);
        }

        internal TElASN1DataSource GetDataSource()
        {
            TElASN1DataSource result;
            // Reading DataSource on an object with no parts adds an empty part, so
            // ContentPartCount goes from 0 to 1 as a side effect.
            if (GetContentPartCount() == 0)
            {
                FContentParts.Add(new TElASN1DataSource());
            }
            result = GetContentPart(0);
            return result;
        }

        public TElPKCS7AuthenticatedData()
        {
            FRecipientList = new ArrayList();
            FAuthenticatedAttributes = new TElPKCS7Attributes();
            FUnauthenticatedAttributes = new TElPKCS7Attributes();
            FOriginatorCerts = new TElMemoryCertStorage(null);
            FContentParts = new ArrayList();
            FVersion = 0;
            FDisposed = false;
        }

        public virtual void Dispose()
        {
            if (!FDisposed)
            {
                object Tmp;
                // Recipients and content parts are removed from their lists before the lists and
                // the owned attribute and certificate objects are freed.
                FRecipientList.Clear();
                ClearContentParts();
                Tmp = FContentParts;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                FContentParts = Tmp as ArrayList;
                Tmp = FRecipientList;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                FRecipientList = Tmp as ArrayList;
                Tmp = FAuthenticatedAttributes;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                FAuthenticatedAttributes = Tmp as TElPKCS7Attributes;
                Tmp = FUnauthenticatedAttributes;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                FUnauthenticatedAttributes = Tmp as TElPKCS7Attributes;
                Tmp = FOriginatorCerts;
                SBUtils.__Global.FreeAndNil(ref Tmp);
                FOriginatorCerts = Tmp as TElCustomCertStorage;
                FDisposed = true;
            }
        }

        public int AddRecipient()
        {
            int result;
            // Adds an empty recipient and returns its index, for filling through the Recipients
            // indexer.
            result = FRecipientList.Add(new TElPKCS7Recipient());
            return result;
        }

        public bool RemoveRecipient(int Index)
        {
            bool result;
            // Returns false for an out-of-range index instead of throwing; later recipients shift
            // down by one.
            if ((Index >= 0) && (Index < FRecipientList.Count))
            {
                FRecipientList.RemoveAt(Index);
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        public void RecalculateAuthenticatedAttributes()
        {
            // Emptying the cache forces GetAuthenticatedAttributesPlain to re-encode the current
            // attributes.
            SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
            GetAuthenticatedAttributesPlain();
        }

        public int Version
        {
            get
            {
                return FVersion;
            }

            set
            {
                FVersion = value;
            }
        }

        public TElCustomCertStorage OriginatorCerts
        {
            get
            {
                return FOriginatorCerts;
            }
        }

        /// <summary>
        /// Exposed as Recipients; returns null for a bad index.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Recipients")]
        public TElPKCS7Recipient this[int Index]
        {
            get
            {
                return GetRecipient(Index);
            }
        }

        public int RecipientCount
        {
            get
            {
                return GetRecipientCount();
            }
        }

        public byte[] MacAlgorithm
        {
            get
            {
                return FMacAlgorithm;
            }

            set
            {
                FMacAlgorithm = value;
            }
        }

        public byte[] DigestAlgorithm
        {
            get
            {
                return FDigestAlgorithm;
            }

            set
            {
                FDigestAlgorithm = value;
            }
        }

        public byte[] ContentType
        {
            get
            {
                return FContentType;
            }

            set
            {
                FContentType = value;
            }
        }

        /// <summary>
        /// Reading builds a new concatenated array on each access; writing replaces all parts with
        /// one.
        /// </summary>
        public byte[] Content
        {
            get
            {
                return GetContent();
            }

            set
            {
                SetContent(value);
            }
        }

        public TElPKCS7Attributes AuthenticatedAttributes
        {
            get
            {
                return FAuthenticatedAttributes;
            }
        }

        public TElPKCS7Attributes UnauthenticatedAttributes
        {
            get
            {
                return FUnauthenticatedAttributes;
            }
        }

        public byte[] Mac
        {
            get
            {
                return FMac;
            }

            set
            {
                FMac = value;
            }
        }

        /// <summary>
        /// Returns the cached encoding, building it on first use.
        /// </summary>
        public byte[] AuthenticatedAttributesPlain
        {
            get
            {
                return GetAuthenticatedAttributesPlain();
            }
        }

        public TElASN1DataSource get_ContentParts(int Index)
        {
            return GetContentPart(Index);
        }

        public int ContentPartCount
        {
            get
            {
                return GetContentPartCount();
            }
        }

        /// <summary>
        /// Returns the first part, adding an empty one first if there are none.
        /// </summary>
        public TElASN1DataSource DataSource
        {
            get
            {
                return GetDataSource();
            }
        }

    }
}
