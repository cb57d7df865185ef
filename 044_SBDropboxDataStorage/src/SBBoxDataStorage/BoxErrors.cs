/*
 * Defines the two exception types that Box storage code throws. EElBoxDataStorageError adds no
 * state and passes each constructor's arguments unchanged to EElDataStorageError, which does the
 * formatting. EElBoxServerError takes the error JSON object that the server returned, builds its
 * message from the "code" and "message" keys, and keeps the body's fields as read-only properties.
 */
using System;
using System.ComponentModel;

using SBStrUtils;
using SBUtils;
using SBJSON;
using SBDataStorage;

namespace SBBoxDataStorage {
/// <summary>
/// Being a separate subclass lets callers catch Box storage errors apart from other
/// EElDataStorageError failures, while the codes and message text stay the base class's job.
/// </summary>
public class EElBoxDataStorageError : EElDataStorageError
{
	/// <summary>
	/// The overloads differ only in whether a supplementary error code is passed and in which
	/// format parameters are int or string; each form maps one to one onto a base constructor.
	/// </summary>
	public EElBoxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) :
		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) :
		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) :
		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) :
		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) :
		base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) :
		base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) :
		base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) :
		base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) :
		base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) :
		base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2) :
		base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2) :
		base(AErrorCode, AMessageFormat, Param1, Param2)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, int Param1) :
		base(AErrorCode, AMessageFormat, Param1)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessageFormat, string Param1) :
		base(AErrorCode, AMessageFormat, Param1)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) :
		base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
	{
	}

	/// <summary>
	/// Keeps the causing exception as InnerException through the base, so the original failure is
	/// kept with the Box error.
	/// </summary>
	public EElBoxDataStorageError(int AErrorCode, string AMessage, Exception InnerException) :
		base(AErrorCode, AMessage, InnerException)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) :
		base(AErrorCode, ASupplErrorCode, AMessage)
	{
	}

	public EElBoxDataStorageError(int AErrorCode, string AMessage) :
		base(AErrorCode, AMessage)
	{
	}

	public EElBoxDataStorageError(string AMessage) :
		base(AMessage)
	{
	}
}

/// <summary>
/// This exception class is thrown when a server-side error is reported by the server.
/// </summary>
public partial class EElBoxServerError : ESecureBlackboxError
{
	/// <summary>
	/// These hold the raw values from the error body and become empty strings when a key is absent,
	/// unlike the message text, which shows placeholders.
	/// </summary>
	protected string FCode;
	protected string FDescription;
	protected string FHelpURL;
	protected string FRequestID;
	/// <summary>
	/// Comes from the body's "status" when it is present, and otherwise from the status passed to
	/// the constructor.
	/// </summary>
	protected int FStatus;

	/// <summary>
	/// Passes 0 as the status when the caller has none; a "status" key in the body still sets
	/// Status.
	/// </summary>
	public EElBoxServerError(int AErrorCode, TElJsonObject AError) : 
		this(AErrorCode, 0, AError)
	{

	}
	
	/// <summary>
	/// Reads the server's error body (code, message, help_url, request_id, status); a missing code
	/// or message shows as "&lt;no code&gt;" or "&lt;no description&gt;" in the message.
	/// </summary>
	public EElBoxServerError(int AErrorCode, int AStatus, TElJsonObject AError) :
		base(AErrorCode, AStatus, "Box server reports the following error.\r\nCode: {0}\r\nDescription: {1}",
			AError.GetStringValue("code", "<no code>"), AError.GetStringValue("message", "<no description>"))
	{
		// The base message has already been built from the same keys, so AError must be non-null
		// before these lines run; the base call already reads from it.
		FCode = AError.GetStringValue("code", SBStrUtils.__Global.EmptyString);
		FDescription = AError.GetStringValue("message", SBStrUtils.__Global.EmptyString);
		FHelpURL = AError.GetStringValue("help_url", SBStrUtils.__Global.EmptyString);
		FRequestID = AError.GetStringValue("request_id", SBStrUtils.__Global.EmptyString);
		// The integer read is cast to int, and AStatus is the default, so a body without "status"
		// and an AStatus of 404 gives a Status of 404.
		FStatus = (int)AError.GetIntegerValue("status", AStatus);
	}

	/// <summary>
	/// These are getters only; every value is fixed once the constructor finishes.
	/// </summary>
	public string Code
	{
		get {return FCode;}
	}
	
	public string Description
	{
		get {return FDescription;}
	}
	
	public string HelpURL
	{
		get {return FHelpURL;}
	}
	
	public string RequestID
	{
		get {return FRequestID;}
	}
	
	public int Status
	{
		get {return FStatus;}
	}
}
}
