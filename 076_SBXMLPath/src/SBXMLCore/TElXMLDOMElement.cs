/*
 * Implements the element node of an in-memory XML DOM. It parses an element's start tag,
 * attributes and children through the owner document's shared parser, writes them back out plainly
 * or in canonical form, and manages attributes and namespace prefixes. Parsing and writing go
 * through Parser(), whose input codec, position and output codec (fOEnc) are swapped in and
 * restored around InnerXML and canonical output. A prefix is resolved on demand by walking xmlns:
 * declarations up the ancestor chain (GetCurrentNSURI). UpdatePrefix re-derives prefixes after
 * attribute changes unless fDisablePrefixUpdate is set. The exclusive and inclusive-with-ancestors
 * canonical paths decorate a deep clone rather than the live element.
 */
using System;

using SBSharedResource;
using SBUtils;
using SBXMLCharsets;
using SBConstants;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;

namespace SBXMLCore
{
	/// <summary>
	/// Element node. After a parse, fNodeName holds only the local name and fPrefix the prefix, so
	/// GetNodeName rebuilds the qualified name whenever it is needed.
	/// </summary>
	public class TElXMLDOMElement : TElXMLDOMNode
	{
		/// <summary>
		/// NodeType codes that this class reports for itself and tests children and ancestors
		/// against.
		/// </summary>
		private const int NodeTypeElement = 1;
		private const int NodeTypeText = 3;
		private const int NodeTypeCDATA = 4;
		private const int NodeTypeEntityReference = 5;
		private const int NodeTypePI = 7;
		private const int NodeTypeComment = 8;
		private const int NodeTypeDocument = 9;

		/// <summary>
		/// Codes returned by the parser's CheckForMulti for the kind of markup at the current
		/// position; any other result is treated as text.
		/// </summary>
		private const int TagEntityReference = 3;
		private const int TagElement = 4;
		private const int TagEnd = 7;
		private const int TagPI = 8;
		private const int TagCDATA = 9;
		private const int TagComment = 10;

		/// <summary>
		/// Output method codes. MethodNone and MethodMinCanon write attributes in stored order and
		/// use the empty-element form; the other methods sort attributes and always write an end
		/// tag.
		/// </summary>
		private const short MethodNone = 0;
		private const short MethodCanon = 1;
		private const short MethodCanonComments = 2;
		private const short MethodExclCanon = 3;
		private const short MethodExclCanonComments = 4;
		private const short MethodMinCanon = 5;

		/// <summary>
		/// Mode values handed to ParseInnerXMLFromStream by SetInnerXML and to ReloadData by
		/// InnerText.
		/// </summary>
		private const short InnerXMLParseMode = 7;
		private const short CharacterDataReloadMode = 4;

		/// <summary>
		/// Error code carried by EXMLDOMSyntax when an attribute name is empty.
		/// </summary>
		private const int NamespaceErrorCode = 725045;

		/// <summary>
		/// Namespace URI this element is bound to; SetAttributeNS and UpdatePrefix can rewrite it.
		/// </summary>
		protected internal string fNamespaceURI;
		protected internal string fNodeName;
		protected internal string fPrefix;
		/// <summary>
		/// Ends of the child chain; children are walked from fFirstChild through NextSibling.
		/// </summary>
		protected internal TElXMLDOMNode fFirstChild;
		protected internal TElXMLDOMNode fLastChild;
		/// <summary>
		/// Created on first request by GetChildNodes and freed in Destroy.
		/// </summary>
		protected internal TElXMLDOMNodeList fChildNodes;
		/// <summary>
		/// Attributes in document order. The attribute methods below keep each attribute's
		/// fRelativeIndex equal to its position in this map.
		/// </summary>
		protected internal TElXMLDOMNamedNodeMap fAttributes;
		/// <summary>
		/// When set, UpdatePrefix returns at once, so declarations can be added to a clone without
		/// its prefixes being rewritten partway through.
		/// </summary>
		protected internal bool fDisablePrefixUpdate;
		/// <summary>
		/// Marks an element prepared for exclusive canonical output. InternalSaveToStream then adds
		/// no xmlns declarations, GetOuterXMLCanonical takes its direct path, and
		/// IsRedundantNamespaceDeclaration keeps empty declarations that no ancestor repeats.
		/// </summary>
		protected internal bool fExclCanon;

		protected internal override int GetNodeType()
		{
			return NodeTypeElement;
		}

		protected internal override string GetLocalName()
		{
			return fNodeName;
		}

		/// <summary>
		/// Qualified name. For example, fPrefix "ds" and fNodeName "Signature" give "ds:Signature";
		/// an empty prefix gives "Signature" alone.
		/// </summary>
		protected internal override string GetNodeName()
		{
			string Result;
			if (SBStrUtils.__Global.StringIsEmpty(fPrefix))
			{
				Result = fNodeName;
			}
			else
			{
				Result = fPrefix + ":" + fNodeName;
			}
			return Result;
		}

		protected internal override string GetPrefix()
		{
			return fPrefix;
		}

		protected internal override string GetNamespaceURI()
		{
			return fNamespaceURI;
		}

		protected internal override TElXMLDOMNode GetFirstChild()
		{
			return fFirstChild;
		}

		protected internal override TElXMLDOMNode GetLastChild()
		{
			return fLastChild;
		}

		protected internal override void SetFirstChild(TElXMLDOMNode Node)
		{
			fFirstChild = Node;
		}

		protected internal override void SetLastChild(TElXMLDOMNode Node)
		{
			fLastChild = Node;
		}

		/// <summary>
		/// Resets the chain ends after the base class clears the children, so GetFirstChild and
		/// GetLastChild report no children.
		/// </summary>
		protected internal override void ClearChilds()
		{
			base.ClearChilds();
			fFirstChild = null;
			fLastChild = null;
		}

		/// <summary>
		/// Built on first request and then reused on later calls.
		/// </summary>
		protected internal override TElXMLDOMNodeList GetChildNodes()
		{
			if (fChildNodes == null)
			{
				fChildNodes = new TElXMLDOMNodeList(this, "*", false);
			}
			return fChildNodes;
		}

		/// <summary>
		/// Starts with empty names and an empty attribute map bound to aOwner. Children are
		/// attached later by parsing or by AppendChild.
		/// </summary>
		protected internal TElXMLDOMElement(TElXMLDOMDocument aOwner)
			: base(aOwner)
		{
			fNodeName = SBXMLDefs.__Global.EmptyXMLString;
			fPrefix = SBXMLDefs.__Global.EmptyXMLString;
			fNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			fAttributes = new TElXMLDOMNamedNodeMap(aOwner, this);
			fDisablePrefixUpdate = false;
			fExclCanon = false;
			fFirstChild = null;
			fLastChild = null;
			fChildNodes = null;
		}

