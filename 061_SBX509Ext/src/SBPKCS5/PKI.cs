/*
 * Builds runtime descriptor objects for a set of PKCS5, public-key, OCSP, timestamp and S/MIME
 * types. Each nested descriptor class derives from SecureBlackbox.System.TClassReference, directly
 * or through its parent type's descriptor. Its instance constructor records the described type's
 * handle in FInstanceTypeHandle and, where a parent descriptor exists, stores that descriptor's
 * shared Instance in FClassParent, so the links follow the inheritance of the described types.
 * Each static constructor first stores one shared Instance and then forces the described type's
 * own class constructor. The CreateInstance overloads construct the described type through its
 * matching constructor and return it as object, so code that holds only a descriptor can create
 * instances; the two public-key engine descriptors also report supported algorithms by integer
 * code or OID bytes, plus a name and a description.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SBUtils;
using SBCustomCrypto;
using SBOCSPCommon;
using SBTSPCommon;
using SBMessages;

namespace SBPKCS5
{
    public partial class EElPKCS5Error : Exception 
    {

        ///  Deployment information for EElPKCS5Error.
        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EElPKCS5ErrorClass : SecureBlackbox.System.TClassReference
        {
            //  Default class constructor.
            public EElPKCS5ErrorClass()
            {
                // Root of this descriptor chain. Only the type handle is set and no FClassParent,
                // whereas the descriptors of the three derived PKCS5 errors point back at its Instance.
                FInstanceTypeHandle = typeof(EElPKCS5Error).TypeHandle;
            }

            ///  Deployment static constructor.
            static EElPKCS5ErrorClass()
            {
                // The shared descriptor is stored before the exception type's class constructor is
                // forced on the next line, so anything that initializer reads through Instance
                // already finds it set.
                Instance = new EElPKCS5Error.EElPKCS5ErrorClass();
                // RunClassConstructor runs EElPKCS5Error's type initializer only if it has not run
                // yet; a later call for the same handle does nothing more.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5Error).TypeHandle);
            }

            //  Type register method.
            public virtual object CreateInstance()
            {
                // Virtual, and each PKCS5 error descriptor below overrides it, so a variable typed
                // EElPKCS5ErrorClass that holds, say, the invalid-password descriptor returns an
                // EElPKCS5InvalidPasswordError, not the base type.
                return new EElPKCS5Error();
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance(string message)
            {
                // The message is handed to the exception constructor as given; the result comes
                // back typed as object, so a caller casts it before throwing.
                return new EElPKCS5Error(message);
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance(string message, Exception innerException)
            {
                // Keeps the inner exception chained to the new error, so the original cause stays
                // reachable through the result.
                return new EElPKCS5Error(message, innerException);
            }
        }
            
    }
}
namespace SBPKCS5
{
    public partial class EElPKCS5InternalError : EElPKCS5Error 
    {

        ///  Deployment information for EElPKCS5InternalError.
        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EElPKCS5InternalErrorClass : EElPKCS5Error.EElPKCS5ErrorClass
        {
            //  Default class constructor.
            public EElPKCS5InternalErrorClass()
            {
                // The base descriptor's constructor has already run and set FInstanceTypeHandle to
                // EElPKCS5Error's handle; this line overwrites it, so the derived descriptor
                // reports its own type. Every derived descriptor in this file repeats this
                // overwrite.
                FInstanceTypeHandle = typeof(EElPKCS5InternalError).TypeHandle;
                // Links this descriptor to the parent's shared instance, matching
                // EElPKCS5InternalError deriving from EElPKCS5Error. The field is read when this
                // constructor runs, so FClassParent holds whatever EElPKCS5ErrorClass.Instance holds
                // at that moment, null if it has not yet been stored.
                FClassParent = EElPKCS5Error.EElPKCS5ErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static EElPKCS5InternalErrorClass()
            {
                // Assigning Instance runs the instance constructor above, so the FClassParent link is
                // fixed as part of this static constructor.
                Instance = new EElPKCS5InternalError.EElPKCS5InternalErrorClass();
                // Runs only after Instance is stored, so EElPKCS5InternalError's own initializer
                // sees the descriptor in place.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5InternalError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Overrides the base's parameterless factory, so virtual dispatch through any
                // EElPKCS5ErrorClass reference to this descriptor yields an EElPKCS5InternalError.
                return new EElPKCS5InternalError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message)
            {
                // Same forwarding as the base variant, but builds the internal-error subtype.
                return new EElPKCS5InternalError(message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // Passes the message and inner exception on unchanged to the internal-error
                // constructor.
                return new EElPKCS5InternalError(message, innerException);
            }
        }
            
    }
}
namespace SBPKCS5
{
    public partial class EElPKCS5InvalidParameterError : EElPKCS5Error 
    {

        ///  Deployment information for EElPKCS5InvalidParameterError.
        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EElPKCS5InvalidParameterErrorClass : EElPKCS5Error.EElPKCS5ErrorClass
        {
            //  Default class constructor.
            public EElPKCS5InvalidParameterErrorClass()
            {
                // Replaces the EElPKCS5Error handle that the base descriptor constructor set just
                // before.
                FInstanceTypeHandle = typeof(EElPKCS5InvalidParameterError).TypeHandle;
                // A sibling of the internal-error descriptor: both point at the same parent
                // Instance, so the chain branches at EElPKCS5ErrorClass.
                FClassParent = EElPKCS5Error.EElPKCS5ErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static EElPKCS5InvalidParameterErrorClass()
            {
                // Creating the descriptor here runs the constructor above, which sets both the
                // handle and the parent link.
                Instance = new EElPKCS5InvalidParameterError.EElPKCS5InvalidParameterErrorClass();
                // Forces the invalid-parameter exception's class constructor after the descriptor
                // exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5InvalidParameterError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Parameterless factory for the invalid-parameter error, returned as object.
                return new EElPKCS5InvalidParameterError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message)
            {
                // Builds the invalid-parameter error with the given message.
                return new EElPKCS5InvalidParameterError(message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // Builds the invalid-parameter error, keeping the inner exception as its cause.
                return new EElPKCS5InvalidParameterError(message, innerException);
            }
        }
            
    }
}
namespace SBPKCS5
{
    public partial class EElPKCS5InvalidPasswordError : EElPKCS5Error 
    {

        ///  Deployment information for EElPKCS5InvalidPasswordError.
        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EElPKCS5InvalidPasswordErrorClass : EElPKCS5Error.EElPKCS5ErrorClass
        {
            //  Default class constructor.
            public EElPKCS5InvalidPasswordErrorClass()
            {
                // Overwrites the handle left by the base PKCS5 descriptor constructor with the
                // invalid-password type's handle.
                FInstanceTypeHandle = typeof(EElPKCS5InvalidPasswordError).TypeHandle;
                // Third child of the PKCS5 error descriptor; its parent is the same shared
                // Instance the other two use.
                FClassParent = EElPKCS5Error.EElPKCS5ErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static EElPKCS5InvalidPasswordErrorClass()
            {
                // The shared invalid-password descriptor, stored once by this static constructor.
                Instance = new EElPKCS5InvalidPasswordError.EElPKCS5InvalidPasswordErrorClass();
                // Initializes EElPKCS5InvalidPasswordError itself only after its descriptor is in
                // place.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5InvalidPasswordError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Parameterless factory for the invalid-password error.
                return new EElPKCS5InvalidPasswordError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message)
            {
                // Creates the invalid-password error carrying the given message.
                return new EElPKCS5InvalidPasswordError(message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // Creates the invalid-password error with both message and inner exception.
                return new EElPKCS5InvalidPasswordError(message, innerException);
            }
        }
            
    }
}
namespace SBPublicKeyCrypto
{
    ///'  Base class for public key encryption algorithm keys.
    public partial class TElPublicKeyMaterial : TElKeyMaterial 
    {

        ///  Deployment information for TElPublicKeyMaterial.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElPublicKeyMaterialClass : TElKeyMaterial.TElKeyMaterialClass
        {
            //  Default class constructor.
            public TElPublicKeyMaterialClass()
            {
                // Replaces the key-material handle set by the TElKeyMaterialClass constructor,
                // which runs first as the base.
                FInstanceTypeHandle = typeof(TElPublicKeyMaterial).TypeHandle;
                // Links to the generic key material descriptor; this descriptor's own Instance is
                // in turn the parent of the RSA and DSA key material descriptors below.
                FClassParent = TElKeyMaterial.TElKeyMaterialClass.Instance;
            }

            ///  Deployment static constructor.
            static TElPublicKeyMaterialClass()
            {
                // Stores the shared descriptor that the RSA and DSA key material constructors read
                // as their parent.
                Instance = new TElPublicKeyMaterial.TElPublicKeyMaterialClass();
                // Forces TElPublicKeyMaterial's class constructor once its descriptor is stored.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPublicKeyMaterial).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Overrides the parameterless factory of the key material descriptor, so dispatch
                // through a TElKeyMaterialClass reference to this descriptor yields a
                // TElPublicKeyMaterial.
                return new TElPublicKeyMaterial();
            }
                
        }
            
    }
}
namespace SBPublicKeyCrypto
{
    ///'  The exception raised by TElPublicKeyCrypto and descendants.<P>
    public partial class EElPublicKeyCryptoError : ESecureBlackboxError 
    {

        ///  Deployment information for EElPublicKeyCryptoError.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EElPublicKeyCryptoErrorClass : ESecureBlackboxError.ESecureBlackboxErrorClass
        {
            //  Default class constructor.
            public EElPublicKeyCryptoErrorClass()
            {
                // Takes the place of the ESecureBlackboxError handle set by the base descriptor
                // constructor.
                FInstanceTypeHandle = typeof(EElPublicKeyCryptoError).TypeHandle;
                // Parent is the general error descriptor, as with both OCSP error descriptors
                // further down.
                FClassParent = ESecureBlackboxError.ESecureBlackboxErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static EElPublicKeyCryptoErrorClass()
            {
                // The shared descriptor is created here, which also fixes its parent link.
                Instance = new EElPublicKeyCryptoError.EElPublicKeyCryptoErrorClass();
                // Forces EElPublicKeyCryptoError's class constructor after Instance exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPublicKeyCryptoError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance(string Message)
            {
                // Creates the error with the message only.
                return new EElPublicKeyCryptoError(Message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string Message, int Code,  [DefaultParameterValue(0)] int  Fake)
            {
                // Forwards message, Code and Fake to the three-argument exception constructor
                // unchanged.
                return new EElPublicKeyCryptoError(Message, Code,  Fake);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless factory for the public-key error.
                return new EElPublicKeyCryptoError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // Creates the public-key error with a chained inner exception.
                return new EElPublicKeyCryptoError(message, innerException);
            }
        }
            
    }
}
namespace SBPublicKeyCrypto
{
    ///'  A base class for public key encryption schemes.<P>
    public partial class TElPublicKeyCrypto : TElCustomCrypto 
    {

        ///  Deployment information for TElPublicKeyCrypto.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElPublicKeyCryptoClass : TElCustomCrypto.TElCustomCryptoClass
        {
            //  Default class constructor.
            public TElPublicKeyCryptoClass()
            {
                // Replaces the handle set by TElCustomCryptoClass's constructor with
                // TElPublicKeyCrypto's.
                FInstanceTypeHandle = typeof(TElPublicKeyCrypto).TypeHandle;
                // Parent is the custom crypto descriptor; this descriptor is itself the parent of
                // the RSA and DSA engine descriptors.
                FClassParent = TElCustomCrypto.TElCustomCryptoClass.Instance;
            }

            ///  Deployment static constructor.
            static TElPublicKeyCryptoClass()
            {
                // Stored before the engine class constructor runs; the RSA and DSA engine
                // descriptors read it as FClassParent.
                Instance = new TElPublicKeyCrypto.TElPublicKeyCryptoClass();
                // Forces the TElPublicKeyCrypto type initializer once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPublicKeyCrypto).TypeHandle);
            }

            /// <summary>
            /// The base answers false for every integer code, so a descriptor that does not
            /// override this reports no supported algorithm; the RSA and DSA descriptors override
            /// it with fixed ranges.
            /// </summary>
            protected internal virtual  bool  IsAlgorithmSupported(int  Alg)
            {
                // No algorithm code is accepted at this level.
                return false;
            }

            /// <summary>
            /// Byte-array counterpart of the integer check; the base rejects every OID.
            /// </summary>
            protected internal virtual  bool  IsAlgorithmSupported([In] byte[]  OID)
            {
                // No OID is accepted at this level.
                return false;
            }

            /// <summary>
            /// Placeholder name returned when a subclass descriptor does not override it.
            /// </summary>
            protected internal virtual  string  GetName()
            {
                return "Empty";
            }

            /// <summary>
            /// Base description text; overridden by the RSA and DSA descriptors.
            /// </summary>
            protected internal virtual  string  GetDescription()
            {
                return "Base class for public key encryption. Do not instantiate.";
            }

            ///  Tpye register helper   
            public virtual object CreateInstance([In] byte[] OID)
            {
                // Virtual OID-based factory; the RSA and DSA descriptors override it to build
                // their own engine with the same OID.
                return new TElPublicKeyCrypto(OID);
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance(int Alg)
            {
                // Virtual code-based factory; the value is forwarded to the constructor as given.
                return new TElPublicKeyCrypto(Alg);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless factory for the base engine.
                return new TElPublicKeyCrypto();
            }
        }
    } //  TElPublicKeyCrypto
}
namespace SBPublicKeyCrypto
{
    ///'  Describes the RSA public/private key pair.
    public partial class TElRSAKeyMaterial : TElPublicKeyMaterial, IDisposable 
    {

        ///  Deployment information for TElRSAKeyMaterial.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElRSAKeyMaterialClass : TElPublicKeyMaterial.TElPublicKeyMaterialClass
        {
            //  Default class constructor.
            public TElRSAKeyMaterialClass()
            {
                // Overwrites the TElPublicKeyMaterial handle that the base descriptor constructor
                // set first.
                FInstanceTypeHandle = typeof(TElRSAKeyMaterial).TypeHandle;
                // Both key material descriptors, RSA here and DSA below, point at
                // TElPublicKeyMaterialClass.Instance, matching their shared base class
                // TElPublicKeyMaterial.
                FClassParent = TElPublicKeyMaterial.TElPublicKeyMaterialClass.Instance;
            }

            ///  Deployment static constructor.
            static TElRSAKeyMaterialClass()
            {
                // Shared RSA key material descriptor, created once here.
                Instance = new TElRSAKeyMaterial.TElRSAKeyMaterialClass();
                // Forces TElRSAKeyMaterial's class constructor after its descriptor exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElRSAKeyMaterial).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Overrides the parameterless factory, so a TElPublicKeyMaterialClass reference
                // holding this descriptor produces an RSA key.
                return new TElRSAKeyMaterial();
            }
                
        }
            
    }
}
namespace SBPublicKeyCrypto
{
    ///'  A RSA public key encryption and decryption engine.<P>
    public partial class TElRSAPublicKeyCrypto : TElPublicKeyCrypto, IDisposable 
    {

        ///  Deployment information for TElRSAPublicKeyCrypto.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElRSAPublicKeyCryptoClass : TElPublicKeyCrypto.TElPublicKeyCryptoClass
        {
            //  Default class constructor.
            public TElRSAPublicKeyCryptoClass()
            {
                // Replaces the base engine handle set by the TElPublicKeyCryptoClass constructor.
                FInstanceTypeHandle = typeof(TElRSAPublicKeyCrypto).TypeHandle;
                // Child of the base engine descriptor, alongside the DSA engine descriptor.
                FClassParent = TElPublicKeyCrypto.TElPublicKeyCryptoClass.Instance;
            }

            ///  Deployment static constructor.
            static TElRSAPublicKeyCryptoClass()
            {
                // Creates the shared RSA engine descriptor and so fixes its parent link.
                Instance = new TElRSAPublicKeyCrypto.TElRSAPublicKeyCryptoClass();
                // Forces TElRSAPublicKeyCrypto's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElRSAPublicKeyCrypto).TypeHandle);
            }

            /// <summary>
            /// Accepts two disjoint ranges of codes; for example 3 and 7 give true, while 4, 5, 6,
            /// 13 and any negative value give false.
            /// </summary>
            protected internal override  bool  IsAlgorithmSupported(int  Alg)
            {
                // Operator precedence makes this (0 <= Alg < 4) or (7 <= Alg < 13), so the gap 4
                // to 6 falls outside RSA.
                return  Alg >= 0 && Alg < 4 || Alg >= 7 && Alg < 13;
            }


            /// <summary>
            /// Matches the given bytes against ten fixed OID constants in turn; the || chain stops
            /// at the first match and yields false if none matches.
            /// </summary>
            protected internal override  bool  IsAlgorithmSupported([In] byte[]  OID)
            {
                return  SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
            }


            /// <summary>
            /// Overrides the base placeholder name.
            /// </summary>
            protected internal override  string  GetName()
            {
                return "RSA";
            }


            /// <summary>
            /// Overrides the base description.
            /// </summary>
            protected internal override  string  GetDescription()
            {
                return "Implements base RSA encrypting and signing functionality";
            }


            ///  Tpye register helper   
            public override object CreateInstance([In] byte[] OID)
            {
                // Builds an RSA engine from the OID bytes, forwarded as given.
                return new TElRSAPublicKeyCrypto(OID);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(int Alg)
            {
                // Builds an RSA engine from the integer code, forwarded as given.
                return new TElRSAPublicKeyCrypto(Alg);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless RSA engine factory.
                return new TElRSAPublicKeyCrypto();
            }
        }
    } //  TElRSAPublicKeyCrypto
}
namespace SBPublicKeyCrypto
{
    ///'  Describes the DSA private key.
    public partial class TElDSAKeyMaterial : TElPublicKeyMaterial, IDisposable 
    {

        ///  Deployment information for TElDSAKeyMaterial.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElDSAKeyMaterialClass : TElPublicKeyMaterial.TElPublicKeyMaterialClass
        {
            //  Default class constructor.
            public TElDSAKeyMaterialClass()
            {
                // Replaces the handle set by the TElPublicKeyMaterialClass constructor with the
                // DSA key material type.
                FInstanceTypeHandle = typeof(TElDSAKeyMaterial).TypeHandle;
                // Shares its parent with the RSA key material descriptor.
                FClassParent = TElPublicKeyMaterial.TElPublicKeyMaterialClass.Instance;
            }

            ///  Deployment static constructor.
            static TElDSAKeyMaterialClass()
            {
                // Shared DSA key material descriptor, created once.
                Instance = new TElDSAKeyMaterial.TElDSAKeyMaterialClass();
                // Forces TElDSAKeyMaterial's class constructor after Instance is stored.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElDSAKeyMaterial).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Overrides the parameterless factory to produce a DSA key material object.
                return new TElDSAKeyMaterial();
            }
                
        }
            
    }
}
namespace SBPublicKeyCrypto
{
    ///'  Implements DSA algorithm. 
    public partial class TElDSAPublicKeyCrypto : TElPublicKeyCrypto, IDisposable 
    {

        ///  Deployment information for TElDSAPublicKeyCrypto.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElDSAPublicKeyCryptoClass : TElPublicKeyCrypto.TElPublicKeyCryptoClass
        {
            //  Default class constructor.
            public TElDSAPublicKeyCryptoClass()
            {
                // Overwrites the base engine handle with the DSA engine's handle.
                FInstanceTypeHandle = typeof(TElDSAPublicKeyCrypto).TypeHandle;
                // Second child of the base engine descriptor, next to RSA.
                FClassParent = TElPublicKeyCrypto.TElPublicKeyCryptoClass.Instance;
            }

            ///  Deployment static constructor.
            static TElDSAPublicKeyCryptoClass()
            {
                // Creates the shared DSA engine descriptor and fixes its parent link.
                Instance = new TElDSAPublicKeyCrypto.TElDSAPublicKeyCryptoClass();
                // Forces TElDSAPublicKeyCrypto's type initializer once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElDSAPublicKeyCrypto).TypeHandle);
            }

            protected internal override  bool  IsAlgorithmSupported(int  Alg)
            {
                // Only codes 4 and 5 pass; these fall in the gap RSA rejects, so no code satisfies
                // both descriptors, and code 6 satisfies neither.
                return  Alg >= 4 && Alg < 6;
            }


            protected internal override  bool  IsAlgorithmSupported([In] byte[]  OID)
            {
                // Only two OID constants are accepted; the comparison stops at the first match.
                return  SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1);
            }


            protected internal override  string  GetName()
            {
                // Overrides the base placeholder name.
                return "DSA";
            }


            protected internal override  string  GetDescription()
            {
                // Overrides the base description.
                return "Implements DSA signing functionality";
            }


            ///  Tpye register helper   
            public override object CreateInstance([In] byte[] OID)
            {
                // Builds a DSA engine from the OID bytes as given.
                return new TElDSAPublicKeyCrypto(OID);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(int Alg)
            {
                // Builds a DSA engine from the integer code as given.
                return new TElDSAPublicKeyCrypto(Alg);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless DSA engine factory.
                return new TElDSAPublicKeyCrypto();
            }
        }
    } //  TElDSAPublicKeyCrypto
}
namespace SBPublicKeyCrypto
{
    ///'  A factory class for public key cryptography classes.
    public partial class TElPublicKeyCryptoFactory : IDisposable 
    {

        ///  Deployment information for TElPublicKeyCryptoFactory.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElPublicKeyCryptoFactoryClass : SecureBlackbox.System.TClassReference
        {
            //  Default class constructor.
            public TElPublicKeyCryptoFactoryClass()
            {
                // A chain root like the PKCS5 error descriptor: it derives directly from
                // TClassReference and sets no FClassParent.
                FInstanceTypeHandle = typeof(TElPublicKeyCryptoFactory).TypeHandle;
            }

            ///  Deployment static constructor.
            static TElPublicKeyCryptoFactoryClass()
            {
                // Shared factory descriptor, created before the factory type is initialized.
                Instance = new TElPublicKeyCryptoFactory.TElPublicKeyCryptoFactoryClass();
                // Forces TElPublicKeyCryptoFactory's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPublicKeyCryptoFactory).TypeHandle);
            }

            //  Type register method.
            public virtual object CreateInstance()
            {
                // Virtual, so a descriptor derived from this one could supply another factory
                // type.
                return new TElPublicKeyCryptoFactory();
            }
                
        }
            
    }
}
namespace SBOCSPCommon
{
    ///'  An exception generated by TElOCSPClient when processing replies from the
    ///  OCSP responders.<P>
    public partial class EOCSPParseError : ESecureBlackboxError 
    {

        ///  Deployment information for EOCSPParseError.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EOCSPParseErrorClass : ESecureBlackboxError.ESecureBlackboxErrorClass
        {
            //  Default class constructor.
            public EOCSPParseErrorClass()
            {
                // Overwrites the ESecureBlackboxError handle set by the base descriptor
                // constructor.
                FInstanceTypeHandle = typeof(EOCSPParseError).TypeHandle;
                // Same parent as the public-key error and EElOCSPError descriptors.
                FClassParent = ESecureBlackboxError.ESecureBlackboxErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static EOCSPParseErrorClass()
            {
                // Shared OCSP parse error descriptor, created once.
                Instance = new EOCSPParseError.EOCSPParseErrorClass();
                // Forces EOCSPParseError's class constructor after Instance exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EOCSPParseError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance(string Message)
            {
                // Creates the parse error with the message only.
                return new EOCSPParseError(Message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string Message, int Code,  [DefaultParameterValue(0)] int  Fake)
            {
                // Forwards message, Code and Fake unchanged to the parse error constructor.
                return new EOCSPParseError(Message, Code,  Fake);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless factory for the parse error.
                return new EOCSPParseError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // Creates the parse error with a chained inner exception.
                return new EOCSPParseError(message, innerException);
            }
        }
            
    }
}
namespace SBOCSPCommon
{
    ///'  A base class for TElOCSPClient and TElOCSPServer.
    public partial class TElOCSPClass : Component, IDisposable 
    {

        ///  Deployment information for TElOCSPClass.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElOCSPClassClass : SecureBlackbox.System.TClassReference
        {
            //  Default class constructor.
            public TElOCSPClassClass()
            {
                // Root descriptor for the OCSP types: no parent is set, yet the client and server
                // descriptors use this Instance as their parent.
                FInstanceTypeHandle = typeof(TElOCSPClass).TypeHandle;
            }

            ///  Deployment static constructor.
            static TElOCSPClassClass()
            {
                // Stored first, since the OCSP client and server descriptor constructors read it.
                Instance = new TElOCSPClass.TElOCSPClassClass();
                // Forces TElOCSPClass's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOCSPClass).TypeHandle);
            }

            //  Type register method.
            public virtual object CreateInstance(Component Owner)
            {
                // Owner is passed as a plain Component without conversion, unlike the server
                // factory below.
                return new TElOCSPClass(Owner);
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance()
            {
                // Parameterless factory for the OCSP base class.
                return new TElOCSPClass();
            }
        }
    } //  TElOCSPClass
}
namespace SBOCSPCommon
{
    public partial class EElOCSPError : ESecureBlackboxError 
    {

        ///  Deployment information for EElOCSPError.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class EElOCSPErrorClass : ESecureBlackboxError.ESecureBlackboxErrorClass
        {
            //  Default class constructor.
            public EElOCSPErrorClass()
            {
                // Replaces the handle set by the ESecureBlackboxErrorClass constructor.
                FInstanceTypeHandle = typeof(EElOCSPError).TypeHandle;
                // Parent is the general error descriptor.
                FClassParent = ESecureBlackboxError.ESecureBlackboxErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static EElOCSPErrorClass()
            {
                // Shared OCSP error descriptor, created once.
                Instance = new EElOCSPError.EElOCSPErrorClass();
                // Forces EElOCSPError's class constructor after Instance is stored.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElOCSPError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance(string Message)
            {
                // Creates the OCSP error with the message only.
                return new EElOCSPError(Message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string Message, int Code,  [DefaultParameterValue(0)] int  Fake)
            {
                // Forwards all three arguments to the OCSP error constructor.
                return new EElOCSPError(Message, Code,  Fake);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless factory for the OCSP error.
                return new EElOCSPError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // Creates the OCSP error with a chained inner exception.
                return new EElOCSPError(message, innerException);
            }
        }
            
    }
}
namespace SBOCSPClient
{
    ///'  A class for obtaining the revocation status of certificates using the
    ///  Online Certificate Status Protocol (OCSP) defined in RFC 2560.<P>
    public partial class TElOCSPClient : TElOCSPClass 
    {

        ///  Deployment information for TElOCSPClient.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElOCSPClientClass : TElOCSPClass.TElOCSPClassClass
        {
            //  Default class constructor.
            public TElOCSPClientClass()
            {
                // Overwrites the TElOCSPClass handle set by the base descriptor constructor.
                FInstanceTypeHandle = typeof(TElOCSPClient).TypeHandle;
                // Parent is the OCSP root; this Instance is in turn the parent of the file-based
                // client descriptor.
                FClassParent = TElOCSPClass.TElOCSPClassClass.Instance;
            }

            ///  Deployment static constructor.
            static TElOCSPClientClass()
            {
                // Stored before the client type initializer runs; the file client descriptor reads
                // it.
                Instance = new TElOCSPClient.TElOCSPClientClass();
                // Forces TElOCSPClient's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOCSPClient).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                // Owner goes to the client constructor as a Component, unconverted.
                return new TElOCSPClient(Owner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless client factory.
                return new TElOCSPClient();
            }
        }
    } //  TElOCSPClient
}
namespace SBOCSPClient
{
    ///'  A class for obtaining the revocation status of certificates using the
    ///  Online Certificate Status Protocol (OCSP) defined in RFC 2560.<P>
    public partial class TElFileOCSPClient : TElOCSPClient 
    {

        ///  Deployment information for TElFileOCSPClient.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElFileOCSPClientClass : TElOCSPClient.TElOCSPClientClass
        {
            //  Default class constructor.
            public TElFileOCSPClientClass()
            {
                // Replaces the TElOCSPClient handle that the base client descriptor's constructor
                // set first.
                FInstanceTypeHandle = typeof(TElFileOCSPClient).TypeHandle;
                // Makes the chain three deep: file client, then client, then the OCSP root, which
                // has no parent.
                FClassParent = TElOCSPClient.TElOCSPClientClass.Instance;
            }

            ///  Deployment static constructor.
            static TElFileOCSPClientClass()
            {
                // Shared file client descriptor, created once.
                Instance = new TElFileOCSPClient.TElFileOCSPClientClass();
                // Forces TElFileOCSPClient's class constructor after Instance exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElFileOCSPClient).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                // Owner is forwarded unconverted, as in the client factory.
                return new TElFileOCSPClient(Owner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless file client factory.
                return new TElFileOCSPClient();
            }
        }
    } //  TElFileOCSPClient
}
namespace SBOCSPServer
{
    public partial class TElOCSPServer : TElOCSPClass 
    {

        ///  Deployment information for TElOCSPServer.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElOCSPServerClass : TElOCSPClass.TElOCSPClassClass
        {
            //  Default class constructor.
            public TElOCSPServerClass()
            {
                // Overwrites the TElOCSPClass handle set by the base descriptor constructor.
                FInstanceTypeHandle = typeof(TElOCSPServer).TypeHandle;
                // Sibling of the client descriptor under the OCSP root.
                FClassParent = TElOCSPClass.TElOCSPClassClass.Instance;
            }

            ///  Deployment static constructor.
            static TElOCSPServerClass()
            {
                // Shared server descriptor, created once.
                Instance = new TElOCSPServer.TElOCSPServerClass();
                // Forces TElOCSPServer's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOCSPServer).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                // The as-cast yields null when Owner is not a TSBComponentBase; a plain Component,
                // or null, reaches the server constructor as null.
                return new TElOCSPServer(Owner as SBUtils.TSBComponentBase);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless server factory.
                return new TElOCSPServer();
            }
        }
    } //  TElOCSPServer
}
namespace SBTSPServer
{
    ///'  A class for constructing the timestamp info of the TElCustomTSPServer-generated timestamp tokens.<P>
    public partial class TElServerTSPInfo : TElTSPInfo 
    {

        ///  Deployment information for TElServerTSPInfo.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElServerTSPInfoClass : TElTSPInfo.TElTSPInfoClass
        {
            //  Default class constructor.
            public TElServerTSPInfoClass()
            {
                // Replaces the handle set by the TElTSPInfoClass constructor with the server info
                // type.
                FInstanceTypeHandle = typeof(TElServerTSPInfo).TypeHandle;
                // Parent is the timestamp info descriptor.
                FClassParent = TElTSPInfo.TElTSPInfoClass.Instance;
            }

            ///  Deployment static constructor.
            static TElServerTSPInfoClass()
            {
                // Shared server info descriptor, created once.
                Instance = new TElServerTSPInfo.TElServerTSPInfoClass();
                // Forces TElServerTSPInfo's class constructor after Instance exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElServerTSPInfo).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Overrides the parameterless factory, so dispatch through a TElTSPInfoClass
                // reference to this descriptor yields a TElServerTSPInfo.
                return new TElServerTSPInfo();
            }
                
        }
            
    }
}
namespace SBTSPServer
{
    ///'  A class for running and operating the timestamp servers.<P>
    public partial class TElCustomTSPServer : TElTSPClass 
    {

        ///  Deployment information for TElCustomTSPServer.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElCustomTSPServerClass : TElTSPClass.TElTSPClassClass
        {
            //  Default class constructor.
            public TElCustomTSPServerClass()
            {
                // Overwrites the TElTSPClass handle set by the base descriptor constructor.
                FInstanceTypeHandle = typeof(TElCustomTSPServer).TypeHandle;
                // Parent is the timestamp class descriptor; this Instance in turn parents the file
                // server descriptor.
                FClassParent = TElTSPClass.TElTSPClassClass.Instance;
            }

            ///  Deployment static constructor.
            static TElCustomTSPServerClass()
            {
                // Stored first, because the file timestamp server descriptor constructor reads it.
                Instance = new TElCustomTSPServer.TElCustomTSPServerClass();
                // Forces TElCustomTSPServer's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCustomTSPServer).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                // Same as-cast as the OCSP server: an owner that is not a TSBComponentBase becomes
                // null.
                return new TElCustomTSPServer(Owner as SBUtils.TSBComponentBase);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless custom timestamp server factory.
                return new TElCustomTSPServer();
            }
        }
    } //  TElCustomTSPServer
}
namespace SBTSPServer
{
    ///'  A file-based timestamp server.<P>
    public partial class TElFileTSPServer : TElCustomTSPServer 
    {

        ///  Deployment information for TElFileTSPServer.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElFileTSPServerClass : TElCustomTSPServer.TElCustomTSPServerClass
        {
            //  Default class constructor.
            public TElFileTSPServerClass()
            {
                // Replaces the custom server handle set by the base descriptor constructor.
                FInstanceTypeHandle = typeof(TElFileTSPServer).TypeHandle;
                // The parent is the custom server's shared Instance, which is stored in that
                // descriptor's static constructor.
                FClassParent = TElCustomTSPServer.TElCustomTSPServerClass.Instance;
            }

            ///  Deployment static constructor.
            static TElFileTSPServerClass()
            {
                // Shared file server descriptor, created once.
                Instance = new TElFileTSPServer.TElFileTSPServerClass();
                // Forces TElFileTSPServer's class constructor after Instance is stored.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElFileTSPServer).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                // Owner is narrowed with as, so a non-TSBComponentBase owner arrives as null.
                return new TElFileTSPServer(Owner as SBUtils.TSBComponentBase);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless file timestamp server factory.
                return new TElFileTSPServer();
            }
        }
    } //  TElFileTSPServer
}
namespace SBSMIMESignatures
{
    ///'  Signs messages per the S/MIME v3 specification.<P>
    public partial class TElSMIMEMessageSigner : TElMessageSigner 
    {

        ///  Deployment information for TElSMIMEMessageSigner.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElSMIMEMessageSignerClass : TElMessageSigner.TElMessageSignerClass
        {
            //  Default class constructor.
            public TElSMIMEMessageSignerClass()
            {
                // Overwrites the TElMessageSigner handle set by the base descriptor constructor.
                FInstanceTypeHandle = typeof(TElSMIMEMessageSigner).TypeHandle;
                // Parent is the general message signer descriptor.
                FClassParent = TElMessageSigner.TElMessageSignerClass.Instance;
            }

            ///  Deployment static constructor.
            static TElSMIMEMessageSignerClass()
            {
                // Shared S/MIME signer descriptor, created once.
                Instance = new TElSMIMEMessageSigner.TElSMIMEMessageSignerClass();
                // Forces TElSMIMEMessageSigner's class constructor once.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSMIMEMessageSigner).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component AOwner)
            {
                // AOwner is passed as a Component without narrowing, unlike the server factories.
                return new TElSMIMEMessageSigner(AOwner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless S/MIME signer factory.
                return new TElSMIMEMessageSigner();
            }
        }
    } //  TElSMIMEMessageSigner
}
namespace SBSMIMESignatures
{
    public partial class TElSMIMEMessageVerifier : TElMessageVerifier 
    {

        ///  Deployment information for TElSMIMEMessageVerifier.

        [ComVisible(false)]
        [CLSCompliant(false)]
        public new partial class TElSMIMEMessageVerifierClass : TElMessageVerifier.TElMessageVerifierClass
        {
            //  Default class constructor.
            public TElSMIMEMessageVerifierClass()
            {
                // Replaces the TElMessageVerifier handle set by the base descriptor constructor.
                FInstanceTypeHandle = typeof(TElSMIMEMessageVerifier).TypeHandle;
                // Parent is the general message verifier descriptor, mirroring the signer's link
                // to the signer descriptor.
                FClassParent = TElMessageVerifier.TElMessageVerifierClass.Instance;
            }

            ///  Deployment static constructor.
            static TElSMIMEMessageVerifierClass()
            {
                // Shared S/MIME verifier descriptor, created once.
                Instance = new TElSMIMEMessageVerifier.TElSMIMEMessageVerifierClass();
                // Forces TElSMIMEMessageVerifier's class constructor after Instance exists.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSMIMEMessageVerifier).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component AOwner)
            {
                // AOwner is forwarded unconverted to the verifier constructor.
                return new TElSMIMEMessageVerifier(AOwner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                // Parameterless S/MIME verifier factory.
                return new TElSMIMEMessageVerifier();
            }
        }
    } //  TElSMIMEMessageVerifier
}
