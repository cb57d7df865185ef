/*
 * Builds the pieces of an OCSP request: SHA-1 digests of an issuer name or public key, a nonce
 * extension list, a SHA-1 algorithm identifier, and the issuer name and key hashes for a
 * certificate or a PKCS#7 signer. Both GetOCSPCertID overloads follow the same steps. They
 * serialize the issuer name to a buffer, read the issuer's public key blob, then hash each with
 * one TElHashFunction that is reset between the two. The SHA1 helpers are fixed to SHA-1, while
 * GetOCSPCertID takes the digest algorithm as a parameter.
 */
using SBPKCS7Utils;
namespace SBOCSPClient
{
  using System;
  using System.Runtime.InteropServices;
  using SBUtils;
  using SBASN1;
  using SBASN1Tree;
  using SBOCSPCommon;
  using SBPKCS7;
  using SBRDN;
  using SBX509;
  using SBHashFunction;
  using SBSHA;
  using SBCryptoProv;
  using SBConstants;
  using SBPEM;

  #pragma warning disable 1591
  
  [StructLayout(LayoutKind.Auto)]
  public sealed class __Global
  {
    /// <summary>
    /// Private constructor, since the class only holds static members and is not meant to be
    /// instantiated.
    /// </summary>
    private __Global() {
    }
    #pragma warning disable 0414

    #region Unknown
    internal const string SInvalidOCSPResponse = "Invalid OCSP response";
    
    internal const string SInvalidSingleResponse = "Invalid single OCSP response";
    
    internal const string SUnsupportedSignatureAlgorithm = "Unsupported signature algorithm";
    #endregion
    /// <summary>
    /// Hashes d with SHA-1 and turns the 160-bit digest record into a byte array via
    /// DigestToBinary160.
    /// </summary>
    internal static byte[] SHA1Digest(byte[] d)
    {
      TMessageDigest160 h;
      byte[] ret;
      
      h = SBSHA.__Global.HashSHA1(d);
      ret = SBUtils.__Global.DigestToBinary160(h);
      
      return ret;
    }
    
    internal static byte[] issuerNameHash(TElX509Certificate cert)
    {
      return SHA1Digest(cert.WriteIssuer());
    }
    
    internal static byte[] publicKeyHash(TElX509Certificate cert)
    {
      byte[] publicKeyBlob;

      cert.GetPublicKeyBlob(out publicKeyBlob);
      return SHA1Digest(publicKeyBlob);
    }
    
    /// <summary>
    /// Produces SEQUENCE { SEQUENCE { nonce OID, OCTET STRING value } }: an extension list holding
    /// a single nonce extension whose content is the caller's bytes.
    /// </summary>
    internal static byte[] WriteNonce(byte[] value)
    {
      byte[] ext;
      byte[][] items;
      byte[] ret;
      
      items = new byte[2][];
      items[0] = SBASN1.__Global.WriteOID((byte[])SBOCSPCommon.__Global.SB_OCSP_OID_NONCE);
      items[1] = SBASN1.__Global.WriteOctetString(value);
      ext = SBASN1.__Global.WriteSequence(items);
      items = new byte[1][];
      items[0] = ext;
      ret = SBASN1.__Global.WriteSequence(items);
      
      return ret;
    }
    
    /// <summary>
    /// Algorithm identifier for SHA-1 with an explicit NULL parameters field.
    /// </summary>
    internal static byte[] WriteHashAlgorithm()
    {
      byte[] hashAlgoOID;
      byte[][] items;
      byte[] ret;
      
      hashAlgoOID = (byte[])SBConstants.__Global.SB_OID_SHA1;
      items = new byte[2][];
      items[0] = SBASN1.__Global.WriteOID(hashAlgoOID);
      items[1] = SBASN1.__Global.WriteNULL();
      ret = SBASN1.__Global.WriteSequence(items);
      
      return ret;
    }
    
