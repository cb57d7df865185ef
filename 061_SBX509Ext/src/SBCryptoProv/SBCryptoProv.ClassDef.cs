using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SBTypes;
using SBUtils;
using SBRDN;
using SBConstants;

namespace SBCryptoProv
{
    /// <summary>
    ///  The base class for cryptographic contexts.
    /// </summary>
    /// <remarks>
    /// <para>The cryptographic context is a custom cryptographic mechanism. It works atop a cipher
    /// wrapped by a cryptographic provider component.</para>
    /// <para>In essence, a cryptographic context is a special class performing a predefined cryptographic 
    /// operation. Due to the nature of the Pascal's object model (it is less flexible than, for example,
    /// C++), cryptographic contexts alone would be represented by multiple classes, which would make them
    /// more complex for use with cryptographic providers. Therefore, only one class to represent all
    /// kinds of contexts has been implemented. The cryptographic context can be used to encrypt or decrypt 
    /// data using chosen cryptographic provider component.</para>
    /// <para>The cryptographic provider component supplies a cryptographic context when it is
    /// requested by the <see cref="o:TElCustomCryptoProvider.CreateHash"/>, <see cref="o:TElCustomCryptoProvider.CreateSignature"/>, or 
    /// other function. The context is then used in the corresponding operations
    /// to calculate a hash value, generate a digital signature, and so on.</para>
    /// </remarks>
    /// <seealso cref="TElBlockCryptoContext"/>
    public abstract class TElCustomCryptoContext : TSBDisposableBase {
        /// <summary>
        /// Provider that created this context, used for algorithm lookups and for releasing the
        /// context.
        /// </summary>
        protected internal TElCustomCryptoProvider FProvider;

        protected internal abstract int GetAlgorithm();

        protected internal abstract int GetAlgorithmClass();

        /// <summary>
        /// Each descendant decides which of these sizes and modes it supports. A setter may throw
        /// for a property that is read-only in that descendant.
        /// </summary>
        protected internal abstract int GetKeySize();
        protected internal abstract void SetKeySize(int Value);

        protected internal abstract int GetBlockSize();
        protected internal abstract void SetBlockSize(int Value);

        protected internal abstract int GetDigestSize();
        protected internal abstract void SetDigestSize(int Value);

        protected internal abstract int GetMode();
        protected internal abstract void SetMode(int Value);

        protected internal abstract int GetPadding();
        protected internal abstract void SetPadding(int Value);


    /// <summary>
    /// Returns the value of a custom context property.
    /// </summary>
    /// <param name="PropID">A context property ID.</param>
    /// <param name="Default">A default value of the property.</param>
    /// <returns>The value of the custom property.</returns>
    /// <remarks>
    /// Call the <b>GetContextProp</b> method to access the custom properties supported by 
    /// the component.
    /// The supported properties are listed below.
    /// 
    /// Name | Description
    /// -----|------------
    /// USE_ALGORITHM_PREFIX | A boolean property that indicates whether to use the algorithm-specific
    /// prefix when the signature or MAC value is calculated.
    /// For pkcs7-data message type, the algorithm-specific
    /// prefix is defined in PKCS#1, PKCS#7, and CMS standards.
    /// When this property is set to FALSE, the algorithm prefix 
    /// is not used when the signature or MAC value is calculated.
    /// HASH_ALGORITHM | The hash algorithm to be used for message preparation prior to
    /// signing or verification. Could be used for propper prefix selection.
    /// ALGORITHM_SCHEME | Specifies the algorithm scheme to be used if supported by the 
    /// algorithm. Values include:
    /// - pkcs#1 - scheme from PKCS#1
    /// - oaep - scheme with OAEP encoding
    /// - pss - scheme with PSS encoding
    /// INPUT_IS_HASH | Indicites that the input buffer contains the precalculated hash
    /// value instead of the plaintext. This property can be used to
    /// generate a signature or MAC value for a precalculated hash
    /// value. The size of the hash value placed to the 
    /// input buffer should be equal to the size of the
    /// hash implied by the HASH_ALGORITHM property 
    /// "alone" or with the use of an internal mechanism of the
    /// cryptographic context.
    /// HASH_FUNC_OID | Current hash function OID for RSA-MGF1, RSA-OAEP
    /// </remarks>
        public abstract byte[] GetContextProp(byte[] PropID, [Optional, DefaultParameterValue(null)]byte[] Default);

