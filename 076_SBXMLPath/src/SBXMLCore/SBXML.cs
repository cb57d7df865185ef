/*
 * Provides DOM-style collections and two node kinds for an in-memory XML tree. TElXMLDOMNodeList
 * holds no items of its own: each Length or index call walks a node's children again, optionally
 * recursing through elements in document order, and keeps only nodes that pass a namespace and
 * local-name filter. TElXMLDOMNamedNodeMap is an ArrayList of nodes looked up by qualified name or
 * by namespace and local name; it frees its stored nodes when cleared and marks each attribute it
 * accepts as owned. TElXMLDOMCharacterData keeps text in fNodeValue and can either read that text
 * from the shared parser or only record its position and length, reloading it temporarily when
 * saving. TElXMLDOMAttr parses name="value", builds text and entity-reference children for the
 * value, and rebuilds the value string by joining those children.
 */
using System;
using SBUtils;

namespace SBXMLCore
{
	/// <summary>
	/// TElXMLDOMNodeList represents the <A HREF="fe07b7db-6395-421d-a3fa-2eebaa1af316.htm">TElXMLDOMNode</A> DOM non-live interface.
	/// </summary>
	public class TElXMLDOMNodeList : TSBDisposableBase
	{
		/// <summary>
		/// Node whose children are enumerated; Destroy frees it only when fOwnNode is set,
		/// otherwise it just drops the reference.
		/// </summary>
		protected TElXMLDOMNode fNode;
		
		/// <summary>
		/// "*" accepts any namespace URI; any other value must equal the node's NamespaceURI
		/// exactly.
		/// </summary>
		protected string fNamespaceURI;
		
		/// <summary>
		/// "*" accepts any local name; any other value must equal the node's LocalName exactly.
		/// </summary>
		protected string fFilter;
		
		/// <summary>
		/// Computed once in the constructor: true when either the namespace or the name is not "*",
		/// so Filtering can skip both comparisons otherwise.
		/// </summary>
		protected bool fFiltered;
		
		/// <summary>
		/// When false, only nodes with NodeType 1 (elements) are counted or returned.
		/// </summary>
		protected bool fAllNodes;
		
		/// <summary>
		/// When true, element descendants are searched as well as direct children.
		/// </summary>
		protected bool fDeep;
		
		protected bool fOwnNode;

		/// <summary>
		/// Accepts every node when unfiltered; otherwise both tests must pass. Example: namespace
		/// "*" and filter "item" match any node whose LocalName is "item", whatever its namespace.
		/// </summary>
		protected bool Filtering(TElXMLDOMNode n)
		{
			bool result;
			result = (fFiltered) ? ((fNamespaceURI != "*") ? n.NamespaceURI == fNamespaceURI : true) && ((fFilter != "*") ? fFilter == n.LocalName : true) : true;
			return result;
		}

		/// <summary>
		/// Counts matching nodes in pre-order. It recurses into every element child whether or not
		/// that element matched, so matching grandchildren of a non-matching element are still
		/// counted; recursion depth follows tree depth.
		/// </summary>
		private int CountDeep(TElXMLDOMNode Node)
		{
			int result = 0;
			TElXMLDOMNode i;
			i = Node.FirstChild;
			while (i != null)
			{
				if ((!fAllNodes ? i.NodeType == 1 : true) && Filtering(i))
				{
					result++;
				}
				if (i.NodeType == 1)
				{
					result += CountDeep(i);
				}
				i = i.NextSibling;
			}
			return result;
		}

		/// <summary>
		/// Recomputed by a full walk on every call, so the cost grows with the subtree and the
		/// result reflects the children present at call time.
		/// </summary>
		protected int GetLength()
		{
			int result;
			TElXMLDOMNode n;
			if (!fDeep)
			{
				result = 0;
				n = fNode.FirstChild;
				while (n != null)
				{
					if ((!fAllNodes ? n.NodeType == 1 : true) && Filtering(n))
					{
						result++;
					}
					n = n.NextSibling;
				}
			}
			else
			{
				result = CountDeep(fNode);
			}
			return result;
		}

		/// <summary>
		/// Uses the same pre-order as CountDeep, so indexes agree with Length. Index is passed by
		/// ref and decremented for each match skipped, carrying the count across recursive calls.
		/// Example: children A (element with child B) and C, all matching; Index 1 skips A,
		/// descends and returns B, so C is index 2. Returns null when fewer matches exist.
		/// </summary>
		private TElXMLDOMNode FindDeep(TElXMLDOMNode Node, ref int Index)
		{
			TElXMLDOMNode result = null;
			TElXMLDOMNode i;
			i = Node.FirstChild;
			while (i != null)
			{
				if ((!fAllNodes ? i.NodeType == 1 : true) && Filtering(i))
				{
					if (Index == 0)
					{
						result = i;
						return result;
					}
					Index--;
				}
				if (i.NodeType == 1)
				{
					result = FindDeep(i, ref Index);
					if (result != null)
					{
						return result;
					}
				}
				i = i.NextSibling;
			}
			return result;
		}

