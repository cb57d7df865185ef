/*
 * Two XML signature transforms are implemented here, each paired with a nested singleton MetaClass
 * that acts as its factory and answers which algorithm URIs it handles; the outer static methods
 * forward to that singleton. The canonicalization transform keeps a numeric method code tied to an
 * algorithm URI, reads and writes that URI plus an optional InclusiveNamespaces prefix list, and
 * turns a node, node list or byte buffer into canonical UTF-8 bytes in FTransformedData. The
 * enveloped-signature transform instead produces copied DOM nodes with dsig Signature elements
 * left out, storing them with matching reference nodes. ConcatTransforms lets adjacent transforms
 * of the same kind be merged into one.
 */
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;
using SBUtils;
using System;

namespace SBXMLTransform
{
	/// <summary>
	/// Canonicalization transform whose behaviour is selected by FCanonicalizationMethod; the
	/// setters must be used rather than the fields to keep the method, the algorithm URI and the
	/// prefix list consistent.
	/// </summary>
	public class TElXMLC14NTransform : TElXMLTransform
	{
		/// <summary>
		/// Method code: SetCanonicalizationMethod rejects 0 and maps each of 1 to 7 to one
		/// algorithm URI, with 3 and 4 being the only codes that allow a prefix list.
		/// </summary>
		protected internal short FCanonicalizationMethod;
		/// <summary>
		/// Inclusive namespace prefix list; only methods 3 and 4 keep a non-empty value, and merged
		/// lists are joined with a single space.
		/// </summary>
		protected internal string FInclNSPrefixList;
		/// <summary>
		/// Prefix used for the namespace declaration on the InclusiveNamespaces element written by
		/// SaveToXML; the constructors set it to "ec".
		/// </summary>
		protected internal string FExclCanonPrefix;
		public class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
		{
			internal static readonly SBXMLTransform.TElXMLC14NTransform.MetaClass fInstance;

			public MetaClass() : base()
			{
			}
			public static SBXMLTransform.TElXMLC14NTransform.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(SBXMLTransform.TElXMLC14NTransform);
				}
			}

			static MetaClass()
			{
				fInstance = new SBXMLTransform.TElXMLC14NTransform.MetaClass();
			}
			public override object @new()
			{
				return new SBXMLTransform.TElXMLC14NTransform();
			}

			/// <summary>
			/// Goes through the constructor that calls SetCanonicalizationMethod, so 0 or an
			/// unmapped code throws instead of returning an object.
			/// </summary>
			public object @new(short AMethod)
			{
				return new SBXMLTransform.TElXMLC14NTransform(AMethod);
			}