    /// <summary>
    /// Sets the value of a custom context property.
    /// </summary>
    /// <param name="PropID">A custom property ID.</param>
    /// <param name="Value">The value to be set.</param>
    /// <remarks>
    /// Call the <b>SetContextProp</b> method to set the value of a custom context
    /// property. Use the <b>GetContextProp</b> method to retrieve the value of a
    /// custom provider property.
    /// </remarks>
        public abstract void SetContextProp(byte[] PropID, byte[] Value);

    /// <summary>
    /// Clones the cryptographic context.
    /// </summary>
    /// <param name="Params">The custom parameters to be passed to the function.</param>
    /// <remarks>
    /// The <b>Clone</b> method performs a deep copy of the cryptographic context including the 
    /// internal cryptographic mechanism. The custom parameters can also be set without additional properties
    /// by using the <i>Params</i> parameter. These parameters are then assigned to cloned
    /// cryptographic context properties as if the <b>SetContextProp</b> method was called,
    /// and the property name and value were passed as the <i>PropID</i> and <i>Value</i>
    /// parameters accordingly.
    /// </remarks>    
        public abstract TElCustomCryptoContext Clone([DefaultParameterValue(null)]TElRelativeDistinguishedName Params);
        /// <summary>
        /// Upper bound on the output size for InSize bytes of input, used to size buffers before an
        /// operation.
        /// </summary>
        public abstract long EstimateOutputSize(long InSize);


    /// <summary>
    /// The OID of the algorithm assigned to the cryptographic context.
    /// </summary>
    /// <remarks>
    /// The OID of the cryptographic algorithm assigned to the cryptographic context. 
    /// <para>The <b>Algorithm</b> property is read-only for this component.</para>
    /// 
    /// Do not assign the <b>Algorithm</b> property directly; instead, use the <b>Open</b> method
    /// of the corresponding <b>TElCryptographicProvider</b> descendant to associate
    /// the cryptographic context with a certain cryptographic algorithm.
    /// </remarks>
        public int Algorithm 
        {
            // Numeric algorithm ID, with no setter. The value is fixed when the context is
            // created.
            get { return GetAlgorithm(); }
        }


    /// <summary>
    /// The cryptographic provider that the cryptographic context belongs to.
    /// </summary>
        public TElCustomCryptoProvider CryptoProvider 
        {
            get { return FProvider; }
        }


    /// <summary>
    /// The size (in bits) of the key used in the cryptographic context.
    /// </summary>
        public int KeySize 
        {
            get { return GetKeySize(); }
            set { SetKeySize(value); }
        }


    /// <summary>
    /// The size of the block operated on by the cryptographic context.
    /// </summary>
        public int BlockSize 
        {
            get { return GetBlockSize(); }
            set { SetBlockSize(value); }
        }


    /// <summary>
    /// The size of the hash used in the cryptographic context.
    /// </summary>
        public int DigestSize 
        {
            get { return GetDigestSize(); }
            set { SetDigestSize(value); }
        }


    /// <summary>
    /// The cryptographic mode of operation to be used in the cryptographic context.
    /// </summary>
        public int Mode 
        {
            get { return GetMode(); }
            set { SetMode(value); }
        }


    /// <summary>
    /// The padding mode to be used in the cryptographic context.
    /// </summary>
        public int Padding 
        {
            get { return GetPadding(); }
            set { SetPadding(value); }
        }


    /// <summary>
    /// Returns the cryptographic algorithm's class.
    /// </summary>
    /// <seealso cref="o:TElCustomCryptoProvider.Algorithm"/>
        public int AlgorithmClass 
        {
            // Delegated to the descendant, which may look the class up through its provider.
            get { return GetAlgorithmClass(); }
        }
    }
}
