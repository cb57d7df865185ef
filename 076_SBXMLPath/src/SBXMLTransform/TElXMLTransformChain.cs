/*
 * Holds an ordered list of XML transforms, loads it from and saves it to a Transforms element, and
 * runs data through it. TransformData first builds a temporary chain with OptimizeTransformChain,
 * which tries to merge each run of canonicalization transforms into one and folds concatenable
 * transforms into their predecessor, then frees that chain when done. Each step's output type
 * decides which input the next step gets, and node output left at the end is serialized to bytes.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLTransform
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLTransformChain : SBXMLCore.TElXMLCustomElement
	{
		protected string FNamespaceURI;

		/// <summary>
		/// Ordered TElXMLTransform entries; Add and Insert never store null, so the casts on
		/// entries assume a transform.
		/// </summary>
		protected ArrayList FTransforms;

		/// <summary>
		/// Runs __Global.Initialize once before the first use of this class.
		/// </summary>
		static TElXMLTransformChain()
		{
			__Global.Initialize();
		}

		/// <summary>
		/// Collects each run of consecutive canonicalization transforms up to a
		/// non-canonicalization transform or the last entry, merges its C14N members into one new
		/// transform through ConcatTransforms, and adds other entries as Clone() results. Example:
		/// [A, C1, C2, B] with C1 and C2 canonicalization gives [A, merged C14N, B] when both
		/// merge. The caller must free the returned chain.
		/// </summary>
		protected TElXMLTransformChain OptimizeTransformChain()
		{
			TElXMLTransform TransformA = null;
			TElXMLC14NTransform C14NTransform = null;

			TElXMLTransformChain Result = new TElXMLTransformChain("");
			C14NTransform = null;

			int CanonStart = 0;

			for (int i = 0; i <= FTransforms.Count - 1; i++)
			{
				// Work happens only at a run's end: on a non-canonicalization transform, or on the
				// last entry so a trailing canonicalization run is still flushed.
				if ((!(TSBTransformProperties.op_In(TSBTransformProperties.tpCanonicalization, ((TElXMLTransform)(FTransforms[i])).FTransformProperties)) || (Convert.ToBoolean(i >= FTransforms.Count - 1))))
				{
					C14NTransform = new TElXMLC14NTransform();
					// Method 0 marks the merged transform as empty, so the first transform merged
					// sets its method.
					C14NTransform.FCanonicalizationMethod = 0;

					bool Canon = false;

					int flag = 0;
					// The run's last index is i itself when the last entry is canonicalization,
					// otherwise the entry before i.
					if (TSBTransformProperties.op_In(TSBTransformProperties.tpCanonicalization, ((TElXMLTransform)(FTransforms[i])).FTransformProperties))
					{
						flag = i;
					}
					else
					{
						flag = i - 1;
					}

					for (int j = CanonStart; j <= flag; j++)
					{
						TransformA = (TElXMLTransform)(FTransforms[j]);
						// A C14N transform that ConcatTransforms refuses is added on its own,
						// ahead of the merged one appended after this loop.
						if (TransformA is TElXMLC14NTransform)
						{
							if (C14NTransform.ConcatTransforms(TransformA))
							{
								Canon = true;
							}
							else
							{
								Result.Add(TransformA.Clone());
							}
						}
						else
						{
							// CanonStart is reused here as the output position, so
							// Result.FTransforms[CanonStart - 1] is the last transform already
							// emitted; it is reset to i + 1 after the run.
							CanonStart = Result.Count;
							// Null transforms are dropped, and a concatenable one is dropped when
							// the previous output transform's ConcatTransforms absorbs it;
							// short-circuiting skips that call while Result is empty.
							if (!((TransformA is TElXMLNullTransform)) &&
								!(TSBTransformProperties.op_In(TSBTransformProperties.tpConcatenable, TransformA.FTransformProperties) && (CanonStart > 0)
								&& ((TElXMLTransform)(Result.FTransforms[CanonStart - 1])).ConcatTransforms(TransformA)))
							{
								Result.Add(TransformA.Clone());
							}
						}
					}

					// The merged transform is kept only if at least one C14N transform joined it;
					// otherwise it is freed so no empty canonicalization step is emitted.
					if (Canon)
					{
						Result.Add(C14NTransform);
					}
					else
					{
						object TempObj = (object)C14NTransform;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						C14NTransform = TempObj as TElXMLC14NTransform;
					}

					// The transform that ended the run follows it, under the same drop and absorb
					// rules.
					if (!(TSBTransformProperties.op_In(TSBTransformProperties.tpCanonicalization, ((TElXMLTransform)(FTransforms[i])).FTransformProperties)))
					{
						CanonStart = Result.Count;
						TransformA = (TElXMLTransform)(FTransforms[i]);
						if (!((TransformA is TElXMLNullTransform)) &&
							!(TSBTransformProperties.op_In(TSBTransformProperties.tpConcatenable, TransformA.FTransformProperties) && (CanonStart > 0)
							&& ((TElXMLTransform)(Result.FTransforms[CanonStart - 1])).ConcatTransforms(TransformA)))
						{
							Result.Add(TransformA.Clone());
						}
					}

					CanonStart = i + 1;
				}
			}

			return Result;
		}

		/// <summary>
		/// Nodes takes precedence over Node, and Node over Data, for the first step; each later
		/// step takes what the previous one produced, chosen by the returned DataType code (1
		/// binary, 2 node, 4 node set). With an empty chain a non-empty Data comes back as it is,
		/// while a node input is serialized.
		/// </summary>
		protected byte[] TransformData(byte[] Data, SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNodeList Nodes,
			SBXMLCore.TElXMLDOMNode ReferenceNode, SBXMLCore.TElXMLDOMNode[] ReferenceNodes)
		{
			int DataLen = 0;
			if (Data != null)
				DataLen = Data.Length;
			else
			{
				DataLen = 0;
			}

			byte[] Result = { };
			if (DataLen > 0)
				Result = Data;
			else
				SBUtils.__Global.SetLength(ref Result, 0);

			short DataType = 1; // Binary

			// The temporary chain is freed in the finally block even if a transform throws.
			TElXMLTransformChain TransformChain = OptimizeTransformChain();

			try
			{
				for (int i = 0; i <= TransformChain.Count - 1; i++)
				{
					TElXMLTransform Transform = TransformChain[i];

					if (Nodes != null)
					{
						// nodeset supplied
						DataType = Transform.TransformData(Nodes, ReferenceNodes);
						// Clearing the consumed input means it is set again only if this step's
						// output refills it.
						Nodes = null;
					}
					else if (Node != null)
					{
						// just node supplied
						DataType = Transform.TransformData(Node, ReferenceNode);
						Node = null;
					}
					else
					{
						if (Result != null && Result.Length > 0)
						{
							// binary data supplied
							DataType = Transform.TransformData(Result);
							SBUtils.__Global.SetLength(ref Result, 0);
						}
						else
						{
							// Reached only when no input is set, for example after a step produced
							// empty bytes; the last DataType still picks the overload.
							if (DataType == 4) // what we have now
								DataType = Transform.TransformData(Nodes, ReferenceNodes);
							else if (DataType == 2)
								DataType = Transform.TransformData(Node, ReferenceNode);
							else
								DataType = Transform.TransformData(Result);
						}
					}

					// Any DataType other than 1, 2 or 4 leaves all inputs unchanged.
					switch (DataType)
					{
						case 1: // binary
							Result = Transform.TransformedData;
							break;
						case 2: // xmlnode
							Node = Transform.TransformedNode;
							ReferenceNode = Transform.ReferenceNode;
							break;
						case 4: // xmlnodeset
							Nodes = Transform.TransformedNodes;
							ReferenceNodes = Transform.ReferenceNodes;
							break;
					}
				}

				// Node output left by the last step is serialized so the caller receives bytes.
				if (Nodes != null)
					Result = __Global.TransformNodesToData(Nodes, ReferenceNodes);
				else if (Node != null)
					Result = __Global.TransformNodeToData(Node, ReferenceNode);
			}
			finally
			{
				object TempObj = (object)TransformChain;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				TransformChain = TempObj as TElXMLTransformChain;
			}

			return Result;
		}
		protected int GetCount() { return FTransforms.Count; }
		protected TElXMLTransform GetTransform(int Index)
		{
			// Valid indexes are 0 to Count - 1; anything else raises EElXMLTransformError naming
			// the index.
			if ((Index >= 0) && (Index < Count)) return (TElXMLTransform)(FTransforms[Index]);
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(string.Format("Index out of bounds ({0}).", Index));
			}
		}

		public TElXMLTransformChain(string ANamespaceURI) : base()
		{
			FNamespaceURI = ANamespaceURI;
			FTransforms = new ArrayList();
		}

		/// <summary>
		/// Fills a new chain with each transform's Clone() result under the given namespace; the
		/// caller owns the new chain.
		/// </summary>
		public TElXMLTransformChain CloneTransforms(string ANamespaceURI)
		{
			TElXMLTransformChain Result = new TElXMLTransformChain("");
			Result.FNamespaceURI = ANamespaceURI;

			for (int i = 0; i <= FTransforms.Count - 1; i++)
				Result.Add(((TElXMLTransform)(FTransforms[i])).Clone());

			return Result;
		}

		/// <summary>
		/// Returns the new index, or -1 when Transform is null and nothing is added.
		/// </summary>
		public int Add(TElXMLTransform Transform)
		{
			if (Transform != null)
				return FTransforms.Add(Transform);
			else
				return -1;
		}

		/// <summary>
		/// A null Transform is ignored silently; an index outside 0 to Count lets ArrayList.Insert
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		public void Insert(int Index, TElXMLTransform Transform)
		{
			if (Transform != null)
				FTransforms.Insert(Index, Transform);
		}

		public void Delete(int Index)
		{
			if ((Index >= 0) && (Index < Count))
				FTransforms.RemoveAt(Index);
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(string.Format("Index out of bounds ({0}).", Index));
			}
		}

		public override void Clear()
		{
			base.Clear();
			FTransforms.Clear();
		}

		public int IndexOf(TElXMLTransform Transform)
		{
			return FTransforms.IndexOf(Transform);
		}

		public bool IsEmpty() { return FTransforms.Count == 0; }

		// Loads element structure from an XML element.
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			// Only the local name is checked, so a Transforms element in any namespace is
			// accepted; loaded transforms are appended after any already in the list.
			if (Element == null)
				throw new SBXMLDefs.EElXMLTransformError("No XML element available.");

			if (Element.LocalName != "Transforms")
				throw new SBXMLDefs.EElXMLTransformError("Invalid XML element.");

			FXMLElement = Element;

			SBXMLCore.TElXMLDOMNode Child = Element.FirstChild;
			while (Child != null)
			{
				if ((Child.NodeType == SBXMLCore.TXMLNodeType.ntElement) && (Child.LocalName == "Transform"))
				{
					SBXMLCore.TElXMLDOMElement TransformElement = Child as SBXMLCore.TElXMLDOMElement;
					// The Algorithm attribute selects the transform class; an unknown algorithm
					// aborts loading with an exception.
					TElXMLTransform.MetaClass TransformClass = __Global.FindTransformClass(TransformElement["Algorithm"]);
					if (TransformClass != null)
					{
						TElXMLTransform Transform = (TElXMLTransform)(TransformClass.@new());
						// The transform is added before its own LoadFromXML runs, so if that
						// throws it stays in the list.
						Add(Transform);
						Transform.LoadFromXML(TransformElement);
					}
					else
					{
						throw new SBXMLDefs.EElXMLTransformError("Unsupported transform.");
					}
				}
				else if ((Child.NodeType != SBXMLCore.TXMLNodeType.ntText) && (Child.NodeType != SBXMLCore.TXMLNodeType.ntComment))
				{
					// Text and comment children are skipped; any other node, including an element
					// not named Transform, aborts loading.
					throw new SBXMLDefs.EElXMLTransformError("Invalid XML element.");
				}

				Child = Child.NextSibling;
			}
		}

		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLTransformError("No XML document available.");

			SBXMLCore.TElXMLDOMElement Result;
			// A null or empty namespace falls back to the fixed namespace literal below.
			if (FNamespaceURI != null && FNamespaceURI.Length > 0)
				Result = Document.CreateElementNS(FNamespaceURI, "Transforms");
			else
				Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Transforms");

			FXMLElement = Result;

			for (int i = 0; i <= Count - 1; i++)
			{
				TElXMLTransform Transform = FTransforms[i] as TElXMLTransform;
				if (Formatter != null)
					Formatter.AppendElement(Result, Transform, Document);
				else
					Result.AppendChild(Transform.SaveToXML(Document));
			}

			return Result;
		}

		public byte[] TransformData(byte[] Data)
		{
			return TransformData(Data, null, null, null, null);
		}
		// Transforms XML data to binary data.
		public byte[] TransformData(SBXMLCore.TElXMLDOMNode Node)
		{
			// An empty array is passed so that the node, not bytes, feeds the first step.
			return TransformData(SBUtils.__Global.EmptyArray(), Node, null, null, null);
		}

		public byte[] TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode ReferenceNode)
		{
			return TransformData(SBUtils.__Global.EmptyArray(), Node, null, ReferenceNode, null);
		}

		public byte[] TransformData(SBXMLCore.TElXMLDOMNodeList Nodes)
		{
			return TransformData(SBUtils.__Global.EmptyArray(), null, Nodes, null, null);
		}

		public byte[] TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] ReferenceNodes)
		{
			return TransformData(SBUtils.__Global.EmptyArray(), null, Nodes, null, ReferenceNodes);
		}

		public int Count
		{
			get { return GetCount(); }
		}
		public TElXMLTransform get_TransformsDefault(int Index)
		{
			return GetTransform(Index);
		}
		/// <summary>
		/// IndexerName makes the compiled indexer property appear as Transforms to other .NET
		/// languages; get_TransformsDefault returns the same entries.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Transforms")]
		public TElXMLTransform this[int Index] { get { return GetTransform(Index); } }
	}
}
