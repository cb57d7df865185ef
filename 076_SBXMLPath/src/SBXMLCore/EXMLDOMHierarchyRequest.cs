using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised when a node would be put where the tree doesn't allow it, or isn't a child of the node asked.
	/// </summary>
	public class EXMLDOMHierarchyRequest : SBXMLDefs.EElXMLError
	{
		public EXMLDOMHierarchyRequest(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMHierarchyRequest(string AMessage) : base(AMessage)
		{
		}
	}
}
