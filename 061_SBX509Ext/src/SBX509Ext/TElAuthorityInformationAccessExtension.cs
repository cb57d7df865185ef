/*
 * Holds the entries of the X.509 authority information access extension as a list of
 * TElAccessDescription objects. SetValue parses the DER value into that list. It expects one outer
 * SEQUENCE of SEQUENCEs, and each inner SEQUENCE must hold an OID and a general name. Count can be
 * set to truncate or pad the list, and the AccessDescriptions indexer reads entries by position.
 * The OID is fixed, and SetOID ignores any value passed to it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBConstants;
using SBX509Ext;

namespace SBX509Ext
{
/* TElAuthorityInformationAccessExtension */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElAuthorityInformationAccessExtension : TElCustomExtension
{
#region Properties

// AccessDescriptions
    protected internal ArrayList FList;
protected internal TElAccessDescription GetAccessDescriptions(int Index) {
    return FList[Index] as TElAccessDescription;
}

protected internal int GetCount() { 
    return FList.Count;
}

// Count
protected internal void SetCount(int Value) { 
	// Shrinking removes entries from the end, and growing appends default entries. For example,
	// with 3 entries, setting 1 removes the last 2, and setting 5 adds 2 new ones.
	if (Value < FList.Count)
		FList.RemoveRange(Value, FList.Count - Value);
	else
		while (FList.Count < Value)
			FList.Add(new TElAccessDescription());
}
#endregion

#region Methods
protected internal void ClearList(){
    FList.Clear();
}

protected internal override void Clear(){
    ClearList();
}

protected internal override byte[] GetOID(){
    return SBConstants.__Global.SB_CERT_OID_AUTHORITY_INFO_ACCESS;
}

protected internal override void SetOID(byte[] Value){
}

/// <summary>
/// The raw value is handed to the base class first. Parsed entries are then appended to whatever
/// FList already holds. Any decoding failure raises through RaiseInvalidExtensionError.
/// </summary>
protected internal override void SetValue(byte[] Value){
    base.SetValue(Value);
    TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
    try {
    if (Tag.LoadFromBuffer(Value))
    if ((Tag.Count == 1 && Tag.GetField(0).CheckType((byte)0x30, true))){
        int i;
        TElAccessDescription Descr;
        for (i = 0; i < (Tag.GetField(0) as TElASN1ConstrainedTag).Count; i++) {
            if ((Tag.GetField(0) as TElASN1ConstrainedTag).GetField(i).CheckType((byte)0x30, true)){
            	// An inner SEQUENCE that does not hold exactly two fields, or whose first field is
            	// not an OID, is skipped without an error. Any non-SEQUENCE element raises an
            	// error instead.
            	if ((((Tag.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1ConstrainedTag).Count == 2
            		&& ((Tag.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1ConstrainedTag).GetField(0).CheckType((byte)0x06, false))){
            		//add new entry            		                       
                	Descr = new TElAccessDescription();
					// The access method is kept as the raw OID content bytes, and the second field
					// is parsed as the general name.
					Descr.FAccessMethod = (((Tag.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1ConstrainedTag).GetField(0) as TElASN1SimpleTag).Content;
					Descr.FGeneralName.LoadFromTag(((Tag.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1ConstrainedTag).GetField(1));
					FList.Add(Descr);
            	}                                                       
            }
            else
                RaiseInvalidExtensionError();
        }
    }
    else
        RaiseInvalidExtensionError();
    else
        RaiseInvalidExtensionError();
    }finally{        
        // The parsed tree is freed in finally, so it is released even when parsing raises.
        object _temp_Tag = Tag; SBUtils.__Global.FreeAndNil(ref _temp_Tag); Tag = _temp_Tag as TElASN1ConstrainedTag;
    }
}
#endregion

#region Constructors
public TElAuthorityInformationAccessExtension() : base(){
    FList = new ArrayList();
}

public void Remove(int Index) {
	TElAccessDescription Descr = FList[Index] as TElAccessDescription;
	FList.RemoveAt(Index);
}
#endregion


#region Properties
/// <summary>
/// IndexerName sets the name under which other languages see this indexer, in place of the default
/// Item.
/// </summary>
[System.Runtime.CompilerServices.IndexerName("AccessDescriptions")]
    public TElAccessDescription this[int Index]{
    get {
        return GetAccessDescriptions(Index);
    }
}

public int Count{
    get {
        return GetCount();
    }

    set {
        SetCount(value);
    }
}

#endregion
} /* TElAuthorityInformationAccessExtension */
} /* SBX509Ext */