		/// <summary>
		/// Reads child nodes until the matching end tag or the end of input. For each child it
		/// detects the kind of markup, creates a placeholder node of that kind and appends it. It
		/// then rewinds the parser to where the markup began and lets the child parse itself; a
		/// child that fails to parse stops the loop. The end tag is compared with fNodeName as it
		/// stands at the time of the call.
		/// </summary>
		protected internal void ParseInnerXMLFromStream(short Mode)
		{
			string EndName = null;
			TElXMLDOMNode CurrChild = null;

			try
			{
				while (true)
				{
					if (Parser().sEOF())
					{
						break;
					}
					// Position from before CheckForMulti reads the opener, so the child can
					// re-read its markup from the start.
					int SavedPos = (int)Parser().LastPos;
					int ChildType = Parser().CheckForMulti(new int[] { 
						TagEnd, TagPI, TagCDATA, TagComment, TagEntityReference, TagElement
						}, false);

					if (ChildType == TagEnd)
					{
						// A missing name after "</" ends the parse quietly, without raising an
						// error.
						if (!Parser().GetNMtok(ref EndName))
						{
							return;
						}
						// Nesting is checked by name only. For example, "<a><b></a>" raises here
						// while b's children are being parsed, because "b" differs from "a".
						if (fNodeName != EndName)
						{
							Parser().RaiseExc("TElXMLDOMElement: closing tag name mismatch: [" + fNodeName + "] vs [" + EndName + "]");
						}
						Parser().SkipBlank();
						if (!Parser().CheckFor(">", false))
						{
							Parser().RaiseExc("TElXMLDOMElement: \">\" expected");
						}
						return;
					}
					if (ChildType == TagPI)
					{
						// Each kind gets a placeholder node with dummy content; the node's own
						// parse then reads the actual markup.
						CurrChild = fOwnerDocument.CreateProcessingInstruction(" ", "");
					}
					else if (ChildType == TagCDATA)
					{
						CurrChild = fOwnerDocument.CreateCDATASection("");
					}
					else if (ChildType == TagComment)
					{
						CurrChild = fOwnerDocument.CreateComment("");
					}
					else if (ChildType == TagEntityReference)
					{
						CurrChild = fOwnerDocument.CreateEntityReference(" ");
					}
					else if (ChildType == TagElement)
					{
						CurrChild = fOwnerDocument.CreateElementNS("", " ");
					}
					else
					{
						// Any other code, including no match, is taken as character data.
						CurrChild = fOwnerDocument.CreateTextNode("");
					}

					// The child is appended before it parses. Its parse then runs with the parent
					// link set, which namespace lookups up the ancestor chain depend on.
					AppendChild(CurrChild);
					// Rewind to the start of the markup and reload the current character, so the
					// child sees the whole markup.
					Parser().sPos = SavedPos;
					Parser().NextChar();
					// A failed child ends the loop; the trailing-text check below still runs.
					if (!CurrChild.SafeParseFromStream(Mode, false))
					{
						break;
					}
				}

				// If input ran out while FLastCharUsed is false, what remains is parsed as a final
				// text node, and a failure there raises.
				if (Parser().sEOF()
					&& (!Parser().FLastCharUsed))
				{
					CurrChild = fOwnerDocument.CreateTextNode("");
					AppendChild(CurrChild);
					if (!CurrChild.SafeParseFromStream(Mode, false))
					{
						Parser().RaiseExc("TElXMLDOMElement: parsing error");
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref EndName);
			}
		}

		/// <summary>
		/// Parses this element at the parser's current position; with aReload it re-parses from the
		/// saved fPosInStream instead. It returns false when the input does not start with '&lt;'
		/// or no name follows it. A fresh parse reads attributes up to '&gt;' or '/&gt;', resolves
		/// the prefixed attributes, then parses children unless the tag closed itself. A reload
		/// instead reloads the children and re-parses the existing attributes. Both paths then
		/// split the name and resolve the element's namespace last, and record the span in
		/// fLenInStream.
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			TElXMLDOMAttr Attr;
			string cur_att_name = null;
			int i;
			bool ended;
			bool Result = false;

			if (aReload)
			{
				// Reload: jump back to where this element was first read.
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
			{
				// First parse: remember the start so a later reload can find it.
				fPosInStream = (int)Parser().LastPos;
			}
			try
			{
				ended = false;
				if (Parser().CheckFor("<", false))
				{
					if (!Parser().GetNMtok(ref cur_att_name))
					{
						return Result;
					}
					// Holds the full qualified name until the split below, so the end-tag check in
					// ParseInnerXMLFromStream compares qualified names.
					fNodeName = cur_att_name;
					int tag_head_end;
					if (aReload)
					{
						// Reload children
						if (!ReloadChildrenFromStream(Mode))
						{
							Parser().RaiseExc("Can't reload children of \"" + fNodeName + "\"");
						}

						// Loops in this file follow one pattern for indices 0..Count-1: the end is
						// bumped by one and the do-while stops when i reaches it. For example,
						// Count 3 gives an end of 2, raised to 3, so i runs 0, 1, 2; with Count 0
						// the body never runs.
						tag_head_end = fAttributes.Count - 1;
						i = 0;
						if (i <= tag_head_end)
						{
							tag_head_end++;
							do
							{
								Attr = fAttributes.get_ItemDefault(i) as TElXMLDOMAttr;
								Attr.ParseFromStream(Mode, true);
								i++;
							} while (i != tag_head_end);
						}
					}
					else
					{
						while (true)
						{
							// Each pass skips whitespace, then either closes the tag ('/>' marks
							// it empty, '>' means children follow) or expects an attribute name
							// here.
							Parser().SkipBlank();
							if (Parser().sEOF())
							{
								// An unterminated start tag raises rather than returning false.
								Parser().RaiseExc("TElXMLDOMElement: premature end of stream");
							}
							if (Parser().CheckFor("/>", false))
							{
								ended = true;
								break;
							}
							else if (Parser().CheckFor(">", false))
							{
								break;
							}
							else
							{
								if (!__Global.isXMLnmtok1(Parser().Last))
								{
									Parser().RaiseExc("TElXMLDOMElement: name expected");
								}
							}
							Attr = fOwnerDocument.CreateAttributeNS("", " ");

							// A failed attribute parse leaves the attribute loop without an error,
							// and the tag is then treated as having children.
							if (!Attr.SafeParseFromStream(Mode, false))
							{
								break;
							}

							Attributes.SetNamedItemNS(Attr);
						}

						// Prefixed attributes are resolved only after all attributes are read,
						// because a declaration may follow its use. For example, <e p:a="1"
						// xmlns:p="u"> still resolves p:a to "u". Declarations themselves are
						// skipped.
						tag_head_end = Attributes.Count - 1;
						i = 0;
						if (i <= tag_head_end)
						{
							tag_head_end++;

							do
							{
								Attr = fAttributes.get_ItemDefault(i) as TElXMLDOMAttr;
								string __temp = Attr.Prefix;
								if (((__temp != null) ? __temp.Length : 0) > 0 && Attr.Prefix != "xmlns")
								{
									Attr.fNamespaceURI = GetCurrentNSURI(Attr.Prefix);
								}
								i++;

							} while (i != tag_head_end);
						}

						// A self-closing tag has no content to read.
						if (!ended)
						{
							ParseInnerXMLFromStream(Mode);
						}
					}

					// The split happens only after the children are parsed. Namespace resolution
					// checks this element's own declarations first, then its ancestors'.
					fPrefix = __Global.XMLGetPrefix(fNodeName);
					fNodeName = __Global.XMLGetLocalName(fNodeName);
					fNamespaceURI = GetCurrentNSURI(fPrefix);

					// Span from the start position to where the parser now stands, covering the
					// children and the end tag.
					fLenInStream = (int)(Parser().LastPos - fPosInStream);

					Result = true;
				}
				else
				{
					// The input does not start an element, so the result is false.
					Result = false;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref cur_att_name);
			}

			return Result;
		}

		/// <summary>
		/// Writes this element and its subtree to the parser's output. Unless fExclCanon is set, it
		/// first adds xmlns declarations to the live attributes: one for its own prefix and one for
		/// each attribute prefix that does not resolve to the bound URI. Plain and minimal output
		/// write attributes in map order and use "/&gt;" for an empty element. Canonical methods
		/// add document-type defaults, sort the attributes, drop redundant namespace declarations
		/// and always write a separate end tag.
		/// </summary>
		protected internal override void InternalSaveToStream(short aMethod)
		{
			int i;
			TElXMLDOMNode Child;
			System.Collections.ArrayList atts, AppendedAtts, att2;
			TElXMLDOMAttr Attr;
			string attr_prefix = null;
			int tag_head_end;

			if (!fExclCanon)
			{
				// Update namespace definitions
				if (GetCurrentNSURI(fPrefix) != fNamespaceURI)
				{
					// For example, an element with prefix "a" bound to "u" and no xmlns:a in scope
					// gets xmlns:a="u" added to itself.
					SetAttributeNS("", "xmlns" + ":" + fPrefix, fNamespaceURI);
				}

				try
				{
					tag_head_end = fAttributes.Count - 1;
					i = 0;
					if (i <= tag_head_end)
					{
						tag_head_end++;
						do
						{
							Attr = fAttributes.get_ItemDefault(i) as TElXMLDOMAttr;
							attr_prefix = Attr.Prefix;

							string __temp = attr_prefix;
							// An attribute prefix is declared only when it resolves to a different
							// URI and this element does not already carry an xmlns:p attribute. An
							// existing but conflicting xmlns:p on this element is left as it is.
							if (((__temp != null) && __temp.Length > 0) && attr_prefix != "xmlns" && GetCurrentNSURI(attr_prefix) != Attr.NamespaceURI
								&& !HasAttribute("xmlns" + ":" + attr_prefix))
							{
								SetAttributeNS("", "xmlns" + ":" + attr_prefix, Attr.NamespaceURI);
							}

							i++;
						} while (i != tag_head_end);
					}
				}
				finally
				{
					SBUtils.__Global.ReleaseString(ref attr_prefix);
				}
			}

			// Plain and minimal-canonical output.
			if (aMethod == MethodNone || aMethod == MethodMinCanon)
			{

				Parser().Write('<');
				Parser().Write(GetNodeName());

				tag_head_end = fAttributes.Count - 1;
				i = 0;
				if (i <= tag_head_end)
				{
					tag_head_end++;
					do
					{
						Parser().Write(' ');
						(fAttributes.get_ItemDefault(i) as TElXMLDOMAttr).SafeSaveToStream(aMethod);
						i++;
					} while (i != tag_head_end);
				}

				// An element without children uses the empty-element form, e.g. <a x="1"/>.
				if (HasChildNodes())
				{
					Parser().Write('>');

					Child = fFirstChild;
					while (true)
					{
						if (Child == null)
						{
							break;
						}
						Child.SafeSaveToStream(aMethod);
						Child = Child.NextSibling;
					}

					Parser().Write("</");
					Parser().Write(GetNodeName());
					Parser().Write('>');
				}
				else
				{
					Parser().Write("/>");
				}
			}
			else
			{
				// Canonical output: attributes are collected, merged with defaults and sorted
				// before they are written.
				Parser().Write('<');
				Parser().Write(GetNodeName());

				// Sort all attributes and their children
				atts = new System.Collections.ArrayList();
				AppendedAtts = new System.Collections.ArrayList();

				try
				{
					tag_head_end = fAttributes.Count - 1;
					i = 0;
					if (i <= tag_head_end)
					{
						tag_head_end++;
						do
						{
							atts.Add(fAttributes.get_ItemDefault(i));
							i++;
						} while (i != tag_head_end);
					}

					// Document-type defaults missing from this element become temporary
					// attributes, so they appear in the output. An entry applies when its s1
					// equals the local name and its s2 is not already an attribute here.
					// AppendedAtts records these temporary attributes so they can be freed later;
					// atts only borrows the element's own attributes.
					if (fOwnerDocument.DocumentType != null)
					{
						att2 = fOwnerDocument.DocumentType.fDefAttrs;
						tag_head_end = att2.Count - 1;
						i = 0;
						if (i <= tag_head_end)
						{
							tag_head_end++;
							do
							{
								if (fNodeName == (att2[i] as tRandomData2).s1
										&& !HasAttribute((att2[i] as tRandomData2).s2))
								{
									Attr = fOwnerDocument.CreateAttribute((att2[i] as tRandomData2).s2);
									Attr.Value = (att2[i] as tRandomData2).s3;
									atts.Add(Attr);
									AppendedAtts.Add(Attr);
								}
								i++;
							} while (i != tag_head_end);
						}
					}

					atts.Sort(new TAttCmp());

					// This loop runs i from 1 to Count and reads atts[i - 1].
					tag_head_end = atts.Count;
					i = 1;
					if (i <= tag_head_end)
					{
						tag_head_end++;
						do
						{
							Attr = atts[i - 1] as TElXMLDOMAttr;
							// A namespace declaration that IsRedundantNamespaceDeclaration reports
							// as redundant is not written; the empty branch writes nothing.
							if (Attr.Prefix == "xmlns" && IsRedundantNamespaceDeclaration(Attr.GetNodeName(), Attr.NodeValue))
							{
							}
							else
							{
								Parser().Write(' ');
								Attr.SafeSaveToStream(aMethod);
							}
							i++;
						} while (i != tag_head_end);
					}

					// Only the temporary default attributes are freed; the element's own
					// attributes stay in fAttributes.
					tag_head_end = AppendedAtts.Count - 1;
					i = 0;
					if (i <= tag_head_end)
					{
						tag_head_end++;
						do
						{
							(AppendedAtts[i] as TElXMLDOMAttr).Free();
							AppendedAtts[i] = null;
							i++;
						} while (i != tag_head_end);
					}
				}
				finally
				{
					object TempObject = AppendedAtts;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					AppendedAtts = (System.Collections.ArrayList)TempObject;
					TempObject = atts;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					atts = (System.Collections.ArrayList)TempObject;
				}

				Parser().Write('>');

				if (HasChildNodes())
				{
					Child = fFirstChild;

					while (true)
					{
						if (Child == null)
						{
							break;
						}
						Child.SafeSaveToStream(aMethod);
						Child = Child.NextSibling;
					}
				}

				// Canonical output always writes an explicit end tag, e.g. <a></a> instead of
				// <a/>.
				Parser().Write("</");
				Parser().Write(GetNodeName());
				Parser().Write('>');
			}
		}

		/// <summary>
		/// Re-derives the prefixes of this element and its attributes. If the element has a URI
		/// that its prefix does not resolve to, it takes the empty prefix when the default
		/// namespace matches. Otherwise it takes the name of the nearest matching xmlns:p
		/// declaration (searching from here upward) that still resolves to that URI; if none
		/// matches, the prefix is kept. If the URI is empty or already matches, the URI is set to
		/// whatever the prefix resolves to. Attributes are treated the same way, except that an
		/// unprefixed one is in no namespace. Deep repeats this for child elements.
		/// </summary>
		protected internal void UpdatePrefix(bool Deep)
		{
			TElXMLDOMNode CurrSibling;
			TElXMLDOMElement CurrParent;
			TElXMLDOMAttr CurrAttr;
			string AttName = null;
			string AttValue = null;
			string Fqns = null;
			int i, j;
			bool Found;

			// Set while canonical code adds declarations to a clone, so the clone's prefixes are
			// not rewritten during that work.
			if (fDisablePrefixUpdate)
			{
				return;
			}

			Fqns = GetCurrentNSURI(fPrefix);
			try
			{
				string __temp = fNamespaceURI;
				if (((__temp != null) ? __temp.Length : 0) > 0 && Fqns != fNamespaceURI)
				{
					// A matching default namespace wins over any prefixed declaration.
					if (GetCurrentNSURI("") == fNamespaceURI)
					{
						fPrefix = "";
					}
					else
					{
						CurrParent = this;
						AttValue = fPrefix;
						while (true)
						{
							if (!(CurrParent != null && CurrParent.NodeType == NodeTypeElement))
							{
								break;
							}
							AttName = "";
							Found = false;
							j = CurrParent.fAttributes.Count - 1;
							i = 0;
							if (i <= j)
							{
								j++;
								do
								{
									// The third test rejects a declaration that a nearer
									// declaration of the same prefix, with another value, hides at
									// this element. For example, prefix "a", URI "u", no xmlns:a,
									// and xmlns:b="u" on the parent: "b" is chosen.
									if (CurrParent.fAttributes.get_ItemDefault(i).Prefix == "xmlns"
											&& CurrParent.fAttributes.get_ItemDefault(i).NodeValue == fNamespaceURI
											&& GetCurrentNSURI(CurrParent.fAttributes.get_ItemDefault(i).LocalName) == fNamespaceURI)
									{
										AttName = CurrParent.fAttributes.get_ItemDefault(i).LocalName;
										Found = true;
										break;
									}
									i++;
								} while (i != j);
							}
							if (Found)
							{
								AttValue = AttName;
								break;
							}
							CurrParent = CurrParent.ParentNode as TElXMLDOMElement;
						}
						fPrefix = AttValue;
					}
				}
				else
				{
					// Empty or already consistent URI: the URI follows the prefix, so an element
					// without a URI picks up what its prefix resolves to.
					fNamespaceURI = Fqns;
				}

				j = fAttributes.Count - 1;
				i = 0;
				if (i <= j)
				{
					j++;
					do
					{
						CurrAttr = fAttributes.get_ItemDefault(i) as TElXMLDOMAttr;
						string __temp1 = CurrAttr.fPrefix;
						// Namespace declarations themselves are left untouched.
						if (((__temp1 != null) ? __temp1.Length : 0) == 0 || CurrAttr.fPrefix != "xmlns")
						{
							AttValue = CurrAttr.fPrefix;
							string __temp2 = AttValue;
							if (((__temp2 != null) ? __temp2.Length : 0) > 0)
							{
								Fqns = GetCurrentNSURI(AttValue);
							}
							else
							{
								// An unprefixed attribute gets no namespace, not the default one.
								Fqns = "";
							}
							string __temp3 = CurrAttr.fNamespaceURI;
							if (((__temp3 != null) ? __temp3.Length : 0) > 0 && Fqns != CurrAttr.fNamespaceURI)
							{
								CurrParent = this;
								while (true)
								{
									if (!(CurrParent != null && CurrParent.NodeType == NodeTypeElement))
									{
										break;
									}
									AttName = "";
									Found = false;
									int tagn_head_end = CurrParent.fAttributes.Count - 1;
									int tagn_loop = 0;
									if (tagn_loop <= tagn_head_end)
									{
										tagn_head_end++;
										do
										{
											// Same search as for the element, plus a requirement
											// that the declaration carry a prefix, because
											// attributes cannot use the default namespace.
											if (CurrParent.fAttributes.get_ItemDefault(tagn_loop).Prefix == "xmlns"
													&& CurrParent.fAttributes.get_ItemDefault(tagn_loop).NodeValue
													== fAttributes.get_ItemDefault(i).NamespaceURI
													&& !string.IsNullOrEmpty(CurrParent.fAttributes.get_ItemDefault(tagn_loop).LocalName)
													&& GetCurrentNSURI(CurrParent.fAttributes
													.get_ItemDefault(tagn_loop).LocalName) == CurrAttr.fNamespaceURI)
											{
												AttName = CurrParent.fAttributes.get_ItemDefault(tagn_loop).LocalName;
												Found = true;
												break;
											}
											tagn_loop++;
										} while (tagn_loop != tagn_head_end);
									}
									if (Found)
									{
										AttValue = AttName;
										break;
									}
									CurrParent = CurrParent.ParentNode as TElXMLDOMElement;
								}
								CurrAttr.fPrefix = AttValue;
							}
							else
							{
								CurrAttr.fNamespaceURI = Fqns;
							}
						}
						i++;
					} while (i != j);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref AttName);
				SBUtils.__Global.ReleaseString(ref AttValue);
				SBUtils.__Global.ReleaseString(ref Fqns);
			}

			// Deep: recurse into child elements only; other child kinds are skipped.
			if (Deep)
			{
				CurrSibling = FirstChild;
				while (true)
				{
					if (CurrSibling == null)
					{
						break;
					}
					if (CurrSibling.NodeType == NodeTypeElement)
					{
						(CurrSibling as TElXMLDOMElement).UpdatePrefix(true);
					}
					CurrSibling = CurrSibling.NextSibling;
				}
			}
		}

		protected internal override TElXMLDOMNamedNodeMap GetAttributes()
		{
			return fAttributes;
		}

		/// <summary>
		/// Serialises the children, not the element itself, with MethodNone into a temporary string
		/// codec set as the parser's output. For example, a text child "hi" followed by an empty
		/// element b gives "hi&lt;b/&gt;". If the document has no parser, one is created here and
		/// left in place. The output codec is detached again in finally, even on failure.
		/// </summary>
		protected internal string GetInnerXML()
		{
			SBXMLCharsets.TElXMLStringCodec StrEnc;
			TElXMLDOMNode Child;
			string Result;

			if (!HasChildNodes())
			{
				Result = "";
				return Result;
			}
			if (fOwnerDocument.fParser == null)
			{
				fOwnerDocument.fParser = new TElXMLParser(OwnerDocument, false, "", true);
			}
			StrEnc = new SBXMLCharsets.TElXMLStringCodec();
			try
			{
				fOwnerDocument.fParser.fOEnc = StrEnc;
				Child = fFirstChild;
				while (true)
				{
					if (Child == null)
					{
						break;
					}
					Child.InternalSaveToStream(MethodNone);
					Child = Child.NextSibling;
				}
				Result = StrEnc.Data;
			}
			finally
			{
				fOwnerDocument.fParser.fOEnc = null;
				object TempObject = StrEnc;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				StrEnc = (SBXMLCharsets.TElXMLStringCodec)TempObject;
			}

			return Result;
		}

		/// <summary>
		/// Replaces all children with nodes parsed from Value. Existing children are freed first,
		/// so an empty or null Value only clears the element. Parsing borrows the document's
		/// parser: the document and parser encodings point at a string codec holding Value, and the
		/// position starts at 0. Afterwards the old encoding comes back, along with the previous
		/// position when there was an old encoding. A parser created just for this call is freed
		/// again.
		/// </summary>
		protected internal void SetInnerXML(string Value)
		{
			TElXMLDOMNode Next, Child;
			SBXMLCharsets.TElXMLCodec OldEnc;
			SBXMLCharsets.TElXMLStringCodec CurrEnc;

			if (HasChildNodes())
			{
				Child = fFirstChild;
				while (true)
				{
					if (Child == null)
					{
						break;
					}
					// Next is read before the child is freed.
					Next = Child.NextSibling;
					object TempObject = Child;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Child = (TElXMLDOMNode)TempObject;
					Child = Next;
				}
				// The chain ends are cleared because the freed children must not be reached
				// through them.
				fFirstChild = null;
				fLastChild = null;
			}

			string __temp = Value;
			if (((__temp != null) ? __temp.Length : 0) == 0)
			{
				return;
			}

			bool CreatedParser;
			if (fOwnerDocument.fParser == null)
			{
				fOwnerDocument.fParser = new TElXMLParser(OwnerDocument, false, "", true);
				CreatedParser = true;
			}
			else
			{
				CreatedParser = false;
			}
			OldEnc = fOwnerDocument.fEnc;
			CurrEnc = new SBXMLCharsets.TElXMLStringCodec();
			int SavedPos = 0;
			try
			{
				CurrEnc.Data = Value;
				// Saved so the earlier input position can be restored after the borrowed parse.
				SavedPos = (int)Parser().LastPos;
				fOwnerDocument.fEnc = CurrEnc;
				Parser().fDocEnc = CurrEnc;
				Parser().sPos = 0;
				Parser().NextChar();
				ParseInnerXMLFromStream(InnerXMLParseMode);
			}
			finally
			{
				fOwnerDocument.fEnc = OldEnc;
				Parser().fDocEnc = OldEnc;
				object TempObject = CurrEnc;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				CurrEnc = (SBXMLCharsets.TElXMLStringCodec)TempObject;

				// Without an earlier encoding there is no previous input to return to.
				if (OldEnc != null)
				{
					Parser().sPos = SavedPos;
					Parser().NextChar();
				}
				if (CreatedParser)
				{
					TempObject = fOwnerDocument.fParser;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					fOwnerDocument.fParser = (TElXMLParser)TempObject;
				}
			}
		}

		/// <summary>
		/// Descendant text joined with no separator; see InnerText.
		/// </summary>
		protected internal string GetTextContent()
		{
			return InnerText("");
		}

		/// <summary>
		/// Removes children from the end until none remain, then adds Value as text through
		/// AddTextToXMLElement.
		/// </summary>
		protected internal void SetTextContent(string Value)
		{
			while (true)
			{
				if (fLastChild == null)
				{
					break;
				}
				RemoveChild(fLastChild);
			}
			SBXMLUtils.__Global.AddTextToXMLElement(Value, this);
		}

		/// <summary>
		/// Frees the child list, which may never have been created, and the attribute map before
		/// the base class cleans up.
		/// </summary>
		public override void Destroy()
		{
			object TempObject;
			if (fChildNodes != null)
			{
				TempObject = fChildNodes;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				fChildNodes = (TElXMLDOMNodeList)TempObject;
			}
			TempObject = fAttributes;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			fAttributes = (TElXMLDOMNamedNodeMap)TempObject;
			SBUtils.__Global.ReleaseString(ref fNamespaceURI);
			SBUtils.__Global.ReleaseString(ref fPrefix);
			SBUtils.__Global.ReleaseString(ref fNodeName);
			base.Destroy();
		}

		/// <summary>
		/// Creates a copy owned by aCloneOwner with the same names and a deep copy of each non-null
		/// attribute; children are copied only when Deep is set. Attributes are added straight to
		/// the map, so UpdatePrefix does not run and the clone's prefixes stay as copied.
		/// fExclCanon and fDisablePrefixUpdate start out false on the clone.
		/// </summary>
		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMNode CurrAttr;

			TElXMLDOMNode Result = new TElXMLDOMElement(aCloneOwner);

			((Result as TElXMLDOMElement)).fPrefix = fPrefix;
			((Result as TElXMLDOMElement)).fNamespaceURI = fNamespaceURI;
			((Result as TElXMLDOMElement)).fNodeName = fNodeName;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					CurrAttr = fAttributes.get_ItemDefault(tagn_loop);
					if (CurrAttr != null)
					{
						((Result as TElXMLDOMElement)).fAttributes.Add(CurrAttr.CloneNode(true, aCloneOwner));
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}

			if (Deep)
			{
				CloneChildren(Result, aCloneOwner);
			}

			return Result;
		}

