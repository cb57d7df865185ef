using System;
using System.Collections;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using System.Security.Cryptography;
using SBPKCS7Utils;

namespace SBX509 {
#if KEPT_OUT_REPEAT // repeat of SBX509.TValidity; the copy built is in 042_SBCMS/src/SBX509/SBX509.cs
	public struct TValidity
	{
		// A moment when the certificate becomes valid.
		public System.DateTime NotBefore;

		// A moment when the certificate becomes invalid.
		public System.DateTime NotAfter;
	}
#endif
	
	public struct TLongDSAParams 
	{
		public SBMath.TLInt P; 
		
		public SBMath.TLInt Q; 
		
		public SBMath.TLInt G; 
		
		public SBMath.TLInt X; 
		
		public SBMath.TLInt Y;
	}
}

namespace SBJKS 
{
	struct TEntry
	{
		internal String Alias;
		internal DateTime CreationDate;
		internal byte[] EncodedKey;
		internal SBX509.TElX509Certificate[] Certificate_Chain;
		internal Int32 Cert_Count;
	}
}

namespace SBX509Ext
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TElPermanentIdentifier : MarshalByRefObject
	{
		internal byte[] FPermanentIdentifier;
		
		internal byte[] FAssigner;
		
    public byte[] PermanentIdentifier
    {
      get{return FPermanentIdentifier;}
      set{FPermanentIdentifier = value;}
    }
    
    public byte[] Assigner
    {
      get{return FAssigner;}
      set{FAssigner = value;}
    }

	}
}

