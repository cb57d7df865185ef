/*
 * Certificate policies extension that keeps a list of TElSinglePolicyInformation objects. SetValue
 * decodes the extension bytes. Each policy SEQUENCE contributes its identifier and, from its
 * qualifiers, a CPS URI string or a user notice that ProcessQualifier fills in. The OID comes from
 * GetOID and cannot be changed. Count, the indexer and Remove give direct access to the list, and
 * setting Count truncates it or pads it with empty entries.
 */
namespace SBX509Ext
{
  using System;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using SBUtils;
  using SBASN1;
  using SBASN1Tree;
  using SBCRL;
  using SBConstants;
  using SBRDN;
  using SBStrUtils;

  #pragma warning disable 1591
  
  #region Classes
  [StructLayout(LayoutKind.Auto)]
  public partial class TElCertificatePoliciesExtension : TElCustomExtension
  {
    protected internal ArrayList FList;
    
    protected internal TElSinglePolicyInformation GetPolicyInformation(int Index)
    {
      return FList[Index] as TElSinglePolicyInformation;
    }
    
    protected internal int GetCount()
    {
      return FList.Count;
    }
    
    /// <summary>
    /// Example: with three entries, Value 1 removes the last two and Value 5 appends two new
    /// entries. A negative Value makes RemoveRange throw ArgumentOutOfRangeException.
    /// </summary>
    protected internal void SetCount(int Value)
    {
      if (Value < FList.Count)
        FList.RemoveRange(Value, FList.Count - Value);
      else
      {
        while (FList.Count < Value)
          FList.Add(new TElSinglePolicyInformation());
      }
    }
    
    protected internal void ClearList()
    {
      FList.Clear();
    }
    
    protected internal override void Clear()
    {
      ClearList();
    }
    
    protected internal override byte[] GetOID()
    {
      return (byte[])(SBUtils.TBufferTypeConst)"U\u001D ";
    }
    
    /// <summary>
    /// Ignores Value, so the OID always comes from GetOID.
    /// </summary>
    protected internal override void SetOID(byte[] Value)
    {
      return;
    }
    
    /// <summary>
    /// Parses a user notice. It reads an optional notice reference (an organization string with tag
    /// 26, 12 or 22 and a SEQUENCE of integers), then optional explicit text with tag 26 or 12.
    /// Fields of the wrong shape are skipped rather than reported.
    /// </summary>
    private void ProcessQualifier(TElASN1ConstrainedTag Tag, TElUserNotice Notice)
    {
      int i;
      TElASN1ConstrainedTag NoticeTag, NumbersTag;
      char NoticeTagId;
      
      i = 0;
      if ((i < Tag.Count) && Tag.GetField(i).CheckType(48, true))
      {
        NoticeTag = Tag.GetField(i) as TElASN1ConstrainedTag;
        // i moves past a leading SEQUENCE even when its contents are rejected, so explicit text is
        // then looked for at index 1. Without a leading SEQUENCE, it is read from index 0.
        i++;
        if (((NoticeTag.Count == 2) && (NoticeTag.GetField(0).IsConstrained == false)) && NoticeTag.GetField(1).CheckType(48, true))
        {
          NoticeTagId = Convert.ToChar(NoticeTag.GetField(0).TagId);
          if ((NoticeTagId == 26) || (NoticeTagId == 12) || (NoticeTagId == 22))
          {
            Notice.FOrganization = SBUtils.__Global.StringOfBytes(((NoticeTag.GetField(0) as TElASN1SimpleTag)).Content);
            NumbersTag = (NoticeTag.GetField(1) as TElASN1ConstrainedTag);
            for (int i2 = 0, i2_ = NumbersTag.Count - 1; i2 <= i2_; i2++)
            {
              if (NumbersTag.GetField(i2).CheckType(2, false))
              {
                // The numbers array grows by one per integer, after any numbers the notice already
                // holds, and non-integer entries are skipped. Example: a SEQUENCE of 1, "x", 2
                // adds 1 and 2.
                SBUtils.__Global.SetLength(ref Notice.FNoticeNumbers, (Notice.FNoticeNumbers == null?0:Notice.FNoticeNumbers.Length) + 1);
                Notice.FNoticeNumbers[(Notice.FNoticeNumbers == null?0:Notice.FNoticeNumbers.Length) - 1] = SBASN1Tree.__Global.ASN1ReadInteger((NumbersTag.GetField(i2) as TElASN1SimpleTag));
              }
            }
          }
        }
      }
      
      if ((i < Tag.Count) && ((Tag.GetField(i).TagId == 26) || (Tag.GetField(i).TagId == 12)) && !Tag.GetField(i).IsConstrained)
        Notice.FExplicitText = SBUtils.__Global.StringOfBytes(((Tag.GetField(i) as TElASN1SimpleTag)).Content);
    }
    
