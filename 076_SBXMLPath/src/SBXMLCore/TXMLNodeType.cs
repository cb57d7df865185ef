namespace SBXMLCore
{
	/// <summary>
	/// Node type numbers as TElXMLDOMNode.NodeType reports them, under every name the units use for
	/// them; the other node type classes take their names from here.
	/// </summary>
	public class TXMLNodeType
	{
		public const int ntElement = 1;
		public const int ntText = 3;
		public const int ntCDATASection = 4;
		public const int ntEntityReference = 5;
		public const int ntComment = 8;
		public const int ntXPathCompoundText = 65539;
		public const int ntElementNode = ntElement;
		public const int __ntElement = ntElement;
		public const int Element = ntElement;
		public const int ELEMENT_NODE = ntElement;
		public const int TEXT_NODE = ntText;
		public const int COMMENT_NODE = ntComment;
		public const int xntElement = ntElement;
		public const int xnElement = ntElement;
		public const int xnCharData = ntText;
		public const int xnComment = ntComment;
	}
}
