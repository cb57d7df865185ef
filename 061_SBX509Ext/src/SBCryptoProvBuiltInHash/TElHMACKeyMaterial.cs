/*
 * Holds raw HMAC key bytes as a built-in crypto key that reports itself as public, exportable,
 * valid and not persistent. Bytes enter through SetValue, ImportPublic or Generate and leave
 * through GetValue or ExportPublic, and all of these work on the single FValue array. The
 * secret-side import, export and clear members do nothing or report zero bytes. Mode, IV,
 * algorithm, storage and key properties are fixed or ignored, and the nested MetaClass singleton
 * creates instances for a given provider.
 */
using Array = System.Array;
using Decimal = System.Decimal;
using Enum = System.Enum;
using String = System.String;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBCryptoProv;
using SBUtils;
using SBConstants;


namespace SBCryptoProvBuiltInHash
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElHMACKeyMaterial : SBCryptoProvBuiltIn.TElBuiltInCryptoKey
	{
		
		/// <summary>
		/// Raw key bytes. This can be null before a value is set, and every length read here treats
		/// null as zero bytes.
		/// </summary>
		protected byte[] FValue;
		
		/// <summary>
		/// The bytes travel through the public import and export path, so the key reports itself as
		/// public and not secret.
		/// </summary>
		protected override bool GetIsPublic()
		{
			return true;
		}
		
		protected override bool GetIsSecret()
		{
			return false;
		}
		
		protected override bool GetIsExportable()
		{
			return true;
		}
		
		protected override bool GetIsPersistent()
		{
			return false;
		}
		
		protected override bool GetIsValid()
		{
			return true;
		}
		
		/// <summary>
		/// Bit size is the byte length times eight: 16 bytes give 128 bits, and a null or empty
		/// value gives 0.
		/// </summary>
		protected override int GetBits()
		{
			var aITemp = FValue;
			int[] aTemp = {(aITemp == null ? 0 : aITemp.Length), 0, 0};
			return aTemp[0] << 3;
		}
		
		protected override int GetAlgorithm()
		{
			return 0;
		}
		
		protected override TElCustomCryptoKeyStorage GetKeyStorage()
		{
			return null;
		}
		
		protected override int GetMode()
		{
			return 0;
		}
		
		protected override void SetMode(int Value)
		{
		}
		
		protected override byte[] GetIV()
		{
			return SBUtils.__Global.EmptyArray();
		}
		
		protected override void SetIV(byte[] Value)
		{
		}
		
		protected override byte[] GetValue()
		{
			return FValue;
		}
		
		/// <summary>
		/// Stores the result of CloneArray on the caller's array rather than the reference itself.
		/// </summary>
		protected override void SetValue(byte[] Value)
		{
			FValue = SBUtils.__Global.CloneArray(Value);
		}
		
		/// <summary>
		/// Truncates the key to zero bytes; ClearPublic also routes here.
		/// </summary>
		public override void Reset()
		{
			SBUtils.__Global.SetLength(ref FValue, 0);
		}
		
		public override void Generate(int Bits, [DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params, [DefaultParameterValue(null)]SBUtils.TSBProgressFunc ProgressFunc, [DefaultParameterValue(null)]Object ProgressData)
		{
			// Rounds Bits up to whole bytes: 128 gives 16 bytes, 129 gives 17, and 0 gives
			// ((-1)>>3)+1 = 0. The resized buffer is then filled with random bytes.
			SBUtils.__Global.SetLength(ref FValue, (((Bits - 1) >> 3) + 1));
			var aLTemp = FValue;
			int[] aTemp = {(aLTemp == null ? 0 : aLTemp.Length), 0, 0};
			SBRandom.__Global.SBRndGenerate(FValue, 0, aTemp[0]);
		}
		
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			// Replaces the key with Size bytes taken from Buffer at StartIndex.
			SBUtils.__Global.SetLength(ref FValue, Size);
			SBUtils.__Global.Move(Buffer, StartIndex, FValue, 0, Size);
		}
		
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
		}
		
		/// <summary>
		/// Uses a two-call protocol. With Size 0 or a null Buffer it only reports the needed length
		/// in Size. Otherwise Size must be at least the key length, and on return Size holds the
		/// bytes written. For a 16-byte key, Size 32 copies 16 bytes and returns 16, while Size 8
		/// throws.
		/// </summary>
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			if (((Size == 0) || (Buffer == null)))
			{
				var aLTemp = FValue;
				int[] aTemp = {(aLTemp == null ? 0 : aLTemp.Length), 0, 0};
				Size = aTemp[0];
			}
			else
			{
				var aLTemp1 = FValue;
				int[] aTemp1 = {(aLTemp1 == null ? 0 : aLTemp1.Length), 0, 0};
				if ((Size >= aTemp1[0]))
				{
					var aITemp = FValue;
					int[] aTemp2 = {(aITemp == null ? 0 : aITemp.Length), 0, 0};
					Size = aTemp2[0];
					SBUtils.__Global.Move(FValue, 0, Buffer, StartIndex, Size);
				}
				else
				{
					throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Buffer too small");
				}
			}
		}
		
		/// <summary>
		/// Secret export writes nothing and reports 0 bytes.
		/// </summary>
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			Size = 0;
		}
		
		public override TElCustomCryptoKey Clone([DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			// Clones only under the built-in provider; any other provider raises an error.
			if (!((FCryptoProvider is SBCryptoProvBuiltIn.TElBuiltInCryptoProvider)))
			{
				throw new SBCryptoProvBuiltIn.EElBuiltInCryptoProviderError("Unsupported crypto provider");
			}
			// The new key shares FCryptoProvider and receives the current bytes through the Value
			// property.
			TElCustomCryptoKey Result = new TElHMACKeyMaterial(FCryptoProvider);
			((TElHMACKeyMaterial)Result).Value = FValue;
			return Result;
		}
		
		public override TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)]SBRDN.TElRelativeDistinguishedName Params)
		{
			return Clone(Params);
		}
		
		public override void ClearPublic()
		{
			Reset();
		}
		
		public override void ClearSecret()
		{
		}
		
		public override byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)]byte[] Default)
		{
			return Default;
		}
		
		public override void SetKeyProp(byte[] PropID, byte[] Value)
		{
		}
		
		public override void ChangeAlgorithm(int Algorithm)
		{
		}
		
		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		public TElHMACKeyMaterial(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}


		/// <summary>
		/// Singleton factory that builds keys of this type for a given provider.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoKey.MetaClass
		{
			internal static MetaClass instance = new MetaClass();

			protected internal MetaClass() : base()
			{
			}
			
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElHMACKeyMaterial);
				}
			}
			
			public override Object @new(TElCustomCryptoProvider CryptoProvider)
			{
				return new TElHMACKeyMaterial(CryptoProvider);
			}
		}
	}
}