    /// <summary>
    /// Fills IssuerNameHash with the DigestAlg hash of Cert's encoded issuer name and IssuerKeyHash
    /// with the hash of Issuer's public key blob. When Issuer is null the key blob is empty, and
    /// IssuerKeyHash becomes EmptyBuffer rather than a hash of zero bytes.
    /// </summary>
    internal static void GetOCSPCertID(TElX509Certificate Cert, TElX509Certificate Issuer, int DigestAlg, ref byte[] IssuerNameHash, ref byte[] IssuerKeyHash)
    {
      TElHashFunction hashFunc;
      TElASN1ConstrainedTag rdn;
      int p;
      byte[] issuerRDN = null, IssuerKey = null;

      rdn = new TElASN1ConstrainedTag();
      try
      {
        Cert.IssuerRDN.SaveToTag(rdn);
        
        // Two-pass write. The first call runs with an empty buffer and p at 0 and leaves the
        // encoded length in p. The buffer is then sized to p and the second call fills it, the
        // same pattern SaveToBuffer uses in TElPKCS8EncryptedPrivateKeyInfo.
        p = 0;
        rdn.SaveToBuffer(ref issuerRDN, ref p);
        SBUtils.__Global.SetLength(ref issuerRDN, p);
        
        rdn.SaveToBuffer(ref issuerRDN, ref p);
        SBUtils.__Global.SetLength(ref issuerRDN, p);
      }
      finally
      {
        // FreeAndNil takes a ref Object, and a ref argument must match the parameter type exactly.
        // So the tag is copied to an Object local and the nulled result copied back.
        Object tempObject0 = rdn;
        SBUtils.__Global.FreeAndNil(ref tempObject0);
        rdn = tempObject0 as TElASN1ConstrainedTag;
      }
      
      if (Issuer != null)
      {
        p = 0;
        Issuer.GetPublicKeyBlob(ref IssuerKey, ref p);
        SBUtils.__Global.SetLength(ref IssuerKey, p);

        Issuer.GetPublicKeyBlob(ref IssuerKey, ref p);
        SBUtils.__Global.SetLength(ref IssuerKey, p);
      }
      else
        SBUtils.__Global.SetLength(ref IssuerKey, 0);
      
      hashFunc = new TElHashFunction(DigestAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
      try
      {
        hashFunc.Update(issuerRDN, 0, (issuerRDN == null) ? 0 : issuerRDN.Length);
        IssuerNameHash = hashFunc.Finish();
        
        // Reset drops the name-hash state so the key hash starts from an empty input.
        hashFunc.Reset();
        if ((IssuerKey == null?0:IssuerKey.Length) > 0)
        {
          hashFunc.Update(IssuerKey, 0, (IssuerKey == null?0:IssuerKey.Length));
          IssuerKeyHash = hashFunc.Finish();
        }
        else
          IssuerKeyHash = SBUtils.__Global.EmptyBuffer;
      }
      finally
      {
        Object tempObject1 = hashFunc;
        SBUtils.__Global.FreeAndNil(ref tempObject1);
        hashFunc = tempObject1 as TElHashFunction;
      }
    }
    
    /// <summary>
    /// Same steps as the certificate overload, except the issuer name comes from the PKCS#7
    /// signer's Issuer field.
    /// </summary>
    internal static void GetOCSPCertID(TElPKCS7Issuer Signer, TElX509Certificate Issuer, int DigestAlg, ref byte[] IssuerNameHash, ref byte[] IssuerKeyHash)
    {
      TElHashFunction hashFunc;
      TElASN1ConstrainedTag rdn;
      int p;
      byte[] issuerRDN = null, IssuerKey = null;
      
      rdn = new TElASN1ConstrainedTag();
      try
      {
        Signer.Issuer.SaveToTag(rdn);
        
        p = 0;
        rdn.SaveToBuffer(ref issuerRDN, ref p);
        SBUtils.__Global.SetLength(ref issuerRDN, p);
        
        rdn.SaveToBuffer(ref issuerRDN, ref p);
        SBUtils.__Global.SetLength(ref issuerRDN, p);
      }
      finally
      {
        Object tempObject0 = rdn;
        SBUtils.__Global.FreeAndNil(ref tempObject0);
        rdn = tempObject0 as TElASN1ConstrainedTag;
      }
      
      if (Issuer != null)
      {
        p = 0;
        Issuer.GetPublicKeyBlob(ref IssuerKey, ref p);
        SBUtils.__Global.SetLength(ref IssuerKey, p);

        Issuer.GetPublicKeyBlob(ref IssuerKey, ref p);
        SBUtils.__Global.SetLength(ref IssuerKey, p);
      }
      else
        SBUtils.__Global.SetLength(ref IssuerKey, 0);
      
      hashFunc = new TElHashFunction(DigestAlg, (SBCryptoProv.TElCustomCryptoProvider)null);
      try
      {
        hashFunc.Update(issuerRDN, 0, (issuerRDN == null) ? 0 : issuerRDN.Length);
        IssuerNameHash = hashFunc.Finish();
        
        hashFunc.Reset();
        if ((IssuerKey == null?0:IssuerKey.Length) > 0)
        {
          hashFunc.Update(IssuerKey, 0, (IssuerKey == null?0:IssuerKey.Length));
          IssuerKeyHash = hashFunc.Finish();
        }
        else
          IssuerKeyHash = SBUtils.__Global.EmptyBuffer;
      }
      finally
      {
        Object tempObject1 = hashFunc;
        SBUtils.__Global.FreeAndNil(ref tempObject1);
        hashFunc = tempObject1 as TElHashFunction;
      }
    }
    #pragma warning restore 0414
  }

}
