/*
 * Turns WebDAV XML response bodies into client objects and keeps a list of locks that can be sent
 * back as an If header. TElWebDAVLockList owns its TElWebDAVLock items and joins their If-header
 * fragments in order. The two response classes load a document from a stream, check the root's
 * local name and keep references to matching child nodes. The error, privilege-set and
 * supported-privilege classes each read one element passed to LoadFromXML, and supported
 * privileges nest as a tree that IsAbstract searches. Owned objects and strings are released in
 * each class's Destroy.
 */
using SBWebDAVCommon;
using SBUtils;
using SBXMLCore;
using SBStrUtils;
using SBConstants;
using System.IO;
using SBXMLUtils;

namespace SBWebDAVClient
{
	public class TElWebDAVLockList : TSBDisposableBase
	{
		/// <summary>
		/// Holds the TElWebDAVLock objects this list owns. Destroy frees every entry, so a lock
		/// passed to Add belongs to the list from then on.
		/// </summary>
		protected internal System.Collections.ArrayList FList;
		
		protected internal TElWebDAVLock GetLockByIndex(int Idx)
		{
			// Goes through an `as` cast, so an entry that is not a TElWebDAVLock comes back as
			// null. An index outside 0..Count-1 makes ArrayList throw.
			return FList[Idx] as TElWebDAVLock;
		}
		
		protected internal int GetLockCount()
		{
			return FList.Count;
		}
		
		protected internal string GetIfHeader()
		{
			TElWebDAVLockList _this = this;
			// Fragments are joined in list order with no separator. For locks giving "A" and "B"
			// the result is "AB"; an empty list gives "".
			string result = "";
			for (int i = 0, stop = _this.Count - 1; i <= stop; i++)
			{
				result += _this[i].ToIfHeader;
			}
			return result;
		}
		
		public TElWebDAVLockList() : base()
		{
			FList = new System.Collections.ArrayList();
		}
		
		public override void  Destroy()
		{
			object obj;
			// Each stored lock is freed before the ArrayList itself is freed.
			for (int i = 0, stop = FList.Count - 1; i <= stop; i++)
			{
				TElWebDAVLock WL = FList[i] as TElWebDAVLock;
				obj = WL;
				SBUtils.__Global.FreeAndNil(ref obj);
				WL = (TElWebDAVLock) obj;
			}
			obj = FList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FList = (System.Collections.ArrayList) obj;
			base.Destroy();
		}
		
		/// <summary>
		/// Adds clones, so the source list keeps ownership of its own locks and can be destroyed
		/// separately. The bound is fixed before the loop starts, so merging a 2-lock list into
		/// itself yields 4 locks rather than looping forever. Duplicates are not detected.
		/// </summary>
		public void  Merge(TElWebDAVLockList List)
		{
			TElWebDAVLockList _this = this;
			for (int i = 0, stop = List.Count - 1; i <= stop; i++)
			{
				_this.Add(List[i].Clone() as TElWebDAVLock);
			}
		}
		
		public TElWebDAVLockList Clone()
		{
			TElWebDAVLockList _this = this;
			// The new list holds cloned locks, so it and this list can each be destroyed without
			// affecting the other.
			TElWebDAVLockList result = new TElWebDAVLockList();
			for (int i = 0, stop = _this.Count - 1; i <= stop; i++)
			{
				result.Add(_this[i].Clone() as TElWebDAVLock);
			}
			return result;
		}
		
		public void  Add(TElWebDAVLock Lock)
		{
			// The list takes ownership, with no null or duplicate check.
			FList.Add(Lock);
		}
		
		public void  Remove(TElWebDAVLock Lock)
		{
			// Only drops the reference and does not free the lock, which passes back to the
			// caller.
			FList.Remove(Lock);
		}
		
		[System.Runtime.CompilerServices.IndexerName("Locks")]
		public TElWebDAVLock this[int Index]
		{
			get
			{
				return GetLockByIndex(Index);
			}
			
		}

		public int Count
		{
			get
			{
				return GetLockCount();
			}
		}

		
		public string ToIfHeader
		{
			get
			{
				return GetIfHeader();
			}
		}
	}

	public class TElWebDAVMultistatusResponse : TSBDisposableBase
	{
		/// <summary>
		/// The parsed document that owns every node kept in FResponseList.
		/// </summary>
		protected internal TElXMLDOMDocument FDoc;
		/// <summary>
		/// References to response nodes inside FDoc. Destroy frees only the ArrayList here; the
		/// nodes are part of FDoc, which is freed next.
		/// </summary>
		protected internal System.Collections.ArrayList FResponseList;
		
