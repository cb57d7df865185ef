/*
 * Parses and builds the DER value of the certificate extension identified by
 * SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER. The value is a SEQUENCE of an optional key identifier [0],
 * an issuer as general names [1] and a serial [2]. SetValue reads an encoded value into the three
 * fields. GetValue either returns the cached FValue or encodes the fields again. The OID is fixed,
 * so SetOID ignores its argument.
 */
using System.Runtime.InteropServices;

namespace SBX509Ext
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public partial class TElAuthorityKeyIdentifierExtension : TElCustomExtension
  {
    // Class fileds and property storage
    protected internal byte[] FKeyIdentifier;
    /// <summary>
    /// Created in the constructor and replaced by Clear, so the AuthorityCertIssuer getter has an
    /// object after either.
    /// </summary>
    protected internal TElGeneralNames FAuthorityCertIssuer;
    protected internal byte[] FAuthorityCertSerial;

    protected internal override void Clear()
    {
      SBUtils.__Global.SetLength(ref FKeyIdentifier, 0);
      SBUtils.__Global.SetLength(ref FAuthorityCertSerial, 0);
      FAuthorityCertIssuer = new TElGeneralNames();
    }

    protected internal override byte[] GetOID()
    {
      return SBConstants.__Global.SB_CERT_OID_AUTHORITY_KEY_IDENTIFIER;
    }

    protected internal override void SetOID(byte[] Value)
    {
    }

    protected internal override void SetValue(byte[] Value)
    {
      base.SetValue(Value);
      SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
      try
      {
        if (Tag.LoadFromBuffer(Value))
        {
          if (Tag.Count == 1 && Tag.GetField(0).CheckType(48, true))
          {
            SBASN1Tree.TElASN1ConstrainedTag Ctag = (SBASN1Tree.TElASN1ConstrainedTag)Tag.GetField(0);
            int I = 0;
            // The key identifier is accepted either as implicit primitive [0] (128) or as
            // constructed [0] (160) whose first child is an OCTET STRING (4).
            if (I < Ctag.Count && Ctag.GetField(I).CheckType(128, false))
            {
              FKeyIdentifier = ((SBASN1Tree.TElASN1SimpleTag)Ctag.GetField(I)).Content;
              I++;
            }
            else if (I < Ctag.Count && Ctag.GetField(I).CheckType(160, true))
            {
              if (((SBASN1Tree.TElASN1ConstrainedTag)Ctag.GetField(I)).Count > 0 && ((SBASN1Tree.TElASN1ConstrainedTag)Ctag.GetField(I)).GetField(0).CheckType(4, false))
                FKeyIdentifier = ((SBASN1Tree.TElASN1SimpleTag)((SBASN1Tree.TElASN1ConstrainedTag)Ctag.GetField(I)).GetField(0)).Content;
              I++;
            }

            if (I < Ctag.Count && Ctag.GetField(I).CheckType(161, true))
            {
              FAuthorityCertIssuer.LoadFromTag((SBASN1Tree.TElASN1ConstrainedTag)Ctag.GetField(I), true);
              I++;
            }

            if (I < Ctag.Count && Ctag.GetField(I).CheckType(130, false))
              FAuthorityCertSerial = SBUtils.__Global.RotateInteger(((SBASN1Tree.TElASN1SimpleTag)Ctag.GetField(I)).Content);
          }
          else
            RaiseInvalidExtensionError();
        }
        else
          RaiseInvalidExtensionError();
      }
      finally
      {
        {
          var withBlock = Tag;
          object tmpRefParam = withBlock;
          SBUtils.__Global.FreeAndNil(ref tmpRefParam);
          Tag = (SBASN1Tree.TElASN1ConstrainedTag)tmpRefParam;
        }
      }
    }

    /// <summary>
    /// While FValue is non-empty it is returned as is, so changes to the properties after a value
    /// was set are not encoded.
    /// </summary>
    protected internal override byte[] GetValue()
    {
      if (((FValue == null) ? 0 : FValue.Length) > 0)
        return FValue;
      var Buffers = new System.Collections.ArrayList();
      try
      {
        // The OCTET STRING header byte is overwritten with 128 to turn it into implicit [0]. The
        // key identifier element is written even when it is empty.
        byte[] Result = SBASN1.__Global.WriteOctetString(KeyIdentifier);
        Result[0] = 128;
        Buffers.Add(Result);
        if (AuthorityCertIssuer.Count > 0)
        {
          SBASN1Tree.TElASN1ConstrainedTag Gn = new SBASN1Tree.TElASN1ConstrainedTag();
          try
          {
            int P = 0;
            AuthorityCertIssuer.SaveToTag(Gn);
            P = 0;
            Gn.SaveToBuffer(ref Result, ref P);
            SBUtils.__Global.SetLength(ref Result, P);
            Gn.SaveToBuffer(ref Result, ref P);
            SBUtils.__Global.SetLength(ref Result, P);
          }
          finally
          {
            {
              var withBlock = Gn;
              object tmpRefParam = withBlock;
              SBUtils.__Global.FreeAndNil(ref tmpRefParam);
              Gn = (SBASN1Tree.TElASN1ConstrainedTag)tmpRefParam;
            }
          }

          // The outer tag of the serialized general names becomes constructed [1], so it is tagged
          // implicitly.
          Result[0] = 161;
          Buffers.Add(Result);
        }

        // The serial is written as primitive [2] (130) only when it is non-empty.
        Result = AuthorityCertSerial;
        if (((Result == null) ? 0 : Result.Length) != 0)
          Buffers.Add(SBASN1.__Global.WritePrimitive(130, Result));
        return SBASN1.__Global.WriteSequence(Buffers);
      }
      finally
      {
        {
          var withBlock1 = Buffers;
          object tmpRefParam1 = withBlock1;
          SBUtils.__Global.FreeAndNil(ref tmpRefParam1);
          Buffers = (System.Collections.ArrayList)tmpRefParam1;
        }
      }
    }

    public TElAuthorityKeyIdentifierExtension() : base()
    {
      FAuthorityCertIssuer = new TElGeneralNames();
    }

    public byte[] KeyIdentifier
    {
      get
      {
        return FKeyIdentifier;
      }

      set
      {
        FKeyIdentifier = value;
      }
    }

    public TElGeneralNames AuthorityCertIssuer
    {
      get
      {
        return FAuthorityCertIssuer;
      }
    }

    public byte[] AuthorityCertSerial
    {
      get
      {
        return FAuthorityCertSerial;
      }

      set
      {
        FAuthorityCertSerial = value;
      }
    }
  }
}
