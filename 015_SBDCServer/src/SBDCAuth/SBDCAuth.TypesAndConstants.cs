/*
 * Shared declarations for the authentication, PKI, DC server and JNLP parts, spread over four
 * namespaces. It holds no logic: only result and security enums, event delegate signatures,
 * numeric error codes and message texts. Each delegate hands its answer back to the raiser through
 * ref parameters, so a handler replies by assigning to them.
 */
using System;


using SBUtils;
using SBASN1Tree;
using SBX509;
using SBNCSocket;
using SBDC;
using SBRDN;
using SBStringList;
using SBCustomCertStorage;

namespace SBDCAuth
{
	public enum TSBAuthResult
	{
		arSuccess,
		arFailure,
		arFurtherAuthNeeded
	}

	/// <summary>
	/// A handler answers by assigning the certificate to Cert; the start time and data come in by
	/// value.
	/// </summary>
	public delegate void TSBDCAuthSigningCertNeededEvent(object Sender, byte[] Data, DateTime StartTime, ref TElX509Certificate Cert);

	/// <summary>
	/// The handler's decision comes back through DoContinue.
	/// </summary>
	public delegate void TSBDCAuthStartEvent(object Sender, byte[] Data, DateTime StartTime, ref bool DoContinue);

	public static class __Global
	{
		/// <summary>
		/// The codes are consecutive, from the base value up to six above it; each one past the
		/// base has a matching message text below.
		/// </summary>
		public const int SB_AUTH_ERROR = 4352;
		public const int SB_AUTH_ERROR_UNSUPPORTED_OPERATION = 4353;
		public const int SB_AUTH_ERROR_TOKEN_READONLY = 4354;
		public const int SB_AUTH_ERROR_OBJECT_NOT_INITIALIZED = 4355;
		public const int SB_AUTH_ERROR_BAD_ASYNC_STATE = 4356;
		public const int SB_AUTH_ERROR_CANCELLED_BY_USER = 4357;
		public const int SB_AUTH_ERROR_INVALID_AUTH_TOKEN = 4358;

		public const int SB_DC_AUTH_NONCE_LENGTH = 8;

		internal const string STokenReadOnly = "The token is read-only";
		internal const string SObjectNotInitialized = "Object is not initialized";
		internal const string SBadAsyncState = "Bad async state";
		internal const string SCancelledByUser = "Cancelled by user";
		internal const string SInvalidAuthToken = "Invalid auth token";
	}
}

namespace SBDCPKI
{
	public static class __Global
	{
		internal const string SNoSigningCertificate = "No signing certificate";
		internal const string SOnlyRSACertsAreSupported = "Only RSA certificates are supported";
	}
}

namespace SBDCServer
{
	/// <summary>
	/// The signature a handler produces is returned by assigning SignResult; the four RDN arguments
	/// carry the signing certificate info, the input parameters, the keys and the output
	/// parameters.
	/// </summary>
	public delegate void TSBDCSignRequestEvent(object Sender, byte[] Data, byte[] HashAlg, TSBDCRequestedCertificatesOption RequestedCertificates, TElRelativeDistinguishedName SigningCertInfo, TElRelativeDistinguishedName InputPars, TElRelativeDistinguishedName Keys, TElRelativeDistinguishedName OutputPars, ref byte[] SignResult);

	public delegate void TSBDCServerSignatureFoundEvent(object Sender, string SigType, TElStringList Params, ref bool Accept);

	public delegate void TSBDCServerParametersReceivedEvent(object Sender, TElRelativeDistinguishedName Params);

	/// <summary>
	/// Besides the certificate, the handler sets FreeOnFinish to say whether the receiver should
	/// free it afterwards.
	/// </summary>
	public delegate void TSBDCServerCertificateNeededEvent(object Sender, object CertID, ref TElX509Certificate Certificate, ref bool FreeOnFinish);

	public delegate void TSBDCServerCertificateValidateEvent(object Sender, TElX509Certificate Certificate, TElMemoryCertStorage OtherCertificates, ref bool Valid);

	public delegate void TSBDCServerSignatureHandlerNeededEvent(object Sender, string SigType, TElStringList Params, ref TElDCServerRequestSignatureHandler Handler);

	public delegate void TSBDCRemoteSignEvent(object Sender, byte[] Hash, ref byte[] SignedHash);
}

namespace SBJNLP
{
	public enum TSBJNLPSecurityValue
	{
		jsvSandbox,
		jsvAllPermissions,
		/// <summary>
		/// These two names are aliases with the same underlying value as jsvSandbox, so they
		/// compare equal to it.
		/// </summary>
		sevNone = jsvSandbox,
		ssvUnknown = jsvSandbox
	}

	public static class __Global
	{
		public const int ERROR_FACILITY_JLNP = 225280;
		/// <summary>
		/// This code is the facility value plus one.
		/// </summary>
		public const int SB_JLNP_ERROR_NODE_NOT_FOUND = 225281;
		public const string SNodeNotFound = "<jnlp> node not found";
	}
}
