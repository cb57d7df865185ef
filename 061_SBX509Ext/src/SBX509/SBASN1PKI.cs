/*
 * Holds RSA key material and RSA-PSS signing settings as encryption-parameter objects.
 * LoadPublicKey reads a public key from a parsed ASN.1 tag and stores the modulus and public
 * exponent byte arrays. Assign copies state from another parameters object. The PSS class adds
 * five integer settings to the RSA fields, and its Assign runs the RSA Assign first, so a PSS
 * source supplies both the byte arrays and the integers. The integer settings get fixed starting
 * values in the constructor and can then be changed through properties.
 */
using System.Reflection;

namespace SBX509
{
using SBTypes;
using SBStrUtils;
using SBUtils;
using SBConstants;
using SBASN1;
using SBASN1Tree;
using static SBASN1.__Global;
using System.Runtime.InteropServices;

#pragma warning disable 1591

[StructLayout(LayoutKind.Auto)]
public class TElRSAEncryptionParameters : TElEncryptionParameters
{
    /// <summary>
    /// The byte arrays stay null until LoadPublicKey or Assign sets them, and LoadPublicKey sets
    /// only the modulus and the public exponent, never the private exponent.
    /// </summary>
    internal byte[] FPublicExponent;
    internal byte[] FPrivateExponent;
    internal byte[] FPublicModulus;
    /// <summary>
    /// Expects Tag to hold exactly one constructed SEQUENCE whose two children are both INTEGERs,
    /// with the modulus first and the exponent second. Any other shape, including a third child,
    /// throws EElCertificateException before either field is touched, so the old values remain.
    /// </summary>
    protected internal override void LoadPublicKey(TElASN1ConstrainedTag Tag)
    {
        if ((Tag.Count == 1 && Tag.GetField(0).CheckType((byte)(SB_ASN1_SEQUENCE), true)))
        {
            TElASN1ConstrainedTag CurrTag=(Tag.GetField(0) as TElASN1ConstrainedTag);
            if((CurrTag.Count == 2) && CurrTag.GetField(0).CheckType((byte)(SB_ASN1_INTEGER), false) && 
                CurrTag.GetField(1).CheckType((byte)(SB_ASN1_INTEGER), false))
            {
                FPublicModulus = (CurrTag.GetField(0) as TElASN1SimpleTag).Content;
                FPublicExponent = (CurrTag.GetField(1) as TElASN1SimpleTag).Content;
            }
            else throw new SBX509Ext.EElCertificateException("Invalid certificate data");
        }
        else throw new SBX509Ext.EElCertificateException("Invalid certificate data");
    }

    /// <summary>
    /// Runs the base copy first. Then, only when Source is RSA parameters, it brings over all three
    /// byte arrays; for any other Source the arrays keep their current values.
    /// </summary>
    public override void Assign(TElEncryptionParameters Source)
    {
        base.Assign(Source);
        if((Source is TElRSAEncryptionParameters))
        {
            // Each array is sized to the source's length, or to 0 when the source array is null.
            // Bytes are moved only when that length is positive, so an empty or null source never
            // reaches Move.
            SBUtils.__Global.SetLength(ref FPublicExponent, ((Source as SBX509.TElRSAEncryptionParameters).FPublicExponent != null) ? (Source as SBX509.TElRSAEncryptionParameters).FPublicExponent.Length : 0);
            if(FPublicExponent != null && FPublicExponent.Length > 0)
            {
                SBUtils.__Global.Move((Source as SBX509.TElRSAEncryptionParameters).FPublicExponent, 0, FPublicExponent, 0, FPublicExponent.Length);
            }

            SBUtils.__Global.SetLength(ref FPublicModulus, ((Source as SBX509.TElRSAEncryptionParameters).FPublicModulus != null) ? (Source as SBX509.TElRSAEncryptionParameters).FPublicModulus.Length : 0);
            if(FPublicModulus != null && FPublicModulus.Length > 0)
            {
                SBUtils.__Global.Move((Source as SBX509.TElRSAEncryptionParameters).FPublicModulus, 0, FPublicModulus, 0,FPublicModulus.Length);
            }

            SBUtils.__Global.SetLength(ref FPrivateExponent, ((Source as SBX509.TElRSAEncryptionParameters).FPrivateExponent != null) ? (Source as SBX509.TElRSAEncryptionParameters).FPrivateExponent.Length : 0);
            if(FPrivateExponent != null && FPrivateExponent.Length > 0)
            {
                SBUtils.__Global.Move((Source as SBX509.TElRSAEncryptionParameters).FPrivateExponent, 0, FPrivateExponent, 0, FPrivateExponent.Length);
            }
        }
    }

