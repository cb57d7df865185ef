/*
 * Builds and parses LDAP protocol messages as ASN.1 tag trees. TElLDAPMessage holds the shared
 * state: the root tag, the message ID and the operation tag with its code. Request classes call
 * its (ID, code) constructor, which writes the ID, and then append their own operation subtree.
 * Response classes load a buffer through LoadFromBuffer and then decode the operation tag, with
 * TElLDAPResult reading the result fields that their properties forward. TElLDAPPartialAttribute
 * and TElLDAPAttributeValue hold attribute types and values and write them back into a tag tree.
 */
namespace SBLDAPSCore {

using System;
using System.Collections;

using SBASN1Tree;
using SBStringList;
using SBUtils;

/// <summary>
/// Base for every message here; subclasses either append an operation tag after construction or
/// fill FOpTag by calling LoadFromBuffer.
/// </summary>
public class TElLDAPMessage : TSBDisposableBase	
{
	/// <summary>
	/// Message ID read from or written to the first INTEGER field of the message sequence.
	/// </summary>
	protected internal int FMessageID;
	/// <summary>
	/// Tag id of the operation tag, for example 96 for a bind request or 97 for a bind response; -1
	/// until one is set or loaded.
	/// </summary>
	protected internal int FCode;
	/// <summary>
	/// When built, this tag is the message SEQUENCE itself; when loaded, it holds the parsed
	/// sequence as its single child.
	/// </summary>
	protected internal TElASN1ConstrainedTag FRootTag;
	/// <summary>
	/// Second field of the message sequence, the protocol operation; subclasses cast it to the
	/// concrete tag type they expect.
	/// </summary>
	protected internal TElASN1CustomTag FOpTag;

	/// <summary>
	/// Parses the bytes into FRootTag and then checks the structure with DoLoad; a parse that fails
	/// raises error 82 before any field is read.
	/// </summary>
	protected internal void LoadFromBuffer(ref byte[] Buf, int StartIndex, int Size)
	{
		if (FRootTag.LoadFromBuffer(Buf, StartIndex, Size))
			DoLoad();
		else
			throw new EElLDAPSClientError(82, 
				"Wrong message content");
	}

