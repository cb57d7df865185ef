using System;
using SBXMLCore;
using System.Text;
using SBXMLDefs;
using SBCryptoProv;
using SBSymmetricCrypto;
using SBCustomCertStorage;
using SBX509;
using SBHashFunction;
using SBRandom;
using SBPGPKeys;
using SBStrUtils;
using SBXMLSec;
using SBUtils;
using SBSHA;
using SBConstants;
using SBMath;
using SBPublicKeyCrypto;



namespace SBXMLEnc
{
	public partial class __Global
	{
#if KEPT_OUT_REPEAT // repeat of a member of __Global; the copy built is 077_SBXMLAdES/src/SBXMLEnc/SBXMLEncCFG.cs
		public static void Initialize()
		{
		}
		
		internal static readonly byte[] KeyWrap_TripleDES_IV = new byte[]{74, 221, 162, 44, 121, 232, 33, 5};
		
		internal static readonly byte[] KeyWrap_AES_IV = new byte[]{166, 166, 166, 166, 166, 166, 166, 166};
		
		public const int SB_XML_ENC_ERROR_OK = 34048;
		
		public const int SB_XML_ENC_ERROR_NO_ENCRYPTEDDATA = 34049;
		
		public const int SB_XML_ENC_ERROR_BAD_DECRYPTED_DATA = 34050;
		
		public const int SB_XML_ENC_ERROR_UNSUPPORTED_HASH_ALGORITHM = 34053;
		
		public const int SB_XML_ENC_ERROR_BAD_KEYSIZE = 34054;
		
		public const int SB_XML_ENC_ERROR_BAD_KEY_LENGTH = 34055;
		
		public const int SB_XML_ENC_ERROR_NO_DOCUMENT = 34056;
		
		public const int SB_XML_ENC_ERROR_INVALID_KEY = 34096;
		
		public const int SB_XML_ENC_ERROR_NO_KEY_DATA = 34098;
		
		public const int SB_XML_ENC_ERROR_INVALID_KEY_DATA = 34099;
		
		public const int SB_XML_ENC_ERROR_INVALID_KEK = 34128;
		
		public const int SB_XML_ENC_ERROR_KEK_NO_KEY_DATA = 34130;
		
		public const int SB_XML_ENC_ERROR_KEK_INVALID_KEY_DATA = 34131;
		
		public const int SB_XML_ENC_ERROR_UNKNOWN = 34303;
#endif
	}
	
#if KEPT_OUT_REPEAT // repeat; the copy built is in 077_SBXMLAdES/src/SBXMLEnc
	public class Unit : __Global
	{
	}
	
	public class TElXMLEncryptedType : TElXMLCustomElement, IDisposable
	{
		
		protected internal string FName;
		
		protected internal TElXMLEncryptionMethodType FEncryptionMethod;
		
		protected internal TElXMLCipherData FCipherData;
		
		protected internal TElXMLKeyInfo FKeyInfo;
		
		protected internal TElXMLEncryptionProperties FEncryptionProperties;
		
		protected internal string FID;
		
		protected internal string FMimeType;
		
		protected internal string FType;
		
		protected internal string FEncoding;
		
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		
		protected internal TElXMLCipherData GetCipherData()
		{
			if (FCipherData == null)
				FCipherData = new TElXMLCipherData();
			return FCipherData;
		}
		
		protected internal TElXMLEncryptionMethodType GetEncryptionMethod()
		{
			if (FEncryptionMethod == null)
				FEncryptionMethod = new TElXMLEncryptionMethodType();
			return FEncryptionMethod;
		}
		
		protected internal TElXMLEncryptionProperties GetEncryptionProperties()
		{
			if (FEncryptionProperties == null)
				FEncryptionProperties = new TElXMLEncryptionProperties();
			return FEncryptionProperties;
		}
		
		protected internal TElXMLKeyInfo GetKeyInfo()
		{
			if (FKeyInfo == null)
			{
				FKeyInfo = new TElXMLKeyInfo();
				FKeyInfo.CryptoProviderManager = FCryptoProviderManager;
			}
			
			return FKeyInfo;
		}
		
