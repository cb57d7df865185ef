/*
 * Holds one static object field, _InitLock, which has no initializer and so is null until
 * assigned, before any use as a lock.
 */
using System;
using SBHashFunction;
using SBConstants;
using SBUtils;
using SBStrUtils;
using SBRandom;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBCustomCertStorage;
using SBX509;
using SBTSPCommon;
using SBASN1Tree;
using SBASN1;
using SBSHA2;
using SBPublicKeyCrypto;
using SBHID;


namespace SBHID
{
	#region declare internal class TSBHIDDeviceObject
	internal static class TSBHIDDeviceObject
	{
		public static object _InitLock;
	}
	#endregion
}