		protected internal TElXMLDOMNode GetResponse(int Idx)
		{
			return FResponseList[Idx] as TElXMLDOMNode;
		}
		
		protected internal int GetCount()
		{
			return FResponseList.Count;
		}
		
		public TElWebDAVMultistatusResponse() : base()
		{
			FResponseList = new System.Collections.ArrayList();
			FDoc = new TElXMLDOMDocument();
		}
		
		public override void  Destroy()
		{
			object obj = FResponseList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FResponseList = (System.Collections.ArrayList) obj;
			obj = FDoc;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDoc = (TElXMLDOMDocument) obj;
			base.Destroy();
		}
		
		/// <summary>
		/// The root is compared by local name, case-sensitive and without a namespace check.
		/// Children are compared after lowercasing, so a child named "Response" matches but a root
		/// named "Multistatus" does not. FResponseList is not cleared, so a second call appends to
		/// the earlier entries.
		/// </summary>
		public void  LoadFromStream(System.IO.Stream Strm)
		{
			try
			{
				FDoc.LoadFromStream(Strm);
				// A document with no root element raises a NullReferenceException here, which the
				// catch below turns into the same structure error.
				if (FDoc.DocumentElement.LocalName != "multistatus")
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				for (TElXMLDOMNode child = FDoc.DocumentElement.FirstChild; child != null; child = child.NextSibling)
				{
					if (SBUtils.__Global.LowerCase(child.LocalName) == "response")
					{
						FResponseList.Add(child);
					}
				}
			}
			catch (System.Exception E)
			{
				// When the handler returns true, the original exception is rethrown unchanged.
				// Otherwise any failure, including a parse error, becomes EElWebDAVClientError
				// 178177.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw ;
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			}
		}
		
		
		[System.Runtime.CompilerServices.IndexerName("Responses")]
		public TElXMLDOMNode this[int Index]
		{
			get
			{
				return GetResponse(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}
	
	public class TElWebDAVError : TSBDisposableBase
	{
		private string FNS;
		private string FValue;
		
		public TElWebDAVError() : base()
		{
			FNS = SBStrUtils.__Global.EmptyString;
			FValue = SBStrUtils.__Global.EmptyString;
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FNS);
			SBUtils.__Global.ReleaseString(ref FValue);
			base.Destroy();
		}
		
		public void LoadFromXML(TElXMLDOMElement Element)
		{
			// Requires both the DAV: namespace and the local name error; either mismatch throws.
			if (!SBStrUtils.__Global.StringEquals(Element.NamespaceURI, "DAV:") || !SBStrUtils.__Global.StringEquals(Element.LocalName, "error"))
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			// A null from SingleChildElement is rejected. For
			// <D:error><D:lock-token-submitted/></D:error> this yields NS "DAV:" and Value
			// "lock-token-submitted".
			TElXMLDOMElement child = SBWebDAVCommon.__Global.SingleChildElement(Element);
			if (child == null)
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			FNS = child.NamespaceURI;
			FValue = child.LocalName;
		}
		
		public string NS
		{
			get
			{
				return FNS;
			}
			
			set
			{
				FNS = value;
			}
		}

		public string Value
		{
			get
			{
				return FValue;
			}
			
			set
			{
				FValue = value;
			}
		}
	}

	public class TElWebDAVPrivilegeSet : TSBDisposableBase
	{
		/// <summary>
		/// Bit mask built from StrToPrivilege results; it starts at 0 and is only OR-ed by
		/// LoadFromXML.
		/// </summary>
		private int FValue;

		public TElWebDAVPrivilegeSet() : base()
		{
			FValue = 0;
		}

		public override void Destroy()
		{
			base.Destroy();
		}

		/// <summary>
		/// Matched by local name only; the namespace is not checked, unlike TElWebDAVError and
		/// TElWebDAVSupportedPrivilege. Every element child of each privilege element adds
		/// its bit, so Value is the OR of all granted privileges. Repeated loads keep OR-ing into
		/// the existing value instead of resetting it.
		/// </summary>
		public void LoadFromXML(TElXMLDOMElement Element)
		{
			if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "current-user-privilege-set"))
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			for (TElXMLDOMNode child = Element.FirstChild; child != null; child = child.NextSibling)
			{
				// Text, whitespace and comment nodes between privilege elements are skipped.
				if (child.NodeType != TSBXMLNodeType.Element)
					continue;
				// Every element child must be named privilege; any other element throws.
				if (!SBStrUtils.__Global.StringEquals(child.LocalName, "privilege"))
				{
					throw new EElWebDAVError(178177, "Invalid XML structure");
				}
				for (TElXMLDOMNode privilege = child.FirstChild; privilege != null; privilege = privilege.NextSibling)
				{
					// If StrToPrivilege returns 0 for a name, the OR leaves FValue unchanged.
					if (privilege.NodeType == TSBXMLNodeType.Element)
						FValue |= SBWebDAVCommon.__Global.StrToPrivilege(privilege.NamespaceURI, privilege.LocalName);
				}
			}
		}

