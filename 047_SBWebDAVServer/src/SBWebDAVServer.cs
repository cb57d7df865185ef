/*
 * Models WebDAV properties whose values are defaulted, read, written and removed through
 * caller-supplied delegates, plus the parsed parts of an If condition: resources that each hold a
 * list of lock-token or ETag states. A property classifies itself at construction by matching its
 * namespace and name against shared tables, and the server-aware constructor attaches the server's
 * read, write and remove handlers. Read and Write wrap the main handler with after-read and
 * before-write hooks that run only for live properties, and WriteDefault feeds GetValue into
 * Write. A resource owns the states added to it and frees them when it is destroyed.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using SBSSLConstants;
using SBSSLCommon;
using SBX509;
using SBHTTPSServer;
using SBWebDAVCommon;
using SBStrUtils;
using SBUtils;
using SBSHA;
using SBCustomCertStorage;
using SBConstants;
using SBSSLServer;
using SBASN1Tree;
using SBX509Ext;

namespace SBWebDAVServer
{
public class TElWebDavProperty : TSBDisposableBase
{
	protected string FNamespace;
	
	protected string FName;
	
	/// <summary>
	/// Gates the before-write and after-read hooks; a non-live property goes straight to the main
	/// handlers.
	/// </summary>
	protected bool FLive;
	
	/// <summary>
	/// Initialised from the protected-property table but can be overridden later through Protect.
	/// </summary>
	protected bool FProtect;
	
	protected bool FSpecification;
	
	protected TSBWebDavPropertyDefaultValueEvent FOnDefaultValue;

	protected TSBWebDavPropertyReadValueEvent FOnReadValue;

	protected TSBWebDavPropertyAfterReadValueEvent FOnAfterReadValue;

	protected TSBWebDavPropertyBeforeWriteValueEvent FOnBeforeWriteValue;

	protected TSBWebDavPropertyWriteValueEvent FOnWriteValue;

	protected TSBWebDavPropertyRemoveEvent FOnRemove;
	
	/// <summary>
	/// Returns true only when the namespace is exactly "DAV:" and the name equals one of the first
	/// seven table entries. For example, a name matching the third entry gives true under "DAV:"
	/// but false under any other namespace string.
	/// </summary>
	protected bool GetProtectDef()
	{
		int i;
		bool Result = false;
		for (i = 1; i <= 7; i++)
		{
			if ((FNamespace == "DAV:") && (SBWebDAVCommon.__Global.WebDavProtectedProperties[i - 1] == Name)) {
				Result = true;
				return Result;
			}
		}
		return Result;
	}
	
	/// <summary>
	/// Same scan as GetProtectDef, but over the first ten entries of the standard-property table.
	/// </summary>
	protected bool GetSpecificationDef()
	{
		int i;
		bool Result = false;
		for (i = 1; i <= 10; i++)
		{
			if ((FNamespace == "DAV:") && (SBWebDAVCommon.__Global.WebDavStandardProperties[i - 1] == this.FName))
			{
				Result = true;
				return Result;
			}
		}
		return Result;
	}
	
	public TElWebDavProperty(string NS, string Name, bool Live)
	{
		FNamespace = NS;
		FName = Name;
		FLive = Live;
		// Both classifiers read FNamespace and FName, so they must run after those fields are
		// assigned.
		FProtect = GetProtectDef();
		FSpecification = GetSpecificationDef();
	}
	
	public TElWebDavProperty(TElWebDAVServer Server, string NS, string Name, bool Live)
	{
		FNamespace = NS;
		FName = Name;
		FLive = Live;
		FProtect = GetProtectDef();
		FSpecification = GetSpecificationDef();
		// Handlers are combined rather than replaced, and the default-value and before/after hooks
		// stay unset until a caller subscribes.
		this.OnReadValue += Server.DoReadProperty;
		this.OnWriteValue += Server.DoWriteProperty;
		this.OnRemove += Server.DoRemoveProperty;
	}
	
	public override void Destroy()
	{
		FNamespace = "";
		FName = "";
		base.Destroy();
	}
	
	/// <summary>
	/// Without a default-value handler this returns false and leaves Value untouched. With one, it
	/// returns true whatever the handler put into Value.
	/// </summary>
	public bool GetValue(string URL, ref string Value)
	{
		bool Result = FOnDefaultValue != null;
		if (Result)
		{
			FOnDefaultValue(this, URL, FNamespace, FName, ref Value);
		}
		return Result;
	}
	
	/// <summary>
	/// Result starts true, and the live-only before-write hook may rewrite V or set Result to false
	/// to veto the write. A veto returns false without needing a write handler. Otherwise a missing
	/// write handler throws.
	/// </summary>
	public bool Write(string URL, string Value)
	{
		string V;
		bool Result = true;
		V = Value;
		if (FLive && (FOnBeforeWriteValue != null))
			FOnBeforeWriteValue(this, URL, FNamespace, FName, ref V, ref Result);
		if (Result)
		{
			if (FOnWriteValue != null)
			{
				FOnWriteValue(this, URL, FNamespace, FName, V, ref Result);
			}
			else
			{
				throw new EElWebDAVServerError("Not all WebDav property handlers set");
			}
		}
		return Result;
	}
	
	/// <summary>
	/// Returns false when there is no default-value handler. Otherwise the default goes through
	/// Write, so the live hooks and the veto still apply.
	/// </summary>
	public bool WriteDefault(string URL)
	{
		string V = null;
		bool Result = GetValue(URL, ref V);
		if (Result)
		{
			Result = Write(URL, V);
			V = "";
		}
		return Result;
	}
	
	/// <summary>
	/// The read handler is mandatory and Result starts false, so a handler that never sets Success
	/// reports failure. For live properties the after-read hook runs even when the read failed.
	/// </summary>
	public bool Read(string URL, ref string Value)
	{
		bool Result = default;
		if (FOnReadValue != null)
		{
			FOnReadValue(this, URL, FNamespace, FName, ref Value, ref Result);
		}
		else
		{
			throw new EElWebDAVServerError("Not all WebDav property handlers set [" + FNamespace + ":" + FName + "]");
		}
		if (FLive && (FOnAfterReadValue != null))
			FOnAfterReadValue(this, URL, FNamespace, FName, ref Value);
		return Result;
	}
	
	/// <summary>
	/// A remove handler is mandatory, and the result stays false unless the handler sets Success.
	/// </summary>
	public bool Remove(string URL)
	{
		bool Result = default;
		if (FOnRemove != null)
			FOnRemove(this, URL, FNamespace, FName, ref Result);
		else
			throw new EElWebDAVServerError("Not all WebDav property handlers set");
		return Result;
	}
	
	public string NS
	{
		get
		{
			return FNamespace;
		}
	}
	
	public string Name
	{
		get
		{
			return FName;
		}
	}
	
	public bool Live
	{
		get
		{
			return FLive;
		}
		set
		{
			FLive = value;
		}
	}
	
	public bool Protect
	{
		get
		{
			return FProtect;
		}
		set
		{
			FProtect = value;
		}
	}
	
	public bool Specification
	{
		get
		{
			return FSpecification;
		}
	}
	/// <summary>
	/// With several subscribers on a delegate that has ref parameters, each handler sees the ref
	/// values left by the one before it.
	/// </summary>
	public event TSBWebDavPropertyDefaultValueEvent OnDefaultValue {
		add {
			FOnDefaultValue = (TSBWebDavPropertyDefaultValueEvent) Delegate.Combine(FOnDefaultValue, value);
		}
		remove {
			FOnDefaultValue = (TSBWebDavPropertyDefaultValueEvent) Delegate.Remove(FOnDefaultValue, value);
		}
	}

	public event TSBWebDavPropertyReadValueEvent OnReadValue {
		add {
			FOnReadValue = (TSBWebDavPropertyReadValueEvent) Delegate.Combine(FOnReadValue, value);
		}
		remove {
			FOnReadValue = (TSBWebDavPropertyReadValueEvent) Delegate.Remove(FOnReadValue, value);
		}
	}

	public event TSBWebDavPropertyWriteValueEvent OnWriteValue {
		add {
			FOnWriteValue = (TSBWebDavPropertyWriteValueEvent) Delegate.Combine(FOnWriteValue, value);
		}
		remove {
			FOnWriteValue = (TSBWebDavPropertyWriteValueEvent) Delegate.Remove(FOnWriteValue, value);
		}
	}

	public event TSBWebDavPropertyAfterReadValueEvent OnAfterReadValue {
		add {
			FOnAfterReadValue = (TSBWebDavPropertyAfterReadValueEvent) Delegate.Combine(FOnAfterReadValue, value);
		}
		remove {
			FOnAfterReadValue = (TSBWebDavPropertyAfterReadValueEvent) Delegate.Remove(FOnAfterReadValue, value);
		}
	}

	public event TSBWebDavPropertyBeforeWriteValueEvent OnBeforeWriteValue {
		add {
			FOnBeforeWriteValue = (TSBWebDavPropertyBeforeWriteValueEvent) Delegate.Combine(FOnBeforeWriteValue, value);
		}
		remove {
			FOnBeforeWriteValue = (TSBWebDavPropertyBeforeWriteValueEvent) Delegate.Remove(FOnBeforeWriteValue, value);
		}
	}

	public event TSBWebDavPropertyRemoveEvent OnRemove {
		add {
			FOnRemove = (TSBWebDavPropertyRemoveEvent) Delegate.Combine(FOnRemove, value);
		}
		remove {
			FOnRemove = (TSBWebDavPropertyRemoveEvent) Delegate.Remove(FOnRemove, value);
		}
	}}

public enum TSBWebDavIfListType { ltNoTagged, ltTagged, ltUnknown }

public enum TSBWebDavIfStateType { stLockToken, stEtag }

/// <summary>
/// One entry of an If condition, holding its kind (lock token or ETag), the Condition flag and the
/// compared value exactly as given to the constructor.
/// </summary>
public class TElWebDavIfState : TSBDisposableBase
{
	protected TSBWebDavIfStateType FType;
	
	protected bool FCondition;
	
	protected string FValue;
	
	public TElWebDavIfState(TSBWebDavIfStateType AType, bool Condition, string Value)
	{
		FType = AType;
		FCondition = Condition;
		FValue = Value;
	}
	
	public override void Destroy()
	{
		FValue = "";
		base.Destroy();
	}
	
	public TSBWebDavIfStateType AType
	{
		get
		{
			return FType;
		}
	}
	
	public bool Condition
	{
		get
		{
			return FCondition;
		}
	}
	
	public string Value
	{
		get
		{
			return FValue;
		}
	}
}

/// <summary>
/// Pairs a URI with an ordered list of states; states are appended through the internal Add and
/// read back by index.
/// </summary>
public class TElWebDavIfResource : TSBDisposableBase
{
	protected internal string FURI;
	
	protected internal ArrayList FList;
	
	protected internal void Add(TElWebDavIfState State)
	{
		FList.Add(State);
	}
	
	protected internal TElWebDavIfState GetStateByIndex(int Idx)
	{
		TElWebDavIfState Result = FList[Idx] as TElWebDavIfState;
		return Result;
	}
	
	protected internal int GetStatesCount()
	{
		int Result = FList.Count;
		return Result;
	}
	
	public TElWebDavIfResource(string URI)
	{
		FURI = URI;
		FList = new ArrayList();
	}
	
	/// <summary>
	/// Frees every state held in the list and then the list itself. A state obtained through the
	/// indexer must not be used after its resource is destroyed.
	/// </summary>
	public override void Destroy()
	{
		TElWebDavIfState FCur = default(TElWebDavIfState);
		int i;
		object ObjectToFree;
		for (i = 0; i <= (FList.Count - 1); i++)
		{
			FCur = FList[i] as TElWebDavIfState;
			ObjectToFree = FCur;
			SBUtils.__Global.FreeAndNil(ref ObjectToFree);
			FCur = (TElWebDavIfState) ObjectToFree;
		}
		ObjectToFree = FList;
		SBUtils.__Global.FreeAndNil(ref ObjectToFree);
		FList = (ArrayList) ObjectToFree;
		base.Destroy();
	}
	
	public string URI
	{
		get
		{
			return FURI;
		}
	}
	
	/// <summary>
	/// Exposed to other .NET languages under the indexer name States. An index outside 0..Count-1
	/// makes the ArrayList throw ArgumentOutOfRangeException.
	/// </summary>
	[System.Runtime.CompilerServices.IndexerName("States")]
	public TElWebDavIfState this[int Index]
	{
		get
		{
			TElWebDavIfState Result = GetStateByIndex(Index);
			return Result;
		}
	}
	
	public int Count
	{
		get
		{
			int Result = GetStatesCount();
			return Result;
		}
	}
}

public enum TSBWebDavFileOpenMode { wdfmOpenRead, wdfmOpenWrite }

enum TSBWebDavPropfindMode { pfmProp, pfmPropname, pfmAllprop }

class TElWebDavFindMemoryLockHandle
{
	public string URL;

	public int LastIndex;
}

static class TElWebDavLockFindHandle
{
	public static object l;
}

public delegate void TSBWebDavRequestEvent(object Sender, TElHTTPServerRequestParams Params, MemoryStream Data);

public delegate void TSBWebDavResponseEvent(object Sender, TElHTTPServerResponseParams Params, MemoryStream Data);

public delegate void TSBWebDavPropertyDefaultValueEvent(object Sender, string URL, string NS, string Name, ref string Value);

/// <summary>
/// Value is passed by ref so the handler can supply the default that WriteDefault then writes.
/// </summary>
public delegate void TSBWebDavPropertyReadValueEvent(object Sender, string URL, string NS, string Name, ref string Value, ref bool Success);

public delegate void TSBWebDavPropertyAfterReadValueEvent(object Sender, string URL, string NS, string Name, ref string Value);

public delegate void TSBWebDavPropertyWriteValueEvent(object Sender, string URL, string NS, string Name, string Value, ref bool Success);

/// <summary>
/// A handler can rewrite Value and can clear Success to cancel the write before the main write
/// handler runs.
/// </summary>
public delegate void TSBWebDavPropertyBeforeWriteValueEvent(object Sender, string URL, string NS, string Name, ref string Value, ref bool Success);

public delegate void TSBWebDavPropertyRemoveEvent(object Sender, string URL, string NS, string Name, ref bool Success);

/// <summary>
/// Handlers may reject a request by clearing Accept and can supply the status code and reason
/// phrase to report.
/// </summary>
public delegate void TSBWebDavBeforeRequestEvent(object Sender, TElHTTPServerRequestParams Params, ref bool Accept, ref int StatusCode, ref string ReasonPhrase);
} // SBWebDAVServer