	private void DoLoad()
	{
		TElASN1ConstrainedTag tag;
		TElASN1SimpleTag Tag1;
		try
		{
			// The parsed root must hold exactly one universal constructed SEQUENCE, the whole
			// message.
			if ((FRootTag.Count != 1) || (!FRootTag.GetField(0).CheckType(48 /*UNIV CONSTR SEQ*/, true)))
				throw new EElLDAPSClientError(82, 
					"Wrong message content");	
			tag = (TElASN1ConstrainedTag)FRootTag.GetField(0);
			// Two children are the ID and the operation; a third optional child is tolerated but
			// not read.
			if ((tag.Count < 2) || (tag.Count > 3))
				throw new EElLDAPSClientError(82, 
					"Wrong message content");		
			Tag1 = (TElASN1SimpleTag)tag.GetField(0);
			FOpTag = (TElASN1CustomTag)tag.GetField(1);
			if ((Tag1 != null) && (FOpTag != null))
			{
				// Tag id of the operation becomes FCode, so callers can tell response types apart
				// without reading its content.
				FMessageID = SBASN1Tree.__Global.ASN1ReadInteger(Tag1);
				FCode = FOpTag.TagId;
			}
			else
				throw new EElLDAPSClientError(82, 
					"Wrong message content");

		}

		catch (Exception E)
		{
			// The 82 errors raised inside this try also reach this catch, so
			// DefaultExceptionHandler decides whether they are rethrown as they are or wrapped as
			// error 81.
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public TElLDAPMessage() 
	{
		try
		{
			FMessageID = 0;
			// -1 marks that no operation is known until LoadFromBuffer runs.
			FCode = -1;
			FRootTag = TElASN1ConstrainedTag.CreateInstance();
		}
		
		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public TElLDAPMessage(int MessageID, int Code) 
	{
		try
		{
			FRootTag = TElASN1ConstrainedTag.CreateInstance();
			// The root itself becomes the universal SEQUENCE, and the ID goes in first so that the
			// operation appended by a subclass follows it.
			FRootTag.TagId = 48;
			TElASN1SimpleTag tag = (TElASN1SimpleTag)FRootTag.GetField(FRootTag.AddField(false));
			tag.TagId = 2;
			SBASN1Tree.__Global.ASN1WriteInteger(tag, MessageID);
			FMessageID = MessageID;
			FCode = Code;	
		}
		
		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}
	
	/// <summary>
	/// Frees the root tag through FreeAndNil, which leaves FRootTag null before the base class
	/// finishes disposal.
	/// </summary>
	public override void Destroy()
	{
		object tempObject = FRootTag;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		FRootTag = (TElASN1ConstrainedTag)tempObject;
		base.Destroy();
	}

	/// <summary>
	/// Serializes the tree built by a request constructor; Size is passed by reference for
	/// SaveToBuffer to update.
	/// </summary>
	public void SaveToBuffer(ref byte[] Buf, int StartIndex, ref int Size)
	{
		try
		{
			FRootTag.SaveToBuffer(ref Buf, StartIndex, ref Size);
		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public int Code
	{
		get
		{
			return FCode;
		}
	}
	
	public int ID
	{
		get
		{
			return FMessageID;
		}
	}


}





/// <summary>
/// Bind request with simple authentication: version, name and password inside an [APPLICATION 0]
/// constructed tag (96).
/// </summary>
class TElLDAPSimpleBindMessage : TElLDAPMessage	
{
	public TElLDAPSimpleBindMessage(int MessageID, string LDAPDN, 
		string Password) : base(MessageID, 96)
	{
		try
		{
			// Appended after the message ID written by the base constructor, so the field order is
			// ID then operation.
			FOpTag = FRootTag.GetField(FRootTag.AddField(true));
			TElASN1CustomTag Tag1;
			TElASN1ConstrainedTag op = (TElASN1ConstrainedTag)FOpTag;
			op.TagId = 96;
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 2;
			// Bind version field, always written as 3.
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 3);
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 4;
			((TElASN1SimpleTag)Tag1).Content = SBStrUtils.__Global.StrToUTF8(LDAPDN);
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			// Context tag [0] primitive (128) carries the password as the simple authentication
			// choice.
			Tag1.TagId = 128;
			((TElASN1SimpleTag)Tag1).Content = SBStrUtils.__Global.StrToUTF8(Password);
		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public override void Destroy()
	{
		base.Destroy();
	}


}

/// <summary>
/// Bind request with SASL authentication; the mechanism and optional credentials go inside a [3]
/// constructed tag (163).
/// </summary>
class TElLDAPSASLBindMessage : TElLDAPMessage	
{
	public TElLDAPSASLBindMessage(int MessageID, string LDAPDN, string Password,
		string Mechanism, byte[] Credentials, int CredLen) : 
		base(MessageID, 96)
	{
		try
		{
			FOpTag = (TElASN1CustomTag)FRootTag.GetField(FRootTag.AddField(true));
			TElASN1CustomTag Tag1;
			TElASN1ConstrainedTag Tag2;
			byte[] TempArray;
			TElASN1ConstrainedTag op = (TElASN1ConstrainedTag)FOpTag;
			op.TagId = 96;
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 2;
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 3);
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 4;
			((TElASN1SimpleTag)Tag1).Content = SBStrUtils.__Global.StrToUTF8(LDAPDN);
			Tag2 = (TElASN1ConstrainedTag)op.GetField(op.AddField(true));
			// 163 selects the SASL choice of the authentication field; the mechanism is its first
			// OCTET STRING.
			Tag2.TagId = 163;
			Tag1 = (TElASN1CustomTag)Tag2.GetField(Tag2.AddField(false));
			Tag1.TagId = 4;
			((TElASN1SimpleTag)Tag1).Content = SBUtils.__Global.BytesOfString(Mechanism);
			// With null Credentials only the mechanism is written; otherwise the first CredLen
			// bytes are copied into a second OCTET STRING.
			if (Credentials != null)
			{
				Tag1 = (TElASN1CustomTag)Tag2.GetField(Tag2.AddField(false));
				Tag1.TagId = 4;
				TempArray = SBUtils.__Global.CloneArray(Credentials, 0, CredLen);
				((TElASN1SimpleTag)Tag1).Content = TempArray;
				SBUtils.__Global.ReleaseArray(ref TempArray);
			}

		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}

	}

	public override void Destroy()
	{
		base.Destroy();
	}


}


/// <summary>
/// Unbind request: a primitive [APPLICATION 2] tag (66) with no content after the message ID.
/// </summary>
class TElLDAPUnbindMessage : TElLDAPMessage		
{
	public TElLDAPUnbindMessage(int MessageID) : base(MessageID,
		66)
	{
		try
		{
			// AddField(false) makes a simple tag, since this operation has no children.
			FOpTag = FRootTag.GetField(FRootTag.AddField(false));
			FOpTag.TagId = 66;
		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public override void Destroy()
	{
		base.Destroy();	
	}


}

/// <summary>
/// Decodes the result code, matched DN, diagnostic message and optional referral list from an
/// operation tag shared by response messages.
/// </summary>
class TElLDAPResult : TSBDisposableBase
{
	private int FResultCode;
	private string FMatchedDN;
	private string FDiagnosticMessage;
	private TElStringList FReferal;
	private bool FHasReferal;

	public TElLDAPResult(ref TElASN1ConstrainedTag Tag)		
	{
		TElASN1ConstrainedTag tag;
		TElASN1SimpleTag Tag1;
		int i;
		if (~Tag.Count >= 3 && ~Tag.Count <= 4)
			throw new EElLDAPSClientError(82,
				"Wrong message content");
		FHasReferal = false;
		FReferal = null;
		try
		{
			// Fields are read by position: 0 result code, 1 matched DN, 2 diagnostic message; a
			// field of the wrong type fails its cast and goes to the catch below.
			FResultCode = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Tag.GetField(0));
			FMatchedDN = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)Tag.GetField(1)).Content);
			FDiagnosticMessage = SBUtils.__Global.StringOfBytes(((TElASN1SimpleTag)Tag.GetField(2)).Content);
			// A fourth field counts as referral only when it is a constructed [3] tag (163); each
			// child is added to FReferal as a string.
			if (Tag.Count == 4 && Tag.GetField(3).CheckType(163 /*CONSTR CONT*/, true))
			{
				tag = (TElASN1ConstrainedTag)Tag.GetField(3);
				FHasReferal = true;
				FReferal = new TElStringList();
				for (i = 0; i < tag.Count; i++)
				{
					Tag1 = (TElASN1SimpleTag)tag.GetField(i);
					FReferal.Add(SBUtils.__Global.StringOfBytes(Tag1.Content));
				}
			}
		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public override void Destroy()
	{
		object tempObject = FReferal;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		FReferal = (TElStringList)tempObject;
		base.Destroy();
	}

	/// <summary>
	/// Result code 0 alone counts as success.
	/// </summary>
	private bool GetSuccess()
	{
		return (FResultCode == 0);
	}

	public int ResultCode
	{
		get
		{
			return FResultCode;
		}
	}
	
	public string MatchedDN
	{
		get
		{
			return FMatchedDN;
		}
	}

	public string DiagnosticMessage
	{
		get
		{
			return FDiagnosticMessage;
		}
	}

	public TElStringList Referal
	{
		get
		{
			return FReferal;
		}		
	}

	public bool HasReferal
	{
		get
		{
			return FHasReferal;
		}		
	}

	public bool Success
	{
		get
		{
			return GetSuccess();
		}		
	}


}

/// <summary>
/// Generic response: loads the buffer and decodes the operation as an LDAPResult without checking
/// FCode.
/// </summary>
public class TElLDAPResultMessage : TElLDAPMessage	
{
	private TElLDAPResult FLDAPResult;

	public TElLDAPResultMessage(ref byte[] Buf, int StartIndex, int Size)
	{
		// Must run first, because it sets FOpTag, which the result parser reads.
		LoadFromBuffer(ref Buf, StartIndex, Size);
		TElASN1ConstrainedTag Tag = (TElASN1ConstrainedTag)FOpTag;
		FLDAPResult = new TElLDAPResult(ref Tag);		
	}

	public override void Destroy()
	{
		object tempObject = FLDAPResult;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		FLDAPResult = (TElLDAPResult)tempObject;
		base.Destroy();
	}

	private int GetResultCode()
	{
		return FLDAPResult.ResultCode;
	}
	
	private string GetMatchedDN()
	{
		return FLDAPResult.MatchedDN;
	}

	private string GetDiagnosticMessage()
	{
		return FLDAPResult.DiagnosticMessage;
	}

	private TElStringList GetReferal()
	{
		return FLDAPResult.Referal;
	}
	
	private bool GetHasReferal()
	{
		return FLDAPResult.HasReferal;
	}

	private bool GetSuccess()
	{
		return FLDAPResult.Success;
	}

	public int ResultCode
	{
		get
		{
			return GetResultCode();
		}
	}
	
	public string MatchedDN
	{
		get
		{
			return GetMatchedDN();
		}
	}

	public string DiagnosticMessage
	{
		get
		{
			return GetDiagnosticMessage();
		}
	}

	public TElStringList Referal
	{
		get
		{
			return GetReferal();
		}		
	}

	public bool HasReferal
	{
		get
		{
			return GetHasReferal();
		}		
	}

	public bool Success
	{
		get
		{
			return GetSuccess();
		}		
	}


}


/// <summary>
/// Bind response: an LDAPResult followed by optional server SASL credentials.
/// </summary>
class TElLDAPBindResponseMessage : TElLDAPMessage		
{
	private TElLDAPResult FLDAPResult;
	private string FServerSaslCreds;

	public TElLDAPBindResponseMessage(ref byte[] Buf, int StartIndex, int Size)		
	{
		LoadFromBuffer(ref Buf, StartIndex, Size);
		// Only a [APPLICATION 1] constructed operation (97) is accepted; anything else raises
		// error 82 after loading.
		if (FCode != 97)
			throw new EElLDAPSClientError(82,
				"Wrong message content");
		TElASN1ConstrainedTag Tag = (TElASN1ConstrainedTag)FOpTag;
		FLDAPResult = new TElLDAPResult(ref Tag);
		int Index;
		TElASN1SimpleTag tag1;
		// The credentials follow the result fields, so their index moves from 3 to 4 when a
		// referral occupies index 3.
		if (FLDAPResult.HasReferal)
			Index = 4;
		else 
			Index = 3;
		try
		{
			tag1 = (TElASN1SimpleTag)Tag.GetField(Index);
			// Only a primitive [7] tag (135) counts as credentials; otherwise FServerSaslCreds
			// stays null.
			if (tag1 != null && tag1.CheckType(135, false))
				FServerSaslCreds = SBUtils.__Global.StringOfBytes(tag1.Content);
		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}
	}

	public override void Destroy()
	{
		object tempObject = FLDAPResult;
		SBUtils.__Global.FreeAndNil(ref tempObject);
		FLDAPResult = (TElLDAPResult)tempObject;
		base.Destroy();
	}

	private int GetResultCode()
	{
		return FLDAPResult.ResultCode;
	}
	
	private string GetMatchedDN()
	{
		return FLDAPResult.MatchedDN;
	}

	private string GetDiagnosticMessage()
	{
		return FLDAPResult.DiagnosticMessage;
	}

	private TElStringList GetReferal()
	{
		return FLDAPResult.Referal;
	}
	
	private bool GetHasReferal()
	{
		return FLDAPResult.HasReferal;
	}

	private bool GetSuccess()
	{
		return FLDAPResult.Success;
	}

	public int ResultCode
	{
		get
		{
			return GetResultCode();
		}
	}
	
	public string MatchedDN
	{
		get
		{
			return GetMatchedDN();
		}
	}

	public string DiagnosticMessage
	{
		get
		{
			return GetDiagnosticMessage();
		}
	}

	public TElStringList Referal
	{
		get
		{
			return GetReferal();
		}		
	}

	public bool HasReferal
	{
		get
		{
			return GetHasReferal();
		}		
	}

	public bool Success
	{
		get
		{
			return GetSuccess();
		}		
	}

	public string ServerSaslCreds
	{
		get
		{
			return FServerSaslCreds;
		}		
	}

}



/// <summary>
/// Search request with base DN, scope, alias mode, limits, types-only flag, filter and attribute
/// list, in that field order.
/// </summary>
public class TElLDAPSearchMessage : TElLDAPMessage		
{
	

	/// <summary>
	/// Filter subtree of the request, kept so callers can reach it through FilterTag after
	/// construction.
	/// </summary>
	private TElASN1ConstrainedTag FFilterTag;

	public TElLDAPSearchMessage(int MessageID, string BaseDN, TSBLDAPScope Scope,
		string Filter, string[] Attrs, bool AttrsOnly) : 
		base(MessageID, 99)
	{
		try
		{
			FOpTag = (TElASN1CustomTag)FRootTag.GetField(FRootTag.AddField(true));
			TElASN1CustomTag Tag1;
			TElASN1ConstrainedTag Tag2;
			int i;
			byte[] TempArray;
			TElASN1ConstrainedTag op = (TElASN1ConstrainedTag)FOpTag;
			op.TagId = 99;
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 4;
			((TElASN1SimpleTag)Tag1).Content = SBStrUtils.__Global.StrToUTF8(BaseDN);
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			// Scope maps scBase, scOneLevel and scSubTree to 0, 1 and 2; the tag id is set to
			// ENUMERATED (10) after the value is written.
			switch (Scope)
			{
				case TSBLDAPScope.scBase: 
					SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 0);
					break;
				case TSBLDAPScope.scOneLevel: 
					SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 1);
					break;
				case TSBLDAPScope.scSubTree: 
					SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 2);
					break;
			}
			Tag1.TagId = 10;
			// Alias dereferencing field, written as ENUMERATED 0.
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 0);
			Tag1.TagId = 10;
			// Size limit and time limit, both INTEGER 0.
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 2;
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 0);
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 2;
			SBASN1Tree.__Global.ASN1WriteInteger((TElASN1SimpleTag)Tag1, 0);
			Tag1 = (TElASN1CustomTag)op.GetField(op.AddField(false));
			Tag1.TagId = 2;
			SBASN1Tree.__Global.ASN1WriteBoolean((TElASN1SimpleTag)Tag1, AttrsOnly);
			// An empty filter becomes "(objectclass=*)", which matches every entry.
			if (SBStrUtils.__Global.StringIsEmpty(Filter))
				Filter = "(objectclass=*)";
			Tag2 = (TElASN1ConstrainedTag)op.GetField(op.AddField(true));
			Tag2.TagId = 160;
			FFilterTag = Tag2;
			// The value "---" leaves the filter tag without children, so only what is later added
			// through FilterTag fills it.
			if (!SBStrUtils.__Global.StringEquals(Filter, "---"))
				__Global.PutFilterList(ref Tag2, Filter);
			Tag2 = (TElASN1ConstrainedTag)op.GetField(op.AddField(true));
			Tag2.TagId = 48;
			// A null Attrs leaves the attribute SEQUENCE empty; each name becomes one OCTET
			// STRING.
			if (Attrs != null)
				for (i = 0; i < Attrs.Length; i++)
				{
					Tag1 = (TElASN1CustomTag)Tag2.GetField(Tag2.AddField(false));
					Tag1.TagId = 4;
					TempArray = SBUtils.__Global.BytesOfString(Attrs[i]);
					// The tag keeps the array it is given, and ReleaseArray below wipes TempArray.
					((TElASN1SimpleTag)Tag1).Content = (byte[])TempArray.Clone();
					SBUtils.__Global.ReleaseArray(ref TempArray);
				}
		}

		catch (EElLDAPSFilterError)
		{
			throw;
		}

		catch (Exception E)
		{
			if (SBUtils.__Global.DefaultExceptionHandler(E))
				throw;
			else throw new EElLDAPSClientError(81,
					"Internal error: %s", E.Message);
		}

	}

