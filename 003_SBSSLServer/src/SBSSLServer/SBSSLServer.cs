using System.Security.Cryptography.X509Certificates;
using SBConstants;
using SBTypes;
using SBPEM;
using SBX509;
using SBUtils;
using SBSymmetricCrypto;
using SBSessionPool;
using SBHMAC;
using System.Security.Cryptography;
using SBCustomCertStorage;
using SBMessages;
using SBRSA;
using SBDSA;
using SBRandom;
using SBRC4;
using SBSRP;
using SBSSLCommon;
using System.Collections.Generic;

namespace SBSSLServer
{
	/// <summary>
	///  Specifies the SSL authentication confidence level.
	/// </summary>
	public enum TSBAuthenticationLevel
	{
		/// <summary>
		///  Request client certificate if possible, but don't
		///  enforce.
		/// </summary>
		alRequestCert,
		/// <summary>
		///  Request client certificate, fail if it's not provided.
		/// </summary>
		alRequireCert
	}

	/// <summary>
	///  Procedure type for <see cref="OnCertificateURLs">OnCertificateURLs</see> event handler.
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="URLs">SSL extension containing the list of URLs</param>
	/// <param name="Certificates">List of certificates in memory storage.</param>
	public delegate void TSBCertificateURLsEvent(object Sender, TElClientCertURLsSSLExtension URLs, TElMemoryCertStorage Certificates);

	/// <summary>
	///  This type is used to determine whether the client or the 
	///  server end of the connection is described.
	/// </summary>
	public enum TSBEndPoint
	{
		/// <summary>
		///  Specifies the client of an SSL connection.
		/// </summary>
		epClient,
		/// <summary>
		///  Specifies the server of an SSL connection.
		/// </summary>
		epServer
	}

	/// <summary>
	///  Procedure type for <see cref="OnServerKeyNeeded">OnServerKeyNeeded</see> event handler
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="Identity">PSK identity.</param>
	/// <param name="Key">PSK secret key.</param>
	public delegate void TSBServerKeyNeededEvent(object Sender, string Identity, ref byte[] Key);

	/// <summary>
	///  Procedure type for <see cref="OnSessionCreated">OnSessionCreated</see> event handler.
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="SessionID">Session identifier.</param>
	/// <param name="SessionInfo">Session information.</param>
	/// <param name="FreeOnRelease">Session needed to be freed.</param>
 	public delegate void TSBServerSessionCreatedEvent(object Sender, byte[] SessionID, ref object SessionInfo, ref bool FreeOnRelease);

	/// <summary>
	///  Procedure type for <see cref="OnSessionReused">OnSessionReused</see> event handler
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="SessionID">Session identifier.</param>
	/// <param name="SessionInfo">Session information.</param>
	public delegate void TSBServerSessionReusedEvent(object Sender, byte[] SessionID, object SessionInfo);

	/// <summary>
	///  Procedure type for <see cref="OnSrpDbNeeded">OnSrpDbNeeded</see> event handler.
	/// </summary>
	/// <param name="Sender">Sender object.</param>
	/// <param name="UserName">SRP user name.</param>
	/// <param name="N">SRP N parameter.</param>
	/// <param name="G">SRP G parameter.</param>
	/// <param name="S">SRP salt value.</param>
	/// <param name="V">SRP verifier value.</param>
	/// <returns>True if user name entry was found, false otherwise.</returns>
	public delegate bool TSBServerSrpDbNeededEvent(object Sender, string UserName, ref byte[] N, ref byte[] G, ref byte[] S, ref byte[] V);

	/// <summary>
	///  This type determines the state of a server component.
	/// </summary>
	public enum TSBServerState
	{
		/// <summary>
		///  Server does not process any SSL negotiation yet.
		/// </summary>
		ssBeforeNegotiation,
		/// <summary>
		///  Client Hello has been received by server.
		/// </summary>
		ssClientHelloReceived,
		/// <summary>
		///  Server Hello has been sent by server.
		/// </summary>
		ssServerHelloSent,
		/// <summary>
		///  The server's certificate has been sent by server.
		/// </summary>
		ssServerCertificateSent,
		/// <summary>
		///  The server's key exchange message has been sent by server.
		/// </summary>
		ssServerKeyExchangeSent,
		/// <summary>
		///  Server Hello Done message has been sent by server.
		/// </summary>
		ssServerHelloDoneSent,
		/// <summary>
		///  Client Key Exchange message has been received by server.
		/// </summary>
		ssClientKeyExchangeReceived,
		/// <summary>
		///  Client Change Cipher Spec message has been received by server.
		/// </summary>
		ssClientChangeCipherSpecReceived,
		/// <summary>
		///  Client Finished message has been received by server.
		/// </summary>
		ssClientFinishedReceived,
		/// <summary>
		///  The application data can be sent.
		/// </summary>
		ssApplicationDataTransfer,
		/// <summary>
		///  Client Master Key message has been received by server (SSL 2.0).
		/// </summary>
		ssClientMasterKeyReceived,
		ssServerFinishedReceived
	}
}
