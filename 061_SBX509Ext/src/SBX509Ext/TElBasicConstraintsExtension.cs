/*
 * Decodes and holds a certificate extension made up of a CA flag and a path-length limit. SetValue
 * hands the raw bytes to the base class, resets both fields, then parses the bytes as an ASN.1
 * SEQUENCE holding an optional BOOLEAN followed by an optional INTEGER. It raises the
 * invalid-extension error when the buffer does not load or when its top level is anything other
 * than a single SEQUENCE. GetOID returns a fixed identifier, and SetOID ignores its argument.
 */
using System;
using System.Reflection;

namespace SBX509Ext
{
using SBTypes;
using SBStrUtils;
using SBUtils;
using SBConstants;
using SBX509;
using SBASN1Tree;
using System.Runtime.InteropServices;

#pragma warning disable 1591

[StructLayout(LayoutKind.Auto)]
public partial class TElBasicConstraintsExtension : TElCustomExtension
{
    /// <summary>
    /// After SetValue, FPathLenConstraint is -1 when the INTEGER is absent, while Clear sets it to
    /// 0.
    /// </summary>
    protected internal bool FCA;
    protected internal int FPathLenConstraint;

    protected internal override void Clear()
    {
        FCA = false;
        FPathLenConstraint = 0;
    }

    protected internal override byte[] GetOID()
    {
        return new byte[] { 0x55, 0x1D, 0x13 };
    }

    protected internal override void SetOID(byte[] Value)
    {
    }

    protected internal override void SetValue(byte[] Value)
    {
        base.SetValue(Value);
        FCA = false;
        FPathLenConstraint = 0;
        // Root is freed in the finally block, so it is released whether parsing succeeds or not.
        TElASN1ConstrainedTag Root=new TElASN1ConstrainedTag();
        try
        {
            if(Root.LoadFromBuffer(Value))
            {
                if(Root.Count == 1 && Root.GetField(0).CheckType((byte)0x30, true))
                {
                    // i tracks the next child to read. It advances only past a BOOLEAN, so when
                    // there is no BOOLEAN the INTEGER is looked for at index 0.
                    int i=0;
                    if(((Root.GetField(0) as TElASN1ConstrainedTag).Count > i) && (Root.GetField(0) as TElASN1ConstrainedTag).GetField(i).CheckType((byte)(SB_ASN1_BOOLEAN), false))
                    {
                        byte[] v=((Root.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1SimpleTag).Content;
                        // CA is true only when the content is non-empty and its first byte is
                        // 0xFF; any other byte value, or empty content, gives false.
                        FCA = ((v != null) ? ((System.Array) v).Length : 0) > 0 && v[0] == (byte)255;
                        i++;
                    }
                    else
                        FCA = false;
                    if(((Root.GetField(0) as TElASN1ConstrainedTag).Count > i) &&
                        (Root.GetField(0) as TElASN1ConstrainedTag).GetField(i).CheckType((byte)(SB_ASN1_INTEGER), false))
                    {
                        byte[] v=((Root.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1SimpleTag).Content;
                        FPathLenConstraint = 0;
                        // Reads the content big-endian, walking backward from its last byte and
                        // using at most four bytes. For example, {0x01, 0x02} gives 0x02, then
                        // 0x01<<8, for a total of 258; a longer content keeps only its last four
                        // bytes.
                        for (int i1 = (v != null) ? ((System.Array) v).Length : 0, i2 = 0; 
                            i1 > 0 && i2 < 4; 
                            --i1, ++i2)
                            FPathLenConstraint |= v[i1 - 1] << (i2*8);
                    }
                    else
                        FPathLenConstraint = -1;
                }
                else
                    RaiseInvalidExtensionError();
            }
            else
                RaiseInvalidExtensionError();

        }
        finally
        {
            // FreeAndNil takes a ref Object, so Root passes through an Object variable and is read
            // back from it, which leaves Root null.
            Object temp_0;
            temp_0=Root;
            SBUtils.__Global.FreeAndNil(ref temp_0);
            Root= temp_0 as TElASN1ConstrainedTag;
        }
    }

    /// <summary>
    /// Enforces CA certificate type (true) or end entity (false).
    /// </summary>
    public bool CA { get{return FCA;} set{FCA = value;} }

    /// <summary>
    /// Indicates the maximum number of non-self-issued intermediate certificates between this and the end entity certificate.
    /// </summary>
    public int PathLenConstraint { get{return FPathLenConstraint;} set{FPathLenConstraint = value;} }
}


} // namespace SBX509Ext
