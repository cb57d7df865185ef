namespace SBTSPClient {
	/// <summary>
	/// Reset, as the PAdES handler empties the document timestamp it keeps between loads; the
	/// token read by a verifier past its own licence check.
	/// </summary>
	public partial class TElClientTSPInfo
	{
		bool FChecked;

		/// <summary>ParseCMS for a reader past its own licence check: the token loads with the checked Verify.</summary>
		internal int ParseCMSChecked(byte[] CMSData)
		{
			FChecked = true;
			try
			{
				return ParseCMS(CMSData, false);
			}
			finally
			{
				FChecked = false;
			}
		}

		/// <summary>Forgets the token read last: no time, serial, accuracy, nonce or authority.</summary>
		public void Reset()
		{
			FNonce = SBUtils.__Global.EmptyArray();
			FTime = default(System.DateTime);
			FSerialNumber = SBUtils.__Global.EmptyArray();
			FAccuracySet = false;
			FAccuracySec = 0;
			FAccuracyMilli = 0;
			FAccuracyMicro = 0;
			FTSANameSet = false;
			FMessageImprint = SBUtils.__Global.EmptyArray();
			FResponseNonce = SBUtils.__Global.EmptyArray();
			FCMS = SBUtils.__Global.EmptyArray();
		}
	}
}
