/*
 * Holds an OCSP responder identity as a distinguished name plus a SHA-1 key hash byte array. The
 * name object is created in the constructor, owned by this instance and freed on disposal. Name
 * has no setter, so callers edit that object in place rather than replacing it.
 */
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBRDN;
using SBStrUtils;
using SBUtils;
using SBX509;

namespace SBOCSPClient
{
    public class TElOCSPResponderID : TSBDisposableBase
    {
        protected internal TElRelativeDistinguishedName FName;

        protected internal byte[] FSHA1KeyHash;

        protected override void Dispose(bool Disposing)
        {
            if (!FDisposed)
            {
                try
                {
                    // The name is freed only on explicit disposal, not on the finalizer path.
                    if (Disposing)
                    {
                        object Tmp = FName;
                        SBUtils.__Global.FreeAndNil(ref Tmp);
                        FName = Tmp as TElRelativeDistinguishedName;
                    }
                }
                finally
                {
                    base.Dispose(Disposing);
                }
            }
        }

        public TElOCSPResponderID()
            : base()
        {
            FName = new TElRelativeDistinguishedName();
        }

        public void Clear()
        {
            // The hash is reset to the shared empty buffer and the name is emptied in place, so
            // references obtained from Name stay valid.
            FSHA1KeyHash = SBUtils.__Global.EmptyBuffer;
            FName.Clear();
        }

        public TElRelativeDistinguishedName Name
        {
            get
            {
                return FName;
            }
        }

        public byte[] SHA1KeyHash
        {
            get
            {
                return FSHA1KeyHash;
            }

            set
            {
                FSHA1KeyHash = value;
            }
        }

    }
}
