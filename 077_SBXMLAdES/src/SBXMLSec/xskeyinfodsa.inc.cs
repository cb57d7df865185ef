/*
 * Maps a DSA public key between the XML-DSig KeyValue/DSAKeyValue element and an owned
 * TElDSAKeyMaterial object, keeping the decoded component bytes in fields. LoadFromXML fills the
 * fields from the child elements and, when P, Q, G and Y are all present, imports them into the
 * key material. Update goes the other way, copying P, Q, G and Y out of the key material.
 * SaveToXML writes only from the fields, so Update must run after any change to the key material
 * or stale values are written. The nested MetaClass supplies a singleton and factory methods so
 * base-class code can create this type.
 */
using System;
using SBPublicKeyCrypto;
using SBUtils;
using SBConstants;
using SBXMLCore;
using SBXMLDefs;
using SBRSA;
using SBXMLUtils;

namespace SBXMLSec
{
	public class TElXMLKeyInfoDSAData : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Key material owned by this object: created in each constructor and freed in Destroy.
		/// </summary>
		protected internal TElDSAKeyMaterial FDSAKeyMaterial;
		/// <summary>
		/// Decoded component bytes. Each is emptied at the start of LoadFromXML and set only when a
		/// matching child element is read, so an absent element leaves it empty.
		/// </summary>
		protected internal byte[] FSeed;
		protected internal byte[] FPgenCounter;
		protected internal byte[] FG;
		protected internal byte[] FY;
		protected internal byte[] FP;
		protected internal byte[] FQ;
		protected internal byte[] FJ;

