/*
 * Implements three XML signature transforms (Base64, canonicalization and enveloped signature) as
 * subclasses of TElXMLTransform. Each one accepts raw bytes, a single DOM node or a node list, and
 * calls ClearData before producing any output. The Base64 and C14N transforms leave their result
 * as bytes in FTransformedData. The enveloped transform leaves cloned nodes and their reference
 * nodes in FTransformedNode(s) and FReferenceNode(s). Each class has a nested MetaClass singleton
 * that reports the concrete type, matches algorithm identifiers and creates new instances, and the
 * class's static helpers delegate to it.
 */
using System;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBUtils;


namespace SBXMLTransform
{

	/// <summary>
	/// In the default mode the element text of the input is Base64-decoded into bytes; with
	/// FOldMode set, the input is Base64-encoded instead and nodes are serialized whole rather than
	/// reduced to their text.
	/// </summary>
	public class TElXMLBase64Transform :  TElXMLTransform
	{
		/// <summary>
		/// Switches both the byte path (encode instead of decode) and the node paths
		/// (TransformNodeToData instead of element text); false after construction, copied by Clone
		/// and set through the internal OldMode property.
		/// </summary>
		protected internal bool FOldMode;

		/// <summary>
		/// A fresh instance receives only the algorithm URI and the mode; no transformed output
		/// from this instance is copied.
		/// </summary>
		protected internal override TElXMLTransform Clone()
		{
			TElXMLTransform result    = new TElXMLBase64Transform();
			result.FTransformAlgorithmURI = this.FTransformAlgorithmURI;
			(result as TElXMLBase64Transform).FOldMode = this.FOldMode;
			return result;
		}


		public TElXMLBase64Transform() : base()
		{
			// Properties are built from a one-element zero array, whereas the C14N and enveloped
			// transforms pass 3.
			FTransformProperties = new TSBTransformProperties(new ulong[1]);
			FOldMode = false;
		}


		/// <summary>
		/// Uses a two-call pattern: the first call runs with RetSize 0 to learn a size, the buffer
		/// is sized to it, the second call fills it, and a final SetLength trims to what was
		/// written. For example, the 4 input bytes QUJD decode to the 3 bytes ABC.
		/// </summary>
		public  override short TransformData(byte[] Data)
		{
			int RetSize;

			// Runs before the early return, so an empty input still leaves no output from an
			// earlier call.
			ClearData();
			short Result = (short)1;

			// Null and zero-length input are treated alike: the output is set empty and 1 is
			// returned without calling the encoder.
			if (Data == null || (Data != null? ((System.Array)Data).Length : 0) <= 0)
			{
				SBUtils.__Global.SetLength(ref FTransformedData, 0);
				return Result;
			}

			if (FOldMode)
			{
				// The return value of this first call is ignored; only the RetSize it writes back
				// is used to size the buffer.
				RetSize = 0;
				SBEncoding.__Global.Base64Encode(Data, ref FTransformedData, ref RetSize, false);
				SBUtils.__Global.SetLength(ref FTransformedData, RetSize);

				// A false result from the filling call is the only failure checked, and it becomes
				// EElXMLTransformError.
				if (!SBEncoding.__Global.Base64Encode(Data, ref FTransformedData, ref RetSize, false))
					throw new EElXMLTransformError("Transform from Base64 failed.");

				SBUtils.__Global.SetLength(ref FTransformedData, RetSize);
			}
			else
			{
				RetSize = 0;
				// Size query for decoding; as with encoding, only the RetSize written back is
				// used.
				SBEncoding.__Global.Base64Decode(Data, ref FTransformedData, ref RetSize);
				SBUtils.__Global.SetLength(ref FTransformedData, RetSize);

				// A nonzero return from the filling call is treated as failure.
				if (SBEncoding.__Global.Base64Decode(Data, ref FTransformedData, ref RetSize) != 0)
					throw new EElXMLTransformError("Transform from Base64 failed.");

				SBUtils.__Global.SetLength(ref FTransformedData, RetSize);
			}

			return Result;
		}


		/// <summary>
		/// Outside old mode only an element contributes, through its text converted by
		/// BytesOfString; any other node falls through to the null-data path and yields empty
		/// output.
		/// </summary>
		public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			if (FOldMode)
				return this.TransformData(SBXMLTransform.__Global.TransformNodeToData(Node, Reference));

