using System;
using SBUtils;
using SBConstants;
using SBTypes;
using SBSSLCommon;

namespace SBDTLSServer
{
	/// <summary>
	///  Procedure type for <see cref="TElDTLSServer.OnSend">OnSend</see> event handler.
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="Buffer">Buffer to send.</param>
	/// <param name="ClientID">Client identifier.</param>
	public delegate void TSBDTLSSendEvent(object Sender, byte[] Buffer, byte[] ClientID);

	/// <summary>
	///  Procedure type for <see cref="TElDTLSServer.OnServerCreated">OnServerCreated</see> event handler.
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="Server">Server object instance.</param>
	/// <param name="ClientID">Client identifier.</param>
	public delegate void TSBDTLSServerCreatedEvent(object Sender, TElDTLSServer Server, byte[] ClientID);
	public static class __Global
	{
		/// <summary>
		/// Salt expiration period, read as milliseconds: 300000 ms is five minutes.
		/// </summary>
		internal const int DTLS_COOKIE_SALT_EXPIRATION_PERIOD = 300000;
		/// <summary>
		/// Record content type 22 marks a handshake record; handshake type 1 is ClientHello and 3
		/// is HelloVerifyRequest.
		/// </summary>
		internal const int SSL3_CT_HANDSHAKE = 22;
		internal const int SSL3_HT_CLIENT_HELLO = 1;
		internal const int SSL3_HT_HELLO_VERIFY_REQUEST = 3;
		/// <summary>
		/// A DTLS version pair of 254/255 is the expected form; 1/0 is accepted as a second form
		/// matching the OPENSSL name.
		/// </summary>
		internal const int DTLS_VERSION_HIGH_GOOD = 254;
		internal const int DTLS_VERSION_LOW_GOOD = 255;
		internal const int DTLS_VERSION_HIGH_OPENSSL = 1;
		internal const int DTLS_VERSION_LOW_OPENSSL = 0;
	}
}