		/// <summary>
		/// Reads a KeyValue element that holds DSAKeyValue. The element is accepted when its
		/// namespace is the XML-DSig one or, failing that, when its prefix is 'ds'; any other node
		/// kind or name raises EElXMLError.
		/// </summary>
		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			TElXMLDOMElement ValueElement;
			TElXMLDOMNode Child;
			byte[] DataLoaded = null;
			// Clear all components first so values from an earlier load never survive a failed or
			// partial one.
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FQ, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue" || 
				Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			ValueElement = __Global.FindChildElementSig(Element as TElXMLDOMElement, "DSAKeyValue");
			if (ValueElement == null)
			{
				throw new EElXMLError(725010, "XML element '{0}' not found.", "DSAKeyValue");
			}
			try
			{
				Child = ValueElement.FirstChild;
				while (Child != null)
				{
					// Only element nodes (type 1) in the signature namespace or with prefix 'ds'
					// are read. Text (3) and comment (8) nodes such as whitespace are skipped, and
					// anything else, including elements from another namespace, is rejected.
					if (Child.NodeType == 1 && 
						(Child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Child.Prefix == "ds"))
					{
						// A repeated element overwrites the earlier value, so the last one wins.
						DataLoaded = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Child as TElXMLDOMElement));
						if (Child.LocalName == "P")
						{
							FP = DataLoaded;
						}
						else if (Child.LocalName == "Q")
						{
							FQ = DataLoaded;
						}
						else if (Child.LocalName == "G")
						{
							FG = DataLoaded;
						}
						else if (Child.LocalName == "Y")
						{
							FY = DataLoaded;
						}
						else if (Child.LocalName == "J")
						{
							FJ = DataLoaded;
						}
						else if (Child.LocalName == "Seed")
						{
							FSeed = DataLoaded;
						}
						else if (Child.LocalName == "PgenCounter")
						{
							FPgenCounter = DataLoaded;
						}
						else
						{
							throw new EElXMLError(725009, "Invalid XML element.");
						}
					}
					else if (Child.NodeType != 3 && Child.NodeType != 8)
					{
						throw new EElXMLError(725008, "Invalid XML node.");
					}
					Child = Child.NextSibling;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref DataLoaded);
			}
			// Y is the only required component; a missing Y fails even when the domain parameters
			// are present.
			if (FY == null || FY.Length <= 0)
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			// Without all of P, Q and G the fields keep what was read but nothing is imported, so
			// the key material stays as it was before the call.
			if (FP == null || FP.Length <= 0 || FQ == null || FQ.Length <= 0 || FG == null || FG.Length <= 0)
			{
				return;
			}
			FDSAKeyMaterial.ImportPublicKey(FP, 0, FP.Length, FQ, 0, FQ.Length, FG, 0, FG.Length, FY, 0, FY.Length);
		}

		/// <summary>
		/// Builds a detached KeyValue element containing DSAKeyValue from the field values, not
		/// from the key material; the caller must insert the returned node into the document.
		/// </summary>
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, 
			TElXMLCustomFormatter Formatter = null)
		{
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			string PBase64 = null;
			string QBase64 = null;
			string GBase64 = null;
			string YBase64 = null;
			string JBase64 = null;
			string SeedBase64 = null;
			string CounterBase64 = null;
			TElXMLDOMElement NewNode;
			TElXMLDOMElement ChildNode;
			TElXMLDOMNode KeyValNode;
			try
			{
				// Each component passes through ToCryptoBinary before Base64 encoding; a component
				// whose Base64 text comes out empty gets no child element.
				PBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FP));
				QBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FQ));
				GBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FG));
				YBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FY));
				JBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FJ));
				SeedBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FSeed));
				CounterBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FPgenCounter));
				KeyValNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
				NewNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DSAKeyValue");
				// With a formatter, KeyValue is pushed before the children are added and popped
				// before DSAKeyValue is appended to it, so Push and Pop must stay paired around
				// the child steps.
				if (Formatter != null)
				{
					Formatter.Push(KeyValNode as TElXMLDOMElement);
				}
				// Children are written in the fixed order P, Q, G, Y, J, Seed, PgenCounter.
				if (PBase64 != null && PBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "P");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, PBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(PBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (QBase64 != null && QBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Q");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, QBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(QBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (GBase64 != null && GBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "G");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, GBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(GBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (YBase64 != null && YBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Y");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, YBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(YBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (JBase64 != null && JBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "J");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, JBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(JBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (SeedBase64 != null && SeedBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Seed");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, SeedBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(SeedBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (CounterBase64 != null && CounterBase64.Length > 0)
				{
					ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "PgenCounter");
					if (Formatter != null)
					{
						Formatter.AppendElementWithText(NewNode, ChildNode, CounterBase64, 1);
					}
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(CounterBase64, ChildNode);
						NewNode.AppendChild(ChildNode);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(KeyValNode as TElXMLDOMElement, NewNode);
				}
				else
				{
					KeyValNode.AppendChild(NewNode);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref PBase64);
				SBUtils.__Global.ReleaseString(ref QBase64);
				SBUtils.__Global.ReleaseString(ref GBase64);
				SBUtils.__Global.ReleaseString(ref YBase64);
				SBUtils.__Global.ReleaseString(ref JBase64);
				SBUtils.__Global.ReleaseString(ref SeedBase64);
				SBUtils.__Global.ReleaseString(ref CounterBase64);
			}
			return KeyValNode;
		}

		/// <summary>
		/// Creates the key material and sets every component to zero length.
		/// </summary>
		public TElXMLKeyInfoDSAData(bool OwnResources) : base(OwnResources)
		{
			FDSAKeyMaterial = new TElDSAKeyMaterial();
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FQ, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);
		}

		/// <summary>
		/// Same as the other constructor, but the key material is created with the given manager
		/// and provider.
		/// </summary>
		public TElXMLKeyInfoDSAData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FDSAKeyMaterial = new TElDSAKeyMaterial(Manager, Prov);
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FQ, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);
		}

		/// <summary>
		/// Frees the key material through an object temporary because FreeAndNil takes its argument
		/// by reference; the field receives whatever is left in the temporary.
		/// </summary>
		public override void Destroy()
		{
			object tmpObject = FDSAKeyMaterial;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FDSAKeyMaterial = (TElDSAKeyMaterial)tmpObject;
			SBUtils.__Global.ReleaseArray(ref FP);
			SBUtils.__Global.ReleaseArray(ref FQ);
			SBUtils.__Global.ReleaseArray(ref FG);
			SBUtils.__Global.ReleaseArray(ref FY);
			SBUtils.__Global.ReleaseArray(ref FJ);
			SBUtils.__Global.ReleaseArray(ref FSeed);
			SBUtils.__Global.ReleaseArray(ref FPgenCounter);
			base.Destroy();
		}

		/// <summary>
		/// Refreshes the fields from the key material so a following SaveToXML writes the current
		/// key. J, Seed and PgenCounter are emptied because nothing is copied into them here.
		/// </summary>
		public void Update()
		{
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);
			// If any copy throws, the four components are reset to empty and the exception is
			// rethrown. For example, a failure while reading G would otherwise leave new P and Q
			// beside old G and Y.
			try
			{
				FP = SBUtils.__Global.CloneArray(FDSAKeyMaterial.P);
				FQ = SBUtils.__Global.CloneArray(FDSAKeyMaterial.Q);
				FG = SBUtils.__Global.CloneArray(FDSAKeyMaterial.G);
				FY = SBUtils.__Global.CloneArray(FDSAKeyMaterial.Y);
			}
			catch (Exception)
			{
				SBUtils.__Global.SetLength(ref FP, 0);
				SBUtils.__Global.SetLength(ref FQ, 0);
				SBUtils.__Global.SetLength(ref FG, 0);
				SBUtils.__Global.SetLength(ref FY, 0);
				throw;
			}
		}

		/// <summary>
		/// Exposes the owned key material itself, not a copy; it is freed by Destroy.
		/// </summary>
		public TElDSAKeyMaterial DSAKeyMaterial
		{
			get
			{
				return FDSAKeyMaterial;
			}
		}

		/// <summary>
		/// Returns the field array directly, so changes made by the caller alter what SaveToXML
		/// writes.
		/// </summary>
		public byte[] P
		{
			get
			{
				return FP;
			}
		}

		public byte[] Q
		{
			get
			{
				return FQ;
			}
		}

		public byte[] G
		{
			get
			{
				return FG;
			}
		}

		public byte[] Y
		{
			get
			{
				return FY;
			}
		}

		public byte[] J
		{
			get
			{
				return FJ;
			}
		}

		public byte[] Seed
		{
			get
			{
				return FSeed;
			}
		}

		public byte[] PgenCounter
		{
			get
			{
				return FPgenCounter;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			internal static readonly TElXMLKeyInfoDSAData.MetaClass fInstance;
			public MetaClass() : base() {}
			public static MetaClass Instance
			{
				get
				{
					return TElXMLKeyInfoDSAData.MetaClass.fInstance;
				}
			}
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoDSAData);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoDSAData(OwnResources);
			}

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoDSAData(AOwnResources, Manager, Prov);
			}
		}
	}
}
