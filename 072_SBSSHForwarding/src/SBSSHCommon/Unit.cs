/*
 * Declares the protocol-version constants and the resource keys for this unit's error and
 * disconnect messages, all as compile-time constants on the partial class Unit. Each key is the
 * unit name, a colon and the key name, and is marked with TResourceKeyStringAttribute. The
 * utilities unit shows how such keys are used: a key and a type are passed to
 * SecureBlackbox.System.Unit.GetResourceString, and the resulting text goes into an
 * EElSSHException. No state is held and no call order applies.
 */
using SecureBlackbox.System;
using SBMath;
using SBUtils;
using SBSHA;
using SBMD;
using SBSSHTerm;
using SBSharedResource;
using SBSSHConstants;
using SBZlib;
using SBSSHUtils;
using SBStringList;
using SBSSHMath;

namespace SBSSHCommon
{
	public partial class Unit
	{
		/// <summary>
		/// Protocol version selectors, typed short; the two wire formats differ, as the separate
		/// SSH1 and SSH2 integer readers in the utilities unit show.
		/// </summary>
		public const short sbSSH1 = 1;
		public const short sbSSH2 = 2;
		/// <summary>
		/// Each key's prefix names its unit, so SInvalidSize here is a different key from the
		/// SInvalidSize declared in SBSSHUtils, which is the one that unit's readers look up.
		/// </summary>
		[TResourceKeyStringAttribute]
		public const string SInvalidTunnelType = "SBSSHCommon:SInvalidTunnelType";
		[TResourceKeyStringAttribute]
		public const string SInvalidSize = "SBSSHCommon:SInvalidSize";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidPacketSize = "SBSSHCommon:SDisconnectInvalidPacketSize";
		[TResourceKeyStringAttribute]
		public const string SDisconnectConnectionClosed = "SBSSHCommon:SDisconnectConnectionClosed";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidPacket = "SBSSHCommon:SDisconnectInvalidPacket";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidCRC = "SBSSHCommon:SDisconnectInvalidCRC";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidPacketType = "SBSSHCommon:SDisconnectInvalidPacketType";
		[TResourceKeyStringAttribute]
		public const string SDisconnectUnsupportedCipher = "SBSSHCommon:SDisconnectUnsupportedCipher";
		[TResourceKeyStringAttribute]
		public const string SDisconnectUnsupportedAuthType = "SBSSHCommon:SDisconnectUnsupportedAuthType";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidRSAChallenge = "SBSSHCommon:SDisconnectInvalidRSAChallenge";
		[TResourceKeyStringAttribute]
		public const string SDisconnectAuthenticationFailed = "SBSSHCommon:SDisconnectAuthenticationFailed";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInternalError = "SBSSHCommon:SDisconnectInternalError";
		[TResourceKeyStringAttribute]
		public const string SDisconnectHostKeyNotVerifiable = "SBSSHCommon:SDisconnectHostKeyNotVerifiable";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidMAC = "SBSSHCommon:SDisconnectInvalidMAC";
		[TResourceKeyStringAttribute]
		public const string SDisconnectKeyExchangeFailed = "SBSSHCommon:SDisconnectKeyExchangeFailed";
		[TResourceKeyStringAttribute]
		public const string SDisconnectNoMoreAuthMethodsAvailable = "SBSSHCommon:SDisconnectNoMoreAuthMethodsAvailable";
		[TResourceKeyStringAttribute]
		public const string SDisconnectInvalidChannelID = "SBSSHCommon:SDisconnectInvalidChannelID";
		[TResourceKeyStringAttribute]
		public const string SDisconnectBadService = "SBSSHCommon:SDisconnectBadService";
		[TResourceKeyStringAttribute]
		public const string SInternalUsedException = "SBSSHCommon:SInternalUsedException";
		[TResourceKeyStringAttribute]
		public const string SForbidden = "SBSSHCommon:SForbidden";
		[TResourceKeyStringAttribute]
		public const string SCertAlgDoesNotMatchSSH = "SBSSHCommon:SCertAlgDoesNotMatchSSH";
		public static void SBSSHCommon()
		{
		}
	}
}
