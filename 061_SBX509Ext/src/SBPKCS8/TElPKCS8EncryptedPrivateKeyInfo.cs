/*
 * Reads and writes an encrypted private key structure: a SEQUENCE holding an algorithm identifier
 * followed by an OCTET STRING with the ciphertext. Loading parses the outer element and hands the
 * inner SEQUENCE to LoadFromTag, which fills the three byte-array fields. Saving builds a tag tree
 * with SaveToTag and serializes it. The public buffer methods run the license check before the
 * Checked variants do the work.
 */
namespace SBPKCS8
{
  using System;
  using System.IO;
  using System.Runtime.InteropServices;
  using SBASN1;
  using SBASN1Tree;
  using SBCryptoProv;
  using SBHashFunction;
  using SBMath;
  using SBPKCS7;
  using SBRSA;
  using SBRandom;
  using SBSymmetricCrypto;
  using SBSymmetricCrypto;
  using SBSHA;
  using SBUtils;
  using SBConstants;

  #pragma warning disable 1591
  #region Classes
  [StructLayout(LayoutKind.Auto)]
  public class TElPKCS8EncryptedPrivateKeyInfo
  {
    protected internal byte[] FEncryptionAlgorithm;
    
    protected internal byte[] FEncryptionAlgorithmParams;
    
    protected internal byte[] FEncryptedData;
    
    /// <summary>
    /// Returns 0 on success, 8961 when the bytes cannot be parsed at all, 8962 when the outer
    /// structure is wrong, or the code from algorithm-identifier parsing.
    /// </summary>
    public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
    {
      SBUtils.__Global.CheckLicenseKey();
      return LoadFromBufferChecked(Buffer, StartIndex, Count);
    }

    internal int LoadFromBufferChecked(byte[] Buffer, int StartIndex, int Count)
    {
      TElASN1ConstrainedTag main, tag;
      int ret;
      
      main = new TElASN1ConstrainedTag();
      if (!((TElASN1CustomTag)main).LoadFromBuffer(Buffer, StartIndex, Count))
      {
        ret = 8961;
        return ret;
      }
      
      ret = 8962;
      // The buffer must hold exactly one top-level element, and that element must be a constrained
      // SEQUENCE.
      if (main.Count != 1)
        return ret;
      if (!main.GetField(0).IsConstrained || (main.GetField(0).TagId != SBASN1.__Global.SB_ASN1_SEQUENCE))
        return ret;

      tag = main.GetField(0) as TElASN1ConstrainedTag;
      return LoadFromTag(tag);
    }
    
    public bool SaveToBuffer(byte[] Buffer, int StartIndex, ref int Count)
    {
      SBUtils.__Global.CheckLicenseKey();
      return SaveToBufferChecked(Buffer, StartIndex, ref Count);
    }

    /// <summary>
    /// On return Count holds the encoded length whether or not it fitted. When that length exceeds
    /// the Count passed in, the result is false and nothing is copied, so a caller can pass Count 0
    /// to learn the size.
    /// </summary>
    internal bool SaveToBufferChecked(byte[] Buffer, int StartIndex, ref int Count)
    {
      TElASN1ConstrainedTag tag;
      bool ret;
      
      tag = new TElASN1ConstrainedTag();
      SaveToTag(tag);
      
      byte[] TmpBuffer = null;
      // This first serialization, into an empty buffer, only measures the encoding.
      int bufferLen = 0;tag.SaveToBuffer(ref TmpBuffer, ref bufferLen);
      
      if (bufferLen > Count)
        ret = false;
      else
      {
        SBUtils.__Global.SetLength(ref TmpBuffer, bufferLen);
        tag.SaveToBuffer(ref TmpBuffer, ref bufferLen);

        SBUtils.__Global.Move(TmpBuffer, 0, Buffer, StartIndex, bufferLen);
        ret = true;
      }
      Count = bufferLen;
      return ret;
    }
    
    /// <summary>
    /// A Count of 0 means read Stream.Length bytes from the stream's current position.
    /// </summary>
    public int LoadFromStream(Stream Stream, [DefaultParameterValue(0)] int Count)
    {
      byte[] fBuffer = null;
      if (Count == 0)
        Count = (int) Stream.Length;

      SBUtils.__Global.SetLength(ref fBuffer, Count);
      Stream.Read(fBuffer, 0, Count);
      return LoadFromBuffer(fBuffer, 0, Count);
    }
    
    public bool SaveToStream(Stream Stream)
    {
      byte[] Buffer = null;
      int Count = 0;
      
      // Sizing pass: with Count 0 nothing is copied and Count is set to the needed length.
      SaveToBuffer(Buffer, 0, ref Count);
      SBUtils.__Global.SetLength(ref Buffer, Count);
      
      bool ret = SaveToBuffer(Buffer, 0, ref Count);
      if (!ret)
        return ret;

      Stream.Write(Buffer, 0, Count);
      return ret;
    }
    
    /// <summary>
    /// Expects exactly two fields, a constrained SEQUENCE and a primitive OCTET STRING. Any other
    /// shape returns 8962 before any field is assigned.
    /// </summary>
    public int LoadFromTag(TElASN1ConstrainedTag Tag)
    {
      int ret = 8962;
      
      if ((Tag.Count != 2) || !Tag.GetField(0).IsConstrained || Tag.GetField(1).IsConstrained ||
        (Tag.GetField(0).TagId != SBASN1.__Global.SB_ASN1_SEQUENCE) || (Tag.GetField(1).TagId != SBASN1.__Global.SB_ASN1_OCTETSTRING))
        return ret;
      
      ret = SBPKCS7.__Global.ProcessAlgorithmIdentifier(Tag.GetField(0), ref FEncryptionAlgorithm, ref FEncryptionAlgorithmParams, false);
      if (ret != 0)
        return ret;
      
      FEncryptedData = (Tag.GetField(1) as TElASN1SimpleTag).Content;
      return 0;
    }
    
    /// <summary>
    /// Sets Tag to a SEQUENCE and appends the algorithm identifier and the OCTET STRING. It always
    /// returns true.
    /// </summary>
    public bool SaveToTag(TElASN1ConstrainedTag Tag)
    {
      ((TElASN1CustomTag)Tag).TagId =  SBASN1.__Global.SB_ASN1_SEQUENCE;
      TElASN1ConstrainedTag au = (Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag);
      SBPKCS7.__Global.SaveAlgorithmIdentifier(au, FEncryptionAlgorithm, FEncryptionAlgorithmParams, 0);
      
      TElASN1SimpleTag tag = (Tag.GetField(Tag.AddField(false)) as TElASN1SimpleTag);
      ((TElASN1CustomTag)tag).TagId = SBASN1.__Global.SB_ASN1_OCTETSTRING;
      tag.Content = FEncryptedData;

      return true;
    }
    
    public TElPKCS8EncryptedPrivateKeyInfo() {
    }
    
    public byte[] EncryptionAlgorithm
    {
      get
      {
        return FEncryptionAlgorithm;
      }
      set
      {
        FEncryptionAlgorithm = value;
      }
    }
    
    public byte[] EncryptionAlgorithmParams
    {
      get
      {
        return FEncryptionAlgorithmParams;
      }
      set
      {
        FEncryptionAlgorithmParams = value;
      }
    }
    
    public byte[] EncryptedData
    {
      get
      {
        return FEncryptedData;
      }
      set
      {
        FEncryptedData = value;
      }
    }
  }

  #endregion
}
