namespace SBPublicKeyCrypto
{
	public partial class TElSRPKeyMaterial
	{
		/// <summary>
		/// The values a client receives from an SRP server (RFC 5054 2.5.3): N, g, the salt and
		/// the server's public value B.
		/// </summary>
		public void LoadPublicValues(byte[] N, byte[] G, byte[] Salt, byte[] B)
		{
			SBSRP.__Global.LInitBytes(FSRPContext.N, N);
			SBSRP.__Global.LInitBytes(FSRPContext.G, G);
			SBSRP.__Global.LInitBytes(FSRPContext.Salt, Salt);
			SBSRP.__Global.LInitBytes(FSRPContext.B, B);
		}
	}
}