			if (Node is TElXMLDOMElement)
				return this.TransformData(SBUtils.__Global.BytesOfString(SBXMLSec.__Global.GetTextFromXMLElement(Node as TElXMLDOMElement)));

			return this.TransformData((byte[])null);
		}


		/// <summary>
		/// Texts of element nodes are joined in list order and decoded as one stream, so Base64
		/// split across elements still decodes correctly: QU and JD become QUJD, then ABC.
		/// Non-element nodes are skipped, and an empty list gives empty output.
		/// </summary>
		public override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			if (FOldMode)
				return this.TransformData(SBXMLTransform.__Global.TransformNodesToData(Nodes, Reference));

			String Temp    = "";
			for (int i = 0, stop_ = Nodes.Length - 1; i <= stop_; i++)
			{
				if (Nodes[i] is TElXMLDOMElement)
					Temp = Temp + SBXMLSec.__Global.GetTextFromXMLElement(Nodes[i] as TElXMLDOMElement);
			}

			return this.TransformData(SBUtils.__Global.BytesOfString(Temp));
		}
		/// <summary>
		/// Returns the shared singleton; the static helpers below ask the same instance.
		/// </summary>
		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLBase64Transform.MetaClass.instance;
		}


		public static bool IsTransformAlgorithmSupported(String Algorithm)
		{
			return TElXMLBase64Transform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}


		public static String GetDefaultTransformAlgorithmURI()
		{
			return TElXMLBase64Transform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}


		internal bool OldMode
		{
			get
			{
				return FOldMode;
			}
			set
			{
				FOldMode = value;
			}
		}

		new public class MetaClass : TElXMLTransform.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static  TElXMLBase64Transform.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal  static readonly TElXMLBase64Transform.MetaClass instance = new TElXMLBase64Transform.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLBase64Transform);
				}
			}
			
			
			public override bool IsTransformAlgorithmSupported(String Algorithm)
			{
				// String == is an ordinal, case-sensitive comparison, so only the exact identifier
				// is accepted.
				return Algorithm ==  "http://www.w3.org/2000/09/xmldsig#base64";
			}
			
			public override String GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2000/09/xmldsig#base64";
			}
			
			public override object @new()
			{
				return new TElXMLBase64Transform();
			}
			
		}
	}

	/// <summary>
	/// Canonicalizes XML into UTF-8 bytes. The method code selects the variant and its URI: 1
	/// plain, 2 with comments, 3 exclusive, 4 exclusive with comments, 5 the minimal identifier;
	/// only 3 and 4 carry an inclusive-namespaces prefix list.
	/// </summary>
	public class TElXMLC14NTransform :  TElXMLTransform
	{
		/// <summary>
		/// The setter goes through SetCanonicalizationMethod, so assigning here also validates the
		/// code and rewrites the algorithm URI.
		/// </summary>
		public short CanonicalizationMethod
		{
			get
			{
				return FCanonicalizationMethod;
			}
			set
			{
				SetCanonicalizationMethod(value);
			}
		}
		
		/// <summary>
		/// The setter throws unless the method is already 3 or 4, so the method must be set before
		/// the list.
		/// </summary>
		public String InclusiveNamespacesPrefixList
		{
			get
			{
				return FInclNSPrefixList;
			}
			set
			{
				SetInclusiveNamespacesPrefixList(value);
			}
		}
		
		/// <summary>
		/// Writing these fields directly, as Clone and ConcatTransforms do, skips the validation
		/// and URI update that the property setters perform.
		/// </summary>
		protected internal short FCanonicalizationMethod;
		protected internal String FInclNSPrefixList;
		protected internal override TElXMLTransform Clone()
		{
			TElXMLTransform result    = new TElXMLC14NTransform();
			result.FTransformAlgorithmURI = this.FTransformAlgorithmURI;
			(result as TElXMLC14NTransform).FCanonicalizationMethod =  this.FCanonicalizationMethod;
			(result as TElXMLC14NTransform).FInclNSPrefixList = InclusiveNamespacesPrefixList;
			return result;
		}


		/// <summary>
		/// Tries to fold a following transform into this one; returns true when merged and false,
		/// with this transform untouched, when the pair can't be collapsed. Only another C14N
		/// transform can be merged.
		/// </summary>
		protected internal override bool ConcatTransforms(TElXMLTransform Transform)
		{
			bool Result = false;

			if (!(Transform is TElXMLC14NTransform))
				return Result;

			// An incoming method 1 replaces whatever this transform holds, including an exclusive
			// prefix list.
			if ((Transform as TElXMLC14NTransform).FCanonicalizationMethod == 1)
			{
				FCanonicalizationMethod = 1;
				FInclNSPrefixList = "";
				Result = true;
				return Result;
			}

			switch (FCanonicalizationMethod)
			{
				// The setter rejects 0, so this case is reached only after a direct field write;
				// the incoming method and list are adopted as they stand.
				case 0:
					FCanonicalizationMethod = (Transform as TElXMLC14NTransform).FCanonicalizationMethod;
					FInclNSPrefixList = (Transform as TElXMLC14NTransform).FInclNSPrefixList;
					Result = true;
					break;
				
				case 1:
					// Method 1 followed by method 2 stays method 1 with no prefix list, since the
					// comments are already removed.
					if ((Transform as TElXMLC14NTransform).FCanonicalizationMethod == 2)
					{
						FCanonicalizationMethod = 1;
						FInclNSPrefixList = "";
						Result = true;
					}
					break;
				
				case 2:
					// Plain with comments followed by the same method stays unchanged except that
					// the prefix list is emptied.
					if ((Transform as TElXMLC14NTransform).FCanonicalizationMethod == 2)
					{
						FInclNSPrefixList = "";
						Result = true;
					}
					break;
				
				// Two exclusive transforms merge by joining prefix lists with one space: ds and xs
				// give "ds xs". An empty incoming list leaves this list as it is.
				case 3:
					if ((Transform as TElXMLC14NTransform).FCanonicalizationMethod == 3)
					{
						Result = true;
						if (((Transform as TElXMLC14NTransform).FInclNSPrefixList!= null? (Transform as TElXMLC14NTransform).FInclNSPrefixList.Length : 0) > 0)
							FInclNSPrefixList = FInclNSPrefixList + ' ' + (Transform as TElXMLC14NTransform).FInclNSPrefixList;
					}
					break;
				
				// Same joining rule as case 3, for exclusive with comments.
				case 4:
					if ((Transform as TElXMLC14NTransform).FCanonicalizationMethod == 4)
					{
						Result = true;
						if (((Transform as TElXMLC14NTransform).FInclNSPrefixList!= null? (Transform as TElXMLC14NTransform).FInclNSPrefixList.Length : 0) > 0)
							FInclNSPrefixList = FInclNSPrefixList + ' ' + (Transform as TElXMLC14NTransform).FInclNSPrefixList;
					}
					break;
				
				// Always reports a merge. Any nonzero incoming method and its list replace method
				// 5; an incoming 0 keeps method 5 and its list.
				case 5:
					Result = true;
					if ((Transform as TElXMLC14NTransform).FCanonicalizationMethod !=  0)
					{
						FCanonicalizationMethod = (Transform as TElXMLC14NTransform).FCanonicalizationMethod;
						FInclNSPrefixList = (Transform as TElXMLC14NTransform).FInclNSPrefixList;
					}
					break;
				
			}

			return Result;
		}


		/// <summary>
		/// The field is stored and, for non-exclusive codes, the prefix list is cleared before the
		/// switch runs. An unknown code such as 7 is therefore already stored, with the list
		/// cleared, when the default branch throws; 0 is rejected before anything changes.
		/// </summary>
		protected internal void SetCanonicalizationMethod(short Value)
		{
			if (Value == 0)
				throw new EElXMLTransformError("Bad canonicalization method.");

			FCanonicalizationMethod = Value;

			if (CanonicalizationMethod != 3 && CanonicalizationMethod != 4)
				FInclNSPrefixList = "";

			switch (CanonicalizationMethod)
			{
				case 1:
					// URIs for methods 1 to 4 come from each definition's DefaultVersion, and
					// method 5 uses the literal minimal identifier.
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
					break;
				case 2:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationWithComments.DefaultVersion;
					break;
				case 3:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationExcl.DefaultVersion;
					break;
				case 4:
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.DefaultVersion;
					break;
				case 5:
					FTransformAlgorithmURI = "http://www.w3.org/2000/09/xmldsig#minimal";
					break;
				default:
					throw new EElXMLTransformError("Bad canonicalization method.");
			}
		}


		protected internal void SetInclusiveNamespacesPrefixList(String Value)
		{
			if (CanonicalizationMethod == 3 || CanonicalizationMethod == 4)
				FInclNSPrefixList = Value;
			else
				throw new EElXMLTransformError("Current canonicalization method doesn't have InclusiveNamespaces PrefixList.");
		}


		/// <summary>
		/// Starts as method 1 with an empty list; the URI isn't set here because the property
		/// setter isn't called.
		/// </summary>
		public TElXMLC14NTransform() : base()
		{
			FTransformProperties = new TSBTransformProperties(new ulong[] { 3 });
			FCanonicalizationMethod = 1;
			FInclNSPrefixList = "";
		}


		public override void  Clear()

		{

			// Base state is cleared first; then the method goes back to 1 and the list to empty,
			// again without calling the setter.
			base.Clear();

			FCanonicalizationMethod = 1;
			FInclNSPrefixList = "";
		}


		public override void LoadFromXML(TElXMLDOMElement Element)
		{

			// Clear runs before the null check, so a null element leaves a cleared transform
			// behind the exception.
			Clear();

			if (Element == null)
				throw new EElXMLTransformError("No XML element available.");

			// The property setter used below replaces this value with the chosen method's
			// DefaultVersion, so the stored URI can differ from the attribute text whenever
			// IsEqual accepts another form.
			FTransformAlgorithmURI = Element["Algorithm"];

			if (SBXMLDefs.__Global.xmlCanonicalization.IsEqual(FTransformAlgorithmURI))
			{
				// Methods 1, 2 and 5 return at once: child nodes aren't examined and FXMLElement
				// isn't stored.
				CanonicalizationMethod = 1;
				return;
			}
			else if (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(FTransformAlgorithmURI))
			{
				CanonicalizationMethod = 2;
				return;
			}
			else if ("http://www.w3.org/2000/09/xmldsig#minimal" == FTransformAlgorithmURI)
			{
				CanonicalizationMethod = 5;
				return;
			}
			else if (SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 3;
			else if (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(FTransformAlgorithmURI))
				CanonicalizationMethod = 4;
			else
				throw new EElXMLTransformError("Bad transform algorithm.");

			// Only exclusive methods reach this point, after the method is set, so the prefix-list
			// setter below won't throw.
			FXMLElement = Element;

			// A child whose local name is InclusiveNamespaces, in any namespace, supplies
			// PrefixList, and a later one overwrites an earlier one. Children of type 3 or 8 are
			// skipped, and any other child throws.
			for (TElXMLDOMNode Node = Element.FirstChild; Node != null; Node = Node.NextSibling)
			{
				if (Node.NodeType == 1 && Node.LocalName ==   "InclusiveNamespaces")
					InclusiveNamespacesPrefixList = (Node as TElXMLDOMElement)["PrefixList"];
				else if (Node.NodeType != 3 && Node.NodeType != 8)
					throw new EElXMLTransformError("Invalid XML element.");
			}
		}


		/// <summary>
		/// The base class builds the transform element. Only methods 3 and 4 with a non-empty list
		/// get an InclusiveNamespaces child in the exclusive-c14n namespace with the ec prefix
		/// declared. A formatter, if given, does the appending.
		/// </summary>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement InNSElement;

			TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
			if ((CanonicalizationMethod == 3 || CanonicalizationMethod == 4) && ((InclusiveNamespacesPrefixList!= null? InclusiveNamespacesPrefixList.Length : 0) > 0))
			{
				InNSElement = Document.CreateElementNS("http://www.w3.org/2001/10/xml-exc-c14n#", "InclusiveNamespaces");
				InNSElement.SetAttributeNS("", "xmlns:ec", "http://www.w3.org/2001/10/xml-exc-c14n#");
				InNSElement["PrefixList"] = InclusiveNamespacesPrefixList;
				if (Formatter!= null)
					Formatter.AppendElement(Result, InNSElement);
				else
					Result.AppendChild(InNSElement);
			}
			return Result;
		}


		/// <summary>
		/// Parses the bytes into a temporary document, canonicalizes its document element with no
		/// reference node, and frees the document in finally. Freeing it is fine because the node
		/// overload has already turned its result into bytes. Any exception, including one from
		/// parsing, is rewrapped with its message.
		/// </summary>
		public  override short TransformData(byte[] Data)
		{
			ClearData();
			try
			{
				TElXMLDOMDocument XMLDoc = SBXMLTransform.__Global.LoadDocumentFromData(Data);
				try
				{
					return TransformData(XMLDoc.DocumentElement, null);
				}
				finally
				{ 
					object __tmpXMLDoc = XMLDoc;
					SBUtils.__Global.FreeAndNil(ref __tmpXMLDoc); XMLDoc = __tmpXMLDoc as SBXMLCore.TElXMLDOMDocument; }

			}
			catch (Exception E)
			{
				throw new EElXMLTransformError(String.Format("Cann\'t apply {0} transform to binary data. ({1})", "C14N", E.Message));
			}
		}

		public override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			ClearData();
			short Result = (short)1;
			if (Node == null)
				return Result;
			String Temp;
			if (CanonicalizationMethod != 3 && CanonicalizationMethod != 4)
			{
				if (Node is TElXMLDOMElement)
					Temp = (Node as TElXMLDOMElement).GetOuterXMLCanonical(this.CanonicalizationMethod, Reference);
				else
					Temp = Node.GetOuterXMLCanonical(this.CanonicalizationMethod);
			}
			else
				Temp = Node.GetOuterXMLCanonical(this.CanonicalizationMethod, this.InclusiveNamespacesPrefixList);

			FTransformedData = SBStrUtils.__Global.StrToUTF8(Temp);
			return Result;
		}


		/// <summary>
		/// Each node's canonical form is appended in list order. When Reference is non-empty it is
		/// indexed by i, so it must then have at least as many entries as Nodes. A null list
		/// returns 1 with empty output.
		/// </summary>
		public  override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			ClearData();

			TElXMLDOMNode Temp;
			String XMLData = "";
			short Result = (short)1;
			if (Nodes == null)
				return Result;

			XMLData = "";
			for (int i = 0, stop_ = Nodes.Length - 1; i <= stop_; i++)
			{
				if (CanonicalizationMethod != 3 && CanonicalizationMethod != 4)
				{
					Temp = Nodes[i];
					if (Temp is TElXMLDOMElement && (Reference!= null? ((System.Array)Reference).Length : 0) > 0)
						XMLData = XMLData + (Temp as TElXMLDOMElement).GetOuterXMLCanonical(this.CanonicalizationMethod, Reference[i]);
					else
						XMLData = XMLData + Temp.GetOuterXMLCanonical(this.CanonicalizationMethod);
				}
				else
					XMLData = XMLData + Nodes[i].GetOuterXMLCanonical(this.CanonicalizationMethod, this.InclusiveNamespacesPrefixList);
			}
			FTransformedData = SBStrUtils.__Global.StrToUTF8(XMLData);
			return Result;
		}


		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLC14NTransform.MetaClass.instance;
		}


		public static bool IsTransformAlgorithmSupported(String Algorithm)
		{
			return TElXMLC14NTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}


		public static String GetDefaultTransformAlgorithmURI()
		{
			return TElXMLC14NTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}

		new public class MetaClass : TElXMLTransform.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static  TElXMLC14NTransform.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal  static readonly TElXMLC14NTransform.MetaClass instance = new TElXMLC14NTransform.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLC14NTransform);
				}
			}
			
			
			/// <summary>
			/// The four canonicalization definitions are matched with IsEqual, and the minimal
			/// identifier with exact, case-sensitive equality.
			/// </summary>
			public override bool IsTransformAlgorithmSupported(String Algorithm)
			{
				return SBXMLDefs.__Global.xmlCanonicalization.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(Algorithm) || "http://www.w3.org/2000/09/xmldsig#minimal" == Algorithm;
			}
			
			public override String GetDefaultTransformAlgorithmURI()
			{
				return SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
			}
			
			public override object @new()
			{
				return new TElXMLC14NTransform();
			}
			
		}
	}

	/// <summary>
	/// Produces copies of the input nodes with qualifying Signature elements left out; the input
	/// tree is never changed because all output is built from CloneNode results. The output is
	/// nodes plus reference nodes, not bytes.
	/// </summary>
	public class TElXMLEnvelopedSignatureTransform :  TElXMLTransform
	{
		/// <summary>
		/// When true, a Signature element is dropped only if it is this transform's own element or
		/// one of its ancestors; when false, every Signature element in the dsig namespace is
		/// dropped.
		/// </summary>
		public bool StrictMode
		{
			get
			{
				return FStrictMode;
			}
			set
			{
				FStrictMode = value;
			}
		}
		
		/// <summary>
		/// Taken from the global default at construction, so later changes to that default don't
		/// reach existing instances.
		/// </summary>
		protected internal bool FStrictMode;
		protected internal override TElXMLTransform Clone()
		{
			TElXMLTransform result    = new TElXMLEnvelopedSignatureTransform();
			result.FTransformAlgorithmURI = this.FTransformAlgorithmURI;
			// The element is shared rather than cloned, because strict mode compares against it to
			// decide which Signature to drop.
			result.XMLElement =  this.FXMLElement;
			(result as TElXMLEnvelopedSignatureTransform).FStrictMode = this.FStrictMode;
			return result;
		}

		/// <summary>
		/// Two enveloped transforms in a row collapse into one whatever the other's strict mode;
		/// this instance keeps its own mode.
		/// </summary>
		protected internal override bool ConcatTransforms(TElXMLTransform Transform)
		{
			if (Transform is TElXMLEnvelopedSignatureTransform)
				return true;
			else
				return false;
		}


		public TElXMLEnvelopedSignatureTransform() : base()
		{
			FTransformProperties = new TSBTransformProperties(new ulong[] { 3 });
			FStrictMode = SBXMLTransform.__Global.DefaultEnvelopedSignatureTransformStrictMode;
		}


		public  override short TransformData(byte[] Data)
		{
			ClearData();

			try
			{
				// The parsed document is kept in FLoadedDocument rather than freed as in the C14N
				// transform, since the output nodes are cloned from it.
				FLoadedDocument = SBXMLTransform.__Global.LoadDocumentFromData(Data);
				return TransformData(FLoadedDocument.DocumentElement, null);
			}
			catch (Exception E)
			{
				throw new EElXMLTransformError(String.Format("Cann\'t apply {0} transform to binary data. ({1})", "Enveloped Signature", E.Message));
			}
		}

		/// <summary>
		/// Returns 2. Without an explicit Reference, the reference node is the input's parent. If
		/// Node is itself a dropped Signature, FTransformedNode ends up null.
		/// </summary>
		public  override short TransformData(TElXMLDOMNode Node, TElXMLDOMNode Reference)
		{
			ClearData();
			short Result = (short)2;
			if (Node == null)
				return Result;

			FTransformedNode = TransformNode(Node);

			if (Reference!= null)
				FReferenceNode = Reference;
			else
				FReferenceNode = Node.ParentNode;

			return Result;
		}

		/// <summary>
		/// Returns 4. The clones are gathered under a throwaway element named with a single space,
		/// created in the first node's document. A dropped node adds no clone and leaves
		/// FReferenceNodes[i] null, so indices still follow Nodes: input [A, S] with S dropped
		/// gives one clone and references [A's parent, null].
		/// </summary>
		public  override short TransformData(TElXMLDOMNodeList Nodes, TElXMLDOMNode[] Reference)
		{
			ClearData();

			TElXMLDOMNode FakeNode, ClonedNode;
			short Result = (short)4;
			if (Nodes == null || Nodes.Length <= 0)
				return Result;

			FakeNode = Nodes[0].OwnerDocument.CreateElement(" ");
			FTransformedNodes = new TElXMLDOMNodeList(FakeNode, true);
			FReferenceNodes = new TElXMLDOMNode[Nodes.Length];

			for (int i = 0, stop_ = Nodes.Length - 1; i <= stop_; i++)
			{
				ClonedNode = TransformNode(Nodes[i]);
				if (ClonedNode!= null)
				{
					FakeNode.AppendChild(ClonedNode);
					if ((Reference!= null? ((System.Array)Reference).Length : 0) > 0)
						FReferenceNodes[i] = Reference[i];
					else
						FReferenceNodes[i] = Nodes[i].ParentNode;
				}
			}
			return Result;
		}


		/// <summary>
		/// Nodes containing no qualifying Signature are deep-cloned in one step; otherwise the tree
		/// is rebuilt through TransformElement. Returns null for null input or when Node itself is
		/// dropped.
		/// </summary>
		public TElXMLDOMNode TransformNode(TElXMLDOMNode Node)
		{
			TElXMLDOMNode Result;
			if (Node == null)
			{
				Result = null;
				return Result;
			}
			if (!(Node is TElXMLDOMElement) || !IsSignatureElement(Node as TElXMLDOMElement))
				Result = Node.CloneNode(true);
			else
				Result = this.TransformElement((Node as TElXMLDOMElement));

			return Result;
		}

		public override TElXMLTransform.MetaClass GetMetaClass()
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance;
		}


		public static void SetDefaultStrictMode(bool Value)
		{
			TElXMLEnvelopedSignatureTransform.MetaClass.instance.SetDefaultStrictMode(Value);
		}


		public static bool GetDefaultStrictMode()
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance.GetDefaultStrictMode();
		}


		public static bool IsTransformAlgorithmSupported(String Algorithm)
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance.IsTransformAlgorithmSupported(Algorithm);
		}


		public static String GetDefaultTransformAlgorithmURI()
		{
			return TElXMLEnvelopedSignatureTransform.MetaClass.instance.GetDefaultTransformAlgorithmURI();
		}

		/// <summary>
		/// Walks from FXMLElement up through its parents and returns true when Element is
		/// FXMLElement or one of its ancestors. With no FXMLElement set it returns false, so strict
		/// mode then drops nothing.
		/// </summary>
		bool NodeExistsInDocument(TElXMLDOMNode Element)
		{
			bool Result   = false;

			TElXMLDOMNode Parent;
			Parent = FXMLElement;
			while(Parent != null)
			{
				if (Element == Parent)
				{
					Result = true;
					break;
				}
				Parent = Parent.ParentNode;
			}
			return Result;
		}

		/// <summary>
		/// True if this element, or any element below it, is a Signature that TransformElement
		/// would drop; the depth-first search stops at the first hit.
		/// </summary>
		bool IsSignatureElement(TElXMLDOMElement Element)
		{
			bool Result   = false;

			if (Element == null)
				return Result;

			if (Element.LocalName ==  "Signature" &&
					Element.NamespaceURI ==  "http://www.w3.org/2000/09/xmldsig#")
			{
				if (FStrictMode)
					Result = NodeExistsInDocument(Element);
				else
					Result = true;
			}
			else
			{
				for (TElXMLDOMNode Child = Element.FirstChild; Child != null && (!Result); Child = Child.NextSibling)
				{
					if (Child is TElXMLDOMElement)
						Result = IsSignatureElement(Child as TElXMLDOMElement);
				}
			}
			return Result;
		}

		/// <summary>
		/// The element is cloned without children, then rebuilt: child elements are transformed
		/// recursively and dropped when that returns null, and other children such as text are
		/// deep-cloned.
		/// </summary>
		TElXMLDOMElement TransformElement(TElXMLDOMElement Element)
		{
			TElXMLDOMElement Result = null;
			if (Element == null)
				return Result;

			if (Element.LocalName ==  "Signature" && Element.NamespaceURI ==  "http://www.w3.org/2000/09/xmldsig#")
			{
				// Uses the same drop rule as IsSignatureElement, so both always agree on which
				// Signature elements disappear.
				if (!FStrictMode || this.NodeExistsInDocument(Element))
					return Result;
			}
			Result = Element.CloneNode(false) as TElXMLDOMElement;
			for (TElXMLDOMNode Child = Element.FirstChild; Child != null; Child = Child.NextSibling)
			{
				if (Child is TElXMLDOMElement)
				{
					TElXMLDOMElement TransformedChild = this.TransformElement(Child as TElXMLDOMElement);
					if (TransformedChild!= null)
						Result.AppendChild(TransformedChild);
				}
				else
					Result.AppendChild(Child.CloneNode(true));
			}
			return Result;
		}

		new public class MetaClass : TElXMLTransform.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}
			
			public static  TElXMLEnvelopedSignatureTransform.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			internal  static readonly TElXMLEnvelopedSignatureTransform.MetaClass instance = new TElXMLEnvelopedSignatureTransform.MetaClass();
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLEnvelopedSignatureTransform);
				}
			}
			
			
			/// <summary>
			/// Changes the process-wide default read by constructors; existing transforms keep
			/// their mode.
			/// </summary>
			public void SetDefaultStrictMode(bool Value)
			{
				SBXMLTransform.__Global.DefaultEnvelopedSignatureTransformStrictMode = Value;
			}
			
			public bool GetDefaultStrictMode()
			{
				return SBXMLTransform.__Global.DefaultEnvelopedSignatureTransformStrictMode;
			}
			
			public override bool IsTransformAlgorithmSupported(String Algorithm)
			{
				return Algorithm ==  "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
			}
			
			public override String GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
			}
			
			public override object @new()
			{
				return new TElXMLEnvelopedSignatureTransform();
			}
			
		}
	}
}
