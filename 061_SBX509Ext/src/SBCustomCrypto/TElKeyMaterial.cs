using System.IO;
using System;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCustomCrypto
{
	/// <summary>
	/// The common base of key materials (symmetric, public key, HMAC). The base material holds no
	/// key: descendants keep the key and override what they support.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElKeyMaterial : TSBDisposableBase
	{
		protected internal virtual bool GetValid()
		{
			return false;
		}

		protected internal virtual int GetBits()
		{
			return 0;
		}

		protected internal virtual bool GetExportable()
		{
			return false;
		}

		protected internal virtual SBCryptoProv.TElCustomCryptoKey GetCryptoKey()
		{
			return null;
		}

		public TElKeyMaterial() : base()
		{
		}

		public virtual void Generate(int Bits)
		{
			throw new ESecureBlackboxError("Unsupported operation");
		}

		public virtual void Save(Stream Stream)
		{
			throw new ESecureBlackboxError("Unsupported operation");
		}

		public virtual void Load(Stream Stream, int Count = 0)
		{
			throw new ESecureBlackboxError("Unsupported operation");
		}

		public virtual TElKeyMaterial Clone()
		{
			throw new ESecureBlackboxError("Unsupported operation");
		}

		public virtual void Assign(TElKeyMaterial Source)
		{
			throw new ESecureBlackboxError("Unsupported operation");
		}

		public bool Valid
		{
			get { return GetValid(); }
		}

		public int Bits
		{
			get { return GetBits(); }
		}

		public bool Exportable
		{
			get { return GetExportable(); }
		}

		/// <summary>
		/// The provider's key that holds the material (none in the base).
		/// </summary>
		public SBCryptoProv.TElCustomCryptoKey CryptoKey
		{
			get { return GetCryptoKey(); }
		}

		/// <summary>
		/// The class reference of TElKeyMaterial; the references of its descendants derive from it.
		/// </summary>
		[ComVisible(false)]
		[CLSCompliant(false)]
		public class TElKeyMaterialClass : SecureBlackbox.System.TClassReference
		{
			public static TElKeyMaterialClass Instance = new TElKeyMaterialClass();

			public TElKeyMaterialClass()
			{
				FInstanceTypeHandle = typeof(TElKeyMaterial).TypeHandle;
			}

			public override object CreateInstance()
			{
				return new TElKeyMaterial();
			}
		}
	}
}
