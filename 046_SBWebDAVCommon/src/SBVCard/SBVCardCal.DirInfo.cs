/*
 * Parses and writes line-based directory text (vCard and iCalendar style) as a tree of sections
 * opened by BEGIN:name and closed by END:name. LoadFromStream reads UTF-8 lines, joins folded
 * continuation lines, splits each line into a name, optional ;key=value attributes and a value,
 * and builds TElDirInfo nodes. Each node keeps a name-keyed dictionary of
 * TElDirInfoPropertiesList, so repeated names share one list, plus an ordered list of child
 * sections. Save walks the tree back into BEGIN/property/END lines, optionally filtered by path
 * strings in Include. The header and version checks are virtual hooks that the base class answers
 * with false, so only TElVCard and TElVCalendar can load successfully.
 */
using System;
using System.IO;
using System.Collections;
using SBUtils;
using SBDictionary;
using SBStringList;
using StringUtils = SBStrUtils.__Global;

namespace SBVCard {

/// <summary>
/// Error type raised by this unit; every constructor only forwards to ESecureBlackboxError. Codes
/// used below are 1 for a bad or missing VERSION, 2 for malformed lines, 3 for inserting into an
/// absent property list and 5 for an unsupported version number.
/// </summary>
public class EElVCardCalError : ESecureBlackboxError
{
	public EElVCardCalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
		: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
		: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
		: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	
	public EElVCardCalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
		: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
		: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
		: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
		: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
		: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
		: base(AErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
		: base(AErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
		: base(AErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
		: base(AErrorCode, AMessageFormat, Param1, Param2)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, int Param1)
		: base(AErrorCode, AMessageFormat, Param1)
	{
		; 
	}
	/* overload */ public EElVCardCalError(int AErrorCode, string AMessageFormat, string Param1)
		: base(AErrorCode, AMessageFormat, Param1)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage)
		: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
	{
		;
	}
	public EElVCardCalError(int AErrorCode, string AMessage, Exception InnerException)
		: base(AErrorCode, AMessage, InnerException)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, int ASupplErrorCode, string AMessage)
		: base(AErrorCode, ASupplErrorCode, AMessage)
	{
		; 
	}
	public EElVCardCalError(int AErrorCode, string AMessage)
		: base(AErrorCode, AMessage)
	{
		; 
	}
	public EElVCardCalError(string AMessage)
		: base(AMessage)
	{
		; 
	}
}
/* EElVCardCalError */

public class TElDirInfoAttribute : TSBDisposableBase
{
	/// <summary>
	/// Holds one parameter of a property line, for example TYPE and WORK from TEL;TYPE=WORK:123.
	/// </summary>
	protected string FName;
	protected string FValue;

	public TElDirInfoAttribute()
	{
		FName = StringUtils.EmptyString;
		FValue = StringUtils.EmptyString;
	}

	/// <summary>
	/// Releases both strings before the base cleanup.
	/// </summary>
	public override void Destroy()
	{
		SBUtils.__Global.ReleaseString(ref FName);
		SBUtils.__Global.ReleaseString(ref FValue);
		
		base.Destroy();
	}

	public string Name
	{
		get
		{
			return FName;
		}
		
		set
		{
			FName = value;
		}
	}

	public string Value
	{
		get
		{
			return FValue;
		}
		
		set
		{
			FValue = value;
		}
	}
}
/* TElDirInfoAttribute */

public class TElDirInfoProperty : TSBDisposableBase
{
	protected string FName;
	/// <summary>
	/// Ordered TElDirInfoAttribute objects; Destroy frees them, so the property owns whatever is
	/// added here.
	/// </summary>
	protected ArrayList FAttrs;
	protected string FValue;

	/// <summary>
	/// Out-of-range indexes give null instead of throwing.
	/// </summary>
	protected TElDirInfoAttribute GetAttribute(int Index)
	{
		TElDirInfoAttribute Result;
		if ((Index >= 0) && (Index < FAttrs.Count))
			Result = FAttrs[Index] as TElDirInfoAttribute;
		else
			Result = null;
		return Result;
	}

	protected int GetAttributeCount()
	{
		return FAttrs.Count;
	}

	/// <summary>
	/// Rebuilds the text before the colon: Name TEL with attributes TYPE=WORK and PREF=1 gives
	/// "TEL;TYPE=WORK;PREF=1". The value is not included; Save appends ':' and Value itself.
	/// </summary>
	protected string GetFullName()
	{
		TElDirInfoAttribute Attr;
		int I;
		string Result;
		
		Result = FName;
		for (I = 0; I <= FAttrs.Count - 1; I++)
		{
			Attr = FAttrs[I] as TElDirInfoAttribute;
			Result = Result + ';' + Attr.Name + '=' + Attr.Value;
		}

		return Result;
	}

