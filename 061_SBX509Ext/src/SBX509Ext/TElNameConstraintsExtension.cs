/*
 * Models the X.509 name constraints extension as two lists of TElNameConstraint, one for permitted
 * subtrees and one for excluded subtrees. SetValue decodes a single outer SEQUENCE that holds an
 * optional [0] permitted block followed by an optional [1] excluded block. AddSubtree turns each
 * block into list entries that carry a base name and optional minimum and maximum values. The
 * count setters and Remove methods edit each list on its own, and ClearList empties both lists.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using System.Collections.Generic;
using SBX509;
using SBX509Ext;

namespace SBX509Ext
{
/* TElNameConstraintsExtension */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class TElNameConstraintsExtension : TElCustomExtension
{
#region Properties
/**
* Returns the specified permitted subtree.
* @param Index index of the subtree.
* @return the element at the specified position in this extension.
*/
    protected internal ArrayList FPermittedList;
    /// <summary>
    /// Kept apart from FPermittedList; each list is edited, counted and indexed on its own.
    /// </summary>
    protected internal ArrayList FExcludedList;
protected internal TElNameConstraint GetPermittedSubtrees(int Index) {
    return FPermittedList[Index] as TElNameConstraint;
}

protected internal TElNameConstraint GetExcludedSubtrees(int Index) {
    return FExcludedList[Index] as TElNameConstraint;
}

protected internal int GetPermittedCount() { 
    return FPermittedList.Count;
}

protected internal int GetExcludedCount() { 
    return FExcludedList.Count;
}

/// <summary>
/// Shrinking trims from the end, and growing appends default constraints; SetExcludedCount does the
/// same for the excluded list.
/// </summary>
protected internal void SetPermittedCount(int Value) { 
	if (Value < FPermittedList.Count)
		FPermittedList.RemoveRange(Value, FPermittedList.Count - Value);
	else
		while (FPermittedList.Count < Value)
			FPermittedList.Add(new TElNameConstraint());
}

protected internal void SetExcludedCount(int Value) { 
	if (Value < FExcludedList.Count)
		FExcludedList.RemoveRange(Value, FExcludedList.Count - Value);
	else
		while (FExcludedList.Count < Value)
			FExcludedList.Add(new TElNameConstraint());
}
#endregion

#region Methods
protected internal void ClearList(){
    FPermittedList.Clear();
    FExcludedList.Clear();
}

protected internal override void Clear(){
    ClearList();
}

protected internal override byte[] GetOID(){
    return SBConstants.__Global.SB_CERT_OID_NAME_CONSTRAINTS;
}

protected internal override void SetOID(byte[] Value){
}

/// <summary>
/// The base class stores the raw value first. Decoded subtrees are appended to the existing lists
/// without clearing them. A bad top-level structure raises through RaiseInvalidExtensionError.
/// </summary>
protected internal override void SetValue(byte[] Value){
	SBASN1Tree.TElASN1ConstrainedTag tag;
    
    base.SetValue(Value);
    tag = new TElASN1ConstrainedTag();
    try {
    if (tag.LoadFromBuffer(Value))
    if ((tag.Count == 1 && tag.GetField(0).CheckType((byte)0x30, true))){
        TElASN1ConstrainedTag seq;
        int i;
        
        seq = tag.GetField(0) as TElASN1ConstrainedTag;
        i = 0;
        // The [0] block is optional and must come first. Only when it is present does i move on,
        // so the [1] check looks at the next field.
        if ((i < seq.Count) && (seq.GetField(i).CheckType((byte)0xA0, true)))
        {
            AddSubtree(seq.GetField(i) as TElASN1ConstrainedTag, FPermittedList);
            i++;
        }
        
        // If there is no [0] block, the first field is checked for [1]. For example, a SEQUENCE
        // holding only [1] fills the excluded list. Fields after these two are ignored, and a
        // SEQUENCE with neither block adds nothing and raises no error.
        if ((i < seq.Count) && (seq.GetField(i).CheckType((byte)0xA1, true)))
        {
            AddSubtree(seq.GetField(i) as TElASN1ConstrainedTag, FExcludedList);
        }
    }
    else
    {
        RaiseInvalidExtensionError();
    }
    else
    	RaiseInvalidExtensionError();
    }finally{        
        // The decoded tree is freed in finally, even when parsing raises.
        object _temp_tag = tag; SBUtils.__Global.FreeAndNil(ref _temp_tag); tag = _temp_tag as TElASN1ConstrainedTag;
    }
}
#endregion

#region Constructors
public TElNameConstraintsExtension() : base(){
	FPermittedList = new ArrayList();
	FExcludedList = new ArrayList();
}

public void RemovePermitted(int Index) {
	FPermittedList.RemoveAt(Index);
}

public void RemoveExcluded(int Index) {
	FExcludedList.RemoveAt(Index);
}
#endregion


#region Properties
[System.Runtime.CompilerServices.IndexerName("PermittedSubtrees")]
    public TElNameConstraint this[int Index]{
    get {
        return GetPermittedSubtrees(Index);
    }
}

/// <summary>
/// C# allows only one indexer here, so excluded subtrees are read through a method with the
/// accessor naming pattern and SpecialName.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
    public TElNameConstraint get_ExcludedSubtrees(int Index){
    return GetExcludedSubtrees(Index);
}

public int PermittedCount{
    get {
        return GetPermittedCount();
    }

    set {
        SetPermittedCount(value);
    }
}

public int ExcludedCount{
    get {
        return GetExcludedCount();
    }

    set {
        SetExcludedCount(value);
    }
}


#endregion

#region Unit routines
/// <summary>
/// Each child of the [0] or [1] block must be a SEQUENCE, or the error is raised. Entries added
/// before that point stay in List.
/// </summary>
private void AddSubtree(SBASN1Tree.TElASN1ConstrainedTag Tag, ArrayList List)
{
    int i;
    TElASN1ConstrainedTag seq;
    int Index;
    for (i = 0; i < Tag.Count; i++) {
        if ((Tag.GetField(i).CheckType((byte)0x30, true)))
        {
            // The entry is added before its fields are read, so an empty SEQUENCE still produces a
            // default constraint.
            Index = List.Add(new TElNameConstraint());
            seq = Tag.GetField(i) as TElASN1ConstrainedTag;
            int j = 0;
            
            // The first field is loaded as the base name without any type check.
            if (j < seq.Count)
            {
                (List[Index] as TElNameConstraint).FBase.LoadFromTag(seq.GetField(j));
                j++;
                // An optional [0] primitive field holds the minimum; when it is absent, the
                // minimum is set to 0.
                if ((j < seq.Count) && (seq.GetField(j).CheckType((byte)0x80, false)))
                {
                    (List[Index] as TElNameConstraint).FMinimum = SBASN1Tree.__Global.ASN1ReadInteger(seq.GetField(j) as TElASN1SimpleTag);
                    j++;
                }
                else
                    (List[Index] as TElNameConstraint).FMinimum = 0;
                
                // An optional [1] primitive field holds the maximum. When it is absent, FMaximum
                // keeps whatever value the new TElNameConstraint started with.
                if ((j < seq.Count) && (seq.GetField(j).CheckType((byte)0x81, false)))
                {
                    (List[Index] as TElNameConstraint).FMaximum = SBASN1Tree.__Global.ASN1ReadInteger(seq.GetField(j) as TElASN1SimpleTag);
                }
            }
        }
        else
            RaiseInvalidExtensionError();
    }
}
#endregion
} /* TElNameConstraintsExtension */
} /* SBX509Ext */
