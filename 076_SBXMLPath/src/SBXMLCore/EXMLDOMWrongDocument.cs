using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised when a node is used with a document other than the one that created it.
	/// </summary>
	public class EXMLDOMWrongDocument : SBXMLDefs.EElXMLError
	{
		public EXMLDOMWrongDocument(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMWrongDocument(string AMessage) : base(AMessage)
		{
		}
	}
}
