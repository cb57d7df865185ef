/*
 * Implements the XML form of the decryption transform. It replaces each EncryptedData element
 * under a node with the nodes it decrypts to and emits the rebuilt tree as output. Decrypt
 * canonicalizes a copy of the node with each EncryptedData swapped for a numbered text marker and
 * reparses it. It then decrypts the matching original element with DecryptXML and puts the result
 * where the marker was, also handling EncryptedData found inside decrypted content. DecryptXML
 * uses the same key and OnKeyData retry scheme as the binary form, but accepts only 0x8500 and
 * requires node output. The node-list overload merges the outputs of all inputs and keeps
 * FReferenceNodes in step with them.
 */
using System;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLTransform;

namespace SBXMLEnc

{
	public class TElXMLDecryptionTransform : TElXMLCustomDecryptionTransform
	{

		/// <summary>
		/// Key data and handler are shared with the copy. Each Except entry is added as the result
		/// of its own Clone.
		/// </summary>
		protected internal override TElXMLTransform Clone()
		{
			TElXMLDecryptionTransform Result;
			int i;

			Result = new TElXMLDecryptionTransform();
			Result.TransformAlgorithmURI = FTransformAlgorithmURI;
			Result.FKeyData = FKeyData;
			Result.FOnKeyData = FOnKeyData;

			for (i = 0; i <= (FExcepts.Count - 1); i++)
				Result.Add(this[i].Clone());

			return Result;
		}

