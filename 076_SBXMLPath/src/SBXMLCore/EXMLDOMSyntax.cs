using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised for markup that is not well-formed XML and for invalid names.
	/// </summary>
	public class EXMLDOMSyntax : SBXMLDefs.EElXMLError
	{
		public EXMLDOMSyntax(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMSyntax(string AMessage) : base(AMessage)
		{
		}
	}
}
