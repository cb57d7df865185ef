/*
 * Models one XML-signature Reference: its digest method and value, its URI and type attributes, a
 * transform chain, and the data the URI resolves to, which can be raw bytes, a DOM node, a node
 * set or a stream. UpdateDigestValue builds a hash function from the digest method and any method
 * parameters. ProcessData runs the resolved data through the transform chain into that hash, and
 * the finished hash becomes the digest value. LoadFromXML and SaveToXML map the object to and from
 * a Reference element with Transforms, DigestMethod and DigestValue children. TElXMLReferenceList
 * frees the references it holds when they are deleted or cleared, and TElXMLGOSTR3411Parameters
 * carries a text parameter set that becomes crypto provider parameters for the hash.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using SBCryptoProv;
using SBHashFunction;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using System.IO;
using SBXMLTransform;
using Math = System.Math;
using Convert = System.Convert;
using Exception = System.Exception;

namespace SBXMLSec
{
	public class TElXMLReference : TElXMLCustomElement
	{
		/// <summary>
		/// Numeric digest algorithm code, converted to and from the Algorithm URI by the __Global
		/// helpers; the constructor and Clear set it to 1.
		/// </summary>
		protected Int16 FDigestMethod;

		protected byte[] FDigestValue;

		protected TElXMLAlgorithmParameters FDigestMethodParameters;

		protected String FID;

		protected String FRefType;

		protected String FURI;

		/// <summary>
		/// Raw resolved data; when non-empty, ProcessData prefers it over every other source.
		/// </summary>
		protected byte[] FURIData;

		protected TElXMLDOMNode FURINode;

		protected TElXMLNodeSet FURINodes;

		protected System.IO.Stream FURIStream;

		/// <summary>
		/// Position that ProcessData seeks FURIStream to before reading.
		/// </summary>
		protected Int64 FURIStreamOffset;

		/// <summary>
		/// Maximum bytes read from the stream when transforms exist; 0, or any value not below the
		/// remaining length, means read to the end.
		/// </summary>
		protected Int64 FURIStreamCount;

		protected TElXMLTransformChain FTransformChain;

		protected TSBXMLReferenceProcessDataEvent FOnProcessData;

		/// <summary>
		/// Kept apart from FURI so that an empty URI can still be written as URI="" when this is
		/// true.
		/// </summary>
		protected bool FHasURI;

		/// <summary>
		/// Set whenever URIData is assigned, so even an empty array counts as resolved data in
		/// IsURIResolved and ProcessData.
		/// </summary>
		protected bool FURIDataFlag;

		
		protected void SetDigestMethod(Int16 Value)
		{
			// Returning early keeps existing parameters when the same method is assigned again.
			if (FDigestMethod == Value)
				return;
			FDigestMethod = Value;
			// Parameters belong to the previous method, so they are freed on every change; only
			// method 8 gets a fresh GOST R 34.11 parameter object.
			object __tmp0 = FDigestMethodParameters;
			SBUtils.__Global.FreeAndNil(ref __tmp0);
			FDigestMethodParameters = (TElXMLAlgorithmParameters)(__tmp0);
			if (FDigestMethod == 8)
				FDigestMethodParameters = new TElXMLGOSTR3411Parameters();
		}

		protected void SetDigestValue(byte[] Value)
		{
			FDigestValue = SBUtils.__Global.CloneArray(Value);
		}

		protected void SetURI(String Value)
		{
			// Assigning any URI, including an empty one, turns on HasURI so SaveToXML writes the
			// attribute.
			FURI = Value;
			FHasURI = true;
		}

		protected void SetURIData(byte[] Value)
		{
			// The array is stored as given and the flag is raised even for an empty array.
			FURIData = Value;
			FURIDataFlag = true;
		}

		protected void SetHasURI(bool Value)
		{
			FHasURI = Value;
			// Turning HasURI off also empties the URI text, so re-enabling it later writes an
			// empty attribute, not the old value.
			if (!FHasURI)
				FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		
		internal void UpdateDigestValue(int Mode)
		{
			this.UpdateDigestValue(Mode, null, null);
		}

		
		/// <summary>
		/// Mode 1 and mode 2 are internal recomputation paths; any other mode leaves the digest
		/// unchanged. XMLData is released in the outer finally on every path, including the early
		/// returns.
		/// </summary>
		internal void UpdateDigestValue(int Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			byte[] XMLData = null;
			SBUtils.__Global.SetLength(ref XMLData, 0);
			try
			{

				
				// Mode 1 only acts when no raw data is set and URINode is a prefixed element with
				// a non-empty default namespace, and either the URI is non-empty or the element is
				// not the document root; otherwise it returns without touching the digest.
				if (Mode == 1)
				{
					if ((URIData == null  || URIData.Length == 0) && (URINode != null  && URINode is TElXMLDOMElement) && URINode.Prefix != null  && URINode.Prefix.Length > 0  && ((URINode as TElXMLDOMElement).GetCurrentNSURI("") != null  && (URINode as TElXMLDOMElement).GetCurrentNSURI("").Length > 0) && ((FURI != null  && FURI.Length > 0) || !(URINode.ParentNode is TElXMLDOMDocument)))
					{
						// The copy is created with the default namespace and the local name only,
						// so it carries no prefix; attributes and children are then deep-cloned
						// into it.
						TElXMLDOMElement Subtree = URINode.OwnerDocument.CreateElementNS((URINode as TElXMLDOMElement).GetCurrentNSURI(""), URINode.LocalName);
						int i__ = (URINode as TElXMLDOMElement).Attributes.Count - 1;
						int _v__ = 0;
						if (_v__ <= i__)
						{
							i__ ++;
							do
							{
								Subtree.Attributes.Add(((URINode as TElXMLDOMElement).Attributes[_v__]).CloneNode(true));
								_v__ ++;
							}
							while (_v__ != i__);
						}
						TElXMLDOMNode Child = URINode.FirstChild;
						while (Child != null )
						{
							Subtree.AppendChild(Child.CloneNode(true));
							Child = Child.NextSibling;
						}
				
						try
						{
							// The original parent is passed as context for the transform chain,
							// with canonicalization argument 1.
							XMLData = FTransformChain.TransformData(Subtree, URINode.ParentNode, 1);
						}
						finally
						{
							object __tmp0 = Child;
							SBUtils.__Global.FreeAndNil(ref __tmp0);
							Child = (TElXMLDOMNode)(__tmp0);
						}
					}
					else
						return;
					// In this mode an empty transform result is always an error.
					if (XMLData == null  || XMLData.Length <= 0)
						throw new EElXMLSecurityError(725506, "Transform chain returned no data");
					// The digest is computed in one call here rather than through ProcessData and
					// a hash function object.
					FDigestValue = __Global.CalculateDigest(XMLData, FDigestMethod, Manager, Prov);
				}
				else if (Mode == 2)
				{
					// Mode 2 sets OldMode on every base64 transform in the chain and recomputes
					// through the public UpdateDigestValue; without any base64 transform nothing
					// is recomputed.
					bool hasB64Transform = false;
					{
						int i__ = FTransformChain.Count - 1;
						int _v__ = 0;
						if (_v__ <= i__)
						{
							i__ ++;
							do
							{
								if (FTransformChain[_v__] is TElXMLBase64Transform)
								{
									((FTransformChain[_v__] as TElXMLBase64Transform)).OldMode = true;
									hasB64Transform = true;
								}
								_v__ ++;
							}
							while (_v__ != i__);
						}
					}
					if (!hasB64Transform)
						return;
					try
					{
						UpdateDigestValue(Manager, Prov);
					}
					finally
					{
						// Resetting OldMode in finally restores the chain even when hashing
						// throws.
						int i__ = FTransformChain.Count - 1;
						int _v__ = 0;
						if (_v__ <= i__)
						{
							i__ ++;
							do
							{
								if (FTransformChain[_v__] is TElXMLBase64Transform)
								{
									((FTransformChain[_v__] as TElXMLBase64Transform)).OldMode = false;
								}
								_v__ ++;
							}
							while (_v__ != i__);
						}
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref XMLData);
			}
		}

		public void UpdateDigestValue()
		{
			this.UpdateDigestValue((TElCustomCryptoProviderManager)(null), (TElCustomCryptoProvider)(null));
		}


		/// <summary>
		/// Parameters, when present, are turned into provider parameters and passed with the
		/// algorithm mapped from FDigestMethod. ProcessData feeds the data and Finish yields the
		/// new digest. If ProcessData throws, FDigestValue keeps its old value. Both the hash
		/// object and the parameters are freed in finally.
		/// </summary>
		public void UpdateDigestValue(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			TElHashFunction HashFunc;
			TElCPParameters Par = null;
			if (FDigestMethodParameters != null )
				Par = FDigestMethodParameters.GetCryptoProviderParameters();
			HashFunc = new TElHashFunction(__Global.DigestMethodToHashAlgorithm(FDigestMethod), Par, Manager, Prov);
			try
			{
				ProcessData(HashFunc);

				FDigestValue = HashFunc.Finish();
			}
			finally
			{
				object __tmp0 = HashFunc;
				SBUtils.__Global.FreeAndNil(ref __tmp0);
				HashFunc = (TElHashFunction)(__tmp0);
				__tmp0 = Par;
				SBUtils.__Global.FreeAndNil(ref __tmp0);
				Par = (TElCPParameters)(__tmp0);
			}
		}

		public TElXMLReference()
		{
			// Starts with an empty transform chain, digest method 1, empty strings and no resolved
			// data.
			FTransformChain = new TElXMLTransformChain("");
			FDigestMethod = 1;
			SBUtils.__Global.SetLength(ref FDigestValue, 0);
			FDigestMethodParameters = null;
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FURI = SBXMLDefs.__Global.EmptyXMLString;
			FRefType = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FURIData, 0);
			FURINode = null ;
			FURINodes = null ;
			FURIStream = null ;
			FURIStreamOffset = 0;
			FURIStreamCount = 0;
			FHasURI = false;
			FURIDataFlag = false;
		}

		public override void Destroy()
		{
			{
				object __tmp0 = FTransformChain;
				SBUtils.__Global.FreeAndNil(ref __tmp0);
				FTransformChain = (TElXMLTransformChain)(__tmp0);
				object __tmp1 = FDigestMethodParameters;
				SBUtils.__Global.FreeAndNil(ref __tmp1);
				FDigestMethodParameters = (TElXMLAlgorithmParameters)(__tmp1);
				SBUtils.__Global.ReleaseArray(ref FDigestValue);
				SBUtils.__Global.ReleaseArray(ref FURIData);
				SBUtils.__Global.ReleaseString(ref FID);
				SBUtils.__Global.ReleaseString(ref FURI);
				SBUtils.__Global.ReleaseString(ref FRefType);
				// Node, node set and stream references are only dropped here, while the chain,
				// parameters, buffers and strings are released.
				FURINode = null ;
				FURINodes = null ;
				FURIStream = null ;
				base.Destroy();
			}

		}


		public TElXMLReference Clone()
		{
			TElXMLReference Result = new TElXMLReference();
			// The chain made by the constructor is freed first and replaced by a clone of this
			// reference's transforms.
			object __tmp0 = Result.FTransformChain;
			SBUtils.__Global.FreeAndNil(ref __tmp0);
			Result.FTransformChain = (TElXMLTransformChain)(__tmp0);
			Result.FTransformChain = FTransformChain.CloneTransforms("");
			Result.FID = this.ID;
			Result.FURI = this.URI;
			Result.FRefType = this.RefType;
			Result.FHasURI = this.HasURI;
			Result.FURIDataFlag = FURIDataFlag;
			Result.FDigestMethod = this.DigestMethod;
			Result.FDigestValue = SBUtils.__Global.CloneArray(this.DigestValue);
			if ((this.DigestMethodParameters != null) )
				Result.FDigestMethodParameters = FDigestMethodParameters.Clone();
			Result.FURIData = SBUtils.__Global.CloneArray(this.URIData);
			// Node, node set, stream and event handler are shared with the original, while the
			// digest value and URI data go through CloneArray.
			Result.FURINode = this.URINode;
			Result.FURINodes = this.URINodes;
			Result.FURIStream = this.URIStream;
			Result.FURIStreamOffset = this.URIStreamOffset;
			Result.FURIStreamCount = this.URIStreamCount;
			Result.FOnProcessData = FOnProcessData;
			return Result;
		}

		public override void Clear()
		{
			base.Clear();
			// The chain is cleared in place rather than replaced, so TransformChain keeps
			// returning the same object.
			FTransformChain.Clear();
			FDigestMethod = 1;
			SBUtils.__Global.SetLength(ref FDigestValue, 0);
			object __tmp0 = FDigestMethodParameters;
			SBUtils.__Global.FreeAndNil(ref __tmp0);
			FDigestMethodParameters = (TElXMLAlgorithmParameters)(__tmp0);
			FID = SBXMLDefs.__Global.EmptyXMLString;
			FURI = SBXMLDefs.__Global.EmptyXMLString;
			FRefType = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FURIData, 0);
			FURINode = null ;
			FURINodes = null ;
			FURIStream = null ;
			FURIStreamOffset = 0;
			FURIStreamCount = 0;
			FHasURI = false;
			FURIDataFlag = false;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clear runs first so no earlier state, including parameters or resolved data,
			// survives a load.
			Clear();
			if (Element == null )
				throw new EElXMLError(725003, "No XML element available.");
			if (Element.LocalName != "Reference")
				throw new EElXMLError(725009, "Invalid XML element.");
			FXMLElement = Element;
			this.ID = Element.get_AttribStrings("Id");
			FRefType = Element.get_AttribStrings("Type");
			FURI = Element.get_AttribStrings("URI");
			// A missing URI attribute and URI="" both read as empty, so the presence of the
			// attribute node decides HasURI.
			if ((FURI == null  || FURI.Length == 0))
				FHasURI = (Element.GetAttributeNode("URI") != null );
			else
				FHasURI = true;
			// Transforms is optional, while DigestMethod and DigestValue are required.
			TElXMLDOMElement Sub = __Global.FindChildElementSig(Element, "Transforms");
			if (Sub != null )
				FTransformChain.LoadFromXML(Sub);
			Sub = __Global.FindChildElementSig(Element, "DigestMethod");
			if (Sub == null )
				throw new EElXMLError(725010, "XML element '{0}' not found.", "Reference\\DigestMethod");
			FDigestMethod = __Global.URIToDigestMethod(Sub.get_AttribStrings("Algorithm"));
			if (FDigestMethod == 8)
				FDigestMethodParameters = new TElXMLGOSTR3411Parameters();
			// Sub now points at DigestMethod, so ParametersR3411 is searched only among its
			// children; it is accepted only when the method created GOST parameters.
			Sub = SBXMLUtils.__Global.FindChildElement(Sub, "ParametersR3411", "urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec");
			if (Sub != null )
			{
				if (!(FDigestMethodParameters is TElXMLGOSTR3411Parameters))
					throw new EElXMLError(725009, "Invalid XML element.");
				FDigestMethodParameters.LoadFromXML(Sub);
			}
			Sub = __Global.FindChildElementSig(Element, "DigestValue");
			if (Sub == null )
				throw new EElXMLError(725010, "XML element '{0}' not found.", "Reference\\DigestValue");
			// The text of DigestValue is base64-decoded into the stored digest.
			String s = SBXMLUtils.__Global.GetTextFromXMLElement(Sub);
			try
			{
				FDigestValue = SBXMLUtils.__Global.ConvertFromBase64String(s);
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref s);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null )
				throw new EElXMLError(725002, "No XML document available.");
			// The new element becomes FXMLElement, replacing any element kept from a load.
			TElXMLDOMElement Parent = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Reference");
			FXMLElement = Parent;
			if ((FID != null   &&  FID.Length > 0 ))
				Parent.set_AttribStrings("Id", FID);
			if ((FRefType != null   &&  FRefType.Length > 0 ))
				Parent.set_AttribStrings("Type", FRefType);
			// With HasURI true the attribute is written even when FURI is empty, producing URI="".
			if (FHasURI)
				Parent.set_AttribStrings("URI", FURI);
			// An empty chain writes no Transforms element; a formatter, when given, does the
			// appending, otherwise the element is appended directly.
			if (FTransformChain.Count > 0)
			{
				if (Formatter != null )
					Formatter.AppendElement(Parent, FTransformChain, Document);
				else
				{
					TElXMLDOMElement El = FTransformChain.SaveToXML(Document, Formatter);
					Parent.AppendChild(El);
				}
			}
			TElXMLDOMElement DigestMethodEl = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
			DigestMethodEl.set_AttribStrings("Algorithm", __Global.DigestMethodToURI(FDigestMethod));
			if (Formatter != null )
				Formatter.AppendElement(Parent, DigestMethodEl);
			else
				Parent.AppendChild(DigestMethodEl);
			if ((FDigestMethodParameters != null) )
			{
				if (Formatter != null )
					Formatter.AppendElement(DigestMethodEl, FDigestMethodParameters, Document);
				else
				{
					// Parameters may return null, as the GOST parameters do when their text is
					// empty, and then nothing is appended.
					TElXMLDOMElement ParamsEl = FDigestMethodParameters.SaveToXML(Document);
					if (ParamsEl != null )
						DigestMethodEl.AppendChild(ParamsEl);
				}
			}
			TElXMLDOMElement DigestValueEl = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestValue");
			if (Formatter != null )
			{
				// The digest is written as base64 text through the formatter or directly.
				Formatter.AppendElementWithText(Parent, DigestValueEl, SBXMLUtils.__Global.ConvertToBase64String(FDigestValue),
					1);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(SBXMLUtils.__Global.ConvertToBase64String(FDigestValue), DigestValueEl);
				Parent.AppendChild(DigestValueEl);
			}
			return Parent;
		}

		/// <summary>
		/// True when any data source is present; an empty URIData still counts once it was assigned
		/// through the setter.
		/// </summary>
		public bool IsURIResolved()
		{
			return (URINode != null  ||  URIData != null  &&  URIData.Length > 0 )  ||  FURIDataFlag  ||
				URINodes != null  ||  URIStream != null ;
		}

		public void ProcessData(TElHashFunction HashFunc)
		{
			ProcessData(HashFunc, 1);
		}

		/// <summary>
		/// The event is raised only when nothing is resolved; a handler can feed the hash itself
		/// and set Handled to skip the default path.
		/// </summary>
		public void ProcessData(TElHashFunction HashFunc, Int16 CanonicalizationMethod)
		{
			byte[] XMLData = null;
			if ((FOnProcessData != null ) && (!IsURIResolved()))
			{
				bool Handled = false;
				FOnProcessData(this, HashFunc, CanonicalizationMethod, ref Handled);
				if (Handled)
					return;
			}
			try
			{
				// Sources are tried in order: non-empty URIData, URINode, URINodes, URIStream,
				// then empty URIData that was explicitly set; with none of these an error is
				// thrown.
				if ((URIData != null  &&  URIData.Length > 0 ))
					XMLData = TransformChain.TransformData(URIData, CanonicalizationMethod);
				else if (URINode != null )
					XMLData = TransformChain.TransformData(URINode, CanonicalizationMethod);
				else if (URINodes != null )
				{
					{
						// Each node of the set is transformed separately and hashed in order, and
						// the method returns early, skipping the empty-result check below.
						int i__ = URINodes.Count - 1;
						int _v__ = 0;
						if (_v__ <= i__)
						{
							i__ ++;
							do
							{
								XMLData = TransformChain.TransformData(URINodes[_v__], CanonicalizationMethod);
								HashFunc.Update(XMLData, 0, (XMLData != null ) ? XMLData.Length : 0);
								_v__ ++;
							}
							while (_v__ != i__);
						}
					}
					return;
				}
				else if (URIStream != null )
				{
					// The seek happens before either branch, so even the untransformed path starts
					// at the offset.
					URIStream.Position = FURIStreamOffset;
					if (TransformChain.Count == 0)
					{
						HashFunc.UpdateStream(URIStream, 0);
						return;
					}
					// Example: length 1000 and offset 200 leave 800 bytes; URIStreamCount 300
					// reads 300, while 0 or 900 reads all 800.
					Int64 Count = URIStream.Length - URIStream.Position;
					if ((FURIStreamCount > 0)  &&  (FURIStreamCount < Count))
						Count = FURIStreamCount;
					SBUtils.__Global.SetLength(ref XMLData, (int)Count);
					URIStream.Read(XMLData, 0, (int)(Count));
					XMLData = TransformChain.TransformData(XMLData, CanonicalizationMethod);
				}
				else if ((URIData == null  ||  URIData.Length == 0)  &&  FURIDataFlag)
					XMLData = TransformChain.TransformData(URIData, CanonicalizationMethod);
				else
					throw new EElXMLSecurityError(725505, "Reference requires a context");
				// Empty output raises an error only when the data flag is clear and the source was
				// neither a node nor a stream.
				if ((XMLData == null  ||  XMLData.Length <= 0)  &&  !FURIDataFlag  &&  URINode == null  &&  URIStream == null )
					throw new EElXMLSecurityError(725506, "Transform chain returned no data");
				HashFunc.Update(XMLData, 0, (XMLData != null ) ? XMLData.Length : 0);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref XMLData);
			}
		}

		public TElXMLTransformChain TransformChain
		{
			get {
				return FTransformChain;
			}
		}

		public Int16 DigestMethod
		{
			get
			{
				return FDigestMethod;
			}
			set
			{
				SetDigestMethod(value);
			}
		}

		public byte[] DigestValue
		{
			get
			{
				return FDigestValue;
			}
			set
			{
				SetDigestValue(value);
			}
		}

		/// <summary>
		/// Read-only; it changes only through DigestMethod, LoadFromXML, Clear or Clone.
		/// </summary>
		public TElXMLAlgorithmParameters DigestMethodParameters
		{
			get
			{
				return FDigestMethodParameters;
			}
		}

		public String ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}

		public String URI
		{
			get
			{
				return FURI;
			}
			set
			{
				SetURI(value);
			}
		}

		public String RefType
		{
			get
			{
				return FRefType;
			}
			set
			{
				FRefType = value;
			}
		}

		public bool HasURI
		{
			get
			{
				return FHasURI;
			}
			set
			{
				SetHasURI(value);
			}
		}

		/// <summary>
		/// Setting this property always raises the data flag, which changes how IsURIResolved and
		/// ProcessData treat an empty array.
		/// </summary>
		public byte[] URIData
		{
			get
			{
				return FURIData;
			}
			set
			{
				SetURIData(value);
			}
		}

		public TElXMLDOMNode URINode
		{
			get
			{
				return FURINode;
			}
			set
			{
				FURINode = value;
			}
		}

		public TElXMLNodeSet URINodes
		{
			get
			{
				return FURINodes;
			}
			set
			{
				FURINodes = value;
			}
		}

		public System.IO.Stream URIStream
		{
			get
			{
				return FURIStream;
			}
			set
			{
				FURIStream = value;
			}
		}

		public Int64 URIStreamOffset
		{
			get
			{
				return FURIStreamOffset;
			}
			set
			{
				FURIStreamOffset = value;
			}
		}

		public Int64 URIStreamCount
		{
			get
			{
				return FURIStreamCount;
			}
			set
			{
				FURIStreamCount = value;
			}
		}

		/// <summary>
		/// Handlers are combined into one delegate; ProcessData calls it only for unresolved
		/// references.
		/// </summary>
		public event TSBXMLReferenceProcessDataEvent OnProcessData
		{
			add
			{
				FOnProcessData = (TSBXMLReferenceProcessDataEvent)Delegate.Combine(FOnProcessData, value);
			}
			remove
			{
				FOnProcessData = (TSBXMLReferenceProcessDataEvent)Delegate.Remove(FOnProcessData, value);
			}
		}
	}

	/// <summary>
	/// Holds references in insertion order; Delete and Clear call Free on each removed reference,
	/// so callers must not keep using one after it leaves the list.
	/// </summary>
	public class TElXMLReferenceList : TSBDisposableBase
	{
		protected System.Collections.ArrayList FRefs;

		protected int GetCount()
		{
			return FRefs.Count;
		}

		protected TElXMLReference GetReference(int Index)
		{
			TElXMLReference Result;
			// Valid indexes run from 0 to Count - 1; anything else throws rather than returning
			// null.
			if ((Index >= 0)  &&  (Index < Count))
				Result = FRefs[Index] as TElXMLReference;
			else
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
			return Result;
		}

		public TElXMLReferenceList()
		{
			FRefs = new System.Collections.ArrayList();
		}

		public override void Destroy()
		{
			Clear();
			object __tmp0 = FRefs;
			SBUtils.__Global.FreeAndNil(ref __tmp0);
			FRefs = (System.Collections.ArrayList)(__tmp0);
			base.Destroy();
		}

		public int Add()
		{
			return FRefs.Add(new TElXMLReference());
		}

		/// <summary>
		/// A null reference is not added and -1 is returned instead of an index.
		/// </summary>
		public int Add(TElXMLReference AReference)
		{
			int Result;
			if (AReference != null )
				Result = FRefs.Add(AReference);
			else
				Result = -1;
			return Result;
		}

		public void Insert(int Index, TElXMLReference AReference)
		{
			// A null reference is ignored without error; a non-null one is inserted at Index,
			// shifting later items up.
			if (AReference != null )
				FRefs.Insert(Index, AReference);
		}

		public void Delete(int Index)
		{
			if (Index >= 0  && Index < Count)
			{
				(FRefs[Index] as TElXMLReference).Free();
				FRefs.RemoveAt(Index);
			}
			else
				throw new EElXMLError(724995, "Index out of bounds ({0}).", Index);
		}

		public virtual void Clear()
		{

			{
				int i__ = FRefs.Count - 1;
				int _v__ = 0;
				if (_v__ <= i__)
				{
					i__ ++;
					do
					{
						(FRefs[_v__] as TElXMLReference).Free();
						// Each slot is nulled after Free, before the whole list is emptied below.
						FRefs[_v__] = null;
						_v__ ++;
					}
					while (_v__ != i__);
				}
			}
			FRefs.Clear();
		}

		public int IndexOf(TElXMLReference AReference)
		{
			// Returns -1 when the reference is not in the list.
			return FRefs.IndexOf(AReference);
		}

		public int Count
		{
			get {
				return this.GetCount();
			}
		}

		[System.Runtime.CompilerServices.IndexerName("Reference")]
		public TElXMLReference this[int Index]
		{
			get {
				return this.GetReference(Index);
			}
		}

		/// <summary>
		/// Same lookup and bounds check as the indexer.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public TElXMLReference get_ReferenceDefault(int Index)
		{
			return this.GetReference(Index);
		}
	}

	/// <summary>
	/// Parameters for the DigestMethod whose code the reference maps to GOST R 34.11: a URN string
	/// naming a parameter set, read from and written to the ParametersR3411 element.
	/// </summary>
	public class TElXMLGOSTR3411Parameters : TElXMLAlgorithmParameters
	{
		protected String FDigestParameter;

		public TElXMLGOSTR3411Parameters()
		{
			FDigestParameter = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FDigestParameter);
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
			FDigestParameter = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override TElXMLAlgorithmParameters Clone()
		{
			TElXMLAlgorithmParameters Result = new TElXMLGOSTR3411Parameters();
			(Result as TElXMLGOSTR3411Parameters).DigestParameter = FDigestParameter;
			return Result;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null )
				throw new EElXMLError(725003, "No XML element available.");
			// Both the local name and the namespace must match exactly; a prefix alone is not
			// checked.
			if ((Element.LocalName != "ParametersR3411")  ||  Element.NamespaceURI != "urn:ietf:params:xml:ns:cpxmlsec")
				throw new EElXMLError(725009, "Invalid XML element.");
			FXMLElement = Element;
			FDigestParameter = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			// Empty text produces no element, so the Reference gets no parameters child.
			if ((FDigestParameter == null  ||  FDigestParameter.Length <= 0))
				return null;
			if (Document == null )
				throw new EElXMLError(725002, "No XML document available.");
			TElXMLDOMElement Result = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec","cpxmlsec:ParametersR3411");
			FXMLElement = Result;
			if (Formatter != null )
				Formatter.AppendText(Result, FDigestParameter, 0);
			else
				SBXMLUtils.__Global.AddTextToXMLElement(FDigestParameter, Result);
			return Result;
		}

		/// <summary>
		/// Empty text yields null, so the hash function gets no extra parameters. Otherwise the URN
		/// is converted to an OID and stored under the GOST digest parameter set key;
		/// UpdateDigestValue frees the returned object.
		/// </summary>
		public override TElCPParameters GetCryptoProviderParameters()
		{
			if ((FDigestParameter == null  ||  FDigestParameter.Length == 0))
				return null;
			byte[] OID = __Global.URNStrToOID(FDigestParameter);
			TElCPParameters Result = new TElCPParameters();
			Result.Add(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET, OID, 0);
			SBUtils.__Global.ReleaseArray(ref OID);
			return Result;
		}

		public String DigestParameter
		{
			get
			{
				return FDigestParameter;
			}
			set
			{
				FDigestParameter = value;
			}
		}
	}
}