		public virtual void Dispose()
		{
			{
				object __temp__obj = FEncryptionMethod; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptionMethod = __temp__obj as TElXMLEncryptionMethodType;
			}
			{
				object __temp__obj = FCipherData; SBUtils.__Global.FreeAndNil(ref __temp__obj); FCipherData = __temp__obj as TElXMLCipherData;
			}
			{
				object __temp__obj = FKeyInfo; SBUtils.__Global.FreeAndNil(ref __temp__obj); FKeyInfo = __temp__obj as TElXMLKeyInfo;
			}
			{
				object __temp__obj = FEncryptionProperties; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptionProperties = __temp__obj as TElXMLEncryptionProperties;
			}
		}
		
		public override void Clear()
		{
			base.Clear();
			FID = "";
			FMimeType = "";
			FType = "";
			FEncoding = "";
			{
				object __temp__obj = FEncryptionMethod; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptionMethod = __temp__obj as TElXMLEncryptionMethodType;
			}
			{
				object __temp__obj = FCipherData; SBUtils.__Global.FreeAndNil(ref __temp__obj); FCipherData = __temp__obj as TElXMLCipherData;
			}
			{
				object __temp__obj = FKeyInfo; SBUtils.__Global.FreeAndNil(ref __temp__obj); FKeyInfo = __temp__obj as TElXMLKeyInfo;
			}
			{
				object __temp__obj = FEncryptionProperties; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptionProperties = __temp__obj as TElXMLEncryptionProperties;
			}
		}
		
		public virtual bool IsEmpty()
		{
			return (FID == null || FID.Length == 0) && (FType == null || FType.Length == 0) && (FMimeType == null || FMimeType.Length == 0) && (FEncoding == null || FEncoding.Length == 0) && (FEncryptionMethod == null || (FEncryptionMethod != null && FEncryptionMethod.IsEmpty())) && (FCipherData == null || (FCipherData != null && FCipherData.IsEmpty())) && (FKeyInfo == null || (FKeyInfo != null && FKeyInfo.IsEmpty())) && (FEncryptionProperties == null || (FEncryptionProperties != null && FEncryptionProperties.IsEmpty()));
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			
			if (Element == null)
				throw new EElXMLEncryptedDataStructureError("No XML element available.");
			
			if (Element.LocalName != FName || Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc")
				throw new EElXMLEncryptedDataStructureError("Invalid XML element.");
			
			FXMLElement = Element;
			FID = Element["Id"];
			FType = Element["Type"];
			FMimeType = Element["MimeType"];
			FEncoding = Element["Encoding"];
			
			TElXMLDOMElement child;
			
			child = SBXMLSec.__Global.FindChildElementEnc(Element, "EncryptionMethod");
			if (child != null)
				EncryptionMethod.LoadFromXML(child);
			
			child = SBXMLSec.__Global.FindChildElementSig(Element, "KeyInfo");
			if (child != null)
				KeyInfo.LoadFromXML(child);
			
			child = SBXMLSec.__Global.FindChildElementEnc(Element, "CipherData");
			if (child != null)
				CipherData.LoadFromXML(child);
			
			child = SBXMLSec.__Global.FindChildElementEnc(Element, "EncryptionProperties");
			if (child != null)
				((TElXMLProperties)EncryptionProperties).LoadFromXML(child);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLEncryptionError("No XML document available.");
			
			TElXMLDOMElement Result = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", FName);
			
			FXMLElement = Result;
			
			if (FID != null && FID.Length > 0)
				Result["Id"] = FID;
			
			if (FType != null && FType.Length > 0)
				Result["Type"] = FType;
			
			if (FMimeType != null && FMimeType.Length > 0)
				Result["MimeType"] = FMimeType;
			
			if (FEncoding != null && FEncoding.Length > 0)
				Result["Encoding"] = FEncoding;
			
			try
			{
				if (FEncryptionMethod != null && !FEncryptionMethod.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Result, FEncryptionMethod, Document);
					else
						Result.AppendChild(FEncryptionMethod.SaveToXML(Document));
				}
				
				if (FKeyInfo != null && !FKeyInfo.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Result, FKeyInfo, Document);
					else
						Result.AppendChild(FKeyInfo.SaveToXML(Document));
				}
				
				if (FCipherData != null && !FCipherData.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Result, FCipherData, Document);
					else
						Result.AppendChild(FCipherData.SaveToXML(Document));
				}
				
