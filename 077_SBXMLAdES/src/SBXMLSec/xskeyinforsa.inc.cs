/*
 * Maps an RSA public key between the XML-DSig KeyValue/RSAKeyValue element and an owned
 * TElRSAKeyMaterial object, keeping the decoded modulus and exponent in fields. LoadFromXML reads
 * both values, encodes them as a public key and loads that into the key material. Update copies
 * them back out of the key material. SaveToXML writes the fields only, so Update must follow any
 * change to the key material before saving. MetaClass gives a singleton and factory methods for
 * this type.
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
	public class TElXMLKeyInfoRSAData : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Key material created by each constructor and freed in Destroy.
		/// </summary>
		protected internal TElRSAKeyMaterial FRSAKeyMaterial;
		protected internal byte[] FExponent;
		protected internal byte[] FModulus;

		/// <summary>
		/// Unlike the DSA loader, both Modulus and Exponent are required and a missing one throws;
		/// on success the key material is reloaded from them.
		/// </summary>
		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			TElXMLDOMElement ValueElement;
			TElXMLDOMNode Child;
			int EncSize = 0;
			byte[] Enc = null;
			SBUtils.__Global.SetLength(ref FModulus, 0);
			SBUtils.__Global.SetLength(ref FExponent, 0);
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue" || 
				Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds")
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			ValueElement = __Global.FindChildElementSig(Element as TElXMLDOMElement, "RSAKeyValue");
			if (ValueElement == null)
			{
				throw new EElXMLError(725010, "XML element '{0}' not found.", "RSAKeyValue");
			}
			try
			{
				Child = ValueElement.FirstChild;
				while (Child != null)
				{
					// XML-DSig elements are read, while whitespace text and comments are skipped.
					// Other nodes, foreign-namespace elements and unknown names are rejected, and
					// a repeated element overwrites the earlier one.
					if (Child.NodeType == 1 && 
						(Child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Child.Prefix == "ds"))
					{
						if (Child.LocalName == "Modulus")
						{
							FModulus = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Child as TElXMLDOMElement));
						}
						else if (Child.LocalName == "Exponent")
						{
							FExponent = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Child as TElXMLDOMElement));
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
				if (FModulus == null || FModulus.Length <= 0 || FExponent == null || FExponent.Length <= 0)
				{
					throw new EElXMLError(725009, "Invalid XML element.");
				}
				// EncodePublicKey is called twice. The first call, with an empty buffer, is used
				// just to obtain EncSize. The buffer is then sized to that length, and the second
				// call does the encoding, whose result is checked.
				EncSize = 0;
				SBRSA.__Global.EncodePublicKey(FModulus, FExponent, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref Enc, ref EncSize, false);
				SBUtils.__Global.SetLength(ref Enc, EncSize);
				if (!SBRSA.__Global.EncodePublicKey(FModulus, FExponent, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref Enc, ref EncSize, false))
				{
					throw new EElPublicKeyCryptoError(725761, "Invalid public key");
				}
				// PEMEncode is cleared before LoadPublic is given the bytes from EncodePublicKey.
				FRSAKeyMaterial.PEMEncode = false;
				FRSAKeyMaterial.LoadPublic(Enc, 0, EncSize);
			}
			finally
			{
				// The temporary encoding is released whether loading succeeds or fails.
				SBUtils.__Global.ReleaseArray(ref Enc);
			}
		}

		/// <summary>
		/// Builds a detached KeyValue element from the fields. Modulus and Exponent are always
		/// written in that order, even when empty, and the caller must insert the returned node.
		/// </summary>
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, 
			TElXMLCustomFormatter Formatter = null)
		{
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			string ModBase64 = null;
			string ExpBase64 = null;
			TElXMLDOMElement NewNode;
			TElXMLDOMElement ChildNode;
			TElXMLDOMNode KeyValNode;
			try
			{
				ModBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FModulus));
				ExpBase64 = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FExponent));
				KeyValNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
				NewNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "RSAKeyValue");
				// KeyValue is pushed on the formatter before the children and popped before
				// RSAKeyValue is appended, so the two calls must stay paired.
				if (Formatter != null)
				{
					Formatter.Push(KeyValNode as TElXMLDOMElement);
				}
				ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Modulus");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(NewNode, ChildNode, ModBase64, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(ModBase64, ChildNode);
					NewNode.AppendChild(ChildNode);
				}
				ChildNode = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Exponent");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(NewNode, ChildNode, ExpBase64, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(ExpBase64, ChildNode);
					NewNode.AppendChild(ChildNode);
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
				SBUtils.__Global.ReleaseString(ref ModBase64);
				SBUtils.__Global.ReleaseString(ref ExpBase64);
			}
			return KeyValNode;
		}

		/// <summary>
		/// Both constructors set the modulus and exponent to zero length; the second also hands the
		/// manager and provider to the key material.
		/// </summary>
		public TElXMLKeyInfoRSAData(bool OwnResources) : base(OwnResources)
		{
			FRSAKeyMaterial = new TElRSAKeyMaterial();
			SBUtils.__Global.SetLength(ref FModulus, 0);
			SBUtils.__Global.SetLength(ref FExponent, 0);
		}

		public TElXMLKeyInfoRSAData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FRSAKeyMaterial = new TElRSAKeyMaterial(Manager, Prov);
			SBUtils.__Global.SetLength(ref FModulus, 0);
			SBUtils.__Global.SetLength(ref FExponent, 0);
		}

		/// <summary>
		/// Frees the key material through an object temporary for FreeAndNil's by-reference
		/// parameter, then releases both arrays.
		/// </summary>
		public override void Destroy()
		{
			object tmpObject = FRSAKeyMaterial;
			SBUtils.__Global.FreeAndNil(ref tmpObject);
			FRSAKeyMaterial = (TElRSAKeyMaterial)tmpObject;
			SBUtils.__Global.ReleaseArray(ref FModulus);
			SBUtils.__Global.ReleaseArray(ref FExponent);
			base.Destroy();
		}

		/// <summary>
		/// Copies the public modulus and exponent out of the key material. If either copy throws,
		/// both fields are reset to empty and the exception is rethrown, so they never hold values
		/// from two different keys.
		/// </summary>
		public void Update()
		{
			try
			{
				FModulus = SBUtils.__Global.CloneArray(FRSAKeyMaterial.PublicModulus);
				FExponent = SBUtils.__Global.CloneArray(FRSAKeyMaterial.PublicExponent);
			}
			catch (Exception)
			{
				SBUtils.__Global.SetLength(ref FModulus, 0);
				SBUtils.__Global.SetLength(ref FExponent, 0);
				throw;
			}
		}

		/// <summary>
		/// Returns the owned key material, not a copy.
		/// </summary>
		public TElRSAKeyMaterial RSAKeyMaterial
		{
			get
			{
				return FRSAKeyMaterial;
			}
		}

		public byte[] Exponent
		{
			get
			{
				return FExponent;
			}
		}

		public byte[] Modulus
		{
			get
			{
				return FModulus;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			internal static readonly TElXMLKeyInfoRSAData.MetaClass fInstance;
			public MetaClass() : base() {}
			public static MetaClass Instance
			{
				get
				{
					return TElXMLKeyInfoRSAData.MetaClass.fInstance;
				}
			}
			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoRSAData);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoRSAData(OwnResources);
			}

			public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoRSAData(AOwnResources, Manager, Prov);
			}
		}
	}
}