namespace SBSymmetricCrypto {
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TElSymmetricKeyMaterial : SBCustomCrypto.TElKeyMaterial
	{
		internal uint FWin32Handle;
		
		internal uint FWin32Prov;
		
		internal SBCryptoProv.TElCustomCryptoKey FKey;
		
		internal SBCryptoProv.TElCustomCryptoProvider FProvider;
		
    internal void SetKey(byte[] Value)
    {
      FKey.Value = Value;
    }
    
    internal void SetIV(byte[] Value)
    {
      FKey.IV = Value;
    }
    
    internal byte[] GetKey()
    {
      return FKey.Value;
    }
    
    internal byte[] GetIV()
    {
      return FKey.IV;
    }
    
    protected internal override int GetBits()
    {
      return FKey.Bits;
    }

    protected int GetAlgorithm()
    {
      return FKey.Algorithm;
    }
    
    protected void SetAlgorithm(int Value)
    {
      FKey.ChangeAlgorithm(Value);
    }
    
    protected void Reset()
    {
      if (FWin32Handle != 0)
        {
        SBWinCrypt.__Global.CryptDestroyKey(FWin32Handle);
        FWin32Handle = 0;
        }
      if (FWin32Prov != 0)
        {
        SBWinCrypt.__Global.CryptReleaseContext(FWin32Prov, 0);
        FWin32Prov = 0;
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
            Reset();
            if (FKey != null) FKey.CryptoProvider.ReleaseKey(ref FKey);
            }
          }
        finally
          {
          base.Dispose(Disposing);
          }
        }
    }

    public TElSymmetricKeyMaterial([DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
      : base()
    {
      FWin32Handle = 0;
      FWin32Prov = 0;
      if (Prov == null)
        Prov = SBCryptoProvDefault.__Global.DefaultCryptoProvider();
      FKey = Prov.CreateKey(28706, 0, (SBRDN.TElRelativeDistinguishedName)null);
      FProvider = Prov;
    }
    
    public TElSymmetricKeyMaterial(SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
      : base()
    {
      FWin32Handle = 0;
      FWin32Prov = 0;
      if (Prov == null)
        Prov = Key.CryptoProvider;
      FKey = Key;
      FProvider = Prov;
    }
    
    public override void Generate(int Bits)
    {
      FKey.Generate(Bits, null, null, null);
    }
        
		public virtual void GenerateIV(int Bits)
		{
		  if ((Bits % 8) != 0)
		    throw new EElSymmetricCryptoError("Invalid input block size");
		  byte[] Buffer = null;
		  SBUtils.__Global.SetLength(ref Buffer, Bits >> 3);
		  SBRandom.__Global.SBRndGenerate(Buffer, 0, Bits >> 3);
		  IV = Buffer;
		}

		public virtual void Load(byte[] Buffer, int Index, ref int Size)
		{
      FKey.ImportSecret(Buffer, Index, Size, null);
		}
    
    public virtual void Save(ref byte[] Buffer, int Index, ref int Size)
    {
      FKey.ExportSecret(ref Buffer, Index, ref Size, null);
    }

    public override void Load(Stream Stream, [DefaultParameterValue(0)] int Count)
    {
      Int32 MaxBytes;
      Int32 KeySize, IVSize;
      Int64 Size;
      byte[] Buffer = null;

      if (Count == 0)
        Size = Stream.Length - Stream.Position;
      else
        Size = Count; 

      if (Size < (32 + 4 + 2))
        throw new EElSymmetricCryptoError("Invalid key format");
        
      SBUtils.__Global.SetLength(ref Buffer, 4);
      Stream.Read(Buffer, 0, 4);
      KeySize = (Buffer[2] << 8) + (Buffer[3]);
      if (Size < (32 + 4 + 2 + KeySize))
        throw new EElSymmetricCryptoError("Invalid key format");

      SBUtils.__Global.SetLength(ref Buffer, 6 + KeySize);
      Stream.Read(Buffer, 4, KeySize + 2);
      IVSize = (Buffer[4 + KeySize] << 8) + (Buffer[4 + KeySize + 1]);
      if (Size < (32 + 4 + 2 + KeySize + IVSize))
        throw new EElSymmetricCryptoError("Invalid key format");

      SBUtils.__Global.SetLength(ref Buffer, 32 + 4 + 2 + KeySize + IVSize);
      Stream.Read(Buffer, 6 + KeySize, IVSize + 32);
      MaxBytes = 32 + 4 + 2 + KeySize + IVSize;
      Load(Buffer, 0, ref MaxBytes);
    }
    
    public override void Save(System.IO.Stream Stream)
    {
      Int32 Count;
      byte[] Buffer = null;

      Count = 0;
      Save(ref Buffer, 0, ref Count);
      SBUtils.__Global.SetLength(ref Buffer, Count);
      Save(ref Buffer, 0, ref Count);
      Stream.Write(Buffer, 0, Count);
    }

		public bool ImportEncryptedSymmetricKeyWin32(byte[] EncryptedKey, Int32 SymAlgorithm, Int32 PKAlgorithm, byte[] SymAlgParams, UInt32 hProv, UInt32 hUserKey)
    {
      return false;
    }

    public virtual MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public class MetaClass
    {
      internal static readonly MetaClass instance = new MetaClass();

      protected internal MetaClass() {}

      public static MetaClass Instance
      {
        get { return instance; }
      }

      public virtual Type ActualType
      {
        get { return typeof(TElSymmetricKeyMaterial); }
      }

      public virtual object @new(SBCryptoProv.TElCustomCryptoKey Key, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
      {
        return new TElSymmetricKeyMaterial(Key, Prov);
      }

      public virtual object @new([DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider Prov)
      {
        return new TElSymmetricKeyMaterial(Prov);
      }
    }

    public byte[] Key
    {
      get{return GetKey();}
      set{SetKey(value);}
    }

    public byte[] IV
    {
      get{return GetIV();}
      set{SetIV(value);}
    }

    public int Algorithm
    {
      get{return GetAlgorithm();}
      set{SetAlgorithm(value);}
    }
  }
}

namespace SBX509 {
	[System.ComponentModel.ToolboxItem(true)]
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElX509CertificateChain : System.ComponentModel.Component
	{
		protected bool FDisposed;

		protected ArrayList FCertificates;

		protected TElX509Certificate GetCertificate(Int32 Index)
		{
			return FCertificates[Index] as TElX509Certificate;
		}

		protected Int32 GetCount()
		{
			return FCertificates.Count;
		}

		protected internal void DoAdd(TElX509Certificate Certificate)
		{
			TElX509Certificate cert;

			cert = new TElX509Certificate((System.ComponentModel.Component)null);
			Certificate.Clone(cert, true);
			cert.FChain = this;
			FCertificates.Add(cert);
		}

		protected internal bool GetComplete()
		{
			return (Count > 0) && this[Count - 1].SelfSigned;
		}

    protected override void Dispose(bool Disposing)
    {
      if (!FDisposed)
      {
        try
        {
          if (Disposing)
          {
           object localref_FCertificates = FCertificates; SBUtils.__Global.FreeAndNil(ref localref_FCertificates); FCertificates = localref_FCertificates as System.Collections.ArrayList;
            FDisposed = true;
          }
        }
        finally
        {
          base.Dispose(Disposing);
        }
      }
    }

    public TElX509CertificateChain(System.ComponentModel.Component Owner)
      : base()
    {
      FCertificates = new ArrayList();
    }

    public TElX509CertificateChain()
      : this((System.ComponentModel.Component)null)
    {
    }
    
		public bool Add(TElX509Certificate Certificate)
		{
			TElX509Certificate othercert;
			bool result = false;

			if (Certificate == null)
				return result;
			if (FCertificates.Count > 0)
			{
				othercert = FCertificates[FCertificates.Count - 1] as TElX509Certificate;
				result = SBMessages.__Global.CompareRDN(othercert.IssuerRDN, Certificate.SubjectRDN);
				if (!result)
					return result;
			}
			DoAdd(Certificate);
			return true;
		}

		public TSBCertificateValidity Validate(ref Int32 Reason, System.DateTime ValidityMoment)
		{
			Int32 i;
			TElX509Certificate current;
			TElX509Certificate next;
			double moment;
			TSBCertificateValidity result = TSBCertificateValidity.cvOk;

			Reason = 0x20;

			for (i = 0; i < FCertificates.Count; i++)
			{
				current = FCertificates[i] as TElX509Certificate;
				moment = ValidityMoment.ToOADate();
				if (moment == 0.0)
				{
					moment = System.DateTime.Now.ToUniversalTime().ToOADate();
				}
				if (!(current.ValidFrom.ToOADate() <= moment))
				{
					Reason |= 0x04;
					result = TSBCertificateValidity.cvInvalid;
				}
				if (!(current.ValidTo.ToOADate() >= moment))
				{
					Reason |= 0x08;
					result = TSBCertificateValidity.cvInvalid;
				}
				if (result == TSBCertificateValidity.cvInvalid)
					return result;

				if (i < FCertificates.Count - 1)
				{
					next = FCertificates[i + 1] as TElX509Certificate;
					if (current.ValidateWithCA(next))
					{
						Reason &= 0xFFEF;
						Reason &= 0xFFDF;
						result = TSBCertificateValidity.cvOk;
					}
					else
					{
						Reason |= 0x10;
						Reason &= 0xFFDF;
						result = TSBCertificateValidity.cvInvalid;
						return result;
					}
				}
				else
				{
					if (current.SelfSigned)
					{
						if (result != TSBCertificateValidity.cvInvalid)
							result = TSBCertificateValidity.cvSelfSigned;
						Reason &= 0xFFDF;
					
						if (!current.Validate())
						{
							result = TSBCertificateValidity.cvInvalid;
							Reason |= 0x10;
						}
					}
				}
			}

			return result;
		}

    [System.Runtime.CompilerServices.IndexerName("Certificates")]
    public TElX509Certificate this[int Index]
    {
      get {return GetCertificate(Index);}
    }

    public bool Complete
    {
      get {return GetComplete();}
    }

    public Int32 Count
    {
      get {return GetCount();}
    }
	}
}

namespace SBCryptoProvBuiltInHash {
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElHashFunctionUnsupportedError : EElHashFunctionError
	{
    public EElHashFunctionUnsupportedError()
      : base()
    {
    }

    public EElHashFunctionUnsupportedError(String message) : base(message)
    {
    }

    public EElHashFunctionUnsupportedError(String message, Exception innerException)  : base(message, innerException)
    {
    }

    protected EElHashFunctionUnsupportedError(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }
  }
}

namespace SBPKCS7
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElPKCS7Signer : IDisposable
	{
		internal Int32 FVersion;
		
		internal TElPKCS7Issuer FIssuer;
		
		internal byte[] FDigestAlgorithm;
		
		internal byte[] FDigestAlgorithmParams;
		
		internal SBPKCS7Utils.TElPKCS7Attributes FAuthenticatedAttributes;
		
		internal SBPKCS7Utils.TElPKCS7Attributes FUnauthenticatedAttributes;
		
		internal byte[] FDigestEncryptionAlgorithm;
		
		internal byte[] FDigestEncryptionAlgorithmParams;
		
		internal byte[] FEncryptedDigest;
		
		internal byte[] FAuthenticatedAttributesPlain;
		
		internal byte[] FContent;

		internal bool FDisposed;

		protected byte[] GetAuthenticatedAttributesPlain()
		{
			int i;
			SBASN1Tree.TElASN1ConstrainedTag t;
			int o;
			
			if (((FAuthenticatedAttributesPlain != null) ? FAuthenticatedAttributesPlain.Length : 0) > 0)
				return FAuthenticatedAttributesPlain;

			t = new SBASN1Tree.TElASN1ConstrainedTag();
			SBPKCS7Utils.__Global.SaveAttributes(t, FAuthenticatedAttributes, 0x31);
		
			o = 0;
			SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, o);
			t.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref o);
			SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, o);
			t.SaveToBuffer(ref FAuthenticatedAttributesPlain, ref o);

			return FAuthenticatedAttributesPlain;
		}


    public TElPKCS7Signer()
    {
      FAuthenticatedAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
      FUnauthenticatedAttributes = new SBPKCS7Utils.TElPKCS7Attributes();
      FIssuer = new TElPKCS7Issuer();
      FDisposed = false;
    }

    public virtual void Dispose()
    {
      if (!FDisposed)
        {
        {
         object localref_FAuthenticatedAttributes = FAuthenticatedAttributes; SBUtils.__Global.FreeAndNil(ref localref_FAuthenticatedAttributes); FAuthenticatedAttributes = localref_FAuthenticatedAttributes as SBPKCS7Utils.TElPKCS7Attributes;
         object localref_FUnauthenticatedAttributes = FUnauthenticatedAttributes; SBUtils.__Global.FreeAndNil(ref localref_FUnauthenticatedAttributes); FUnauthenticatedAttributes = localref_FUnauthenticatedAttributes as SBPKCS7Utils.TElPKCS7Attributes;
         object localref_FIssuer = FIssuer; SBUtils.__Global.FreeAndNil(ref localref_FIssuer); FIssuer = localref_FIssuer as TElPKCS7Issuer;
        }
        FDisposed = true;
        }
    }

    public void RecalculateAuthenticatedAttributes()
    {    
      SBUtils.__Global.SetLength(ref FAuthenticatedAttributesPlain, 0);
      GetAuthenticatedAttributesPlain();
    }
        
    public void Assign(TElPKCS7Signer Source)
    {
      FVersion = Source.FVersion;
      FIssuer.Assign(Source.FIssuer);
      FDigestAlgorithm = Source.FDigestAlgorithm;
      FDigestAlgorithmParams = Source.FDigestAlgorithmParams;
      Source.FAuthenticatedAttributes.Copy(FAuthenticatedAttributes);
      Source.FUnauthenticatedAttributes.Copy(FUnauthenticatedAttributes);
      FDigestEncryptionAlgorithm = Source.FDigestEncryptionAlgorithm;
      FDigestEncryptionAlgorithmParams = Source.FDigestEncryptionAlgorithmParams;
      FEncryptedDigest = Source.FEncryptedDigest;
      FAuthenticatedAttributesPlain = Source.FAuthenticatedAttributesPlain;
    }       
    
    public Int32 Version
    {
      get {return FVersion;}
      set {FVersion = value;}
    }
    
    public TElPKCS7Issuer Issuer
    {
      get {return FIssuer;}
    }
    
    public byte[] DigestAlgorithm
    {
      get {return FDigestAlgorithm;}
      set {FDigestAlgorithm = value;}
    }
    
    public byte[] DigestAlgorithmParams
    {
      get {return FDigestAlgorithmParams;}
      set {FDigestAlgorithmParams = value;}
    }
    
    public byte[] DigestEncryptionAlgorithm
    {
      get {return FDigestEncryptionAlgorithm;}
      set {FDigestEncryptionAlgorithm = value;}
    }
    
    public byte[] DigestEncryptionAlgorithmParams
    {
      get {return FDigestEncryptionAlgorithmParams;}
      set {FDigestEncryptionAlgorithmParams = value;}
    }
    
    public SBPKCS7Utils.TElPKCS7Attributes AuthenticatedAttributes
    {
      get {return FAuthenticatedAttributes;}
    }
    
    public SBPKCS7Utils.TElPKCS7Attributes UnauthenticatedAttributes
    {
      get {return FUnauthenticatedAttributes;}
    }
    
    public byte[] EncryptedDigest
    {
      get {return FEncryptedDigest;}
      set {FEncryptedDigest = value;}
    }
    
    public byte[] AuthenticatedAttributesPlain
    {
      get {return GetAuthenticatedAttributesPlain();}
    }
    
    public byte[] Content
    {
      get {return FContent;}
    }
  }
}

