namespace SBSSHServer
{
	/// <summary>
	/// Less common settings of the server, and the status an open-channel handler may set for a
	/// refusal (the reason code and text sent to the client).
	/// </summary>
	public class TElSSHServerAdditionalSettings
	{
		protected internal int FOperationStatusCode;
		protected internal string FOperationStatusString = "";

		/// <summary>An RSA host key signs with the key exchange's hash rather than SHA-1.</summary>
		public bool UseKexHashAlgorithmForInnerHash { get; set; }
		public int OperationStatusCode { get => FOperationStatusCode; set => FOperationStatusCode = value; }
		public string OperationStatusString { get => FOperationStatusString; set => FOperationStatusString = value; }
	}
}
