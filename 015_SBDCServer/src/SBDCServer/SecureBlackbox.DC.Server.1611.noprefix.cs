/*
 * Holds the message texts the DC server code raises or returns, such as the unsupported state and
 * request type errors used by the standard server. Unit derives from __Global, so the constants
 * can also be reached through it. SUnsupportedSignatureFormat takes one format argument in place
 * of {0}.
 */
using System;

namespace SBDCServer
{
	public class __Global
	{

		internal const String SUnsupportedStateType = "Unsupported state type";
		internal const String SUnsupportedRequestType = "Unsupported request type";
		internal const String SUnsupportedHashAlgorithm = "Unsupported hash algorithm";
		internal const String SOriginatorCertificateNotFound = "Originator's certificate not found";
		internal const String SInvalidSignature = "Invalid originator's signature";
		internal const String SOriginatorCertificateValidationFailed = "Originator's certificate is not valid";
		internal const String SUnsupportedSignatureForm = "Unsupported signature form";
		internal const String SRequestUnsigned = "Unsigned request received";
		internal const String SBadSignatureTarget = "Bad signature target";
		internal const String SUnsupportedSignatureFormat = "Unsupported signature format ({0})";
	}
	
	public class Unit : __Global
	{
	}
}
