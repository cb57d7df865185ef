namespace SBX509
{
	/// <summary>
	/// The serial number comparison that the PDF recipient groups use.
	/// </summary>
	public partial class __Global
	{
		/// <summary>
		/// True when Serial is the certificate's serial number; leading zero bytes (the sign octet
		/// of a DER INTEGER) are not significant.
		/// </summary>
		public static bool SerialNumberCorresponds(TElX509Certificate Cert, byte[] Serial)
		{
			return SBUtils.__Global.CompareMem(SBUtils.__Global.TrimLeadingZeros(Cert.SerialNumber), SBUtils.__Global.TrimLeadingZeros(Serial));
		}
	}
}