		/// <summary>
		/// Out-of-range indexes give null rather than an exception; a negative index only moves
		/// further from zero as it is decremented, so it also yields null.
		/// </summary>
		protected TElXMLDOMNode GetItem(int Index)
		{
			TElXMLDOMNode result;
			TElXMLDOMNode n;
			if (!fDeep)
			{
				result = null;
				n = fNode.FirstChild;
				while (n != null)
				{
					if ((!fAllNodes ? n.NodeType == 1 : true) && Filtering(n))
					{
						if (Index == 0)
						{
							result = n;
							return result;
						}
						Index--;
					}
					n = n.NextSibling;
				}
			}
			else
			{
				result = FindDeep(fNode, ref Index);
			}
			return result;
		}

		/// <summary>
		/// Matches every node of any type among the direct children only.
		/// </summary>
		public TElXMLDOMNodeList(TElXMLDOMNode aNode, bool aOwnNode = false)
		: this(aNode, "*", "*", true, false, aOwnNode)
		{
		}

		/// <summary>
		/// Filters by local name only, still over all node types and without recursion.
		/// </summary>
		public TElXMLDOMNodeList(TElXMLDOMNode aNode, string aFilter, bool aOwnNode = false)
		: this(aNode, "*", aFilter, true, false, aOwnNode)
		{
		}

		public TElXMLDOMNodeList(TElXMLDOMNode aNode, string aFilter, bool aAllNodes, bool aDeep, bool aOwnNode = false)
		: this(aNode, "*", aFilter, aAllNodes, aDeep, aOwnNode)
		{
		}

		public TElXMLDOMNodeList(TElXMLDOMNode aNode, string aNSURI, string aFilter, bool aOwnNode = false)
		: this(aNode, aNSURI, aFilter, true, false, aOwnNode)
		{
		}

		/// <summary>
		/// Main constructor that all others chain to; the "*" wildcards decide fFiltered here.
		/// </summary>
		public TElXMLDOMNodeList(TElXMLDOMNode aNode, string aNSURI, string aFilter, bool aAllNodes, bool aDeep, bool aOwnNode = false)
		{
			fNode = aNode;
			fNamespaceURI = aNSURI;
			fFilter = aFilter;
			fFiltered = (fFilter != "*") || (fNamespaceURI != "*");
			fAllNodes = aAllNodes;
			fDeep = aDeep;
			fOwnNode = aOwnNode;
		}

		/// <summary>
		/// The filter strings are released after the node so subclasses calling base.Destroy last
		/// see them still set.
		/// </summary>
		public override void Destroy()
		{
			if (fOwnNode)
			{
				object o = fNode;
				SBUtils.__Global.FreeAndNil(ref o);
				fNode = (TElXMLDOMNode)o;
			}
			else
			{
				fNode = null;
			}
			SBUtils.__Global.ReleaseString(ref fFilter);
			SBUtils.__Global.ReleaseString(ref fNamespaceURI);
			base.Destroy();
		}

		/// <summary>
		/// Accesses individual nodes from the node list by index.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Items")]
		public TElXMLDOMNode this[int index]
		{
			// The indexer, get_Item and get_ItemDefault all end in GetItem, so each access costs a
			// tree walk.
			get { return get_ItemDefault(index); }
		}

		public TElXMLDOMNode get_Item(int index)
		{
			return GetItem(index);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLDOMNode get_ItemDefault(int index)
		{
			return GetItem(index);
		}

		/// <summary>
		/// Contains the total number of nodes in a node list.
		/// </summary>
		public int Length
		{
			get { return GetLength(); }
		}
	}


	/// <summary>
	/// TElXMLDOMNamedNodeMap represents the <A HREF="fe07b7db-6395-421d-a3fa-2eebaa1af316.htm">TElXMLDOMNode</A> DOM non-live interface.
	/// </summary>
	public class TElXMLDOMNamedNodeMap : ArrayList, System.IDisposable, IElDisposalTarget
	{
		/// <summary>
		/// Used by Dispose, which hands this object to the helper rather than calling Destroy
		/// directly.
		/// </summary>
		private TElDisposalHelper FDisposalHelper;

		protected internal TElXMLDOMDocument fOwnerDocument;
		
		protected internal TElXMLDOMNode fOwnerNode;

		/// <summary>
		/// Records the document used to reject foreign nodes in SetNamedItem and SetNamedItemNS,
		/// and the node returned through attributes' owner element.
		/// </summary>
		protected internal TElXMLDOMNamedNodeMap(TElXMLDOMDocument aOwnerDoc, TElXMLDOMNode aOwner)
		{
			FDisposalHelper = new TElDisposalHelper();
			fOwnerDocument = aOwnerDoc;
			fOwnerNode = aOwner;
		}