	public TElDirInfoProperty()
	{
		FName = StringUtils.EmptyString;
		FValue = StringUtils.EmptyString;
		FAttrs = new ArrayList();
	}

	/// <summary>
	/// Casts every entry to TElDirInfoAttribute, so a foreign object in the list would throw here.
	/// </summary>
	public override void Destroy()
	{
		int I;
		
		for (I = 0; I <= FAttrs.Count - 1; I++)
			((TElDirInfoAttribute)(FAttrs[I])).Free();

		SBUtils.__Global.ReleaseString(ref FName);
		SBUtils.__Global.ReleaseString(ref FValue);
		object AttrsObj = FAttrs;
		SBUtils.__Global.FreeAndNil(ref AttrsObj);
		FAttrs = (ArrayList)AttrsObj;
		
		base.Destroy();
	}

	public void AddAttribute(TElDirInfoAttribute Attr)
	{
		FAttrs.Add(Attr);
	}

	/// <summary>
	/// Only unlinks the entry; the attribute is not freed and stays with the caller.
	/// </summary>
	public void RemoveAttribute(int Index)
	{
		if ((Index >= 0) && (Index < FAttrs.Count))
			FAttrs.RemoveAt(Index);
	}

	/// <summary>
	/// Linear search returning the first attribute whose name matches, or null.
	/// </summary>
	public TElDirInfoAttribute AttributeByName(string Name)
	{
		int I;
		TElDirInfoAttribute Result = null;
		for (I = 0; I <= FAttrs.Count - 1; I++)
			if (StringUtils.StringEquals(((TElDirInfoAttribute)(FAttrs[I])).Name, Name))
			{
				Result = FAttrs[I] as TElDirInfoAttribute;
				break;
			}
		return Result;
	}

	public string Name
	{
		get
		{
			return FName;
		}
		
		set
		{
			FName = value;
		}
	}

	public string Value
	{
		get
		{
			return FValue;
		}
		
		set
		{
			FValue = value;
		}
	}

	public string FullName
	{
		get
		{
			return GetFullName();
		}
	}

	[System.Runtime.CompilerServices.IndexerName("Attributes")]
	public TElDirInfoAttribute this[int Index]
	{
		get
		{
			return GetAttribute(Index);
		}
	}

	public int AttributeCount
	{
		get
		{
			return GetAttributeCount();
		}
	}
}
/* TElDirInfoProperty */

public class TElDirInfoPropertiesList : TSBDisposableBase
{
	/// <summary>
	/// All property lines that share one name within a section, in the order they were read or
	/// added.
	/// </summary>
	protected ArrayList FList;

	protected TElDirInfoProperty GetSubProperty(int Index)
	{
		TElDirInfoProperty Result;
		if ((Index >= 0) && (Index < FList.Count))
			Result = FList[Index] as TElDirInfoProperty;
		else
			Result = null;
		return Result;
	}

	protected int GetSubPropertyCount()
	{
		return FList.Count;
	}

	/// <summary>
	/// True only for exactly one entry; an empty list or several values both count as not single.
	/// </summary>
	protected bool GetIsSingle()
	{
		return FList.Count == 1;
	}

	/// <summary>
	/// Returns null unless the list holds exactly one property, so single-value getters can tell
	/// "absent" from "ambiguous" only through IsSingle.
	/// </summary>
	protected TElDirInfoProperty GetSingleProperty()
	{
		TElDirInfoProperty Result;
		if (FList.Count == 1)
			Result = FList[0] as TElDirInfoProperty;
		else
			Result = null;
		return Result;
	}

	public TElDirInfoPropertiesList()
	{
		FList = new ArrayList();
	}

	public override void Destroy()
	{
		int I;
		
		for (I = 0; I <= FList.Count - 1; I++)
			((TElDirInfoProperty)(FList[I])).Free();
		object ListObj = FList;
		SBUtils.__Global.FreeAndNil(ref ListObj);
		FList = (ArrayList)ListObj;
		
		base.Destroy();
	}

	/// <summary>
	/// Frees every property before emptying the list, unlike Remove, which only unlinks.
	/// </summary>
	public void Clear()
	{
		int I;
		
		for (I = 0; I <= FList.Count - 1; I++)
			((TElDirInfoProperty)(FList[I])).Free();
		
		FList.Clear();
	}

	public void Add(TElDirInfoProperty Prop)
	{
		FList.Add(Prop);
	}

	/// <summary>
	/// Goes straight to ArrayList.Insert, which throws ArgumentOutOfRangeException for an index
	/// below 0 or above Count.
	/// </summary>
	public void Insert(int Index, TElDirInfoProperty Prop)
	{
		FList.Insert(Index, Prop);
	}

