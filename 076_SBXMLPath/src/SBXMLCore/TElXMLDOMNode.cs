/*
 * Defines the shared base for DOM nodes, which keep their children as a doubly linked sibling
 * chain. The parent stores only the first and last child, through virtual getters and setters.
 * Append, insert, detach and remove relink that chain and keep each child's fRelativeIndex equal
 * to its zero-based position. Output goes through the owner document's parser: SafeSaveToStream
 * wraps InternalSaveToStream and records byte offsets that GetRawData later reads back.
 * GetOuterXMLCanonical reuses the same save path with a string codec swapped in. Parsing and
 * reloading restore the parser position around ParseFromStream.
 */
using System;

namespace SBXMLCore
{
public abstract class TElXMLDOMNode : SBUtils.TSBDisposableBase
{
	/// <summary>
	/// Standard DOM node type codes, compared against NodeType to reject documents, fragments and
	/// attributes as children and to spot elements and text nodes.
	/// </summary>
	private const int ElementNodeType = 1;

	private const int AttributeNodeType = 2;

	private const int TextNodeType = 3;

	private const int DocumentNodeType = 9;

	private const int DocumentFragmentNodeType = 11;

	/// <summary>
	/// Load mode that reads every part of a node: its data and its contents.
	/// </summary>
	protected internal const short GetDataAndContents = 7;

	/// <summary>
	/// Byte offset of this node in the owner document's stream; GetRawData seeks here.
	/// </summary>
	protected internal int fPosInStream;

	/// <summary>
	/// Byte length read by GetRawData; SafeSaveToStream sets it only while writing to the parser's
	/// stream (fOEnc null).
	/// </summary>
	protected internal int fLenInStream;

	protected internal TElXMLDOMNode fParentNode;

	protected internal TElXMLDOMNode fPreviousSibling;

	protected internal TElXMLDOMNode fNextSibling;

	protected internal TElXMLDOMDocument fOwnerDocument;

	/// <summary>
	/// Zero-based position among siblings, renumbered by every append, insert, detach and remove in
	/// this class.
	/// </summary>
	protected internal int fRelativeIndex;

	protected internal abstract int GetNodeType();

	protected internal virtual string GetNodeName()
	{
		return GetLocalName();
	}

	protected internal abstract string GetLocalName();

	protected internal virtual string GetPrefix()
	{
		return "";
	}

	protected internal virtual string GetNamespaceURI()
	{
		return "";
	}

	protected internal virtual bool GetLoaded()
	{
		return true;
	}

	protected internal virtual TElXMLDOMNode GetFirstChild()
	{
		return null;
	}

	protected internal virtual TElXMLDOMNode GetLastChild()
	{
		return null;
	}

	/// <summary>
	/// A node type that does not override this has no child storage, so AppendChild and
	/// InsertBefore on it throw here with EXMLDOMSyntax.
	/// </summary>
	protected internal virtual void SetFirstChild(TElXMLDOMNode Node)
	{
		throw new EXMLDOMSyntax(725048, "Node can't have child elements.");
	}

	protected internal virtual void SetLastChild(TElXMLDOMNode Node)
	{
		throw new EXMLDOMSyntax(725048, "Node can't have child elements.");
	}

	/// <summary>
	/// Frees children from last to first, reading each PreviousSibling before the free so the walk
	/// never touches a freed node. The parent's first and last child references are left as they
	/// were.
	/// </summary>
	protected internal virtual void ClearChilds()
	{
		TElXMLDOMNode tmpNode = LastChild;
		while (tmpNode != null)
		{
			TElXMLDOMNode tmpSibling = tmpNode.PreviousSibling;
			object __temp33 = tmpNode;
			SBUtils.__Global.FreeAndNil(ref __temp33);
			tmpNode = (TElXMLDOMNode) __temp33;
			tmpNode = tmpSibling;
		}
	}

	protected internal virtual TElXMLDOMNodeList GetChildNodes()
	{
		return null;
	}

	protected internal TElXMLDOMNode(TElXMLDOMDocument aOwner) : base()
	{
		fOwnerDocument = aOwner;
		fPosInStream = 0;
		fLenInStream = 0;
		fRelativeIndex = 0;
		fParentNode = null;
		fPreviousSibling = null;
		fNextSibling = null;
		fRelativeIndex = 0;
	}