			public override string GetDefaultTransformAlgorithmURI()
			{
				return SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
			}

			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				// Six URIs are matched through IsEqual, while the minimal URI must match the
				// literal string exactly.
				return SBXMLDefs.__Global.xmlCanonicalization.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalization_v1_1.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(Algorithm) || SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(Algorithm) || (Algorithm == "http://www.w3.org/2000/09/xmldsig#minimal");
			}
		}

		/// <summary>
		/// Fields are copied directly, bypassing the setters, so the copy keeps this instance's
		/// method, prefix list and URI even though its constructor first set method 1.
		/// </summary>
		protected internal override SBXMLTransform.TElXMLTransform Clone()
		{
			SBXMLTransform.TElXMLTransform v = new SBXMLTransform.TElXMLC14NTransform();
			v.FTransformAlgorithmURI = FTransformAlgorithmURI;
			v.XMLElement = FXMLElement;
			((v as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod = FCanonicalizationMethod;
			((v as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList = FInclNSPrefixList;
			((v as SBXMLTransform.TElXMLC14NTransform)).FExclCanonPrefix = FExclCanonPrefix;
			return v;
		}

		/// <summary>
		/// Tries to fold Transform into this instance and returns true when it did, so the caller
		/// can drop Transform; on false neither field changes. Example: this is method 3 with list
		/// "a" and Transform is method 3 with list "b", giving method 3 with list "a b".
		/// </summary>
		protected internal override bool ConcatTransforms(SBXMLTransform.TElXMLTransform Transform, bool ReverseOrder)
		{
			bool result;
			result = false;
			if (!(Transform is SBXMLTransform.TElXMLC14NTransform))
			{
				return result;
			}
			// When the other transform is method 1, the merge always yields method 1 with an empty
			// list, whatever this instance held.
			if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 1)
			{
				FCanonicalizationMethod = 1;
				FInclNSPrefixList = "";
				result = true;
				return result;
			}
			switch ((short)(FCanonicalizationMethod))
			{
				// Method 0 takes over the other transform's method and prefix list unchanged.
				case (short)(0):
				{
					FCanonicalizationMethod = ((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod;
					FInclNSPrefixList = ((Transform as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList;
					result = true;
				}
				break;
				// Method 1 followed by 2 stays 1, and only 6 followed by 7 stays 6 further down,
				// since the comments are already removed. Any other pairing returns false and both
				// transforms stay separate.
				case (short)(1):
				{
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 2)
					{
						FCanonicalizationMethod = 1;
						FInclNSPrefixList = "";
						result = true;
					}
				}
				break;
				// Two consecutive method 2 transforms collapse into one method 2 with the list
				// cleared.
				case (short)(2):
				{
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 2)
					{
						FInclNSPrefixList = "";
						result = true;
					}
				}
				break;
				case (short)(6):
				{
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 7)
					{
						FCanonicalizationMethod = 6;
						FInclNSPrefixList = "";
						result = true;
					}
				}
				break;
				// Two consecutive method 7 transforms collapse into one method 7 with the list
				// cleared.
				case (short)(7):
				{
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 7)
					{
						FInclNSPrefixList = "";
						result = true;
					}
				}
				break;
				// Two exclusive transforms of the same code merge by appending the other list
				// after a space; an empty or null other list leaves this list as it is.
				case (short)(3):
				{
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 3)
					{
						result = true;
						string sTemp = ((Transform as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList;
						int sTempLength = (sTemp == null ? 0 : sTemp.Length);
						if (sTempLength > 0)
						{
							FInclNSPrefixList = FInclNSPrefixList + " " + ((Transform as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList;
						}
					}
				}
				break;
				case (short)(4):
				{
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) == 4)
					{
						result = true;
						string sTemp0 = ((Transform as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList;
						int sTemp0Length = (sTemp0 == null ? 0 : sTemp0.Length);
						if (sTemp0Length > 0)
						{
							FInclNSPrefixList = FInclNSPrefixList + " " + ((Transform as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList;
						}
					}
				}
				break;
				// Method 5 always reports a merge: it adopts the other transform's method and list
				// unless the other is 0, in which case it stays 5.
				case (short)(5):
				{
					result = true;
					if ((short)(((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod) != 0)
					{
						FCanonicalizationMethod = ((Transform as SBXMLTransform.TElXMLC14NTransform)).FCanonicalizationMethod;
						FInclNSPrefixList = ((Transform as SBXMLTransform.TElXMLC14NTransform)).FInclNSPrefixList;
					}
				}
				break;
			}
			return result;
		}

		/// <summary>
		/// Assigning goes through SetCanonicalizationMethod, which also rewrites
		/// FTransformAlgorithmURI and may clear the prefix list.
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
		/// The setter throws unless the method is already 3 or 4, so the method has to be assigned
		/// before the list.
		/// </summary>
		public string InclusiveNamespacesPrefixList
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

		public string ExclusiveCanonicalizationPrefix
		{
			get
			{
				return FExclCanonPrefix;
			}
			set
			{
				FExclCanonPrefix = value;
			}
		}

		/// <summary>
		/// Stores the code, clears the prefix list for non-exclusive methods, then picks the
		/// algorithm URI; for example 3 selects xmlCanonicalizationExcl.DefaultVersion and 5 the
		/// minimal URI.
		/// </summary>
		protected internal void SetCanonicalizationMethod(short Value)
		{
			if ((short)(Value) == 0)
			{
				throw new SBXMLDefs.EElXMLTransformError(725057, "Bad canonicalization method.");
			}
			FCanonicalizationMethod = Value;
			// Switching away from an exclusive method drops any prefix list, which keeps the list
			// empty for every method other than 3 and 4.
			if (!((short)(CanonicalizationMethod) == 3) && !((short)(CanonicalizationMethod) == 4))
			{
				FInclNSPrefixList = "";
			}
			switch ((short)(CanonicalizationMethod))
			{
				case (short)(1):
				{
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
				}
				break;
				case (short)(2):
				{
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationWithComments.DefaultVersion;
				}
				break;
				case (short)(6):
				{
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalization_v1_1.DefaultVersion;
				}
				break;
				case (short)(7):
				{
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.DefaultVersion;
				}
				break;
				case (short)(3):
				{
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationExcl.DefaultVersion;
				}
				break;
				case (short)(4):
				{
					FTransformAlgorithmURI = SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.DefaultVersion;
				}
				break;
				case (short)(5):
				{
					FTransformAlgorithmURI = "http://www.w3.org/2000/09/xmldsig#minimal";
				}
				break;
				// Codes outside 1 to 7 end here with the same error as 0.
				default:
					throw new SBXMLDefs.EElXMLTransformError(725057, "Bad canonicalization method.");
			}
		}

		/// <summary>
		/// Accepts any string, null included, when the method is 3 or 4, and throws for every other
		/// method.
		/// </summary>
		protected internal void SetInclusiveNamespacesPrefixList(string Value)
		{
			if (((short)(CanonicalizationMethod) == 3) || ((short)(CanonicalizationMethod) == 4))
			{
				FInclNSPrefixList = Value;
			}
			else
			{
				throw new SBXMLDefs.EElXMLTransformError(724996, "Canonicalization method doesn't support InclusiveNamespaces PrefixList.");
			}
		}

		/// <summary>
		/// Defaults to method 1; the prefix list is set after SetCanonicalizationMethod because
		/// that call had already cleared it.
		/// </summary>
		public TElXMLC14NTransform() : base()
		{
			FTransformProperties = new SBUtils.TElSet(new object[]{(short)1, (short)2});
			SetCanonicalizationMethod(1);
			FInclNSPrefixList = SBXMLDefs.__Global.EmptyXMLString;
			FExclCanonPrefix = "ec";
		}

		/// <summary>
		/// Same as the default constructor except for the method, so passing 0 or an unknown code
		/// makes construction throw.
		/// </summary>
		public TElXMLC14NTransform(short AMethod) : base()
		{
			FTransformProperties = new SBUtils.TElSet(new object[]{(short)1, (short)2});
			SetCanonicalizationMethod(AMethod);
			FInclNSPrefixList = SBXMLDefs.__Global.EmptyXMLString;
			FExclCanonPrefix = "ec";
		}

		/// <summary>
		/// Releases both strings before the base cleanup runs.
		/// </summary>
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FInclNSPrefixList);
			SBUtils.__Global.ReleaseString(ref FExclCanonPrefix);
			base.Destroy();
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return SBXMLTransform.TElXMLC14NTransform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
		}

		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return SBXMLTransform.TElXMLC14NTransform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
		}

		/// <summary>
		/// Writes the method field directly instead of calling the setter, so
		/// FTransformAlgorithmURI keeps whatever base.Clear left until LoadFromXML assigns it.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FCanonicalizationMethod = 1;
			FInclNSPrefixList = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Clear runs before the null check, so a null Element still resets this instance before
		/// the exception. The Algorithm attribute picks the method; non-exclusive methods return at
		/// once, without storing FXMLElement or looking at children.
		/// </summary>
		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
			{
				throw new SBXMLDefs.EElXMLTransformError(725003, "No XML element available.");
			}
			FTransformAlgorithmURI = Element.get_AttribStrings("Algorithm");
			if (SBXMLDefs.__Global.xmlCanonicalization.IsEqual(FTransformAlgorithmURI))
			{
				CanonicalizationMethod = 1;
				return;
			}
			if (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(FTransformAlgorithmURI))
			{
				CanonicalizationMethod = 2;
				return;
			}
			if (SBXMLDefs.__Global.xmlCanonicalization_v1_1.IsEqual(FTransformAlgorithmURI))
			{
				CanonicalizationMethod = 6;
				return;
			}
			if (SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.IsEqual(FTransformAlgorithmURI))
			{
				CanonicalizationMethod = 7;
				return;
			}
			// The minimal URI is compared by plain string equality, matching the check in
			// IsTransformAlgorithmSupported.
			if ("http://www.w3.org/2000/09/xmldsig#minimal" == FTransformAlgorithmURI)
			{
				CanonicalizationMethod = 5;
				return;
			}
			if (SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(FTransformAlgorithmURI))
			{
				CanonicalizationMethod = 3;
			}
			else
			{
				if (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(FTransformAlgorithmURI))
				{
					CanonicalizationMethod = 4;
				}
				else
				{
					throw new SBXMLDefs.EElXMLTransformError(725508, "Bad transform algorithm.");
				}
			}
			// Only the exclusive methods reach here; child nodes of type 1, 3 and 8 (element,
			// text, comment) are examined, and any other element or node type throws.
			FXMLElement = Element;
			SBXMLCore.TElXMLDOMNode Child = Element.FirstChild;
			while (Child != null)
			{
				if ((Child.NodeType == 1) && (Child.LocalName == "InclusiveNamespaces") && (Child.NamespaceURI == "http://www.w3.org/2001/10/xml-exc-c14n#"))
				{
					// When several InclusiveNamespaces children appear, the last one sets the
					// list.
					InclusiveNamespacesPrefixList = ((Child as SBXMLCore.TElXMLDOMElement)).get_AttribStrings("PrefixList");
				}
				else
				{
					if (!((Child.NodeType == 3) || (Child.NodeType == 8)))
					{
						throw new SBXMLDefs.EElXMLTransformError(725009, "Invalid XML element.");
					}
				}
				Child = Child.NextSibling;
			}
		}

		/// <summary>
		/// The base class builds the Transform element; an InclusiveNamespaces child is added only
		/// for methods 3 and 4 with a non-empty list, and a given Formatter takes over the
		/// appending.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			SBXMLCore.TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
			if ((CanonicalizationMethod == 3) || (CanonicalizationMethod == 4))
			{
				string sTemp = InclusiveNamespacesPrefixList;
				int sTempLength = (sTemp == null ? 0 : sTemp.Length);
				if (sTempLength > 0)
				{
					SBXMLCore.TElXMLDOMElement Element = Document.CreateElementNS("http://www.w3.org/2001/10/xml-exc-c14n#", "InclusiveNamespaces");
					SBXMLUtils.__Global.AddPrefixes(Element, FExclCanonPrefix, "http://www.w3.org/2001/10/xml-exc-c14n#");
					Element.set_AttribStrings("PrefixList", InclusiveNamespacesPrefixList);
					if (Formatter != null)
					{
						Formatter.AppendElement(Result, Element);
					}
					else
					{
						Result.AppendChild(Element);
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Parses the bytes into a temporary document, canonicalizes its document element and
		/// always frees the document. On failure DefaultExceptionHandler decides: true rethrows the
		/// original exception, false wraps its message in a transform error.
		/// </summary>
		public override short TransformData(byte[] Data)
		{
			short result;
			ClearData();
			try
			{
				SBXMLCore.TElXMLDOMDocument vDocument = SBXMLTransform.__Global.LoadDocumentFromData(Data);
				try
				{
					result = TransformData(vDocument.DocumentElement, null);
				}
				finally
				{
					object TempObj = vDocument;
					SBUtils.__Global.FreeAndNil(ref TempObj);
					vDocument = (SBXMLCore.TElXMLDOMDocument) TempObj;
				}
			}
			catch(Exception E)
			{
bool stopFlag = SBUtils.__Global.DefaultExceptionHandler(E);
				if (stopFlag)
				{
					throw;
				}
				else
				{
					throw new SBXMLDefs.EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "C14N", E.Message);
				}
			}
			return result;
		}

		public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
		{
			ClearData();
			if (Node == null)
			{
				return 1;
			}
			string sData;
			if (!(CanonicalizationMethod == 3) && !(CanonicalizationMethod == 4))
			{
				if (Node is SBXMLCore.TElXMLDOMElement)
				{
					sData = ((Node as SBXMLCore.TElXMLDOMElement)).GetOuterXMLCanonical(CanonicalizationMethod, Reference);
				}
				else
				{
					sData = Node.GetOuterXMLCanonical(CanonicalizationMethod);
				}
			}
			else
			{
				sData = Node.GetOuterXMLCanonical(CanonicalizationMethod, InclusiveNamespacesPrefixList);
			}
			try
			{
				FTransformedData = SBStrUtils.__Global.StrToUTF8(sData);
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref sData);
			}
			return 1;
		}

		/// <summary>
		/// A null list returns 1 with empty output; otherwise the shared TransformNodesToData
		/// helper builds the bytes from the method and prefix list.
		/// </summary>
		public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
		{
			ClearData();
			if (Nodes == null)
			{
				return 1;
			}
			FTransformedData = SBXMLTransform.__Global.TransformNodesToData(Nodes, Reference, CanonicalizationMethod, InclusiveNamespacesPrefixList);
			return 1;
		}

		public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
		{
			return SBXMLTransform.TElXMLC14NTransform.MetaClass.fInstance;
		}

	}

	/// <summary>
	/// Enveloped-signature transform: its output is copied nodes with dsig Signature elements
	/// removed, not bytes.
	/// </summary>
	public class TElXMLEnvelopedSignatureTransform : TElXMLTransform
	{
		/// <summary>
		/// When true, a Signature element is removed only if it is FXMLElement or one of its
		/// ancestors; when false every Signature element in the dsig namespace is removed.
		/// </summary>
		protected internal bool FStrictMode;
		public class MetaClass : SBXMLTransform.TElXMLTransform.MetaClass
		{
			internal static readonly SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass fInstance;

			public MetaClass() : base()
			{
			}
			public static SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(SBXMLTransform.TElXMLEnvelopedSignatureTransform);
				}
			}

			static MetaClass()
			{
				fInstance = new SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass();
			}
			public override object @new()
			{
				return new SBXMLTransform.TElXMLEnvelopedSignatureTransform();
			}

			public override string GetDefaultTransformAlgorithmURI()
			{
				return "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
			}

			public override bool IsTransformAlgorithmSupported(string Algorithm)
			{
				return Algorithm == "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
			}

			/// <summary>
			/// The default is one global value: changing it affects transforms constructed
			/// afterwards, while existing instances keep their own FStrictMode.
			/// </summary>
			public virtual bool GetDefaultStrictMode()
			{
				return SBXMLTransform.__Global.DefaultEnvelopedSignatureTransformStrictMode;
			}

			public virtual void SetDefaultStrictMode(bool Value)
			{
				SBXMLTransform.__Global.DefaultEnvelopedSignatureTransformStrictMode = Value;
			}
		}

		/// <summary>
		/// Copies the URI, element and strict mode; FTransformProperties come from the new
		/// instance's constructor.
		/// </summary>
		protected internal override SBXMLTransform.TElXMLTransform Clone()
		{
			SBXMLTransform.TElXMLTransform v = new SBXMLTransform.TElXMLEnvelopedSignatureTransform();
			v.FTransformAlgorithmURI = FTransformAlgorithmURI;
			v.XMLElement = FXMLElement;
			((v as SBXMLTransform.TElXMLEnvelopedSignatureTransform)).FStrictMode = FStrictMode;
			return v;
		}

		/// <summary>
		/// Any enveloped transform counts as merged, so two adjacent ones collapse into this
		/// instance and the other's StrictMode is not taken over.
		/// </summary>
		protected internal override bool ConcatTransforms(SBXMLTransform.TElXMLTransform Transform, bool ReverseOrder)
		{
			return Transform is SBXMLTransform.TElXMLEnvelopedSignatureTransform;
		}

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

		public TElXMLEnvelopedSignatureTransform() : base()
		{
			FTransformProperties = new SBUtils.TElSet(new object[]{(short)1, (short)2});
			FStrictMode = SBXMLTransform.__Global.DefaultEnvelopedSignatureTransformStrictMode;
		}

		public static string GetDefaultTransformAlgorithmURI()
		{
			return SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass.fInstance.GetDefaultTransformAlgorithmURI();
		}

		public static bool IsTransformAlgorithmSupported(string Algorithm)
		{
			return SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass.fInstance.IsTransformAlgorithmSupported(Algorithm);
		}

		public static bool GetDefaultStrictMode()
		{
			return SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass.fInstance.GetDefaultStrictMode();
		}

		public static void SetDefaultStrictMode(bool Value)
		{
			SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass.fInstance.SetDefaultStrictMode(Value);
		}

		/// <summary>
		/// Frees the document from the previous call, then parses a new one and keeps it in
		/// FLoadedDocument after returning, because the output nodes are cloned from it; the next
		/// call or cleanup frees it. Errors follow the same handler rule as the canonicalization
		/// transform.
		/// </summary>
		public override short TransformData(byte[] Data)
		{
			short result;
			ClearData();
			try
			{
				object TempObj = FLoadedDocument;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				FLoadedDocument = (SBXMLCore.TElXMLDOMDocument) TempObj;
				FLoadedDocument = SBXMLTransform.__Global.LoadDocumentFromData(Data);
				result = TransformData(FLoadedDocument.DocumentElement, null);
			}
			catch(Exception E)
			{
bool stopFlag = SBUtils.__Global.DefaultExceptionHandler(E);
				if (stopFlag)
				{
					throw;
				}
				else
				{
					throw new SBXMLDefs.EElXMLTransformError(725514, "Cann't apply {0} transform to binary data. ({1})", "Enveloped Signature", E.Message);
				}
			}
			return result;
		}

		public override short TransformData(SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLDOMNode Reference)
		{
			short result;
			ClearData();
			if (Node == null)
			{
				return 2;
			}
			// A document element with no Reference is handled through its document's full child
			// list, so siblings such as comments are kept and the result is 4 rather than 2.
			if ((Reference == null) && (Node.ParentNode != null) && ((short)(Node.ParentNode.NodeType) == 9))
			{
				result = TransformData(Node.ParentNode.ChildNodes, null);
			}
			else
			{
				result = 2;
				FTransformedNode = TransformNode(Node);
				if (Reference != null)
				{
					FReferenceNode = Reference;
				}
				else
				{
					// Without an explicit Reference, the parent of the input node becomes the
					// reference node.
					FReferenceNode = Node.ParentNode;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns 4 in every case; a null or empty list leaves all output unset. The copies are
		/// appended under a placeholder element named " " created in the first node's document, and
		/// FTransformedNodes lists that placeholder's children.
		/// </summary>
		public override short TransformData(SBXMLCore.TElXMLDOMNodeList Nodes, SBXMLCore.TElXMLDOMNode[] Reference)
		{
			short result;
			ClearData();
			SBXMLCore.TElXMLDOMNode NewNode;
			int i;
			result = 4;
			if ((Nodes == null) || (Nodes.Length <= 0))
			{
				return result;
			}
			NewNode = Nodes.get_Item(0).OwnerDocument.CreateElement(" ");
			FTransformedNodes = new SBXMLCore.TElXMLDOMNodeList(NewNode, true);
			FReferenceNodes = new SBXMLCore.TElXMLDOMNode[Nodes.Length];
			// The bound is raised by one before the do-while, so for a length of 3 the loop runs i
			// = 0, 1, 2 and stops when i reaches 3.
			int sTemp = Nodes.Length;
			int sTempLength = sTemp - 1;
			i = 0;
			if (i <= sTempLength)
			{
				sTempLength++;
				do
				{
					SBXMLCore.TElXMLDOMNode RNode = TransformNode(Nodes.get_Item(i));
					// A node that is itself a removed Signature yields null, and its
					// FReferenceNodes slot then stays null.
					if (RNode != null)
					{
						NewNode.AppendChild(RNode);
						SBXMLCore.TElXMLDOMNode[] sTemp0 = Reference;
						int sTempLength0 = (sTemp0 == null ? 0 : ((Array) (sTemp0)).Length);
						// A non-empty Reference array is read by the same index as Nodes, so it
						// needs at least as many entries as the list.
						if (sTempLength0 > 0)
						{
							FReferenceNodes[i] = Reference[i];
						}
						else
						{
							FReferenceNodes[i] = Nodes.get_Item(i).ParentNode;
						}
					}
					i++;
				}
				while (!(i == sTempLength));
			}
			return result;
		}

		/// <summary>
		/// Elements containing no removable Signature, and all non-element nodes, are deep-cloned;
		/// otherwise CopyNode rebuilds the element without them, which gives null when Node is
		/// itself a removed Signature.
		/// </summary>
		public SBXMLCore.TElXMLDOMNode TransformNode(SBXMLCore.TElXMLDOMNode Node)
		{
			SBXMLCore.TElXMLDOMNode result;
			if (Node == null)
			{
				result = null;
				return result;
			}
			if (!(Node is SBXMLCore.TElXMLDOMElement) || !NodeIsSignature((Node as SBXMLCore.TElXMLDOMElement)))
			{
				result = Node.CloneNode(true);
			}
			else
			{
				result = this.CopyNode((Node as SBXMLCore.TElXMLDOMElement));
			}
			return result;
		}

		public override SBXMLTransform.TElXMLTransform.MetaClass GetMetaClass()
		{
			return SBXMLTransform.TElXMLEnvelopedSignatureTransform.MetaClass.fInstance;
		}

		/// <summary>
		/// Walks up from FXMLElement and reports whether Element is that element or one of its
		/// ancestors; with FXMLElement null it is always false.
		/// </summary>
		private bool ParentSignature(SBXMLCore.TElXMLDOMElement Element)
		{
			SBXMLCore.TElXMLDOMNode Temp;
			bool result = false;
			Temp = FXMLElement;
			while (Temp != null)
			{
				if (Element == Temp)
				{
					result = true;
					break;
				}
				Temp = Temp.ParentNode;
			}
			return result;
		}
		
		/// <summary>
		/// Depth-first search that stops at the first removable Signature found at or below
		/// Element; a Signature that strict mode keeps returns false without its children being
		/// searched.
		/// </summary>
		private bool NodeIsSignature(SBXMLCore.TElXMLDOMElement Element)
		{
			SBXMLCore.TElXMLDOMNode Child;
			bool result = false;
			if (Element == null)
			{
				return result;
			}
			if ((Element.LocalName == "Signature") && (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"))
			{
				if (FStrictMode)
				{
					result = ParentSignature(Element);
				}
				else
				{
					result = true;
				}
			}
			else
			{
				Child = Element.FirstChild;
				while ((Child != null) && (result == false))
				{
					if (Child is SBXMLCore.TElXMLDOMElement)
					{
						result = NodeIsSignature((Child as SBXMLCore.TElXMLDOMElement));
					}
					Child = Child.NextSibling;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Builds a copy of Element that leaves out removable Signature elements at any depth:
		/// elements are shallow-cloned and their element children copied recursively, while
		/// non-element children are deep-cloned.
		/// </summary>
		private SBXMLCore.TElXMLDOMElement CopyNode(SBXMLCore.TElXMLDOMElement Element)
		{
			SBXMLCore.TElXMLDOMNode Child;
			SBXMLCore.TElXMLDOMElement Temp;
			SBXMLCore.TElXMLDOMElement result = null;
			if (Element == null)
			{
				return result;
			}
			// Uses the same removal test as NodeIsSignature, so a Signature kept by strict mode is
			// copied with its children still checked.
			if ((Element.LocalName == "Signature") && (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") && (FStrictMode ? ParentSignature(Element) : true))
			{
				return result;
			}
			result = (Element.CloneNode(false) as SBXMLCore.TElXMLDOMElement);
			Child = Element.FirstChild;
			while (Child != null)
			{
				if (Child is SBXMLCore.TElXMLDOMElement)
				{
					Temp = this.CopyNode((Child as SBXMLCore.TElXMLDOMElement));
					if (Temp != null)
					{
						result.AppendChild(Temp, true);
					}
				}
				else
				{
					result.AppendChild(Child.CloneNode(true));
				}
				Child = Child.NextSibling;
			}
			return result;
		}

	}

}
