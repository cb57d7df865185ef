namespace SBXMLAdESIntf
{
	public partial class TElXAdESSigner
	{
		private short FSignedPropertiesReferenceDigestMethod = 1;

		/// <summary>The digest of the SignedInfo reference to SignedProperties; SHA-1 unless set.</summary>
		public short SignedPropertiesReferenceDigestMethod { get { return FSignedPropertiesReferenceDigestMethod; } set { FSignedPropertiesReferenceDigestMethod = value; } }

		/// <summary>Generate for the given form (XAdES_BES, XAdES_EPES, ...).</summary>
		public void Generate(short XAdESForm)
		{
			SetXAdESForm(XAdESForm);
			Generate();
		}
	}
}