	public override void Destroy()
	{
		base.Destroy();
	}

	public TElASN1ConstrainedTag FilterTag
	{
		get
		{
			return FFilterTag;
		}		
	}


}




	/// <summary>
	/// One attribute value held as raw bytes, copied in through CloneArray on construction and on
	/// every set.
	/// </summary>
	public class TElLDAPAttributeValue : TSBDisposableBase	
	{
		private byte[] FValue;

		public TElLDAPAttributeValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FValue);
			base.Destroy();
		}

		private void SetValue(byte[] Val)
		{
			FValue = SBUtils.__Global.CloneArray(Val);
		}
		/// <summary>
		/// Decodes the stored bytes as UTF-8.
		/// </summary>
		public override string ToString()
		{
			return SBStrUtils.__Global.UTF8ToStr(FValue);
		}

		public byte[] Value
		{
			get
			{
				return FValue;
			}
			set
			{
				SetValue(value);
			}
		}

	}

	/// <summary>
	/// Attribute type with a list of values, optionally tagged with a modify operation that changes
	/// how Save writes it.
	/// </summary>
	public class TElLDAPPartialAttribute : TSBDisposableBase
	{
		private string FType;
		private ArrayList FVals;
		private bool FBinary;
		private TSBLDAPModifyOperation FOperation;
	
		/// <summary>
		/// moNone by default, which makes Save write the plain type-and-values layout.
		/// </summary>
		public TElLDAPPartialAttribute(string Type_, 
			TSBLDAPModifyOperation Operation = TSBLDAPModifyOperation.moNone)
		{
			FType = Type_;
			FBinary = false;
			FOperation = Operation;
			FVals = new ArrayList();
		}

		public TElLDAPPartialAttribute(ref TElASN1ConstrainedTag Tag)
		{
			TElASN1SimpleTag Tag1;
			TElASN1ConstrainedTag Tag2;
			int i;
			try
			{
				// Expects a SEQUENCE holding the type and then a universal SET (49) of values; any
				// other shape raises error 82.
				if (Tag.Count != 2 || !Tag.CheckType(48 /*UNIV CONSTR SEQ*/, true))
					throw new EElLDAPSClientError(82,
						"Wrong message content");
				Tag1 = (TElASN1SimpleTag)Tag.GetField(0);
				Tag2 = (TElASN1ConstrainedTag)Tag.GetField(1);
				if (!Tag2.CheckType(49 /*UNIV CONSTR SET*/, true))
					throw new EElLDAPSClientError(82,
						"Wrong message content");
				FType = SBUtils.__Global.StringOfBytes(Tag1.Content);
				FVals = new ArrayList();
				// Marked binary when ";binary" is found in the type at a position above 0.
				FBinary = (SBStrUtils.__Global.StringIndexOf(FType, ";binary") > 0);
				for (i = 0; i < Tag2.Count; i++)
				{
					Tag1 = (TElASN1SimpleTag)Tag2.GetField(i);
					FVals.Add(new TElLDAPAttributeValue(Tag1.Content));
				}
			}

			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				else throw new EElLDAPSClientError(81,
						"Internal error: %s", E.Message);
			}
		}

		/// <summary>
		/// Frees every value in the list, including objects passed in through
		/// Add(TElLDAPAttributeValue), so this attribute owns them.
		/// </summary>
		public override void Destroy()
		{
			int i;
			object Val;
			TElLDAPAttributeValue val_;
			for(i = 0; i < FVals.Count; i ++)
			{
				val_ = FVals[i] as TElLDAPAttributeValue;
				Val = val_;
				SBUtils.__Global.FreeAndNil(ref Val);
				val_ = (TElLDAPAttributeValue)Val;
			}
			object tempObject = FVals;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FVals = (ArrayList)tempObject;
			base.Destroy();
		}

		public void Add(byte[] Value)
		{
			FVals.Add(new TElLDAPAttributeValue(Value));
		}

		/// <summary>
		/// The object is stored as is and freed by Destroy, so the caller must not free it too.
		/// </summary>
		public void Add(TElLDAPAttributeValue Value)	
		{
			FVals.Add(Value);
		}

		public void Add(string Value)
		{
			FVals.Add(new TElLDAPAttributeValue(SBUtils.__Global.BytesOfString(Value)));
		}

		/// <summary>
		/// With moNone the type and values go straight into Tag; otherwise Tag gets an ENUMERATED
		/// operation and then a nested SEQUENCE holding them.
		/// </summary>
		public void Save(ref TElASN1ConstrainedTag Tag)
		{
			TElASN1SimpleTag Tag1;
			TElASN1ConstrainedTag Tag2;
			try
			{
				if (FOperation == TSBLDAPModifyOperation.moNone)
					DoSave(ref Tag);
				else
				{
					Tag1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
					Tag1.TagId = 10;
					// moAdd, moDelete and moReplace become 0, 1 and 2.
					switch (FOperation)
					{
						case TSBLDAPModifyOperation.moAdd: 
							SBASN1Tree.__Global.ASN1WriteInteger(Tag1, 0);
							break;
						case TSBLDAPModifyOperation.moDelete: 
							SBASN1Tree.__Global.ASN1WriteInteger(Tag1, 1);
							break;
						case TSBLDAPModifyOperation.moReplace: 
							SBASN1Tree.__Global.ASN1WriteInteger(Tag1, 2);
							break;
					}
					// The new field is tagged as a sequence; DoSave fills its children.
					Tag2 = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
					Tag2.TagId = 48;
					DoSave(ref Tag2);
				}
			}

			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				else throw new EElLDAPSClientError(81,
						"Internal error: %s", E.Message);
			}
		}

		/// <summary>
		/// Appends the type as an OCTET STRING and a SET (49) holding each value as an OCTET
		/// STRING, in list order.
		/// </summary>
		private void DoSave(ref TElASN1ConstrainedTag Tag)
		{
			TElASN1SimpleTag Tag1;
			TElASN1ConstrainedTag Tag2;
			int i;
			Tag1 = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
			Tag1.TagId = 4;
			Tag1.Content = SBUtils.__Global.BytesOfString(FType);
			Tag2 = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
			Tag2.TagId = 49;
			for (i = 0; i < FVals.Count; i++)
			{
				Tag1 = (TElASN1SimpleTag)Tag2.GetField(Tag2.AddField(false));
				Tag1.TagId = 4;
				Tag1.Content = (FVals[i] as TElLDAPAttributeValue).Value;
			}
		}

		public TSBLDAPModifyOperation Operation
		{
			get
			{
				return FOperation;
			}
		}

		public bool Binary
		{
			get
			{
				return FBinary;
			}
		}

		public string Type_
		{
			get
			{
				return FType;
			}		
		}

		private int GetValuesCount()
		{
			return FVals.Count;
		}

		private TElLDAPAttributeValue GetValue(int Index)
		{
			return FVals[Index] as TElLDAPAttributeValue;
		}

		public int Count
		{
			get
			{
				return GetValuesCount();
			}
		}

		/// <summary>
		/// IndexerName exposes this indexer to other .NET languages as "Values" instead of "Item".
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Values")]
		public TElLDAPAttributeValue this[int Index]
		{
			get
			{
				return GetValue(Index);
			}		
		}

	}











}
