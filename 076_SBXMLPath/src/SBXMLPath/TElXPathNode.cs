/*
 * Evaluates a parsed XPath expression tree against an XML DOM, with TElXPathNode as the shared
 * base of every tree node. The static helpers scan query text for names, quoted literals and
 * whitespace while nodes are parsed. The axis_* methods append DOM nodes to a list the caller
 * supplies, and the *_func methods carry out the core XPath functions and the conversions between
 * TElNumber, TElString, TElBoolean and node lists. Evaluation dispatches on m_iNodeType: GetResult
 * picks one of four result kinds, and GetResultList, GetResultNumber, GetResultBoolean and
 * GetResultString either call the concrete subclass or go through GetResult and convert. Compound
 * text nodes built while filtering text are held in FOwnedObjects until Destroy frees them.
 */
using System.Text;
using System.Collections.Generic;
using SBUtils;
using SBXMLCore;

namespace SBXMLPath
{
	public class TElXPathNode : TSBDisposableBase
	{
		/// <summary>
		/// Kinds stored in m_iNodeType. They choose which subclass the dispatch methods cast to.
		/// The constructor's value 1 is not among them, so a node left at 1 falls to the default
		/// branch of each dispatch method.
		/// </summary>
		private const int NODE_UNION_EXPR = 2;
		private const int NODE_PATH_EXPR = 3;
		private const int NODE_FILTER_EXPR = 4;
		private const int NODE_ABSOLUTE_LOCATION_PATH = 5;
		private const int NODE_RELATIVE_LOCATION_PATH = 6;
		private const int NODE_PREDICATE = 8;
		private const int NODE_OR_EXPR = 9;
		private const int NODE_AND_EXPR = 10;
		private const int NODE_EQUALITY_EXPR = 11;
		private const int NODE_RELATIONAL_EXPR = 12;
		private const int NODE_ADDITIVE_EXPR = 13;
		private const int NODE_MULTIPLICATIVE_EXPR = 14;
		private const int NODE_UNARY_EXPR = 15;
		private const int NODE_VARIABLE_REFERENCE = 17;
		private const int NODE_LITERAL = 18;
		private const int NODE_NUMBER = 19;
		private const int NODE_FUNCTION_CALL = 20;

		/// <summary>
		/// Codes that GetResult writes to iType to say which of its four out parameters holds the
		/// value. GetResult first sets iType to -1, meaning no result.
		/// </summary>
		private const int RESULT_ARRAYLIST = 0;
		private const int RESULT_BOOLEAN = 1;
		private const int RESULT_NUMBER = 2;
		private const int RESULT_STRING = 3;

		/// <summary>
		/// These are compared with TElXMLDOMNode.NodeType. ELNT_ESCAPE_TEXT is kept apart from the
		/// other text kinds in ProcessTextType.
		/// </summary>
		private const int ELNT_ATTRIBUTE = 2;
		private const int ELNT_TEXT = 3;
		private const int ELNT_CDATA_SECTION = 4;
		private const int ELNT_WHITESPACE = 5;
		private const int ELNT_ESCAPE_TEXT = 65539;

		/// <summary>
		/// Owning query object, passed to the constructor and set to null in Destroy.
		/// </summary>
		protected internal TElXPath m_XPath;
		/// <summary>
		/// Selects the branch taken in each dispatch method. It is short, while the NODE_ constants
		/// are int, so the switches compare after widening.
		/// </summary>
		protected internal short m_iNodeType;
		/// <summary>
		/// Child expression nodes. Destroy frees each one with DestroyNode, so a child must not be
		/// shared between two parents.
		/// </summary>
		protected internal ArrayList m_listChilds;
		/// <summary>
		/// Objects created during evaluation that must live as long as this node, because they are
		/// handed out inside result lists. Destroy frees each one as a TElXMLDOMNode.
		/// </summary>
		protected internal ArrayList FOwnedObjects;

		/// <summary>
		/// Reads a leading NCName. The first character must be a letter or '_', and the rest may
		/// also be digits, '.', '-', '_', combining or extender characters. For "ns:item" it
		/// returns "ns" and sets the tail to ":item". Leading whitespace is not skipped. On empty
		/// input the tail is left untouched. When the first character is invalid the result is ""
		/// and the tail is the whole query.
		/// </summary>
		protected internal static string GetNCName(string sQuery, ref string sQueryTail)
		{
			int i;
			string Result = "";

			if (__Global.ElLength(sQuery) == 0)
			{
				return Result;
			}
			if (IsLetter(sQuery[0]) || (sQuery[0] == '_'))
			{
				Result += new string(sQuery[0], 1);
			}
			else
			{
				sQueryTail = sQuery;
				return Result;
			}
			// The scan stops at the first character that cannot continue a name, so a ':' ends the
			// name and QName prefixes must be split by the caller.
			for (i = 1; i <= sQuery.Length - 1; i++)
			{
				if (IsLetter(sQuery[i]) || IsDigit(sQuery[i]) || (sQuery[i] == '.') ||
					(sQuery[i] == '-') || (sQuery[i] == '_') || IsCombiningChar(sQuery[i]) ||
					IsExtender(sQuery[i]))
				{
					Result += new string(sQuery[i], 1);
				}
				else
				{
					break;
				}
			}
			// The name is always a prefix of the input, so its length is where the tail starts.
			sQueryTail = sQuery.Substring(Result.Length);
			return Result;
		}

