/*
 * Holds the PKCS#11 certificate storage's error messages and helpers for finding the storage
 * context behind a certificate. GetContextByCertificate parses the certificate's storage name into
 * token serial, slot ID, context hash, module ID and consumer ID. It then walks the global module
 * list, that module's slots, the slot's consumers and the storage's context list, narrowing by one
 * key at each level. TruncateZeros strips leading zero bytes from a buffer.
 */
using System;
using System.Runtime.InteropServices;

using SBPKCS11CertStorage;
using SBX509;
using SBUtils;
using SBPKCS11Base;
using SBConstants;
using SBStrUtils;
using SBHashFunction;

namespace SBPKCS11CertStorage {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		internal const string SPKCS11ProviderNotOpened = "PKCS#11 storage is not opened";
		internal const string SNoPKCS11ProviderSpecified = "No PKCS#11 provider DLL has been specified";
		internal const string SIndexOutOfBounds = "Index out of bounds";
		internal const string SAlgorithmDoesNotSupportEncryption = "Certificate algorithm ({0}) does not support encryption";
		internal const string SAlgorithmDoesNotSupportSigning = "Certificate algorithm ({0}) does not support signing";
		internal const string SInternalError = "Internal error";
		internal const string SNotPKCS11Certificate = "Not a PKCS#11 certificate";

		public static TElPKCS11StgCtx GetContextByCertificate( TElX509Certificate Cert )
		{
			// Only certificates whose BelongsTo is 2 are handled. Other certificates and
			// unparsable storage names throw, while a failed lookup at any later level returns
			// null.
			if ( Cert.BelongsTo != 2 )
				throw new EElCertStorageError( SNotPKCS11Certificate );

			string Hash = null;
			uint SlotID = 0;
			string TokenSerial = null;
			byte[] ModuleID = null;
			byte[] ConsumerID = null;
			if ( !ParseStorageName( Cert.StorageName, ref TokenSerial, ref SlotID, ref Hash, ref ModuleID, ref ConsumerID ) )
				throw new EElCertStorageError( SNotPKCS11Certificate );

			TElPKCS11StgCtx Result = null;
			TElPKCS11CertStorage Storage = null;
			TElPKCS11Module Module;
			TElPKCS11SlotInfo Slot;
			int Index = -1;
			int i;

			// Modules are matched by comparing the parsed module ID bytes with each module's
			// UniqueID, and the first equal one wins.
			for ( i = 0; i < SBPKCS11Base.__Global.ModuleList.ModuleCount; i++ )
			{
				Module = SBPKCS11Base.__Global.ModuleList[i];
				if ( SBUtils.__Global.CompareMem( ModuleID, Module.UniqueID ) )
				{
					Index = i;
					break;
				}
			}
			if ( Index == -1 )
				return Result;

			Module = SBPKCS11Base.__Global.ModuleList[Index];
			Index = -1;
			for ( i = 0; i < Module.SlotCount; i++ )
			{
				// A slot must match on both the numeric SlotID and the token serial string.
				if ( ( Module.get_Slot( i ).SlotID == SlotID ) && ( Module.get_Slot( i ).TokenSerial == TokenSerial ) )
				{
					Index = i;
					break;
				}
			}
			if ( Index == -1 )
				return Result;

			Slot = Module.get_Slot( Index );
			Index = -1;
			for ( i = 0; i < Slot.ConsumerCount; i++ )
			{
				// Only consumers that are certificate storages are considered, and the match is on
				// the owning storage's UniqueID.
				if ( Slot[i] is TElPKCS11ConsumerCertStorage )
				{
					Storage = ( Slot[i] as TElPKCS11ConsumerCertStorage ).FOwner;
					if ( SBUtils.__Global.CompareMem( ConsumerID, Storage.UniqueID ) )
					{
						Index = i;
						break;
					}
				}
			}
			if ( Index == -1 )
				return Result;

			if ( Slot[Index] is TElPKCS11ConsumerCertStorage )
			{
				Storage = ( Slot[Index] as TElPKCS11ConsumerCertStorage ).FOwner;
				Index = -1;
				for ( i = 0; i < Storage.FCtxList.Count; i++ )
				{
					if ( ( Storage.FCtxList[i] as TElPKCS11StgCtx ).Hash == Hash )
					{
						Index = i;
						break;
					}
				}
				if ( Index == -1 )
					return Result;
			}

			// Storage is non-null here whenever the consumer search succeeded, and Index then
			// refers to the matching context.
			if ( Storage != null )
				Result = Storage.FCtxList[Index] as TElPKCS11StgCtx;
			return Result;
		}