		public int Value
		{
			get
			{
				return FValue;
			}
			
			set
			{
				FValue = value;
			}
		}
	}

	public class TElWebDAVSupportedPrivilege : TSBDisposableBase
	{
		/// <summary>
		/// Owns the nested supported-privilege children that make up this node's subtree; Destroy
		/// frees each one.
		/// </summary>
		private System.Collections.ArrayList FList;
		private string FNS;
		private string FName;
		private string FDescription;
		private string FDescLang;
		private bool FAbstract;
		/// <summary>
		/// Privilege bit value from StrToPrivilege for NS and FName, used by IsAbstract's equality
		/// test.
		/// </summary>
		private int FValue;

		private TElWebDAVSupportedPrivilege GetAggregatedPrivilege(int Index)
		{
			return FList[Index] as TElWebDAVSupportedPrivilege;
		}

		private int GetAggregatedPrivilegeCount()
		{
			return FList.Count;
		}

		public TElWebDAVSupportedPrivilege() : base()
		{
			FList = new System.Collections.ArrayList();
			FNS = SBStrUtils.__Global.EmptyString;
			FName = SBStrUtils.__Global.EmptyString;
			FDescription = SBStrUtils.__Global.EmptyString;
			FDescLang = SBStrUtils.__Global.EmptyString;
			FAbstract = false;
			FValue = 0;
		}

		public override void Destroy()
		{
			for (int i = 0, stop = FList.Count - 1; i <= stop; i++)
			{
				(FList[i] as TElWebDAVSupportedPrivilege).Free();
			}
			object obj = FList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FList = (System.Collections.ArrayList) obj;
			SBUtils.__Global.ReleaseString(ref FNS);
			SBUtils.__Global.ReleaseString(ref FName);
			SBUtils.__Global.ReleaseString(ref FDescription);
			SBUtils.__Global.ReleaseString(ref FDescLang);
			base.Destroy();
		}

		/// <summary>
		/// Requires a DAV:supported-privilege element with DAV:description and DAV:privilege; a
		/// missing one throws. For example, a privilege of &lt;D:all/&gt;, an &lt;D:abstract/&gt;
		/// and a description "Any operation" with xml:lang "en" give Name "all", _Abstract true,
		/// Description "Any operation", DescLang "en". Nested supported-privilege elements are then
		/// loaded recursively into FList, which is not cleared first.
		/// </summary>
		public void LoadFromXML(TElXMLDOMElement Element)
		{
			if (!SBStrUtils.__Global.StringEquals(Element.NamespaceURI, "DAV:") || !SBStrUtils.__Global.StringEquals(Element.LocalName, "supported-privilege"))
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			// The abstract flag comes only from the presence of a DAV:abstract element, not from
			// its content.
			FAbstract = SBXMLUtils.__Global.FindElementByName(Element, "abstract", "DAV:") != null;
			TElXMLDOMElement e = SBXMLUtils.__Global.FindElementByName(Element, "description", "DAV:");
			if (e == null)
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			FDescription = e.TextContent;
			FDescLang = e.GetAttributeNS("xml", "lang");
			e = SBXMLUtils.__Global.FindElementByName(Element, "privilege", "DAV:");
			if (e == null)
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			// The privilege element must yield a single child element, whose namespace and local
			// name identify the privilege.
			e = SBWebDAVCommon.__Global.SingleChildElement(e);
			if (e == null)
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			FNS = e.NamespaceURI;
			FName = e.LocalName;
			FValue = SBWebDAVCommon.__Global.StrToPrivilege(FNS, FName);
			TElXMLNamespaceMap m = new TElXMLNamespaceMap();
			object obj;
			try
			{
				m.AddNamespace("D", "DAV:");
				// The prefix D is bound to DAV: so the query matches nested supported-privilege
				// elements in that namespace.
				TElXMLNodeSet set = Element.SelectNodes("D:supported-privilege", m);
				try
				{
					for (int i = 0, stop = set.Count - 1; i <= stop; i++)
					{
						TElWebDAVSupportedPrivilege p = new TElWebDAVSupportedPrivilege();
						try
						{
							// When a child fails to load, it is freed before the exception
							// propagates. Children already added stay in FList and are freed by
							// Destroy.
							p.LoadFromXML(set.get_NodeDefault(i) as TElXMLDOMElement);
						}
						catch (System.Exception)
						{
							obj = p;
							SBUtils.__Global.FreeAndNil(ref obj);
							p = (TElWebDAVSupportedPrivilege) obj;
							throw ;
						}
						FList.Add(p);
					}
				}
				finally
				{
					obj = set;
					SBUtils.__Global.FreeAndNil(ref obj);
					set = (SBXMLCore.TElXMLNodeSet) obj;
				}
			}
			finally
			{
				obj = m;
				SBUtils.__Global.FreeAndNil(ref obj);
				m = (TElXMLNamespaceMap) obj;
			}
		}