	/// <summary>
	/// Out-of-range indexes are ignored; the removed property is not freed.
	/// </summary>
	public void Remove(int Index)
	{
		if ((Index >= 0) && (Index < FList.Count))
			FList.RemoveAt(Index);
	}

	[System.Runtime.CompilerServices.IndexerName("SubProperties")]
	public TElDirInfoProperty this[int Index]
	{
		get
		{
			return GetSubProperty(Index);
		}
	}

	public int SubPropertyCount
	{
		get
		{
			return GetSubPropertyCount();
		}
	}

	public bool IsSingle
	{
		get
		{
			return GetIsSingle();
		}
	}

	public TElDirInfoProperty SingleProperty
	{
		get
		{
			return GetSingleProperty();
		}
	}
}
/* TElDirInfoPropertiesList */

public class TElDirInfo : TSBDisposableBase
{
	/// <summary>
	/// Back link used by GetFullPathEx and by the END handling in LoadFromStream to climb the tree.
	/// </summary>
	protected TElDirInfo FParent;
	/// <summary>
	/// Child sections in document order; Destroy frees each of them.
	/// </summary>
	protected ArrayList FChildren;
	// list of TElDirInfo 
	protected TElDictionary FMap;	// of TElDirInfoPropertiesList 
	protected string FName;
	/// <summary>
	/// Path filter for Save. Section entries look like "C:/VCARD" and property entries like
	/// "P:/VCARD/TEL"; an empty list saves everything.
	/// </summary>
	protected TElStringList FInclude;

	/// <summary>
	/// When true, Save gives the saving object a fresh GUID as UID if it lacks a single UID value.
	/// </summary>
	protected bool FGenerateUID;

	/// <summary>
	/// Splits at the first colon only, so "NOTE:a:b" gives ["NOTE", "a:b"]. A line without a colon,
	/// or starting with one, returns an empty array, which the loader treats as malformed.
	/// </summary>
	protected string[] Split(string S)
	{
		string[] Result = null;
		int P;

		P = StringUtils.StringIndexOf(S, ':');
		if (P > 0)
		{
			SBUtils.__Global.SetLength(ref Result, 2);
			Result[0] = StringUtils.StringSubstring(S, 0, P - 0);
			Result[1] = StringUtils.StringSubstring(S, P + 1);
		}
		else
			SBUtils.__Global.SetLength(ref Result, 0);
		return Result;
	}

	/// <summary>
	/// True if any Include entry starts with S; Save passes a "P:&lt;section path&gt;/" prefix to
	/// learn whether any property of that section is listed.
	/// </summary>
	private bool IsInclude(string S, TElStringList SL)
	{
		int I;
		bool Result = false;
		for (I = 0; I <= SL.Count - 1; I++)
			if (StringUtils.StringStartsWith(SL.get_Strings(I), S))
			{
				Result = true;
				break;
			}
		return Result;
	}

	/// <summary>
	/// Writes Di and, recursively, its allowed child sections. Recursion stays on this object, so
	/// the root's Include list filters every level.
	/// </summary>
	protected void Save(TElDirInfo Di, TElStringList SL)
	{
		// Runs against the object doing the save, not against Di; several UID values also read as
		// empty here and are replaced by one new value.
		if (FGenerateUID && StringUtils.StringEquals(GetPropertyValue("UID"), StringUtils.EmptyString))
			SetPropertyValue("UID", SBUtils.__Global.GenerateGUID());
		SL.Add("BEGIN:" + Di.Name);
		TElDirInfoPropertiesList PropList;
        TElDirInfoProperty Prop;
        string[] N;
        string[] F;
        string FullPath, FullPathP;
        int I, J;
        bool Process;
		// N and F are built from the same dictionary in the same order, so N[I] and F[I] describe
		// the same property.
		N = Di.GetPropertyNames();
		F = Di.GetPropertyNamesEx();
		FullPath = Di.FullPath;
		// For a section at /VCALENDAR/VEVENT this is "P:/VCALENDAR/VEVENT/".
		FullPathP = "P:" + Di.FullPathEx + "/";
		// Process means the section itself is listed and none of its properties is listed
		// individually; then all its properties are written. If any property of the section is
		// listed, only the listed ones are written.
		Process = (FInclude.IndexOf(FullPath) >= 0)
		          && !IsInclude(FullPathP, FInclude);
		if (N != null)
			for (I = 0; I <= N.Length - 1; I++)
			{
				// A property is written when there is no filter, when its own path is listed, or
				// when Process allows the whole section. Every value in its list becomes a
				// separate line.
				if ((FInclude.Count == 0) || (FInclude.IndexOf(F[I]) >= 0) || Process)
				{
					PropList = Di[N[I]];
					for (J = 0; J <= PropList.SubPropertyCount - 1; J++)
					{
						Prop = PropList[J];
						SL.Add(Prop.FullName + ':' + Prop.Value);
					}
				}
			}

		// Child sections are written only if unfiltered or listed by their "C:" path; an unlisted
		// child is skipped together with all of its descendants.
		for (I = 0; I <= Di.SectionCount - 1; I++)
		{
			FullPath = Di.get_Sections(I).FullPath;
			if ((FInclude.Count == 0) || (FInclude.IndexOf(FullPath) >= 0))
				Save(Di.get_Sections(I), SL);
		}
		SL.Add("END:" + Di.Name);
	}

