/*
 * Certificate methods that check this certificate's signature against an issuer key, copy out
 * public-key and signature parameters, build and check signed messages, and hash the certificate
 * or its key. The copy-out methods share one buffer protocol: the caller passes buffers and their
 * sizes by reference, and on a short buffer gets back the needed sizes and false. Callers use this
 * with two calls, first to learn the sizes and then to fill the buffers, as GetPublicKeyBlob(out),
 * GetKeyHashSHA1 and the buffer-based Sign and Verify do. Sign and Verify each build a temporary
 * memory certificate store that holds only this certificate and hand it to a message signer or
 * verifier, then free both objects.
 */
namespace SBX509 {
public partial class TElX509Certificate : System.ComponentModel.Component {
  /// <summary>
  /// Picks a verifier from this certificate's signature algorithm code and checks the issuer's key
  /// against the span FPData[FCertificateOffset, FCertificateOffset + FCertificateSize) with
  /// Signature. The CA's public-key algorithm code must fit the branch, or the method returns false
  /// without verifying.
  /// </summary>
  public bool ValidateWithCA(TElX509Certificate CACertificate)
  {
    int HashAlgorithm, SaltSize;
    SBPublicKeyCrypto.TElRSAPublicKeyCrypto RSACrypto;
    SBPublicKeyCrypto.TElDSAPublicKeyCrypto DSACrypto;
    // Stays false for any signature algorithm code that matches no branch below, so unknown
    // algorithms fail validation rather than throw.
    bool result = false;
    object tmpStorer1;
    // Plain RSA branch, taken for eight specific codes. The CA key must carry public-key algorithm
    // code 0.
    if ((FSignatureAlgorithmInt == 1) || (FSignatureAlgorithmInt == 2) || (FSignatureAlgorithmInt == 3) || (FSignatureAlgorithmInt == 7) || (FSignatureAlgorithmInt == 8) || (FSignatureAlgorithmInt == 9) || (FSignatureAlgorithmInt == 10) || (FSignatureAlgorithmInt == 13)) {
      if (CACertificate.FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm != 0)
      {
        result = false;
        return result;
      }
      RSACrypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(FCryptoProvider);
      try
      {
        RSACrypto.KeyMaterial = CACertificate.KeyMaterial;
        RSACrypto.InputIsHash = false;
        // A null Signature is passed as length 0. Only an exact pkvrSuccess result counts as
        // valid.
        result = RSACrypto.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, (Signature != null) ? Signature.Length : 0) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
      }
      finally
      {
        // FreeAndNil takes an object by reference, and a ref argument must match that type
        // exactly, so the crypto object goes through the object variable and comes back cast.
        tmpStorer1 = RSACrypto;
        SBUtils.__Global.FreeAndNil(ref tmpStorer1);
        RSACrypto = tmpStorer1 as SBPublicKeyCrypto.TElRSAPublicKeyCrypto;
      }
    }
    else if (FSignatureAlgorithmInt == 11)
    {
      // The condition rejects any CA key whose algorithm code is neither 0 nor 11. For example,
      // code 0 skips the test, code 11 makes the negation false, and code 4 returns false.
      if ((CACertificate.FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm != 0) ? !(CACertificate.FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 11) : false)
      {
        result = false;
        return result;
      }
      // PSS hash and salt come from the signature's PSS parameters when present. Plain RSA
      // parameters fall back to fixed values, and any other parameter type fails validation.
      if (FtbsCertificate.FSignature is TElRSAPSSSignParameters)
      {
        HashAlgorithm = ((TElRSAPSSSignParameters)FtbsCertificate.FSignature).HashAlgorithm;
        SaltSize = ((TElRSAPSSSignParameters)FtbsCertificate.FSignature).SaltSize;
      }
      else if (FtbsCertificate.FSignature is TElRSAEncryptionParameters)
      {
        // Fixed defaults used when the signature carries plain RSA parameters instead of PSS ones.
        HashAlgorithm = 28929;
        SaltSize = 20;
      }
      else
      {
        result = false;
        return result;
      }
      RSACrypto = new SBPublicKeyCrypto.TElRSAPublicKeyCrypto(FCryptoProvider);
      try
      {
        RSACrypto.CryptoType = SBPublicKeyCrypto.TSBRSAPublicKeyCryptoType.rsapktPSS;
        // After assignment, the CA certificate's KeyMaterial is cast to TElRSAKeyMaterial and
        // given the hash and salt. The cast throws InvalidCastException if the CA key material is
        // of another type.
        RSACrypto.KeyMaterial = CACertificate.KeyMaterial;
        ((SBPublicKeyCrypto.TElRSAKeyMaterial)CACertificate.KeyMaterial).HashAlgorithm = HashAlgorithm;
        ((SBPublicKeyCrypto.TElRSAKeyMaterial)CACertificate.KeyMaterial).SaltSize = SaltSize;
        RSACrypto.InputIsHash = false;
        result = RSACrypto.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, (Signature != null) ? Signature.Length : 0) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
      }
      finally
      {
        tmpStorer1 = RSACrypto;
        SBUtils.__Global.FreeAndNil(ref tmpStorer1);
        RSACrypto = tmpStorer1 as SBPublicKeyCrypto.TElRSAPublicKeyCrypto;
      }
    }
    else if (FSignatureAlgorithmInt == 5)
    {
      // Accepts CA keys whose algorithm code is 4 or 5. Any other code returns false before a DSA
      // verifier is built.
      if ((CACertificate.FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm != 4) ? !(CACertificate.FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm == 5) : false)
      {
        result = false;
        return result;
      }
      DSACrypto = new SBPublicKeyCrypto.TElDSAPublicKeyCrypto(FCryptoProvider);
      try
      {
        DSACrypto.KeyMaterial = CACertificate.KeyMaterial;
        DSACrypto.InputIsHash = false;
        result = DSACrypto.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, (Signature != null) ? Signature.Length : 0) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
      }
      finally
      {
        tmpStorer1 = DSACrypto;
        SBUtils.__Global.FreeAndNil(ref tmpStorer1);
        DSACrypto = tmpStorer1 as SBPublicKeyCrypto.TElDSAPublicKeyCrypto;
      }
    }
    else if ((FSignatureAlgorithmInt >= 15) && (FSignatureAlgorithmInt <= 19))
    {
      // ECDSA with SHA-1 to SHA-512 needs an EC key on the CA side.
      if (CACertificate.FtbsCertificate.FSubjectPublicKeyInfo.PublicKeyAlgorithm != 21)
        return false;
      // The ECDSA verifier receives the signature algorithm code itself, so one branch serves all
      // five codes 15 through 19.
      SBPublicKeyCrypto.TElECDSAPublicKeyCrypto ECDSACrypto = new SBPublicKeyCrypto.TElECDSAPublicKeyCrypto(FSignatureAlgorithmInt, FCryptoProvider);
      try
      {
        ECDSACrypto.KeyMaterial = CACertificate.KeyMaterial;
        ECDSACrypto.InputIsHash = false;
        result = ECDSACrypto.VerifyDetached(FPData, FCertificateOffset, FCertificateSize, Signature, 0, (Signature != null) ? Signature.Length : 0) == SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
      }
      finally
      {
        // Released with Dispose rather than the FreeAndNil pattern the other branches use.
        ECDSACrypto.Dispose();
      }
    }

    return result;
  }
  
  /// <summary>
  /// Copies the RSA modulus and public exponent out under the buffer protocol. It throws
  /// EElCertificateException when the subject key parameters are not RSA parameters.
  /// </summary>
  public bool GetRSAParams(ref byte[] RSAModulus, ref int RSAModulusSize, ref byte[] RSAPublicKey, ref int RSAPublicKeySize)
  {
    if (!(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElRSAEncryptionParameters))
      throw new SBX509Ext.EElCertificateException("Certificate algorithm mismatch");

    TElRSAEncryptionParameters EP = (TElRSAEncryptionParameters)FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters;
    // If either size is too small, both sizes are overwritten with the required lengths. For
    // example, a 256-byte modulus with RSAModulusSize 0 yields 256 and false, and nothing is
    // copied.
    if ((RSAModulusSize < ((EP.FPublicModulus != null) ? ((System.Array)EP.FPublicModulus).Length : 0)) || (RSAPublicKeySize < ((EP.FPublicExponent != null) ? ((System.Array)EP.FPublicExponent).Length : 0)))
    {
      RSAModulusSize = (EP.FPublicModulus != null) ? ((System.Array)EP.FPublicModulus).Length : 0;
      RSAPublicKeySize = (EP.FPublicExponent != null) ? ((System.Array)EP.FPublicExponent).Length : 0;
      return false;
    }
    // The caller's arrays must really hold at least the sizes they declared, because only the
    // declared sizes were checked.
    SBUtils.__Global.Move((EP.FPublicModulus as System.Array), 0, RSAModulus as System.Array, 0, (EP.FPublicModulus != null) ? ((System.Array)EP.FPublicModulus).Length : 0);
    SBUtils.__Global.Move((EP.FPublicExponent as System.Array), 0, RSAPublicKey as System.Array, 0, (EP.FPublicExponent != null) ? ((System.Array)EP.FPublicExponent).Length : 0);
    RSAModulusSize = (EP.FPublicModulus != null) ? ((System.Array)EP.FPublicModulus).Length : 0;
    RSAPublicKeySize = (EP.FPublicExponent != null) ? ((System.Array)EP.FPublicExponent).Length : 0;
    return true;
  }

  /// <summary>
  /// Returns the R and S values parsed from this certificate's own signature value. It requires DSA
  /// parameters on the signature, not on the subject key.
  /// </summary>
  public bool GetDSSSignatureParams(ref byte[] DSSS, ref int DSSSSize, ref byte[] DSSR, ref int DSSRSize)
  {
    if (!(FtbsCertificate.FSignature is TElDSAEncryptionParameters))
      throw new SBX509Ext.EElCertificateException("Certificate algorithm mismatch");

    System.Byte[] localR = null;
    System.Byte[] localS = null;
    // A signature value that ParseDSSSignature cannot split gives false and leaves both sizes
    // untouched. On that path false does not mean the buffers are too small.
    if (!ParseDSSSignature(FSignatureValue, (FSignatureValue != null) ? FSignatureValue.Length : 0, ref localR, ref localS))
      return false;
    // Same protocol as GetRSAParams: if either size is short, both are reset to the needed
    // lengths.
    if ((DSSSSize < ((localS != null) ? localS.Length : 0)) || (DSSRSize < ((localR != null) ? localR.Length : 0)))
    {
      DSSSSize = (localS != null) ? localS.Length : 0;
      DSSRSize = (localR != null) ? localR.Length : 0;
      return false;
    }
    SBUtils.__Global.Move((localR as System.Array), 0, DSSR as System.Array, 0, (localR != null) ? localR.Length : 0);
    SBUtils.__Global.Move((localS as System.Array), 0, DSSS as System.Array, 0, (localS != null) ? localS.Length : 0);
    DSSSSize = (localS != null) ? localS.Length : 0;
    DSSRSize = (localR != null) ? localR.Length : 0;
    return true;
  }
  
  /// <summary>
  /// Copies the DSA domain values P, Q and G and the public value Y, under the same buffer
  /// protocol.
  /// </summary>
  public bool GetDSSParams(ref byte[] DSSP, ref int DSSPSize, ref byte[] DSSQ, ref int DSSQSize, ref byte[] DSSG, ref int DSSGSize, ref byte[] DSSY, ref int DSSYSize)
  {
    if (!(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElDSAEncryptionParameters))
      throw new SBX509Ext.EElCertificateException("Certificate algorithm mismatch");

    TElDSAEncryptionParameters EP = (TElDSAEncryptionParameters)FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters;
    // One short buffer among the four makes all four sizes report their required lengths, with
    // false and no copying.
    if ((DSSPSize < ((EP.P != null) ? ((System.Array)EP.P).Length : 0)) || (DSSQSize < ((EP.Q != null) ? ((System.Array)EP.Q).Length : 0)) || (DSSYSize < ((EP.Y != null) ? ((System.Array)EP.Y).Length : 0)) || (DSSGSize < ((EP.G != null) ? ((System.Array)EP.G).Length : 0)))
    {
      DSSPSize = (EP.P != null) ? ((System.Array)EP.P).Length : 0;
      DSSQSize = (EP.Q != null) ? ((System.Array)EP.Q).Length : 0;
      DSSGSize = (EP.G != null) ? ((System.Array)EP.G).Length : 0;
      DSSYSize = (EP.Y != null) ? ((System.Array)EP.Y).Length : 0;
      return false;
    }
    SBUtils.__Global.Move((EP.P as System.Array), 0, DSSP as System.Array, 0, (EP.P != null) ? ((System.Array)EP.P).Length : 0);
    SBUtils.__Global.Move((EP.Q as System.Array), 0, DSSQ as System.Array, 0, (EP.Q != null) ? ((System.Array)EP.Q).Length : 0);
    SBUtils.__Global.Move((EP.G as System.Array), 0, DSSG as System.Array, 0, (EP.G != null) ? ((System.Array)EP.G).Length : 0);
    SBUtils.__Global.Move((EP.Y as System.Array), 0, DSSY as System.Array, 0, (EP.Y != null) ? ((System.Array)EP.Y).Length : 0);
    DSSPSize = (EP.P != null) ? ((System.Array)EP.P).Length : 0;
    DSSQSize = (EP.Q != null) ? ((System.Array)EP.Q).Length : 0;
    DSSGSize = (EP.G != null) ? ((System.Array)EP.G).Length : 0;
    DSSYSize = (EP.Y != null) ? ((System.Array)EP.Y).Length : 0;
    return true;
  }

  /// <summary>
  /// Diffie-Hellman counterpart of GetDSSParams, copying P, G and Y from the subject key
  /// parameters.
  /// </summary>
  public bool GetDHParams(ref byte[] DHP, ref int DHPSize, ref byte[] DHG, ref int DHGSize, ref byte[] DHY, ref int DHYSize)
  {
    if (!(FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters is TElDHEncryptionParameters))
      throw new SBX509Ext.EElCertificateException("Certificate algorithm mismatch");

    TElDHEncryptionParameters EP = (TElDHEncryptionParameters)FtbsCertificate.FSubjectPublicKeyInfo.EncryptionParameters;
    if ((DHPSize < ((EP.P != null) ? ((System.Array)EP.P).Length : 0)) || (DHGSize < ((EP.G != null) ? ((System.Array)EP.G).Length : 0)) || (DHYSize < ((EP.Y != null) ? ((System.Array)EP.Y).Length : 0)))
    {
      DHPSize = (EP.P != null) ? ((System.Array)EP.P).Length : 0;
      DHGSize = (EP.G != null) ? ((System.Array)EP.G).Length : 0;
      DHYSize = (EP.Y != null) ? ((System.Array)EP.Y).Length : 0;
      return false;
    }
    SBUtils.__Global.Move((EP.P as System.Array), 0, DHP as System.Array, 0, (EP.P != null) ? ((System.Array)EP.P).Length : 0);
    SBUtils.__Global.Move((EP.G as System.Array), 0, DHG as System.Array, 0, (EP.G != null) ? ((System.Array)EP.G).Length : 0);
    SBUtils.__Global.Move((EP.Y as System.Array), 0, DHY as System.Array, 0, (EP.Y != null) ? ((System.Array)EP.Y).Length : 0);
    DHPSize = (EP.P != null) ? ((System.Array)EP.P).Length : 0;
    DHGSize = (EP.G != null) ? ((System.Array)EP.G).Length : 0;
    DHYSize = (EP.Y != null) ? ((System.Array)EP.Y).Length : 0;
    return true;
  }
  
  /// <summary>
  /// Copies FPublicKeyBlob into Buffer when Size is large enough.
  /// </summary>
  public bool GetPublicKeyBlob(ref byte[] Buffer, ref int Size)
  {
    bool result;
    // A null blob counts as length 0, so it always fits and returns true with Size 0.
    if (((FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0) > Size)
      result = false;
    else
    {
      SBUtils.__Global.Move((FPublicKeyBlob as System.Array), 0, Buffer as System.Array, 0, (FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0);
      result = true;
    }

    // Size receives the blob length on both paths, which lets a failed call double as a size
    // query.
    Size = (FPublicKeyBlob != null) ? FPublicKeyBlob.Length : 0;
    return result;
  }

  /// <summary>
  /// Two-pass use of the overload above: a zero-size call learns the length, the buffer is sized,
  /// the second call copies, and the result is a clone of exactly that many bytes.
  /// </summary>
  public void GetPublicKeyBlob(out byte[] Buffer)
  {
    byte[] localBuffer = default(byte[]);
    int size = 0;
    GetPublicKeyBlob(ref localBuffer, ref size);
    SBUtils.__Global.SetLength(ref localBuffer, size);
    GetPublicKeyBlob(ref localBuffer, ref size);
    Buffer = SBUtils.__Global.CloneBuffer(localBuffer, 0, size);
  }
  
  /// <summary>
  /// Produces a signed message over InBuffer with this certificate as the only signer. It returns
  /// true only when the signer reports result code 0.
  /// </summary>
  public bool Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool Detached, [System.Runtime.InteropServices.DefaultParameterValue(true)] bool IncludeCertificates)
  {
    SBMessages.TElMessageSigner Signer;
    SBCustomCertStorage.TElMemoryCertStorage Storage = new SBCustomCertStorage.TElMemoryCertStorage(null);
    Signer = new SBMessages.TElMessageSigner(null);
    try
    {
      // The store gets this certificate alone, so the signer can use no other certificate.
      Storage.Add(this, true);
      Signer.CertStorage = Storage;
      // A fixed hash algorithm code. Callers cannot choose the digest here.
      Signer.HashAlgorithm = 28929;
      Signer.IncludeCertificates = IncludeCertificates;
      return Signer.Sign(InBuffer, ref OutBuffer, ref OutSize, Detached) == 0;
    }
    finally
    {
      // The signer is freed before the storage it references.
      object tmpStorer1 = Signer;
      SBUtils.__Global.FreeAndNil(ref tmpStorer1);
      Signer = tmpStorer1 as SBMessages.TElMessageSigner;
      tmpStorer1 = Storage;
      SBUtils.__Global.FreeAndNil(ref tmpStorer1);
      Storage = tmpStorer1 as SBCustomCertStorage.TElMemoryCertStorage;
    }
  }

  /// <summary>
  /// Signs the slice InBuffer[InStartIndex, InStartIndex + InCount) into OutBuffer at
  /// OutStartIndex. OutCount carries the available room in and the written length out.
  /// </summary>
  public bool Sign(byte[] InBuffer, int InStartIndex, int InCount, byte[] OutBuffer, int OutStartIndex, ref int OutCount, [System.Runtime.InteropServices.DefaultParameterValue(false)] bool Detached, [System.Runtime.InteropServices.DefaultParameterValue(true)] bool IncludeCertificates)
  {
    byte[] buffer = default(byte[]);
    SBUtils.__Global.SetLength(ref buffer, InCount);
    byte[] localOutBuffer = default(byte[]);
    int localSize = 0;
    // This first call is used only for the output length it reports. Its boolean result is
    // discarded, and the input bytes are copied into the buffer only afterward.
    Sign(buffer, ref localOutBuffer, ref localSize, Detached, IncludeCertificates);
    bool result;
    // When the output would exceed OutCount, OutCount receives the needed length and false is
    // returned, matching the buffer protocol.
    if (localSize > OutCount)
    {
      OutCount = localSize;
      result = false;
      return result;
    }

    // The real input is copied in, then signing runs again into a buffer sized to the length
    // learned above.
    SBUtils.__Global.Move((InBuffer as System.Array), InStartIndex, (buffer as System.Array), 0, InCount);
    SBUtils.__Global.SetLength(ref localOutBuffer, localSize);
    result = Sign(buffer, ref localOutBuffer, ref localSize, Detached, IncludeCertificates);
    if (result)
    {
      SBUtils.__Global.Move((localOutBuffer as System.Array), 0, (OutBuffer as System.Array), OutStartIndex, localSize);
      OutCount = localSize;
    }

    return result;
  }

  /// <summary>
  /// Checks Signature against InBuffer using a store that holds only this certificate. Detached and
  /// enveloping signatures take different paths.
  /// </summary>
  public bool Verify(byte[] InBuffer, byte[] Signature)
  {
    SBMessages.TElMessageVerifier Verifier;
    SBCustomCertStorage.TElMemoryCertStorage Storage = new SBCustomCertStorage.TElMemoryCertStorage(null);
    Verifier = new SBMessages.TElMessageVerifier(null);
    byte[] targetBuffer = default(byte[]);
    int locSize;
    bool result;
    try
    {
      Verifier.CertStorage = Storage;
      Storage.Add(this, true);
      locSize = 0;
      // For detached signatures InBuffer is the signed content and goes straight to
      // VerifyDetached.
      if (SBMessages.TElMessageVerifier.IsSignatureDetached(Signature))
        result = Verifier.VerifyDetached(InBuffer, Signature) == 0;
      else
      {
        SBUtils.__Global.SetLength(ref targetBuffer, 0);
        // The first Verify call on an empty target only learns the embedded content length in
        // locSize. Its result is ignored.
        Verifier.Verify(Signature, ref targetBuffer, ref locSize);
        SBUtils.__Global.SetLength(ref targetBuffer, locSize);
        result = Verifier.Verify(Signature, ref targetBuffer, ref locSize) == 0;
        // An enveloping signature passes only if it verifies and its embedded content equals
        // InBuffer in both length and bytes. The length test runs first, so CompareMem sees equal
        // lengths.
        result = (result && ((InBuffer != null) ? InBuffer.Length : 0) == locSize) && SBUtils.__Global.CompareMem(InBuffer, targetBuffer);
      }
    }
    finally
    {
      object tmpStorer2 = Storage;
      SBUtils.__Global.FreeAndNil(ref tmpStorer2);
      Storage = tmpStorer2 as SBCustomCertStorage.TElMemoryCertStorage;
      tmpStorer2 = Verifier;
      SBUtils.__Global.FreeAndNil(ref tmpStorer2);
      Verifier = tmpStorer2 as SBMessages.TElMessageVerifier;
    }

    return result;
  }

  /// <summary>
  /// Clones the two slices into fresh arrays and defers to Verify(byte[], byte[]).
  /// </summary>
  public bool Verify(byte[] InBuffer, int InStartIndex, int InCount, byte[] SigBuffer, int SigStartIndex, int SigCount)
  {
    byte[] buffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InCount);
    byte[] sigBuffer = SBUtils.__Global.CloneBuffer(SigBuffer, SigStartIndex, SigCount);
    return Verify(buffer, sigBuffer);
  }
  
  /// <summary>
  /// Both digests cover the whole of FPData, not only the span that ValidateWithCA verifies.
  /// </summary>
  public SBUtils.TMessageDigest128 GetHashMD5()
  {
    return SBMD.__Global.HashMD5(FPData, (uint)((FPData != null) ? FPData.Length : 0));
  }
  
  public SBUtils.TMessageDigest160 GetHashSHA1()
  {
    return SBSHA.__Global.HashSHA1(FPData, (uint)((FPData != null) ? FPData.Length : 0));
  }
  
  /// <summary>
  /// For public-key algorithm code 0 the digest covers the RSA modulus without its leading zero
  /// bytes. Any other algorithm hashes the raw subject public key info bytes.
  /// </summary>
  public SBUtils.TMessageDigest160 GetKeyHashSHA1()
  {
    int RSAModulusSize;
    int RSAPublicKeySize = 0;
    byte[] RSAModulus = null;
    byte[] RSAPublicKey = null;
    if (PublicKeyAlgorithm == 0)
    {
      RSAModulusSize = 0;
      // Two-pass use of GetRSAParams. The first call with zero sizes only reports lengths, and the
      // arrays are then sized for the second.
      GetRSAParams(ref RSAModulus, ref RSAModulusSize, ref RSAPublicKey, ref RSAPublicKeySize);
      SBUtils.__Global.SetLength(ref RSAModulus, RSAModulusSize);
      SBUtils.__Global.SetLength(ref RSAPublicKey, RSAPublicKeySize);
      GetRSAParams(ref RSAModulus, ref RSAModulusSize, ref RSAPublicKey, ref RSAPublicKeySize);
      // Skips leading zero bytes. For example, a 257-byte modulus starting 00 C3 stops at i = 1,
      // so 256 bytes are hashed.
      int i = 0;
      while (true)
      {
        if (!((i < RSAModulusSize) ? RSAModulus[i] == 0 : false))
          break;
        i++;
      }

      // A modulus that is empty or all zeros hashes the empty buffer.
      if (i < RSAModulusSize)
        return SBSHA.__Global.HashSHA1(SBUtils.__Global.CloneBuffer(RSAModulus, i, RSAModulusSize - i));
else
        return SBSHA.__Global.HashSHA1(SBUtils.__Global.EmptyBuffer);
    }
else
      return SBSHA.__Global.HashSHA1(FtbsCertificate.FSubjectPublicKeyInfo.FRawData);
  }
  
  /// <summary>
  /// Reports the key material's Bits, or 0 when no key material is loaded.
  /// </summary>
  public int GetPublicKeySize()
  {
    if (FKeyMaterial != null)
      return FKeyMaterial.Bits;
else
      return 0;
  }
  
  /// <summary>
  /// Wraps FCertificateExtensions in a temporary writer, returns the bytes the writer produces for
  /// the subject key identifier, and frees the writer even when writing throws.
  /// </summary>
  public byte[] WriteExtensionSubjectKeyIdentifier()
  {
    SBX509Ext.TElExtensionWriter writer = new SBX509Ext.TElExtensionWriter(FCertificateExtensions, true);
    try
    {
      return writer.WriteExtensionSubjectKeyIdentifier();
    }
    finally
    {
      object tmpStorer1 = writer;
      SBUtils.__Global.FreeAndNil(ref tmpStorer1);
      writer = tmpStorer1 as SBX509Ext.TElExtensionWriter;
    }
  }
} // TElX509Certificate

} // SBX509
