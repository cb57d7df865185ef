using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised when a node is asked for an operation its type doesn't support.
	/// </summary>
	public class EXMLDOMNotSupported : SBXMLDefs.EElXMLError
	{
		public EXMLDOMNotSupported(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMNotSupported(string AMessage) : base(AMessage)
		{
		}
	}
}
