namespace SBXMLParser
{
	/// <summary>
	/// Node types as TElXMLDOMNode.NodeType reports them.
	/// </summary>
	public enum XmlNodeType
	{
		XML_ENTITY_REFERENCE_NODE = 5,
		XML_ENTITY_NODE = 6,
		XML_PROCESSING_INSTRUCTION_NODE = 7,
		XML_NOTATION_NODE = 12
	}
}
