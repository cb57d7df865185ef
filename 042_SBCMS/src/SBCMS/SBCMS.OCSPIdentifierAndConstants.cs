/*
 * Reads and writes an OCSP identifier, a responder ID plus a time, to and from an ASN.1 tag tree,
 * and holds the CMS option flags, message texts and identifier byte buffers used elsewhere in the
 * namespace. LoadFromTag checks the tag's shape, fills the responder ID by name or by key hash,
 * and then parses the time. SaveToTag builds the same shape back, so a loaded value can be saved
 * again. Clear, the constructor and LoadFromTag share one rule: the OLE Automation zero date
 * stands for "no time".
 */
using System;
using SBConstants;
using SBUtils;
using SBX509;
using SBPKCS7;
using SBPKCS7Utils;
using SBCustomCertStorage;
using SBASN1Tree;
using SBASN1;
using SBOCSPCommon;
using SBOCSPClient;
using SBRSA;
using SBDSA;
using SBTSPCommon;
using SBMath;
using SBWinCertStorage;
using SBHashFunction;
using SBRandom;
namespace SBCMS {
        public class TElCMSOCSPIdentifier : TSBDisposableBase
        {
            /// <summary>
            /// Owned by this identifier: created in the constructor, freed in Dispose, and filled
            /// in place by LoadFromTag and Assign rather than replaced.
            /// </summary>
            protected internal TElOCSPResponderID FResponderID;
            protected internal DateTime FTime;
            /// <summary>
            /// Clear runs before validation, so input that fails the check leaves the identifier
            /// cleared, not holding its old values.
            /// </summary>
            protected internal void LoadFromTag(TElASN1ConstrainedTag Tag)
            {
                Clear();
                // Accepts only tag 48 with exactly two fields, where the first is constructed and
                // the second is tag 24; the thrown text matches SInvalidOCSPIdentifier below.
                if (!(Tag.TagId == 48 && Tag.Count == 2 && Tag.GetField(0).IsConstrained && Tag.GetField(1).CheckType(24, false))) throw new EElCMSError("Invalid OCSP Identifier");
                TElASN1ConstrainedTag FResponderID_Tag = Tag.GetField(0) as TElASN1ConstrainedTag;
                // Tag 161 holds a name and tag 162 holds a key hash. A first field with any other
                // tag, or with an inner field of the wrong count or type, leaves the responder ID
                // empty and raises no error.
                if (FResponderID_Tag.CheckType(161, true))
                {
                    if (FResponderID_Tag.Count == 1 && FResponderID_Tag.GetField(0).CheckType(48, true)) FResponderID.Name.LoadFromTag(FResponderID_Tag.GetField(0) as TElASN1ConstrainedTag, false);
                }
                else if (FResponderID_Tag.CheckType(162, true))
                {
                    if (FResponderID_Tag.Count == 1 && FResponderID_Tag.GetField(0).CheckType(4, false)) FResponderID.SHA1KeyHash = (FResponderID_Tag.GetField(0) as TElASN1SimpleTag).Content;
                }
                TElASN1SimpleTag FTime_Tag = Tag.GetField(1) as TElASN1SimpleTag;
                // The content bytes become a string and are parsed as generalized time; the format
                // check rests on GeneralizedTimeToDateTime.
                FTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(FTime_Tag.Content));
            }

