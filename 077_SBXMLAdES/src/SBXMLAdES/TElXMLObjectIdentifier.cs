/*
 * Reads and writes the XAdES ObjectIdentifier element: an identifier string with a qualifier, an
 * optional description and a list of documentation reference strings. Qualifier codes are 1 (no
 * Qualifier attribute), 2 (OIDAsURN) and 3 (OIDAsURI), and any other code or attribute value
 * raises an error. LoadFromXML clears the object, validates the element name and namespace, then
 * looks up the Identifier, Description and DocumentationReferences children. SaveToXML always
 * writes Identifier and writes the other two only when they hold data. Both save paths work either
 * through an optional formatter or by building DOM nodes directly.
 */
using System;
using System.Runtime.CompilerServices;
using SBUtils;
using SBConstants;
using SBX509;
using SBCustomCertStorage;
using SBStringList;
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
	/// <summary>
	/// Encapsulates the XAdES ObjectIdentifier element. 
	/// </summary>
	public class TElXMLObjectIdentifier : TElXMLAdESElement
	{
		protected string FDescription;
		/// <summary>
		/// Created in the constructor and freed in Destroy. The property exposes this same list for
		/// direct editing.
		/// </summary>
		protected TElStringList FDocumentationReferences;
		protected string FIdentifier;
		/// <summary>
		/// 1 means no qualifier, 2 OIDAsURN, 3 OIDAsURI.
		/// </summary>
		protected short FIdentifierQualifier;
		public TElXMLObjectIdentifier(short AVersion) : this(AVersion, "ObjectIdentifier", false)
		{
		}

		public TElXMLObjectIdentifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}

		public TElXMLObjectIdentifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FIdentifier = SBXMLDefs.__Global.EmptyXMLString;
			FIdentifierQualifier = 1;
			FDescription = SBXMLDefs.__Global.EmptyXMLString;
			FDocumentationReferences = new TElStringList();
		}

		public override void Destroy()
		{
			object dummy = FDocumentationReferences;
			SBUtils.__Global.FreeAndNil(ref dummy);
			FDocumentationReferences = (TElStringList)dummy;
			SBUtils.__Global.ReleaseString(ref FIdentifier);
			SBUtils.__Global.ReleaseString(ref FDescription);
			base.Destroy();
		}

		public override void Assign(TElXMLAdESElement Source)
		{
			if (!(Source is TElXMLObjectIdentifier))
			{
				throw new EElXMLAdESError(726275, "Invalid type cast");
			}

			base.Assign(Source);
			FIdentifier = (Source as TElXMLObjectIdentifier).FIdentifier;
			FIdentifierQualifier = (Source as TElXMLObjectIdentifier).FIdentifierQualifier;
			FDescription = (Source as TElXMLObjectIdentifier).FDescription;
			FDocumentationReferences.Text = (Source as TElXMLObjectIdentifier).FDocumentationReferences.Text;
		}

		public override void Clear()
		{
			base.Clear();
			FIdentifier = SBXMLDefs.__Global.EmptyXMLString;
			FIdentifierQualifier = 1;
			FDescription = SBXMLDefs.__Global.EmptyXMLString;
			FDocumentationReferences.Clear();
		}

		public override bool IsEmpty()
		{
			// The qualifier does not count toward emptiness.
			return (SBUtils.__Global.Length(FIdentifier) == 0) && (SBUtils.__Global.Length(FDescription) == 0) && (FDocumentationReferences.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{

			// Clearing first resets all fields, so children missing from the element come out
			// empty and the qualifier comes out as 1.
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError(725003, "No XML element available.");
			}

			if (((Element is TElXMLDOMElement) ? SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) : true) || (Element.NamespaceURI != FNamespaceURI))
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}

			FXMLElement = Element;
			string lStr = null;
			try
			{
				TElXMLDOMElement lChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "Identifier", FNamespaceURI);
				// Identifier is optional on load. When it is absent, FIdentifier stays empty and
				// the qualifier stays 1.
				if (lChild != null)
				{
					FIdentifier = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lChild);
					// The attribute is trimmed and lowercased before matching, so " OIDAsURN " and
					// "oidasurn" both give code 2.
					lStr = SBStrUtils.__Global.StringToLowerInvariant(SBStrUtils.__Global.StringTrim(lChild.get_AttribStrings("Qualifier")));
					if (SBUtils.__Global.Length(lStr) == 0)
					{
						FIdentifierQualifier = 1;
					}
					else
					{
						if (lStr.Equals("oidasurn"))
						{
							FIdentifierQualifier = 2;
						}
						else
						{
							if (lStr.Equals("oidasuri"))
							{
								FIdentifierQualifier = 3;
							}
							else
							{
								// An unknown qualifier aborts the load, and FIdentifier has
								// already been filled by this point.
								throw new EElXMLAdESError(726276, "Qualifier type not supported.");
							}
						}
					}
				}

				lChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "Description", FNamespaceURI);
				if (lChild != null)
				{
					FDescription = SBXMLUtils.__Global.GetStrictTextFromXMLElement(lChild);
				}

				lChild = SBXMLSec.__Global.FindChildElementXAdES(Element, "DocumentationReferences", FNamespaceURI);
				if (lChild != null)
				{
					TElXMLDOMNode lNode = lChild.FirstChild;
					while (lNode != null)
					{
						// Only element nodes (type 1) whose local name matches
						// DocumentationReference in any case are taken. Text, comments and other
						// elements are skipped, and the namespace is not checked here.
						if ((lNode.NodeType == 1) && (SBStrUtils.__Global.StringToLowerInvariant(lNode.LocalName) == SBStrUtils.__Global.StringToLowerInvariant("DocumentationReference")))
						{
							// Entries keep document order. For example, references A then B become
							// entries 0 = A and 1 = B.
							FDocumentationReferences.Add(SBXMLUtils.__Global.GetStrictTextFromXMLElement(lNode as TElXMLDOMElement));
						}

						lNode = lNode.NextSibling;
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref lStr);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{

			if (Document == null)
			{
				throw new EElXMLAdESError(725002, "No XML document available.");
			}


			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			// The Identifier element is written even when FIdentifier is empty.
			TElXMLDOMElement lNode = Document.CreateElementNS(FNamespaceURI, "Identifier");
			// Code 1 writes no attribute. Codes 2 and 3 write the mixed-case forms, and loading
			// accepts either form in any case.
			if (FIdentifierQualifier != 1)
			{
				if (FIdentifierQualifier == 2)
				{
					lNode.set_AttribStrings("Qualifier", "OIDAsURN");
				}
				else
				{
					if (FIdentifierQualifier == 3)
					{
						lNode.set_AttribStrings("Qualifier", "OIDAsURI");
					}
					else
					{
						// An unknown code aborts saving after Result has been created and stored
						// in FXMLElement.
						throw new EElXMLAdESError(726276, "Qualifier type not supported.");
					}
				}
			}

			if (Formatter != null)
			{
				Formatter.AppendElementWithText(Result, lNode, FIdentifier, 0);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(FIdentifier, lNode);
				Result.AppendChild(lNode);
			}

			if (SBUtils.__Global.Length(FDescription) > 0)
			{
				lNode = Document.CreateElementNS(FNamespaceURI, "Description");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(Result, lNode, FDescription, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(FDescription, lNode);
					Result.AppendChild(lNode);
				}
			}

			// The DocumentationReferences element appears only when the list has entries.
			if (FDocumentationReferences.Count > 0)
			{
				lNode = Document.CreateElementNS(FNamespaceURI, "DocumentationReferences");
				if (Formatter != null)
				{
					// The Push before filling the detached lNode and the Pop after it bracket the
					// formatter calls for the inner elements. lNode is attached to Result only
					// once all its children are in place.
					Formatter.Push(Result);
				}

				for (int i = 0; i <= FDocumentationReferences.Count - 1; i++)
				{
					TElXMLDOMElement lTmpNode = Document.CreateElementNS(FNamespaceURI, "DocumentationReference");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(lNode, lTmpNode, FDocumentationReferences.get_Strings(i), 0);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(FDocumentationReferences.get_Strings(i), lTmpNode);
						lNode.AppendChild(lTmpNode);
					}
				}

				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, lNode);
				}
				else
				{
					Result.AppendChild(lNode);
				}
			}

			return Result;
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

		public TElStringList DocumentationReferences
		{
			get
			{
				return FDocumentationReferences;
			}
		}

		public string Identifier
		{
			get
			{
				return FIdentifier;
			}
			set
			{
				FIdentifier = value;
			}
		}

		public short IdentifierQualifier
		{
			get
			{
				return FIdentifierQualifier;
			}
			// Any value is accepted here. Codes other than 1 to 3 are rejected only when SaveToXML
			// runs.
			set
			{
				FIdentifierQualifier = value;
			}
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLObjectIdentifier.MetaClass fInstance = new TElXMLObjectIdentifier.MetaClass();
			static public TElXMLObjectIdentifier.MetaClass Instance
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
					return typeof(TElXMLObjectIdentifier);
				}
			}

			public object @new(short AVersion)
			{
				return new TElXMLObjectIdentifier(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLObjectIdentifier(AVersion, AName);
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLObjectIdentifier(AVersion, AName, SupportedV141);
			}
		}

	}
}
