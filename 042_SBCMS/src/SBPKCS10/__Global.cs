namespace SBPKCS10
{
	/// <summary>
	/// Contains PKCS#10 format and option constants
	/// </summary>
    public class __Global
    {
		/// <summary>
		/// No serialization format defined
		/// </summary>
        public const int crfUnknown = 0x0;

		/// <summary>
		/// Certificate request in DER format
		/// </summary>
        public const int crfDER = 0x1;

		/// <summary>
		/// Certificate request in PEM format
		/// </summary>
        public const int crfPEM = 0x2;


		/// <summary>
		/// Generate subject key identifier
		/// </summary>
        public const short croGenerateKeyIdentifier = 0x1;

		/// <summary>
		/// Use the Microsoft extension identifier
		/// </summary>
        public const short croUseMSExtensionIdentifier = 0x2;

		/// <summary>
		/// Adjust tag types according to attribute contents
		/// </summary>
        public const short croAutoAdjustTagTypes = 0x4;

        internal const string SExceptionInvalidFormat = "Invalid PKCS10 data";
        internal const string SExceptionInvalidAlgorithm = "Invalid public key algorithm";
        internal const string SExceptionInvalidPEMData = "Invalid PEM data";
        internal const string SExceptionPrivateKeyNotAvailable = "Private key is not available";

    }
}
