namespace SBPDF
{
	/// <summary>
	/// Kinds of a signature as kept in TElPDFSignature.SignatureType (the stDocument, stMDP,
	/// stUsageRights and stObject values of the unit): an approval signature or a certification
	/// (DocMDP) signature; pst* are the same values under their other names.
	/// </summary>
	public sealed class TSBPDFSignatureType
	{
		public const int spApprovalSignature = 1;
		public const int spDocMDP = 2;
		public const int spUsageRights = 3;
		public const int spObject = 4;
		public const int pstApproval = spApprovalSignature;
		public const int pstCertified = spDocMDP;
	}
}
