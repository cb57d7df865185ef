namespace SBPublicKeyCrypto
{
	public partial class TElECKeyMaterial
	{
		/// <summary>
		/// Sets the public point (X, Y) on the curve already chosen.
		/// </summary>
		public void ImportPublicKey(byte[] X, int XIndex, int XSize, byte[] Y, int YIndex, int YSize)
		{
			QX = SBUtils.__Global.CloneBuffer(X, XIndex, XSize);
			QY = SBUtils.__Global.CloneBuffer(Y, YIndex, YSize);
		}
	}
}
