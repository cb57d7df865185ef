/*
 * Declares the OAuth2 exception types and a holder for an outgoing request. EElOAuth2Error and
 * EElOAuth2RedirectReceiverError add no state and pass every constructor argument straight to
 * ESecureBlackboxError; because they differ only in type, a catch block can tell client failures
 * from redirect-receiver failures. EElOAuth2ServerError turns an error string from an
 * authorization server into a numeric code and a readable message, and keeps the raw fields for
 * inspection. TElOAuth2Request keeps body, header lines, method and URL behind read-only
 * properties. Its fields are written from inside the assembly or from subclasses.
 */
using SBUtils;
using SBHTTPSCommon;
using System;
namespace SBOAuth2 {
/// <summary>
/// Implements a generic exception type for OAuth2 client errors.
/// </summary>
public class EElOAuth2Error : SBUtils.ESecureBlackboxError {
  /// <summary>
  /// The overloads with ASupplErrorCode take a second integer after AErrorCode; the rest differ
  /// only in how many format arguments follow the message format and of which kind.
  /// </summary>
  public EElOAuth2Error(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
  }
  public EElOAuth2Error(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
  }
  /// <summary>
  /// The format-based overloads take up to four Int32 or String arguments, handed to the base class
  /// in the same order.
  /// </summary>
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3, Int32 Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, String Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, Int32 Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, String Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, Int32 Param1) : base(AErrorCode, AMessageFormat, Param1) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, AMessageFormat, Param1) {
  }
  /// <summary>
  /// AInsertErrorCodeToMessage is forwarded as given; the base class decides what it does to the
  /// text.
  /// </summary>
  public EElOAuth2Error(Int32 AErrorCode, String AMessage, Boolean AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
  }
  /// <summary>
  /// InnerException is passed on so the exception that caused this one stays attached.
  /// </summary>
  public EElOAuth2Error(Int32 AErrorCode, String AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
  }
  public EElOAuth2Error(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
  }
  public EElOAuth2Error(Int32 AErrorCode, String AMessage) : base(AErrorCode, AMessage) {
  }
  /// <summary>
  /// Only a message is supplied here, with no error code.
  /// </summary>
  public EElOAuth2Error(String AMessage) : base(AMessage) {
  }
  public EElOAuth2Error(String Message, Int32 Code, Int32 Fake) : base(Message, Code, Fake) {
  }
}
/// <summary>
/// Implements a generic exception type for OAuth2 Redirect receiver errors.
/// </summary>
public class EElOAuth2RedirectReceiverError : SBUtils.ESecureBlackboxError {
  /// <summary>
  /// The same set of constructors as EElOAuth2Error except the last one, each forwarding its
  /// arguments unchanged; only the type differs.
  /// </summary>
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1, String Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, Int32 Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3, Int32 Param4) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, String Param1, Int32 Param2, Int32 Param3) : base(AErrorCode, AMessageFormat, Param1, Param2, Param3) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, String Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, Int32 Param1, String Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, String Param1, Int32 Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, Int32 Param1) : base(AErrorCode, AMessageFormat, Param1) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessageFormat, String Param1) : base(AErrorCode, AMessageFormat, Param1) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessage, Boolean AInsertErrorCodeToMessage) : base(AErrorCode, AMessage, AInsertErrorCodeToMessage) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessage, Exception InnerException) : base(AErrorCode, AMessage, InnerException) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, Int32 ASupplErrorCode, String AMessage) : base(AErrorCode, ASupplErrorCode, AMessage) {
  }
  public EElOAuth2RedirectReceiverError(Int32 AErrorCode, String AMessage) : base(AErrorCode, AMessage) {
  }
  public EElOAuth2RedirectReceiverError(String AMessage) : base(AMessage) {
  }
}
/// <summary>
/// Implements OAuth2 server error.
/// </summary>
public class EElOAuth2ServerError : SBUtils.ESecureBlackboxError {
  /// <summary>
  /// Raw values from the server response, set once by the constructor and exposed by the read-only
  /// properties below.
  /// </summary>
  protected internal String FDescription;
   protected internal String FError;
   protected internal String FState;
   protected internal String FURI;
  /// <summary>
  /// ErrorNames and ErrorCodes are parallel: the label for ErrorCodes[i] is ErrorNames[i], and i
  /// also fixes the numeric code. Both arrays must change together at the same position, and
  /// reordering them shifts the codes already in use.
  /// </summary>
  private static readonly String[] ErrorNames = new String[]{"Access Denied", "Invalid Client", "Invalid Grant", "Invalid Request", "Invalid Scope", "Server Failure", "Temporarily Unavailable", "Unauthorized Client", "Unsupported Grant Type", "Unsupported Response Type"};
  private static readonly String[] ErrorCodes = new String[]{"access_denied", "invalid_client", "invalid_grant", "invalid_request", "invalid_scope", "server_error", "temporarily_unavailable", "unauthorized_client", "unsupported_grant_type", "unsupported_response_type"};
  /// <summary>
  /// An error the authorization server returned: the error code it sent (known ones give their
  /// SB_OAUTH2_SERVER_ERROR_* code and label), its description, URI and the state parameter.
  /// </summary>
  public EElOAuth2ServerError(String Error, String Description, String URI, String State)
    : base(SBOAuth2.__Global.SB_OAUTH2_SERVER_ERROR_UNKNOWN + Array.IndexOf(ErrorCodes, Error) + 1, "Server reports: %s\r\nDescription: %s\r\nURI: %s\r\n",
      Array.IndexOf(ErrorCodes, Error) < 0 ? Error : ErrorNames[Array.IndexOf(ErrorCodes, Error)], Description, URI) {
    // Array.IndexOf compares with string equality, so matching is exact and case-sensitive.
    // "access_denied" gives index 0, code SB_OAUTH2_SERVER_ERROR_UNKNOWN + 1 and label "Access
    // Denied". "Access_Denied" or any unlisted string gives index -1, code
    // SB_OAUTH2_SERVER_ERROR_UNKNOWN and the raw string as label. The raw Error is stored here in
    // both cases.
    FError = Error;
    FDescription = Description;
    FURI = URI;
    FState = State;
  }
  /// <summary>
  /// Provides descriptive information about the error.
  /// </summary>
  public String Description { get {
      return FDescription;
    }  }
  /// <summary>
  /// Specifies the OAuth2-defined error code.
  /// </summary>
  public String Error { get {
      // Returns the string exactly as received, not the label used in the message.
      return FError;
    }  }
  /// <summary>
  /// Contains the received value of the 'state' parameter.
  /// </summary>
  public String State { get {
      // State is not part of the message text, so this property is the only place it can be read.
      return FState;
    }  }
  /// <summary>
  /// Contains the URI provided by the authorization server with the additional information on the error.
  /// </summary>
  public String URI { get {
      return FURI;
    }  }
}
/// <summary>
/// Represents an OAuth2 request.
/// </summary>
public class TElOAuth2Request : SBUtils.TSBDisposableBase {
  /// <summary>
  /// FHeader is created once in the constructor and Clear empties it without replacing it, so a
  /// list obtained from Header stays tied to this request after Clear.
  /// </summary>
  protected internal Byte[] FBody;
   protected internal SBStringList.TElStringList FHeader;
   protected internal Int32 FMethod;
   protected internal String FURL;
  /// <summary>
  /// Initializes the current instance of the <see cref="TElOAuth2Request"/>.
  /// </summary>
  public TElOAuth2Request() { TElOAuth2Request self = this;
    // The list must exist before Clear runs, because Clear calls FHeader.Clear().
    FHeader = new SBStringList.TElStringList();
    self.Clear();
  }

