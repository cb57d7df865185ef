namespace SBCMS
{
	/// <summary>
	/// The token's encoding, as the PAdES handler reads it into its timestamp list.
	/// </summary>
	public partial class TElCMSTimestamp
	{
		public byte[] CMS
		{
			get { return FCMS; }
		}
	}
}