	protected internal abstract bool ParseFromStream(short Mode, bool aReload);
	
	/// <summary>
	/// Writes each child in document order through SafeSaveToStream, so every child's offset and
	/// length are recorded when output goes to the parser stream.
	/// </summary>
	protected internal void SaveChildrenToStream(short aMethod)
	{
		TElXMLDOMNode tmpNode;
		tmpNode = FirstChild;
		while (tmpNode != null)
		{
			tmpNode.SafeSaveToStream(aMethod);
			tmpNode = tmpNode.NextSibling;
		}
	}

	/// <summary>
	/// Stops at the first child whose reparse fails and returns false; later children are not
	/// reloaded. Returns true when every child succeeds, including when there are none.
	/// </summary>
	protected internal virtual bool ReloadChildrenFromStream(short Mode)
	{
		TElXMLDOMNode tmpChild;
		bool Ret = false;
		tmpChild = FirstChild;
		while (tmpChild != null)
		{
			if (!tmpChild.SafeParseFromStream(Mode, true))
			{
				return Ret;
			}
			tmpChild = tmpChild.NextSibling;
		}
		return true;
	}

	/// <summary>
	/// Both helpers read the owner document's shared parser and codec, so every node of a document
	/// writes through the same objects; fOwnerDocument must be set.
	/// </summary>
	protected internal TElXMLParser Parser()
	{
		return fOwnerDocument.fParser;
	}

	protected internal SBXMLCharsets.TElXMLCodec Codec()
	{
		return fOwnerDocument.fEnc;
	}

	/// <summary>
	/// Each deep clone is built in aCloneOwner and appended to aCopy, so aCopy must belong to that
	/// same document or AppendChild throws EXMLDOMWrongDocument. Prefix updating is switched off
	/// only for the duration of each element's append, so the clone keeps the prefix it was copied
	/// with.
	/// </summary>
	protected internal void CloneChildren(TElXMLDOMNode aCopy, TElXMLDOMDocument aCloneOwner)
	{
		TElXMLDOMNode tmpNode = FirstChild;
		while (tmpNode != null)
		{
			TElXMLDOMNode tmpClone = tmpNode.CloneNode(true, aCloneOwner);
			if (((tmpClone as TElXMLDOMElement) != null))
			{
				(tmpClone as TElXMLDOMElement).fDisablePrefixUpdate = true;
				aCopy.AppendChild(tmpClone);
				(tmpClone as TElXMLDOMElement).fDisablePrefixUpdate = false;
			}
			else
			{
				aCopy.AppendChild(tmpClone);
			}
			tmpNode = tmpNode.NextSibling;
		}
	}

	protected internal abstract void InternalSaveToStream(short aMethod);
	
	/// <summary>
	/// Unlinks OldChild like RemoveChild but returns it alive, with its parent, sibling links and
	/// index cleared, ready to be linked elsewhere. A null argument returns null; a node with
	/// another parent throws.
	/// </summary>
	protected internal virtual TElXMLDOMNode DetachChild(TElXMLDOMNode OldChild)
	{
		TElXMLDOMNode aRel;
		if (OldChild == null)
		{
			TElXMLDOMNode __temp34 = null;
			return __temp34;
		}
		if (OldChild.ParentNode != this)
		{
			throw new EXMLDOMHierarchyRequest(725052, "Node.DetachChild");
		}
		if (OldChild == FirstChild)
		{
			SetFirstChild(FirstChild.fNextSibling);
		}
		else
		{
			OldChild.fPreviousSibling.fNextSibling = OldChild.fNextSibling;
		}
		if (OldChild == LastChild)
		{
			SetLastChild(LastChild.fPreviousSibling);
		}
		else
		{
			OldChild.fNextSibling.fPreviousSibling = OldChild.fPreviousSibling;
		}
		// Every later sibling moves down one place: with A(0), B(1), C(2), detaching B leaves C at
		// 1.
		aRel = OldChild.fNextSibling;
		while (aRel != null)
		{
			aRel.fRelativeIndex = aRel.fRelativeIndex - 1;
			aRel = aRel.fNextSibling;
		}
		OldChild.fParentNode = null;
		OldChild.fPreviousSibling = null;
		OldChild.fNextSibling = null;
		OldChild.fRelativeIndex = 0;
		return OldChild;
	}

