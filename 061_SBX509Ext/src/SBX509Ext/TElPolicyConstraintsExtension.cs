/*
 * Reads the DER value of the certificate extension identified by SB_CERT_OID_POLICY_CONSTRAINTS
 * into two integers: the implicit [0] element goes to FRequireExplicitPolicy and the implicit [1]
 * element goes to FInhibitPolicyMapping. The OID is fixed, so SetOID ignores its argument.
 */
using System.Runtime.InteropServices;

namespace SBX509Ext
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class TElPolicyConstraintsExtension : TElCustomExtension
  {
    protected internal int FRequireExplicitPolicy;
    protected internal int FInhibitPolicyMapping;

    /// <summary>
    /// Zero is also the value each field keeps when its element is absent from the parsed value.
    /// </summary>
    protected internal override void Clear()
    {
      FRequireExplicitPolicy = 0;
      FInhibitPolicyMapping = 0;
    }

    protected internal override byte[] GetOID()
    {
      return SBConstants.__Global.SB_CERT_OID_POLICY_CONSTRAINTS;
    }

    protected internal override void SetOID(byte[] Value)
    {
    }

    /// <summary>
    /// The value must be exactly one SEQUENCE, otherwise the invalid-extension error is raised. Tag
    /// is freed in the finally block either way.
    /// </summary>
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
            // [0] is checked only at the first position and [1] at the position after it, so [1]
            // alone is still read at index 0. A field whose element is absent keeps its current
            // value.
            if (I < Ctag.Count && Ctag.GetField(I).CheckType(128, false))
            {
              FRequireExplicitPolicy = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)Ctag.GetField(I));
              I++;
            }

            if (I < Ctag.Count && Ctag.GetField(I).CheckType(129, false))
              FInhibitPolicyMapping = SBASN1Tree.__Global.ASN1ReadInteger((SBASN1Tree.TElASN1SimpleTag)Ctag.GetField(I));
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

    public TElPolicyConstraintsExtension() : base()
    {
    }

    public int RequireExplicitPolicy
    {
      get
      {
        return FRequireExplicitPolicy;
      }

      set
      {
        FRequireExplicitPolicy = value;
      }
    }

    public int InhibitPolicyMapping
    {
      get
      {
        return FInhibitPolicyMapping;
      }

      set
      {
        FInhibitPolicyMapping = value;
      }
    }
  }
}
