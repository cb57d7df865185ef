/*
 * Holds the settings that steer the PKCS#11 crypto provider. They cover which kinds of operation
 * it is used for (public key, symmetric, hashing, non-key), how public keys are imported,
 * thread-safety and alignment switches, a PIN for operations and a default RSA public exponent.
 * Init sets the defaults after the base class has set its own, and Assign copies every setting
 * from another options object of this type. The properties read and write the backing fields
 * directly, and only the RSA exponent is copied defensively.
 */
using SBUtils;
using SBConstants;
using SBCryptoProv;
using SBX509;
using SBPKCS12;
using SBSocket;
using SBPKCS7;
using SBASN1Tree;
using SBCryptoProvPKCS11;

namespace SBCryptoProvPKCS11
{
    /// <summary>
    /// Options related to CRYPTOKI operation
    /// </summary>
    public class TElPKCS11CryptoProviderOptions : TElCustomCryptoProviderOptions
    {
        /// <summary>
        ///  Defines whether the library should use this provider for public key operations
        /// </summary>
        protected internal bool FUseForPublicKeyOperations;

        /// <summary>
        ///  Defines whether the library should use this provider for symmetric key operations
        /// </summary>
        protected internal bool FUseForSymmetricKeyOperations;

        /// <summary>
        ///  Defines whether the library should use this provider for hashing operations
        /// </summary>
        protected internal bool FUseForHashingOperations;

        /// <summary>
        ///  Defines whether the library should use this provider for
        ///  general non-key related operations
        /// </summary>
        protected internal bool FUseForNonPrivateOperations;

        /// <summary>
        ///  Defines whether the library should use this provider for
        ///  indirect hashing operations even if the functionality is implemented by another provider
        /// </summary>
        protected internal bool FForceUseForIndirectHashingOperations;

        /// <summary>
        ///  Defines whether the provider doesn't import public keys on the device until the operation is actually performed.
        ///  True by default.
        /// </summary>
        protected internal bool FDelayedPublicKeyImport;

        /// <summary>
        ///  Defines whether the provider is thread safe. 
        /// </summary>
        protected internal bool FThreadSafe;

        /// <summary>
        ///  Defines whether the provider ignores the list of algorithms reported by the token.
        /// </summary>
        protected internal bool FIgnoreReportedSupportedAlgorithms;

        /// <summary>
        ///  Defines whether the provider tries to normalize source length for hashing operations according to token's limitation. Default value for this property is True
        /// </summary>
        protected internal bool FNormalizeSourceLength;

        /// <summary>
        /// Holds the PIN text for operations; Init sets it to the empty string and Assign copies it
        /// as is.
        /// </summary>
        protected internal string FOperationPIN;

        /// <summary>
        /// Holds the default RSA public exponent bytes, which Init sets to the three bytes 1, 0, 1.
        /// The setter and Assign store copies, so the caller's array can change afterwards without
        /// affecting this object.
        /// </summary>
        protected internal byte[] FDefRSAPublicExponent;

        /// <summary>
        /// Alignment auto-detection switch, which is false after Init.
        /// </summary>
        protected internal bool FAutoDetectStructAlignment;

        /// <summary>
        /// Public-key object creation switch, which is true after Init.
        /// </summary>
        protected internal bool FCreatePublicKeyObjects;

        /// <summary>
        /// Smart key import switch, which is also true after Init.
        /// </summary>
        protected internal bool FSmartKeyImport;

        protected internal override void Init()
        {
            // The base class initialises its own settings first. The assignments below cover only
            // this class's fields, so any new field needs a default here and a matching copy in
            // Assign.
            base.Init();
            FUseForPublicKeyOperations = true;
            FUseForSymmetricKeyOperations = false;
            FUseForHashingOperations = false;
            FUseForNonPrivateOperations = false;
            FForceUseForIndirectHashingOperations = false;
            FDelayedPublicKeyImport = true;
            FThreadSafe = false;
            FIgnoreReportedSupportedAlgorithms = false;
            FNormalizeSourceLength = true;
            FOperationPIN = "";
            // SetLength allocates the three-byte array that is then filled. A later
            // SetDefaultRSAPublicExponent replaces this array with a copy rather than writing into
            // it.
            SBUtils.__Global.SetLength(ref FDefRSAPublicExponent, 3);
            FDefRSAPublicExponent[0] = 1;
            FDefRSAPublicExponent[1] = 0;
            FDefRSAPublicExponent[2] = 1;
            FAutoDetectStructAlignment = false;
            FCreatePublicKeyObjects = true;
            FSmartKeyImport = true;
        }

        protected internal void SetDefaultRSAPublicExponent(byte[] V)
        {
            // Stores a copy of V made by CloneArray, so later edits to the caller's array do not
            // reach the stored exponent.
            FDefRSAPublicExponent = SBUtils.__Global.CloneArray(V);
        }

