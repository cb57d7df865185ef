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
        public new partial class dp : SecureBlackbox.System.TClassReference
        {
            //  Default class constructor.
            public dp()
            {
                // Root of this descriptor chain. Only the type handle is set and no FClassParent,
                // whereas the descriptors of the three derived PKCS5 errors point back at jl.
                FInstanceTypeHandle = typeof(EElPKCS5Error).TypeHandle;
            }

            ///  Deployment static constructor.
            static dp()
            {
                jl = new EElPKCS5Error.dp();
                // The shared instance is stored before the described type's static constructor is
                // forced to run. RunClassConstructor runs that constructor at most once, so
                // calling it again after it has already run has no further effect.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5Error).TypeHandle);
            }

            //  Type register method.
            public virtual object CreateInstance()
            {
                // Virtual here so each derived error's descriptor overrides it and returns its own
                // exception type from the same call. The three overloads mirror the exception's
                // constructors.
                return new EElPKCS5Error();
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance(string message)
            {
                // The message is passed straight to the exception constructor.
                return new EElPKCS5Error(message);
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance(string message, Exception innerException)
            {
                // Both the message and the inner exception are passed through to the exception
                // constructor.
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
        public new partial class dq : EElPKCS5Error.dp
        {
            //  Default class constructor.
            public dq()
            {
                FInstanceTypeHandle = typeof(EElPKCS5InternalError).TypeHandle;
                // Links this descriptor to the parent's shared instance, matching
                // EElPKCS5InternalError deriving from EElPKCS5Error. The field is read when this
                // constructor runs, so FClassParent holds whatever jl holds at that moment, null
                // if it has not yet been stored.
                FClassParent = EElPKCS5Error.dp.jl;
            }

            ///  Deployment static constructor.
            static dq()
            {
                // Assigning jm runs the instance constructor above, so the FClassParent link is
                // fixed as part of this static constructor.
                jm = new EElPKCS5InternalError.dq();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5InternalError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                return new EElPKCS5InternalError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message)
            {
                return new EElPKCS5InternalError(message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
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
        public new partial class dr : EElPKCS5Error.dp
        {
            //  Default class constructor.
            public dr()
            {
                FInstanceTypeHandle = typeof(EElPKCS5InvalidParameterError).TypeHandle;
                // Points at the same parent instance as the internal-error descriptor; both errors
                // derive directly from EElPKCS5Error.
                FClassParent = EElPKCS5Error.dp.jl;
            }

            ///  Deployment static constructor.
            static dr()
            {
                jn = new EElPKCS5InvalidParameterError.dr();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5InvalidParameterError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                return new EElPKCS5InvalidParameterError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message)
            {
                return new EElPKCS5InvalidParameterError(message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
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
        public new partial class ds : EElPKCS5Error.dp
        {
            //  Default class constructor.
            public ds()
            {
                FInstanceTypeHandle = typeof(EElPKCS5InvalidPasswordError).TypeHandle;
                // Points at the same parent instance as the other two PKCS5 error descriptors,
                // matching the shared base class.
                FClassParent = EElPKCS5Error.dp.jl;
            }

            ///  Deployment static constructor.
            static ds()
            {
                jo = new EElPKCS5InvalidPasswordError.ds();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPKCS5InvalidPasswordError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                return new EElPKCS5InvalidPasswordError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message)
            {
                return new EElPKCS5InvalidPasswordError(message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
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
        public new partial class dt : TElKeyMaterial.TElKeyMaterialClass
        {
            //  Default class constructor.
            public dt()
            {
                // Matches the type the single factory method below constructs.
                FInstanceTypeHandle = typeof(TElPublicKeyMaterial).TypeHandle;
                // FClassParent is taken from the key material base's descriptor, matching
                // TElPublicKeyMaterial deriving from TElKeyMaterial.
                FClassParent = TElKeyMaterial.TElKeyMaterialClass.Instance;
            }

            ///  Deployment static constructor.
            static dt()
            {
                jp = new TElPublicKeyMaterial.dt();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPublicKeyMaterial).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Only a parameterless overload is provided, so derived key material descriptors
                // override just this one.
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
        public new partial class du : ESecureBlackboxError.ESecureBlackboxErrorClass
        {
            //  Default class constructor.
            public du()
            {
                FInstanceTypeHandle = typeof(EElPublicKeyCryptoError).TypeHandle;
                // FClassParent is taken from ESecureBlackboxError's descriptor, matching the
                // exception's base class.
                FClassParent = ESecureBlackboxError.ESecureBlackboxErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static du()
            {
                jq = new EElPublicKeyCryptoError.du();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElPublicKeyCryptoError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance(string Message)
            {
                return new EElPublicKeyCryptoError(Message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string Message, int Code,  [DefaultParameterValue(0)] int  Fake)
            {
                // Code and Fake are forwarded unchanged. The attribute only records 0 as Fake's
                // default value.
                return new EElPublicKeyCryptoError(Message, Code,  Fake);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                return new EElPublicKeyCryptoError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
                // The message and inner exception are forwarded unchanged.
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
        public new partial class dv : TElCustomCrypto.TElCustomCryptoClass
        {
            //  Default class constructor.
            public dv()
            {
                // Matches the type every factory overload below constructs.
                FInstanceTypeHandle = typeof(TElPublicKeyCrypto).TypeHandle;
                // FClassParent is taken from TElCustomCrypto's descriptor, matching
                // TElPublicKeyCrypto deriving from TElCustomCrypto.
                FClassParent = TElCustomCrypto.TElCustomCryptoClass.Instance;
            }

            ///  Deployment static constructor.
            static dv()
            {
                jr = new TElPublicKeyCrypto.dv();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPublicKeyCrypto).TypeHandle);
            }

            /// <summary>
            /// The base engine reports no algorithm number as supported, so a number is supported
            /// only where a derived engine overrides this.
            /// </summary>
            protected internal virtual  bool  IsAlgorithmSupported(int  Alg)
            {
                return false;
            }

            /// <summary>
            /// Likewise, no identifier is supported by the base engine. The RSA and DSA engines
            /// override this with their own identifier lists.
            /// </summary>
            protected internal virtual  bool  IsAlgorithmSupported([In] byte[]  OID)
            {
                return false;
            }

            /// <summary>
            /// A placeholder name for the base engine. The RSA and DSA descriptors override it with
            /// "RSA" and "DSA".
            /// </summary>
            protected internal virtual  string  GetName()
            {
                return "Empty";
            }

            /// <summary>
            /// This text is returned for the base engine only. The RSA and DSA descriptors override
            /// it with their own descriptions.
            /// </summary>
            protected internal virtual  string  GetDescription()
            {
                return "Base class for public key encryption. Do not instantiate.";
            }

            ///  Tpye register helper   
            public virtual object CreateInstance([In] byte[] OID)
            {
                // Virtual here so the RSA and DSA descriptors override it and construct their own
                // engine from the same identifier.
                return new TElPublicKeyCrypto(OID);
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance(int Alg)
            {
                // Virtual for the same reason, taking an algorithm number instead of an
                // identifier.
                return new TElPublicKeyCrypto(Alg);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class dw : TElPublicKeyMaterial.dt
        {
            //  Default class constructor.
            public dw()
            {
                FInstanceTypeHandle = typeof(TElRSAKeyMaterial).TypeHandle;
                // Both key material descriptors, RSA here and DSA below, point at jp, matching
                // their shared base class TElPublicKeyMaterial.
                FClassParent = TElPublicKeyMaterial.dt.jp;
            }

            ///  Deployment static constructor.
            static dw()
            {
                js = new TElRSAKeyMaterial.dw();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElRSAKeyMaterial).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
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
        public new partial class dx : TElPublicKeyCrypto.dv
        {
            //  Default class constructor.
            public dx()
            {
                FInstanceTypeHandle = typeof(TElRSAPublicKeyCrypto).TypeHandle;
                // Points at the base engine's shared instance, matching TElRSAPublicKeyCrypto
                // deriving from TElPublicKeyCrypto.
                FClassParent = TElPublicKeyCrypto.dv.jr;
            }

            ///  Deployment static constructor.
            static dx()
            {
                jt = new TElRSAPublicKeyCrypto.dx();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElRSAPublicKeyCrypto).TypeHandle);
            }

            protected internal override  bool  IsAlgorithmSupported(int  Alg)
            {
                // && binds tighter than ||, so this reads (0 <= Alg < 4) or (7 <= Alg < 13). 0 to
                // 3 and 7 to 12 pass; 4, 5, 6, negatives and 13 upward return false. Only 4 and 5
                // pass the DSA engine's check, and 6 passes neither.
                return  Alg >= 0 && Alg < 4 || Alg >= 7 && Alg < 13;
            }


            protected internal override  bool  IsAlgorithmSupported([In] byte[]  OID)
            {
                // Compares OID with CompareContent against ten identifiers: plain RSA encryption,
                // the seven hash-with-RSA ones (MD2, MD5, SHA1, SHA224, SHA256, SHA384, SHA512),
                // PSS and OAEP. The || chain stops at the first match, so reordering changes no
                // result. Any other identifier returns false.
                return  SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD2_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_MD5_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA1_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA224_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA256_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA384_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_SHA512_RSAENCRYPTION)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAPSS)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_RSAOAEP);
            }


            protected internal override  string  GetName()
            {
                return "RSA";
            }


            protected internal override  string  GetDescription()
            {
                return "Implements base RSA encrypting and signing functionality";
            }


            ///  Tpye register helper   
            public override object CreateInstance([In] byte[] OID)
            {
                // Constructs the RSA engine from the identifier as given. This method does not
                // call the identifier check above.
                return new TElRSAPublicKeyCrypto(OID);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(int Alg)
            {
                // Constructs the RSA engine from the number as given. This method does not call
                // the range check above.
                return new TElRSAPublicKeyCrypto(Alg);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class dy : TElPublicKeyMaterial.dt
        {
            //  Default class constructor.
            public dy()
            {
                FInstanceTypeHandle = typeof(TElDSAKeyMaterial).TypeHandle;
                // Same parent instance as the RSA key material descriptor.
                FClassParent = TElPublicKeyMaterial.dt.jp;
            }

            ///  Deployment static constructor.
            static dy()
            {
                ju = new TElDSAKeyMaterial.dy();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElDSAKeyMaterial).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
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
        public new partial class dz : TElPublicKeyCrypto.dv
        {
            //  Default class constructor.
            public dz()
            {
                FInstanceTypeHandle = typeof(TElDSAPublicKeyCrypto).TypeHandle;
                // Same parent instance as the RSA engine's descriptor; both engines derive
                // directly from TElPublicKeyCrypto.
                FClassParent = TElPublicKeyCrypto.dv.jr;
            }

            ///  Deployment static constructor.
            static dz()
            {
                jv = new TElDSAPublicKeyCrypto.dz();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElDSAPublicKeyCrypto).TypeHandle);
            }

            protected internal override  bool  IsAlgorithmSupported(int  Alg)
            {
                // Only 4 and 5 are accepted. None of the numbers the RSA engine accepts (0 to 3, 7
                // to 12) passes here, so the two engines never both report support for one number.
                return  Alg >= 4 && Alg < 6;
            }


            protected internal override  bool  IsAlgorithmSupported([In] byte[]  OID)
            {
                // Accepts only the plain DSA identifier and the DSA-with-SHA1 one. Every RSA
                // identifier listed in the RSA engine returns false here.
                return  SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA)|| SBUtils.__Global.CompareContent(OID, SBConstants.__Global.SB_OID_DSA_SHA1);
            }


            protected internal override  string  GetName()
            {
                return "DSA";
            }


            protected internal override  string  GetDescription()
            {
                return "Implements DSA signing functionality";
            }


            ///  Tpye register helper   
            public override object CreateInstance([In] byte[] OID)
            {
                // Constructs the DSA engine from the identifier as given, without calling the
                // identifier check above.
                return new TElDSAPublicKeyCrypto(OID);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(int Alg)
            {
                // Constructs the DSA engine from the number as given, without calling the range
                // check above.
                return new TElDSAPublicKeyCrypto(Alg);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class ea : SecureBlackbox.System.TClassReference
        {
            //  Default class constructor.
            public ea()
            {
                // A root descriptor. Only the type handle is set, because
                // TElPublicKeyCryptoFactory has no registered base class in this chain.
                FInstanceTypeHandle = typeof(TElPublicKeyCryptoFactory).TypeHandle;
            }

            ///  Deployment static constructor.
            static ea()
            {
                jw = new TElPublicKeyCryptoFactory.ea();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElPublicKeyCryptoFactory).TypeHandle);
            }

            //  Type register method.
            public virtual object CreateInstance()
            {
                // Virtual here so a derived descriptor can override it. Only a parameterless
                // overload is provided.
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
        public new partial class eb : ESecureBlackboxError.ESecureBlackboxErrorClass
        {
            //  Default class constructor.
            public eb()
            {
                FInstanceTypeHandle = typeof(EOCSPParseError).TypeHandle;
                // FClassParent is taken from ESecureBlackboxError's descriptor, like the other
                // error types derived from ESecureBlackboxError.
                FClassParent = ESecureBlackboxError.ESecureBlackboxErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static eb()
            {
                jx = new EOCSPParseError.eb();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EOCSPParseError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance(string Message)
            {
                return new EOCSPParseError(Message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string Message, int Code,  [DefaultParameterValue(0)] int  Fake)
            {
                // Code and Fake are forwarded unchanged. The attribute only records 0 as Fake's
                // default value.
                return new EOCSPParseError(Message, Code,  Fake);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                return new EOCSPParseError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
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
        public new partial class ec : SecureBlackbox.System.TClassReference
        {
            //  Default class constructor.
            public ec()
            {
                // A root descriptor. TElOCSPClass derives from Component, so no FClassParent is
                // set.
                FInstanceTypeHandle = typeof(TElOCSPClass).TypeHandle;
            }

            ///  Deployment static constructor.
            static ec()
            {
                jy = new TElOCSPClass.ec();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOCSPClass).TypeHandle);
            }

            //  Type register method.
            public virtual object CreateInstance(Component Owner)
            {
                // Virtual together with the parameterless overload, so the client and server
                // descriptors override both and return their own component.
                return new TElOCSPClass(Owner);
            }
                

            ///  Tpye register helper   
            public virtual object CreateInstance()
            {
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
        public new partial class ed : ESecureBlackboxError.ESecureBlackboxErrorClass
        {
            //  Default class constructor.
            public ed()
            {
                FInstanceTypeHandle = typeof(EElOCSPError).TypeHandle;
                // FClassParent is taken from ESecureBlackboxError's descriptor, matching the
                // exception's base class.
                FClassParent = ESecureBlackboxError.ESecureBlackboxErrorClass.Instance;
            }

            ///  Deployment static constructor.
            static ed()
            {
                jz = new EElOCSPError.ed();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(EElOCSPError).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance(string Message)
            {
                return new EElOCSPError(Message);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string Message, int Code,  [DefaultParameterValue(0)] int  Fake)
            {
                // Code and Fake are forwarded unchanged.
                return new EElOCSPError(Message, Code,  Fake);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                return new EElOCSPError();
            }
                

            ///  Tpye register helper   
            public override object CreateInstance(string message, Exception innerException)
            {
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
        public new partial class ee : TElOCSPClass.ec
        {
            //  Default class constructor.
            public ee()
            {
                FInstanceTypeHandle = typeof(TElOCSPClient).TypeHandle;
                // Points at the shared instance of TElOCSPClass's descriptor, matching the class
                // hierarchy.
                FClassParent = TElOCSPClass.ec.jy;
            }

            ///  Deployment static constructor.
            static ee()
            {
                ka = new TElOCSPClient.ee();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOCSPClient).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                return new TElOCSPClient(Owner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class ef : TElOCSPClient.ee
        {
            //  Default class constructor.
            public ef()
            {
                FInstanceTypeHandle = typeof(TElFileOCSPClient).TypeHandle;
                // The parent is the OCSP client's shared instance, one level below TElOCSPClass,
                // because TElFileOCSPClient derives from TElOCSPClient.
                FClassParent = TElOCSPClient.ee.ka;
            }

            ///  Deployment static constructor.
            static ef()
            {
                kb = new TElFileOCSPClient.ef();
                // The type named here must match the FInstanceTypeHandle set in the instance
                // constructor.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElFileOCSPClient).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                return new TElFileOCSPClient(Owner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class eg : TElOCSPClass.ec
        {
            //  Default class constructor.
            public eg()
            {
                FInstanceTypeHandle = typeof(TElOCSPServer).TypeHandle;
                // The server descriptor links directly to TElOCSPClass's shared instance, as the
                // client's does; the two are siblings.
                FClassParent = TElOCSPClass.ec.jy;
            }

            ///  Deployment static constructor.
            static eg()
            {
                kc = new TElOCSPServer.eg();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElOCSPServer).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                return new TElOCSPServer(Owner as SBUtils.TSBComponentBase);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class eh : TElTSPInfo.da
        {
            //  Default class constructor.
            public eh()
            {
                FInstanceTypeHandle = typeof(TElServerTSPInfo).TypeHandle;
                // FClassParent is taken from the TSP info base's descriptor, matching
                // TElServerTSPInfo deriving from TElTSPInfo.
                FClassParent = TElTSPInfo.da.ix;
            }

            ///  Deployment static constructor.
            static eh()
            {
                kd = new TElServerTSPInfo.eh();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElServerTSPInfo).TypeHandle);
            }

            //  Type register method.
            public override object CreateInstance()
            {
                // Only a parameterless overload is provided for the server timestamp info.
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
        public new partial class ei : TElTSPClass.cy
        {
            //  Default class constructor.
            public ei()
            {
                FInstanceTypeHandle = typeof(TElCustomTSPServer).TypeHandle;
                // FClassParent is taken from the descriptor of TElTSPClass, which
                // TElCustomTSPServer derives from.
                FClassParent = TElTSPClass.cy.iv;
            }

            ///  Deployment static constructor.
            static ei()
            {
                ke = new TElCustomTSPServer.ei();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElCustomTSPServer).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                return new TElCustomTSPServer(Owner as SBUtils.TSBComponentBase);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class ej : TElCustomTSPServer.ei
        {
            //  Default class constructor.
            public ej()
            {
                FInstanceTypeHandle = typeof(TElFileTSPServer).TypeHandle;
                // The parent is the custom server's shared instance ke, which is stored in that
                // descriptor's static constructor.
                FClassParent = TElCustomTSPServer.ei.ke;
            }

            ///  Deployment static constructor.
            static ej()
            {
                kf = new TElFileTSPServer.ej();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElFileTSPServer).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component Owner)
            {
                // Overrides the owner overload declared on the custom server's descriptor and
                // returns the file-based server instead.
                return new TElFileTSPServer(Owner as SBUtils.TSBComponentBase);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class ek : TElMessageSigner.cv
        {
            //  Default class constructor.
            public ek()
            {
                FInstanceTypeHandle = typeof(TElSMIMEMessageSigner).TypeHandle;
                // FClassParent is taken from the descriptor of TElMessageSigner, which
                // TElSMIMEMessageSigner derives from.
                FClassParent = TElMessageSigner.cv.ir;
            }

            ///  Deployment static constructor.
            static ek()
            {
                kg = new TElSMIMEMessageSigner.ek();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSMIMEMessageSigner).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component AOwner)
            {
                // The owner is passed straight to the signer's constructor.
                return new TElSMIMEMessageSigner(AOwner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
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
        public new partial class el : TElMessageVerifier.db
        {
            //  Default class constructor.
            public el()
            {
                FInstanceTypeHandle = typeof(TElSMIMEMessageVerifier).TypeHandle;
                // FClassParent is taken from the descriptor of TElMessageVerifier, which
                // TElSMIMEMessageVerifier derives from.
                FClassParent = TElMessageVerifier.db.iy;
            }

            ///  Deployment static constructor.
            static el()
            {
                kh = new TElSMIMEMessageVerifier.el();
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElSMIMEMessageVerifier).TypeHandle);
            }

            ///  Tpye register helper   
            public override object CreateInstance(Component AOwner)
            {
                // The owner is passed straight to the verifier's constructor.
                return new TElSMIMEMessageVerifier(AOwner);
            }
                

            ///  Tpye register helper   
            public override object CreateInstance()
            {
                return new TElSMIMEMessageVerifier();
            }
        }
    } //  TElSMIMEMessageVerifier
}