		/// <summary>
		/// Edits are made on a clone of Node and then on a reparsed copy, not on Node's own tree.
		/// The returned node list belongs to the caller.
		/// </summary>
		protected internal TElXMLDOMNodeList Decrypt(TElXMLDOMNode Node, TElXMLDOMNode ReferenceNode)
		{
			TElXMLDOMNodeList Result;
			TElXMLDOMDocument Document;
			TElXMLDOMNode DecrEl;
			TElXMLDOMNodeList DecryptedNode;
			string S;
			TElXMLDOMText NodeText;
			TElXMLNodeSet Ns, ClonedNs, Nst;
			TElXMLDOMNode ResNode;
			TElXMLNamespaceMap NamespaceMap;
			object Temp;
			int i, j, k, c;

			Document = Node.OwnerDocument;

			Ns = GetEncryptedDataElements(Node);
			// Nothing to decrypt: the result is Node canonicalized (against ReferenceNode when
			// Node is an element) and reparsed into Document.
			if (Ns.Count == 0)
			{
				if (Node is TElXMLDOMElement)
					S = (Node as TElXMLDOMElement).GetOuterXMLCanonical(1, ReferenceNode);
				else S = Node.GetOuterXMLCanonical(1);

				Result = SBXMLUtils.__Global.ParseNodeListFromXMLString(S, Document);
				Temp = Ns;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Ns = Temp as TElXMLNodeSet;

				return Result;
			}

			ResNode = Node.CloneNode(true);

			ClonedNs = GetEncryptedDataElements(ResNode);
			// Each EncryptedData in the clone is replaced by a marker numbered by its position;
			// for example, the third becomes ENCRYPTED_DATA_2. The index i later finds the marker
			// for Ns[i], so the clone's set must come back in the same order as Ns.
			for (i = 0; i <= (ClonedNs.Count - 1); i++)
			{
				NodeText = Document.CreateTextNode("ENCRYPTED_DATA_" + SBStrUtils.__Global.IntToStr(i));
				// When the clone itself is an EncryptedData, the marker becomes the whole result
				// node.
				if (ClonedNs[i] == ResNode)
				{
					Temp = ResNode;
					SBUtils.__Global.FreeAndNil(ref Temp);
					ResNode = Temp as TElXMLDOMNode;
					ResNode = NodeText;
				}
				else
					ClonedNs[i].ParentNode.ReplaceChild(NodeText, ClonedNs[i]);
			}

			Temp = ClonedNs;
			SBUtils.__Global.FreeAndNil(ref Temp);
			ClonedNs = Temp as TElXMLNodeSet;
			// Any EncryptedData left in the clone was excluded by an Except. Removing it here
			// means excluded elements are left out of the output, not kept encrypted.
			NamespaceMap = new TElXMLNamespaceMap();
			try
			{
				NamespaceMap.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");

				ClonedNs = ResNode.SelectNodes("//xenc:EncryptedData");
				for(i = 0; i <= (ClonedNs.Count - 1); i++)
					if (ClonedNs[i].ParentNode != null)
						ClonedNs[i].ParentNode.RemoveChild(ClonedNs[i]);
				Temp = ClonedNs;
				SBUtils.__Global.FreeAndNil(ref Temp);
				ClonedNs = Temp as TElXMLNodeSet;
			}
			finally
			{
				Temp = NamespaceMap;
				SBUtils.__Global.FreeAndNil(ref Temp);
				NamespaceMap = Temp as TElXMLNamespaceMap;
			}

			if (ResNode is TElXMLDOMElement)
				S = (ResNode as TElXMLDOMElement).GetOuterXMLCanonical(1, ReferenceNode);
			else S = ResNode.GetOuterXMLCanonical(1);

			// Reparsing the canonical text gives a fresh tree in Node's document in which the
			// markers can be found by their text.
			ResNode = SBXMLUtils.__Global.ParseElementFromXMLString(S, Node.OwnerDocument);

			for (i = 0; i <= (Ns.Count - 1); i++)
			{
				// A missing marker means the reparsed tree no longer matches Ns, which is reported
				// as an internal error.
				NodeText = FindTextNode(ResNode, "ENCRYPTED_DATA_" + SBStrUtils.__Global.IntToStr(i)) as TElXMLDOMText;

				if (NodeText == null)
					throw new EElXMLTransformError("Transform internal error");
				// Decrypts the original element, not the clone. A null result leaves its marker in
				// the output.
				Result = DecryptXML(Ns[i] as TElXMLDOMElement);

				if (Result == null)
					continue;

				// Decrypted content may itself contain EncryptedData. j moves on only when
				// Result[j] yields none, so a node is scanned again after its inner elements are
				// replaced.
				j = 0;
				while (j < Result.Length)
				{
					Nst = GetEncryptedDataElements(Result[j]);
					if ((Nst != null) && (Nst.Count > 0))
					{
						for (k = 0; k <= (Nst.Count - 1); k++)
						{
							DecryptedNode = DecryptXML(Nst[k] as TElXMLDOMElement);
							if (Nst[k] == Result[j])
							{
								if (Result.Length == 0)
								{
									Temp = Result;
									SBUtils.__Global.FreeAndNil(ref Temp);
									Result = Temp as TElXMLDOMNodeList;
									Result = DecryptedNode;
								}
								else
								{
									DecrEl = Result[0].ParentNode;
									for (c = 0; c <= (DecryptedNode.Length - 1); c++)
									{
										DecrEl.InsertBefore(DecryptedNode[c].CloneNode(true), Result[j]);
									}
									Temp = DecryptedNode;
									SBUtils.__Global.FreeAndNil(ref Temp);
									DecryptedNode = Temp as TElXMLDOMNodeList;
								}
								break;
							}
							else
							{
								// An inner EncryptedData is replaced in place: clones of its
								// decrypted nodes go in before it, keeping their order, then it is
								// removed.
								for (c = 0; c <= (DecryptedNode.Length - 1); c++)
									Nst[k].ParentNode.InsertBefore(DecryptedNode[c].CloneNode(true), Nst[k]);
								Nst[k].ParentNode.RemoveChild(Nst[k]);
								Temp = DecryptedNode;
								SBUtils.__Global.FreeAndNil(ref Temp);
								DecryptedNode = Temp as TElXMLDOMNodeList;
							}
						}
					}
					else j++;
					Temp = Nst;
					SBUtils.__Global.FreeAndNil(ref Temp);
					Nst = Temp as TElXMLNodeSet;
				}

				// now we have all encrypted elements decrypted
				if (NodeText == ResNode)
				{
					Temp = ResNode;
					SBUtils.__Global.FreeAndNil(ref Temp);
					ResNode = Temp as TElXMLDOMNode;

					return Result;
				}
				// When the marker was the whole tree, the branch above returns the decrypted nodes
				// themselves. Otherwise their clones go before the marker and the marker is
				// removed, so for example two decrypted nodes take one marker's place.
				for (k = 0; k <= (Result.Length - 1); k++)
					NodeText.ParentNode.InsertBefore(Result[k].CloneNode(true), NodeText);
				NodeText.ParentNode.RemoveChild(NodeText);
				Temp = Result;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Result = Temp as TElXMLDOMNodeList;
			}

			// Once every marker is replaced, the rebuilt tree is the single output node.
			return SBXMLTransform.__Global.NodeToNodeList(ResNode);
		}

