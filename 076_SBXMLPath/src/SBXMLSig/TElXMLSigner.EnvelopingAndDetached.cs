namespace SBXMLSig
{
	public partial class TElXMLSigner
	{
		private string FEnvelopingObjectID;

		/// <summary>Id of the Object element that wraps the signed node in an enveloping signature (type 2).</summary>
		public string EnvelopingObjectID { get { return FEnvelopingObjectID; } set { FEnvelopingObjectID = value; } }

		/// <summary>A detached signature saved as a document of its own; the caller frees it.</summary>
		public SBXMLCore.TElXMLDOMDocument SaveDetached()
		{
			SBXMLCore.TElXMLDOMDocument Doc = new SBXMLCore.TElXMLDOMDocument();
			SBXMLCore.TElXMLDOMNode Node = Doc;
			Save(ref Node);
			return Doc;
		}
	}
}