		public string NS
		{
			get
			{
				return FNS;
			}
			
			set
			{
				FNS = value;
			}
		}

		public string Name
		{
			get
			{
				return FName;
			}
			
			set
			{
				FName = value;
			}
		}

		public string Description
		{
			get
			{
				return FDescription;
			}
			
			set
			{
				FDescription = value;
			}
		}

		public string DescLang
		{
			get
			{
				return FDescLang;
			}
			
			set
			{
				FDescLang = value;
			}
		}

		public bool _Abstract
		{
			get
			{
				return FAbstract;
			}
			
			set
			{
				FAbstract = value;
			}
		}

		public int Value
		{
			get
			{
				return FValue;
			}
			
			set
			{
				FValue = value;
			}
		}

		[System.Runtime.CompilerServices.IndexerName("AggregatedPrivileges")]
		public TElWebDAVSupportedPrivilege this[int Index]
		{
			get
			{
				return GetAggregatedPrivilege(Index);
			}
		}

		public int AggregatedPrivilegeCount
		{
			get
			{
				return GetAggregatedPrivilegeCount();
			}
		}
	}

	/// <summary>
	/// Top-level collection of supported-privilege trees, owned and freed in Destroy.
	/// </summary>
	public class TElWebDAVSupportedPrivilegeSet : TSBDisposableBase
	{
		private System.Collections.ArrayList FList;

		private TElWebDAVSupportedPrivilege GetAggregatedPrivilege(int Index)
		{
			return FList[Index] as TElWebDAVSupportedPrivilege;
		}

		private int GetAggregatedPrivilegeCount()
		{
			return FList.Count;
		}

		public TElWebDAVSupportedPrivilegeSet() : base()
		{
			FList = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			for (int i = 0, stop = FList.Count - 1; i <= stop; i++)
			{
				(FList[i] as TElWebDAVSupportedPrivilege).Free();
			}
			object obj = FList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FList = (System.Collections.ArrayList) obj;
			base.Destroy();
		}

		public void LoadFromXML(TElXMLDOMElement Element)
		{
			// Unlike TElWebDAVSupportedPrivilege, only the local name is checked here, not the
			// namespace.
			if (!SBStrUtils.__Global.StringEquals(Element.LocalName, "supported-privilege-set"))
			{
				throw new EElWebDAVError(178177, "Invalid XML structure");
			}
			TElXMLNamespaceMap m = new TElXMLNamespaceMap();
			object obj;
			try
			{
				m.AddNamespace("D", "DAV:");
				TElXMLNodeSet set = Element.SelectNodes("D:supported-privilege", m);
				try
				{
					for (int i = 0, stop = set.Count - 1; i <= stop; i++)
					{
						TElWebDAVSupportedPrivilege p = new TElWebDAVSupportedPrivilege();
						try
						{
							p.LoadFromXML(set.get_NodeDefault(i) as TElXMLDOMElement);
						}
						catch (System.Exception)
						{
							obj = p;
							SBUtils.__Global.FreeAndNil(ref obj);
							p = (TElWebDAVSupportedPrivilege) obj;
							throw ;
						}
						FList.Add(p);
					}
				}
				finally
				{
					obj = set;
					SBUtils.__Global.FreeAndNil(ref obj);
					set = (SBXMLCore.TElXMLNodeSet) obj;
				}
			}
			finally
			{
				obj = m;
				SBUtils.__Global.FreeAndNil(ref obj);
				m = (TElXMLNamespaceMap) obj;
			}
		}

