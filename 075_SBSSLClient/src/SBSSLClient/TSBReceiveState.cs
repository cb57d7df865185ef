namespace SBSSLCommon
{
	// Describes possible receive states of a communication object.
	public enum TSBReceiveState
	{
		/// <summary>
		/// Starts at 0, so the following members implicitly become 1 and 2.
		/// </summary>
		rsRecordHeaderWanted = 0,
		rsRecordWanted,
		rsOneByteWanted
	}
}