	protected string GetFullPath()
	{
		return "C:" + GetFullPathEx();
	}

	/// <summary>
	/// Climbs the Parent chain and prepends each non-empty name: a VEVENT child of VCALENDAR gives
	/// "/VCALENDAR/VEVENT"; a nameless root contributes nothing.
	/// </summary>
	protected string GetFullPathEx()
	{
		TElDirInfo Cur;
		string Result = StringUtils.EmptyString;
		for (Cur = this; Cur != null; Cur = Cur.Parent)
			if ((Cur.Name != null ? Cur.Name.Length : 0) > 0)
				Result = "/" + Cur.Name + Result;
		return Result;
	}

	/// <summary>
	/// Same order as GetPropertyNames, with each key prefixed to form the "P:" path used in
	/// Include, for example "P:/VCARD/TEL".
	/// </summary>
	protected string[] GetPropertyNamesEx()
	{
		string[] Result = null;
		int I;
		string FullPathEx;
		SBUtils.__Global.SetLength(ref Result, FMap.Count);
		FullPathEx = GetFullPathEx();
		for (I = 0; I <= FMap.Count - 1; I++)
			Result[I] = "P:" + FullPathEx + "/" + FMap.get_StringKeys(I);
		SBUtils.__Global.ReleaseString(ref FullPathEx);
		return Result;
	}

	//** Checks whether the vCard for correct header and footer */
	protected virtual bool DoCheckHeaderAndFooter(string Header, string Footer)
	{
		// Base implementation rejects every document, so LoadFromStream on a plain TElDirInfo
		// always throws error 2.
		return false;
	}

	//** Checks whether the vCard for correct version */
	protected virtual bool DoCheckVersion(string Version)
	{
		// Base implementation rejects every version; subclasses list the accepted ones.
		return false;
	}

	/// <summary>
	/// Callers treat a null result as "no property with this name".
	/// </summary>
	protected TElDirInfoPropertiesList GetProperty(string Index)
	{
		return FMap.GetItem(Index) as TElDirInfoPropertiesList;
	}

	protected int GetPropertyCount()
	{
		return FMap.Count;
	}

	protected TElDirInfo GetSection(int Index)
	{
		TElDirInfo Result;
		if ((Index >= 0) && (Index < FChildren.Count))
			Result = FChildren[Index] as TElDirInfo;
		else
			Result = null;
		return Result;
	}

	protected int GetSectionCount()
	{
		return FChildren.Count;
	}

	/// <summary>
	/// UID generation is on by default.
	/// </summary>
	public TElDirInfo()
	{
	        FChildren = new ArrayList();
		FMap = new TElDictionary();
		FInclude = new TElStringList();
		FName = StringUtils.EmptyString;
		FParent = null;
		FGenerateUID = true;
	}

	/// <summary>
	/// Frees the child sections and then the containers; the children are owned by this node.
	/// </summary>
	public override void Destroy()
	{
		int I;
		for (I = 0; I <= FChildren.Count - 1; I++)
			((TElDirInfo)(FChildren[I])).Free();
		object Obj = FInclude;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FInclude = (TElStringList)Obj;
		Obj = FChildren;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FChildren = (ArrayList)Obj;
		Obj = FMap;
		SBUtils.__Global.FreeAndNil(ref Obj);
		FMap = (TElDictionary)Obj;
		
		base.Destroy();
	}

	/// <summary>
	/// Encodes the text as UTF-8 into a memory stream and rewinds it, because LoadFromStream reads
	/// from the current position.
	/// </summary>
	public void LoadFromString(string S)
	{
		MemoryStream FStream = new MemoryStream();
		try
		{
			byte[] FBuffer = StringUtils.StrToUTF8(S);
			FStream.Write(FBuffer, 0, (FBuffer != null ? FBuffer.Length : 0));
			FStream.Position = 0;
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			LoadFromStream(FStream);
		}
		finally
		{
			object StreamObj = FStream;
			SBUtils.__Global.FreeAndNil(ref StreamObj);
		}
	}