namespace SBSymmetricCrypto
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class TElSEEDSymmetricCrypto : TElSymmetricCrypto
  {
    public TElSEEDSymmetricCrypto()
      : base(28704, TSBSymmetricCryptoMode.cmDefault, (SBCryptoProv.TElCustomCryptoProvider)null)
    {
    }
    
    public TElSEEDSymmetricCrypto(Int32 AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
      : base(AlgID, Mode, CryptoProvider)
    {
    }

    public TElSEEDSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
      : base(AlgOID, Mode, CryptoProvider)
    {
    }

    public TElSEEDSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
      : base(Mode, CryptoProvider)
    {
      FAlgID = 28704;
    }

    public override TElSymmetricCrypto.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public new class MetaClass : TElSymmetricCrypto.MetaClass
    {
      internal new static readonly MetaClass instance = new MetaClass();

      protected internal MetaClass() {}

      public new static MetaClass Instance
      {
        get { return instance; }
      }

      public override Type ActualType
      {
        get { return typeof(TElSEEDSymmetricCrypto); }
      }

      public override object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
      {
        return new TElSEEDSymmetricCrypto(Mode, CryptoProvider);
      }

      public override object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
      {
        return new TElSEEDSymmetricCrypto(AlgOID, Mode, CryptoProvider);
      }

      public override object @new(Int32 AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] SBCryptoProv.TElCustomCryptoProvider CryptoProvider)
      {
        return new TElSEEDSymmetricCrypto(AlgID, Mode, CryptoProvider);
      }

      public override object @new()
      {
        return new TElSEEDSymmetricCrypto();
      }
    }
  }
}