		/// <summary>
		/// The "as" cast yields null for any stored entry that is not a TElXMLDOMNode.
		/// </summary>
		protected internal TElXMLDOMNode GetItem(int index)
		{
			return base[index] as TElXMLDOMNode;
		}

		protected internal void SetItem(int index, TElXMLDOMNode aItem)
		{
			base[index] = aItem;
		}

		protected internal int GetLength()
		{
			return Count;
		}

		public virtual void Destroy()
		{
			Clear();
			fOwnerDocument = null;
			fOwnerNode = null;
		}

		public void Dispose()
		{
			FDisposalHelper.DisposeOfMe(this, true);
		}

		/// <summary>
		/// Frees every stored node before emptying the list, so nodes still in the map when it is
		/// cleared or destroyed must not be used afterward; take them out with RemoveNamedItem
		/// first to keep them.
		/// </summary>
		public override void Clear()
		{
			TElXMLDOMNamedNodeMap o = this;
			int i;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				o[i].Free();
				o[i] = null;
			}
			base.Clear();
		}

		/// <summary>
		/// Linear search on NodeName (for attributes "prefix:local", or the local name when there
		/// is no prefix); returns the first match or null.
		/// </summary>
		public TElXMLDOMNode GetNamedItem(string Name)
		{
			TElXMLDOMNode result;
			TElXMLDOMNamedNodeMap o = this;
			int i;
			result = null;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				if (o[i].NodeName == Name)
				{
					result = o[i];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Rejects nodes from another document, and for attributes (NodeType 2) rejects one already
		/// owned by a map, then claims it. An existing entry with the same NodeName is overwritten
		/// in place and returned; otherwise the node is appended and null is returned. Example:
		/// with "a" at 0 and "b" at 1, a new "b" takes index 1 and the old "b" is returned with
		/// fRelativeIndex 0.
		/// </summary>
		public TElXMLDOMNode SetNamedItem(TElXMLDOMNode arg)
		{
			TElXMLDOMNode result;
			TElXMLDOMNamedNodeMap o = this;
			int i;
			if (arg.fOwnerDocument != fOwnerDocument)
			{
				throw new EXMLDOMWrongDocument(725049, "NamedNodeMap.SetNamedItem");
			}
			if (arg.NodeType == 2)
			{
				if (((TElXMLDOMAttr)(arg)).fAttrOwner != null)
				{
					throw new EXMLDOMInUseAttribute(725051, "NamedNodeMap.SetNamedItem");
				}
				((TElXMLDOMAttr)(arg)).fAttrOwner = this;
			}
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				if (o[i].NodeName == arg.NodeName)
				{
					result = o[i];
					o[i] = arg;
					arg.fRelativeIndex = i;
					result.fRelativeIndex = 0;
					return result;
				}
			}
			arg.fRelativeIndex = Count;
			Add(arg);
			return null;
		}

		/// <summary>
		/// Detaches and removes the first node with this NodeName without freeing it, so the caller
		/// then owns it; throws EXMLDOMNotFound when none matches.
		/// </summary>
		public TElXMLDOMNode RemoveNamedItem(string Name)
		{
			TElXMLDOMNamedNodeMap o = this;
			int i;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				if (o[i].NodeName == Name)
				{
					TElXMLDOMNode result = o[i];
					result.fParentNode = null;
					RemoveAt(i);
					return result;
				}
			}
			throw new EXMLDOMNotFound(725011, "NamedNodeMap.RemoveNamedItem");
		}

