using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised for an offset outside character data.
	/// </summary>
	public class EXMLDOMIndexSize : SBXMLDefs.EElXMLError
	{
		public EXMLDOMIndexSize(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMIndexSize(string AMessage) : base(AMessage)
		{
		}
	}
}