		/// <summary>
		/// Reads a quoted literal after leading whitespace. The literal runs to the next occurrence
		/// of the same quote, with no escape form. For "  'ab' = x" it sets sLiteral to "ab" and
		/// the tail to "= x". It returns false, with sLiteral "" and the tail unchanged, when fewer
		/// than two characters remain, the text does not start with a quote, or the quote is never
		/// closed.
		/// </summary>
		protected internal static bool GetLiteral(string sQuery, ref string sQueryTail, ref string sLiteral)
		{
			int i;
			char sBracket;
			bool Result = false;

			sQuery = CutSpaceHead(sQuery);
			sLiteral = "";
			if (sQuery.Length < 2)
			{
				return Result;
			}
			if (sQuery[0] == '\'')
			{
				sBracket = '\'';
			}
			else if (sQuery[0] == '"')
			{
				sBracket = '"';
			}
			else
			{
				// A zero character marks "not a literal" and skips the scan below.
				sBracket = (char)0;
			}
			if (sBracket != 0)
			{
				for (i = 1; i <= sQuery.Length - 1; i++)
				{
					if (sQuery[i] == sBracket)
					{
						sLiteral = sQuery.Substring(1, i - 1);
						// The +2 steps over both quote characters. Whitespace after the literal is
						// also dropped, so the caller sees the next token at index 0.
						sQueryTail = CutSpaceHead(sQuery.Substring(sLiteral.Length + 2));
						Result = true;
						break;
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Drops leading XML blank characters (as judged by isXMLblank). An all-blank or empty
		/// string gives "".
		/// </summary>
		protected internal static string CutSpaceHead(string sQuery)
		{
			int i;
			string Result;

			if (__Global.ElLength(sQuery) == 0)
			{
				Result = "";
				return Result;
			}
			for (i = 0; i <= sQuery.Length - 1; i++)
			{
				if (!IsWhitespaceChar(sQuery[i]))
				{
					Result = sQuery.Substring(i);
					return Result;
				}
			}
			return "";
		}

		/// <summary>
		/// Mirror of CutSpaceHead for the end of the string. An all-blank or empty string gives "".
		/// </summary>
		protected internal static string CutSpaceTail(string sQuery)
		{
			int i;
			string Result;

			if (__Global.ElLength(sQuery) == 0)
			{
				Result = "";
				return Result;
			}
			for (i = sQuery.Length - 1; i >= 0; i--)
			{
				if (!IsWhitespaceChar(sQuery[i]))
				{
					Result = sQuery.Substring(0, i+1);
					return Result;
				}
			}
			return "";
		}

		/// <summary>
		/// True when every character is code 32. Tabs and newlines count as non-space here, and an
		/// empty string gives true.
		/// </summary>
		protected internal static bool IsSpace(string sQuery)
		{
			int i;
			bool Result = true;

			for (i = 0; i <= __Global.ElLength(sQuery) - 1; i++)
			{
				if (sQuery[i] != 32)
				{
					Result = false;
					return Result;
				}
			}
			return Result;
		}

		/// <summary>
		/// The character-class helpers below forward to the XML character tables in SBXMLCore, so
		/// names are checked with the XML name rules.
		/// </summary>
		protected internal static bool IsWhitespaceChar(char ch)
		{
			return SBXMLCore.__Global.isXMLblank(ch);
		}

		protected internal static bool IsLetter(char ch)
		{
			return IsBaseChar(ch) || IsIdeographic(ch);
		}

		protected internal static bool IsBaseChar(char ch)
		{
			return SBXMLCore.__Global.isXMLBaseChar(ch);
		}

		protected internal static bool IsIdeographic(char ch)
		{
			return SBXMLCore.__Global.isXMLIdeographic(ch);
		}

		protected internal static bool IsDigit(char ch)
		{
			return SBXMLCore.__Global.isXMLDigit(ch);
		}

		protected internal static bool IsCombiningChar(char ch)
		{
			return SBXMLCore.__Global.isXMLCombining(ch);
		}

		protected internal static bool IsExtender(char ch)
		{
			return SBXMLCore.__Global.isXMLExtender(ch);
		}

		protected internal static void Log(string sQuery, bool Res)
		{
		}

		/// <summary>
		/// Adds Node and then its descendants in document order, and does not enter any node that
		/// has its own attribute with the same prefix and local name as NSNode. Such a node
		/// redeclares the namespace, so it and its subtree are outside NSNode's scope. The owner
		/// element of NSNode is exempt from the check so that the declaring element itself is
		/// included.
		/// </summary>
		protected internal void SelectNSParentsStartFrom(TElXMLDOMNode NSNode, TElXMLDOMNode Node, ArrayList List)
		{
			int i;
			TElXPathNode CurrThis = this;

			if (Node.Attributes != null)
			{
				for (i = 0; i <= Node.Attributes.Length - 1; i++)
				{
					if ((Node.Attributes[i].Prefix == NSNode.Prefix) && (Node.Attributes[i].LocalName == NSNode.LocalName) && (((NSNode as TElXMLDOMAttr).OwnerElement) != Node))
					{
						return;
					}
				}
			}
			// Added before the recursion, so parents come before their descendants in List.
			List.Add(Node);
			TElXMLDOMNode Child = Node.FirstChild;
			while (Child != null)
			{
				CurrThis.SelectNSParentsStartFrom(NSNode, Child, List);
				Child = Child.NextSibling;
			}
		}

		/// <summary>
		/// For an attribute the ancestors begin at its owner element, which is included. For other
		/// nodes they begin at the parent, so Node itself is excluded. The result runs nearest
		/// first.
		/// </summary>
		protected internal void axis_ancestor(TElXMLDOMNode Node, ArrayList List)
		{
			TElXPathNode CurrThis = this;

			if (Node == null)
			{
				return;
			}
			if (Node.NodeType != ELNT_ATTRIBUTE)
			{
				// A node whose ParentNode is itself is treated as the top of the tree, which stops
				// the climb.
				if (Node.ParentNode != Node)
				{
					CurrThis.axis_ancestor_or_self(Node.ParentNode, List);
				}
			}
			else
			{
				CurrThis.axis_ancestor_or_self((Node as TElXMLDOMAttr).OwnerElement, List);
			}
		}

		/// <summary>
		/// Adds Node and then climbs until ParentNode is null or is the node itself. The list ends
		/// up nearest first, that is in reverse document order.
		/// </summary>
		protected internal void axis_ancestor_or_self(TElXMLDOMNode Node, ArrayList List)
		{
			TElXPathNode CurrThis = this;

			if (Node == null)
			{
				return;
			}
			List.Add(Node);
			if (Node.NodeType == ELNT_ATTRIBUTE)
			{
				CurrThis.axis_ancestor_or_self((Node as TElXMLDOMAttr).OwnerElement, List);
			}
			else
				if ((Node.ParentNode != Node) && (Node.ParentNode != null))
			{
				CurrThis.axis_ancestor_or_self(Node.ParentNode, List);
			}
		}

		/// <summary>
		/// Adds the node's attributes in attribute order, leaving out only those whose prefix is
		/// "xmlns". A null node or a node without attributes adds nothing.
		/// </summary>
		protected internal void axis_attribute(TElXMLDOMNode Node, ArrayList List)
		{
			int i;

			if ((Node != null) && (Node.Attributes != null))
			{
				for (i = 0; i <= Node.Attributes.Length - 1; i++)
				{
					if (Node.Attributes[i].Prefix != "xmlns")
					{
						List.Add(Node.Attributes[i]);
					}
				}
			}
		}

		/// <summary>
		/// Direct children only, in sibling order. Attributes are not reached through FirstChild.
		/// </summary>
		protected internal void axis_child(TElXMLDOMNode Node, ArrayList List)
		{
			if (Node == null)
			{
				return;
			}
			TElXMLDOMNode Child = Node.FirstChild;
			while (Child != null)
			{
				List.Add(Child);
				Child = Child.NextSibling;
			}
		}

		/// <summary>
		/// Every descendant in document order, leaving out Node itself. Each child is expanded with
		/// its whole subtree before the next sibling.
		/// </summary>
		protected internal void axis_descendant(TElXMLDOMNode Node, ArrayList List)
		{
			TElXPathNode CurrThis = this;
			
			if (Node == null)
			{
				return;
			}
			TElXMLDOMNode Child = Node.FirstChild;
			while (Child != null)
			{
				CurrThis.axis_descendant_or_self(Child, List);
				Child = Child.NextSibling;
			}
		}

		/// <summary>
		/// Preorder walk: Node first, then each child's subtree in turn. The axes and id_func use
		/// it to expand whole subtrees.
		/// </summary>
		protected internal void axis_descendant_or_self(TElXMLDOMNode Node, ArrayList List)
		{
			TElXPathNode CurrThis = this;

			if (Node == null)
			{
				return;
			}
			List.Add(Node);
			TElXMLDOMNode Child = Node.FirstChild;
			while (Child != null)
			{
				CurrThis.axis_descendant_or_self(Child, List);
				Child = Child.NextSibling;
			}
		}

		/// <summary>
		/// Collects the nodes after Node in document order, leaving out Node's own descendants.
		/// CurrentParents is built root-first, so CurrentParents[0] is the topmost node and the
		/// last entry is Node. Node must not be null.
		/// </summary>
		protected internal void axis_following(TElXMLDOMNode Node, ArrayList List)
		{
			int i;
			TElXMLDOMNode Child;
			TElXPathNode CurrThis = this;	
			ArrayList CurrentParents = new ArrayList();
			TElXMLDOMNode Parent = Node.ParentNode;
			// Node goes in first and each ancestor is put in front of it, which leaves the chain
			// ordered from the top down.
			CurrentParents.Insert(0, Node);
			while (Parent != null)
			{
				CurrentParents.Insert(0, Parent);
				if (Parent == Parent.ParentNode)
				{
					Parent = null;
				}
				else
				{
					Parent = Parent.ParentNode;
				}
			}
			// Walks from Node up to the top. For the chain [doc, root, a, b] with Node b, i=2 adds
			// the siblings after b with their subtrees, i=1 those after a, and i=0 those after
			// root. Nearer nodes come first, which is document order here.
			for (i = CurrentParents.Count - 2; i >= 0; i--)
			{
				Child = (CurrentParents[i + 1] as TElXMLDOMNode).NextSibling;
				while (Child != null)
				{
					CurrThis.axis_descendant_or_self(Child, List);
					Child = Child.NextSibling;
				}
			}
			object tempObject = CurrentParents;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			CurrentParents = (ArrayList)tempObject;
		}

		/// <summary>
		/// Siblings after Node, in document order. Node must not be null.
		/// </summary>
		protected internal void axis_following_sibling(TElXMLDOMNode Node, ArrayList List)
		{
			TElXMLDOMNode Next = Node;
			while (Next.NextSibling != null)
			{
				Next = Next.NextSibling;
				List.Add(Next);
			}
		}

		/// <summary>
		/// Walks from Node up to the top, collecting namespace declarations: attributes with prefix
		/// "xmlns", or an unprefixed attribute named "xmlns". A declaration is skipped when List
		/// already holds a node with the same prefix and local name, so the declaration nearest
		/// Node shadows outer ones. Entries already in List before the call also take part in this
		/// check.
		/// </summary>
		protected internal void axis_namespace(TElXMLDOMNode Node, ArrayList List)
		{
			int i, j;
			TElXMLDOMNode Parent = Node;
			bool namespaceprocessed;
			while (Parent != null)
			{
				// Nodes without an attribute collection are passed over, but the walk still moves
				// up so that outer declarations are found.
				if (Parent.Attributes == null)
				{
					if (Parent == Parent.ParentNode)
					{
						Parent = null;
					}
					else
					{
						Parent = Parent.ParentNode;
					}
					continue;
				}
				for (i = 0; i <= Parent.Attributes.Length - 1; i++)
				{
					if ((Parent.Attributes[i].Prefix == "xmlns")  ||
                        (string.IsNullOrEmpty(Parent.Attributes[i].Prefix) && Parent.Attributes[i].LocalName == "xmlns"))
					{
						namespaceprocessed = false;
						for (j = 0; j <= List.Count - 1; j++)
						{
							if ((Parent.Attributes[i].Prefix == (List[j] as TElXMLDOMNode).Prefix)  &&
								(Parent.Attributes[i].LocalName == (List[j] as TElXMLDOMNode).LocalName))
							{
								namespaceprocessed = true;
								break;
							}
						}
						if (!namespaceprocessed)
						{
							List.Add(Parent.Attributes[i]);
						}
					}
				}
				if (Parent == Parent.ParentNode)
				{
					Parent = null;
				}
				else
				{
					Parent = Parent.ParentNode;
				}
			}
			// The document's XmlNS node is appended every time after the walk, whatever was found.
			// Node.OwnerDocument must be non-null.
			List.Add(Node.OwnerDocument.XmlNS);
		}

		/// <summary>
		/// For a namespace-declaration attribute the "parent" set is the owner element, or the
		/// document when there is no owner, together with every descendant still in that
		/// declaration's scope (see SelectNSParentsStartFrom). Other attribute nodes add nothing
		/// here. Non-attribute nodes add their ParentNode when it is not null.
		/// </summary>
		protected internal void axis_parent(TElXMLDOMNode Node, ArrayList List)
		{
			TElXPathNode CurrThis = this;

			if (Node.NodeType == ELNT_ATTRIBUTE)
			{
                if ((Node.Prefix == "xmlns") || (string.IsNullOrEmpty(Node.Prefix) && (Node.LocalName == "xmlns")))
                {
                    if ((Node as TElXMLDOMAttr).OwnerElement != null)
					{
						CurrThis.SelectNSParentsStartFrom(Node, (Node as TElXMLDOMAttr).OwnerElement, List);
					}
					else
					{
						CurrThis.SelectNSParentsStartFrom(Node, Node.OwnerDocument, List);
					}
				}
			}
			else
				if (Node.ParentNode != null)
			{
				List.Add(Node.ParentNode);
			}
		}

		/// <summary>
		/// Collects the nodes before Node in document order, leaving out its ancestors. For the
		/// chain [doc, root, a, b] with Node b, i=0 adds the children of doc before root, i=1 the
		/// children of root before a, and i=2 the children of a before b, each with its subtree.
		/// </summary>
		protected internal void axis_preceding(TElXMLDOMNode Node, ArrayList List)
		{
			int i;
			TElXMLDOMNode Child;
			TElXPathNode CurrThis = this;
			ArrayList CurrentParents = new ArrayList();
			TElXMLDOMNode Parent = Node.ParentNode;
			CurrentParents.Insert(0, Node);
			while (Parent != null)
			{
				CurrentParents.Insert(0, Parent);
				if (Parent == Parent.ParentNode)
				{
					Parent = null;
				}
				else
				{
					Parent = Parent.ParentNode;
				}
			}
			for (i = 0; i <= CurrentParents.Count - 2; i++)
			{
				Child = (CurrentParents[i] as TElXMLDOMNode).FirstChild;
				// The sibling scan stops at the next chain member, so that ancestor and everything
				// after it are not added.
				while ((Child != null) && (Child != CurrentParents[i + 1]))
				{
					CurrThis.axis_descendant_or_self(Child, List);
					Child = Child.NextSibling;
				}
			}
			object tempObject = CurrentParents;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			CurrentParents = (ArrayList)tempObject;
		}

		/// <summary>
		/// Siblings before Node, nearest first, so the list is in reverse document order. Node must
		/// not be null.
		/// </summary>
		protected internal void axis_preceding_sibling(TElXMLDOMNode Node, ArrayList List)
		{
			TElXMLDOMNode Prev = Node;
			while (Prev.PreviousSibling != null)
			{
				Prev = Prev.PreviousSibling;
				List.Add(Prev);
			}
		}

		protected internal void axis_self(TElXMLDOMNode Node, ArrayList List)
		{
			if (Node != null)
			{
				List.Add(Node);
			}
		}

		/// <summary>
		/// Filters List in place to nodes of the given NodeType. The index advances only when a
		/// node is kept, so the node that moves into a removed slot is still checked.
		/// </summary>
		protected internal void ProcessType(int NodeType, ArrayList List)
		{
			for (int i = 0; i < List.Count;)
			{
				if ((List[i] as TElXMLDOMNode).NodeType != NodeType)
				{
					List.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Filters List for text tests. Each run of adjacent text, CDATA or whitespace nodes
		/// becomes one TElXPathCompoundTextNode, and every other node kind is removed. Escape-text
		/// nodes stay where they are and do not close an open run. For [T1, T2, E, C], with E an
		/// element and C a CDATA node, the result is [compound(T1,T2), compound(C)]. A run is also
		/// split when CanAdd refuses the next node.
		/// </summary>
		protected internal void ProcessTextType(ArrayList List)
		{
			TElXPathCompoundTextNode newBRNode;
			TElXMLDOMNode tmpNode;
			int i = 0;
			newBRNode = null;
			for (; ; )
			{
				if (i >= List.Count)
				{
					break;
				}
				tmpNode = (List[i] as TElXMLDOMNode);
				if (tmpNode.NodeType == ELNT_ESCAPE_TEXT)
				{
					i++;
					continue;
				}
				else if ((tmpNode.NodeType != ELNT_TEXT) && (tmpNode.NodeType != ELNT_CDATA_SECTION) && (tmpNode.NodeType != ELNT_WHITESPACE))
				{
					if (newBRNode != null)
					{
						// The finished compound goes into the slot of the node that ended the run,
						// and i moves past the compound so that the removal below takes that
						// ending node away.
						List.Insert(i, newBRNode);
						newBRNode = null;
						i++;
					}
				}
				else
				{
					if (newBRNode == null)
					{
						newBRNode = new TElXPathCompoundTextNode();
						// Registered for Destroy. The compound is returned inside result lists, so
						// it has to outlive this call.
						FOwnedObjects.Add(newBRNode);
					}
					if (!newBRNode.CanAdd(tmpNode))
					{
						List.Insert(i, newBRNode);
						i++;
						newBRNode = new TElXPathCompoundTextNode();
						FOwnedObjects.Add(newBRNode);
					}
					newBRNode.Add(tmpNode);
				}
				// Runs on every branch but the one that keeps a compound node. Text nodes leave the
				// list here once they are absorbed into a compound.
				List.RemoveAt(i);
			}
			// A run still open at the end of the list is appended last.
			if (newBRNode != null)
			{
				List.Add(newBRNode);
			}
		}

		/// <summary>
		/// last(): the size of the context list. A null list gives NaN.
		/// </summary>
		protected internal TElNumber last_func(ArrayList List)
		{
			TElNumber Result = new TElNumber();

			if (List != null)
			{
				Result.m_bIsNaN = false;
				Result.SetReal(List.Count);
			}
			else
			{
				Result.m_bIsNaN = true;
			}
			return Result;
		}

		/// <summary>
		/// position(): the 1-based index of Node in List, matched by reference. For Node at List[2]
		/// it gives 3. A node not in the list, or a null list, gives NaN.
		/// </summary>
		protected internal TElNumber position_func(TElXMLDOMNode Node, ArrayList List)
		{
			int i;
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = true;
			if (List == null)
			{
				return Result;
			}
			for (i = 0; i <= List.Count - 1; i++)
			{
				if (List[i] == Node)
				{
					Result.SetReal(i+1);
					Result.m_bIsNaN = false;
					return Result;
				}
			}
			return Result;
		}

		/// <summary>
		/// count(): the size of the node list. A null list gives NaN.
		/// </summary>
		protected internal TElNumber count_func(ArrayList List)
		{
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = true;
			if (List == null)
			{
				return Result;
			}
			Result.m_bIsNaN = false;
			Result.SetReal(List.Count);
			return Result;
		}

		/// <summary>
		/// A number argument is turned into its string form and looked up through the string
		/// overload. The temporary string is freed after the lookup.
		/// </summary>
		protected internal ArrayList id_func(TElXMLDOMNode Context, TElNumber Value)
		{
			TElXPathNode CurrThis = this;
			ArrayList Result = null;
			TElString StringValue;
			
			StringValue = CurrThis.string_func(Value);
			if (StringValue != null)
			{
				Result = CurrThis.id_func(Context, StringValue);
				object tempObject = StringValue;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				StringValue = (TElString)tempObject;
			}
			return Result;
		}

		protected internal ArrayList id_func(TElXMLDOMNode Context, TElBoolean Value)
		{
			TElXPathNode CurrThis = this;
			ArrayList Result = null;
			TElString StringValue;

			StringValue = CurrThis.string_func(Value);
			if (StringValue != null)
			{
				Result = CurrThis.id_func(Context, StringValue);
				object tempObject = StringValue;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				StringValue = (TElString)tempObject;
			}
			return Result;
		}

		/// <summary>
		/// Scans every node in the document from Context.OwnerDocument and keeps each node that has
		/// an attribute named exactly "id", "Id" or "ID" whose value equals the string. The whole
		/// string is compared, so "a b" matches only an attribute whose value is "a b". Each node
		/// is added at most once because of the break.
		/// </summary>
		protected internal ArrayList id_func(TElXMLDOMNode Context, TElString Value)
		{
			TElXPathNode CurrThis = this;
			ArrayList ParentList;
			TElXMLDOMNode Attr;
			int i, j;
			ArrayList Result = new ArrayList();

			ParentList = new ArrayList();
			CurrThis.axis_descendant_or_self(Context.OwnerDocument, ParentList);
			for (i = 0; i <= ParentList.Count - 1; i++)
			{
				if ((ParentList[i] as TElXMLDOMNode).Attributes != null)
				{
					for (j = 0; j <= (ParentList[i] as TElXMLDOMNode).Attributes.Length - 1; j++)
					{
						Attr = (ParentList[i] as TElXMLDOMNode).Attributes.get_ItemDefault(j);
						if ((Attr.NodeName == "id") || (Attr.NodeName == "Id") || (Attr.NodeName == "ID"))
						{
							if (Attr.NodeValue == Value.GetValue())
							{
								Result.Add(ParentList[i]);
								break;
							}
						}
					}
				}
			}
			// ParentList holds references into the DOM only, so freeing the list leaves the nodes
			// alone.
			object tempObject = ParentList;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			ParentList = (ArrayList)tempObject;
			return Result;
		}

		/// <summary>
		/// Looks up the string value of each node in Value and merges the matches, then sorts them
		/// with TNodesSortFunc. Duplicates are not removed. If any single lookup returns null, the
		/// partial result is freed and the whole call returns null.
		/// </summary>
		protected internal ArrayList id_func(TElXMLDOMNode Context, ArrayList Value)
		{
			TElXPathNode CurrThis = this;
			int i, j;
			ArrayList idResult;
			TNodesSortFunc CompareFunc;
			ArrayList Result = new ArrayList();

			for (i = 0; i <= Value.Count - 1; i++)
			{
				// Value[i] is typed as TElXMLDOMNode here, so this call binds to the node
				// overload, which converts the node to its string value first.
				idResult = CurrThis.id_func(Context, Value[i] as TElXMLDOMNode);
				if (idResult == null)
				{
					object tempObject = Result;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					Result = (ArrayList)tempObject;
					return Result;
				}
				for (j = 0; j <= idResult.Count - 1; j++)
				{
					Result.Add(idResult[j]);
				}
				object tempObject2 = idResult;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				idResult = (ArrayList)tempObject2;
			}
			CompareFunc = new TNodesSortFunc();
			Result.Sort(CompareFunc);
			return Result;
		}

		protected internal ArrayList id_func(TElXMLDOMNode Context, TElXMLDOMNode Value)
		{
			TElXPathNode CurrThis = this;
			TElString StringValue;
			ArrayList Result = null;

			StringValue = CurrThis.string_func(Value);
			if (StringValue != null)
			{
				Result = CurrThis.id_func(Context, StringValue);
				object tempObject = StringValue;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				StringValue = (TElString)tempObject;
			}
			return Result;
		}

		/// <summary>
		/// local-name(): the first node of List, or Context when List is empty. List must be
		/// non-null. The three name functions below share this rule.
		/// </summary>
		protected internal TElString local_name_func(TElXMLDOMNode Context, ArrayList List)
		{
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			if (List.Count > 0)
			{
				Result.m_sValue = (List[0] as TElXMLDOMNode).LocalName;
			}
			else
			{
				Result.m_sValue = Context.LocalName;
			}
			return Result;
		}

		protected internal TElString namespace_uri_func(TElXMLDOMNode Context, ArrayList List)
		{
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			if (List.Count > 0)
			{
				Result.m_sValue = (List[0] as TElXMLDOMNode).NamespaceURI;
			}
			else
			{
				Result.m_sValue = Context.NamespaceURI;
			}
			return Result;
		}

		protected internal TElString name_func(TElXMLDOMNode Context, ArrayList List)
		{
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			if (List.Count > 0)
			{
				Result.m_sValue = (List[0] as TElXMLDOMNode).NodeName;
			}
			else
			{
				Result.m_sValue = Context.NodeName;
			}
			return Result;
		}

		/// <summary>
		/// Formats a number from its sign flag and its integer and fraction digit strings. Zero
		/// gives "0" with no sign, and an empty integer part gives "0", so a negative value with
		/// fraction digits "5" reads "-0.5". A NaN number returns at once with only the NaN flag
		/// set.
		/// </summary>
		protected internal TElString string_func(TElNumber Value)
		{
			TElString Result = new TElString();

			Result.m_bIsNaN = Value.IsNaN();
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			if (Value.GetReal() == 0)
			{
				Result.m_sValue = "0";
				return Result;
			}
			// The sign is written first so that the digits can be appended after it.
			if (Value.m_bIsNegatif)
			{
				Result.m_sValue = ("-");
			}
			if (__Global.ElLength(Value.m_sInt) == 0)
			{
				Result.m_sValue += ("0");
			}
			else
			{
				Result.m_sValue += (Value.m_sInt);
			}
			if (__Global.ElLength(Value.m_sFraction) != 0)
			{
				(Result.m_sValue) += (".");
				(Result.m_sValue) += (Value.m_sFraction);
			}
			return Result;
		}

        /// <summary>
        /// Chooses BooleanStrings[1] for true and BooleanStrings[0] for false. The NaN flag is
        /// copied from the input.
        /// </summary>
        protected internal TElString string_func(TElBoolean Value)
		{
			TElString Result = new TElString();

			Result.m_sValue = SBConstants.__Global.BooleanStrings[Value.GetValue() ? 1 : 0];
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}

		protected internal TElString string_func(TElXMLDOMNode Value)
		{
			TElString Result = new TElString();

			// The string-value of an element or the document is the text of all its descendants.
			if (Value is TElXMLDOMDocument)
				Value = (Value as TElXMLDOMDocument).DocumentElement;
			// Other node kinds, such as attributes and text, use their NodeValue as is.
			Result.m_sValue = (Value is TElXMLDOMElement) ? (Value as TElXMLDOMElement).InnerText("") : Value.NodeValue;
			Result.m_bIsNaN = false;
			return Result;
		}

		protected internal TElString string_func(ArrayList Value)
		{
			TElString Result = new TElString();

			if (Value.Count > 0)
			{
				// A node set converts to the string-value of its first node.
				TElString First = string_func(Value[0] as TElXMLDOMNode);
				Result.m_sValue = First.m_sValue;
				// First is a temporary. Only its text is copied before it is freed.
				First.Free();
			}
			else
			{
				Result.m_sValue = "";
			}
			Result.m_bIsNaN = false;
			return Result;
		}

		/// <summary>
		/// Joins the TElString items of List in order. Every item must be a TElString. The first
		/// NaN item stops the join and marks the result NaN, which leaves whatever was joined so
		/// far in place.
		/// </summary>
		protected internal TElString concat_func(ArrayList List)
		{
			int i;
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			for (i = 0; i <= List.Count - 1; i++)
			{
				if ((List[i] as TElString).IsNaN())
				{
					Result.m_bIsNaN = true;
					return Result;
				}
				Result.m_sValue += (List[i] as TElString).m_sValue;
			}
			return Result;
		}

		/// <summary>
		/// True when the first string begins with the second. It compares the first
		/// ElLength(second) characters copied from index 0, so for "abc" and "ab" it compares "ab"
		/// with "ab". A NaN argument gives false, not NaN.
		/// </summary>
		protected internal TElBoolean starts_with_func(TElString sValue1, TElString sValue2)
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bIsNaN = false;
			Result.m_bValue = false;
			if (!(sValue1.IsNaN() || sValue2.IsNaN()))
			{
				Result.m_bValue = (__Global.XElCopy(sValue1.m_sValue, 0, __Global.ElLength(sValue2.m_sValue)) == sValue2.m_sValue);
			}
			return Result;
		}

		/// <summary>
		/// A non-negative position from XElPos means the second string was found inside the first.
		/// A NaN argument gives false.
		/// </summary>
		protected internal TElBoolean contains_func(TElString sValue1, TElString sValue2)
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bIsNaN = false;
			Result.m_bValue = false;
			if (!(sValue1.IsNaN() || sValue2.IsNaN()))
			{
				Result.m_bValue = (__Global.XElPos(sValue2.GetValue(), sValue1.GetValue()) >= 0);
			}
			return Result;
		}

		/// <summary>
		/// For "key=val" and "=", XElPos gives 3 and the copy takes the first 3 characters, "key".
		/// When the separator is absent, or an argument is NaN, the result is not NaN and has no
		/// value set.
		/// </summary>
		protected internal TElString substring_before_func(TElString sValue1, TElString sValue2)
		{
			int i;
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			if (sValue1.IsNaN() || sValue2.IsNaN())
			{
				return Result;
			}
			i = __Global.XElPos(sValue2.GetValue(), sValue1.GetValue());
			if (i >= 0)
			{
				Result.m_sValue = __Global.XElCopy(sValue1.GetValue(), 0, i);
			}
			return Result;
		}

		protected internal TElString substring_after_func(TElString sValue1, TElString sValue2)
		{
			int i;
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			if (sValue1.IsNaN() || sValue2.IsNaN())
			{
				return Result;
			}
			i = __Global.XElPos(sValue2.GetValue(), sValue1.GetValue());
			if (i >= 0)
			{
				// Start is just past the separator and the count is the rest of the string. For
				// "key=val" and "=", i=3 gives start 4 and count 7-(3+1+1)+1 = 3, which is "val".
				Result.m_sValue = __Global.XElCopy(sValue1.GetValue(), i + __Global.ElLength(sValue2.GetValue()), (__Global.ElLength(sValue1.GetValue()) - (i + 1 + __Global.ElLength(sValue2.GetValue()))) + 1);
			}
			return Result;
		}

		/// <summary>
		/// Both positions are rounded first. The XPath start is 1-based, so it becomes index
		/// start-1. substring("12345", 2, 3) rounds to 2 and 3 and copies 3 characters from index
		/// 1, giving "234". A missing or NaN length copies to the end of the string.
		/// </summary>
		protected internal TElString substring_func(TElString sValue, TElNumber nValue1, TElNumber nValue2)
		{
			TElXPathNode CurrThis = this;
			TElNumber Rounded1, Rounded2;
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			// A NaN string or start returns an empty, non-NaN result.
			if (sValue.IsNaN() || nValue1.IsNaN())
			{
				return Result;
			}
			Rounded1 = CurrThis.round_func(nValue1);
			Rounded2 = (nValue2 != null) ? CurrThis.round_func(nValue2) : null;
			if ((Rounded2 == null) || ((Rounded2 != null) && Rounded2.IsNaN()))
			{
				Result.m_sValue = __Global.XElCopy(sValue.m_sValue, Rounded1.GetInteger() - 1, __Global.ElLength(sValue.m_sValue) - (Rounded1.GetInteger() - 1));
			}
			else
			{
				Result.m_sValue = __Global.XElCopy(sValue.m_sValue, Rounded1.GetInteger() - 1, Rounded2.GetInteger());
			}
			object tempObject = Rounded1;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			Rounded1 = (TElNumber)tempObject;
			tempObject = Rounded2;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			Rounded2 = (TElNumber)tempObject;
			return Result;
		}

		/// <summary>
		/// With no argument, or a NaN one, the length of the context node's NodeValue is used
		/// rather than its full string value.
		/// </summary>
		protected internal TElNumber string_length_func(TElXMLDOMNode Context, TElString sValue)
		{
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = false;
			if ((sValue == null) || sValue.m_bIsNaN)
			{
				Result.SetReal(__Global.ElLength(Context.NodeValue));
			}
			else
			{
				Result.SetReal(__Global.ElLength(sValue.m_sValue));
			}
			return Result;
		}

		/// <summary>
		/// Trims XML blank characters from both ends and collapses every inner run of blanks to one
		/// space. "  a \t b  " becomes "a b". With no argument, or a NaN one, the context node's
		/// NodeValue is used.
		/// </summary>
		protected internal TElString normalize_space_func(TElXMLDOMNode Context, TElString sValue)
		{
			StringBuilder TmpStr;
			string CurrStr;
			int i;
			bool Space;
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			if ((sValue == null) || sValue.m_bIsNaN)
			{
				CurrStr = CutSpaceHead(CutSpaceTail(Context.NodeValue));
			}
			else
			{
				CurrStr = CutSpaceHead(CutSpaceTail(sValue.m_sValue));
			}
			Space = false;
			TmpStr = new StringBuilder();
			for (i = 0; i <= CurrStr.Length - 1; i++)
			{
				if (IsWhitespaceChar(CurrStr[i]))
				{
					if (!Space)
					{
						TmpStr.Append(' ');
						Space = true;
					}
				}
				else
				{
					Space = false;
					TmpStr.Append(CurrStr[i]);

				}
			}
			Result.m_sValue = TmpStr.ToString();
			SBUtils.__Global.ReleaseString(ref CurrStr);
			return Result;
		}

		/// <summary>
		/// Each character of the first string is looked up in the second at its first occurrence. A
		/// match at index j becomes the third string's character j, or is dropped when the third
		/// string is shorter. Characters not found are kept. translate("abc", "ab", "X") gives
		/// "Xc". NaN flags are not checked.
		/// </summary>
		protected internal TElString translate_func(TElString sValue1, TElString sValue2, TElString sValue3)
		{
			int i, j;
			bool found;
			TElString Result = new TElString();

			Result.m_bIsNaN = false;
			for (i = 0; i <= __Global.ElLength(sValue1.m_sValue) - 1; i++)
			{
				found = false;
				for (j = 0; j <= __Global.ElLength(sValue2.m_sValue) - 1; j++)
				{
					if (sValue1.m_sValue[i] == sValue2.m_sValue[j])
					{
						if (j <= __Global.ElLength(sValue3.m_sValue) - 1)
						{
							Result.m_sValue += (new string(sValue3.m_sValue[j], 1));
						}
						found = true;
						break;
					}
				}
				if (!found)
				{
					Result.m_sValue += (new string(sValue1.m_sValue[i], 1));
				}
			}
			return Result;
		}

        /// <summary>
        /// Any non-zero value is true. The NaN flag is copied, so callers must check it before
        /// trusting the value.
        /// </summary>
        protected internal TElBoolean boolean_func(TElNumber Value)
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bValue = (Value.GetReal() != 0);
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}

        protected internal TElBoolean boolean_func(TElString Value)
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bValue = (__Global.ElLength(Value.GetValue()) > 0);
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}

        /// <summary>
        /// Tests the node's NodeValue for being non-empty. This is not the InnerText that
        /// string_func uses for elements.
        /// </summary>
        protected internal TElBoolean boolean_func(TElXMLDOMNode Value)
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bValue = (__Global.ElLength(Value.NodeValue) > 0);
			Result.m_bIsNaN = false;
			return Result;
		}

        /// <summary>
        /// A node list is true exactly when it holds at least one node.
        /// </summary>
        protected internal TElBoolean boolean_func(ArrayList Value)
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bValue = (Value.Count != 0);

			Result.m_bIsNaN = false;
			return Result;
		}

        protected internal TElBoolean true_func()
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bValue = true;
			Result.m_bIsNaN = false;
			return Result;
		}

