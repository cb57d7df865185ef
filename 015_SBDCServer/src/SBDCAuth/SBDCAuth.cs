/*
 * Reads and writes authentication tokens as ASN.1: an outer SEQUENCE holding an OBJECT IDENTIFIER
 * that names the token type, then a SEQUENCE with the type's own body. Each token class has a
 * nested MetaClass singleton that supplies that OID and a factory, and the instance's virtual
 * GetMetaClass picks which one LoadFromStream and SaveToStream use. Subclasses fill or read the
 * inner body through SaveToTag and LoadFromTag. TElCustomAuthenticator runs a step-by-step
 * exchange: StartAuthentication makes the first state, and each ContinueAuthentication call turns
 * a state into a result, the next state and possibly a token.
 */
using System;

using SBUtils;
using SBConstants;
using SBPKCS7;
using SBPKCS7Utils;
using SBPKCS7Defs;
using SBAuthenticatorDefs;
using SBASN1;
using SBASN1Tree;
using SBDC;
using SBSecureTransport;
using System.IO;
using SBDCTypes;
using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBPKCS7Utils.__Global;
using static SBASN1.__Global;

namespace SBDCAuth
{
    /// <summary>
    /// Base token type; the base class carries no body, and subclasses add fields and override
    /// SaveToTag, LoadFromTag, Clear, Validate and GetMetaClass.
    /// </summary>
    public class TElDCAuthToken : TSBDisposableBase
    {
        /// <summary>
        /// Class-level object for a token type, giving its runtime type, its OID and a way to
        /// create an instance without knowing the concrete class.
        /// </summary>
        public class MetaClass
        {
            internal static readonly MetaClass fInstance;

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

            public virtual Type ActualType
            {
                get
                {
                    return typeof(TElDCAuthToken); 
                }
            }

            static MetaClass() 
            {
                fInstance = new MetaClass();
            }


            /// <summary>
            /// The base type's OID is an empty array, so a plain TElDCAuthToken writes an empty OID
            /// and only accepts streams whose OID content is empty.
            /// </summary>
            protected internal virtual byte[] GetAuthTokenOID()
            {
                return EmptyArray();
            }

            public Object @new()
            {
                return new TElDCAuthToken();
            }
        };

        public TElDCAuthToken()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        protected internal virtual void SaveToTag(TElASN1ConstrainedTag Tag)
        {
        }

        protected internal virtual void LoadFromTag(TElASN1ConstrainedTag Tag)
        {
        }

        /// <summary>
        /// Static, so it always goes through the base MetaClass singleton; subclasses hide it with
        /// their own static rather than overriding it.
        /// </summary>
        protected internal static byte[] GetAuthTokenOID()
        {
            return MetaClass.fInstance.GetAuthTokenOID();
        }

        public void LoadFromStream(Stream Stream)
        {
            TElASN1ConstrainedTag T = TElASN1ConstrainedTag.CreateInstance();

            try
            {
                if (!T.LoadFromStream(Stream, 0))
                {
                    throw new EElDCAuthTokenError(4358, "Invalid auth token");
                }

                // Exactly one top-level element is allowed, and it must be a constructed SEQUENCE.
                if (!((T.Count == 1) && (T.GetField(0).CheckType((byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE))), true))))
                {
                    throw new EElDCAuthTokenError(4358, "Invalid auth token");
                }

