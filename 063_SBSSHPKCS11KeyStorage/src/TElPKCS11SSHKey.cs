/*
 * Represents an SSH key whose material stays on a PKCS#11 token, holding the session, key ID and
 * the handles of the token's public and private key objects. Update reads the subject and label
 * from those objects. It then copies the RSA or DSA public components from the key material into
 * the SSH key fields and rebuilds the SSH blob, so the handles and key material must be set before
 * it runs. Copy, Clone and Clear keep the token fields in step with the base key state, and the
 * key reports itself as not extractable.
 */
using System.Security;
using SBTypes;
using SBUtils;
using SBSSHKeyStorage;
using SBPublicKeyCrypto;
using SBPKCS11Base;
using SBStrUtils;
using SBASN1;

namespace SBSSHPKCS11KeyStorage
{
    [PopulateAsyncMethodsAttribute(true)]
    public class TElPKCS11SSHKey : TElSSHKey
    {
        protected internal TElPKCS11SessionInfo FSession;
        protected internal byte[] FKeyID;
        /// <summary>
        /// A handle of zero marks that object as absent, so Update skips its lookup; Clear resets
        /// both handles to zero.
        /// </summary>
        protected internal uint FPubHandle;
        protected internal uint FPrivHandle;

        protected internal void Update()
        {
            FKeyFormat = TSBSSHKeyFormat.kfOpenSSH;
            FSubject = SBUtils.__Global.EmptyArray();
            FComment = SBUtils.__Global.EmptyArray();

            TElPKCS11Object obj;
            if (FPubHandle != 0)
            {
                obj = FSession.GetObjectByHandle(FPubHandle);
                if (obj is TElPKCS11PublicKeyObject)
                {
                    FSubject = ((TElPKCS11PublicKeyObject)obj).Subject;
                    FComment = SBStrUtils.__Global.StrToUTF8(obj.ObjectLabel);
                }
            }
            // This check runs after the public object's, so when both handles are set the private
            // key's subject and label replace the public ones.
            if (FPrivHandle != 0)
            {
                obj = FSession.GetObjectByHandle(FPrivHandle);
                if (obj is TElPKCS11PrivateKeyObject)
                {
                    FSubject = ((TElPKCS11PrivateKeyObject)obj).Subject;
                    FComment = SBStrUtils.__Global.StrToUTF8(obj.ObjectLabel);
                }
            }

            // Only RSA and DSA material are copied; any other material type leaves the component
            // fields as they were.
            if (FKeyMaterial is TElRSAKeyMaterial)
            {
                FRSAPublicExponent = SBUtils.__Global.CloneArray(((TElRSAKeyMaterial)FKeyMaterial).PublicExponent);
                FRSAPublicModulus = SBUtils.__Global.CloneArray(((TElRSAKeyMaterial)FKeyMaterial).PublicModulus);
            }
            else if (FKeyMaterial is TElDSAKeyMaterial)
            {
                FDSSP = SBUtils.__Global.CloneArray(((TElDSAKeyMaterial)FKeyMaterial).P);
                FDSSQ = SBUtils.__Global.CloneArray(((TElDSAKeyMaterial)FKeyMaterial).Q);
                FDSSG = SBUtils.__Global.CloneArray(((TElDSAKeyMaterial)FKeyMaterial).G);
                FDSSY = SBUtils.__Global.CloneArray(((TElDSAKeyMaterial)FKeyMaterial).Y);
            }

            // This runs last so the blob is built from the subject, comment and components set
            // above.
            RegenerateSSHBlob();
        }

        protected internal override bool GetIsExtractable()
        {
            // The private key stays on the token, so this key reports that it cannot be exported.
            return false;
        }

        protected internal override void IntSetKeyMaterial(TElPublicKeyMaterial Value)
        {
            base.IntSetKeyMaterial(Value);
        }

        protected internal override void IntSetIsPrivate(bool Value)
        {
            base.IntSetIsPrivate(Value);
        }

        protected internal override void IntSetAlgorithm(int Value)
        {
            base.IntSetAlgorithm(Value);
        }

        public TElPKCS11SSHKey() : base()
        {
            FKeyMaterial = null;
        }

        public override void Destroy()
        {
            if (FKeyMaterial != null)
            {
                object tempObj = FKeyMaterial;
                SBUtils.__Global.FreeAndNil(ref tempObj);
                FKeyMaterial = (TElPublicKeyMaterial)tempObj;
            }
            SBUtils.__Global.ReleaseArray(ref FKeyID);

            base.Destroy();
        }

        public override void Copy(ref TElSSHKey Dest)
        {
            // A null destination gets a fresh instance, and any other key type throws rather than
            // taking a copy without the token fields.
            if (Dest == null)
                Dest = new TElPKCS11SSHKey();
            else if (!(Dest is TElPKCS11SSHKey))
                throw new EElSSHKeyStorageError("Incompatible key object type");

            // Base state is copied first, then the session and key ID array are assigned by
            // reference, so the copy shares them with this key.
            base.Copy(ref Dest);

            ((TElPKCS11SSHKey)Dest).FSession = FSession;
            ((TElPKCS11SSHKey)Dest).FKeyID = FKeyID;
            ((TElPKCS11SSHKey)Dest).FPubHandle = FPubHandle;
            ((TElPKCS11SSHKey)Dest).FPrivHandle = FPrivHandle;
        }

        public override TElSSHKey Clone()
        {
            TElSSHKey result = new TElPKCS11SSHKey();
            // The destination is already this type, so Copy neither creates an instance nor
            // throws.
            Copy(ref result);
            return result;
        }

        public override TElSSHKey CreateObjectInstance()
        {
            return new TElPKCS11SSHKey();
        }

        public override void Clear()
        {
            base.Clear();
            FSession = null;
            FKeyID = SBUtils.__Global.EmptyArray();
            FPubHandle = 0;
            FPrivHandle = 0;
        }

        public byte[] KeyID { get { return FKeyID; } }
    }
}
