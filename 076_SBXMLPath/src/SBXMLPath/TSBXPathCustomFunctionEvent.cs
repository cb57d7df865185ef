namespace SBXMLPath
{
	/// <summary>
	/// Called for a function the XPath engine doesn't know; the handler puts the resulting nodes in
	/// List.
	/// </summary>
	public delegate void TSBXPathCustomFunctionEvent(object Sender, string FunctionName, ref System.Collections.ArrayList List);
}
