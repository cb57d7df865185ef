namespace SBAlgorithmIdentifier
{
	/// <summary>The identifier of an RSA key or RSA scheme (rsaEncryption unless set otherwise).</summary>
	public class TElRSAAlgorithmIdentifier : TElAlgorithmIdentifier
	{
		public TElRSAAlgorithmIdentifier() : base()
		{
			AlgorithmOID = SBConstants.__Global.SB_OID_RSAENCRYPTION;
		}
	}
}
