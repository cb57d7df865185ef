/*
 * Keeps an ordered list of XML transforms that it reads from and writes to a Transforms element,
 * and runs bytes, a node or a node list through them. LoadFromXML picks a transform class from
 * each child's Algorithm attribute and falls back to TElXMLUnsupportedTransform, which loads but
 * throws on any later use. TransformData first builds a separate optimized chain:
 * OptimizeTransformChain merges canonicalization transforms, and Add2transform concatenates
 * neighbours that allow it. The input then passes through each step, any node output left at the
 * end is canonicalized, and the optimized chain is freed. The chain owns its transforms and frees
 * them in Delete, Clear and Destroy.
 */
using System;

namespace SBXMLTransform
{
	public class TElXMLTransformChain : SBXMLCore.TElXMLCustomElement
	{
		
		/// <summary>
		/// Calls the transform unit's Initialize before any member of this type is first used.
		/// </summary>
		static TElXMLTransformChain()
		{
			SBXMLTransform.__Global.Initialize();
		}
		
		/// <summary>
		/// An empty value makes SaveToXML fall back to the XML-DSig namespace.
		/// </summary>
		protected string FNamespaceURI = "";
		
		/// <summary>
		/// Add and Insert store the instance they are given, and this list then owns it.
		/// </summary>
		protected System.Collections.ArrayList FTransforms = null;
		
		/// <summary>
		/// Returns a new chain built only from clones and new merged transforms, so the caller must
		/// free it. A transform with property 2 extends a pending run [J..I]. A run ends at the
		/// first transform without that property or at the last index. For example, with [A(p2,
		/// C14N), B(p2, C14N), C], I=0 and I=1 are skipped, and I=2 gives K=1. A and B are merged
		/// into Buf, then Buf is added, then C goes through Add2transform.
		/// </summary>
		protected SBXMLTransform.TElXMLTransformChain OptimizeTransformChain()
		{
			SBXMLTransform.TElXMLTransformChain result = this;
			SBXMLTransform.TElXMLTransform Transform = null;
			SBXMLTransform.TElXMLC14NTransform Buf = null;
			int I = 0;
			int J = 0;
			int K = 0;
			bool JKTransform = false;
			result = new TElXMLTransformChain("");
			Buf = null;
			J = 0;
			int stop1 = FTransforms.Count - 1;
			I = 0;
			if (I <= stop1)
			{
				stop1 += 1;
				do
				{
					if ((!SBUtils.TElSet.op_In((object)(short)2, ((SBXMLTransform.TElXMLTransform) FTransforms[I]).FTransformProperties)) || (I >= FTransforms.Count - 1))
					{
						// no JK transforms => this is the last transform in chain
						// or one more transform follows
						Buf = new SBXMLTransform.TElXMLC14NTransform();
						// Method 0 marks Buf as empty, so the first transform merged sets its method.
						Buf.FCanonicalizationMethod = 0;
						JKTransform = false;
						if (SBUtils.TElSet.op_In((object)(short)2, ((SBXMLTransform.TElXMLTransform) FTransforms[I]).FTransformProperties))
						{
							K = I;
						}
						else
						{
							K = I - 1;
						}
						int stop2 = K;
						// If J > K, as when the first transform lacks property 2 (K = -1), there
						// is no pending run and the loop is skipped.
						if (J <= stop2)
						{
							stop2 += 1;
							do
							{
								Transform = ((SBXMLTransform.TElXMLTransform) FTransforms[J]);
								// Canonicalization transforms are folded into Buf; a transform
								// that Buf refuses is cloned unmerged, and every other kind goes
								// through Add2transform.
								if (Transform is SBXMLTransform.TElXMLC14NTransform)
								{
									// Concat the Transforms from [J..K] into Buf
									if (Buf.ConcatTransforms(Transform, false))
									{
										JKTransform = true;
									}
									else
									{
										result.Add(Transform.Clone());
									}
								}
								else
								{
									Add2transform(result, Transform);
								}
								J++;
							}
							while (J != stop2);
						}
						// Buf is appended after every transform of the run that was not merged, so
						// merged canonicalization moves to the end of its run.
						if (JKTransform)
						{
							result.Add(Buf);
						}
						else
						{
							{
								object tmpObject__ = Buf;
								// Nothing was merged, so the empty Buf is freed instead of being
								// added.
								SBUtils.__Global.FreeAndNil(ref tmpObject__);
								Buf = (SBXMLTransform.TElXMLC14NTransform) tmpObject__;
							}
						}
						// A closing transform without property 2 is added after its run.
						if (!SBUtils.TElSet.op_In((object)(short)2, ((SBXMLTransform.TElXMLTransform) FTransforms[I]).FTransformProperties))
						{
							Add2transform(result, (SBXMLTransform.TElXMLTransform) FTransforms[I]);
						}
						// The next run starts just after I.
						J = I + 1;
					}
					I++;
				}
				while (I != stop1);
			}
			return result;
		}
		
