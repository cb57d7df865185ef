namespace SBX509
{
	public partial class TElX509Certificate
	{
		/// <summary>
		/// Reads a certificate in whichever form the buffer holds: PEM, DER (or its base64) or
		/// PFX. Returns 0, or the error of the PEM or PFX reader.
		/// </summary>
		public int LoadFromBufferAuto(byte[] Buffer, int StartIndex, int Count, string Password)
		{
			if (SBStrUtils.__Global.StringIndexOf(SBUtils.__Global.StringOfBytes(Buffer, StartIndex, System.Math.Min(Count, 64)), "-----BEGIN") >= 0)
				return LoadFromBufferPEM(Buffer, StartIndex, Count, Password);
			try
			{
				LoadFromBuffer(Buffer, StartIndex, Count);
				return 0;
			}
			catch (SBX509Ext.EElCertificateException)
			{
				return LoadFromBufferPFX(SBUtils.__Global.CloneArray(Buffer, StartIndex, Count), Password);
			}
		}
	}
}