                TElASN1ConstrainedTag C = (TElASN1ConstrainedTag)T.GetField(0);
                // The SEQUENCE must hold exactly two items: the type OID, then a constructed
                // SEQUENCE carrying the body.
                if ((C.Count != 2) || (!C.GetField(0).CheckType((byte)(SB_ASN1_OBJECT_IDENTIFIER), false)) || (!C.GetField(1).CheckType((byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE))), true)))
                {
                    throw new EElDCAuthTokenError(4358, "Invalid auth token");
                }

                byte[] OID = ((TElASN1SimpleTag)C.GetField(0)).Content;
                // GetMetaClass is virtual, so the expected OID comes from the object's actual
                // type; a stream written by another token type is rejected here before any body
                // parsing.
                if (!CompareContent(GetMetaClass().GetAuthTokenOID(), OID))
                {
                    throw new EElDCAuthTokenError(4358, "Invalid auth token");
                }

                // Body parsing is left to the subclass, which throws its own errors on a malformed
                // body.
                LoadFromTag((TElASN1ConstrainedTag)C.GetField(1));
            }
            finally
            {
                {
                    // The parsed tree is freed on both success and failure.
                    Object tempObject; tempObject = T; SBUtils.__Global.FreeAndNil(ref tempObject); T = (TElASN1ConstrainedTag) tempObject;
                }
            }
        }

        public void SaveToStream(Stream Stream)
        {
            TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();

            try
            {
                // Builds the same two-item layout that LoadFromStream checks: OID first, then the
                // body SEQUENCE.
                Tag.TagId = (byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE)));

                // AddField(false) yields a simple tag and AddField(true) a constrained one,
                // matching the casts.
                TElASN1SimpleTag T = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));

                
                T.TagId = (byte)SB_ASN1_OBJECT_IDENTIFIER;
                
                T.Content = GetMetaClass().GetAuthTokenOID();

                TElASN1ConstrainedTag C = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
                C.TagId = (byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE)));
                SaveToTag(C);

                byte[] Buf = null;
                int Size = 0;
                // The first call runs with no buffer to obtain the encoded size; the buffer is
                // then sized to it, the tree encoded into it, and the length trimmed to the bytes
                // actually written.
                Tag.SaveToBuffer(ref Buf, ref Size);
                SetLength(ref Buf, Size);
                Tag.SaveToBuffer(ref Buf, ref Size);
                SetLength(ref Buf, Size);
                Stream.Write(Buf, 0, Size);
            }
            finally
            {
                {
                    Object tempObject; tempObject = Tag; SBUtils.__Global.FreeAndNil(ref tempObject); Tag = (TElASN1ConstrainedTag) tempObject;
                }
            }
        }

        /// <summary>
        /// The base type has nothing to clear and rejects the call; subclasses with fields override
        /// it.
        /// </summary>
        public virtual void Clear()
        {
            throw new EElAuthenticatorError(4353, "Unsupported operation");            
        }

        public virtual TSBAuthResult Validate()
        {
            return TSBAuthResult.arFailure;
        }

        /// <summary>
        /// Subclasses override this to return their own MetaClass, which is how the save and load
        /// paths find the right OID.
        /// </summary>
        public virtual MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
    }

    /// <summary>
    /// Base for step-by-step authenticators; subclasses supply the first state and the handling of
    /// each state.
    /// </summary>
    public class TElCustomAuthenticator : TSBComponentBase
    {
        protected TSBAuthResult FLastAuthResult;

        protected virtual TElDCAsyncState CreateFirstState(byte[] Data)
        {
            // The base creates no state; subclasses override this to build one from the start
            // data.
            return null;
        }

        protected virtual TSBAuthResult ProcessState(TElDCAsyncState State, ref TElDCAsyncState NextState, ref TElDCAuthToken AuthToken)
        {
            // The default handling fails and clears NextState, so a caller looping until NextState
            // is null stops after one step.
            TSBAuthResult Result = TSBAuthResult.arFailure;
            NextState = null;
            return Result;
        }

        public TElCustomAuthenticator()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public TElDCAsyncState StartAuthentication()
        {
            // With no data, the first state is built from an empty array instead of null.
            return CreateFirstState(EmptyArray());
        }

        public TElDCAsyncState StartAuthentication(byte[] Data)
        {
            return CreateFirstState(Data);
        }

        public TSBAuthResult ContinueAuthentication(TElDCAsyncState State, ref TElDCAsyncState NextState, ref TElDCAuthToken AuthToken)
        {
            TSBAuthResult Result = ProcessState(State, ref NextState, ref AuthToken);
            // Stored so LastAuthResult reports the outcome of the most recent
            // ContinueAuthentication call.
            FLastAuthResult = Result;
            return Result;
        }

        public TSBAuthResult LastAuthResult
        {
            get
            {
                return FLastAuthResult;
            }
        }
    }

    /// <summary>
    /// Token whose body is the encoded to-be-signed data, a hash algorithm identifier and a
    /// signature.
    /// </summary>
    public class TElBasicDCAuthToken : TElDCAuthToken
    {
        public new class MetaClass : TElDCAuthToken.MetaClass
        {
            /// <summary>
            /// Hides the base singleton so code that names this MetaClass gets the subclass
            /// instance.
            /// </summary>
            internal static readonly new MetaClass fInstance;

            public MetaClass() { }

            public static new MetaClass Instance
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
                    return typeof(TElBasicDCAuthToken);
                }
            }

            static MetaClass()
            {
                fInstance = new MetaClass();
            }

            /// <summary>
            /// Supplies the OID that SaveToStream writes and LoadFromStream expects for this token
            /// type.
            /// </summary>
            protected internal override byte[] GetAuthTokenOID()
            {
                return BytesOfString("TODO: Replace with valid OID");
            }


            public new Object @new()
            {
                return new TElBasicDCAuthToken();
            }
        }

        /// <summary>
        /// Holds the complete encoding of the TBS SEQUENCE, header included, as LoadFromTag
        /// captures it.
        /// </summary>
        protected internal byte[] FTBS;
        /// <summary>
        /// Hash algorithm as OID bytes, not as the numeric constant Compose receives.
        /// </summary>
        protected internal byte[] FHashAlgorithm;
        protected internal byte[] FSignature;

        /// <summary>
        /// Copies the inputs, so later changes to the caller's arrays do not affect the token.
        /// </summary>
        protected internal void Compose(byte[] TBS, int HashAlgorithm, byte[] Signature)
        {
            FTBS = CloneArray(TBS);
            FHashAlgorithm = GetOIDByHashAlgorithm(HashAlgorithm);
            FSignature = CloneArray(Signature);
        }

        protected internal override void SaveToTag(TElASN1ConstrainedTag Tag)
        {
            TElASN1SimpleTag T = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
            
            // The TBS bytes are already an encoded SEQUENCE and are written as they are, the form
            // LoadFromTag reads back.
            T.TagId = (byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE)));
            T.Content = CloneArray(FTBS);
            // With no header written, FTBS is emitted as is; with one, the data would be wrapped
            // in a second SEQUENCE and the loaded TBS would no longer match the saved one.
            T.WriteHeader = false;
            
            TElASN1ConstrainedTag HT = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));

            HT.TagId = (byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE)));
            // The hash algorithm is saved as an AlgorithmIdentifier with empty parameters.
            SaveAlgorithmIdentifier(HT, FHashAlgorithm, EmptyArray(), (byte)0, true);

            T = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));

            T.TagId = (byte)(SB_ASN1_OCTET_STRING);
            T.Content = CloneArray(FSignature);
        }

        protected internal override void LoadFromTag(TElASN1ConstrainedTag Tag)
        {
            byte[] Buf = null;

            // The body must have exactly three children in order: SEQUENCE, SEQUENCE, OCTET
            // STRING.
            if (!((Tag.Count == 3) && (Tag.GetField(0).CheckType((byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE))), true)) &&
                (Tag.GetField(1).CheckType((byte)(((byte)SB_ASN1_CONSTRUCTOR | (byte)(SB_ASN1_SEQUENCE))), true)) && (Tag.GetField(2).CheckType((byte)(SB_ASN1_OCTET_STRING), false))))
            {
                throw new EElDCAuthTokenError(4358, "Invalid auth token");
            }

            int Idx = 0;
            // Field 0 is encoded again with the same size-then-write pattern, so FTBS keeps the
            // full tag with its header.
            Tag.GetField(0).SaveToBuffer(ref Buf, ref Idx);
            SetLength(ref Buf, Idx);
            Tag.GetField(0).SaveToBuffer(ref Buf, ref Idx);
            SetLength(ref Buf, Idx);

            FTBS = CloneArray(Buf);
            // Buf is reused to receive the algorithm parameters, which are read and then dropped.
            Buf = EmptyArray();

            // A nonzero result means the AlgorithmIdentifier could not be parsed.
            if (ProcessAlgorithmIdentifier(Tag.GetField(1), ref FHashAlgorithm, ref Buf, false) != 0)
            {
                throw new EElDCAuthTokenError(4358, "Invalid auth token");
            }

            // The signature is the OCTET STRING's content, as SaveToTag writes it.
            FSignature = CloneArray(((TElASN1SimpleTag)Tag.GetField(2)).Content);
            ReleaseArray(ref Buf);
        }

        protected internal new static byte[] GetAuthTokenOID()
        {
            return MetaClass.fInstance.GetAuthTokenOID();
        }

        public TElBasicDCAuthToken()
        {
            // Starts with empty arrays, so saving a token that was never composed writes empty
            // contents.
            SetLength(ref FTBS, 0);
            SetLength(ref FHashAlgorithm, 0);
            SetLength(ref FSignature, 0);
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void Clear()
        {
            // Returns the token to the same empty state as after construction.
            SetLength(ref FTBS, 0);
            SetLength(ref FHashAlgorithm, 0);
            SetLength(ref FSignature, 0);            
        }

        public override TSBAuthResult Validate()
        {
            return TSBAuthResult.arFailure;
        }

        public override TElDCAuthToken.MetaClass GetMetaClass()
        {
            return MetaClass.fInstance;
        }
    }
}