		/// <summary>
		/// Input is picked by precedence: Nodes, then Node, then Data. OutputType marks what the
		/// last step produced: 1 for bytes, 2 for a node, 4 for a node list. After each step the
		/// consumed input is nulled or emptied, so the next step reads only the previous output.
		/// With an empty chain, Data is returned unchanged, or Node or Nodes is canonicalized
		/// directly.
		/// </summary>
		protected /* TBytes */ byte[] TransformData(/* TBytes */ byte[] Data, SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode ReferenceNode, SBXMLCore.TElXMLDOMNode[] ReferenceNodes, short CanonicalizationMethod)
		{
			/* TBytes */ byte[] result = null;
			int I = 0;
			SBXMLTransform.TElXMLTransform Transform = null;
			short OutputType = 0;
			SBXMLTransform.TElXMLTransformChain ChainOpt = null;
			if (((Data != null) && (Data.Length > 0)))
			{
				result = Data;
			}
			else
			{
				// Null and empty Data both leave result with length 0, so the byte branch below is
				// not taken for them.
				SBUtils.__Global.SetLength(ref result, 0);
			}
			// Starting at 1 means that, with no input at all, the first transform is called on the
			// empty byte result.
			OutputType = 1;
			// do full chain optimization
			ChainOpt = OptimizeTransformChain();
			// The index check below applies to the optimized chain, so a here() filter merged or
			// moved to a later position is rejected even if it came first in this chain.
			try
			{
				int stop3 = ChainOpt.Count - 1;
				I = 0;
				if (I <= stop3)
				{
					stop3 += 1;
					do
					{
						Transform = ChainOpt[I];
						if ((Transform is SBXMLTransform.TElXMLXPathFilter2Transform) && (I > 0) && (((SBXMLTransform.TElXMLXPathFilter2Transform) Transform).ExpressionHasHereFunction()))
						{
							throw new SBXMLDefs.EElXMLTransformError(725510, "XPath Filter 2.0 transform that contains expression with here() function should be a first transform in the transform chain (not supported)");
						}
						if (Nodes != null)
						{
							OutputType = Transform.TransformData(Nodes, ReferenceNodes);
							Nodes = null;
							// eat input
						}
						else if (Node != null)
						{
							OutputType = Transform.TransformData(Node, ReferenceNode);
							Node = null;
							// eat input
						}
						else if (((result != null) && (result.Length > 0)))
						{
							OutputType = Transform.TransformData(result);
							// Clearing the bytes keeps stale input away from later steps, for
							// example after a step that yields a node list of null.
							SBUtils.__Global.SetLength(ref result, 0);
						}
						else if (OutputType == 4)
						{
							OutputType = Transform.TransformData(Nodes, ReferenceNodes);
						}
						else if (OutputType == 2)
						{
							OutputType = Transform.TransformData(Node, ReferenceNode);
						}
						else
						{
							OutputType = Transform.TransformData(result);
						}
						// Only the output of the matching kind is stored; the other kinds stay
						// null or empty, so the next pass picks the right branch.
						if (OutputType == 1)
						{
							result = Transform.TransformedData;
						}
						else if (OutputType == 2)
						{
							Node = Transform.TransformedNode;
							ReferenceNode = Transform.ReferenceNode;
						}
						else if (OutputType == 4)
						{
							Nodes = Transform.TransformedNodes;
							ReferenceNodes = Transform.ReferenceNodes;
							// Node and Nodes may simultaneously be Nil, because of Enveloped Signature(transform to nothing).
						}
						I++;
					}
					while (I != stop3);
				}
				// Node output still present at the end is serialized with CanonicalizationMethod;
				// byte output is returned as it is.
				if (Nodes != null)
				{
					result = SBXMLTransform.__Global.TransformNodesToData(Nodes, ReferenceNodes, CanonicalizationMethod, "");
				}
				else if (Node != null)
				{
					result = SBXMLTransform.__Global.TransformNodeToData(Node, ReferenceNode, CanonicalizationMethod);
				}
			}
			finally
			{
				{
					// The optimized chain is freed even when a transform throws.
					object tmpObject__ = ChainOpt;
					SBUtils.__Global.FreeAndNil(ref tmpObject__);
					ChainOpt = (SBXMLTransform.TElXMLTransformChain) tmpObject__;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Nodes left at the end of the chain are written as inclusive canonical XML.
		/// </summary>
		public byte[] TransformData(byte[] Data) { return TransformData(Data, (short)1); }

		/// <summary>
		/// Uses the same default canonicalization method 1 as the byte overload.
		/// </summary>
		public byte[] TransformData(SBXMLCore.TElXMLDOMNode Node) { return TransformData(Node, (short)1); }

		/// <summary>
		/// Node and Nodes are null here, so Data is the only input.
		/// </summary>
		public /* TBytes */ byte[] TransformData(/* TBytes */ byte[] Data, short CanonicalizationMethod)
		{
			/* TBytes */ byte[] result = null;
			result = TransformData(Data, null, null, null, null, CanonicalizationMethod);
			return result;
		}
		
		/// <summary>
		/// An empty byte array is passed so that the node becomes the first input; ReferenceNode is
		/// null.
		/// </summary>
		public /* TBytes */ byte[] TransformData(SBXMLCore.TElXMLDOMNode Node, short CanonicalizationMethod)
		{
			/* TBytes */ byte[] result = null;
			result = TransformData(SBUtils.__Global.EmptyArray(), Node, null, null, null, CanonicalizationMethod);
			return result;
		}
		
		public /* TBytes */ byte[] TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode ReferenceNode, short CanonicalizationMethod)
		{
			/* TBytes */ byte[] result = null;
			result = TransformData(SBUtils.__Global.EmptyArray(), Node, null, ReferenceNode, null, CanonicalizationMethod);
			return result;
		}
		
		/// <summary>
		/// As with the single-node overload, the list is the first input, and no reference nodes
		/// are given.
		/// </summary>
		public /* TBytes */ byte[] TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, short CanonicalizationMethod)
		{
			/* TBytes */ byte[] result = null;
			result = TransformData(SBUtils.__Global.EmptyArray(), null, Nodes, null, null, CanonicalizationMethod);
			return result;
		}
		
		public /* TBytes */ byte[] TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] ReferenceNodes, short CanonicalizationMethod)
		{
			/* TBytes */ byte[] result = null;
			result = TransformData(SBUtils.__Global.EmptyArray(), null, Nodes, null, ReferenceNodes, CanonicalizationMethod);
			return result;
		}
		