        public override void Assign(TElCustomCryptoProviderOptions Options)
        {
            // Base settings are copied for any options object. The PKCS#11 fields below are copied
            // only when Options is of this type; otherwise they keep their current values.
            base.Assign(Options);
            if (Options is TElPKCS11CryptoProviderOptions)
            {
                FUseForPublicKeyOperations = (Options as TElPKCS11CryptoProviderOptions).FUseForPublicKeyOperations;
                FUseForSymmetricKeyOperations = (Options as TElPKCS11CryptoProviderOptions).FUseForSymmetricKeyOperations;
                FUseForHashingOperations = (Options as TElPKCS11CryptoProviderOptions).FUseForHashingOperations;
                FUseForNonPrivateOperations = (Options as TElPKCS11CryptoProviderOptions).FUseForNonPrivateOperations;
                FForceUseForIndirectHashingOperations = (Options as TElPKCS11CryptoProviderOptions).FForceUseForIndirectHashingOperations;
                FDelayedPublicKeyImport = (Options as TElPKCS11CryptoProviderOptions).FDelayedPublicKeyImport;
                FThreadSafe = (Options as TElPKCS11CryptoProviderOptions).FThreadSafe;
                FIgnoreReportedSupportedAlgorithms = (Options as TElPKCS11CryptoProviderOptions).FIgnoreReportedSupportedAlgorithms;
                FNormalizeSourceLength = (Options as TElPKCS11CryptoProviderOptions).FNormalizeSourceLength;
                FOperationPIN = (Options as TElPKCS11CryptoProviderOptions).FOperationPIN;
                // The exponent is cloned so that the two options objects do not share one array.
                // The other fields are booleans or a string and are copied directly.
                FDefRSAPublicExponent = SBUtils.__Global.CloneArray((Options as TElPKCS11CryptoProviderOptions).FDefRSAPublicExponent);
                FAutoDetectStructAlignment = (Options as TElPKCS11CryptoProviderOptions).FAutoDetectStructAlignment;
                FCreatePublicKeyObjects = (Options as TElPKCS11CryptoProviderOptions).FCreatePublicKeyObjects;
                FSmartKeyImport = (Options as TElPKCS11CryptoProviderOptions).FSmartKeyImport;
            }
        }

        /// <summary>
        /// Like the other boolean properties below, this is a plain read and write of the backing
        /// field with no validation or side effect; Init sets this one to true.
        /// </summary>
        public bool UseForPublicKeyOperations
        {
            get
            {
                return FUseForPublicKeyOperations;
            }



            set
            {
                FUseForPublicKeyOperations = value;
            }
        }


        public bool UseForSymmetricKeyOperations
        {
            get
            {
                return FUseForSymmetricKeyOperations;
            }



            set
            {
                FUseForSymmetricKeyOperations = value;
            }
        }


        public bool UseForHashingOperations
        {
            get
            {
                return FUseForHashingOperations;
            }



            set
            {
                FUseForHashingOperations = value;
            }
        }


        public bool UseForNonPrivateOperations
        {
            get
            {
                return FUseForNonPrivateOperations;
            }



            set
            {
                FUseForNonPrivateOperations = value;
            }
        }


        public bool ForceUseForIndirectHashingOperations
        {
            get
            {
                return FForceUseForIndirectHashingOperations;
            }



            set
            {
                FForceUseForIndirectHashingOperations = value;
            }
        }


        /// <summary>
        /// True after Init; the setter only changes the flag and does not itself trigger or undo
        /// any import.
        /// </summary>
        public bool DelayedPublicKeyImport
        {
            get
            {
                return FDelayedPublicKeyImport;
            }



            set
            {
                FDelayedPublicKeyImport = value;
            }
        }


        /// <summary>
        /// False after Init; setting it only stores the flag, and this class itself takes no lock.
        /// </summary>
        public bool ThreadSafe
        {
            get
            {
                return FThreadSafe;
            }



            set
            {
                FThreadSafe = value;
            }
        }


        public bool IgnoreReportedSupportedAlgorithms
        {
            get
            {
                return FIgnoreReportedSupportedAlgorithms;
            }



            set
            {
                FIgnoreReportedSupportedAlgorithms = value;
            }
        }


        public bool NormalizeSourceLength
        {
            get
            {
                return FNormalizeSourceLength;
            }



            set
            {
                FNormalizeSourceLength = value;
            }
        }


        /// <summary>
        /// The setter stores any value, including null, without checks.
        /// </summary>
        public string OperationPIN
        {
            get
            {
                return FOperationPIN;
            }



            set
            {
                FOperationPIN = value;
            }
        }


        /// <summary>
        /// The getter returns the stored array itself, while the setter goes through
        /// SetDefaultRSAPublicExponent and stores a copy. Writing into the returned array therefore
        /// changes the stored exponent.
        /// </summary>
        public byte[] DefaultRSAPublicExponent
        {
            get
            {
                return FDefRSAPublicExponent;
            }



            set
            {
                this.SetDefaultRSAPublicExponent(value);
            }
        }


        /// <summary>
        /// False after Init and copied by Assign like the other switches.
        /// </summary>
        public bool AutoDetectStructAlignment
        {
            get
            {
                return FAutoDetectStructAlignment;
            }



            set
            {
                FAutoDetectStructAlignment = value;
            }
        }


        /// <summary>
        /// True after Init; this is plain field access.
        /// </summary>
        public bool CreatePublicKeyObjects
        {
            get
            {
                return FCreatePublicKeyObjects;
            }



            set
            {
                FCreatePublicKeyObjects = value;
            }
        }


        /// <summary>
        /// True after Init; Assign copies it as the last of the PKCS#11 fields.
        /// </summary>
        public bool SmartKeyImport
        {
            get
            {
                return FSmartKeyImport;
            }



            set
            {
                FSmartKeyImport = value;
            }
        }

    }
}
