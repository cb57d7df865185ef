/*
 * Represents a XAdES HashDataInfo element, made of a uri attribute and a chain of transforms, and
 * produces the bytes to be hashed by running that chain over caller-supplied input. LoadFromXML
 * and SaveToXML map the uri attribute to FURI and the Transforms child to FTransformChain. URIData
 * and URINode are not read from or written to XML. A caller sets one of them before GetHashData,
 * which prefers non-empty URIData and otherwise uses URINode.
 */
using System;
using System.Runtime.CompilerServices;
using SBUtils;
using SBConstants;
using SBX509;
using SBCustomCertStorage;
using SBCryptoProv;
using SBRDN;
using SBHashFunction;
using SBMessages;
using SBBlowfish;
using SBAES;
using SBASN1Tree;
using SBCrypto;
using SBXMLCore;
using SBXMLTransform;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLAdES
{
	public class TElXMLHashDataInfo : TElXMLAdESElement
	{
		/// <summary>
		/// Created in the constructor and freed in Destroy.
		/// </summary>
		protected TElXMLTransformChain FTransformChain;
		protected string FURI;
		/// <summary>
		/// Input bytes for GetHashData, stored exactly as given by the setter.
		/// </summary>
		protected byte[] FURIData;
		protected TElXMLDOMNode FURINode;
		public TElXMLHashDataInfo(short AVersion) : this(AVersion, "HashDataInfo", false)
		{
		}

		public TElXMLHashDataInfo(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}

		public TElXMLHashDataInfo(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			// The chain is given this element's namespace URI, the same one used to locate the
			// Transforms child on load.
			FTransformChain = new TElXMLTransformChain(FNamespaceURI);
			FURI = SBXMLDefs.__Global.EmptyXMLString;
		}

		public override void Destroy()
		{
			object dummy = FTransformChain;
			SBUtils.__Global.FreeAndNil(ref dummy);
			FTransformChain = (TElXMLTransformChain)dummy;
			SBUtils.__Global.ReleaseString(ref FURI);
			SBUtils.__Global.ReleaseArray(ref FURIData);
			FURINode = null;
			base.Destroy();
		}

		public override void Clear()
		{
			base.Clear();
			FURI = SBXMLDefs.__Global.EmptyXMLString;
			FTransformChain.Clear();
		}

		public override bool IsEmpty()
		{
			// Empty means no uri and no transforms. URIData and URINode are not considered.
			return (SBUtils.__Global.Length(FURI) == 0) && (FTransformChain.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{

			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError(725003, "No XML element available.");
			}

			// The name is matched case-insensitively and the namespace exactly, as in the other
			// element classes.
			if (((Element is TElXMLDOMElement) ? SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) : true) || (Element.NamespaceURI != FNamespaceURI))
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}

			FXMLElement = Element;
			// The attribute name is lowercase "uri", both when read and when written.
			FURI = Element.get_AttribStrings("uri");
			TElXMLDOMElement lChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "Transforms", FNamespaceURI);
			// Transforms is optional. Without it the chain stays empty after the earlier Clear.
			if (lChild != null)
			{
				FTransformChain.LoadFromXML(lChild);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{

			if (Document == null)
			{
				throw new EElXMLAdESError(725002, "No XML document available.");
			}


			TElXMLDOMElement lChild;
			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			// uri is always written, even when it is empty.
			Result.set_AttribStrings("uri", FURI);
			if (Formatter != null)
			{
				// With a formatter the chain is appended through it. Otherwise the chain saves
				// itself and the result is appended as a child.
				Formatter.AppendElement(Result, FTransformChain, Document);
			}
			else
			{
				lChild = FTransformChain.SaveToXML(Document, Formatter);
				Result.AppendChild(lChild);
			}

			return Result;
		}

		public byte[] GetHashData()
		{

			TElXMLHashDataInfo self = this;
			byte[] Result = null;
			// Non-empty URIData takes precedence: if URIData and URINode are both set, URINode is
			// ignored. Both branches call TransformData with the same second argument, 1.
			if (SBUtils.__Global.GetLengthInt(self.URIData) > 0)
			{
				Result = self.TransformChain.TransformData(self.URIData, 1);
			}
			else
			{
				if (self.URINode != null)
				{
					Result = self.TransformChain.TransformData(self.URINode, 1);
				}
				else
				{
					// Empty or absent URIData together with a null URINode raises an error instead
					// of returning null.
					throw new EElXMLAdESError(725505, "Reference requires a context");
				}
			}

			return Result;
		}

		public TElXMLTransformChain TransformChain
		{
			get
			{
				return FTransformChain;
			}
			set
			{
				FTransformChain = value;
			}
		}

		public string URI
		{
			get
			{
				return FURI;
			}
			set
			{
				FURI = value;
			}
		}

		public byte[] URIData
		{
			get
			{
				return FURIData;
			}
			set
			{
				FURIData = value;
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

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLHashDataInfo.MetaClass fInstance = new TElXMLHashDataInfo.MetaClass();
			static public TElXMLHashDataInfo.MetaClass Instance
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return fInstance;
				}
			}

			public override Type ActualType
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return typeof(TElXMLHashDataInfo);
				}
			}

			public object @new(short AVersion)
			{
				return new TElXMLHashDataInfo(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLHashDataInfo(AVersion, AName);
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLHashDataInfo(AVersion, AName, SupportedV141);
			}
		}

	}
}
