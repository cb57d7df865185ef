/*
 * Defines the exceptions for a Dropbox-backed data storage layer. EElDropboxDataStorageError adds
 * nothing to EElDataStorageError and only forwards each constructor overload to it.
 * EElDropboxServerError reports a failed server call: every constructor passes the fixed code
 * 129029 and the HTTP status as the supplementary code to the base class. The message text comes
 * from a __Global formatting helper chosen by the kind of detail given: none, a JSON entity or
 * plain text. The HTTP and server details are set once in the constructor and exposed through
 * read-only properties.
 */
using System;
using SBConstants;
using SBStrUtils;
using SBUtils;
using SBJSON;
using SBDataStorage;

namespace SBDropboxDataStorage {
public class Unit : __Global {
	public Unit() {
	}
}

/// <summary>
/// Each overload passes its arguments unchanged to the base constructor with the same signature and
/// keeps no state of its own.
/// </summary>
public class EElDropboxDataStorageError : EElDataStorageError {
	public EElDropboxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, int Param1) : base(AErrorCode, AMessageFormat, Param1) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessageFormat, string Param1) : base(AErrorCode, AMessageFormat, Param1) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessage, bool AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessage, System.Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
	}
	
	public EElDropboxDataStorageError(int AErrorCode, string AMessage) : base(AErrorCode, AMessage) {
	}
	
	public EElDropboxDataStorageError(string AMessage) : base(AMessage) {
	}
	
}

public class EElDropboxServerError : ESecureBlackboxError {
	// protected fields
	protected int FHttpStatus;
	protected string FHttpMessage;
	protected string FServerCode;
	protected string FServerMessage;
	protected string FServerSummary;
	
	/// <summary>
	/// Used when no response body is available, so all three server fields stay empty and the
	/// message comes from FormatWithHttp.
	/// </summary>
	public EElDropboxServerError(int HttpStatus, string HttpMessage) : base(129029, HttpStatus, SBDropboxDataStorage.__Global.FormatWithHttp(HttpStatus, HttpMessage)) {
		FHttpStatus = HttpStatus;
		FHttpMessage = HttpMessage;
		FServerCode = SBStrUtils.__Global.EmptyString;
		FServerSummary = SBStrUtils.__Global.EmptyString;
		FServerMessage = SBStrUtils.__Global.EmptyString;
	}
	
	/// <summary>
	/// The message is built by FormatWithJson from the whole entity. The server fields are filled
	/// below only from the keys the entity actually contains.
	/// </summary>
	public EElDropboxServerError(int HttpStatus, string HttpMessage, TElJsonEntity ErrorData) : base(129029, HttpStatus, SBDropboxDataStorage.__Global.FormatWithJson(HttpStatus, HttpMessage, ErrorData)) {
		TElJsonObject m;
		TElJsonObject y;

		FHttpStatus = HttpStatus;
		FHttpMessage = HttpMessage;
		FServerCode = SBStrUtils.__Global.EmptyString;
		FServerSummary = SBStrUtils.__Global.EmptyString;
		FServerMessage = SBStrUtils.__Global.EmptyString;
		// If ErrorData is null or is not a JSON object, for example an array, all server fields
		// stay empty.
		if ((ErrorData != null) && (ErrorData is TElJsonObject)) {
			y = ErrorData as TElJsonObject;
			// A missing key falls back to an empty string, so ServerSummary and ServerMessage are
			// never null on this path.
			this.FServerSummary = y.GetStringValue("error_summary", SBStrUtils.__Global.EmptyString);
			this.FServerMessage = y.GetStringValue("user_message", SBStrUtils.__Global.EmptyString);
			// ServerCode is read from the ".tag" member of the nested "error" object. For a body
			// {"error":{".tag":"path"}}, ServerCode becomes "path"; without an "error" object it
			// stays empty.
			m = y.GetObjectIfExists("error");
			if ((m != null)) {
				this.FServerCode = m.GetStringValue(".tag");
			}
		}
	}
	
	/// <summary>
	/// The raw text becomes ServerMessage, while ServerCode and ServerSummary stay empty.
	/// </summary>
	public EElDropboxServerError(int HttpStatus, string HttpMessage, string ErrorText) : base(129029, HttpStatus, SBDropboxDataStorage.__Global.FormatWithText(HttpStatus, HttpMessage, ErrorText)) {
		FHttpStatus = HttpStatus;
		FHttpMessage = HttpMessage;
		FServerCode = SBStrUtils.__Global.EmptyString;
		FServerSummary = SBStrUtils.__Global.EmptyString;
		FServerMessage = ErrorText;
	}

	public string HttpMessage {
		get {
			return FHttpMessage;
		}
	}

	public int HttpStatus {
		get {
			return FHttpStatus;
		}
	}

	/// <summary>
	/// Only the JSON constructor can set this to a non-empty value.
	/// </summary>
	public string ServerCode {
		get {
			return FServerCode;
		}
	}

	/// <summary>
	/// Holds "user_message" from a JSON body or the raw text from the text constructor.
	/// </summary>
	public string ServerMessage {
		get {
			return FServerMessage;
		}
	}

	public string ServerSummary {
		get {
			return FServerSummary;
		}
	}
	
}

} // namespace SBDropboxDataStorage