	/// <summary>
	/// Serialises to memory, rewinds, then reads the whole buffer back and decodes it as UTF-8.
	/// </summary>
	public string SaveToString()
	{
		MemoryStream FStream;
		string Result;
		byte[] FBuffer = null;

		FStream = new MemoryStream();
		try
		{
			SaveToStream(FStream);
			FStream.Position = 0;
			SBUtils.__Global.SetLength(ref FBuffer, (int)FStream.Length);
			FStream.Read(FBuffer, 0, (FBuffer != null ? FBuffer.Length : 0));
			Result = StringUtils.UTF8ToStr(FBuffer);
		}
		finally
		{
			object StreamObj = FStream;
			SBUtils.__Global.FreeAndNil(ref StreamObj);
		}
		return Result;
	}

	//*
	//	Loads from stream
	// */
	public void LoadFromStream(Stream Stream)
	{
		// Replaces the content of this object with the parsed tree and validates it; on any error
		// an exception is thrown after the line list is freed.
		TElStringList SL;
		string Next;
		string[] Tag, Attr, P;
		TElDirInfoProperty Prop;
		TElDirInfoAttribute Attrib;
		TElDirInfoPropertiesList Prr;
		int I, J;
		// CurrentDi receives properties; TopLevel is its parent, restored on END.
		TElDirInfo TopLevel = null;
		TElDirInfo CurrentDi = null;
		bool FirstInvoke;
		FirstInvoke = true;
		SL = new TElStringList();
		try
		{
			SL.LoadFromStream(Stream, System.Text.Encoding.UTF8);
			// Fewer than two lines, or a first/last line rejected by the subclass, fails before
			// any parsing.
			if ((SL.Count < 2) || !DoCheckHeaderAndFooter(SL.get_Strings(0), SL.get_Strings(SL.Count - 1)))
				throw new EElVCardCalError(2, "Wrong vCard format");
			I = 0;
			while (I <= SL.Count - 1)
			{
				Next = SL.get_Strings(I);
				I++;
				// Unfolds continuation lines: a following line starting with a space is appended
				// without that space, so "NOTE:ab" followed by " cd" becomes "NOTE:abcd".
				while ((I <= SL.Count - 1) && ((SL.get_Strings(I) != null ? SL.get_Strings(I).Length : 0) > 0) && (SL.get_Strings(I)[0] == ' '))
				{
					Next += StringUtils.StringSubstring(SL.get_Strings(I), 1);
					I++;
				}
				// Every logical line, including BEGIN and END, must split into exactly name and
				// value.
				Tag = Split(Next);
				if ((Tag != null ? Tag.Length : 0) != 2)
					throw new EElVCardCalError(2, "Wrong vCard format");

				if (StringUtils.StringEquals(Tag[0], "BEGIN"))
				{
					// The first BEGIN reuses this object: its parent is cleared, its name taken
					// from the line and its old children and properties dropped. Old children are
					// removed from the list without being freed.
					if (FirstInvoke)
					{
						Parent = null;
						Name = Tag[1];
						FirstInvoke = false;
						FChildren.Clear();
						while (FMap.Count > 0)
							FMap.Remove(FMap.get_StringKeys(0));
						CurrentDi = this;
						TopLevel = null;
					}
					else
					{
						// Later BEGIN lines create a child of the current section. For BEGIN:A,
						// BEGIN:B the state becomes TopLevel=A, CurrentDi=B.
						TopLevel = CurrentDi;
						CurrentDi = new TElDirInfo();
						CurrentDi.Parent = TopLevel;
						CurrentDi.Name = Tag[1];
						TopLevel.FChildren.Add(CurrentDi);
					}
				}
				else
					if (StringUtils.StringEquals(Tag[0], "END"))
					{
						// Steps one level up: after END:B, CurrentDi=A and TopLevel=A.Parent. The
						// name after END is not compared with the open section.
						CurrentDi = TopLevel;
						if (CurrentDi != null)
							TopLevel = CurrentDi.Parent;
					}
					else
					{
						Prop = new TElDirInfoProperty();
						try
						{
							Prop.Value = Tag[1];
							// Only a ';' after the first character starts attribute parsing; each
							// part after the name must be exactly key=value, so "TEL;WORK:1" or
							// "X;A=b=c:1" throws error 2.
							if (StringUtils.StringIndexOf(Tag[0], ';') > 0)
							{
								P = StringUtils.StringSplit(Tag[0], ';');
								Prop.Name = P[0];
								for (J = 1; J <= (P != null ? P.Length : 0) - 1; J++)
								{
									Attr = StringUtils.StringSplit(P[J], '=');
									if ((Attr != null ? Attr.Length : 0) != 2) throw new EElVCardCalError(2, "Wrong vCard format");
									Attrib = new TElDirInfoAttribute();
									Attrib.Name = Attr[0];
									Attrib.Value = Attr[1];
									Prop.AddAttribute(Attrib);
								}
							}
							else
								Prop.Name = Tag[0];
							// Values with the same name are appended to one list in file order, so
							// two TEL lines give a list with two entries.
							Prr = CurrentDi.FMap.GetItem(Prop.Name) as TElDirInfoPropertiesList;
							if (Prr != null)
								Prr.Add(Prop);
							else
							{
								Prr = new TElDirInfoPropertiesList();
								Prr.Add(Prop);
								CurrentDi.FMap.Add(Prop.Name, Prr);
							}
						}
						catch (Exception)
						{
							// A property that never reached a list is freed before the exception
							// propagates.
							object PropObj = Prop;
							SBUtils.__Global.FreeAndNil(ref PropObj);
							Prop = (TElDirInfoProperty)PropObj;
							throw;
						}
					}
			}
			// The root must hold exactly one VERSION value, accepted by DoCheckVersion; VERSION
			// lines in child sections do not count.
			Prr = this["VERSION"];
			if (Prr == null)
				throw new EElVCardCalError(1, "Wrong vCard version");
			if ((Prr.SubPropertyCount != 1) || !DoCheckVersion(Prr[0].Value))
				throw new EElVCardCalError(1, "Wrong vCard version");
		}
		finally
		{
			object SLObj = SL;
			SBUtils.__Global.FreeAndNil(ref SLObj);
			SL = (TElStringList)SLObj;
		}
	}

