/*
 * Defines KeyInfo payload holders for XML security. A base item has XML hooks that do nothing. Key
 * data records whether it owns its resources and keeps an optional crypto provider manager. HMAC
 * and symmetric variants each create a key material object and free it later. Each key data type
 * has a nested MetaClass singleton, returned by its GetMetaClass override, whose @new overloads
 * build an instance of that exact type, so code holding only a metaclass can create the matching
 * subclass. The key derivation classes read and write an xenc11 KeyDerivationMethod element, and
 * the PBKDF2 variant adds a PBKDF2-params child and turns a shared secret into key bytes through
 * PKCS#5 derivation.
 */
using System;

using SBUtils;
using SBConstants;

using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;

using SBCryptoProv;

namespace SBXMLSec
{
	/// <summary>
	/// Base for KeyInfo entries: LoadFromXML does nothing and SaveToXML returns null, so a subclass
	/// that doesn't override them contributes no element when saved.
	/// </summary>
	public class TElXMLKeyInfoItem : TSBDisposableBase
	{
		protected internal virtual void LoadFromXML(TElXMLDOMNode Element)
		{
		}

		protected internal virtual TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter
			 Formatter = null)
		{
			return null;
		}
	}

	public class TElXMLKeyInfoData : TElXMLKeyInfoItem
	{
		/// <summary>
		/// Kept only as a reference: Destroy sets it to null without freeing it, and the
		/// single-argument constructor leaves it null.
		/// </summary>
		protected TElCustomCryptoProviderManager FCryptoProviderManager;

		protected bool FOwnResources;

		public TElXMLKeyInfoData(bool AOwnResources)
		{
			FOwnResources = AOwnResources;
			FCryptoProviderManager = null;
		}

		public TElXMLKeyInfoData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			FOwnResources = AOwnResources;
			FCryptoProviderManager = Manager;
		}

		public override void Destroy()
		{
			FCryptoProviderManager = null;
			base.Destroy();
		}

		public bool OwnResources
		{
			get
			{
				return FOwnResources;
			}

			set
			{
				FOwnResources = value;
			}
		}		

		public virtual TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoData.MetaClass.fInstance;
		}

		public class MetaClass
		{
			internal static readonly TElXMLKeyInfoData.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElXMLKeyInfoData.MetaClass();
			}

			public MetaClass()
			{
			}

			public static TElXMLKeyInfoData.MetaClass Instance
			{
				get
				{
					return TElXMLKeyInfoData.MetaClass.fInstance;
				}
			}

			public virtual Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoData);
				}
			}

			public virtual object @new(bool AOwnResources)
			{
				return new TElXMLKeyInfoData(AOwnResources);
			}

			public virtual object @new(bool AOwnResources, TElCustomCryptoProviderManager
				 Manager, TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoData(AOwnResources, Manager, Prov);
			}
		}	
	}

	public class TElXMLKeyInfoHMACData : TElXMLKeyInfoData
	{
		/// <summary>
		/// Created in either constructor and freed in Destroy; the object freed is whatever the
		/// field holds at that time, including one assigned through Key.
		/// </summary>
		protected SBHashFunction.TElHMACKeyMaterial FKey;

		public TElXMLKeyInfoHMACData(bool OwnResources) : base(OwnResources)
		{
			FKey = new SBHashFunction.TElHMACKeyMaterial((TElCustomCryptoProvider)null);
		}

		public TElXMLKeyInfoHMACData(bool AOwnResources, TElCustomCryptoProviderManager
			 Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FKey = new SBHashFunction.TElHMACKeyMaterial(Manager, Prov);
		}
		
		public override void Destroy()
		{
			// FreeAndNil takes an object by ref, so the typed field goes through an object local,
			// and the local's value after the call is written back to the field.
			object TempObject = FKey;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FKey = (SBHashFunction.TElHMACKeyMaterial)TempObject;
			base.Destroy();	
		}
		
		/// <summary>
		/// The setter only swaps the reference; because Destroy frees whatever is held, an assigned
		/// key material becomes owned by this instance.
		/// </summary>
		public SBHashFunction.TElHMACKeyMaterial Key
		{
			get
			{
				return FKey;
			}
			set
			{
				FKey = value;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoHMACData.MetaClass.fInstance;
		}	
	
		public new class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			internal static readonly TElXMLKeyInfoHMACData.MetaClass fInstance;

			static MetaClass()
			{
				fInstance = new TElXMLKeyInfoHMACData.MetaClass();
			}

			public MetaClass()
			{
			}

			public static new TElXMLKeyInfoHMACData.MetaClass Instance
			{
				get
				{
					return TElXMLKeyInfoHMACData.MetaClass.fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoHMACData);
				}
			}

			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoHMACData(OwnResources);
			}

			public override object @new(bool AOwnResources, TElCustomCryptoProviderManager
				 Manager, TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoHMACData(AOwnResources, Manager, Prov);
			}
		}	
	}

	public class TElXMLKeyInfoSymmetricData : TElXMLKeyInfoData
	{
		/// <summary>
		/// Same ownership as the HMAC variant: built in the constructor, and whatever the field
		/// holds when Destroy runs is freed.
		/// </summary>
		protected SBSymmetricCrypto.TElSymmetricKeyMaterial FKey;

		public TElXMLKeyInfoSymmetricData(bool OwnResources) : base(OwnResources)
		{
			FKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
		}

		public TElXMLKeyInfoSymmetricData(bool AOwnResources, TElCustomCryptoProviderManager
			 Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FKey = new SBSymmetricCrypto.TElSymmetricKeyMaterial(Manager, Prov);
		}

		public override void Destroy()
		{
			object TempObject = FKey;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FKey = (SBSymmetricCrypto.TElSymmetricKeyMaterial)TempObject;
			base.Destroy();
		}

		public SBSymmetricCrypto.TElSymmetricKeyMaterial Key
		{
			get
			{
				return FKey;
			}
			set
			{
				FKey = value;
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoSymmetricData.MetaClass.fInstance;
		}

		public new class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			internal static readonly TElXMLKeyInfoSymmetricData.MetaClass fInstance;

			public MetaClass()
			{
			}

			public static new TElXMLKeyInfoSymmetricData.MetaClass Instance
			{
				get
				{
					return TElXMLKeyInfoSymmetricData.MetaClass.fInstance;
				}
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoSymmetricData);
				}
			}

			/// <summary>
			/// The static constructor sets fInstance before any member of this MetaClass is used,
			/// wherever it sits in the class body.
			/// </summary>
			static MetaClass()
			{
				fInstance = new TElXMLKeyInfoSymmetricData.MetaClass();
			}

			public override object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoSymmetricData(OwnResources);
			}

			public override object @new(bool AOwnResources, TElCustomCryptoProviderManager
				 Manager, TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoSymmetricData(AOwnResources, Manager, Prov);
			}
		}
	}

	public class TElXMLKeyInfoKeyDerivationMethod : TElXMLCustomElement
	{
		/// <summary>
		/// Empty until LoadFromXML reads the Algorithm attribute; a subclass can put its own URI
		/// here in its constructor.
		/// </summary>
		protected string FAlgorithm;

		public TElXMLKeyInfoKeyDerivationMethod() : base()
		{
			FAlgorithm = SBStrUtils.__Global.EmptyString;
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseString(ref FAlgorithm);
			base.Destroy();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			if (Element == null)
				throw new EElXMLError(725003, "No XML element available.");
			// Because && binds tighter than ||, the element is rejected when its local name
			// differs, or when its namespace isn't xenc11 and its prefix isn't xenc11 either; a
			// KeyDerivationMethod with prefix xenc11 therefore passes under any namespace.
			if (Element.LocalName != "KeyDerivationMethod" || Element.NamespaceURI
				 != "http://www.w3.org/2009/xmlenc11#" && Element.Prefix != "xenc11")
				throw new EElXMLError(725009, "Invalid XML element.");
			// The attribute text is taken as given, with no check against known algorithms;
			// PBKDF2's LoadFromXML compares it afterwards.
			FAlgorithm = Element.get_AttribStrings("Algorithm");
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter
			 Formatter)
		{
			if (Document == null)
				throw new EElXMLError(725002, "No XML document available.");

			// Created in the xenc11 namespace with only a local name, so no prefix is set here.
			TElXMLDOMElement Result = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#",
				"KeyDerivationMethod");
			Result.SetAttribute("Algorithm", FAlgorithm);
			return Result;
		}

		public virtual byte[] Derive(byte[] SharedSecret, int KeyDataLen)
		{
			byte[] Result = null;
			return Result;
		}

		public string Algorithm
		{
			get
			{
				return FAlgorithm;
			}
		}
	}

	public class TElXMLKeyInfoPBKDF2DerivationMethod : TElXMLKeyInfoKeyDerivationMethod
	{
		/// <summary>
		/// Salt and PRF objects are created in the constructor and freed in Destroy; their setters
		/// only swap the reference, so whatever is held at Destroy time gets freed.
		/// </summary>
		protected TElXMLPBKDF2Salt FSalt;

		protected uint FIterationCount;

		/// <summary>
		/// Key length in bytes: Derive multiplies it by 8 before calling DeriveKey.
		/// </summary>
		protected uint FKeyLength;

		protected TElXMLPRFAlgorithmIdentifierType FPRFAlgorithm;

		public TElXMLKeyInfoPBKDF2DerivationMethod() : base()
		{
			FSalt = new TElXMLPBKDF2Salt();
			FPRFAlgorithm = new TElXMLPRFAlgorithmIdentifierType();
			FIterationCount = 0;
			FKeyLength = 0;
			// Overwrites the empty algorithm set by the base constructor, so SaveToXML writes the
			// PBKDF2 URI.
			FAlgorithm = "http://www.w3.org/2009/xmlenc11#pbkdf2";
		}

		public override void Destroy()
		{
			object TempObject = FSalt;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FSalt = (TElXMLPBKDF2Salt)TempObject;
			TempObject = FPRFAlgorithm;
			SBUtils.__Global.FreeAndNil(ref TempObject);
			FPRFAlgorithm = (TElXMLPRFAlgorithmIdentifierType)TempObject;
			base.Destroy();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement TempElement;
			TElXMLDOMElement TempElementRoot;

			// The base call checks the element and reads Algorithm; that URI must then equal the
			// PBKDF2 one, otherwise 725009 is raised.
			base.LoadFromXML(Element);

			if (!SBStrUtils.__Global.StringEquals(FAlgorithm, "http://www.w3.org/2009/xmlenc11#pbkdf2"))
				throw new EElXMLError(725009, "Invalid XML element.");

			// Each child below is required, and a missing one raises 725009; fields read before
			// the failure keep their new values.
			TempElementRoot = SBXMLUtils.__Global.FindElementByName(Element, "PBKDF2-params"
				, "http://www.w3.org/2009/xmlenc11#");
			if (TempElementRoot == null)
				throw new EElXMLError(725009, "Invalid XML element.");

			TempElement = SBXMLUtils.__Global.FindElementByName(TempElementRoot, "IterationCount"
				, "http://www.w3.org/2009/xmlenc11#");
			if (TempElement == null)
				throw new EElXMLError(725009, "Invalid XML element.");
			FIterationCount = (uint)SBStrUtils.__Global.StrToInt(TempElement.TextContent);

			TempElement = SBXMLUtils.__Global.FindElementByName(TempElementRoot, "KeyLength"
				, "http://www.w3.org/2009/xmlenc11#");
			if (TempElement == null)
				throw new EElXMLError(725009, "Invalid XML element.");
			FKeyLength = (uint)SBStrUtils.__Global.StrToInt(TempElement.TextContent);

			// Both fields are unsigned, so this rejects only zero; it runs before Salt and PRF are
			// loaded, so those stay untouched on this failure.
			if ((FIterationCount <= 0) || (FKeyLength <= 0))
				throw new EElXMLError(725009, "Invalid XML element.");

			TempElement = SBXMLUtils.__Global.FindElementByName(TempElementRoot, "Salt"
				, "http://www.w3.org/2009/xmlenc11#");
			if (TempElement == null)
				throw new EElXMLError(725009, "Invalid XML element.");
			FSalt.LoadFromXML(TempElement);

			TempElement = SBXMLUtils.__Global.FindElementByName(TempElementRoot, "PRF"
				, "http://www.w3.org/2009/xmlenc11#");
			if (TempElement == null)
				throw new EElXMLError(725009, "Invalid XML element.");
			FPRFAlgorithm.LoadFromXML(TempElement);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter
			 Formatter)
		{
			TElXMLDOMElement Result;
			TElXMLDOMElement TempElement;
			TElXMLDOMElement TempElementRoot;

			// Checked before any element is created, so a zero count or length fails with 725009
			// even when Document is null.
			if ((FIterationCount <= 0) || (FKeyLength <= 0))
				throw new EElXMLError(725009, "Invalid XML element.");

			// The base builds KeyDerivationMethod with the Algorithm attribute and throws 725002
			// on a null Document; PBKDF2-params is appended beneath it.
			Result = base.SaveToXML(Document, Formatter);

			TempElementRoot = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "PBKDF2-params"
				);
			Result.AppendChild(TempElementRoot);

			// Children are written as Salt, IterationCount, KeyLength, PRF; LoadFromXML looks each
			// one up by name, so reading doesn't depend on this order.
			TempElement = FSalt.SaveToXML(Document, Formatter);
			TempElementRoot.AppendChild(TempElement);

			TempElement = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "IterationCount"
				);
			TempElement.TextContent = SBStrUtils.__Global.IntToStr(FIterationCount);
			TempElementRoot.AppendChild(TempElement);

			TempElement = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "KeyLength"
				);
			TempElement.TextContent = SBStrUtils.__Global.IntToStr(FKeyLength);
			TempElementRoot.AppendChild(TempElement);

			TempElement = FPRFAlgorithm.SaveToXML(Document, Formatter);
			TempElementRoot.AppendChild(TempElement);

			return Result;
		}

		/// <summary>
		/// SharedSecret is the password input, and the output size comes from KeyLength in bytes
		/// times 8: KeyLength 32 passes 256 to DeriveKey.
		/// </summary>
		public override byte[] Derive(byte[] SharedSecret, int KeyDataLen)
		{
			SBPKCS5.TElPKCS5PBE PKCS5PBE;
			string TempString;

			// The constructor's algorithm arguments are fixed; the pseudo-random function is then
			// replaced according to the PRF element's URI.
			PKCS5PBE = new SBPKCS5.TElPKCS5PBE(SBConstants.__Global.SB_ALGORITHM_CNT_AES128, SBConstants.__Global.SB_ALGORITHM_DGST_SHA256, true);
			try
			{
				// Only the four HMAC URIs listed are accepted, each selecting its own
				// PseudoRandomFunction code; any other URI throws 725763 before derivation starts.
				TempString = FPRFAlgorithm.Algorithm;
				if (SBStrUtils.__Global.StringEquals(TempString, "http://www.w3.org/2000/09/xmldsig#hmac-sha1"))
					PKCS5PBE.PseudoRandomFunction = 29441;
				else if (SBStrUtils.__Global.StringEquals(TempString, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256"))
					PKCS5PBE.PseudoRandomFunction = 29443;
				else if (SBStrUtils.__Global.StringEquals(TempString, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha384"))
					PKCS5PBE.PseudoRandomFunction = 29444;
				else if (SBStrUtils.__Global.StringEquals(TempString, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512"))
					PKCS5PBE.PseudoRandomFunction = 29445;
				else
					throw new EElXMLError(725763, "Hash algorithm not supported");

				PKCS5PBE.Salt = FSalt.Specified;
				// The unsigned iteration count is cast to int for the PBE object.
				PKCS5PBE.IterationCount = (int)FIterationCount;
				return PKCS5PBE.DeriveKey(SharedSecret, (int)(FKeyLength * 8));
			}
			finally
			{
				// The finally block frees the PBE object whether DeriveKey returns or any step
				// throws, including the unsupported-PRF error.
				object TempObject = PKCS5PBE;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				PKCS5PBE = (SBPKCS5.TElPKCS5PBE)TempObject;
			}
		}

		public TElXMLPBKDF2Salt Salt
		{
			get
			{
				return FSalt;
			}
			set
			{
				FSalt = value;
			}
		}

		public uint IterationCount
		{
			get
			{
				return FIterationCount;
			}
			set
			{
				FIterationCount = value;
			}
		}

		public uint KeyLength
		{
			get
			{
				return FKeyLength;
			}
			set
			{
				FKeyLength = value;
			}
		}

		public TElXMLPRFAlgorithmIdentifierType PRFAlgorithm
		{
			get
			{
				return FPRFAlgorithm;
			}
			set
			{
				FPRFAlgorithm = value;
			}
		}
	}
}
