/*
 * Holds the error message texts of the SSH public-key client: unsupported version, bad packet,
 * tunnel failure, closed connection, invalid key, busy component and version-limited features. It
 * has no logic or state.
 */
using System;
using SBUtils;
using SBConstants;
using SBX509;
using SBHashFunction;

namespace SBSSHPubKeyClient
{
	public static class __Global
	{
		#region Const

		internal const string SErrorUnsupportedVersion = "Unsupported Protocol Version";

		internal const string SErrorInvalidPacket = "Invalid Packet";

		internal const string SErrorTunnelError = "Tunnel Error";

		internal const string SErrorConnectionClosed = "Connection closed by lower level protocol";

		internal const string SInvalidPublicKey = "Invalid public key";

		internal const string SComponentBusy = "Component is busy";

		internal const string SUnsupportedByVersion = "Unsupported by protocol version";

		#endregion

	}
}
