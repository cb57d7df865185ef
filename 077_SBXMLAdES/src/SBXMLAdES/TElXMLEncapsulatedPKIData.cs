/*
 * Holds one XAdES EncapsulatedPKIData element, which carries binary PKI data, an optional Id
 * attribute and an ASN.1 encoding code, and converts it to and from XML. LoadFromXML clears the
 * object, checks the element's name and namespace, then reads Id, then the Encoding URI when
 * FVersion is not 1, then the base64 text content. SaveToXML writes the same parts into a newly
 * created element. The encoding is a short code from 1 to 5 that maps to the DER, CER, BER, PER
 * and XER URIs, and 1 (DER) is the value after construction and Clear.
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
	public class TElXMLEncapsulatedPKIData : TElXMLAdESElement
	{
		/// <summary>
		/// Decoded binary content. The Data getter hands out this array itself, so edits through it
		/// change this object.
		/// </summary>
		protected internal byte[] FData;
		protected internal string FID;
		/// <summary>
		/// ASN.1 encoding code: 1 DER, 2 CER, 3 BER, 4 PER, 5 XER, as mapped in LoadFromXML and
		/// SaveToXML.
		/// </summary>
		protected internal short FEncoding;
		protected internal void SetData(byte[] Value)
		{
			FData = SBUtils.__Global.CloneArray(Value);
		}

		protected internal void SetEncoding(short Value)
		{
			// Rejected when FVersion is 1, because for that version neither load nor save touches
			// the Encoding attribute and DER is assumed.
			if (FVersion == 1)
			{
				throw new EElXMLAdESError(726278, "Property not supported in specified XAdES version.");
			}

			FEncoding = Value;
		}

		public TElXMLEncapsulatedPKIData(short AVersion) : this(AVersion, "EncapsulatedPKIData", false)
		{
		}

		public TElXMLEncapsulatedPKIData(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}

		public TElXMLEncapsulatedPKIData(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FID = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FData, 0);
			FEncoding = 1;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FData);
			SBUtils.__Global.ReleaseString(ref FID);
			base.Destroy();
		}

		public override void Assign(TElXMLAdESElement Source)
		{
			// The type is checked before base.Assign, so a mismatched source throws before any
			// field of this object changes.
			if (!(Source is TElXMLEncapsulatedPKIData))
			{
				throw new EElXMLAdESError(726275, "Invalid type cast");
			}

			base.Assign(Source);
			FID = (Source as TElXMLEncapsulatedPKIData).FID;
			FData = SBUtils.__Global.CloneArray((Source as TElXMLEncapsulatedPKIData).FData);
			FEncoding = (Source as TElXMLEncapsulatedPKIData).FEncoding;
		}

		public override void Clear()
		{
			base.Clear();
			FID = SBXMLDefs.__Global.EmptyXMLString;
			SBUtils.__Global.SetLength(ref FData, 0);
			FEncoding = 1;
		}

		public override bool IsEmpty()
		{
			// Encoding does not count toward emptiness. An object with no Id and no data is empty
			// even if it has a non-default encoding.
			return (SBUtils.__Global.Length(FID) == 0) && (SBUtils.__Global.GetLengthInt(FData) == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{

			// Clearing comes before the checks, so a null or wrong element leaves the object reset
			// rather than holding earlier values.
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError(725003, "No XML element available.");
			}

			// The local name is compared case-insensitively but the namespace exactly. For
			// example, "encapsulatedpkidata" in the expected namespace is accepted.
			if (((Element is TElXMLDOMElement) ? SBStrUtils.__Global.StringToLowerInvariant(Element.LocalName) != SBStrUtils.__Global.StringToLowerInvariant(FName) : true) || (Element.NamespaceURI != FNamespaceURI))
			{
				throw new EElXMLAdESError(725009, "Invalid XML element.");
			}

			// Set before parsing, so FXMLElement already points at this element if base64 decoding
			// later throws.
			FXMLElement = Element;
			string lStr = null;
			try
			{
				FID = Element.get_AttribStrings("Id");
				if (FVersion == 1)
				{
					FEncoding = 1;
				}
				else
				{
					lStr = SBStrUtils.__Global.StringTrim(Element.get_AttribStrings("Encoding"));
					// A missing or blank attribute gives DER (1), and an unrecognised URI also
					// falls to DER at the last else. SaveToXML, in contrast, throws on an unknown
					// code.
					if ((SBUtils.__Global.Length(lStr) == 0) || (lStr == "http://uri.etsi.org/01903/v1.2.2#DER"))
					{
						FEncoding = 1;
					}
					else
					{
						if (lStr == "http://uri.etsi.org/01903/v1.2.2#CER")
						{
							FEncoding = 2;
						}
						else
						{
							if (lStr == "http://uri.etsi.org/01903/v1.2.2#BER")
							{
								FEncoding = 3;
							}
							else
							{
								if (lStr == "http://uri.etsi.org/01903/v1.2.2#PER")
								{
									FEncoding = 4;
								}
								else
								{
									if (lStr == "http://uri.etsi.org/01903/v1.2.2#XER")
									{
										FEncoding = 5;
									}
									else
									{
										FEncoding = 1;
									}
								}
							}
						}
					}
				}

				// The element text is read as base64. For example, the text "AQID" yields the
				// three bytes 01 02 03.
				FData = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element));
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


			string lStr = null;
			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;
			// Id is written only when non-empty, so a cleared object produces no Id attribute.
			if (SBUtils.__Global.Length(FID) > 0)
			{
				Result.set_AttribStrings("Id", FID);
			}

			try
			{
				// For version 1 the Encoding attribute is left out, which matches LoadFromXML
				// assuming DER for that version.
				if (FVersion != 1)
				{
					switch (FEncoding)
					{
						case 1:
							lStr = "http://uri.etsi.org/01903/v1.2.2#DER";
							break;
						case 2:
							lStr = "http://uri.etsi.org/01903/v1.2.2#CER";
							break;
						case 3:
							lStr = "http://uri.etsi.org/01903/v1.2.2#BER";
							break;
						case 4:
							lStr = "http://uri.etsi.org/01903/v1.2.2#PER";
							break;
						case 5:
							lStr = "http://uri.etsi.org/01903/v1.2.2#XER";
							break;
						default:
							// A code outside 1 to 5, which the Encoding setter lets through, stops
							// the save. By then Result is already created and stored in
							// FXMLElement, but it is not returned.
							throw new EElXMLAdESError(726277, "ASN.1 data encoding method not supported.");
					}

					Result.set_AttribStrings("Encoding", lStr);
				}

				lStr = SBXMLUtils.__Global.ConvertToBase64String(FData);
				// With a formatter the base64 text is placed through it. Otherwise it is added
				// directly as the element's text.
				if (Formatter != null)
				{
					Formatter.AppendText(Result, lStr, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(lStr, Result);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref lStr);
			}

			return Result;
		}

		public byte[] Data
		{
			get
			{
				return FData;
			}
			set
			{
				SetData(value);
			}
		}

		public string ID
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

		public short Encoding
		{
			get
			{
				return FEncoding;
			}
			set
			{
				SetEncoding(value);
			}
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.Instance;
		}

		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLEncapsulatedPKIData.MetaClass fInstance = new TElXMLEncapsulatedPKIData.MetaClass();
			static public TElXMLEncapsulatedPKIData.MetaClass Instance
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
					return typeof(TElXMLEncapsulatedPKIData);
				}
			}

			public object @new(short AVersion)
			{
				return new TElXMLEncapsulatedPKIData(AVersion);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLEncapsulatedPKIData(AVersion, AName);
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLEncapsulatedPKIData(AVersion, AName, SupportedV141);
			}
		}

	}
}