		/// <summary>
		/// Both namespace URI and local name must be equal; the prefix is ignored. Returns null
		/// when nothing matches.
		/// </summary>
		public TElXMLDOMNode GetNamedItemNS(string aNSURI, string aName)
		{
			TElXMLDOMNode result;
			TElXMLDOMNamedNodeMap o = this;
			int i;
			result = null;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				if ((o[i].NamespaceURI == aNSURI) && (o[i].LocalName == aName))
				{
					result = o[i];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Same checks as SetNamedItem, but an entry is replaced when its local name matches and
		/// either the namespace URIs are equal and non-empty or the prefixes are equal. Example: an
		/// existing "p:x" in "u1" is replaced by a new "p:x" in "u2" because the prefixes match;
		/// two unprefixed "x" attributes without a namespace also match through their empty
		/// prefixes.
		/// </summary>
		public TElXMLDOMNode SetNamedItemNS(TElXMLDOMNode arg)
		{
			TElXMLDOMNode result;
			TElXMLDOMNamedNodeMap o = this;
			int i;
			if (arg.fOwnerDocument != fOwnerDocument)
			{
				throw new EXMLDOMWrongDocument(725049, "NamedNodeMap.SetNamedItemNS");
			}
			if (arg.NodeType == 2)
			{
				if (((TElXMLDOMAttr)(arg)).fAttrOwner != null)
				{
					throw new EXMLDOMInUseAttribute(725051, "NamedNodeMap.SetNamedItemNS");
				}
				((TElXMLDOMAttr)(arg)).fAttrOwner = this;
			}
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				if (((o[i].NamespaceURI == arg.NamespaceURI && !SBStrUtils.__Global.StringIsEmpty(arg.NamespaceURI)) || (o[i].Prefix == arg.Prefix)) && (o[i].LocalName == arg.LocalName))
				{
					result = o[i];
					o[i] = arg;
					arg.fRelativeIndex = i;
					result.fRelativeIndex = 0;
					return result;
				}
			}
			arg.fRelativeIndex = Count;
			Add(arg);
			return null;
		}

		/// <summary>
		/// Removes by namespace URI and local name, detaching and returning the node unfreed;
		/// throws EXMLDOMNotFound when absent.
		/// </summary>
		public TElXMLDOMNode RemoveNamedItemNS(string aNSURI, string aName)
		{
			TElXMLDOMNamedNodeMap o = this;
			int i;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				if ((o[i].NamespaceURI == aNSURI) && (o[i].LocalName == aName))
				{
					TElXMLDOMNode result = o[i];
					result.fParentNode = null;
					RemoveAt(i);
					return result;
				}
			}
			throw new EXMLDOMNotFound(725011, "NamedNodeMap.RemoveNamedItemNS");
		}

		/// <summary>
		/// Accesses individual nodes in the <B>TElXMLDOMNamedNodeMap</B> by index.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Items")]
		public new TElXMLDOMNode this[int index]
		{
			// Replaces ArrayList's object indexer with a node-typed one.
			get { return get_ItemDefault(index); }
			// Stores straight into the list: the document and owner checks and fRelativeIndex
			// updates of SetNamedItem are not applied.
			set { set_ItemDefault(index, value); }
		}