    /// <summary>
    /// Public RSA exponent.
    /// </summary>
    public byte[] PublicExponent { get{return FPublicExponent;} }

    /// <summary>
    /// Private RSA exponent.
    /// </summary>
    public byte[] PrivateExponent { get{return FPrivateExponent;} }

    /// <summary>
    /// Public RSA modulus.
    /// </summary>
    public byte[] PublicModulus { get{return FPublicModulus;} }
}

/// <summary>
/// A structure that represents a public key parameters for the RSAPSS SignatureAlgorithms.
/// </summary>
[StructLayout(LayoutKind.Auto)]
public class TElRSAPSSSignParameters : TElRSAEncryptionParameters
{
    /// <summary>
    /// These integer settings are stored as given with no range checks; the constructor supplies
    /// their starting values.
    /// </summary>
    internal int FSaltSize;
    internal int FHashAlgorithm;
    internal int FTrailerField;
    internal int FMGF;
    internal int FMGFHashAlgorithm;

    public TElRSAPSSSignParameters()
    {
        // The default salt size is 20 and the trailer field is 1; the hash and MGF settings take
        // the fixed numbers below as they stand.
        FSaltSize = 20;
        FHashAlgorithm = 28929;
        FTrailerField = 1;
        FMGF = 513;
        FMGFHashAlgorithm = 28929;
    }

    /// <summary>
    /// base.Assign copies the RSA byte arrays whenever Source is any RSA parameters object. The
    /// five PSS settings are copied only from a PSS source; otherwise this object keeps its own.
    /// </summary>
    public override void Assign(TElEncryptionParameters Source)
    {
        base.Assign(Source);
        if(Source is TElRSAPSSSignParameters)
        {
            FSaltSize = (Source as TElRSAPSSSignParameters).FSaltSize;
            FHashAlgorithm = (Source as TElRSAPSSSignParameters).FHashAlgorithm;
            FTrailerField = (Source as TElRSAPSSSignParameters).FTrailerField;
            FMGF = (Source as TElRSAPSSSignParameters).FMGF;
            FMGFHashAlgorithm = (Source as TElRSAPSSSignParameters).FMGFHashAlgorithm;
        }
    }

    /// <summary>
    /// The hash algorithm to be used for signing.
    /// </summary>
    public int HashAlgorithm { get{return FHashAlgorithm;} set{ FHashAlgorithm = value;} }

    /// <summary>
    /// The size of salt to be used for signing.
    /// </summary>
    public int SaltSize { get{return FSaltSize;} set{ FSaltSize = value;} }

    /// <summary>
    /// The trailer field to be used for signing.
    /// </summary>
    public int TrailerField { get{return FTrailerField;} set{ FTrailerField = value;} }

    /// <summary>
    /// The mask generation function (MGF) used for signing.
    /// </summary>
    public int MGF { get{return FMGF;} set{ FMGF = value;} }

    /// <summary>
    /// The hash algorithm to be used within MGF for signing.
    /// </summary>
    public int MGFHashAlgorithm { get{return FMGFHashAlgorithm;} set{ FMGFHashAlgorithm = value;} }
}


} // namespace SBX509
