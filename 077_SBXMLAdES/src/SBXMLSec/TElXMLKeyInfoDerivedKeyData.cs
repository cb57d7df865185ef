/*
 * Represents an xenc11 DerivedKey element together with the symmetric key material derived from
 * it. LoadFromXML reads the Id, Type and Recipient attributes and the DerivedKeyName,
 * MasterKeyName and KeyDerivationMethod children. For the method child it creates a ConcatKDF or
 * PBKDF2 object from the Algorithm URI and lets that object parse its own element; SaveToXML
 * writes the same pieces back. Derive hands the shared secret to the current method object and
 * stores the output as the key in FKey, and GenerateIV fills that key material's IV. Both FKey and
 * the method object are freed in Destroy.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using SBXMLDefs;
using SBXMLUtils;
using SBStrUtils;
using SBUtils;
using SBCustomCertStorage;
using System.Security.Cryptography.X509Certificates;
using SBHashFunction;
using SBRandom;
using SBRSA;
using SBASN1Tree;
using SBASN1;
using SBDSA;
using SBCustomCertStorage;
using SBPEM;
using SBPublicKeyCrypto;
using SBConstants;
using SBX509;
using SBX509Ext;
using SBMessages;
using SBCryptoProv;
using SBConstants;
using SBOCSPCommon;
using SBOCSPClient;
using SBX509Ext;
using SBSymmetricCrypto;
using SBXMLCore;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Runtime.Versioning;
using System.Runtime.ExceptionServices;

namespace SBXMLSec
{
	#pragma warning disable 1591, 1573, 1572, 3021

	public class TElXMLKeyInfoDerivedKeyData : TElXMLKeyInfoData
	{

		/// <summary>
		/// Receives the derived bytes in Derive; freed in Destroy.
		/// </summary>
		protected internal TElSymmetricKeyMaterial FKey;

		protected internal String FDerivedKeyName;

		protected internal String FMasterKeyName;

		protected internal String FRecipient;

		protected internal String FId;

		protected internal String FType;

		/// <summary>
		/// Both constructors put a ConcatKDF instance here, so Derive and SaveToXML have a method
		/// even before any load or assignment.
		/// </summary>
		protected internal TElXMLKeyInfoKeyDerivationMethod FKeyDerivationMethod;

		/// <summary>
		/// Singleton metaclass that lets callers create this class through the shared
		/// TElXMLKeyInfoData factory scheme.
		/// </summary>
		public class MetaClass : TElXMLKeyInfoData.MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public MetaClass() : base() {
			}

			public static MetaClass Instance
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
					return typeof(TElXMLKeyInfoDerivedKeyData);
				}
			}

			public override object @new(bool OwnResources)  {
				return new TElXMLKeyInfoDerivedKeyData(OwnResources);
			}

			public override object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)  {
				return new TElXMLKeyInfoDerivedKeyData(AOwnResources, Manager, Prov);
			}
		}

		/// <summary>
		/// The current method is freed before the new one is stored. This object therefore takes
		/// over KDMethod, and the caller must not free it afterwards.
		/// </summary>
		protected internal void SetKeyDerivationMethod(TElXMLKeyInfoKeyDerivationMethod KDMethod) {
			if (FKeyDerivationMethod != null)
			{
				object __tmpFKeyDerivationMethod = FKeyDerivationMethod;
				SBUtils.__Global.FreeAndNil(ref __tmpFKeyDerivationMethod);
				FKeyDerivationMethod = (TElXMLKeyInfoKeyDerivationMethod)__tmpFKeyDerivationMethod;
			}
			FKeyDerivationMethod = KDMethod;
		}

		protected internal override void LoadFromXML(TElXMLDOMNode Element)  {
			String S;
			if (Element == null)
			{
				throw new EElXMLError(725003, "No XML element available.");
			}
			// Since && binds tighter than ||, the element passes if it is a DerivedKey element
			// whose namespace is xenc11 or, failing that, whose prefix is xenc11.
			if (!(Element is TElXMLDOMElement) || Element.LocalName != "DerivedKey" || Element.NamespaceURI != "http://www.w3.org/2009/xmlenc11#" && Element.Prefix != "xenc11")
			{
				throw new EElXMLError(725009, "Invalid XML element.");
			}
			FId = (Element as TElXMLDOMElement).get_AttribStrings("Id");
			FType = (Element as TElXMLDOMElement).get_AttribStrings("Type");
			FRecipient = (Element as TElXMLDOMElement).get_AttribStrings("Recipient");
			TElXMLDOMNode Child = Element.FirstChild;
			while (true)
			{
				if (! (Child != null))
					break;

				// Non-element nodes, and elements with neither the xenc11 namespace nor the xenc11
				// prefix, are skipped. An unknown element inside that namespace throws.
				if (Child.NodeType == TElXMLNodeType.ntElement && (Child.NamespaceURI == "http://www.w3.org/2009/xmlenc11#" || Child.Prefix == "xenc11"))
				{
					if (Child.LocalName == "KeyDerivationMethod")
					{
						// The Algorithm URI picks the concrete class before parsing, and any other
						// URI throws. The chosen object then checks and reads its own element.
						S = (Child as TElXMLDOMElement).get_AttribStrings("Algorithm");
						if (SBStrUtils.__Global.StringEquals(S, "http://www.w3.org/2009/xmlenc11#ConcatKDF"))
						{
							FKeyDerivationMethod = new TElXMLKeyInfoConcatKDFDerivationMethod();
						}
						else
						{
							if (SBStrUtils.__Global.StringEquals(S, "http://www.w3.org/2009/xmlenc11#pbkdf2"))
							{
								FKeyDerivationMethod = new TElXMLKeyInfoPBKDF2DerivationMethod();
							}
							else
							{
								throw new EElXMLError(725009, "Invalid XML element.");
							}
						}
						FKeyDerivationMethod.LoadFromXML(Child as TElXMLDOMElement);
					}
					else
					{
						if (Child.LocalName == "DerivedKeyName")
						{
							FDerivedKeyName = (Child as TElXMLDOMElement).TextContent;
						}
						else
						{
							if (Child.LocalName == "MasterKeyName")
							{
								FMasterKeyName = (Child as TElXMLDOMElement).TextContent;
							}
							else
							{
								throw new EElXMLError(725009, "Invalid XML element.");
							}
						}
					}
				}
				Child = Child.NextSibling;
			}
		}

		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter = null)  {
			if (Document == null)
			{
				throw new EElXMLError(725002, "No XML document available.");
			}
			TElXMLDOMElement Temp;
			TElXMLDOMNode Result = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "DerivedKey");
			SBXMLUtils.__Global.AddPrefixes(Result as TElXMLDOMElement, "xenc11", "http://www.w3.org/2009/xmlenc11#");
			// Id, Type and Recipient are written only when non-empty; the constructors set them to
			// EmptyXMLString.
			if ((FId == null ? 0 : FId.Length) > 0)
			{
				(Result as TElXMLDOMElement).SetAttribute("Id", FId);
			}
			if ((FType == null ? 0 : FType.Length) > 0)
			{
				(Result as TElXMLDOMElement).SetAttribute("Type", FType);
			}
			if ((FRecipient == null ? 0 : FRecipient.Length) > 0)
			{
				(Result as TElXMLDOMElement).SetAttribute("Recipient", FRecipient);
			}
			// The method element comes before the optional DerivedKeyName and MasterKeyName
			// elements. LoadFromXML does not depend on this order.
			Temp = FKeyDerivationMethod.SaveToXML(Document, Formatter);
			Result.AppendChild(Temp);
			if (!SBStrUtils.__Global.StringIsEmpty(FDerivedKeyName))
			{
				Temp = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "DerivedKeyName");
				Temp.TextContent = FDerivedKeyName;
				Result.AppendChild(Temp);
			}
			if (!SBStrUtils.__Global.StringIsEmpty(FMasterKeyName))
			{
				Temp = Document.CreateElementNS("http://www.w3.org/2009/xmlenc11#", "MasterKeyName");
				Temp.TextContent = FMasterKeyName;
				Result.AppendChild(Temp);
			}
			return Result;
		}

		public TElXMLKeyInfoDerivedKeyData(bool OwnResources) : base(OwnResources) {
			FKey = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
			FKeyDerivationMethod = new TElXMLKeyInfoConcatKDFDerivationMethod();
			FDerivedKeyName = SBXMLDefs.__Global.EmptyXMLString;
			FMasterKeyName = SBXMLDefs.__Global.EmptyXMLString;
			FRecipient = SBXMLDefs.__Global.EmptyXMLString;
			FId = SBXMLDefs.__Global.EmptyXMLString;
			FType = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Same as the other constructor, except the key material uses the given provider manager
		/// and provider.
		/// </summary>
		public TElXMLKeyInfoDerivedKeyData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov) {
			FKey = new TElSymmetricKeyMaterial(Manager, Prov);
			FKeyDerivationMethod = new TElXMLKeyInfoConcatKDFDerivationMethod();
			FDerivedKeyName = SBXMLDefs.__Global.EmptyXMLString;
			FMasterKeyName = SBXMLDefs.__Global.EmptyXMLString;
			FRecipient = SBXMLDefs.__Global.EmptyXMLString;
			FId = SBXMLDefs.__Global.EmptyXMLString;
			FType = SBXMLDefs.__Global.EmptyXMLString;
		}

		/// <summary>
		/// Frees whatever FKey and FKeyDerivationMethod hold at this point, including objects
		/// assigned through Key or KeyDerivationMethod.
		/// </summary>
		public override void Destroy()  {
			object info;
			info = FKey;
			SBUtils.__Global.FreeAndNil(ref info);
			FKey = (TElSymmetricKeyMaterial)info;
			info = FKeyDerivationMethod;
			SBUtils.__Global.FreeAndNil(ref info);
			FKeyDerivationMethod = (TElXMLKeyInfoKeyDerivationMethod)info;
			SBUtils.__Global.ReleaseString(ref FDerivedKeyName);
			SBUtils.__Global.ReleaseString(ref FMasterKeyName);
			SBUtils.__Global.ReleaseString(ref FRecipient);
			SBUtils.__Global.ReleaseString(ref FId);
			SBUtils.__Global.ReleaseString(ref FType);
			base.Destroy();
		}

		/// <summary>
		/// KeyDataLen is passed unchanged to the method's Derive; for ConcatKDF it is a bit count.
		/// Only ConcatKDF and PBKDF2 method objects, or their subclasses, are accepted, and the
		/// derived bytes replace FKey.Key.
		/// </summary>
		public void Derive(byte[] SharedSecret, int KeyDataLen)  {
			if ((!(FKeyDerivationMethod is TElXMLKeyInfoConcatKDFDerivationMethod)) && (!(FKeyDerivationMethod is TElXMLKeyInfoPBKDF2DerivationMethod)))
			{
				throw new EElXMLError(726042, "Specified key derivation method is not supported");
			}
			FKey.Key = FKeyDerivationMethod.Derive(SharedSecret, KeyDataLen);
		}

		/// <summary>
		/// Delegates IV generation to the key material held in FKey.
		/// </summary>
		public void GenerateIV(int IVLen)  {
			FKey.GenerateIV(IVLen);
		}

		public TElSymmetricKeyMaterial Key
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

		public String DerivedKeyName
		{
			get
			{
				return FDerivedKeyName;
			}

			set
			{
				FDerivedKeyName = value;
			}
		}

		public String MasterKeyName
		{
			get
			{
				return FMasterKeyName;
			}

			set
			{
				FMasterKeyName = value;
			}
		}

		public String Recipient
		{
			get
			{
				return FRecipient;
			}

			set
			{
				FRecipient = value;
			}
		}

		public String Id
		{
			get
			{
				return FId;
			}

			set
			{
				FId = value;
			}
		}

		/// <summary>
		/// Maps to the Type attribute of the DerivedKey element.
		/// </summary>
		public String AType
		{
			get
			{
				return FType;
			}

			set
			{
				FType = value;
			}
		}

		public TElXMLKeyInfoKeyDerivationMethod KeyDerivationMethod
		{
			get
			{
				return FKeyDerivationMethod;
			}

			// Goes through SetKeyDerivationMethod, so assigning frees the previous method object.
			set
			{
				SetKeyDerivationMethod(value);
			}
		}

		public override TElXMLKeyInfoData.MetaClass GetMetaClass() {
			return MetaClass.Instance;
		}
	}

	#pragma warning restore 1591, 1573, 1572, 3021
}