		/// <summary>
		/// Removes and frees the first attribute whose qualified name equals aName, then lowers
		/// fRelativeIndex of the attributes after it. For example, removing index 1 of [a, b, c]
		/// leaves c at index 1. No match changes nothing.
		/// </summary>
		public void RemoveAttribute(string aName)
		{
			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NodeName == aName)
					{
						fAttributes.get_ItemDefault(tagn_loop).Free();
						fAttributes.RemoveAt(tagn_loop);
						int tagn_head_end1 = fAttributes.Count - 1;
						int tagn_loop1 = tagn_loop;
						if (tagn_loop1 <= tagn_head_end1)
						{
							tagn_head_end1++;
							do
							{
								fAttributes.get_ItemDefault(tagn_loop1).fRelativeIndex -= 1;
								tagn_loop1++;
							} while (tagn_loop1 != tagn_head_end1);
						}
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}
		}

		/// <summary>
		/// Linear search by qualified name; returns the first match or null.
		/// </summary>
		public TElXMLDOMAttr GetAttributeNode(string aName)
		{
			TElXMLDOMAttr Result = null;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NodeName == aName)
					{
						Result = fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}
			return Result;
		}

		/// <summary>
		/// An attribute with the same qualified name is replaced in place, keeping its position.
		/// The old attribute is returned, not freed, with fRelativeIndex reset to 0. Otherwise
		/// aNewAttr is appended and the result is null. Prefixes are not re-derived.
		/// </summary>
		public TElXMLDOMAttr SetAttributeNode(TElXMLDOMAttr aNewAttr)
		{
			TElXMLDOMAttr OldAttr;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NodeName == aNewAttr.NodeName)
					{
						OldAttr = fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
						fAttributes.set_ItemDefault(tagn_loop, aNewAttr);
						aNewAttr.fRelativeIndex = tagn_loop;
						OldAttr.fRelativeIndex = 0;
						return OldAttr;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}

			aNewAttr.fRelativeIndex = fAttributes.Count;
			fAttributes.Add(aNewAttr);

			return null;
		}

		/// <summary>
		/// Detaches the given attribute, matched by identity rather than name, without freeing it.
		/// It is returned with fRelativeIndex 0; null means it was not on this element.
		/// </summary>
		public TElXMLDOMAttr RemoveAttributeNode(TElXMLDOMAttr aOldAttr)
		{
			TElXMLDOMNode Attr;
			TElXMLDOMAttr Result = null;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					Attr = fAttributes.get_ItemDefault(tagn_loop);
					if ((object)Attr == (object)aOldAttr)
					{
						fAttributes.RemoveAt(tagn_loop);
						Result = Attr as TElXMLDOMAttr;
						int tagn_head_end1 = fAttributes.Count - 1;
						int tagn_loop1 = tagn_loop;
						if (tagn_loop1 <= tagn_head_end1)
						{
							tagn_head_end1++;
							do
							{
								fAttributes.get_ItemDefault(tagn_loop1).fRelativeIndex -= 1;
								tagn_loop1++;
							} while (tagn_loop1 != tagn_head_end1);
						}
						Result.fRelativeIndex = 0;
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}

			return Result;
		}

		public TElXMLDOMNodeList GetElementsByTagName(string aName)
		{
			TElXMLDOMNodeList Result = new TElXMLDOMNodeList(this, aName,
					false, false, false);
			return Result;
		}

		public TElXMLDOMNodeList GetElementsByTagName(string aName, bool Deep)
		{
			TElXMLDOMNodeList Result = new TElXMLDOMNodeList(this, aName,
					false, Deep, false);
			return Result;
		}

		public override bool HasAttributes()
		{
			return fAttributes.Count > 0;
		}

		/// <summary>
		/// Uses the parent as the reference node.
		/// </summary>
		public override string GetOuterXMLCanonical(short aMethod)
		{
			return GetOuterXMLCanonical(aMethod, ParentNode);
		}


		/// <summary>
		/// Prefix-list form, with the parent as the reference node.
		/// </summary>
		public override string GetOuterXMLCanonical(short aMethod, string InclNSPrefixList)
		{
			return GetOuterXMLCanonical(aMethod, InclNSPrefixList, ParentNode);
		}

		/// <summary>
		/// Serialises this element with the given method. Exclusive methods are redirected to the
		/// prefix-list overload with an empty list. Plain and minimal output, and elements already
		/// marked with fExclCanon, are written directly. For inclusive canonical methods, a deep
		/// clone first receives the in-scope declarations and the inherited xml:base, xml:lang and
		/// xml:space values from ReferenceNode and its element ancestors. When the reference is a
		/// document, the fExclCanon path and the clone path write document-level comments and
		/// processing instructions around the element.
		/// </summary>
		public string GetOuterXMLCanonical(short aMethod, TElXMLDOMNode ReferenceNode)
		{
			SBXMLCharsets.TElXMLStringCodec StrEnc;
			TElXMLDOMNode Parent;
			TElXMLDOMElement CloneElem, AncestorElem;
			TElXMLDOMAttr CurrAttr;
			System.Collections.ArrayList DefAttrs;
			string XmlBase, XmlLang, XmlSpace;
			string prefix = null;
			string Result;

			if (aMethod == MethodExclCanon || aMethod == MethodExclCanonComments)
			{
				Result = GetOuterXMLCanonical(aMethod, "", ReferenceNode);
				return Result;
			}

			// A null reference means the parent; a parent that is a document, or none at all,
			// leaves no ancestors to inherit from.
			if (ReferenceNode == null)
			{
				ReferenceNode = ParentNode;
			}
			if (fOwnerDocument.fParser == null)
			{
				fOwnerDocument.fParser = new TElXMLParser(OwnerDocument, false, "", true);
			}

			StrEnc = new SBXMLCharsets.TElXMLStringCodec();
			try
			{
				fOwnerDocument.fParser.fOEnc = StrEnc;

				if (!fExclCanon)
				{
					// Runs on the live element and its descendants, so missing declarations are
					// added to them as well.
					DeclareUnresolvedNamespaces(this, true);
				}

				if (aMethod == MethodNone || aMethod == MethodMinCanon || fExclCanon)
				{
					Parent = null;
					if (fExclCanon)
					{
						// With a document reference, leading comments and PIs are written, and
						// Parent is left on the node after the document element for the trailing
						// pass.
						if (ReferenceNode != null && ReferenceNode.NodeType == NodeTypeDocument)
						{
							Parent = ReferenceNode.FirstChild;
							while (true)
							{
								if (!(Parent != null && Parent.NodeType != NodeTypeElement))
								{
									break;
								}
								if (Parent.NodeType == NodeTypeComment)
								{
									Parent.InternalSaveToStream(aMethod);
								}
								else if (Parent.NodeType == NodeTypePI)
								{
									Parent.InternalSaveToStream(aMethod);
								}
								Parent = Parent.NextSibling;
							}
							if (Parent.NodeType == NodeTypeElement)
							{
								Parent = Parent.NextSibling;
							}
						}
					}
					// The element is written between the leading and trailing document-level
					// nodes.
					InternalSaveToStream(aMethod);
					if (fExclCanon)
					{
						while (true)
						{
							if (Parent == null)
							{
								break;
							}
							if (Parent.NodeType == NodeTypeComment)
							{
								Parent.InternalSaveToStream(aMethod);
							}
							else if (Parent.NodeType == NodeTypePI)
							{
								Parent.InternalSaveToStream(aMethod);
							}
							Parent = Parent.NextSibling;
						}
					}
				}
				else
				{ // only in inclusive c14n mode with parents
					// The clone takes the ancestors' declarations so the live element keeps its
					// own attributes. Prefix updating is suspended while they are copied in.
					CloneElem = CloneNode(true) as TElXMLDOMElement;
					CloneElem.fDisablePrefixUpdate = true;
					XmlBase = "";
					XmlLang = "";
					XmlSpace = "";
					try
					{
						// Walks from ReferenceNode up through element ancestors, and the nearest
						// one wins. An xmlns declaration is copied only if the clone has none of
						// that name yet, and each xml: value is taken only while it is still
						// empty. For example, xml:lang "en" on the parent and "fr" on the
						// grandparent yield "en".
						Parent = ReferenceNode;
						while (true)
						{
							if (!(Parent != null && Parent.NodeType == NodeTypeElement))
							{
								break;
							}
							AncestorElem = Parent as TElXMLDOMElement;
							// An ancestor first gets its own missing declarations so they can be
							// copied; this adds attributes to the live ancestor.
							DeclareUnresolvedNamespaces(AncestorElem, false);
							int tagn_head_end = AncestorElem.fAttributes.Count - 1;
							int tagn_loop = 0;
							if (tagn_loop <= tagn_head_end)
							{
								tagn_head_end++;
								do
								{
									CurrAttr = AncestorElem.fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
									if (CurrAttr.Prefix == "xmlns" && CloneElem.GetAttributeNode(CurrAttr.GetNodeName()) == null)
									{
										CloneElem.SetAttributeNS("", CurrAttr.GetNodeName(), CurrAttr.NodeValue);
									}
									else if (CurrAttr.Prefix == "xml")
									{
										if (CurrAttr.LocalName == "base" && string.IsNullOrEmpty(XmlBase))
										{
											XmlBase = CurrAttr.NodeValue;
										}
										if (CurrAttr.LocalName == "lang" && string.IsNullOrEmpty(XmlLang))
										{
											XmlLang = CurrAttr.NodeValue;
										}
										if (CurrAttr.LocalName == "space" && string.IsNullOrEmpty(XmlSpace))
										{
											XmlSpace = CurrAttr.NodeValue;
										}
									}
									tagn_loop++;
								} while (tagn_loop != tagn_head_end);
							}
							// An ancestor's document-type defaults count only when neither the
							// ancestor nor the clone has that attribute. Default xmlns entries are
							// copied, and xml: entries fill inherited values that are still empty.
							if (fOwnerDocument.DocumentType != null)
							{
								DefAttrs = fOwnerDocument.DocumentType.fDefAttrs;
								int tagn_head_end1 = DefAttrs.Count - 1;
								int tagn_loop1 = 0;
								if (tagn_loop1 <= tagn_head_end1)
								{
									tagn_head_end1++;
									do
									{
										if (AncestorElem.NodeName == (DefAttrs[tagn_loop1] as tRandomData2).s1
												&& !AncestorElem.HasAttribute((DefAttrs[tagn_loop1] as tRandomData2).s2)
												&& !CloneElem.HasAttribute((DefAttrs[tagn_loop1] as tRandomData2).s2))
										{
											prefix = __Global.XMLGetPrefix((DefAttrs[tagn_loop1] as tRandomData2).s2);
											if (prefix == "xmlns")
											{
												CloneElem.SetAttributeNS("", (DefAttrs[tagn_loop1] as tRandomData2).s2, (DefAttrs[tagn_loop1] as tRandomData2).s3);
											}
											else if (prefix == "xml")
											{
												prefix = __Global.XMLGetLocalName((DefAttrs[tagn_loop1] as tRandomData2).s2);
												if (prefix == "base" && string.IsNullOrEmpty(XmlBase))
												{
													XmlBase = (DefAttrs[tagn_loop1] as tRandomData2).s3;
												}
												if (prefix == "lang" && string.IsNullOrEmpty(XmlLang))
												{
													XmlLang = (DefAttrs[tagn_loop1] as tRandomData2).s3;
												}
												if (prefix == "space" && string.IsNullOrEmpty(XmlSpace))
												{
													XmlSpace = (DefAttrs[tagn_loop1] as tRandomData2).s3;
												}
											}
										}
										tagn_loop1++;
									} while (tagn_loop1 != tagn_head_end1);
								}
							}

							Parent = Parent.ParentNode;
						}

						// Inherited xml: values go on the clone only, and only where it has no
						// such attribute, so the element's own value wins.
						string __temp = XmlBase;
						if (((__temp != null) ? __temp.Length : 0) > 0)
						{
							AddAttributeIfMissing(CloneElem, false, "xml:base", XmlBase);
						}
						__temp = XmlLang;
						if (((__temp != null) ? __temp.Length : 0) > 0)
						{
							AddAttributeIfMissing(CloneElem, false, "xml:lang", XmlLang);
						}
						__temp = XmlSpace;
						if (((__temp != null) ? __temp.Length : 0) > 0)
						{
							AddAttributeIfMissing(CloneElem, false, "xml:space", XmlSpace);
						}
					}
					finally
					{
						SBUtils.__Global.ReleaseString(ref XmlBase);
						SBUtils.__Global.ReleaseString(ref XmlLang);
						SBUtils.__Global.ReleaseString(ref XmlSpace);
						SBUtils.__Global.ReleaseString(ref prefix);
					}

					// The clone's subtree then gets any declarations still missing, and prefixes
					// are re-derived with the full set in place.
					DeclareUnresolvedNamespaces(CloneElem, true);
					CloneElem.fDisablePrefixUpdate = false;
					CloneElem.UpdatePrefix(true);

					// Same document-level framing as the fExclCanon path above.
					Parent = null;
					if (ReferenceNode != null && ReferenceNode.NodeType == NodeTypeDocument)
					{
						Parent = ReferenceNode.FirstChild;
						while (true)
						{
							if (!(Parent != null && Parent.NodeType != NodeTypeElement))
							{
								break;
							}
							if (Parent.NodeType == NodeTypeComment)
							{
								Parent.InternalSaveToStream(aMethod);
							}
							else if (Parent.NodeType == NodeTypePI)
							{
								Parent.InternalSaveToStream(aMethod);
							}
							Parent = Parent.NextSibling;
						}
						if (Parent.NodeType == NodeTypeElement)
						{
							Parent = Parent.NextSibling;
						}
					}
					// The clone is freed right after it is written; Parent still points into the
					// live document for the trailing nodes.
					CloneElem.InternalSaveToStream(aMethod);
					object TempObject = CloneElem;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					CloneElem = (TElXMLDOMElement)TempObject;
					while (true)
					{
						if (Parent == null)
						{
							break;
						}
						if (Parent.NodeType == NodeTypeComment)
						{
							Parent.InternalSaveToStream(aMethod);
						}
						else if (Parent.NodeType == NodeTypePI)
						{
							Parent.InternalSaveToStream(aMethod);
						}
						Parent = Parent.NextSibling;
					}
				}

				Result = StrEnc.Data;
			}
			finally
			{
				fOwnerDocument.fParser.fOEnc = null;
				object TempObject = StrEnc;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				StrEnc = (SBXMLCharsets.TElXMLStringCodec)TempObject;
			}
			return Result;
		}

		/// <summary>
		/// Exclusive canonical output; other methods go to the ReferenceNode overload. The
		/// space-separated InclNSPrefixList becomes a set of distinct prefixes, where "#default"
		/// means the empty prefix. A deep clone loses each namespace declaration whose name is not
		/// listed. Listed prefixes that no longer resolve are declared again from the reference
		/// element. Prefixes that are used but unlisted and unresolved are declared where they are
		/// used. The clone, now marked fExclCanon, is written with the matching inclusive method
		/// and then freed.
		/// </summary>
		public string GetOuterXMLCanonical(short aMethod, string InclNSPrefixList, TElXMLDOMNode ReferenceNode)
		{
			string[] prefixes = null;
			TElXMLDOMElement Element;
			string list = null;
			string prefix = null;
			int i, j, count;
			bool Found;
			string Result;

			if (aMethod != MethodExclCanon && aMethod != MethodExclCanonComments)
			{
				Result = GetOuterXMLCanonical(aMethod, ReferenceNode);
				return Result;
			}

			if (ReferenceNode == null)
			{
				ReferenceNode = ParentNode;
			}

			try
			{
				string __temp = InclNSPrefixList;
				if (((__temp != null) ? __temp.Length : 0) == 0)
				{
					list = "";
				}
				else
				{
					list = SBStrUtils.__Global.StringTrim(InclNSPrefixList);
				}

				string __temp1 = list;
				if (((__temp1 != null) ? __temp1.Length : 0) > 0)
				{
					// Array size is an upper bound: one more than the number of spaces in the
					// trimmed list. For example, "a  b" gives 3 slots for 2 prefixes, and
					// SetLength trims it later.
					count = 1;
					i = 0;
					string __temp2 = list;
					j = ((((__temp2 != null) ? __temp2.Length : 0) - 1));
					if (i <= j)
					{
						j++;
						do
						{
							if (list[i] == ' ')
							{
								count++;
							}
							i++;
						} while (i != j);
					}
				}
				else
				{
					count = 0;
				}
				prefixes = new string[count];

				string __temp3 = list;
				if (((__temp3 != null) ? __temp3.Length : 0) > 0)
				{
					count = 0;
					// Splitting restarts from the untrimmed input; empty pieces from leading or
					// repeated spaces are skipped below.
					list = InclNSPrefixList;
					while (true)
					{
						string __temp4 = list;
						if (!(((__temp4 != null) ? __temp4.Length : 0) > 0))
						{
							break;
						}
						i = 0;
						while (true)
						{
							string __temp5 = list;
							int TagExpr = (((__temp5 != null) ? __temp5.Length : 0) - 1);
							if (!(i <= TagExpr && list[i] != ' '))
							{
								break;
							}
							i++;
						}
						prefix = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(list, 0, (i - 0)));
						list = SBStrUtils.__Global.StringTrim(SBStrUtils.__Global.StringSubstring(list, (i + 1)));
						string __temp6 = prefix;
						if (((__temp6 != null) ? __temp6.Length : 0) == 0)
						{
							continue;
						}
						if (prefix == "#default")
						{
							prefix = "";
						}
						// Each prefix is kept once, e.g. "a a" yields a single entry.
						Found = false;
						j = count - 1;
						i = 0;
						if (i <= j)
						{
							j++;
							do
							{
								if (prefixes[i] == prefix)
								{
									Found = true;
									break;
								}
								i++;
							} while (i != j);
						}
						if (!Found)
						{
							prefixes[count] = prefix;
							count++;
						}
					}
					// Shrinks the array to the number of distinct prefixes found.
					SBUtils.__Global.SetLength(ref prefixes, count);
				}

				// The changes below are made to this clone.
				Element = CloneNode(true) as TElXMLDOMElement;

				RemoveUnlistedNamespaceDeclarations(Element, prefixes);

				// Listed prefixes that no longer resolve in the clone are declared on it with
				// their URI at the reference element, when that URI is non-empty.
				if (ReferenceNode != null && ReferenceNode.NodeType == NodeTypeElement)
				{
					string[] __temp7 = prefixes;
					int tagn_head_end = (((__temp7 != null) ? __temp7.Length : 0) - 1);
					int tagn_loop = 0;
					if (tagn_loop <= tagn_head_end)
					{
						tagn_head_end++;
						do
						{
							string __temp9 = Element.GetCurrentNSURI(prefixes[tagn_loop]);
							if (((__temp9 != null) ? __temp9.Length : 0) == 0)
							{
								string __temp10 = prefixes[tagn_loop];
								if (((__temp10 != null) ? __temp10.Length : 0) == 0
										&& Element.GetAttributeNode("xmlns" + ":" + prefixes[tagn_loop]) != null)
								{
									Element.RemoveAttribute("xmlns" + ":" + prefixes[tagn_loop]);
								}
								else
								{
									prefix = (ReferenceNode as TElXMLDOMElement).GetCurrentNSURI(prefixes[tagn_loop]);
									string __temp8 = prefix;
									if (((__temp8 != null) ? __temp8.Length : 0) > 0)
									{
										Element.SetAttributeNS("", "xmlns" + ":" + prefixes[tagn_loop], prefix);
									}
								}
							}
							tagn_loop++;
						} while (tagn_loop != tagn_head_end);
					}
				}

				// Marks the whole clone fExclCanon and declares the used, unlisted prefixes where
				// they occur.
				DeclareUsedNamespacesExclusively(Element, prefixes);

				try
				{
					// With fExclCanon now set, the inclusive overload takes its direct path.
					if (aMethod == MethodExclCanon)
					{
						Result = Element.GetOuterXMLCanonical(MethodCanon, ReferenceNode);
					}
					else
					{
						Result = Element.GetOuterXMLCanonical(MethodCanonComments, ReferenceNode);
					}
				}
				finally
				{
					object TempObject = Element;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Element = (TElXMLDOMElement)TempObject;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref prefixes);
				SBUtils.__Global.ReleaseString(ref list);
				SBUtils.__Global.ReleaseString(ref prefix);
			}
			return Result;
		}

		/// <summary>
		/// Concatenates the text and CDATA data of the children, recursing into child elements with
		/// Separator on both sides of each. For example, &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;z&lt;/a&gt;
		/// with "|" gives "x|y|z". Entity references expand for the five predefined names and for
		/// numeric values; other names are written back as "&amp;name;". Comments, PIs and other
		/// child kinds add nothing.
		/// </summary>
		public string InnerText(string Separator = "")
		{
			TElXMLDOMNode CurrChild;
			string List = null;
			string Var = null;
			string Result = "";

			try
			{
				CurrChild = FirstChild;

				while (true)
				{
					if (CurrChild == null)
					{
						break;
					}
					if (CurrChild.NodeType == NodeTypeText ||
						CurrChild.NodeType == NodeTypeCDATA)
					{
						// Character data not yet loaded is reloaded before its Data is read.
						if (!(CurrChild as TElXMLDOMCharacterData).Loaded)
						{
							(CurrChild as TElXMLDOMCharacterData).ReloadData(CharacterDataReloadMode);
						}
						Result += (CurrChild as TElXMLDOMCharacterData).Data;
					}
					else if (CurrChild.NodeType == NodeTypeEntityReference)
					{
						List = CurrChild.NodeValue;
						if (List == "apos")
						{
							Var = "'";
						}
						else if (List == "amp")
						{
							Var = "&";
						}
						else if (List == "lt")
						{
							Var = "<";
						}
						else if (List == "gt")
						{
							Var = ">";
						}
						else if (List == "quot")
						{
							Var = "\"";
						}
						else if (SBStrUtils.__Global.StrToIntDef(List, -1) >= 0)
						{
							int Code = SBStrUtils.__Global.StrToInt(List);
							Var = ((Code > 0xFFFF) && (Code <= 0x10FFFF)) ? Char.ConvertFromUtf32(Code) : (new char[] { (char)((short)Code) })[0].ToString();
						}
						else
						{
							Var = "&" + List + ";";
						}
						Result += Var;
					}
					else if (CurrChild.NodeType == NodeTypeElement)
					{
						Result += Separator + (CurrChild as TElXMLDOMElement).InnerText(Separator) + Separator;
					}
					CurrChild = CurrChild.NextSibling;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref List);
				SBUtils.__Global.ReleaseString(ref Var);
			}
			return Result;
		}

		/// <summary>
		/// Value of the first attribute with that qualified name, or "" when there is none, so an
		/// absent attribute and an empty value look the same.
		/// </summary>
		public string GetAttribute(string aName)
		{
			string Result = "";

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NodeName == aName)
					{
						Result = fAttributes.get_ItemDefault(tagn_loop).NodeValue;
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}
			return Result;
		}

		/// <summary>
		/// Sets an attribute by qualified name. "xmlns" and prefixed names go through
		/// SetAttributeNS, with the prefix resolved in the current scope. For example, "p:a" with
		/// xmlns:p="u" in scope is stored in namespace "u". Unprefixed names update an existing
		/// no-namespace attribute of that name or append a new one, and that path does not call
		/// UpdatePrefix.
		/// </summary>
		public void SetAttribute(string aName, string aValue)
		{
			string AttPrefix;
			TElXMLDOMAttr Attr;

			if (aName == "xmlns")
			{
				SetAttributeNS("", aName, aValue);
			}
			else
			{
				AttPrefix = __Global.XMLGetPrefix(aName);
				string __temp = AttPrefix;
				if (((__temp != null) ? __temp.Length : 0) > 0)
				{
					string ns = GetCurrentNSURI(AttPrefix);
					try
					{
						SetAttributeNS(ns, aName, aValue);
					}
					finally
					{
						SBUtils.__Global.ReleaseString(ref AttPrefix);
						SBUtils.__Global.ReleaseString(ref ns);
					}
				}
				else
				{
					int tagn_head_end = fAttributes.Count - 1;
					int tagn_loop = 0;
					if (tagn_loop <= tagn_head_end)
					{
						tagn_head_end++;
						do
						{
							Attr = fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
							if (Attr.NamespaceURI == "" && Attr.NodeName == aName)
							{
								Attr.NodeValue = aValue;
								return;
							}
							tagn_loop++;
						} while (tagn_loop != tagn_head_end);
					}

					// The new attribute is built and checked before it is added, so an empty name
					// raises with the map unchanged.
					Attr = new TElXMLDOMAttr(fOwnerDocument);

					Attr.fNodeName = aName;
					string __temp1 = Attr.fNodeName;
					if (((__temp1 != null) ? __temp1.Length : 0) == 0)
					{
						throw new EXMLDOMSyntax(NamespaceErrorCode, "SetAttribute w/ empty name");
					}
					Attr.NodeValue = aValue;

					Attr.fRelativeIndex = fAttributes.Count;
					fAttributes.Add(Attr);
				}
			}
		}

		/// <summary>
		/// Matches on namespace URI and local name, ignoring the prefix; returns "" when nothing
		/// matches.
		/// </summary>
		public string GetAttributeNS(string aNSURI, string aName)
		{
			string Result = "";

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NamespaceURI == aNSURI && fAttributes.get_ItemDefault(tagn_loop).LocalName == aName)
					{
						Result = fAttributes.get_ItemDefault(tagn_loop).NodeValue;
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}
			return Result;
		}

		/// <summary>
		/// Updates the attribute with a matching namespace and qualified name, or creates one from
		/// the split name and appends it. Either way, UpdatePrefix(true) then re-derives prefixes
		/// for this subtree. A declaration with prefix xmlns and an empty local name also sets this
		/// element's URI: on update always, on creation only while the element has no URI yet.
		/// </summary>
		public void SetAttributeNS(string aNSURI, string aName, string aValue)
		{
			TElXMLDOMAttr Attr;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					Attr = fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
					// The lookup compares the full qualified name, so "p:a" and "q:a" in one
					// namespace count as different entries here.
					if (Attr.NamespaceURI == aNSURI && Attr.NodeName == aName)
					{
						Attr.NodeValue = aValue;
						if (Attr.Prefix == "xmlns" && string.IsNullOrEmpty(Attr.fNodeName))
						{
							fNamespaceURI = aValue;
						}
						UpdatePrefix(true);
						return;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}

			Attr = new TElXMLDOMAttr(fOwnerDocument);

			Attr.fNamespaceURI = aNSURI;
			Attr.fPrefix = __Global.XMLGetPrefix(aName);
			Attr.fNodeName = __Global.XMLGetLocalName(aName);
			Attr.NodeValue = aValue;

			string __temp = Attr.fNodeName;
			
			// An empty local name is allowed only with the xmlns prefix.
			if (((__temp != null) ? __temp.Length : 0) == 0 && Attr.fPrefix != "xmlns")
			{
				throw new EXMLDOMSyntax(NamespaceErrorCode, "SetAttributeNS w/ empty name");
			}

			string __temp1 = Attr.fPrefix;

			// A split that leaves no prefix and the local name "xmlns" is stored as prefix "xmlns"
			// with an empty local name, e.g. SetAttributeNS("", "xmlns", "u").
			if (((__temp1 != null) ? __temp1.Length : 0) == 0 && Attr.fNodeName == "xmlns")
			{
				Attr.fPrefix = Attr.fNodeName;
				Attr.fNodeName = "";
			}

			if (Attr.fPrefix == "xmlns" && string.IsNullOrEmpty(Attr.fNodeName) && string.IsNullOrEmpty(fNamespaceURI))
			{
				fNamespaceURI = Attr.NodeValue;
			}

			// Appended last, with fRelativeIndex equal to its new position.
			Attr.fRelativeIndex = fAttributes.Count;
			fAttributes.Add(Attr);

			UpdatePrefix(true);
		}

		/// <summary>
		/// Like RemoveAttribute, but matched by namespace URI and local name; the removed attribute
		/// is freed and later indices shift down by one.
		/// </summary>
		public void RemoveAttributeNS(string aNSURI, string aName)
		{
			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					TElXMLDOMNode CurrAttr = fAttributes.get_ItemDefault(tagn_loop);
					if (CurrAttr.NamespaceURI == aNSURI && (CurrAttr.LocalName == aName))
					{
						fAttributes.get_ItemDefault(tagn_loop).Free();
						fAttributes.RemoveAt(tagn_loop);
						int tagn_head_end1 = fAttributes.Count - 1;
						int tagn_loop1 = tagn_loop;
						if (tagn_loop1 <= tagn_head_end1)
						{
							tagn_head_end1++;
							do
							{
								fAttributes.get_ItemDefault(tagn_loop1).fRelativeIndex -= 1;
								tagn_loop1++;
							} while (tagn_loop1 != tagn_head_end1);
						}
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}
		}

		public TElXMLDOMAttr GetAttributeNodeNS(string aNSURI, string aName)
		{
			TElXMLDOMAttr Result = null;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NamespaceURI == aNSURI
						&& fAttributes.get_ItemDefault(tagn_loop).LocalName == aName)
					{
						Result = fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
						break;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}
			return Result;
		}

		/// <summary>
		/// Like SetAttributeNode, but an existing attribute is matched by namespace URI and local
		/// name, so one with a different prefix is still replaced.
		/// </summary>
		public TElXMLDOMAttr SetAttributeNodeNS(TElXMLDOMAttr aNewAttr)
		{
			TElXMLDOMAttr OldAttr;

			int tagn_head_end = fAttributes.Count - 1;
			int tagn_loop = 0;
			if (tagn_loop <= tagn_head_end)
			{
				tagn_head_end++;
				do
				{
					if (fAttributes.get_ItemDefault(tagn_loop).NamespaceURI == aNewAttr.NamespaceURI
							&& fAttributes.get_ItemDefault(tagn_loop).LocalName == aNewAttr.LocalName)
					{
						OldAttr = fAttributes.get_ItemDefault(tagn_loop) as TElXMLDOMAttr;
						fAttributes.set_ItemDefault(tagn_loop, aNewAttr);
						aNewAttr.fRelativeIndex = tagn_loop;
						OldAttr.fRelativeIndex = 0;
						return OldAttr;
					}
					tagn_loop++;
				} while (tagn_loop != tagn_head_end);
			}

			aNewAttr.fRelativeIndex = fAttributes.Count;
			fAttributes.Add(aNewAttr);

			return null;
		}

		public TElXMLDOMNodeList GetElementsByTagNameNS(string aNSURI, string aName)
		{
			TElXMLDOMNodeList Result = new TElXMLDOMNodeList(this, aNSURI, aName, false,
					false, false);
			return Result;
		}

		public TElXMLDOMNodeList GetElementsByTagNameNS(string aNSURI, string aName,
				bool Deep)
		{
			TElXMLDOMNodeList Result = new TElXMLDOMNodeList(this, aNSURI, aName, false,
					Deep, false);
			return Result;
		}

		public bool HasAttribute(string aName)
		{
			return (GetAttributeNode(aName) != null);
		}

		public bool HasAttributeNS(string aNSURI, string aName)
		{
			return (GetAttributeNodeNS(aNSURI, aName) != null);
		}

		/// <summary>
		/// Resolves a prefix by looking for the attribute "xmlns:" plus the prefix on this element,
		/// then on each element ancestor; the nearest declaration wins. For example, "p" with
		/// xmlns:p="u" on the grandparent gives "u". An undeclared prefix gives "", and so does
		/// "xmlns" itself; an undeclared "xml" gives the fixed XML namespace. The empty prefix
		/// looks for an attribute named "xmlns:".
		/// </summary>
		public string GetCurrentNSURI(string s)
		{
			TElXMLDOMElement CurrElement;
			TElXMLDOMAttr CurrAttr;
			string Result = "";

			if (s == "xmlns")
			{
				return Result;
			}
			s = "xmlns" + ":" + s;

			CurrElement = this;
			CurrAttr = null;
			while (true)
			{
				// Stops at the first declaration found, or when the parent is not an element, e.g.
				// the document.
				if (!((CurrElement != null && CurrElement.NodeType == NodeTypeElement) && CurrAttr == null))
				{
					break;
				}
				CurrAttr = CurrElement.GetAttributeNode(s);
				CurrElement = CurrElement.ParentNode as TElXMLDOMElement;
			}
			if (CurrAttr != null)
			{
				Result = CurrAttr.NodeValue;
			}
			string __temp = Result;
			if (((__temp != null) ? __temp.Length : 0) == 0 && (s == "xmlns" + ":" + "xml"))
			{
				Result = "http://www.w3.org/XML/1998/namespace";
			}
			return Result;
		}

		public string TextContent
		{
			get
			{
				TElXMLDOMElement aThis = this;
				return aThis.GetTextContent();
			}

			set
			{
				TElXMLDOMElement aThis = this;
				aThis.SetTextContent(value);
			}
		}

		public string InnerXML
		{
			get
			{
				TElXMLDOMElement aThis = this;
				return aThis.GetInnerXML();
			}

			set
			{
				TElXMLDOMElement aThis = this;
				aThis.SetInnerXML(value);
			}
		}

		/// <summary>
		/// Indexer by qualified attribute name. Reads give "" for a missing attribute, and writes
		/// go through SetAttribute.
		/// </summary>
		public string this[string Name]
		{
			get
			{
				return get_AttribStringsDefault(Name);
			}
			set
			{
				set_AttribStringsDefault(Name, value);
			}
		}

		public string get_AttribStrings(string Name)
		{
			return GetAttribute(Name);
		}

		public void set_AttribStrings(string Name, string value)
		{
			SetAttribute(Name, value);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string get_AttribStringsDefault(string Name)
		{
			TElXMLDOMElement aThis = this;
			return aThis.GetAttribute(Name);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void set_AttribStringsDefault(string Name, string value)
		{
			TElXMLDOMElement aThis = this;
			aThis.SetAttribute(Name, value);
		}
		/// <summary>
		/// Adds xmlns declarations so that the element's prefix and its attributes' prefixes
		/// resolve to their URIs at this element, and optionally does the same for all descendant
		/// elements. The element's own prefix is declared whenever it does not resolve. An
		/// attribute prefix is declared only if the element has no xmlns:p attribute yet.
		/// SetAttributeNS runs UpdatePrefix after each addition unless fDisablePrefixUpdate is set.
		/// </summary>
		private void DeclareUnresolvedNamespaces(TElXMLDOMElement Element, bool ProcessChilds)
		{
			TElXMLDOMNode Child;
			string att_prefix = null;
			if (Element.GetCurrentNSURI(Element.Prefix) != Element.NamespaceURI)
			{
				Element.SetAttributeNS("", "xmlns" + ":" + Element.Prefix, Element.NamespaceURI);
			}

			try
			{
				// The bound is read before the loop, so declarations appended during it are not
				// visited again.
				int tagn_head_end = Element.fAttributes.Count - 1;
				int tagn_loop = 0;
				if (tagn_loop <= tagn_head_end)
				{
					tagn_head_end++;
					do
					{
						att_prefix = Element.Attributes.get_ItemDefault(tagn_loop).Prefix;
						string __temp = att_prefix;
						if (((__temp != null) ? __temp.Length : 0) > 0 && att_prefix != "xmlns"
							&& Element.GetCurrentNSURI(att_prefix) != Element.Attributes.get_ItemDefault(tagn_loop).NamespaceURI
							&& !Element.HasAttribute("xmlns" + ":" + att_prefix))
						{
							Element.SetAttributeNS("", "xmlns" + ":" + att_prefix, Element.Attributes.get_ItemDefault(tagn_loop).NamespaceURI);
						}
						tagn_loop++;
					} while (tagn_loop != tagn_head_end);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref att_prefix);
			}

			if (ProcessChilds)
			{
				Child = Element.FirstChild;
				while (true)
				{
					if (Child == null)
					{
						break;
					}
					if (Child.NodeType == NodeTypeElement)
					{
						DeclareUnresolvedNamespaces(Child as TElXMLDOMElement, ProcessChilds);
					}
					Child = Child.NextSibling;
				}
			}
		}

		/// <summary>
		/// Adds FQName=Value through SetAttributeNS only where the element lacks an attribute of
		/// that qualified name; with ProcessChilds it does the same for each descendant element.
		/// </summary>
		private void AddAttributeIfMissing(TElXMLDOMElement Element, bool ProcessChilds, string FQName, string Value)
		{
			TElXMLDOMNode Child;

			if (Element.GetAttributeNode(FQName) == null)
			{
				Element.SetAttributeNS("", FQName, Value);
			}

			if (ProcessChilds)
			{
				Child = Element.FirstChild;
				while (true)
				{
					if (Child == null)
					{
						break;
					}
					if (Child.NodeType == NodeTypeElement)
					{
						AddAttributeIfMissing(Child as TElXMLDOMElement, ProcessChilds, FQName, Value);
					}
					Child = Child.NextSibling;
				}
			}
		}

		/// <summary>
		/// Removes, from Element and each descendant element, every namespace declaration whose
		/// local name is not in Prefixes. A null or empty Prefixes removes them all, and one with
		/// an empty local name stays only if "" is listed.
		/// </summary>
		private void RemoveUnlistedNamespaceDeclarations(TElXMLDOMElement Element, string[] Prefixes)
		{
			TElXMLDOMNode Child;
			string Attr = null;

			try
			{
				int i, j;
				bool Found;
				int tagn1 = 0;
				int tagn_head_end = Element.Attributes.Count - 1;
				// Runs from Count-1 down to 0, with tagn1 lowered to -1 as the stop value, so
				// removing an attribute does not shift the indices still to be visited.
				int tagn_loop = tagn_head_end;
				if (tagn_loop >= tagn1)
				{
					tagn1--;
					do
					{
						if (Element.Attributes.get_ItemDefault(tagn_loop).Prefix == "xmlns")
						{
							Found = false;
							Attr = Element.Attributes.get_ItemDefault(tagn_loop).LocalName;
							string[] __temp = Prefixes;
							int TagExpr = (((__temp != null) ? __temp.Length : 0) - 1);
							j = TagExpr;
							i = 0;
							if (i <= j)
							{
								j++;
								do
								{
									if (Prefixes[i] == Attr)
									{
										Found = true;
										break;
									}
									i++;
								} while (i != j);
							}
							if (!Found)
							{
								// RemoveAttribute matches by qualified name and removes the first
								// attribute with that name.
								Element.RemoveAttribute(Element.Attributes.get_ItemDefault(tagn_loop).GetNodeName());
							}
						}
						tagn_loop--;
					} while (tagn_loop != tagn1);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref Attr);
			}

			Child = Element.FirstChild;
			while (true)
			{
				if (Child == null)
				{
					break;
				}
				if (Child.NodeType == NodeTypeElement)
				{
					RemoveUnlistedNamespaceDeclarations(Child as TElXMLDOMElement, Prefixes);
				}
				Child = Child.NextSibling;
			}
		}

		/// <summary>
		/// Prepares Element and its descendants for exclusive output and sets fExclCanon on each.
		/// The element's prefix and each attribute prefix that does not resolve to its URI, and is
		/// not in Prefixes, gets an xmlns declaration on that element. Prefix updating is off while
		/// declarations are added and is re-enabled before descending, so afterwards fExclCanon
		/// stays set and fDisablePrefixUpdate is clear.
		/// </summary>
		private void DeclareUsedNamespacesExclusively(TElXMLDOMElement Element, string[] Prefixes)
		{
			TElXMLDOMNode Child;
			string Attr = null;

			Element.fExclCanon = true;
			Element.fDisablePrefixUpdate = true;
			try
			{
				int i, j;
				bool Found;

				// Resolution already sees declarations on the element's ancestors, so a prefix
				// declared higher up is not declared again.
				if (Element.GetCurrentNSURI(Element.Prefix) != Element.NamespaceURI)
				{
					Found = false;
					Attr = Element.Prefix;
					string[] __temp = Prefixes;
					int j1 = ((((__temp != null) ? __temp.Length : 0) - 1));
					i = 0;
					if (i <= j1)
					{
						j1++;
						do
						{
							if (Prefixes[i] == Attr)
							{
								Found = true;
								break;
							}
							i++;
						} while (i != j1);
					}
					if (!Found)
					{
						Element.SetAttributeNS("", "xmlns" + ":" + Attr, Element.NamespaceURI);
					}
				}

				int tagn_head_end = Element.Attributes.Count - 1;
				int tagn_loop = 0;
				if (tagn_loop <= tagn_head_end)
				{
					tagn_head_end++;
					do
					{
						Attr = Element.Attributes.get_ItemDefault(tagn_loop).Prefix;
						string __temp1 = Attr;
						if (((__temp1 != null) ? __temp1.Length : 0) > 0 && Attr != "xmlns"
								&& Element.GetCurrentNSURI(Attr) != Element.Attributes.get_ItemDefault(tagn_loop).NamespaceURI)
						{
							Found = false;
							string[] __temp2 = Prefixes;
							int TagExpr = (((__temp2 != null) ? __temp2.Length : 0) - 1);
							j = TagExpr;
							i = 0;
							if (i <= j)
							{
								j++;
								do
								{
									if (Prefixes[i] == Attr)
									{
										Found = true;
										break;
									}
									i++;
								} while (i != j);
							}
							if (!Found)
							{
								Element.SetAttributeNS("", "xmlns" + ":" + Attr, Element.Attributes.get_ItemDefault(tagn_loop).NamespaceURI);
							}
						}
						tagn_loop++;
					} while (tagn_loop != tagn_head_end);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref Attr);
			}

			// Re-enabled before recursing; each child turns it off again for its own additions.
			Element.fDisablePrefixUpdate = false;

			Child = Element.FirstChild;
			while (true)
			{
				if (Child == null)
				{
					break;
				}
				if (Child.NodeType == NodeTypeElement)
				{
					DeclareUsedNamespacesExclusively(Child as TElXMLDOMElement, Prefixes);
				}
				Child = Child.NextSibling;

			}
		}

		/// <summary>
		/// Reports whether a namespace declaration named AttrName with value NSURI can be left out. The
		/// nearest ancestor that declares the same name decides: redundant if it has the same
		/// value. With no such ancestor, only an empty value outside exclusive mode counts as
		/// redundant.
		/// </summary>
		private bool IsRedundantNamespaceDeclaration(string AttrName, string NSURI)
		{
			TElXMLDOMElement CurrParent;
			bool Result;

			string __temp = NSURI;

			if (((__temp != null) ? __temp.Length : 0) > 0 || fExclCanon)
			{
				Result = false;
			}
			else
			{
				Result = true;
			}
			CurrParent = ParentNode as TElXMLDOMElement;

			while (true)
			{
				if (!((CurrParent != null && CurrParent.NodeType == NodeTypeElement)))
				{
					break;
				}
				if (CurrParent.HasAttribute(AttrName))
				{
					// The nearest ancestor declaring the same name decides. For example,
					// xmlns:a="u" here with the parent also declaring xmlns:a="u" is redundant; a
					// parent declaring "v" makes it needed.
					Result = CurrParent.GetAttribute(AttrName) == NSURI;
					break;
				}
				CurrParent = CurrParent.ParentNode as TElXMLDOMElement;
			}
			return Result;
		}
	}
}