	//*
	//	Saves vCard structure to stream
	// */
	public void SaveToStream(Stream Stream)
	{
		TElStringList SL;
		SL = new TElStringList();
		try
		{
			// Builds the whole line list first, then writes it as UTF-8.
			Save(this, SL);
			SL.SaveToStream(Stream, System.Text.Encoding.UTF8);
		}
		finally
		{
			object SLObj = SL;
			SBUtils.__Global.FreeAndNil(ref SLObj);
			SL = (TElStringList)SLObj;
		}
	}

	public void LoadFromFile(string FileName)
	{
		FileStream Stream;

		// Opens read-only and lets other readers share the file while loading.
		Stream = new FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
		try
		{
			LoadFromStream(Stream);
		}
		finally
		{
			object StreamObj = Stream;
			SBUtils.__Global.FreeAndNil(ref StreamObj);
			Stream = (FileStream)StreamObj;
		}
	}

	public void SaveToFile(string FileName)
	{
		FileStream Stream;

		// FileMode.Create overwrites an existing file.
		Stream = new FileStream(FileName, System.IO.FileMode.Create);
		try
		{
			SaveToStream(Stream);
		}
		finally
		{
			object StreamObj = Stream;
			SBUtils.__Global.FreeAndNil(ref StreamObj);
			Stream = (FileStream)StreamObj;
		}
	}

	/// <summary>
	/// Returns the same serialized text as SaveToString.
	/// </summary>
	public override string ToString()
	{
		MemoryStream FStream;
		string Result;
		byte[] FBuffer = null;

		FStream = new MemoryStream();
		try
		{
			SaveToStream(FStream);
			FStream.Position = 0;
			SBUtils.__Global.SetLength(ref FBuffer, (int)FStream.Length);
			FStream.Read(FBuffer, 0, (FBuffer != null ? FBuffer.Length : 0));
			Result = StringUtils.UTF8ToStr(FBuffer);
		}
		finally
		{
			object StreamObj = FStream;
			SBUtils.__Global.FreeAndNil(ref StreamObj);
		}
		return Result;
	}

	//*
	//	Adds a section with the given Name
	// */
	public TElDirInfo AddSection(string Name)
	{
		// Creates, links and returns a new child; this node owns it from here.
		TElDirInfo Result;
		Result = new TElDirInfo();
		Result.Name = Name;
		Result.Parent = this;
		FChildren.Add(Result);
		return Result;
	}

	/* overload */ public void AddSection(TElDirInfo Sect)
	{
		// Appends the given section without setting its Parent, so its FullPath reflects whatever
		// parent it already has.
		FChildren.Add(Sect);
	}

	//*
	//	Removes a section with the given index
	// */
	public void RemoveSection(int Index)
	{
		// Out-of-range indexes are ignored; the removed section is not freed.
		if ((Index >= 0) && (Index < FChildren.Count))
			FChildren.RemoveAt(Index);
	}

	/// <summary>
	/// Appends to the list for Prop.Name, creating the list when the name is new.
	/// </summary>
	public void AddProperty(TElDirInfoProperty Prop)
	{
		TElDirInfoPropertiesList Prr;
		Prr = FMap.GetItem(Prop.Name) as TElDirInfoPropertiesList;
		if (Prr != null)
			Prr.Add(Prop);
		else
		{
			Prr = new TElDirInfoPropertiesList();
			Prr.Add(Prop);
			FMap.Add(Prop.Name, Prr);
		}
	}

