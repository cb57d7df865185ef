/*
 * Declares the close descriptions and the enumerations naming each part of a cipher suite:
 * signature, digest, symmetric encryption and key exchange algorithms.
 */
namespace SBSSLServer
{
		#region Consts
		 // * Close descriptions
	public enum TSBCloseDescription {
		cdError = 0,
		cdClose = 1
	}
		#endregion

		#region Types
		// Digital signature algorithms
	public enum TSBSignatureAlgorithm { 
		/// <summary>
		/// The NULL member of each algorithm enum is 0, so a field of these types that has not been
		/// assigned reads as NULL.
		/// </summary>
		saNULL = 0,
		saRSA = 1,
		saDSS = 2,
		saECDSA = 3 }
	
		// Digest algorithms
	public enum TSBDigestAlgorithm { 
		daNULL = 0,
		daMD5 = 1,
		daSHA = 2,
		daSHA256 = 3,
		daSHA384 = 4,
		daSHA512 = 5 }
	
		// Symmetric encryption algorithms
	public enum TSBEncryptAlgorithm { 
		eaNULL = 0,
		eaRC4 = 1,
		eaRC2 = 2,
		eaDES = 3,
		ea3DES = 4,
		eaIDEA = 5,
		eaAES128 = 6,
		eaAES256 = 7,
		eaCamellia128 = 8,
		eaCamellia256 = 9,
		eaSEED = 10,
		eaAES128GCM = 11,
		eaAES256GCM = 12 }
	
		// Key exchange algorithms
	public enum TSBKeyExchangeAlgorithm { 
		kaNULL = 0,
		kaRSA = 1,
		kaDH = 2,
		kaDHE = 3,
		kaDHanon = 4,
		kaPSK = 5,
		kaDHEPSK = 6,
		kaRSAPSK = 7,
		kaSRP = 8,
		kaECDH_ECDSA = 9,
		kaECDHE_ECDSA = 10,
		kaECDH_RSA = 11,
		kaECDHE_RSA = 12,
		kaECDH_anon = 13 }
		#endregion
}