		public __Global()
		{
		}

		internal static byte[] TruncateZeros( byte[] Buffer, int Size )
		{
			int Start = 0;
			// For example, Buffer [0,0,5,7] with Size 4 gives Start 2 and the two-byte result
			// [5,7], and an all-zero buffer gives an empty result. Bytes past Size are ignored.
			while ( ( Start < Size ) && ( Buffer[Start] == 0 ) )
				Start++;
			return SBUtils.__Global.CloneBuffer( Buffer, Start, Size - Start );
		}

		private static bool ParseStorageName( string S, ref string TokenSerial, ref uint SlotID, ref string Hash, ref byte[] ModuleID, ref byte[] ConsumerID )
		{
			int Pos, Size;
			string Rest;

			// The name is a series of CRLF-terminated lines. The first line is skipped; token
			// serial, context hash, decimal slot ID, module ID and consumer ID follow, and each of
			// them, the last included, must end with CRLF or the parse returns false.
			Pos = S.IndexOf( "\r\n" );
			if ( Pos < 0 )
				return false;
			Rest = S.Substring( Pos + 2 );

			Pos = Rest.IndexOf( "\r\n" );
			if ( Pos < 0 )
				return false;
			TokenSerial = Rest.Substring( 0, Pos );
			Rest = Rest.Substring( Pos + 2 );

			Pos = Rest.IndexOf( "\r\n" );
			if ( Pos < 0 )
				return false;
			Hash = Rest.Substring( 0, Pos );
			Rest = Rest.Substring( Pos + 2 );

			Pos = Rest.IndexOf( "\r\n" );
			if ( Pos < 0 )
				return false;
			try
			{
				// A non-numeric or out-of-range slot ID makes uint.Parse throw, and this is turned
				// into false.
				SlotID = uint.Parse( Rest.Substring( 0, Pos ) );
			}
			catch
			{
				return false;
			}
			Rest = Rest.Substring( Pos + 2 );

			Pos = Rest.IndexOf( "\r\n" );
			if ( Pos < 0 )
				return false;
			try
			{
				// The ID buffer is first sized at half the field's text length, two characters per
				// byte, then set to the size StringToBinary reports. For example, a 4-character
				// field starts as a 2-byte buffer.
				Size = Pos / 2;
				SBUtils.__Global.SetLength( ref ModuleID, Size );
				SBUtils.__Global.StringToBinary( Rest.Substring( 0, Pos ), ref ModuleID, ref Size );
				SBUtils.__Global.SetLength( ref ModuleID, Size );
			}
			catch
			{
				return false;
			}
			Rest = Rest.Substring( Pos + 2 );

			Pos = Rest.IndexOf( "\r\n" );
			if ( Pos < 0 )
				return false;
			try
			{
				Size = Pos / 2;
				SBUtils.__Global.SetLength( ref ConsumerID, Size );
				SBUtils.__Global.StringToBinary( Rest.Substring( 0, Pos ), ref ConsumerID, ref Size );
				SBUtils.__Global.SetLength( ref ConsumerID, Size );
			}
			catch
			{
				return false;
			}

			return true;
		}
	}

} // namespace SBPKCS11CertStorage