		protected int GetCount()
		{
			return FTransforms.Count;
		}
		
		/// <summary>
		/// Valid indexes are 0 to Count-1; anything else throws error 724995 with the index.
		/// </summary>
		protected SBXMLTransform.TElXMLTransform GetTransform(int Index)
		{
			SBXMLTransform.TElXMLTransform result = null;
			if ((Index >= 0) && (Index < this.Count))
			{
				result = ((SBXMLTransform.TElXMLTransform) FTransforms[Index]);
			}
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(724995, "Index out of bounds ({0}).", Index);
			}
			return result;
		}
		
		/// <summary>
		/// The default empty namespace makes SaveToXML use the XML-DSig namespace.
		/// </summary>
		public TElXMLTransformChain(string ANamespaceURI = "") : 
			base()
		{
			FNamespaceURI = ANamespaceURI;
			FTransforms = new System.Collections.ArrayList();
		}
		
		/// <summary>
		/// Clear runs first so that the owned transforms are freed before the list itself.
		/// </summary>
		public override void Destroy()
		{
			Clear();
			{
				object tmpObject__ = FTransforms;
				SBUtils.__Global.FreeAndNil(ref tmpObject__);
				FTransforms = (System.Collections.ArrayList) tmpObject__;
			}
			SBUtils.__Global.ReleaseString(ref FNamespaceURI);
			base.Destroy();
		}
		
		/// <summary>
		/// Each transform is cloned, so the copy is independent of this chain and must be freed
		/// separately. The namespace comes from the argument; FXMLElement is not carried over.
		/// </summary>
		public SBXMLTransform.TElXMLTransformChain CloneTransforms(string ANamespaceURI)
		{
			SBXMLTransform.TElXMLTransformChain result = null;
			int I = 0;
			result = new SBXMLTransform.TElXMLTransformChain("");
			result.FNamespaceURI = ANamespaceURI;
			int stop4 = FTransforms.Count - 1;
			I = 0;
			if (I <= stop4)
			{
				stop4 += 1;
				do
				{
					result.Add(((SBXMLTransform.TElXMLTransform) FTransforms[I]).Clone());
					I++;
				}
				while (I != stop4);
			}
			return result;
		}
		
		/// <summary>
		/// A null transform is not stored and gives -1; otherwise the index in the list is
		/// returned, and the chain then owns the transform.
		/// </summary>
		public int Add(SBXMLTransform.TElXMLTransform Transform)
		{
			int result = 0;
			if (Transform != null)
			{
				result = FTransforms.Add(Transform);
			}
			else
			{
				result = -1;
			}
			return result;
		}
		
		public int AddCanonicalizationTransform(short AMethod)
		{
			return FTransforms.Add(new SBXMLTransform.TElXMLC14NTransform(AMethod));
		}
		
		public int AddEnvelopedSignatureTransform()
		{
			return FTransforms.Add(new SBXMLTransform.TElXMLEnvelopedSignatureTransform());
		}
		
		/// <summary>
		/// A null transform is ignored; an index outside 0..Count makes ArrayList throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void Insert(int Index, SBXMLTransform.TElXMLTransform Transform)
		{
			if (Transform != null)
			{
				FTransforms.Insert(Index, Transform);
			}
		}
		
		/// <summary>
		/// The transform is freed before it is removed, so the caller must not use it after this
		/// call.
		/// </summary>
		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < this.Count))
			{
				((SBXMLTransform.TElXMLTransform) FTransforms[Index]).Free();
				FTransforms.RemoveAt(Index);
			}
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(724995, "Index out of bounds ({0}).", Index);
			}
		}
		
		/// <summary>
		/// Each entry is freed and set to null before the list is emptied.
		/// </summary>
		public override void Clear()
		{
			int I = 0;
			base.Clear();
			int stop5 = FTransforms.Count - 1;
			I = 0;
			if (I <= stop5)
			{
				stop5 += 1;
				do
				{
					((SBXMLTransform.TElXMLTransform) FTransforms[I]).Free();
					FTransforms[I] = null;
					I++;
				}
				while (I != stop5);
			}
			FTransforms.Clear();
		}
		
		public int IndexOf(SBXMLTransform.TElXMLTransform Transform)
		{
			return FTransforms.IndexOf(Transform);
		}
		
		public bool IsEmpty()
		{
			return (FTransforms.Count == 0);
		}
		
		/// <summary>
		/// Transforms already in the chain are kept, and the parsed ones are appended after them.
		/// Only the local name is checked, not the namespace. Each transform is added before its
		/// own LoadFromXML runs, so if that call throws, the partly loaded transform stays in the
		/// chain.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			SBXMLCore.TElXMLDOMNode Node = null;
			SBXMLCore.TElXMLDOMElement Param = null;
			SBXMLTransform.TElXMLTransform Transform = null;
			SBXMLTransform.TElXMLTransform.MetaClass Cls = null;
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLTransformError(725003, "No XML element available.");
			}
			if (!(StringComparer.Ordinal.Equals(Element.LocalName, "Transforms")))
			{
				throw new SBXMLDefs.EElXMLTransformError(725009, "Invalid XML element.");
			}
			FXMLElement = Element;
			Node = Element.FirstChild;
			while (Node != null)
			{
				if ((Node.NodeType == 1) && (StringComparer.Ordinal.Equals(Node.LocalName, "Transform")))
				{
					Param = ((SBXMLCore.TElXMLDOMElement) (Node as SBXMLCore.TElXMLDOMElement));
					// An unknown Algorithm gives no class and is replaced by
					// TElXMLUnsupportedTransform, so loading succeeds and the failure comes later,
					// on save or transform.
					Cls = SBXMLTransform.__Global.FindTransformClass(Param.get_AttribStrings("Algorithm"));
					if (Cls != null)
					{
						Transform = ((SBXMLTransform.TElXMLTransform) (Cls.@new() as SBXMLTransform.TElXMLTransform));
					}
					else
					{
						Transform = new SBXMLTransform.TElXMLUnsupportedTransform();
					}
					Add(Transform);
					Transform.LoadFromXML(Param);
				}
				else if (Node.NodeType != 3 && Node.NodeType != 8)
				{
					// Text (3) and comment (8) nodes are skipped; any other node, including an
					// element with a different name, throws 725009.
					throw new SBXMLDefs.EElXMLTransformError(725009, "Invalid XML element.");
				}
				Node = Node.NextSibling;
			}
		}
		
		/// <summary>
		/// The Formatter is optional; without it, each transform's own element is appended
		/// directly. Saving a chain that contains an unsupported transform throws.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			SBXMLCore.TElXMLDOMElement result = null;
			int I = 0;
			SBXMLTransform.TElXMLTransform Transform = null;
			if (Document == null)
			{
				throw new SBXMLDefs.EElXMLTransformError(725002, "No XML document available.");
			}
			if ((FNamespaceURI != null) && (FNamespaceURI.Length > 0))
			{
				result = Document.CreateElementNS(FNamespaceURI, "Transforms");
			}
			else
			{
				result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Transforms");
			}
			// The new element becomes this chain's FXMLElement, replacing one set by LoadFromXML.
			FXMLElement = result;
			int stop6 = this.Count - 1;
			I = 0;
			if (I <= stop6)
			{
				stop6 += 1;
				do
				{
					Transform = ((SBXMLTransform.TElXMLTransform) FTransforms[I]);
					if (Formatter != null)
					{
						Formatter.AppendElement(result, Transform, Document);
					}
					else
					{
						result.AppendChild(Transform.SaveToXML(Document));
					}
					I++;
				}
				while (I != stop6);
			}
			return result;
		}
		
		public int Count
		{
			get
			{
				return GetCount();
			}
			
		}
		[System.Runtime.CompilerServices.IndexerName("Transforms")]
		public SBXMLTransform.TElXMLTransform this[int Index]
		{
			get
			{
				return GetTransform(Index);
			}
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public SBXMLTransform.TElXMLTransform get_TransformsDefault(int Index)
		{
			return GetTransform(Index);
		}
		
		/// <summary>
		/// Null transforms are dropped. A transform without property 1, or one arriving when Res is
		/// still empty, is cloned and appended. Otherwise the last entry of Res first tries to
		/// absorb the transform. If it cannot, a clone tries to absorb the last entry with the flag
		/// true; on success it replaces that entry, which is then freed. If neither works, the
		/// clone is appended.
		/// </summary>
		private void Add2transform(SBXMLTransform.TElXMLTransformChain Res, SBXMLTransform.TElXMLTransform Transform)
		{
			SBXMLTransform.TElXMLTransform Last = null;
			SBXMLTransform.TElXMLTransform Copy = null;
			int ResCount = 0;
			if (Transform is SBXMLTransform.TElXMLNullTransform)
			{
				return;
			}
			ResCount = Res.Count;
			if ((!SBUtils.TElSet.op_In((object)(short)1, Transform.FTransformProperties)) || (ResCount <= 0))
			{
				Res.Add(Transform.Clone());
			}
			else
			{
				// On success the last entry of Res has been changed in place, and no new transform
				// is added.
				if (((SBXMLTransform.TElXMLTransform) Res.FTransforms[ResCount - 1]).ConcatTransforms(Transform, false))
				{
					return;
				}
				Copy = Transform.Clone();
				if (Copy.ConcatTransforms((SBXMLTransform.TElXMLTransform) Res.FTransforms[ResCount - 1], true))
				{
					Last = ((SBXMLTransform.TElXMLTransform) Res.FTransforms[ResCount - 1]);
					Res.FTransforms[ResCount - 1] = Copy;
					{
						object tmpObject__ = Last;
						SBUtils.__Global.FreeAndNil(ref tmpObject__);
						Last = (SBXMLTransform.TElXMLTransform) tmpObject__;
					}
				}
				else
				{
					Res.Add(Copy);
				}
			}
		}
	}
}




