/*
 * Declares TSBFTPSSecurityOptions as an internal static class that stores one process-wide integer
 * field.
 */
using SBUtils;
using SBConstants;
using SBSocket;
using SBX509;
using SBSSLCommon;
using SBCustomCertStorage;
using SBRandom;
using SBCryptoProv;
using SBThreading;
using SBSHA2;
using SBFTPSServer;
using SBSSLServer;
using SBHTTPSClient;
using SBASN1Tree;
using SBPKCS7;
using SBEncoding;
using SBPKCS7Utils;
using SBPKCS12;
using SBOCSPClient;
using SBASN1;
using SBCRLStorage;
using SBSSHCommon;
using SBRSA;
using SBDSA;
using SBXMLUtils;
using SBXMLDefs;
using SBRC4;
using SBHMAC;
using SBHashFunction;
using SBSharedResource;
using SBEncoding;
using SBASN1Tree;
using SBConstants;
using SBDSA;
using SBHMAC;
using SBHashFunction;
using SBSSHCommon;
using SBRC4;
using SBSHA2;
using SBDSA;
using SBRSA;

namespace SBFTPSServer
{
    #pragma warning disable 0649

    internal static class TSBFTPSSecurityOptions
    {
    	/// <summary>
    	/// Shared by all code that reads it; unassigned in this file, so it stays 0 until set, and
    	/// the disabled warning 0649 keeps that from being reported.
    	/// </summary>
    	public static int Value;
    }

    #pragma warning restore 0649
}