  /// <summary>
  /// Resets the object to its initial state.
  /// </summary>
  public void Clear() {
    // Body is set to length 0, Method to 0 and URL to EmptyString, so the same instance can be
    // filled again for a new request.
    SBUtils.__Global.SetLength(ref FBody, 0);
    FHeader.Clear();
    FMethod = 0;
    FURL = SBStrUtils.__Global.EmptyString;
  }

  /// <summary>
  /// Provides access to request body, if any.
  /// </summary>
  public Byte[] Body { get {
      // Returns the stored array itself, so changes made through it reach this request.
      return FBody;
    }  }
  /// <summary>
  /// Provides access to request headers, if any.
  /// </summary>
  public SBStringList.TElStringList Header { get {
      // Returns the live list, so lines added through it belong to this request; it is the same
      // list type the header helpers in TElHTTPUtils work on.
      return FHeader;
    }  }
  /// <summary>
  /// Specifies the method used for the request.
  /// </summary>
  public Int32 Method { get {
      // 0 after Clear; with no setter, it changes only through FMethod from inside the assembly or
      // a subclass.
      return FMethod;
    }  }
  /// <summary>
  /// Specifies the URL the request is or will be sent to.
  /// </summary>
  public String URL { get {
      // EmptyString after Clear until a value is written to FURL.
      return FURL;
    }  }
}

}