		/// <summary>
		/// Uses the same key choice and OnKeyData retry loop as the binary transform, but only
		/// 0x8500 counts as success. A success that yields neither a node nor a node list raises an
		/// error. The taken result is cleared on the decryptor before finally frees it.
		/// </summary>
		protected internal TElXMLDOMNodeList DecryptXML(TElXMLDOMElement EncryptedData)
		{
			TElXMLDecryptor Decryptor;
			TElXMLKeyInfoData KeyData = null;
			int Err;
			TElXMLDOMNodeList Result = null;

			Decryptor = new TElXMLDecryptor(null);
			try
			{
				Decryptor.Load(EncryptedData);
				if (FKeyData != null)
				{
					if (Decryptor.EncryptKey)
						Decryptor.KeyEncryptionKeyData = FKeyData;
					else Decryptor.KeyData = FKeyData;
					Err = Decryptor.Decrypt(EncryptedData.OwnerDocument);
				}
				else
					Err = 0x85FF;

				if (FOnKeyData != null)
					while (true)
					{
						if (Err == 0x8500)
							break;
						if (!FOnKeyData(this, EncryptedData, Decryptor, Err, ref KeyData))
							break;
						if (KeyData != null)
						{
							if (Decryptor.EncryptKey)
								Decryptor.KeyEncryptionKeyData = KeyData;
							else Decryptor.KeyData = KeyData;
						}
						Err = Decryptor.Decrypt(EncryptedData.OwnerDocument);
					}

				if (Err == 0x8500)
					if (Decryptor.DecryptedNode != null)
					{
						Result = SBXMLTransform.__Global.NodeToNodeList(Decryptor.DecryptedNode);
						Decryptor.DecryptedNode = null;
					}
					else if (Decryptor.DecryptedNodeList != null)
					{
						Result = Decryptor.DecryptedNodeList;
						Decryptor.DecryptedNodeList = null;
					}
					else throw new EElXMLTransformError("Decryption transform returned binary data.");
				else throw new EElXMLTransformError(String.Format("Decryption transform failed. Error code: 0x{0:x}",
					new object[] {Err}));
			}
			finally
			{
				object Temp = Decryptor;
				SBUtils.__Global.FreeAndNil(ref Temp);
				Decryptor = Temp as TElXMLDecryptor;
			}
			return Result;
		}

		public override short TransformData(byte[] Data)
		{
			ClearData();

			throw new EElXMLTransformError(String.Format("Cann't apply {0} transform to binary data. ({1})", new object[] {"Decryption", FTransformAlgorithmURI}));
		}

		/// <summary>
		/// Returns 4 on every path that does not throw. Every output node is paired with the same
		/// Reference in FReferenceNodes.
		/// </summary>
		public override short TransformData(TElXMLDOMNode Node,
			                                           TElXMLDOMNode Reference)
		{
			short Result = 4;

			ClearData();

			if (Node == null)
				return Result;

			FTransformedNodes = Decrypt(Node, Reference);

			FReferenceNodes = new TElXMLDOMNode[FTransformedNodes.Length];
			for (int i = 0; i < (FReferenceNodes != null ? FReferenceNodes.Length : 0); i++)
				FReferenceNodes[i] = Reference;
			return Result;
		}