namespace SBSMIMESignatures
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{
  public const Int32
  SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST = 0x2050,
  SB_MESSAGE_WARNING_OMITTED_MESSAGE_DIGEST = 0x2051;

  internal static SBUtils.TBufferTypeConst OID_DES_EDE3_CBC = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0003\u0007";
  internal static SBUtils.TBufferTypeConst OID_RC2_CBC = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0003\u0002";
  internal static SBUtils.TBufferTypeConst OID_CONTENT_TYPE = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0003";
  internal static SBUtils.TBufferTypeConst OID_SIGNING_TIME = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0005";
  internal static SBUtils.TBufferTypeConst OID_MESSAGE_DIGEST = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u0004";
  internal static SBUtils.TBufferTypeConst OID_SMIME_CAPABILITIES = (SBUtils.TBufferTypeConst)"\u002A\u0086\u0048\u0086\u00F7\u000D\u0001\u0009\u000F";
  internal static SBUtils.TBufferTypeConst OID_DES_CBC = (SBUtils.TBufferTypeConst)"\u002B\u000E\u0003\u0002\u0007";
}
}

namespace SBSMIMESignatures
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class Unit : __Global
  {

  }
}

namespace SBPublicKeyCrypto
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	internal class TElPublicKeyMaterialWorkingThread : SBThreading.TElThread
	{
		internal bool FSuccess;
		
		internal Int32 FBits;
		
		internal Int32 FQBits;
		
		internal TElPublicKeyMaterial FOwner;

		internal string FErrorMessage;
		
    internal void ProgressHandler(System.Int64 Total, System.Int64 Current, Object Data, ref bool Cancel)
    {
      Cancel = Terminated;
    }

		protected override void Execute()
		{
			FSuccess = false;
			try
			{
				if (FOwner is TElDSAKeyMaterial && (FQBits != 0))
					(FOwner as TElDSAKeyMaterial).InternalGenerate(FBits, FQBits);
				else
					FOwner.InternalGenerate(FBits);
				FSuccess = true;
			}
			catch (Exception ext)
			{
				FErrorMessage = ext.Message;
			}
			FOwner.OnThreadTerminate(this);
		}


    public TElPublicKeyMaterialWorkingThread(bool CreateSuspended)
      : base(CreateSuspended)
    {
      FSuccess = false;
      FBits = 0;
      FQBits = 0;
      FErrorMessage = "";
      FOwner = null;
    }
    
    public TElPublicKeyMaterialWorkingThread(TElPublicKeyMaterial Owner)
      : this(true)
    {
      FOwner = Owner;
    }
    
    public bool Success
    {
      get {return FSuccess;}
    }
    
    public Int32 Bits
    {
      get {return FBits;}
      set {FBits = value;}
    }
    
    public Int32 QBits
    {
      get {return FQBits;}
      set {FQBits = value;}
    }
    
    public String ErrorMessage
    {
      get {return FErrorMessage;}
    }

    public override SBThreading.TElThread.MetaClass GetMetaClass()
    {
      return MetaClass.Instance;
    }

    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    public new class MetaClass : SBThreading.TElThread.MetaClass
    {
      internal new static readonly MetaClass instance = new MetaClass();

      protected internal MetaClass() {}

      public new static MetaClass Instance
      {
        get { return instance; }
      }

      public override Type ActualType
      {
        get { return typeof(TElPublicKeyMaterialWorkingThread); }
      }

      public object @new(TElPublicKeyMaterial Owner)
      {
        return new TElPublicKeyMaterialWorkingThread(Owner);
      }

      public override object @new(bool CreateSuspended)
      {
        return new TElPublicKeyMaterialWorkingThread(CreateSuspended);
      }
    }
  }
}