		public new TElXMLDOMNode get_Item(int index)
		{
			return GetItem(index);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLDOMNode get_ItemDefault(int index)
		{
			return GetItem(index);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void set_ItemDefault(int index, TElXMLDOMNode value)
		{
			SetItem(index, value);
		}

		/// <summary>
		/// Contains the number of nodes in the <B>TElXMLDOMNamedNodeMap</B>.
		/// </summary>
		public int Length
		{
			get { return GetLength(); }
		}
	}


	/// <summary>
	/// TElXMLDOMCharacterData represents the <A HREF="12893077-8ed5-43a1-8ba9-b99fcae59eaa.htm">TElXMLDOMText</A> and <A HREF="2edabf0e-0d93-4656-bbd5-52d46cfc2573.htm">TElXMLDOMComment</A> DOM interfaces.
	/// </summary>
	public abstract class TElXMLDOMCharacterData : TElXMLDOMNode
	{
		/// <summary>
		/// Holds the text; it is empty with fLoaded false while the node is unloaded and only its
		/// stream position and length are kept.
		/// </summary>
		protected internal string fNodeValue;
		
		protected internal bool fLoaded;

		/// <summary>
		/// Bit mask that UnloadData compares against to decide whether this node's text is dropped.
		/// </summary>
		protected internal abstract short GetDelayLoadModeType();

		protected internal override bool GetLoaded()
		{
			return fLoaded;
		}

		protected internal override string GetNodeValue()
		{
			return fNodeValue;
		}

		protected internal override void SetNodeValue(string aValue)
		{
			fNodeValue = aValue;
		}

		/// <summary>
		/// A new node starts loaded with an empty value, so it has no stream position to reload
		/// from.
		/// </summary>
		protected internal TElXMLDOMCharacterData(TElXMLDOMDocument aOwner)
		: base((TElXMLDOMDocument)aOwner)
		{
			fNodeValue = SBXMLDefs.__Global.EmptyXMLString;
			fLoaded = true;
		}

		/// <summary>
		/// First parse records the start position; a reload seeks back to it and returns at once
		/// unless bit 4 of Mode is set. With bit 4 the text is read and kept, and true is returned
		/// only for non-empty text. Without it the text is skipped, the node is left unloaded, and
		/// success means at least one character was consumed.
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			string s = null;
			bool result = false;
			if (aReload)
			{
				if ((Mode & 4) != 4)
				{
					result = true;
					return result;
				}
				// Sets the parser position to the recorded start and advances with NextChar, the
				// same pairing TElXMLDOMAttr uses before re-parsing.
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
			{
				fPosInStream = (int)(Parser().LastPos);
			}
			try
			{
				if ((Mode & 4) == 4)
				{
					// Inside an attribute the terminator depends on the attribute's quote; a quote
					// other than ' or " raises EXMLDOMSyntax.
					if ((fParentNode != null) && fParentNode is TElXMLDOMAttr)
					{
						if (((TElXMLDOMAttr)fParentNode).Quote == '"')
						{
							s = Parser().GetUntil(262144);
						}
						else if (((TElXMLDOMAttr)fParentNode).Quote == '\'')
						{
							s = Parser().GetUntil(524288);
						}
						else
						{
							throw new EXMLDOMSyntax(725053, "TElXMLDOMCharacterData: invalid attribute quote");
						}
					}
					else
					{
						s = Parser().GetUntil(131072);
					}
					// Empty text leaves fNodeValue, fLenInStream and fLoaded unchanged and the
					// result false.
					if (s != "")
					{
						fNodeValue = s;
						fLenInStream = (int)(Parser().LastPos - fPosInStream);
						fLoaded = true;
						result = true;
					}
				}
				else
				{
					if ((fParentNode != null) && fParentNode is TElXMLDOMAttr)
					{
						if (((TElXMLDOMAttr)fParentNode).Quote == '"')
						{
							Parser().GetUntilSkip(262144);
						}
						else if (((TElXMLDOMAttr)fParentNode).Quote == '\'')
						{
							Parser().GetUntilSkip(524288);
						}
						else
						{
							throw new EXMLDOMSyntax(725053, "TElXMLDOMCharacterData: invalid attribute quote");
						}
					}
					else
					{
						Parser().GetUntilSkip(131072);
					}
					fLenInStream = (int)(Parser().LastPos - fPosInStream);
					fLoaded = false;
					result = fLenInStream > 0;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
			}
			return result;
		}

		protected internal override void InternalSaveToStream(short aMethod)
		{
			TElXMLDOMCharacterData o = this;
			// Text placed directly under the document is written only when aMethod is 0.
			if ((aMethod != 0) && (fParentNode is TElXMLDOMDocument))
			{
				return;
			}
			bool wasLoaded = false;
			// An unloaded node is reloaded with mode 7 for writing and unloaded again afterward,
			// so saving leaves its loaded state as it was.
			if (!fLoaded)
			{
				o.ReloadData(7);
				wasLoaded = true;
			}
			o.NormalizeAndSaveTextToStream(fNodeValue, aMethod);
			if (wasLoaded)
			{
				fNodeValue = "";
				fLoaded = false;
			}
		}

		/// <summary>
		/// A null value counts as length 0.
		/// </summary>
		protected internal int GetLength()
		{
			string value;
			value = fNodeValue;
			int result;
			if (value != null)
			{
				result = value.Length;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref fNodeValue);
			base.Destroy();
		}

		/// <summary>
		/// Text is dropped only when DataToUnload contains every bit of this node's mask, not just
		/// some of them.
		/// </summary>
		public override void UnloadData(short DataToUnload)
		{
			base.UnloadData(DataToUnload);
			if ((DataToUnload & GetDelayLoadModeType()) == GetDelayLoadModeType())
			{
				fNodeValue = "";
				fLoaded = false;
			}
		}

		/// <summary>
		/// Extracts a range of data from the node.
		/// </summary>
		public string SubstringData(int ofs, int len)
		{
			TElXMLDOMCharacterData o = this;
			string result;
			if (ofs > o.Length)
			{
				throw new EXMLDOMIndexSize(725054, "CharacterData.SubstringData");
			}
			result = SBStrUtils.__Global.StringSubstring(fNodeValue, ofs, len);
			return result;
		}

		/// <summary>
		/// Append the string to the end of the character data of the node.
		/// </summary>
		public void AppendData(string arg)
		{
			// Appends with no bounds check.
			fNodeValue += arg;
		}

		/// <summary>
		/// Insert a string at the specified 16-bit unit offset.
		/// </summary>
		public void InsertData(int ofs, string arg)
		{
			TElXMLDOMCharacterData o = this;
			if ((ofs > o.Length) || (o.Length < 0))
			{
				throw new EXMLDOMIndexSize(725054, "CharacterData.InsertData");
			}
			fNodeValue = SBStrUtils.__Global.StringSubstring(fNodeValue, 0, ofs) + arg + SBStrUtils.__Global.StringSubstring(fNodeValue, ofs);
		}

		/// <summary>
		/// Remove a range of 16-bit units from the node.
		/// </summary>
		public void DeleteData(int ofs, int len)
		{
			TElXMLDOMCharacterData o = this;
			if (ofs > o.Length)
			{
				throw new EXMLDOMIndexSize(725054, "CharacterData.DeleteData");
			}
			fNodeValue = SBStrUtils.__Global.StringSubstring(fNodeValue, 0, ofs) + SBStrUtils.__Global.StringSubstring(fNodeValue, ofs + len, o.Length);
		}

		/// <summary>
		/// Replace the characters starting at the specified 16-bit unit offset with the specified string.
		/// </summary>
		public void ReplaceData(int ofs, int len, string arg)
		{
			TElXMLDOMCharacterData o = this;
			o.DeleteData(ofs, len);
			o.InsertData(ofs, arg);
		}

		/// <summary>
		/// The character data of the node that implements this interface.
		/// </summary>
		public string Data
		{
			// Returns the stored text without reloading, so an unloaded node reads as empty here.
			get { return GetNodeValue(); }
		}

		/// <summary>
		/// The number of 16-bit units that are available through <B>Data</B> and the <B>SubstringData</B> method below.
		/// </summary>
		public int Length
		{
			get { return GetLength(); }
		}
	}


	/// <summary>
	/// TElXMLDOMAttr represents the <A HREF="fe07b7db-6395-421d-a3fa-2eebaa1af316.htm">TElXMLDOMNode</A> DOM the <A HREF="3ae4c94d-d253-4b9f-8aa9-8fe909dd710c.htm">TElXMLDOMElement</A> attribute.
	/// </summary>
	public class TElXMLDOMAttr : TElXMLDOMNode
	{
		/// <summary>
		/// Namespace URI, compared by GetNamedItemNS and SetNamedItemNS.
		/// </summary>
		protected internal string fNamespaceURI;
		
		/// <summary>
		/// Local name only; GetNodeName adds the prefix. For a plain "xmlns" declaration it is
		/// empty and fPrefix holds "xmlns".
		/// </summary>
		protected internal string fNodeName;
		
		protected internal string fPrefix;
		
		protected internal TElXMLDOMNode fFirstChild;
		
		protected internal TElXMLDOMNode fLastChild;
		
		/// <summary>
		/// Child list built on first request by GetChildNodes and freed in Destroy.
		/// </summary>
		protected internal TElXMLDOMNodeList fChildNodes;
		
		/// <summary>
		/// Map that accepted this attribute; while it is set, SetNamedItem and SetNamedItemNS
		/// refuse this attribute.
		/// </summary>
		protected internal TElXMLDOMNamedNodeMap fAttrOwner;
		
		/// <summary>
		/// Quote read while parsing; saving with method 0 or 5 writes it back.
		/// </summary>
		protected internal char fQuote;
		
		/// <summary>
		/// Set by SetNodeValue; saving with method 0 or 5 then writes the children with method 2.
		/// </summary>
		protected internal bool fSpecified;

		/// <summary>
		/// Type 2 is what the named node map tests for before treating a node as an attribute.
		/// </summary>
		protected internal override int GetNodeType()
		{
			return 2;
		}

		protected internal override string GetLocalName()
		{
			return fNodeName;
		}

		/// <summary>
		/// Example: prefix "p" and local name "id" give "p:id"; an empty prefix gives just "id".
		/// </summary>
		protected internal override string GetNodeName()
		{
			string result;
			if (SBStrUtils.__Global.StringIsEmpty(fPrefix))
			{
				result = fNodeName;
			}
			else
			{
				result = fPrefix + ":" + fNodeName;
			}
			return result;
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

		protected internal override void ClearChilds()
		{
			base.ClearChilds();
			fFirstChild = null;
			fLastChild = null;
		}

		/// <summary>
		/// Cached, unfiltered, shallow list of this attribute's children of any node type; it does
		/// not own this attribute.
		/// </summary>
		protected internal override TElXMLDOMNodeList GetChildNodes()
		{
			TElXMLDOMNodeList result;
			if (fChildNodes == null)
			{
				fChildNodes = new TElXMLDOMNodeList((TElXMLDOMNode)this, "*", false);
			}
			result = fChildNodes;
			return result;
		}

		protected internal TElXMLDOMAttr(TElXMLDOMDocument aOwner)
		: base((TElXMLDOMDocument)aOwner)
		{
			fNodeName = SBXMLDefs.__Global.EmptyXMLString;
			fPrefix = SBXMLDefs.__Global.EmptyXMLString;
			fNamespaceURI = SBXMLDefs.__Global.EmptyXMLString;
			fQuote = '\x0022';
			fSpecified = false;
			fFirstChild = null;
			fLastChild = null;
			fChildNodes = null;
		}

		/// <summary>
		/// Reads a name token and returns false if there is none. It then requires "=" and a single
		/// or double quote, raising a parser error otherwise, and remembers that quote. A reload
		/// rebuilds children through ReloadChildrenFromStream; a first parse builds them in the
		/// loop below. Trailing blanks are skipped before the consumed length is recorded.
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			string s = null;
			TElXMLDOMNode n;
			bool result = false;
			if (aReload)
			{
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
			{
				fPosInStream = (int)(Parser().LastPos);
			}
			try
			{
				if (!Parser().GetNMtok(ref s))
				{
					return result;
				}
				// A bare "xmlns" is kept as the prefix with an empty local name; other names are
				// split into prefix and local part.
				if (s == "xmlns")
				{
					fPrefix = s;
					fNodeName = "";
				}
				else
				{
					fPrefix = SBXMLCore.__Global.XMLGetPrefix(s);
					fNodeName = SBXMLCore.__Global.XMLGetLocalName(s);
				}
				Parser().SkipBlank();
				if (!Parser().CheckFor("=", false))
				{
					Parser().RaiseExc("TElXMLDOMAttr: missing '='");
				}
				Parser().SkipBlank();
				if ((Parser().Last != '\x0027') && (Parser().Last != '\x0022'))
				{
					Parser().RaiseExc("TElXMLDOMAttr: quotes expected");
				}
				fQuote = Parser().Last;
				Parser().NextChar();
				if (aReload)
				{
					ReloadChildrenFromStream(Mode);
				}
				else
				{
					// Runs until the closing quote; end of stream raises an error, and a child
					// that fails to parse ends the loop while the attribute still returns true.
					while (true)
					{
						if (Parser().sEOF())
						{
							Parser().RaiseExc("TElXMLDOMAttr: premature end of stream");
						}
						if (Parser().CheckFor(new string(fQuote, 1), false))
						{
							break;
						}
						// Text up to the next reference becomes a text node parsed with mode 7;
						// text after "&" becomes an entity reference parsed with the caller's
						// Mode.
						if (!Parser().CheckFor("&", true))
						{
							n = fOwnerDocument.CreateTextNode("");
							AppendChild(n);
							if (!n.SafeParseFromStream(7, false))
							{
								break;
							}
						}
						else
						{
							n = fOwnerDocument.CreateEntityReference(" ");
							AppendChild(n);
							if (!n.SafeParseFromStream(Mode, false))
							{
								break;
							}
						}
					}
				}
				Parser().SkipBlank();
				fLenInStream = (int)(Parser().LastPos - fPosInStream);
				result = true;
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
			}
			return result;
		}

		/// <summary>
		/// Writes the name as "prefix:local" when both parts are present, otherwise whichever part
		/// is non-empty, so a bare xmlns declaration is written as "xmlns". Methods 0 and 5 keep
		/// the original quote; every other method writes double quotes.
		/// </summary>
		protected internal override void InternalSaveToStream(short aMethod)
		{
			TElXMLDOMAttr z = this;
			TElXMLDOMNode n;
			string nodeName;
			nodeName = fNodeName;
			int nameLength;
			if (nodeName != null)
			{
				nameLength = nodeName.Length;
			}
			else
			{
				nameLength = 0;
			}
			string prefix;
			prefix = fPrefix;
			int prefixLength;
			if (prefix != null)
			{
				prefixLength = prefix.Length;
			}
			else
			{
				prefixLength = 0;
			}
			if ((nameLength > 0) && (prefixLength > 0))
			{
				z.Parser().Write(fPrefix);
				z.Parser().Write(':');
				z.Parser().Write(fNodeName);
			}
			else
			{
				string prefixText;
				prefixText = fPrefix;
				int prefixTextLength;
				if (prefixText != null)
				{
					prefixTextLength = prefixText.Length;
				}
				else
				{
					prefixTextLength = 0;
				}
				if (prefixTextLength > 0)
				{
					z.Parser().Write(fPrefix);
				}
				string nameText;
				nameText = fNodeName;
				int nameTextLength;
				if (nameText != null)
				{
					nameTextLength = nameText.Length;
				}
				else
				{
					nameTextLength = 0;
				}
				if (nameTextLength > 0)
				{
					z.Parser().Write(fNodeName);
				}
			}
			if ((aMethod == 0) || (aMethod == 5))
			{
				z.Parser().Write('=');
				z.Parser().Write(fQuote);
			}
			else
			{
				z.Parser().Write("=\"");
			}
			n = fFirstChild;
			while (n != null)
			{
				if (fSpecified && ((aMethod == 0) || (aMethod == 5)))
				{
					n.SafeSaveToStream(2);
				}
				else
				{
					n.SafeSaveToStream(aMethod);
				}
				n = n.NextSibling;
			}
			if ((aMethod == 0) || (aMethod == 5))
			{
				z.Parser().Write(fQuote);
			}
			else
			{
				z.Parser().Write('"');
			}
		}

		/// <summary>
		/// Joins the children's values and returns "" when there are no children. Example: a
		/// reference named "65" adds "A", and one named "128512", above 0xFFFF, adds a surrogate
		/// pair produced by ConvertFromUtf32.
		/// </summary>
		protected internal override string GetNodeValue()
		{
			TElXMLDOMNode n;
			string aEntName = null;
			string dc = null;
			string result = "";
			if (fFirstChild == null)
			{
				return result;
			}
			try
			{
				n = fFirstChild;
				while (n != null)
				{
					// Entity references (DOM type 5) are turned back into characters. The five
					// predefined names map to their characters, and a non-negative number is taken
					// as the character with that code. Any other name is kept literally as
					// "&name;".
					if (n.NodeType == 5)
					{
						aEntName = n.NodeValue;
						if (aEntName == "apos")
						{
							dc = "'";
						}
						else if (aEntName == "amp")
						{
							dc = "&";
						}
						else if (aEntName == "lt")
						{
							dc = "<";
						}
						else if (aEntName == "gt")
						{
							dc = ">";
						}
						else if (aEntName == "quot")
						{
							dc = "\"";
						}
						else if (SBStrUtils.__Global.StrToIntDef(aEntName, -1) >= 0)
						{
							int code = SBStrUtils.__Global.StrToInt(aEntName);
							dc = ((code > 0xFFFF) && (code <= 0x10FFFF)) ? Char.ConvertFromUtf32(code) : new string((char)(short)code, 1);
						}
						else
						{
							dc = "&" + aEntName + ";";
						}
						result += dc;
					}
					else
					{
						result += n.NodeValue;
					}
					n = n.NextSibling;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref aEntName);
				SBUtils.__Global.ReleaseString(ref dc);
			}
			return result;
		}

		/// <summary>
		/// Setting a value marks the attribute as specified and replaces all children with one
		/// text node.
		/// </summary>
		protected internal override void SetNodeValue(string aValue)
		{
			fSpecified = true;
			TElXMLDOMText a = new TElXMLDOMText(fOwnerDocument);
			a.fNodeValue = aValue;
			// Old children are cleared first, so the attribute ends up with exactly one text child
			// holding aValue.
			if (fFirstChild != null)
			{
				ClearChilds();
			}
			AppendChild(a);
		}

		/// <summary>
		/// Null when the attribute is in no map or when the map's owner node is not an element
		/// (NodeType 1).
		/// </summary>
		protected internal TElXMLDOMElement GetOwnerElement()
		{
			TElXMLDOMNode n;
			TElXMLDOMElement result = null;
			if (fAttrOwner == null)
			{
				return result;
			}
			n = fAttrOwner.fOwnerNode;
			if (!(n.NodeType == 1))
			{
				return result;
			}

			return n as TElXMLDOMElement;
		}

		/// <summary>
		/// Frees only the cached child list, which does not own this attribute; fAttrOwner is
		/// cleared without removing the attribute from its map.
		/// </summary>
		public override void Destroy()
		{
			if (fChildNodes != null)
			{
				object o = fChildNodes;
				SBUtils.__Global.FreeAndNil(ref o);
				fChildNodes = (TElXMLDOMNodeList)o;
			}
			fAttrOwner = null;
			SBUtils.__Global.ReleaseString(ref fNamespaceURI);
			SBUtils.__Global.ReleaseString(ref fPrefix);
			SBUtils.__Global.ReleaseString(ref fNodeName);
			base.Destroy();
		}

		/// <summary>
		/// Copies the name parts, quote and specified flag but not fAttrOwner, so a clone can be
		/// added to a map; children are copied only when Deep is true.
		/// </summary>
		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMNode result;
			TElXMLDOMAttr o = this;
			result = new TElXMLDOMAttr(aCloneOwner);

			((TElXMLDOMAttr)result).fPrefix = fPrefix;
			((TElXMLDOMAttr)result).fNodeName = fNodeName;
			((TElXMLDOMAttr)result).fNamespaceURI = fNamespaceURI;
			((TElXMLDOMAttr)result).fQuote = fQuote;
			((TElXMLDOMAttr)result).fSpecified = fSpecified;
			if (Deep)
			{
				o.CloneChildren(result, aCloneOwner);
			}
			return result;
		}

		/// <summary>
		/// The quote character used for the attribute value in the document.
		/// </summary>
		public char Quote
		{
			get { return fQuote; }
			// Affects output only when saving with method 0 or 5.
			set { fQuote = value; }
		}

		/// <summary>
		/// The value of the attribute.
		/// </summary>
		public string Value
		{
			// The getter decodes entity references; the setter replaces all children with one text
			// node and marks the attribute as specified.
			get { return GetNodeValue(); }
			set { SetNodeValue(value); }
		}

		/// <summary>
		/// Node to which the attribute is assigned.
		/// </summary>
		public TElXMLDOMElement OwnerElement
		{
			// Null unless the attribute belongs to a map whose owner node is an element.
			get { TElXMLDOMAttr o = this; return o.GetOwnerElement(); }
		}
	}
}