        protected internal TElBoolean false_func()
		{
			TElBoolean Result = new TElBoolean();

			Result.m_bValue = false;
			Result.m_bIsNaN = false;
			return Result;
		}

        /// <summary>
        /// Looks for an attribute named exactly "xml:lang" on Context and then on its parent, and
        /// stops at the first one found. The comparison is an exact string match, so "en" does not
        /// match a value of "en-US". Further ancestors are not examined.
        /// </summary>
        protected internal TElBoolean lang_func(TElXMLDOMNode Context, TElString sValue)
		{
			int i;
			TElBoolean Result = new TElBoolean();

			Result.m_bIsNaN = false;
			Result.m_bValue = false;
			if (Context.Attributes != null)
			{
				for (i = 0; i <= Context.Attributes.Length - 1; i++)
				{
					if (Context.Attributes.get_ItemDefault(i).NodeName == "xml:lang")
					{
						Result.m_bValue = (Context.Attributes.get_ItemDefault(i).NodeValue == sValue.GetValue());
						return Result;
					}
				}
			}
			if ((Context.ParentNode != null) && (Context.ParentNode.Attributes != null))
			{
				for (i = 0; i <= Context.ParentNode.Attributes.Length - 1; i++)
				{
					if (Context.ParentNode.Attributes.get_ItemDefault(i).NodeName == "xml:lang")
					{
						Result.m_bValue = (Context.ParentNode.Attributes.get_ItemDefault(i).NodeValue == sValue.GetValue());
						return Result;
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// True and false become the integer digits "1" and "0" with no fraction digits. The NaN
		/// flag is carried over.
		/// </summary>
		protected internal TElNumber number_func(TElBoolean Value)
		{
			TElNumber Result = new TElNumber();

			Result.m_sFraction = ("");
			if (Value.GetValue())
			{
				Result.m_sInt = ("1");
			}
			else
			{
				Result.m_sInt = ("0");
			}
			Result.m_bIsNaN = Value.IsNaN();
			return Result;
		}

		/// <summary>
		/// Trims blank characters and strips one leading '-' into the sign flag. The remaining
		/// digits go to TElNumberNode.CreateNode, whose Number supplies the integer and fraction
		/// digit strings. A string that CreateNode rejects gives NaN. An empty or all-blank string
		/// gives the integer digits "0", not NaN.
		/// </summary>
		protected internal TElNumber number_func(TElString Value)
		{
			TElXPathNode SomeNode;
			string sTmp;
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = Value.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			sTmp = CutSpaceTail(CutSpaceHead(Value.GetValue()));
			if ((sTmp).Length == 0)
			{
				Result.m_sInt = ("0");
				return Result;
			}
			if (sTmp[0] == '-')
			{
				Result.m_bIsNegatif = true;
				sTmp = sTmp.Substring(1, sTmp.Length - 1);
			}
			SomeNode = TElNumberNode.CreateNode(sTmp, null);
			if (SomeNode == null)
			{
				Result.m_bIsNaN = true;
			}
			else
			{
				Result.m_sInt = (SomeNode as TElNumberNode).Number.m_sInt;
				Result.m_sFraction = (SomeNode as TElNumberNode).Number.m_sFraction;
				object tempObject = SomeNode;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				SomeNode = (TElXPathNode)tempObject;
			}
			SBUtils.__Global.ReleaseString(ref sTmp);
			return Result;
		}

		/// <summary>
		/// A node goes through its string value and is then parsed. The intermediate string is
		/// freed here, and the returned number belongs to the caller.
		/// </summary>
		protected internal TElNumber number_func(TElXMLDOMNode Value)
		{
			TElXPathNode CurrThis = this;
			TElNumber Result;
			TElString StringValue;
			
			StringValue = CurrThis.string_func(Value);
			Result = CurrThis.number_func(StringValue);
			object tempObject = StringValue;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			StringValue = (TElString)tempObject;
			return Result;
		}

		/// <summary>
		/// A node list converts through the string value of its first node, following string_func
		/// for lists.
		/// </summary>
		protected internal TElNumber number_func(ArrayList Value)
		{
			TElXPathNode CurrThis = this;
			TElNumber Result;
			TElString StringValue;
			
			StringValue = CurrThis.string_func(Value);
			Result = CurrThis.number_func(StringValue);
			object tempObject = StringValue;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			StringValue = (TElString)tempObject;
			return Result;
		}

		/// <summary>
		/// Adds up the number value of each node in List starting from 0. Every item must be a
		/// TElXMLDOMNode. The first NaN conversion ends the loop and makes the whole sum NaN.
		/// </summary>
		protected internal TElNumber sum_func(ArrayList List)
		{
			TElXPathNode CurrThis = this;
			int i;
			TElNumber SomeNumber;
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = false;
			Result.SetReal(0);
			for (i = 0; i <= List.Count - 1; i++)
			{
				SomeNumber = CurrThis.number_func(List[i] as TElXMLDOMNode);
				if (SomeNumber.m_bIsNaN)
				{
					Result.m_bIsNaN = true;
					object tempObject = SomeNumber;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					SomeNumber = (TElNumber)tempObject;
					return Result;
				}
				Result.SetReal(Result.GetReal() + SomeNumber.GetReal());
				object tempObject2 = SomeNumber;
				SBUtils.__Global.FreeAndNil(ref tempObject2);
				SomeNumber = (TElNumber)tempObject2;
			}
			return Result;
		}

		/// <summary>
		/// Non-integers move down from their integer part GetInteger. A negative value such as
		/// -2.5, with integer part -2, gives -3, while 2.5 gives 2. Integer values pass through
		/// unchanged.
		/// </summary>
		protected internal TElNumber floor_func(TElNumber nValue)
		{
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = nValue.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			if (nValue.IsInteger())
			{
				Result.SetReal(nValue.GetReal());
			}
			else
				if (nValue.m_bIsNegatif)
			{
				Result.SetReal(nValue.GetInteger() - 1);
			}
			else
			{
				Result.SetReal(nValue.GetInteger());
			}
			return Result;
		}

		/// <summary>
		/// Mirror of floor_func. A positive non-integer such as 2.5, with integer part 2, gives 3.
		/// A negative one such as -2.5 keeps its integer part, -2.
		/// </summary>
		protected internal TElNumber ceiling_func(TElNumber nValue)
		{
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = nValue.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			if (nValue.IsInteger())
			{
				Result.SetReal(nValue.GetReal());
			}
			else
				if (nValue.m_bIsNegatif)
			{
				Result.SetReal(nValue.GetInteger());
			}
			else
			{
				Result.SetReal(nValue.GetInteger() + 1);
			}
			return Result;
		}

		/// <summary>
		/// Halves round toward positive infinity, taking GetInteger as the integer part. 2.4 gives
		/// 2 and 2.5 gives 3. On the negative side -2.5 gives -2 because -2.5 &gt;= -2 - 0.5, while
		/// -2.6 gives -3.
		/// </summary>
		protected internal TElNumber round_func(TElNumber nValue)
		{
			TElNumber Result = new TElNumber();

			Result.m_bIsNaN = nValue.m_bIsNaN;
			if (Result.m_bIsNaN)
			{
				return Result;
			}
			if (!nValue.m_bIsNegatif)
			{
				if (nValue.GetReal() < (nValue.GetInteger() + 0.5))
				{
					Result.SetReal(nValue.GetInteger());
				}
				else
				{
					Result.SetReal(nValue.GetInteger() + 1);
				}
			}
			else
			{
				if (nValue.GetReal() >= (nValue.GetInteger() - 0.5))
				{
					Result.SetReal(nValue.GetInteger());
				}
				else
				{
					Result.SetReal(nValue.GetInteger() - 1);
				}
			}
			return Result;
		}

		/// <summary>
		/// Starts with node type 1, which matches no NODE_ constant, and with empty child and
		/// owned-object lists.
		/// </summary>
		public TElXPathNode(TElXPath XPath)
		{
			m_XPath = XPath;
			m_iNodeType = 1;
			m_listChilds = new ArrayList();
			FOwnedObjects = new ArrayList();
		}

		/// <summary>
		/// Frees child nodes first, then the compound text nodes this node created, then both
		/// lists. After Destroy, the result lists that held those compounds refer to freed objects.
		/// </summary>
		public override void Destroy()
		{
			int i;

			for (i = 0; i <= m_listChilds.Count - 1; i++)
			{
				TElXPathNode.DestroyNode(m_listChilds[i] as TElXPathNode);
			}
			object tempObject = m_listChilds;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			m_listChilds = (ArrayList)tempObject;
			for (i = 0; i <= FOwnedObjects.Count - 1; i++)
			{
				(FOwnedObjects[i] as TElXMLDOMNode).Free();
			}
			tempObject = FOwnedObjects;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FOwnedObjects = (ArrayList)tempObject;
			m_XPath = null;
			base.Destroy();
		}

		/// <summary>
		/// Accepts null. Clearing the local copy does not clear the caller's variable.
		/// </summary>
		public static void DestroyNode(TElXPathNode Node)
		{
			if (Node != null)
			{
				object tempObject = Node;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Node = (TElXPathNode)tempObject;
			}
		}

		/// <summary>
		/// Node-set kinds hand List over as the context set to their subclass's GetResList. Kinds
		/// not listed here return null.
		/// </summary>
		public ArrayList GetResultList(ArrayList List)
		{
			int iResultType;
			TElBoolean BooleanResult;
			TElNumber NumberResult;
			TElString StringResult;
			ArrayList Result = null;

			iResultType = -1;
			switch (m_iNodeType)
			{
				case TElXPathNode.NODE_UNION_EXPR:
					Result = (this as TElUnionExprNode).GetResList(List);
					break;
				case TElXPathNode.NODE_PATH_EXPR:
					Result = (this as TElPathExprNode).GetResList(List);
					break;
				case TElXPathNode.NODE_ABSOLUTE_LOCATION_PATH:
					Result = (this as TElAbsoluteLocationPathNode).GetResList(List);
					break;
				case TElXPathNode.NODE_RELATIVE_LOCATION_PATH:
					Result = (this as TElRelativeLocationPathNode).GetResList(List);
					break;
				case TElXPathNode.NODE_PREDICATE:
					Result = (this as TElPredicateNode).GetResList(List);
					break;
				case TElXPathNode.NODE_FILTER_EXPR:
					Result = (this as TElFilterExprNode).GetResList(List);
					break;
				case TElXPathNode.NODE_FUNCTION_CALL:
				case TElXPathNode.NODE_VARIABLE_REFERENCE:
					// A function call or a variable uses List[0] as its context, so List must be
					// non-empty. Only the list result is kept; any boolean, number or string result
					// is freed.
					StringResult = null;
					BooleanResult = null;
					NumberResult = null;
					GetResult(List[0] as TElXMLDOMNode, List, ref iResultType, ref Result, ref BooleanResult, ref NumberResult, ref StringResult);
					object tempObject = BooleanResult;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					BooleanResult = (TElBoolean)tempObject;
					tempObject = NumberResult;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					NumberResult = (TElNumber)tempObject;
					tempObject = StringResult;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					StringResult = (TElString)tempObject;
					break;
			}
			return Result;
		}

		/// <summary>
		/// Numeric kinds are computed directly. Most other kinds are evaluated through GetResult
		/// and then converted: a node list through the string value of its first node, a boolean to
		/// 1 or 0, a string by parsing. A numeric outcome from GetResult arrives already in Result.
		/// Each direct case here must stay outside GetResult's number group and the converted cases
		/// inside it; otherwise GetResult and this method would keep calling each other.
		/// </summary>
		public TElNumber GetResultNumber(TElXMLDOMNode Context, ArrayList List)
		{
			TElXPathNode CurrThis = this;
			int iResultType = 0;
			TElBoolean BooleanResult;
			TElString StringResult;
			ArrayList ListResult;
			TElNumber Result = null;

			switch (m_iNodeType)
			{
				case TElXPathNode.NODE_ADDITIVE_EXPR:
					Result = (this as TElAdditiveExprNode).GetResNumber(Context, List);
					break;
				case TElXPathNode.NODE_MULTIPLICATIVE_EXPR:
					Result = (this as TElMultiplicativeExprNode).GetResNumber(Context, List);
					break;
				case TElXPathNode.NODE_UNARY_EXPR:
					Result = (this as TElUnaryExprNode).GetResNumber(Context, List);
					break;
				case TElXPathNode.NODE_NUMBER:
					Result = (this as TElNumberNode).GetResNumber();
					break;
				case TElXPathNode.NODE_FUNCTION_CALL:
				case TElXPathNode.NODE_VARIABLE_REFERENCE:
				case TElXPathNode.NODE_UNION_EXPR:
				case TElXPathNode.NODE_PATH_EXPR:
				case TElXPathNode.NODE_ABSOLUTE_LOCATION_PATH:
				case TElXPathNode.NODE_RELATIVE_LOCATION_PATH:
				case TElXPathNode.NODE_PREDICATE:
				case TElXPathNode.NODE_FILTER_EXPR:
				case TElXPathNode.NODE_OR_EXPR:
				case TElXPathNode.NODE_AND_EXPR:
				case TElXPathNode.NODE_EQUALITY_EXPR:
				case TElXPathNode.NODE_RELATIONAL_EXPR:
				case TElXPathNode.NODE_LITERAL:
					Result = null;
					StringResult = null;
					BooleanResult = null;
					ListResult = null;
					CurrThis.GetResult(Context, List, ref iResultType, ref ListResult, ref BooleanResult, ref Result, ref StringResult);
					// Intermediate values of other kinds are freed once they have been converted,
					// so only the returned number stays alive.
					if (iResultType == TElXPathNode.RESULT_ARRAYLIST)
					{
						if (ListResult != null)
						{
							Result = CurrThis.number_func(ListResult);
							object tempObject = ListResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							ListResult = (ArrayList)tempObject;
						}
					}
					else
						if (iResultType == TElXPathNode.RESULT_BOOLEAN)
					{
						if (BooleanResult != null)
						{
							Result = CurrThis.number_func(BooleanResult);
							object tempObject = BooleanResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							BooleanResult = (TElBoolean)tempObject;
						}
					}
					else
						if (iResultType == TElXPathNode.RESULT_STRING)
					{
						if (StringResult != null)
						{
							Result = CurrThis.number_func(StringResult);
							object tempObject = StringResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							StringResult = (TElString)tempObject;
						}
					}
					// No usable value, for example GetResult reporting a list but returning null,
					// gives NaN rather than null.
					if (Result == null)
					{
						Result = new TElNumber();
						Result.m_bIsNaN = true;
					}
					break;
				default:
					Result = new TElNumber();
					Result.m_bIsNaN = true;
					break;
			}
			return Result;
		}

		/// <summary>
		/// Same scheme as GetResultNumber for booleans: a list is true when it is non-empty, a
		/// number when it is non-zero, a string when it is non-empty. A boolean outcome from
		/// GetResult is already in Result.
		/// </summary>
		public TElBoolean GetResultBoolean(TElXMLDOMNode Context, ArrayList List)
		{
			TElXPathNode CurrThis = this;
			int iResultType = 0;
			TElString StringResult;
			ArrayList ListResult;
			TElNumber NumberResult;
			TElBoolean Result = null;

			switch (m_iNodeType)
			{
				case TElXPathNode.NODE_OR_EXPR:
					Result = (this as TElOrExprNode).GetResBoolean(Context, List);
					break;
				case TElXPathNode.NODE_AND_EXPR:
					Result = (this as TElAndExprNode).GetResBoolean(Context, List);
					break;
				case TElXPathNode.NODE_EQUALITY_EXPR:
					Result = (this as TElEqualityExprNode).GetResBoolean(Context, List);
					break;
				case TElXPathNode.NODE_RELATIONAL_EXPR:
					Result = (this as TElRelationalExprNode).GetResBoolean(Context, List);
					break;
				case TElXPathNode.NODE_FUNCTION_CALL:
				case TElXPathNode.NODE_VARIABLE_REFERENCE:
				case TElXPathNode.NODE_UNION_EXPR:
				case TElXPathNode.NODE_PATH_EXPR:
				case TElXPathNode.NODE_ABSOLUTE_LOCATION_PATH:
				case TElXPathNode.NODE_RELATIVE_LOCATION_PATH:
				case TElXPathNode.NODE_PREDICATE:
				case TElXPathNode.NODE_FILTER_EXPR:
				case TElXPathNode.NODE_ADDITIVE_EXPR:
				case TElXPathNode.NODE_MULTIPLICATIVE_EXPR:
				case TElXPathNode.NODE_UNARY_EXPR:
				case TElXPathNode.NODE_LITERAL:
				case TElXPathNode.NODE_NUMBER:
					Result = null;
					ListResult = null;
					StringResult = null;
					NumberResult = null;
					CurrThis.GetResult(Context, List, ref iResultType, ref ListResult, ref Result, ref NumberResult, ref StringResult);
					if (iResultType == TElXPathNode.RESULT_ARRAYLIST)
					{
						if (ListResult != null)
						{
							Result = CurrThis.boolean_func(ListResult);
							object tempObject = ListResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							ListResult = (ArrayList)tempObject;
						}
					}
					else
						if (iResultType == TElXPathNode.RESULT_NUMBER)
					{
						if (NumberResult != null)
						{
							Result = CurrThis.boolean_func(NumberResult);
							object tempObject = NumberResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							NumberResult = (TElNumber)tempObject;
						}
					}
					else
						if (iResultType == TElXPathNode.RESULT_STRING)
					{
						if (StringResult != null)
						{
							Result = CurrThis.boolean_func(StringResult);
							object tempObject = StringResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							StringResult = (TElString)tempObject;
						}
					}
					if (Result == null)
					{
						Result = new TElBoolean();
						Result.m_bIsNaN = true;
					}
					break;
				default:
					Result = new TElBoolean();
					Result.m_bIsNaN = true;
					break;
			}
			return Result;
		}

		/// <summary>
		/// A literal returns its text directly. Other kinds are evaluated through GetResult and
		/// converted: a list gives the string value of its first node, and a boolean or number
		/// gives its string form. A string outcome from GetResult is already in Result.
		/// </summary>
		public TElString GetResultString(TElXMLDOMNode Context, ArrayList List)
		{
			TElXPathNode CurrThis = this;
			int iResultType = 0;
			TElBoolean BooleanResult;
			TElNumber NumberResult;
			ArrayList ListResult;
			TElString Result = null;

			switch (m_iNodeType)
			{
				case TElXPathNode.NODE_LITERAL:
					Result = new TElString();
					Result.m_bIsNaN = false;
					Result.m_sValue = (this as TElLiteralNode).sLiteral;
					break;
				case TElXPathNode.NODE_NUMBER:
				case TElXPathNode.NODE_FUNCTION_CALL:
				case TElXPathNode.NODE_VARIABLE_REFERENCE:
				case TElXPathNode.NODE_UNION_EXPR:
				case TElXPathNode.NODE_PATH_EXPR:
				case TElXPathNode.NODE_OR_EXPR:
				case TElXPathNode.NODE_AND_EXPR:
				case TElXPathNode.NODE_EQUALITY_EXPR:
				case TElXPathNode.NODE_RELATIONAL_EXPR:
				case TElXPathNode.NODE_ADDITIVE_EXPR:
				case TElXPathNode.NODE_MULTIPLICATIVE_EXPR:
				case TElXPathNode.NODE_UNARY_EXPR:
				case TElXPathNode.NODE_ABSOLUTE_LOCATION_PATH:
				case TElXPathNode.NODE_RELATIVE_LOCATION_PATH:
				case TElXPathNode.NODE_PREDICATE:
				case TElXPathNode.NODE_FILTER_EXPR:
					Result = null;
					BooleanResult = null;
					NumberResult = null;
					ListResult = null;
					CurrThis.GetResult(Context, List, ref iResultType, ref ListResult, ref BooleanResult, ref NumberResult, ref Result);
					if (iResultType == TElXPathNode.RESULT_ARRAYLIST)
					{
						if (ListResult != null)
						{
							Result = CurrThis.string_func(ListResult);
							object tempObject = ListResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							ListResult = (ArrayList)tempObject;
						}
					}
					else
						if (iResultType == TElXPathNode.RESULT_BOOLEAN)
					{
						if (BooleanResult != null)
						{
							Result = CurrThis.string_func(BooleanResult);
							object tempObject = BooleanResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							BooleanResult = (TElBoolean)tempObject;
						}
					}
					else
						if (iResultType == TElXPathNode.RESULT_NUMBER)
					{
						if (NumberResult != null)
						{
							Result = CurrThis.string_func(NumberResult);
							object tempObject = NumberResult;
							SBUtils.__Global.FreeAndNil(ref tempObject);
							NumberResult = (TElNumber)tempObject;
						}
					}
					if (Result == null)
					{
						Result = new TElString();
						Result.m_bIsNaN = true;
					}
					break;
				default:
					Result = new TElString();
					Result.m_bIsNaN = true;
					break;
			}
			return Result;
		}

		/// <summary>
		/// Sets every out parameter to null and iType to -1 first, so a caller sees exactly one
		/// filled slot matching iType. Boolean and numeric kinds are evaluated with InList.
		/// Function calls and variable references let their subclass choose the result kind. Any
		/// other type raises EElXMLPathError.
		/// </summary>
		public void GetResult(TElXMLDOMNode Context, ArrayList InList, ref int iType, ref ArrayList List, ref TElBoolean Boolean, ref TElNumber Number, ref TElString sString)
		{
			TElXPathNode CurrThis = this;

			List = null;
			Boolean = null;
			Number = null;
			sString = null;
			iType = -1;
			switch (m_iNodeType)
			{
				case TElXPathNode.NODE_ABSOLUTE_LOCATION_PATH:
				case TElXPathNode.NODE_RELATIVE_LOCATION_PATH:
				case TElXPathNode.NODE_UNION_EXPR:
				case TElXPathNode.NODE_PATH_EXPR:
				case TElXPathNode.NODE_FILTER_EXPR:
					// Location paths and filters are evaluated with a new one-element list holding
					// only Context, not InList. The list is freed after evaluation, while the node
					// list it returns goes to the caller.
					iType = TElXPathNode.RESULT_ARRAYLIST;
					ArrayList ContextList = new ArrayList();
					ContextList.Add(Context);
					List = CurrThis.GetResultList(ContextList);
					object tempObject = ContextList;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					ContextList = (ArrayList)tempObject;
					break;
				case TElXPathNode.NODE_OR_EXPR:
				case TElXPathNode.NODE_AND_EXPR:
				case TElXPathNode.NODE_EQUALITY_EXPR:
				case TElXPathNode.NODE_RELATIONAL_EXPR:
					iType = TElXPathNode.RESULT_BOOLEAN;
					Boolean = CurrThis.GetResultBoolean(Context, InList);
					break;
				case TElXPathNode.NODE_ADDITIVE_EXPR:
				case TElXPathNode.NODE_MULTIPLICATIVE_EXPR:
				case TElXPathNode.NODE_UNARY_EXPR:
				case TElXPathNode.NODE_NUMBER:
					iType = TElXPathNode.RESULT_NUMBER;
					Number = CurrThis.GetResultNumber(Context, InList);
					break;
				case TElXPathNode.NODE_FUNCTION_CALL:
					(this as TElFunctionCallNode).GetResultLocal(Context, InList, ref iType, ref List, ref Boolean, ref Number, ref sString);
					break;
				case TElXPathNode.NODE_LITERAL:
					iType = TElXPathNode.RESULT_STRING;
					sString = CurrThis.GetResultString(Context, List);
					break;
				case TElXPathNode.NODE_VARIABLE_REFERENCE:
					(this as TElVariableReferenceNode).GetResultLocal(Context, InList, ref iType, ref List, ref Boolean, ref Number, ref sString);
					break;
				default:
					throw new SBXMLDefs.EElXMLPathError(725082, "Invalid node type");
			}
		}
	}
}
