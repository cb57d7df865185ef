using carray = System.Collections.ArrayList;
namespace SBSSLCommon
{
	/// <summary>
	/// TSBAlertDescription type expresses SSL/TLS alert descriptions. 
	/// </summary>
	public enum TSBAlertDescription : int
	{
		/// <summary>
		/// Notifies the recipient that the sender will not send any more messages on this connection. 
		/// </summary>
		adCloseNotify = 0,
		/// <summary>
		/// An inappropriate message was received. 
		/// </summary>
		adUnexpectedMessage = 1,
		/// <summary>
		/// This alert is returned if a record is received with an incorrect MAC. 
		/// </summary>
		adBadRecordMac = 2,
		/// <summary>
		/// This alert may be returned if decryption of ciphertext fails in an unpredictable way. It is intended only for backwards compatibility only. 
		/// </summary>
		adDecryptionFailed = 3,
		/// <summary>
		/// A record arrived whose length exceeded the limit allowed by the protocol.
		/// </summary>
		adRecordOverflow = 4,
		/// <summary>
		/// The decompression function received improper input. 
		/// </summary>
		adDecompressionFailure = 5,
		/// <summary>
		/// The sender was unable to negotiate an acceptable set of security parameters given the options available.
		/// </summary>
		adHandshakeFailure = 6,
		/// <summary>
		/// Used only by SSL 3.0; TLS peers do not send this alert.
		/// </summary>
		adNoCertificate = 7,
		/// <summary>
		/// A certificate was corrupt or contained unverifiable signatures.
		/// </summary>
		adBadCertificate = 8,
		/// <summary>
		/// The received certificate is not supported by current processing platform.
		/// </summary>
		adUnsupportedCertificate = 9,
		/// <summary>
		/// A certificate was revoked.
		/// </summary>
		adCertificateRevoked = 10,
		/// <summary>
		/// The certificate expired. The certificate might be not yet valid.
		/// </summary>
		adCertificateExpired = 11,
		/// <summary>
		/// Some other (unspecified) issue arose while processing the certificate. 
		/// </summary>
		adCertificateUnknown = 12,
		/// <summary>
		/// A field in the handshake was outside the permitted range of values.
		/// </summary>
		adIllegalParameter = 13,
		/// <summary>
		/// A valid certificate chain or partial chain was received, but the certificate was not accepted because the CA certificate could not be located or could not be matched with a known, trusted CA.
		/// </summary>
		adUnknownCa = 14,
		/// <summary>
		/// A valid certificate was received but when access control was applied, the sender decided not to proceed with negotiation.
		/// </summary>
		adAccessDenied = 15,
		/// <summary>
		/// A message could not be decoded because some field was out of the specified range or the length of the message was incorrect. 
		/// </summary>
		adDecodeError = 16,
		/// <summary>
		/// A handshake cryptographic operation failed, such as verifying a signature or the
		/// Finished message.
		/// </summary>
		adDecryptError = 17,
		/// <summary>
		/// A negotiation not in compliance with export restrictions was detected. 
		/// </summary>
		adExportRestriction = 18,
		/// <summary>
		/// The protocol version the client has attempted to negotiate is recognized but not supported. 
		/// </summary>
		adProtocolVersion = 19,
		/// <summary>
		/// Returned instead of adHandshakeFailure when a negotiation has failed specifically because the server requires ciphers more secure than those supported by the client. 
		/// </summary>
		adInsufficientSecurity = 20,
		/// <summary>
		/// An internal error unrelated to the peer or the correctness of the protocol occured. 
		/// </summary>
		adInternalError = 21,
		/// <summary>
		/// The handshake is being canceled for some reason unrelated to a protocol failure. 
		/// </summary>
		adUserCanceled = 22,
		/// <summary>
		/// Alert depends on the stage of the handshake. Before the server has sent a ServerHello message the client sends fatal alert. During handshake alert is sent by the client as a warning. 
		/// </summary>
		adNoRenegotiation = 23,
		/// <summary>
		/// Values form a dense 0-31 sequence, not the TLS wire codes (on the wire, bad_record_mac
		/// is 20), so they cannot be sent as they are. A hello message carried an extension that
		/// was not offered or is not allowed.
		/// </summary>
		adUnsupportedExtension = 24,
		adNoSharedCipher = 25,
		/// <summary>
		/// A client retried with a lower protocol version than the server supports.
		/// </summary>
		adInappropriateFallback = 26,
		/// <summary>
		/// The server does not know the PSK identity the client offered.
		/// </summary>
		adUnknownPSKIdentity = 27,
		adCertificateUnobtainable = 28,
		/// <summary>
		/// The server does not recognise the name requested through server name indication.
		/// </summary>
		adUnrecognizedName = 29,
		adBadCertificateStatusResponse = 30,
		adBadCertificateHashValue = 31,
		/// <summary>
		/// The server requires a client certificate and none came (RFC 8446).
		/// </summary>
		adCertificateRequired = 32,
	}
}
