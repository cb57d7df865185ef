using System;

namespace SBXMLCore
{
	/// <summary>
	/// Raised when an attribute that belongs to one element is added to another.
	/// </summary>
	public class EXMLDOMInUseAttribute : SBXMLDefs.EElXMLError
	{
		public EXMLDOMInUseAttribute(int AErrorCode, string AMessage) : base(AErrorCode, AMessage)
		{
		}

		public EXMLDOMInUseAttribute(string AMessage) : base(AMessage)
		{
		}
	}
}