	/// <summary>
	/// Builds the escaped text in a char buffer sized first to the input length and grown on
	/// demand. For example, "a&amp;b" gives a buffer of 3; '&amp;' needs 1+5=6 slots, so the buffer
	/// grows to 6; the next plain 'b' finds it full and grows it to 6+1+1=8. The result is
	/// "a&amp;amp;b". Newlines, tabs and double quotes are escaped only when the parent is an
	/// attribute, and '&gt;' only when it is not. A single quote becomes &amp;apos; only in methods
	/// 0 and 5, inside an attribute whose Quote is '\''.
	/// </summary>
	protected internal string NormalizeText(string hs, short aMethod)
	{
		string result;
		char[] a = null;
		string b = null;
		SBUtils.__Global.SetLength(ref a, (hs != null) ? hs.Length : 0);
		int i, j;
		int len = 0;
		{
			int __stop1 = ((hs != null) ? hs.Length : 0) - 1;
			for (i = 0; i <= __stop1; i++)
			{
				b = "";
				if ( hs[i] == '\n')
				{
					if (fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null))
					{
						b = "&#xA;";
					}
				}
				else if ( hs[i] == '\t')
				{
					if (fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null))
					{
						b = "&#x9;";
					}
				}
				else if ( hs[i] < ' ')
				{
					// In methods 0 and 5 a carriage return is written as is. Every other control
					// character, and a carriage return in any other method, becomes a hex
					// character reference such as &#xD;.
					if (hs[i] != '\r' || (aMethod != 0 && aMethod != 5))
					{
						b = "&#x" + SBUtils.__Global.IntToHex(hs[i], 0).ToUpper() + ";";
					}
				}
				else if (hs[i] == '"' && fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null))
				{
					b = "&quot;";
				}
				else if (hs[i] == '\'' && (aMethod == 0 || aMethod == 5) && fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null) && (fParentNode as TElXMLDOMAttr).Quote == '\'')
				{
					b = "&apos;";
				}
				else if ( hs[i] == '&')
				{
					b = "&amp;";
				}
				else if ( hs[i] == '<')
				{
					b = "&lt;";
				}
				else if (hs[i] == '>' && (fParentNode == null || !((fParentNode as TElXMLDOMAttr) != null)))
				{
					b = "&gt;";
				}
				if ((b != null ? b.Length : 0) == 0)
				{
					if (len >= ((a != null) ? a.Length : 0))
					{
						SBUtils.__Global.SetLength(ref a, len + (len >> 2) + 1);
					}
					a[len] = hs[i];
					len++;
				}
				else
				{
					// Grows to at least the needed size, or by a quarter when that is larger, so
					// repeated escapes do not resize on every character.
					j = len + ((b != null) ? b.Length : 0);
					if (((a != null) ? a.Length : 0) < j)
					{
						if (j < len + (len >> 2))
						{
							j = len + (len >> 2);
						}
						SBUtils.__Global.SetLength(ref a, j);
					}
					int __stop2 = ((b != null) ? b.Length : 0) - 1;
					for (j = 0; j <= __stop2; j++)
					{
						a[len] = b[j];
						len++;
					}
				}
			}
		}
		result = new string(a, 0, len);
		SBUtils.__Global.ReleaseArray(ref a);
		SBUtils.__Global.ReleaseString(ref b);
		return result;
	}

	/// <summary>
	/// Writes straight to the parser with the same escaping rules as NormalizeText, without
	/// building a string. A high surrogate (0xD800–0xDBFF) that has a following character is
	/// written together with that character through WriteTextElement, unescaped, and the pair
	/// counts as two positions. A high surrogate in the last position falls through and is written
	/// as a plain character.
	/// </summary>
	protected internal void NormalizeAndSaveTextToStream(string hs, short aMethod)
	{
		int i = 0;
		while (i <= (hs != null ? hs.Length : 0) - 1)
		{
			bool par;
			char c = hs[i];
			if ((c & 64512) == 55296 && i < (hs != null ? hs.Length : 0) - 1)
			{
				Parser().WriteTextElement("" + new string(c, 1) + new string(hs[i + 1], 1));
				i += 2;
			}
			else
			{
				par = false;
				if (c == '\n')
				{
					if (fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null))
					{
						Parser().Write("&#xA;");
						par = true;
					}
				}
				else if (c == '\t')
				{
					if (fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null))
					{
						Parser().Write("&#x9;");
						par = true;
					}
				}
				else if (c < ' ')
				{
					if (c != '\r' || (aMethod != 0 && aMethod != 5))
					{
						Parser().Write("&#x");
						Parser().Write(SBUtils.__Global.IntToHex(c, 0).ToUpper());
						Parser().Write(';');
						par = true;
					}
				}
				else if (c == '"' && fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null))
				{
					Parser().Write("&quot;");
					par = true;
				}
				else if (c == '\'' && (aMethod == 0 || aMethod == 5) && fParentNode != null && ((fParentNode as TElXMLDOMAttr) != null) && (fParentNode as TElXMLDOMAttr).Quote == '\'')
				{
					Parser().Write("&apos;");
					par = true;
				}
				else if (c == '&')
				{
					Parser().Write("&amp;");
					par = true;
				}
				else if (c == '<')
				{
					Parser().Write("&lt;");
					par = true;
				}
				else if (c == '>' && (fParentNode == null || !((fParentNode as TElXMLDOMAttr) != null)))
				{
					Parser().Write("&gt;");
					par = true;
				}
				if (!par)
				{
					Parser().Write(c);
				}
				i++;
			}
		}
	}

	/////////////////////////////////////////////
	// Component Internal methods
	/////////////////////////////////////////////
	protected internal bool SafeParseFromStream(short Mode, bool aReload)
	{
		// Tries ParseFromStream. On failure it sets sPos back to the LastPos captured before the
		// attempt and calls NextChar, so the caller can continue from the point before this node.
		// A success leaves the parser where parsing ended.
		bool result;
		TElXMLDOMNode t = this;

		int a = (int)t.Parser().LastPos;
		result = ParseFromStream(Mode, aReload);
		if (!result)
		{
			t.Parser().sPos = a;
			t.Parser().NextChar();
		}
		return result;
	}

	protected internal void SafeSaveToStream(short aMethod)
	{
		TElXMLDOMNode t = this;

		// Offsets are recorded only when writing to the parser's own stream. While
		// GetOuterXMLCanonical has a string codec in fOEnc, nodes rendered to a string keep their
		// stored RawData offsets.
		if (t.Parser() != null && t.Parser().fOEnc == null)
		{
			fPosInStream = (int)t.Parser().sPos;
		}
		InternalSaveToStream(aMethod);
		if (t.Parser() != null && t.Parser().fOEnc == null)
		{
			fLenInStream = (int)(t.Parser().sPos - fPosInStream);
		}
	}

	// Node's content (if it was loaded in partial mode)
	protected internal byte[] GetRawData()
	{
		byte[] result = default;

		const int ER_RAW_DATA = 725047;

		// Raw bytes can be read only while the document holds its encoding stream. The stream's
		// current position is saved and restored, so a read here does not disturb a parse or save
		// in progress.
		if (fOwnerDocument.fEnc == null)
		{
			throw new SBXMLDefs.EElXMLError(ER_RAW_DATA, "Failed to load RawData.");
		}
		int r = (int)fOwnerDocument.fEnc.Stream.Position;
		fOwnerDocument.fEnc.Stream.Position = fPosInStream;
		SBUtils.__Global.SetLength(ref result, fLenInStream);
		__Global.ReadArr(fOwnerDocument.fEnc.Stream, result);
		fOwnerDocument.fEnc.Stream.Position = r;
		return result;
	}

	public int RelativeIndex
	{
		get
		{
			return fRelativeIndex;
		}
	}

	// Returns name of node
	public string NodeName
	{
		get
		{
			return GetNodeName();
		}
	}

	// Node's contents
	public string NodeValue
	{
		get
		{
			string r = GetNodeValue();

			return r;
		}
		set
		{
			SetNodeValue(value);
		}
	}

	// Node type
	public int NodeType
	{
		get
		{
			return GetNodeType();
		}
	}

	// Parent node parent
	public TElXMLDOMNode ParentNode
	{
		get
		{
			return fParentNode;
		}
	}

	// Child nodes
	public TElXMLDOMNode FirstChild
	{
		get
		{
			return GetFirstChild();
		}
	}

	public TElXMLDOMNode LastChild
	{
		get
		{
			return GetLastChild();
		}
	}

	public TElXMLDOMNodeList ChildNodes
	{
		get
		{
			return GetChildNodes();
		}
	}

	// Siblings of the node
	public TElXMLDOMNode PreviousSibling
	{
		get
		{
			return fPreviousSibling;
		}
	}

	public TElXMLDOMNode NextSibling
	{
		get
		{
			return fNextSibling;
		}
	}

	/// <summary> Returns attributes of the node</summary>
	public TElXMLDOMNamedNodeMap Attributes
	{
		get
		{
			return GetAttributes();
		}
	}

	// Node's document
	public TElXMLDOMDocument OwnerDocument
	{
		get
		{
			return fOwnerDocument;
		}
	}

	public byte[] RawData
	{
		get
		{
			byte[] r = GetRawData();

			return r;
		}
	}

	public int RawDataLength
	{
		get
		{
			return fLenInStream;
		}
	}

	public bool Loaded
	{
		get
		{
			return GetLoaded();
		}
	}

	public string OuterXML
	{
		get
		{
			string r = GetOuterXML();

			return r;
		}
	}

	public string NamespaceURI
	{
		get
		{
			return GetNamespaceURI();
		}
	}

	public string LocalName
	{
		get
		{
			return GetLocalName();
		}
	}

	public string Prefix
	{
		get
		{
			return GetPrefix();
		}
	}

	protected internal string GetOuterXML()
	{
		return GetOuterXMLCanonical(0);
	}

	protected internal virtual string GetNodeValue()
	{
		return "";
	}

	protected internal virtual void SetNodeValue(string aValue)
	{; }

	protected internal virtual TElXMLDOMNamedNodeMap GetAttributes()
	{
		return null;
	}

	/// <summary>
	/// Children are freed before the links are cleared, so a destroyed node also destroys its whole
	/// subtree.
	/// </summary>
	public override void Destroy()
	{
		ClearChilds();
		fParentNode = null;
		fPreviousSibling = null;
		fNextSibling = null;
		base.Destroy();
	}

	// Reloads raw data and uses it to load object data, if current data
	// is unloaded and it is represented "as-text"
	public bool ReloadData(short LoadedData)
	{
		// Unlike SafeParseFromStream, this always puts the parser back at the saved LastPos and
		// calls NextChar, whether the reparse succeeded or not. It throws when the document has no
		// parser or no encoding stream.
		bool result;
		TElXMLDOMNode t = this;

		const int ER_RAW_DATA = 725046;

		if (t.Parser() == null || t.OwnerDocument.fEnc == null)
		{
			throw new SBXMLDefs.EElXMLError(ER_RAW_DATA, "Failed to reload node data.");
		}
		int posi = (int)t.Parser().LastPos;
		result = ParseFromStream(LoadedData, true);
		t.Parser().sPos = posi;
		t.Parser().NextChar();
		return result;
	}

	/// <summary>
	/// The base class only forwards the request to each child in order, so overrides that unload
	/// their own data still reach the whole subtree.
	/// </summary>
	public virtual void UnloadData(short DataToUnload)
	{
		TElXMLDOMNode aChild;

		aChild = FirstChild;
		while (aChild != null)
		{
			aChild.UnloadData(DataToUnload);
			aChild = aChild.NextSibling;
		}
	}

	/// <summary>
	/// Creates a parser on the owner document if there is none, then points its output at a fresh
	/// string codec and renders this node into it. The finally block clears fOEnc and frees the
	/// codec even when saving throws, so later saves go back to the stream.
	/// </summary>
	public virtual string GetOuterXMLCanonical(short aMethod)
	{
		string result;
		TElXMLDOMNode t = this;

		if (t.OwnerDocument.fParser == null)
		{
			fOwnerDocument.fParser = new TElXMLParser(t.OwnerDocument, false, "", true);
		}
		SBXMLCharsets.TElXMLStringCodec cod = new SBXMLCharsets.TElXMLStringCodec();
		try
		{
			fOwnerDocument.fParser.fOEnc = cod;
			InternalSaveToStream(aMethod);
			result = cod.Data;
			return result;
		}
		finally
		{
			fOwnerDocument.fParser.fOEnc = null;
			object __temp35 = cod;
			SBUtils.__Global.FreeAndNil(ref __temp35);
			cod = (SBXMLCharsets.TElXMLStringCodec) __temp35;
		}
	}

	/// <summary>
	/// The base ignores InclNSPrefixList and renders the same as the one-argument form.
	/// </summary>
	public virtual string GetOuterXMLCanonical(short aMethod, string InclNSPrefixList)
	{
		return GetOuterXMLCanonical(aMethod);
	}

	// Searches for nodes that matches XPath query.
	public TElXMLNodeSet SelectNodes(string XPath)
	{
		TElXMLNodeSet result;
		TElXMLDOMNode t = this;
		
		// The default namespace map is created on first use and kept on the owner document, so
		// every node of that document shares it.
		if (t.OwnerDocument.FDefaultNSMap == null)
		{
			t.OwnerDocument.FDefaultNSMap = new TElXMLNamespaceMap();
		}
		result = t.SelectNodes(XPath, t.OwnerDocument.FDefaultNSMap);
		return result;
	}

	/// <summary>
	/// The result set is created with AOwnNodes false, so freeing it leaves the matched document
	/// nodes alive. When NSMap maps the empty prefix to a non-empty namespace, AddNamespace("", "")
	/// is called on the caller's map itself before the query, so that change stays after the call.
	/// </summary>
	public TElXMLNodeSet SelectNodes(string XPath, TElXMLNamespaceMap NSMap)
	{
		TElXMLNodeSet result;
		SBXMLPath.TElXPath xp = new SBXMLPath.TElXPath();
		try
		{
			if (!__Global.XMLCharPropsInitialized)
			{
				__Global.InitializeXMLCharProps();
			}
			result = new TElXMLNodeSet(false);
			string defaultNs = NSMap.FindNamespace("");
			if (defaultNs != null && defaultNs.Length > 0)
			{
				NSMap.AddNamespace("", "");
			}
			xp.ProcessQuery(XPath, result, this, NSMap, null);
		}
		finally
		{
			object __temp36 = xp;
			SBUtils.__Global.FreeAndNil(ref __temp36);
			xp = (SBXMLPath.TElXPath) __temp36;
		}
		return result;
	}

	/// <summary>
	/// A null RefChild appends. A null NewChild, or NewChild equal to RefChild, returns NewChild
	/// without changing the tree. Otherwise it checks the document, the node type, RefChild's
	/// parent and ancestry, detaches NewChild from any old parent, then links it in front of
	/// RefChild.
	/// </summary>
	public virtual TElXMLDOMNode InsertBefore(TElXMLDOMNode NewChild, TElXMLDOMNode RefChild)
	{
		TElXMLDOMNode aNode;
		TElXMLDOMNode t = this;
	
		TElXMLDOMNode r = NewChild;
		if (RefChild == null)
		{
			AppendChild(NewChild);
			return r;
		}
		if (NewChild != null ? NewChild == RefChild : true)
		{
			return r;
		}
		if (NewChild.fOwnerDocument != fOwnerDocument)
		{
			throw new EXMLDOMWrongDocument(725049, "Node.InsertBefore");
		}
		if (NewChild.NodeType == DocumentNodeType)
		{
			throw new EXMLDOMNotSupported(725050, "Node.InsertBefore w/ Document");
		}
		if (NewChild.NodeType == DocumentFragmentNodeType)
		{
			throw new EXMLDOMNotSupported(725050, "Node.InsertBefore w/ DocumentFragment");
		}
		if (NewChild.NodeType == AttributeNodeType)
		{
			throw new EXMLDOMNotSupported(725050, "Node.InsertBefore w/ Attribute");
		}
		if (RefChild.ParentNode != this)
		{
			throw new EXMLDOMHierarchyRequest(725052, "Node.InsertBefore");
		}
		// Walking from this node up to the root rejects NewChild when it is this node or one of
		// its ancestors, which would make the tree a cycle.
		aNode = this;
		while (aNode != null)
		{
			if (aNode == NewChild)
			{
				throw new EXMLDOMHierarchyRequest(725052, "Node.InsertBefore -> cycled appending");
			}
			aNode = aNode.ParentNode;
		}
		if (NewChild.fParentNode != null)
		{
			NewChild.fParentNode.DetachChild(NewChild);
		}
		// RefChild.fPreviousSibling is still the old predecessor here; it is copied to NewChild
		// before being overwritten two lines later, and that order must be kept.
		NewChild.fNextSibling = RefChild;
		if (RefChild == t.FirstChild)
		{
			SetFirstChild(NewChild);
		}
		else
		{
			RefChild.fPreviousSibling.fNextSibling = NewChild;

		}
		NewChild.fPreviousSibling = RefChild.fPreviousSibling;
		RefChild.fPreviousSibling = NewChild;
		NewChild.fParentNode = this;
		// NewChild takes RefChild's index and RefChild and all later siblings move up one place:
		// with A(0), B(1), inserting X before B gives X at 1 and B at 2.
		NewChild.fRelativeIndex = RefChild.fRelativeIndex;
		while (RefChild != null)
		{
			RefChild.fRelativeIndex = RefChild.fRelativeIndex + 1;
			RefChild = RefChild.NextSibling;
		}
		if (NewChild.NodeType == ElementNodeType)
		{
			(NewChild as TElXMLDOMElement).UpdatePrefix(true);
		}
		return NewChild;
	}

	/// <summary>
	/// NewChild is put in OldChild's place first, then OldChild is removed and freed. When OldChild
	/// is null this just appends NewChild.
	/// </summary>
	public virtual TElXMLDOMNode ReplaceChild(TElXMLDOMNode NewChild, TElXMLDOMNode OldChild)
	{
		InsertBefore(NewChild, OldChild);
		if (OldChild != null)
		{
			RemoveChild(OldChild);
		}
		return NewChild;
	}

	/// <summary>
	/// Unlinks the child the same way as DetachChild, renumbers later siblings, then frees the
	/// removed node. Callers must not use OldChild after this. A null argument does nothing.
	/// </summary>
	public virtual void RemoveChild(TElXMLDOMNode OldChild)
	{
		TElXMLDOMNode aRel;
		TElXMLDOMNode t = this;

		if (OldChild == null)
		{
			return;
		}
		if (OldChild.ParentNode != this)
		{
			throw new EXMLDOMHierarchyRequest(725052, "Node.RemoveChild");
		}
		if (OldChild == t.FirstChild)
		{
			SetFirstChild(t.FirstChild.fNextSibling);
		}
		else
		{
			OldChild.fPreviousSibling.fNextSibling = OldChild.fNextSibling;
		}
		if (OldChild == t.LastChild)
		{
			SetLastChild(t.LastChild.fPreviousSibling);
		}
		else
		{
			OldChild.fNextSibling.fPreviousSibling = OldChild.fPreviousSibling;
		}
		aRel = OldChild.fNextSibling;
		while (aRel != null)
		{
			aRel.fRelativeIndex = aRel.fRelativeIndex - 1;
			aRel = aRel.fNextSibling;
		}
		object __temp37 = OldChild;
		SBUtils.__Global.FreeAndNil(ref __temp37);
		OldChild = (TElXMLDOMNode) __temp37;
	}

	public virtual TElXMLDOMNode AppendChild(TElXMLDOMNode NewChild)
	{
		TElXMLDOMNode aNode;
		TElXMLDOMNode t = this;

		TElXMLDOMNode r = NewChild;
		if (NewChild == null)
		{
			return r;
		}
		if (NewChild.fOwnerDocument != fOwnerDocument)
		{
			throw new EXMLDOMWrongDocument(725049, "Node.AppendChild");
		}
		if (NewChild.NodeType == DocumentNodeType)
		{
			throw new EXMLDOMNotSupported(725050, "Node.AppendChild w/ Document");
		}
		if (NewChild.NodeType == DocumentFragmentNodeType)
		{
			throw new EXMLDOMNotSupported(725050, "Node.AppendChild w/ DocumentFragments");
		}
		if (NewChild.NodeType == AttributeNodeType)
		{
			throw new EXMLDOMNotSupported(725050, "Node.InsertBefore w/ Attribute");
		}
		aNode = this;
		while (aNode != null)
		{
			if (aNode == NewChild)
			{
				throw new EXMLDOMHierarchyRequest(725052, "Node.AppendChild -> cycled appending");
			}
			aNode = aNode.ParentNode;
		}
		if (NewChild.fParentNode != null)
		{
			NewChild.fParentNode.DetachChild(NewChild);
		}
		// A non-empty list links after the current last child and takes its index plus one; an
		// empty list makes NewChild the first child with index 0.
		if (t.FirstChild != null)
		{
			t.LastChild.fNextSibling = NewChild;
			NewChild.fPreviousSibling = t.LastChild;
			NewChild.fRelativeIndex = t.LastChild.fRelativeIndex + 1;
		}
		else
		{
			SetFirstChild(NewChild);
			NewChild.fRelativeIndex = 0;
		}
		SetLastChild(NewChild);
		NewChild.fParentNode = this;
		if (NewChild.NodeType == ElementNodeType)
		{
			(NewChild as TElXMLDOMElement).UpdatePrefix(true);
		}
		return NewChild;
	}

	/// <summary>
	/// Sets the element's fDisablePrefixUpdate only for the duration of the append, and a
	/// try/finally clears it again even if AppendChild throws. Non-elements are appended normally.
	/// </summary>
	public TElXMLDOMNode AppendChild(TElXMLDOMNode NewChild, bool DisablePrefixUpdate)
	{
		TElXMLDOMNode result;
		if (DisablePrefixUpdate && NewChild.NodeType == ElementNodeType)
		{
			(NewChild as TElXMLDOMElement).fDisablePrefixUpdate = true;
			try
			{
				result = AppendChild(NewChild);
			}
			finally
			{
				(NewChild as TElXMLDOMElement).fDisablePrefixUpdate = false;
			}
		}
		else
		{
			result = AppendChild(NewChild);
		}
		return result;
	}

	public virtual bool HasChildNodes()
	{
		TElXMLDOMNode t = this;
		
		return t.FirstChild != null;
	}

	public TElXMLDOMNode CloneNode(bool Deep)
	{
		return CloneNode(Deep, fOwnerDocument);
	}

	/// <summary>
	/// The base type cannot be cloned and throws EXMLDOMNotSupported naming the runtime type; node
	/// types that support cloning override this.
	/// </summary>
	public virtual TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
	{
		TElXMLDOMNode t = this;

		throw new EXMLDOMNotSupported(724994, "CloneNode isn't implemented for " + t.GetType().Name);
	}

	/// <summary>
	/// Merges runs of adjacent text nodes and normalizes every other child recursively. With
	/// T1("a"), T2("b"), E: T2's data is appended to T1, giving "ab", and T2 is removed. node is
	/// set back to T1, so the loop step moves to T1's new next sibling, E, which is then
	/// normalized. The first child is never merged, so it is always normalized.
	/// </summary>
	public void Normalize()
	{
		TElXMLDOMNode t = this;

		TElXMLDOMNode node, prevNode;
		node = t.FirstChild;
		prevNode = null;
		for (;; node = ((node != null) ? node.NextSibling : null))
		{
			if (node == null)
			{
				break;
			}

			if (prevNode != null && prevNode.NodeType == TextNodeType && 
				node.NodeType == TextNodeType)
			{
				(prevNode as TElXMLDOMText).AppendData((node as TElXMLDOMText).Data);
				RemoveChild(node);
				node = prevNode;
			}
			else
			{
				node.Normalize();
			}
			prevNode = node;
		}
	}

	public virtual bool HasAttributes()
	{
		return false;
	}

	public virtual bool isSupported(string Feature, string Version)
	{
		return false;
	}

	public TElXMLDOMNode FindNode(string aNodeName)
	{
		TElXMLDOMNode result;
		TElXMLDOMNode t = this;

		result = t.FindNode(aNodeName, false);
		return result;
	}

	// Search for node with specified name. If deep is true,
	// will search recursively
	public TElXMLDOMNode FindNode(string aNodeName, bool Deep)
	{
		TElXMLDOMNode result;
		TElXMLDOMNode t = this;

		TElXMLDOMNode aFirst, aRes;
		aFirst = t.FirstChild;
		while (aFirst != null)
		{
			if (aFirst.NodeName == aNodeName)
			{
				result = aFirst;
				return result;
			}
			if (Deep)
			{
				aRes = aFirst.FindNode(aNodeName, Deep);
				if (aRes != null)
				{
					result = aRes;
					return result;
				}
			}
			aFirst = aFirst.NextSibling;
		}
		result = null;
		return result;
	}
}

}