namespace SBXMLTransform
{
	/// <summary>
	/// Stands in for any transform whose Algorithm has no registered class: it keeps the URI and
	/// element for cloning, but saving or transforming with it throws error 725507.
	/// </summary>
	public class TElXMLUnsupportedTransform : TElXMLTransform
	{
		public class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
		{
			public MetaClass() : 
				base()
			{}
			
			/// <summary>
			/// Set once in the static constructor below.
			/// </summary>
			internal static readonly TElXMLUnsupportedTransform.MetaClass fInstance = null;
			public static TElXMLUnsupportedTransform.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			
			public override object @new()
			{
				return new TElXMLUnsupportedTransform();
			}
			
			public override string GetDefaultTransformAlgorithmURI()
			{
				return SBXMLDefs.__Global.EmptyXMLString;
			}
			
			/// <summary>
			/// Returns true for every algorithm string, so a lookup through this metaclass treats
			/// any URI as supported.
			/// </summary>
			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return true;
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLUnsupportedTransform);
				}
				
			}
		}
		
		/// <summary>
		/// Only the algorithm URI and the XML element are carried over.
		/// </summary>
		protected internal override SBXMLTransform.TElXMLTransform Clone()
		{
			SBXMLTransform.TElXMLTransform result = null;
			result = new TElXMLUnsupportedTransform();
			result.FTransformAlgorithmURI = FTransformAlgorithmURI;
			result.XMLElement = FXMLElement;
			return result;
		}
		
		public TElXMLUnsupportedTransform() : 
			base()
		{
			// The empty property set means this transform always ends a run in
			// OptimizeTransformChain and is never concatenated by Add2transform.
			FTransformProperties = new SBUtils.TElSet(new Object[0]);
		}
		
		public static string GetDefaultTransformAlgorithmURI()
		{
			string result = "";
			result = TElXMLUnsupportedTransform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
			return result;
		}
		
		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return TElXMLUnsupportedTransform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
		}
		
		/// <summary>
		/// Also reached through the chain's SaveToXML, so a chain holding this transform cannot be
		/// saved.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			throw new SBXMLDefs.EElXMLTransformError(725507, "Unsupported transform.");
		}
		
		public override short TransformData(/* TBytes */ byte[] Data)
		{
			throw new SBXMLDefs.EElXMLTransformError(725507, "Unsupported transform.");
		}
		
		public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
		{
			throw new SBXMLDefs.EElXMLTransformError(725507, "Unsupported transform.");
		}
		
		public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
		{
			throw new SBXMLDefs.EElXMLTransformError(725507, "Unsupported transform.");
		}
		
		public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLUnsupportedTransform.MetaClass.fInstance;
		}
	}
}
