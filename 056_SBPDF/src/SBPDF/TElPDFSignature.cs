namespace SBPDF {
	/// <summary>
	/// Raised before a signature is applied, with the signature object being processed.
	/// </summary>
	public delegate void TSBPDFBeforeSignEvent(System.Object Sender, TElPDFSignature Signature);
}
