/*
 * Implements the IDEA block cipher on the built-in symmetric crypto base, using 8-byte blocks and
 * 16-byte keys. Only the integer algorithm ID 28692 is accepted: the OID constructor always
 * throws, and the OID support check always returns false. SetKeyMaterial validates the key
 * material. It is expanded into the FKey schedule when encryption or decryption is initialized,
 * and EncryptBlock and DecryptBlock then use that schedule on single 8-byte blocks. Static helpers
 * and the nested MetaClass singleton answer length and support queries and create instances.
 */
using SBSymmetricCrypto;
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


namespace SBCryptoProvBuiltInSym
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TElBuiltInIDEASymmetricCrypto : TElBuiltInSymmetricCrypto
	{
		
		/// <summary>
		/// Expanded key schedule. It is filled by InitializeEncryption or InitializeDecryption, so
		/// one of them must run before any block call.
		/// </summary>
		protected UInt16[] FKey;
		
		/// <summary>
		/// Accepts only an IV of 0 or 8 bytes and a key value of exactly 16 bytes. For example, a
		/// 24-byte key or a 16-byte IV is rejected before the base stores the material.
		/// </summary>
		protected override void SetKeyMaterial(TElCustomCryptoKey Material)
		{
			var aITemp = Material.IV;
			int[] aTemp = {(aITemp == null ? 0 : aITemp.Length), 0, 0};
			int b = aTemp[0];
			if (!(((b == 0) | ((b == 8)))))
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			var aLTemp = Material.Value;
			int[] aTemp1 = {(aLTemp == null ? 0 : aLTemp.Length), 0, 0};
			if (!((aTemp1[0] == 16)))
			{
				throw new EElSymmetricCryptoError("Invalid key material");
			}
			base.SetKeyMaterial(Material);
		}
		
		/// <summary>
		/// Copies the 8-byte block into a scratch buffer and runs one IDEA encryption with FKey. It
		/// then copies the 8 result bytes to OutBuffer at OutIndex, so both arrays need 8 bytes
		/// available from their indices.
		/// </summary>
		protected override void EncryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			byte[] InBuf = new byte[(8 - 1) - 0 + 1];
			byte[] OutBuf = new byte[(8 - 1) - 0 + 1];
			SBUtils.__Global.Move(Buffer, Index, InBuf, 0, 8);
			SBIDEA.__Global.Encrypt(InBuf, FKey, ref OutBuf);
			SBUtils.__Global.Move(OutBuf, 0, OutBuffer, OutIndex, 8);
		}
		
		/// <summary>
		/// Mirrors EncryptBlock, but relies on FKey holding the inverted schedule that
		/// InitializeDecryption builds for ECB and CBC.
		/// </summary>
		protected override void DecryptBlock(byte[] Buffer, int Index, ref byte[] OutBuffer, int OutIndex)
		{
			byte[] InBuf = new byte[(8 - 1) - 0 + 1];
			byte[] OutBuf = new byte[(8 - 1) - 0 + 1];
			SBUtils.__Global.Move(Buffer, Index, InBuf, 0, 8);
			SBIDEA.__Global.Decrypt(InBuf, FKey, ref OutBuf);
			SBUtils.__Global.Move(OutBuf, 0, OutBuffer, OutIndex, 8);
		}
		
		/// <summary>
		/// Sets the 8-byte block and 16-byte key sizes only for ID 28692. Any other ID throws, with
		/// the ID in the message.
		/// </summary>
		public TElBuiltInIDEASymmetricCrypto(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode) : base(Mode)
		{
			if ((AlgID == 28692))
			{
				FBlockSize = 8;
				FKeySize = 16;
			}
			else
			{
				var tmpVar = "Unsupported algorithm ({0})";
				int[] tmpVar1 = {AlgID, 0, 0};
				object[] tmpVar2 = new object[1];
				tmpVar2[0] = tmpVar1[0];
				throw new EElSymmetricCryptoError(System.String.Format(tmpVar,tmpVar2));
			}
		}
		
		/// <summary>
		/// Always throws, with the OID rendered as text in the message, because no OID is supported
		/// here.
		/// </summary>
		public TElBuiltInIDEASymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode) : base(TSBBuiltInSymmetricCryptoMode.cmDefault)
		{
			var tmpVar = "Unsupported algorithm ({0})";
			object[] tmpVar1 = new object[1];
			tmpVar1[0] = SBStrUtils.__Global.OIDToStr(AlgOID);
			throw new EElSymmetricCryptoError(System.String.Format(tmpVar,tmpVar1));
		}
		
		/// <summary>
		/// Uses algorithm ID 28692 as the default.
		/// </summary>
		public TElBuiltInIDEASymmetricCrypto([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode) : this(28692, Mode)
		{
		}
		
		public override void  InitializeEncryption()
		{
			base.InitializeEncryption();
			SBIDEA.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, out FKey);
		}
		
		/// <summary>
		/// Builds the encryption schedule first, then inverts it only for ECB and CBC, whose block
		/// decryption needs the inverse schedule. In every other mode FKey keeps the encryption
		/// schedule.
		/// </summary>
		public override void  InitializeDecryption()
		{
			base.InitializeDecryption();
			SBIDEA.__Global.ExpandKeyForEncryption(FKeyMaterial.Value, out FKey);
			UInt16[] InVK = null;
			int[] aTemp = {(FMode == TSBBuiltInSymmetricCryptoMode.cmECB ? 1 : 0), (FMode == TSBBuiltInSymmetricCryptoMode.cmCBC ? 1 : 0), 0};
			if (((aTemp[0] != 0) | (aTemp[1] != 0)))
			{
				SBIDEA.__Global.ExpandKeyForDecryption(FKey, out InVK);
				FKey = InVK;
			}
		}
		
		public override TElBuiltInSymmetricCrypto.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// These static helpers forward to the MetaClass singleton.
		/// </summary>
		protected static void  GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
		}
		
		protected static void  GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			MetaClass.instance.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
		}
		
		protected static bool IsAlgorithmSupported(byte[] AlgOID)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgOID);
		}
		
		protected static bool IsAlgorithmSupported(int AlgID)
		{
			return MetaClass.instance.IsAlgorithmSupported(AlgID);
		}


		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class MetaClass : TElBuiltInSymmetricCrypto.MetaClass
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
					return typeof(TElBuiltInIDEASymmetricCrypto);
				}
			}
			
			public override Object @new([DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInIDEASymmetricCrypto(Mode);
			}
			
			public override Object @new(byte[] AlgOID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInIDEASymmetricCrypto(AlgOID, Mode);
			}
			
			public override Object @new(int AlgID, [DefaultParameterValue(TSBBuiltInSymmetricCryptoMode.cmDefault)]TSBBuiltInSymmetricCryptoMode Mode)
			{
				return new TElBuiltInIDEASymmetricCrypto(AlgID, Mode);
			}
			
			/// <summary>
			/// Both overloads report 16-byte keys and 8-byte blocks whatever OID or ID is passed.
			/// </summary>
			protected internal override void GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}
			
			protected internal override void GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
			{
				KeyLen = 16;
				BlockLen = 8;
			}
			
			protected internal override bool IsAlgorithmSupported(byte[] AlgOID)
			{
				return false;
			}
			
			/// <summary>
			/// Returns true only for ID 28692.
			/// </summary>
			protected internal override bool IsAlgorithmSupported(int AlgID)
			{
				bool[] aTemp = {((AlgID == 28692)), false, false};
				return aTemp[0];
			}
			
		}
	}
	
}