		/// <summary>
		/// The first non-empty result becomes FTransformedNodes. Clones of later results are
		/// appended to the parent of its first node. Empty results are freed and skipped.
		/// References are tracked only when a Reference array is given, indexed in step with Nodes.
		/// </summary>
		public override short TransformData(TElXMLDOMNodeList Nodes,
			                                           TElXMLDOMNode[] Reference)
		{
			ClearData();

			TElXMLDOMNodeList TransformedNodes;
			TElXMLDOMNode RootNode;
			int i, j, Index;
			short Result = 4;

			if (Nodes == null)
				return Result;

			Index = 0;
			if ((Reference != null ? Reference.Length : 0) > 0)
				FReferenceNodes = new TElXMLDOMNode[0];
			for (i = 0; i <= (Nodes.Length - 1); i++)
			{
				if ((Reference != null ? Reference.Length : 0) > 0)
					TransformedNodes = Decrypt(Nodes[i], Reference[i]);
				else TransformedNodes = Decrypt(Nodes[i], null);

				if (TransformedNodes == null)
					continue;
				object Temp;
				if (TransformedNodes.Length == 0)
				{
					Temp = TransformedNodes;
					SBUtils.__Global.FreeAndNil(ref Temp);
					TransformedNodes = Temp as TElXMLDOMNodeList;
					continue;
				}
				if (FTransformedNodes == null)
					FTransformedNodes = TransformedNodes;
				else
				{
					RootNode = FTransformedNodes[0].ParentNode;
					for (j = 0; j <= (TransformedNodes.Length - 1); j++)
					{
						RootNode.AppendChild(TransformedNodes[j].CloneNode(true));
					}
					Temp = TransformedNodes;
					SBUtils.__Global.FreeAndNil(ref Temp);
					TransformedNodes = Temp as TElXMLDOMNodeList;
				}
				// Grows FReferenceNodes to the current length of FTransformedNodes and fills the
				// slots from Index onward with this input's reference. Index then moves to that
				// length, so earlier slots keep their reference.
				if ((Reference != null ? Reference.Length : 0) > 0)
				{
					Temp = FReferenceNodes;
					SBUtils.__Global.SetLength(ref Temp, FTransformedNodes.Length);
					FReferenceNodes = Temp as TElXMLDOMNode[];
					for (j = Index; j <= (FTransformedNodes.Length - 1); j++)
						FReferenceNodes[j] = Reference[i];
					Index = FTransformedNodes.Length;
				}
			}

			return Result;
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}

		public TElXMLDecryptionTransform()  : base()
		{

		}

		public new class MetaClass:TElXMLCustomDecryptionTransform.MetaClass
        {
			internal new static readonly MetaClass instance = new MetaClass();
            protected internal MetaClass()
            {
            }

	        public new static MetaClass Instance
	        { 
				get { 
					return instance;
				}
	        }

            public override Type ActualType
            { 
				get { 
					return typeof(TElXMLDecryptionTransform);
				}
            }
			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return Algorithm == "http://www.w3.org/2002/07/decrypt#XML";
			}

			public override string GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2002/07/decrypt#XML";
			}
			public override Object @new()
			{
				return new TElXMLDecryptionTransform();
			}
        }

		/// <summary>
		/// Depth-first, pre-order search that returns the first text node whose data equals Text
		/// exactly, or null. The sibling loop stops at the first subtree that yields a match.
		/// </summary>
		private TElXMLDOMNode FindTextNode(TElXMLDOMNode Node, string Text)
		{
			TElXMLDOMNode Result = null;

			if ((Node.NodeType == 3) && 
				((Node as TElXMLDOMText).Data == Text))
			{
				Result = Node;
				return Result;
			}

			Node = Node.FirstChild;
			while ((Node != null) && (Result == null))
			{
				Result = FindTextNode(Node, Text);
				Node = Node.NextSibling;
			}

			return Result;
		}
	}
}