            /// <summary>
            /// Appends fields to Tag and sets its tag to 48, so a freshly created constrained tag
            /// is expected.
            /// </summary>
            protected internal void SaveToTag(TElASN1ConstrainedTag Tag)
            {
                Tag.TagId = 48;
                {
                    TElASN1ConstrainedTag ResponderTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
                    TElASN1SimpleTag SimpleTag;
                    // A key hash of length zero or null picks the name form. The hash form wins
                    // when both a hash and a name are set, so only one of them is ever written.
                    if ((FResponderID.SHA1KeyHash == null ? 0 : FResponderID.SHA1KeyHash.Length) > 0)
                    {
                        ResponderTag.TagId = 162;
                        // The hash is cloned, so later changes to FResponderID do not alter the
                        // saved tree.
                        SimpleTag = ResponderTag.GetField(ResponderTag.AddField(false)) as TElASN1SimpleTag; SimpleTag.TagId = 4; SimpleTag.Content = SBUtils.__Global.CloneBuffer(FResponderID.SHA1KeyHash);
                    }
                    else
                    {
                        ResponderTag.TagId = 161;
                        TElASN1ConstrainedTag NameTag = ResponderTag.GetField(ResponderTag.AddField(true)) as TElASN1ConstrainedTag;
                        FResponderID.Name.SaveToTag(NameTag);
                    }

                    // Written second, matching the field order that LoadFromTag requires.
                    SimpleTag = Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag; SimpleTag.TagId = 24; SimpleTag.Content = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(FTime));
                } ;
            }

            protected override void Dispose(bool Disposing)
            {
                // The guard makes repeated Dispose calls do nothing. The finally block still
                // reaches the base Dispose if freeing the responder ID throws.
                if (!FDisposed)

                    try
                    {
                        if (Disposing)
                        {
                            // FreeAndNil takes a ref object, so the field goes through an object
                            // local and is written back from it.
                            object Obj = FResponderID;
                            SBUtils.__Global.FreeAndNil(ref Obj);
                            FResponderID = Obj as TElOCSPResponderID;
                        }
                    }
                    finally
                    {
                        base.Dispose(Disposing);
                    } ;
            }

            public TElCMSOCSPIdentifier() : base()
            {
                FResponderID = new TElOCSPResponderID();
                // The OLE Automation zero date is the "no time" value, the same one Clear sets.
                FTime = DateTime.FromOADate(0);
            }

            /// <summary>
            /// Source must not be null. The name is copied through Name.Assign and the hash buffer
            /// is cloned, so the two identifiers share no arrays.
            /// </summary>
            public void Assign(TElCMSOCSPIdentifier Source)
            {
                FResponderID.Name.Assign(Source.ResponderID.Name);
                FResponderID.SHA1KeyHash = SBUtils.__Global.CloneBuffer(Source.ResponderID.SHA1KeyHash);
                FTime = Source.FTime;
            }

            public void Clear()
            {
                FResponderID.Clear();
                FTime = DateTime.FromOADate(0);
            }

            /// <summary>
            /// Returns the owned instance itself, so a caller's changes go straight into this
            /// identifier and the object is freed when it is disposed.
            /// </summary>
            public TElOCSPResponderID ResponderID
            {
                get
                {
                    {
                        return FResponderID;
                    }

                }
            }

            public DateTime Time
            {
                get
                {
                    {
                        return FTime;
                    }

                }
                set
                {
                    FTime = value;
                }
            }
        }

    public partial class __Global
    {
        /// <summary>
        /// The option flags are distinct powers of two that combine with bitwise OR; for example 1
        /// | 2 | 4 = 7 sets the first three.
        /// </summary>
        public const int csoInsertMessageDigests = 1;

        public const int csoInsertSigningTime = 2;

        public const int csoInsertContentType = 4;

        public const int csoUseGeneralizedTimeFormat = 8;

        public const int csoIncludeCertToMessage = 16;

        public const int csoIncludeCertToAttributes = 32;

        public const int csoImzagerMIMCompatibility = 64;


        /// <summary>
        /// The {0} placeholders in these texts take a String.Format argument such as an error code.
        /// </summary>
        internal const String SFailedToLoadCMSCode = "Failed to load CMS message, error {0}";

        internal const String SFailedToSaveCMSCode = "Failed to save CMS message, error {0}";

        internal const String SFailedToTimestampSignature = "Failed to timestamp signature (error {0})";

        internal const String SInvalidTSPCMS = "Invalid TSP CMS (error {0})";

        internal const String SUnsupportedAlgorithm = "Unsupported algorithm: {0}";

        internal const String SNoSignedData = "No signed data found";

        internal const String SNoSignedMessage = "No signed message found";

        internal const String SInvalidCountersignature = "Invalid countersignature";

        internal const String SPrivateKeyNotFound = "Private key not found";

        internal const String SCannotSaveToSourceStream = "Cannot save message to source stream";

        internal const String SInvalidSignerID = "Invalid signer identifier";

        internal const String SInvalidOtherHash = "Invalid other hash";

        internal const String SInvalidSignaturePolicy = "Invalid signature policy";

        internal const String SInvalidPolicyQualifier = "Invalid policy qualifier";

        internal const String SInvalidContentHints = "Invalid content hints";

        internal const String SInvalidContentReference = "Invalid content reference";

        internal const String SInvalidSignerLocation = "Invalid signer location";

        internal const String SInvalidCertificateRefs = "Invalid certificate references";

        internal const String SInvalidRevocationRefs = "Invalid revocation references";

        internal const String SInvalidCRLValidatedID = "Invalid CRL validated ID";

        internal const String SInvalidCRLIdentifier = "Invalid CRL Identifier";

        internal const String SInvalidResponsesID = "Invalid OCSP responses ID";

        internal const String SInvalidOCSPIdentifier = "Invalid OCSP Identifier";

        internal const String SInvalidTimestampType = "Invalid timestamp type";

        internal const String SInvalidSigningCertificate = "Invalid signing certificate";

        internal const String SIncompleteChain = "Certificate chain is not complete";

        internal const String SInvalidRevocationValues = "Invalid revocation values";

        internal const String SInvalidMessageImprint = "Invalid message imprint";

        internal const String SCancelledByUser = "Cancelled by user";

        internal const String SESSCertIDSupportsSHA1Only = "ESSCertID type supports only SHA1 hash algorithm";

        internal const String SInvalidHashValue = "Invalid hash value";

        internal const String SUnknownElementInSignatureChain = "Unknown element in signature chain";

        internal const String SBadChain = "Bad certificate chain";

        internal const String SUnexpectedEndOfData = "Unexpected end of data";

        internal const String SInvalidHashAlgorithm = "Invalid hash algorithm";

        internal const String SInternalError = "Internal error";

        internal static readonly TBufferTypeConst SB_OID_SPQ_URI = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0005\u0001";

        internal static readonly TBufferTypeConst SB_OID_SPQ_UNOTICE = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0005\u0002";

        internal static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_ORIGIN = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0001";

        internal static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_RECEIPT = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0002";

        internal static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_DELIVERY = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0003";


        internal static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_SENDER = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0004";

        internal static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_APPROVAL = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0005";

        internal static readonly TBufferTypeConst SB_OID_CTI_PROOF_OF_CREATION = (TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0010\u0006\u0006";
    }
}
