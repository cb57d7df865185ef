namespace SBCMS
{
	public partial class __Global
	{
		/// <summary>
		/// The unsigned attribute that ties a signature started asynchronously to the answer that
		/// completes it (a nonce); entry 4 of the DC arc of SBDCPKIConstants.
		/// </summary>
		public static readonly byte[] SB_OID_MIVAZO_PKI_CMS_ASYNCID = SBUtils.__Global.StringToBinary("6983D8EAD9A3CCB6E2A0A9ADC3828181E09EA04204");
	}
}
