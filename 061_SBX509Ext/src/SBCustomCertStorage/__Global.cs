/*
 * Shared helpers and flag constants for the certificate storage code. They cover a loose RDN
 * containment test, a byte-array comparison wrapper, two OID byte constants and two message
 * strings. The flag sets cover lookup criteria, match options, date ranges, key usage, chain
 * building and file-storage saving.
 */
namespace SBCustomCertStorage
{
  using System;
  using System.Runtime.InteropServices;
  using SBRDN;
  using SBStrUtils;
  using SBUtils;
  using SBASN1Tree;
  using SBConstants;
  using SBPKCS7;
  #pragma warning disable 1591
  
  [StructLayout(LayoutKind.Auto)]
  public class __Global
  {
    /// <summary>
    /// Returns true when every attribute of InnerRDN (OID, value bytes and tag all equal) occurs
    /// somewhere in OuterRDN. Order is ignored and OuterRDN may hold extra attributes. An empty
    /// InnerRDN gives true, and several inner attributes may match the same outer entry. Example:
    /// inner {CN=A} against outer {O=B, CN=A} gives true, while the reverse gives false because O=B
    /// finds no partner.
    /// </summary>
    internal static bool NonstrictCompareRDN(TElRelativeDistinguishedName InnerRDN, TElRelativeDistinguishedName OuterRDN)
    {
      byte[] innerOID = null, innerVal = null;
      byte innerTag;
      int i, j;
      bool found;

      int i_ = InnerRDN.Count - 1;
      for (i = 0; i <= i_; i++)
      {
        innerOID = InnerRDN.get_OIDs(i);
        innerVal = InnerRDN.get_Values(i);
        innerTag = InnerRDN.get_Tags(i);
        found = false;
        int i2_ = OuterRDN.Count - 1;
        for (j = 0; j <= i2_; j++)
        {
          // All three parts must match in the same outer entry. An entry with equal OID and value
          // but a different tag counts as no match.
          if (SBUtils.__Global.CompareMem(OuterRDN.get_OIDs(j), innerOID) &&
            SBUtils.__Global.CompareMem(OuterRDN.get_Values(j), innerVal) &&
            (OuterRDN.get_Tags(j) == innerTag))
          {
            found = true;
            break;
          }
        }
        
        if (!found)
          return false;
      }
      return true;
    }
    
    internal static bool CompareBufferType(byte[] B1, byte[] B2)
    {
      return SBUtils.__Global.CompareMem(B1, B2);
    }
    #pragma warning disable 0414

    #region Object identifiers
    internal static SBUtils.TBufferTypeConst PKCS7OID = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0002";
    
    internal static SBUtils.TBufferTypeConst PKCS7Data = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0007\u0001";
    #endregion
    #region Protected types
    
    /// <summary>
    /// Lookup criteria are distinct powers of two, so they can be OR-ed into one mask, e.g.
    /// lcIssuer | lcSubject = 3.
    /// </summary>
    public const short lcIssuer = 1;
    
    public const short lcSubject = 2;
    
    public const short lcValidity = 4;
    
    public const short lcPublicKeyAlgorithm = 8;
    
    public const short lcSignatureAlgorithm = 16;
    
    public const short lcPublicKeySize = 32;
    
    public const short lcAuthorityKeyIdentifier = 64;
    
    public const short lcSubjectKeyIdentifier = 128;
    
    public const short lcKeyUsage = 256;
    
    public const short lcEmail = 512;
    
    public const short lcSerialNumber = 1024;
    
    public const short lcPublicKeyHash = 2048;
    
    public const short lcCertificateHash = 4096;
    
    public const short loExactMatch = 1;
    
    public const short loMatchAll = 2;
    
    public const short dloBefore = 1;
    
    public const short dloAfter = 2;
    
    public const short dloBetween = 4;
    
    public const short kuloMatchAll = 1;
    
    public const short csoStrictChainBuilding = 1;
    
    public const int fcsoSaveOnDestroy = 1;
    
    /// <summary>
    /// Each save option is the previous one shifted left once, giving 1, 2 and 4, so the options
    /// combine as bits.
    /// </summary>
    public const int fcsoSaveOnFilenameChange = fcsoSaveOnDestroy << 1;
    
    public const int fcsoSaveOnChange = fcsoSaveOnFilenameChange << 1;
    #endregion
    #region Internal constants
    internal const string SNoSignedData = "No signed data found";
    
    internal const string SUnableToMountStorage = "Unable to mount file storage";
    #endregion
    #pragma warning restore 0414
  }
  
}