	/// <summary>
	/// Inserts at Index within the existing list of that name; for a new name only index 0 is
	/// allowed, anything else throws error 3.
	/// </summary>
	public void InsertProperty(int Index, TElDirInfoProperty Prop)
	{
		TElDirInfoPropertiesList Prr;
		Prr = FMap.GetItem(Prop.Name) as TElDirInfoPropertiesList;
		if (Prr != null)
			Prr.Insert(Index, Prop);
		else if (Index == 0)
		{
			Prr = new TElDirInfoPropertiesList();
			Prr.Add(Prop);
			FMap.Add(Prop.Name, Prr);
		}
		else
			throw new EElVCardCalError(3, "Can not insert an item to empty list");
	}

	/// <summary>
	/// Drops every value stored under Name.
	/// </summary>
	public void RemoveProperty(string Name)
	{
		FMap.Remove(Name);
	}

	/// <summary>
	/// Replaces all values of that name with this single property.
	/// </summary>
	public void RemoveAndAddProperty(TElDirInfoProperty Prop)
	{
		RemoveProperty(Prop.Name);
		AddProperty(Prop);
	}

	//*
	//	Returns a list of property names
	// */
	public string[] GetPropertyNames()
	{
		// Keys come in dictionary order; Save depends on GetPropertyNamesEx using the same order.
		string[] Result = null;
		int I;

		SBUtils.__Global.SetLength(ref Result, FMap.Count);
		for (I = 0; I <= FMap.Count - 1; I++)
			Result[I] = FMap.get_StringKeys(I);
		return Result;
	}

	//*
	//	Searches and returns a section by its name.
	//	Returns null if the section is not found
	// */
	public TElDirInfo SectionByName(string Name)
	{
		// Searches direct children only and returns the first section with that name, or null.
		int I;
		TElDirInfo Result = null;
		for (I = 0; I <= FChildren.Count - 1; I++)
		{
			if (StringUtils.StringEquals(((TElDirInfo)(FChildren[I])).Name, Name))
			{
				Result = FChildren[I] as TElDirInfo;
				break;
			}
		}
		return Result;
	}

	//*
	//	Returns a value of a single valued property by its name
	// */
	public string GetPropertyValue(string Name)
	{
		// Returns an empty string both when the name is missing and when it has more than one
		// value.
		string Result;
		TElDirInfoPropertiesList Proplist = this[Name];
		if ((Proplist != null) && Proplist.IsSingle)
			Result = Proplist.SingleProperty.Value;
		else
			Result = StringUtils.EmptyString;
		return Result;
	}

	//*
	//	Sets a value of a single valued property by its name
	// */
	public void SetPropertyValue(string Name, string Value)
	{
		// Any existing values of this name, however many, are replaced by one new property.
		TElDirInfoProperty Prop;
		Prop = new TElDirInfoProperty();
		Prop.Name = Name;
		Prop.Value = Value;
		RemoveAndAddProperty(Prop);
	}

	/// <summary>
	/// Returns the shared descriptor for this class; subclasses return their own.
	/// </summary>
	public virtual MetaClass GetMetaClass()
	{
		return TElDirInfo.MetaClass.fInstance;
	}

	public TElDirInfo Parent
	{
		get
		{
			return FParent;
		}
		
		set
		{
			FParent = value;
		}
	}

	public string Name
	{
		get
		{
			return FName;
		}
		
		set
		{
			FName = value;
		}
	}

	/// <summary>
	/// Read-only reference; callers fill the returned list to filter Save.
	/// </summary>
	public TElStringList Include
	{
		get
		{
			return FInclude;
		}
	}

	public string FullPath
	{
		get
		{
			return GetFullPath();
		}
	}

	public string FullPathEx
	{
		get
		{
			return GetFullPathEx();
		}
	}

	public bool GenerateUID
	{
		get
		{
			return FGenerateUID;
		}
		
		set
		{
			FGenerateUID = value;
		}
	}

	//*
	//	Accesses a property by its name
	// */
	[System.Runtime.CompilerServices.IndexerName("Properties")]
	public TElDirInfoPropertiesList this[string Index]
	{
		get
		{
			return GetProperty(Index);
		}
	}

	public int PropertyCount
	{
		get
		{
			return GetPropertyCount();
		}
	}

	//*
	//	Accesses sections by their index
	// */
	[System.Runtime.CompilerServices.SpecialName]
	public TElDirInfo get_Sections(int Index)
	{
		return GetSection(Index);
	}

	public int SectionCount
	{
		get
		{
			return GetSectionCount();
		}
	}
	public class MetaClass
        {
	      internal static readonly TElDirInfo.MetaClass fInstance = new TElDirInfo.MetaClass();
	