				if (FEncryptionProperties != null && !FEncryptionProperties.IsEmpty())
				{
					if (Formatter != null)
						Formatter.AppendElement(Result, FEncryptionProperties, Document);
					else
						Result.AppendChild(FEncryptionProperties.SaveToXML(Document));
				}
			}
			catch
			{
				object __temp__obj = Result; SBUtils.__Global.FreeAndNil(ref __temp__obj); Result = __temp__obj as TElXMLDOMElement;
				throw;
			}
			
			return Result;
		}
		
		public TElXMLEncryptionMethodType EncryptionMethod
		{
			get
			{
				return GetEncryptionMethod();
			}
			
			set
			{
				FEncryptionMethod = value;
			}
		}
		
		public TElXMLCipherData CipherData
		{
			get
			{
				return GetCipherData();
			}
			
			set
			{
				FCipherData = value;
			}
		}
		
		public TElXMLKeyInfo KeyInfo
		{
			get
			{
				return GetKeyInfo();
			}
			
			set
			{
				FKeyInfo = value;
			}
		}
		
		public TElXMLEncryptionProperties EncryptionProperties
		{
			get
			{
				return GetEncryptionProperties();
			}
			
			set
			{
				FEncryptionProperties = value;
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
		
		public string DataType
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
		
		public string MimeType
		{
			get
			{
				return FMimeType;
			}
			
			set
			{
				FMimeType = value;
			}
		}
		
		public string Encoding
		{
			get
			{
				return FEncoding;
			}
			
			set
			{
				FEncoding = value;
			}
		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			
			set
			{
				FCryptoProviderManager = value;
			}
		}
	}
	
	public class TElXMLEncryptedData : TElXMLEncryptedType
	{
		
		protected internal TElXMLEncryptedKey FEncryptedKey;
		
		protected internal string FEncryptionPrefix;
		
		protected internal string FSignaturePrefix;
		
		protected internal TElXMLEncryptedKey GetEncryptedKey()
		{
			if (FEncryptedKey == null)
			{
				FEncryptedKey = new TElXMLEncryptedKey();
				FEncryptedKey.CryptoProviderManager = FCryptoProviderManager;
			}
			
			return FEncryptedKey;
		}
		
		public TElXMLEncryptedData() : base()
		{
			FName = "EncryptedData";
			FEncryptionPrefix = "#default xenc";
			FSignaturePrefix = "ds";
		}
		
		public override void Dispose()
		{
			{
				object __temp__obj = FEncryptedKey; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptedKey = __temp__obj as TElXMLEncryptedKey;
			}
			base.Dispose();
		}
		
		public override void Clear()
		{
			base.Clear();
			{
				object __temp__obj = FEncryptedKey; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptedKey = __temp__obj as TElXMLEncryptedKey;
			}
		}
		
		public override bool IsEmpty()
		{
			return base.IsEmpty() && (FEncryptedKey == null || (FEncryptedKey != null && FEncryptedKey.IsEmpty()));
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			base.LoadFromXML(Element);
			
			TElXMLDOMElement child;
			
			// scan KeyInfo for an embedded EncryptedKey element.
			if (FKeyInfo != null)
			{
				TElXMLDOMNode tmpNode;
				for (int __TempI1 = 0; __TempI1 <= FKeyInfo.Count - 1; __TempI1++)
				{
					int i = __TempI1;
					if (FKeyInfo[i] is TElXMLKeyInfoNode)
					{
						tmpNode = (FKeyInfo[i] as TElXMLKeyInfoNode).Value;
						if (tmpNode.NodeType == 1 && tmpNode.LocalName == "EncryptedKey" && (tmpNode.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#" || tmpNode.Prefix == "xenc"))
						{
							EncryptedKey.LoadFromXML(tmpNode as TElXMLDOMElement);
							FKeyInfo.Delete(i);
							break;
						}
					}
				}
			}
			
			if (FEncryptedKey == null)
			{
				child = SBXMLSec.__Global.FindChildElementEnc(Element, "EncryptedKey");
				if (child != null)
					EncryptedKey.LoadFromXML(child);
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement Result = base.SaveToXML(Document, Formatter);
			
			SBXMLSec.__Global.AddPrefixes(Result, FEncryptionPrefix, "http://www.w3.org/2001/04/xmlenc#");
			SBXMLSec.__Global.AddPrefixes(Result, FSignaturePrefix, "http://www.w3.org/2000/09/xmldsig#");
			
			if (FEncryptedKey != null)
			{
				TElXMLDOMElement KeyInfoElement;
				TElXMLDOMElement CipherData;
				try
				{
					// look for an existing KeyInfo element.
					KeyInfoElement = SBXMLSec.__Global.FindChildElementSig(Result, "KeyInfo");
					
					if (KeyInfoElement == null)
					{
						// if there are none, try to insert a new one before the CipherData node
						CipherData = SBXMLSec.__Global.FindChildElementEnc(Result, "CipherData");
						if (CipherData != null)
						{
							if (Formatter != null)
								Formatter.InsertBefore(Result, CipherData, KeyInfo, Document);
							else
							{
								KeyInfoElement = KeyInfo.SaveToXML(Document);
								Result.InsertBefore(KeyInfoElement, CipherData);
							}
						}
						else
						{
							// just append a new one.
							if (Formatter != null)
								Formatter.AppendElement(Result, KeyInfo, Document);
							else
							{
								KeyInfoElement = KeyInfo.SaveToXML(Document);
								Result.AppendChild(KeyInfoElement);
							}
						}
						KeyInfoElement = SBXMLSec.__Global.FindChildElementSig(Result, "KeyInfo");
					}
					
					// add the encrypted key to the KeyInfo element.
					if (Formatter != null)
					{
						Formatter.Push(Result);
						Formatter.AppendElement(KeyInfoElement, FEncryptedKey, Document);
						Formatter.Pop();
					}
					else
						KeyInfoElement.AppendChild(FEncryptedKey.SaveToXML(Document));
				}
				catch
				{
					object __temp__obj = Result; SBUtils.__Global.FreeAndNil(ref __temp__obj); Result = __temp__obj as TElXMLDOMElement;
					throw;
				}
			}
			
			return Result;
		}
		
		public string EncryptionPrefix
		{
			get
			{
				return FEncryptionPrefix;
			}
			
			set
			{
				FEncryptionPrefix = value;
			}
		}
		
		public string SignaturePrefix
		{
			get
			{
				return FSignaturePrefix;
			}
			
			set
			{
				FSignaturePrefix = value;
			}
		}
		
		public TElXMLEncryptedKey EncryptedKey
		{
			get
			{
				return GetEncryptedKey();
			}
			
			set
			{
				FEncryptedKey = value;
			}
		}
	}
#endif
}
namespace SBXMLSec
{
	[System.ComponentModel.ToolboxItem(false)]
	public class TElXMLProcessor : TSBControlBase
	{
		
		protected string FKeyName;
		
		protected TElXMLKeyInfoData FKeyData;
		
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		
		protected void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
		{
			FCryptoProviderManager = Value;
		}
		
		public TElXMLProcessor(System.ComponentModel.Component AOwner) : base()
		{
		}
		
		public TElXMLProcessor() : this(null)
		{
		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			
			set
			{
				SetCryptoProviderManager(value);
			}
		}
	}
}
namespace SBXMLEnc
{
	[System.ComponentModel.ToolboxItem(false)]
	public class TElXMLEncProcessor : TElXMLProcessor
	{
		
		private bool FDisposed = false;

		protected string FMIMEType;

		protected TElXMLKeyInfoData FKCKeyData;

		protected short FEncryptedDataType;

		protected short FEncryptionMethod;

		protected bool FEncryptKey;

		protected short FKeyEncryptionType;

		protected short FKeyTransportMethod;

		protected short FKeyWrapMethod;

		protected TElXMLEncryptedData FEncryptedData;

		protected TElRSAKeyMaterial FRSAKeyMaterial;

		protected bool FOwnRSAKeyMaterial;

		protected TElXMLEncryptedData GetEncryptedData()
		{
			if (FEncryptedData == null)
			{
				FEncryptedData = new TElXMLEncryptedData();
				FEncryptedData.CryptoProviderManager = FCryptoProviderManager;
			}
			
			return FEncryptedData;
		}

		protected TElSymmetricCrypto GetSymmetricCrypto(short AMethod, int KeySize)
		{
			TElSymmetricCryptoFactory ElSymmetricCryptoFactory1 = new TElSymmetricCryptoFactory();
			ElSymmetricCryptoFactory1.CryptoProviderManager = FCryptoProviderManager;
			
			TElSymmetricCrypto Result = null;
			try
			{
				switch (AMethod)
				{
					case 0:
						Result = ElSymmetricCryptoFactory1.CreateInstance((int)SBConstants.__Global.SB_ALGORITHM_CNT_3DES, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						break;
					
					case 1:
						if (KeySize == 16)
							Result = ElSymmetricCryptoFactory1.CreateInstance((int)SBConstants.__Global.SB_ALGORITHM_CNT_AES128, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						else if (KeySize == 24)
							Result = ElSymmetricCryptoFactory1.CreateInstance((int)SBConstants.__Global.SB_ALGORITHM_CNT_AES192, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						else if (KeySize == 32)
							Result = ElSymmetricCryptoFactory1.CreateInstance((int)SBConstants.__Global.SB_ALGORITHM_CNT_AES256, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						else
							throw new EElXMLEncryptionError("The length of AES key is either 128, 192 or 256 bits.");
						break;
					
					case 2:
						if (KeySize == 16)
							Result = ElSymmetricCryptoFactory1.CreateInstance(28697, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						else if (KeySize == 24)
							Result = ElSymmetricCryptoFactory1.CreateInstance(28698, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						else if (KeySize == 32)
							Result = ElSymmetricCryptoFactory1.CreateInstance(28699, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						else
							throw new EElXMLEncryptionError("The length of Camellia key is either 128, 192 or 256 bits.");
						break;
					
					case 3:
						Result = ElSymmetricCryptoFactory1.CreateInstance((int)SBConstants.__Global.SB_ALGORITHM_CNT_DES, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC);
						break;
					
					case 4:
						Result = ElSymmetricCryptoFactory1.CreateInstance((int)SBConstants.__Global.SB_ALGORITHM_CNT_RC4, SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault);
						break;
				}
				
				if (Result == null)
					throw new EElXMLEncryptionError("The encryption method is incorrect.");
				
				Result.Padding = SBSymmetricCrypto.TSBSymmetricCipherPadding.cpPKCS5;
			}
			finally
			{
				object __temp__obj = ElSymmetricCryptoFactory1; SBUtils.__Global.FreeAndNil(ref __temp__obj); ElSymmetricCryptoFactory1 = __temp__obj as TElSymmetricCryptoFactory;
			}
			
			return Result;
		}
		
		protected void UpdateRSAKeyMaterial(bool SecretKey)
		{
			if (FOwnRSAKeyMaterial)
			{
				object __temp__obj = FRSAKeyMaterial; SBUtils.__Global.FreeAndNil(ref __temp__obj); FRSAKeyMaterial = __temp__obj as TElRSAKeyMaterial;
			}
			else
			{
				FOwnRSAKeyMaterial = false;
				FRSAKeyMaterial = null;
			}
			
			if (FKCKeyData == null)
				return;
			
			if (FKCKeyData is TElXMLKeyInfoRSAData)
			{
				FOwnRSAKeyMaterial = false;
				FRSAKeyMaterial = (FKCKeyData as TElXMLKeyInfoRSAData).RSAKeyMaterial;
			}
			else if (FKCKeyData is TElXMLKeyInfoX509Data)
			{
				TElX509Certificate Cert = null;
				if ((FKCKeyData as TElXMLKeyInfoX509Data).Certificate != null)
					Cert = (FKCKeyData as TElXMLKeyInfoX509Data).Certificate;
				else if ((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage != null && (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.Count > 0)
				{
					if ((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.ChainCount > 0)
						Cert = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Certificates((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Chains(0));
					else
						Cert = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Certificates(0);
					
					if (Cert != null && SecretKey && !Cert.PrivateKeyExists)
					{
						Cert = null;
						for (int i = 0; i <= (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.Count - 1; i++)
						{
							if ((FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Certificates(i).PrivateKeyExists)
							{
								Cert = (FKCKeyData as TElXMLKeyInfoX509Data).CertStorage.get_Certificates(i);
								break;
							}
						}
					}
				}
				
				if (Cert != null && Cert.KeyMaterial is TElRSAKeyMaterial && (!SecretKey || SecretKey && Cert.PrivateKeyExists))
				{
					FOwnRSAKeyMaterial = false;
					FRSAKeyMaterial = Cert.KeyMaterial as TElRSAKeyMaterial;
				}
			}
			else if (FKCKeyData is TElXMLKeyInfoPGPData)
			{
				FOwnRSAKeyMaterial = true;
				
				TElPublicKeyMaterial KeyMaterial = null;
				TElPGPPublicKey PublicKey = null;
				
				if (!SecretKey)
				{
					if ((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey != null)
						PublicKey = (FKCKeyData as TElXMLKeyInfoPGPData).PublicKey;
					else if ((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey != null)
						PublicKey = (FKCKeyData as TElXMLKeyInfoPGPData).SecretKey.PublicKey;
					
					if (PublicKey != null)
						KeyMaterial = ((TElPGPCustomPublicKey)PublicKey).ExportKeyMaterial();
				}
				
				TElPGPSecretKey tmpSK = null;
				if (KeyMaterial == null)
				{
					if ((FKCKeyData as TElXMLKeyInfoPGPData).SecretKey != null)
						tmpSK = (FKCKeyData as TElXMLKeyInfoPGPData).SecretKey;
					else if ((FKCKeyData as TElXMLKeyInfoPGPData).PublicKey != null)
						tmpSK = (FKCKeyData as TElXMLKeyInfoPGPData).PublicKey.SecretKey;

					if (tmpSK != null)
						KeyMaterial = ((TElPGPCustomSecretKey)tmpSK).ExportKeyMaterial(false);
				}

				if (KeyMaterial is TElRSAKeyMaterial)
					FRSAKeyMaterial = KeyMaterial as TElRSAKeyMaterial;
				else
				{
					object __temp__obj = KeyMaterial; SBUtils.__Global.FreeAndNil(ref __temp__obj); KeyMaterial = __temp__obj as TElPublicKeyMaterial;
				}
			}
		}
		
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object __temp__obj = FEncryptedData; SBUtils.__Global.FreeAndNil(ref __temp__obj); FEncryptedData = __temp__obj as TElXMLEncryptedData;
						if (FOwnRSAKeyMaterial)
						{
							__temp__obj = FRSAKeyMaterial; SBUtils.__Global.FreeAndNil(ref __temp__obj); FRSAKeyMaterial = __temp__obj as TElRSAKeyMaterial;
						}
						else
							FRSAKeyMaterial = null;
					}
					
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElXMLEncProcessor(System.ComponentModel.Component AOwner) : base(AOwner)
		{
		}
		
		public TElXMLEncProcessor() : this(null)
		{
		}
		
		public TElXMLKeyInfoData KeyEncryptionKeyData
		{
			get
			{
				return FKCKeyData;
			}
			
			set
			{
				FKCKeyData = value;
			}
		}
		
		public TElXMLEncryptedData EncryptedData
		{
			get
			{
				return GetEncryptedData();
			}
			
			set
			{
				FEncryptedData = value;
			}
		}
	}
}
