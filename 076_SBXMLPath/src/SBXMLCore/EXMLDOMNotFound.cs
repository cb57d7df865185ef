using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised when a named item isn't in the map.
	/// </summary>
	public class EXMLDOMNotFound : SBXMLDefs.EElXMLError
	{
		public EXMLDOMNotFound(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMNotFound(string AMessage) : base(AMessage)
		{
		}
	}
}