    /// <summary>
    /// The value must decode to a single constrained tag 48 whose children are the policy entries.
    /// A wrong outer shape calls RaiseInvalidExtensionError and returns. The decoded tag tree is
    /// freed in finally on every path.
    /// </summary>
    protected internal override void SetValue(byte[] Value)
    {
      TElASN1ConstrainedTag tagSeq;
      base.SetValue(Value);
      tagSeq = new TElASN1ConstrainedTag();
      try
      {
        if (!tagSeq.LoadFromBuffer(Value) ||
          (tagSeq.Count != 1) ||
          !tagSeq.GetField(0).CheckType(48, true))
        {
          RaiseInvalidExtensionError();
          return;
        }

        TElASN1ConstrainedTag Tag;
        Tag = (tagSeq.GetField(0) as TElASN1ConstrainedTag);
        
        TElASN1ConstrainedTag tSeq, tQualifier;
        int i, j, k;
        int i_, k_;
        byte[] oid;
        int idx;

        i_ = Tag.Count - 1;
        for (i = 0; i <= i_; i++)
        {
          // A child that is not a constrained SEQUENCE calls RaiseInvalidExtensionError. Otherwise
          // its first field must be a primitive tag 6 holding the policy identifier, and a child
          // without one adds nothing to FList.
          if (Tag.GetField(i).CheckType(48, true))
          {
            tSeq = (Tag.GetField(i) as TElASN1ConstrainedTag);
            j = 0;
            if ((j < tSeq.Count) && tSeq.GetField(j).CheckType(6, false))
            {
              oid = ((tSeq.GetField(j) as TElASN1SimpleTag)).Content;
              j++;
            }
            else
              continue;
            
            // The entry is added before its qualifiers are read, so a policy with absent or
            // malformed qualifiers still appears with just its identifier.
            idx = FList.Add(new TElSinglePolicyInformation());
            (FList[idx] as TElSinglePolicyInformation).PolicyIdentifier = oid;
            
            if ((j < tSeq.Count) && tSeq.GetField(j).CheckType(48, true))
            {
              k_ = (tSeq.GetField(j) as TElASN1ConstrainedTag).Count - 1;
              for (k = 0; k <= k_; k++)
              {
                if ((tSeq.GetField(j) as TElASN1ConstrainedTag).GetField(k).CheckType(48, true))
                {
                  tQualifier = ((tSeq.GetField(j) as TElASN1ConstrainedTag).GetField(k) as TElASN1ConstrainedTag);
                  j = 0;
                  // A qualifier whose first field is not a primitive tag 6 is ignored.
                  if ((j < tQualifier.Count) && tQualifier.GetField(j).CheckType(6, false))
                  {
                    oid = ((tQualifier.GetField(j) as TElASN1SimpleTag)).Content;
                    j++;
                  }
                  else
                    continue;
                
                  if (j < tQualifier.Count)
                  {
                    // The qualifier OID picks the handling. The CPS OID with a primitive tag 22
                    // sets FCPSURI, and the user-notice OID with a constrained SEQUENCE goes to
                    // ProcessQualifier. Any other combination is ignored.
                    if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_QT_CPS) && tQualifier.GetField(j).CheckType(22, false))
                      (FList[idx] as TElSinglePolicyInformation).FCPSURI = SBUtils.__Global.StringOfBytes(((tQualifier.GetField(j) as TElASN1SimpleTag)).Content);
                    else if (SBUtils.__Global.CompareContent(oid, SBConstants.__Global.SB_OID_QT_UNOTICE) && tQualifier.GetField(j).CheckType(48, true))
                      ProcessQualifier((tQualifier.GetField(j) as TElASN1ConstrainedTag), (FList[idx] as TElSinglePolicyInformation).FUserNotice);
                  }
                }
              }
            }
          }
          else
            RaiseInvalidExtensionError();
        }
      }
      finally
      {
        Object tempObject0 = tagSeq;
        SBUtils.__Global.FreeAndNil(ref tempObject0);
        tagSeq = tempObject0 as TElASN1ConstrainedTag;
      }
    }
    
    public TElCertificatePoliciesExtension() : base() {
      FList = new ArrayList();
    }
    
    /// <summary>
    /// ArrayList.RemoveAt throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
    /// </summary>
    public void Remove(int Index)
    {
      (FList as System.Collections.IList).RemoveAt(Index);
    }
    [IndexerName("PolicyInformation")]
    public TElSinglePolicyInformation this[int Index]
    {
      get
      {
        return GetPolicyInformation(Index);
      }
    }

    public int Count
    {
      get { return GetCount(); }
      set { SetCount(value); }
    }
  }

  #endregion
  
}