	      public static MetaClass Instance
	      {
		get { return fInstance;}
	      }
	      public virtual Type ActualType
	      {
		get 
		{
		  return typeof(TElDirInfo);
		}
	      }	
              public virtual  object @new()
              {
                return new TElDirInfo();
              }
        }
}
/* TElDirInfo */

public class TElVCard : TElDirInfo
{
	/// <summary>
	/// Only exact first and last lines BEGIN:VCARD and END:VCARD are accepted.
	/// </summary>
	protected override bool DoCheckHeaderAndFooter(string Header, string Footer)
	{
		return StringUtils.StringEquals(Header, "BEGIN:VCARD") && StringUtils.StringEquals(Footer, "END:VCARD");
	}

	/// <summary>
	/// Accepts the three vCard versions that GetVersion and SetVersion map to 0, 1 and 2.
	/// </summary>
	protected override bool DoCheckVersion(string Version)
	{
		return StringUtils.StringEquals(Version, "2.1")
		       || StringUtils.StringEquals(Version, "3.0")
		       || StringUtils.StringEquals(Version, "4.0");
	}

	/// <summary>
	/// Maps "2.1" to 0, "3.0" to 1 and "4.0" to 2; a missing, repeated or other VERSION value gives
	/// -1.
	/// </summary>
	protected int GetVersion()
	{
		int Result;
		TElDirInfoPropertiesList Proplist;
		string VerProp;
		Result = -1;
		Proplist = this["VERSION"];
		if ((Proplist != null) && Proplist.IsSingle)
		{
			VerProp = Proplist.SingleProperty.Value;
			if (StringUtils.StringEquals(VerProp, "2.1"))
				Result = 0;
			else if (StringUtils.StringEquals(VerProp, "3.0"))
				Result = 1;
			else if (StringUtils.StringEquals(VerProp, "4.0"))
				Result = 2;
		}
		return Result;
	}

	/// <summary>
	/// Inverse of GetVersion: 1 stores "3.0"; values outside 0 to 2 throw error 5 and leave VERSION
	/// unchanged.
	/// </summary>
	protected void SetVersion(int Value)
	{
		string VcStr;
		switch (Value)
		{
			case 0: 
				VcStr = "2.1"; 
				break;
			case 1: 
				VcStr = "3.0"; 
				break;
			case 2: 
				VcStr = "4.0"; 
				break;
			default: 
				throw new EElVCardCalError(5, "Unsupported version"); 
		}
		SetPropertyValue("VERSION", VcStr);
	}

	public TElVCard()
	{
		// Default root name, so a card built in code saves as BEGIN:VCARD ... END:VCARD.
		FName = "VCARD";
	}

	public override void Destroy()
	{
		base.Destroy();
	}

	public int Version
	{
		get
		{
			return GetVersion();
		}
		
		set
		{
			SetVersion(value);
		}
	}

	public override TElDirInfo.MetaClass GetMetaClass()
	{
		return TElVCard.MetaClass.fInstance;
	}
	public new class MetaClass : TElDirInfo.MetaClass
        {
	      internal static readonly TElVCard.MetaClass fInstance = new TElVCard.MetaClass();
	
	      public static new MetaClass Instance
	      {
		get { return fInstance;}
	      }
	      public override Type ActualType
	      {
		get 
		{
		  return typeof(TElVCard);
		}
	      }	
              public override  object @new()
              {
                return new TElVCard();
              }
        }
}
/* TElVCard */

public class TElVCalendar : TElDirInfo
{
	/// <summary>
	/// Only exact first and last lines BEGIN:VCALENDAR and END:VCALENDAR are accepted.
	/// </summary>
	protected override bool DoCheckHeaderAndFooter(string Header, string Footer)
	{
		return StringUtils.StringEquals(Header, "BEGIN:VCALENDAR") && StringUtils.StringEquals(Footer, "END:VCALENDAR");
	}

	protected override bool DoCheckVersion(string Version)
	{
		// VERSION must be exactly "2.0".
		return StringUtils.StringEquals(Version, "2.0");
	}

	public TElVCalendar()
	{
		// Default root name, so a calendar built in code saves as BEGIN:VCALENDAR ...
		// END:VCALENDAR.
		FName = "VCALENDAR";
	}

	public override void Destroy()
	{
		base.Destroy();
	}

	public override TElDirInfo.MetaClass GetMetaClass()
	{
		return TElVCalendar.MetaClass.fInstance;
	}
	public new class MetaClass : TElDirInfo.MetaClass
        {
	      internal static readonly TElVCalendar.MetaClass fInstance = new TElVCalendar.MetaClass();
	
	      public static new MetaClass Instance
	      {
		get { return fInstance;}
	      }
	      public override Type ActualType
	      {
		get 
		{
		  return typeof(TElVCalendar);
		}
	      }	
              public override  object @new()
              {
                return new TElVCalendar();
              }
        }
}
/* TElVCalendar */
} // namespace SBVCard