		/// <summary>
		/// Returns true if any node in any tree has exactly this Value and is marked abstract. An
		/// empty set returns false. A non-abstract node with a matching Value does not end the
		/// search, so its descendants and the remaining trees are still checked.
		/// </summary>
		public bool IsAbstract(int Privilege)
		{
			TElWebDAVSupportedPrivilegeSet _this = this;
			for (int i = 0, stop = FList.Count - 1; i <= stop; i++)
			{
				if (_this.Check(FList[i] as TElWebDAVSupportedPrivilege, Privilege))
					return true;
			}
			return false;
		}

		[System.Runtime.CompilerServices.IndexerName("AggregatedPrivileges")]
		public TElWebDAVSupportedPrivilege this[int Index]
		{
			get
			{
				return GetAggregatedPrivilege(Index);
			}
		}

		public int AggregatedPrivilegeCount
		{
			get
			{
				return GetAggregatedPrivilegeCount();
			}
		}

		/// <summary>
		/// Depth-first recursion: the node is tested first, then each aggregated child, stopping at
		/// the first abstract match.
		/// </summary>
		private bool Check(TElWebDAVSupportedPrivilege Priv, int Value)
		{
			TElWebDAVSupportedPrivilegeSet _this = this;
			// Exact equality, not a bit test: a mask combining two privileges matches only a node
			// whose own Value is that same combination.
			if (Priv.Value == Value && Priv._Abstract)
				return true;
			for (int i = 0, stop = Priv.AggregatedPrivilegeCount - 1; i <= stop; i++)
			{
				if (_this.Check(Priv[i], Value))
					return true;
			}
			return false;
		}
	}

	public class TElWebDAVPrincipalSearchPropertySetResponse : TSBDisposableBase
	{
		/// <summary>
		/// Owns the parsed document; the nodes kept in FResponseList belong to it.
		/// </summary>
		protected internal TElXMLDOMDocument FDoc;
		protected internal System.Collections.ArrayList FResponseList;
		
		protected internal TElXMLDOMNode GetResponse(int Idx)
		{
			return FResponseList[Idx] as TElXMLDOMNode;
		}
		
		protected internal int GetCount()
		{
			return FResponseList.Count;
		}
		
		public TElWebDAVPrincipalSearchPropertySetResponse() : base()
		{
			FResponseList = new System.Collections.ArrayList();
			FDoc = new TElXMLDOMDocument();
		}
		
		public override void  Destroy()
		{
			object obj = FResponseList;
			SBUtils.__Global.FreeAndNil(ref obj);
			FResponseList = (System.Collections.ArrayList) obj;
			obj = FDoc;
			SBUtils.__Global.FreeAndNil(ref obj);
			FDoc = (TElXMLDOMDocument) obj;
			base.Destroy();
		}
		
		/// <summary>
		/// Works the same way as the multistatus loader, but expects root
		/// principal-search-property-set and collects principal-search-property children. The root
		/// match is case-sensitive, the child match ignores case, and repeated calls append to the
		/// list.
		/// </summary>
		public void  LoadFromStream(System.IO.Stream Strm)
		{
			try
			{
				FDoc.LoadFromStream(Strm);
				if (FDoc.DocumentElement.LocalName != "principal-search-property-set")
				{
					throw new EElWebDAVClientError(178177, "Invalid XML structure");
				}
				for (TElXMLDOMNode child = FDoc.DocumentElement.FirstChild; child != null; child = child.NextSibling)
				{
					if (SBUtils.__Global.LowerCase(child.LocalName) == "principal-search-property")
					{
						FResponseList.Add(child);
					}
				}
			}
			catch (System.Exception E)
			{
				// Either rethrows the original exception or replaces any failure with
				// EElWebDAVClientError 178177, depending on what the handler returns.
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw ;
				throw new EElWebDAVClientError(178177, "Invalid XML structure");
			}
		}
		
		
		[System.Runtime.CompilerServices.IndexerName("Responses")]
		public TElXMLDOMNode this[int Index]
		{
			get
			{
				return GetResponse(Index);
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}
	}
}
