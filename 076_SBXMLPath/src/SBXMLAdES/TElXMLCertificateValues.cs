/*
 * Models the XAdES CertificateValues element: an optional Id plus encapsulated X.509 certificates
 * and other certificates, kept in two lists of child objects. LoadFromXML clears the object,
 * checks the element's name (ignoring case) and namespace, reads the Id attribute and sorts each
 * element child into one of the lists, rejecting any other element name. SaveToXML rebuilds the
 * element with the Id only when one is set, and writes all encapsulated certificates before all
 * other certificates, either directly or through an optional formatter. A nested MetaClass
 * singleton reports the type and builds new instances.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBX509;
using SBPKCS10;
using SBCMS;
using SBConstants;
using SBAttrCert;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElXMLCertificateValues : TElXMLAdESElement
	{
		/// <summary>
		/// Clear sets this to the empty string, not null; IsEmpty and SaveToXML treat both as no
		/// Id.
		/// </summary>
		protected string FID;
		protected TElXMLEncapsulatedPKIDataList FEncapsulatedX509Certificates;
		protected TElXMLAnyTypeList FOtherCertificates;

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLCertificateValues.MetaClass instance;

			public static TElXMLCertificateValues.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLCertificateValues);
				}
			}

			public override object @new(short AVersion, string AName)
			{
				return new TElXMLCertificateValues(AVersion, AName);
			}

			public override object @new(short AVersion)
			{
				return new TElXMLCertificateValues(AVersion);
			}

			static MetaClass()
			{
				instance = new TElXMLCertificateValues.MetaClass();
			}

			protected internal MetaClass()
			{
			}
		}

		public TElXMLCertificateValues(short AVersion) : this(AVersion, "CertificateValues")
		{
		}

		public TElXMLCertificateValues(short AVersion, string AName) : base(AVersion, AName)
		{
			// Both lists are created once and afterwards only emptied, so the properties always
			// return the same non-null instances.
			FEncapsulatedX509Certificates = new TElXMLEncapsulatedPKIDataList();
			FOtherCertificates = new TElXMLAnyTypeList();
		}

		public override void Clear()
		{
			base.Clear();
			FID = "";
			FEncapsulatedX509Certificates.Clear();
			FOtherCertificates.Clear();
		}

		public override bool IsEmpty()
		{
			// An object with only an Id set is not empty, and saves as an element carrying just
			// that attribute.
			return (FID == null || FID.Length == 0) && FEncapsulatedX509Certificates.Count == 0 && 
				FOtherCertificates.Count == 0;
		}

		/// <summary>
		/// Loads the element from an XML DOM element.
		/// </summary>
		/// <param name="Element">The XML element to load element data from.</param>
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// This runs before the null check, so a failed call still leaves the object cleared.
			Clear();
			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (Element is TElXMLDOMElement && SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || 
				Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;
			FID = Element["Id"];
			TElXMLDOMNode tmpNode;
			tmpNode = Element.FirstChild;
			
			while (tmpNode != null)
			{
				// Only element nodes are examined, so text and comments between children are
				// ignored, but an element with any name other than the two below makes the load
				// fail.
				if (tmpNode.NodeType == 1)
				{
					if (SBUtils.__Global.LowerCase(tmpNode.LocalName) == 
						SBUtils.__Global.LowerCase("EncapsulatedX509Certificate"))
					{
						TElXMLEncapsulatedPKIData newData = null; 
						newData = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedX509Certificate");
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FEncapsulatedX509Certificates.Add(newData);
						}
						catch
						{
							// The failed child is released and the exception rethrown;
							// certificates read before it stay in the lists.
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					else if (SBUtils.__Global.LowerCase(tmpNode.LocalName) == SBUtils.__Global.LowerCase("OtherCertificate"))
					{
						TElXMLAnyType newData = null;
						newData = new TElXMLAnyType(FVersion, "OtherCertificate");
						try 
						{
							newData.LoadFromXML(tmpNode as TElXMLDOMElement);
							FOtherCertificates.Add(newData);
						}
						catch
						{
							object tmpObj = newData;
							SBUtils.__Global.FreeAndNil(ref tmpObj);
							throw;
						}
					}
					else
						throw new EElXMLAdESError("Invalid XML element.");
				}
				tmpNode = tmpNode.NextSibling;
			}
		}

		/// <summary>
		/// Saves the element to an XML DOM element.
		/// </summary>
		/// <param name="Document">XML DOM document object.</param>
		/// <param name="Formatter">Optional XML custom formatter used to append child elements.</param>
		/// <returns>The XML DOM element.</returns>
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");
			TElXMLDOMElement clementElement;
			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			if (FID != null && FID.Length > 0)
				Result["Id"] = FID;
			// Count holds the last index, so an empty list gives -1 and the loop body never runs;
			// with three certificates it runs for i = 0, 1 and 2.
			int Count = FEncapsulatedX509Certificates.Count - 1;
			for (int i = 0; i <= Count; i++)
			{
				// Renaming every item before saving makes it come out as
				// EncapsulatedX509Certificate, even if it was created under another name.
				FEncapsulatedX509Certificates[i].FName = "EncapsulatedX509Certificate";
				if (Formatter != null)
					Formatter.AppendElement(Result, FEncapsulatedX509Certificates[i], Document);
				else 
				{
					clementElement = FEncapsulatedX509Certificates[i].SaveToXML(Document);
					Result.AppendChild(clementElement);
				}
			}
			Count = FOtherCertificates.Count - 1;
			for (int i = 0; i <= Count; i++)
			{
				// Other certificates are likewise written under the fixed name OtherCertificate,
				// and the item keeps that name after the call.
				FOtherCertificates[i].FName = "OtherCertificate";
				if (Formatter != null)
					Formatter.AppendElement(Result, FOtherCertificates[i], Document);
				else 
				{
					clementElement = FOtherCertificates[i].SaveToXML(Document);
					Result.AppendChild(clementElement);
				}
			}
			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLCertificateValues.MetaClass.instance;
		}

		public string ID
		{
			get { return FID; }
			set { FID = value; }
		}

		public TElXMLEncapsulatedPKIDataList EncapsulatedX509Certificates
		{
			get { return  FEncapsulatedX509Certificates; }
		}

		public TElXMLAnyTypeList OtherCertificates
		{
			get { return FOtherCertificates; }
		}
	}
}
