/*
 * Performs private-key operations for a certificate held on a PKCS#11 token and gives that
 * certificate a storage name. Callers fill SlotInfo, Session, PKHandle and Cert first. Sign and
 * Decrypt then pass PKHandle and Session.Handle to the module's native init and single-part calls
 * through pinned buffers. Both use a size-query contract: when the output space is too small, they
 * write the needed size to OutSize and return false without calling the token, so the caller can
 * retry with a bigger buffer.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBMD;
using SBMath;
using SBRSA;
using SBConstants;
using SBStrUtils;
using SBRDN;
using SBAlgorithmIdentifier;
using SBX509;
using SBASN1Tree;
using SBASN1;
using SBPEM;
using SBPKCS8;
using SBPKCS11;
using SBPKCS11Common;
using SBPKCS11Base;
using SBStringList;
using SBDSA;
using SBSHA;

namespace SBPKCS11CertStorage
{
	[StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElPKCS11StgCtx : IDisposable
	{
		private bool FDisposed;		// Disposed flag

		protected internal TElPKCS11SlotInfo SlotInfo;
		protected internal TElPKCS11SessionInfo Session;
		protected internal uint Handle;
		/// <summary>
		/// Token handle of the private key, passed to C_SignInit and C_DecryptInit as the key to
		/// use.
		/// </summary>
		protected internal uint PKHandle;
		protected internal uint KeyType;
		protected internal TElX509Certificate Cert;
		/// <summary>
		/// SHA-1 fingerprint of Cert as a string, written by SetCertStorageName.
		/// </summary>
		protected internal string Hash;
		#region IDisposable Members

		/// <summary>
		/// Frees Cert only when Disposing is true. FDisposed is set in finally, so any later call
		/// does nothing even if freeing throws.
		/// </summary>
		protected void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						// dispose managed resources here
						object temp = Cert;
						// FreeAndNil takes a ref object, so Cert goes through a local and the
						// local's final value is written back into Cert.
						SBUtils.__Global.FreeAndNil(ref temp);
						Cert = temp as TElX509Certificate;
					}
				}
				finally
				{
					FDisposed = true;
				}
			}
		}


		public void Dispose() {
			Dispose(true);
		}

		#endregion

		/// <summary>
		/// Does nothing if Cert is null. Otherwise it builds six CRLF-terminated lines: the PKCS#11
		/// marker, the token serial, the certificate's SHA-1 hash, the slot ID in decimal, the
		/// module unique ID and the consumer unique ID. It stores these as Cert.StorageName and
		/// keeps the hash in Hash.
		/// </summary>
		public void SetCertStorageName()
		{
			if (Cert != null)
			{
				string str;
				string value;
				TMessageDigest160 temp = Cert.GetHashSHA1();
				byte[] temp2 = SBUtils.__Global.StructureToByteArray(temp);
				value = temp2 != null? SBUtils.__Global.BinaryToString(temp2) : System.String.Empty;
				str = "PKCS#11\r\n" +  SlotInfo.TokenSerial + "\r\n";
				str = str + value;
				Hash = value;
				str = str +  "\r\n" +  SBStrUtils.__Global.IntToStr((int)SlotInfo.SlotID);
				str = str +  "\r\n" +  SBUtils.__Global.BinaryToString(SlotInfo.Module.UniqueID);
				str = str +  "\r\n" +  SBUtils.__Global.BinaryToString(Session.Consumer.UniqueID);
				str = str + "\r\n";
				Cert.StorageName = str;
			}
		}
		
		public bool Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			CK_MECHANISM Mechanism;
			int TmpSize;
			byte[] Temp = null;
			byte[] Temp2 = null;
			uint DataLen;
			int Len = (InBuffer != null? InBuffer.Length : 0);
			bool Result;
			
			// Algorithm 0 allows a raw output of the key size shifted right by 3, plus one; for
			// example, a size of 2048 gives 257.
			if (Cert.PublicKeyAlgorithm == 0)
			{
				Mechanism.mechanism = 1;
				TmpSize = (Cert.GetPublicKeySize() >> 3) + 1;
			}
			else if (Cert.PublicKeyAlgorithm == 4)
			{
				Mechanism.mechanism = 17;
				TmpSize = 0;
				SBUtils.__Global.SetLength(ref Temp, 20);

				SBDSA.__Global.EncodeSignature(Temp, Temp, ref Temp2, ref TmpSize);
			}
			else
				throw new EElCertStorageError(System.String.Format("Certificate algorithm ({0}) does not support signing", Cert.PublicKeyAlgorithm));
				
			// If there is too little space, the needed size is reported and false is returned
			// before any token call. OutBuffer must really hold OutSize bytes, since the result is
			// later copied into it.
			if (TmpSize > OutSize)
			{
				OutSize = TmpSize;
				Result = false;
				return Result;
			}
			
			Mechanism.pParameter = IntPtr.Zero;
			Mechanism.ulParameterLen = 0;

			// The mechanism struct is boxed and pinned only for the C_SignInit call.
			GCHandle gch = GCHandle.Alloc(Mechanism,GCHandleType.Pinned);
			try
			{
				SBPKCS11Base.__Global.PKCS11CheckError(42, SBPKCS11Base.__Global.C_SignInit(SlotInfo.Module.HLib, Session.Handle, gch.AddrOfPinnedObject(), PKHandle));
			}
			finally
			{
				gch.Free();
			}
			// For algorithm 4, Temp grows from 20 to TmpSize bytes to receive the raw output.
			// DataLen goes in as the capacity and comes back as the number of bytes written.
			DataLen = (uint)TmpSize;
			SBUtils.__Global.SetLength(ref Temp, (int)DataLen);
			GCHandle gch2 = GCHandle.Alloc(InBuffer,GCHandleType.Pinned);
			GCHandle gch3 = GCHandle.Alloc(Temp,GCHandleType.Pinned);
			try
			{
				SBPKCS11Base.__Global.PKCS11CheckError(43, SBPKCS11Base.__Global.C_Sign(SlotInfo.Module.HLib, 
					Session.Handle, 
					Marshal.UnsafeAddrOfPinnedArrayElement(InBuffer, 0), 
					(uint)Len, 
					Marshal.UnsafeAddrOfPinnedArrayElement(Temp, 0), 
					ref DataLen));
			}
			finally
			{
				gch2.Free();
				gch3.Free();
			}

			if (Cert.PublicKeyAlgorithm == 0)
			{
				SBUtils.__Global.Move(Temp, 0, OutBuffer, 0, (int)DataLen);
				OutSize = (int)DataLen;
			}
			else if (Cert.PublicKeyAlgorithm == 4)
			{
				SBUtils.__Global.SetLength(ref Temp2, 20);
				// The raw output is split into two 20-byte halves: bytes 20..39 go to Temp2 and
				// Temp keeps bytes 0..19. Both halves are encoded into OutBuffer, and a false
				// return becomes an exception.
				SBUtils.__Global.Move(Temp, 20, Temp2, 0, 20);
				SBUtils.__Global.SetLength(ref Temp, 20);
				if (!SBDSA.__Global.EncodeSignature(Temp, Temp2, ref OutBuffer, ref OutSize))
					throw new EElCertStorageError("Internal error");
			}
			else
				throw new EElCertStorageError("Internal error");
			
			Result = true;
			
			return Result;
		}
		
		/// <summary>
		/// Only algorithm 0 is accepted. It needs a non-null OutBuffer and an OutSize of at least
		/// the input length; otherwise it sets OutSize to the input length and returns false. On
		/// success, OutSize becomes the byte count reported back through DataLen.
		/// </summary>
		public bool Decrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			CK_MECHANISM Mechanism;
			uint DataLen, Result;
			int TmpSize;
			int Len = (InBuffer != null? InBuffer.Length : 0);
			
			if (Cert.PublicKeyAlgorithm == 0)
			{
				Mechanism.mechanism = 1;
				Mechanism.pParameter = IntPtr.Zero;
				Mechanism.ulParameterLen = 0;
				TmpSize = Len;
			}
			else
				throw new EElCertStorageError(System.String.Format("Certificate algorithm ({0}) does not support encryption", Cert.PublicKeyAlgorithm));
				
			if (((TmpSize > OutSize) || (OutBuffer == null)))
			{
				OutSize = TmpSize;
				return false;
			}
			
			GCHandle gch = GCHandle.Alloc(Mechanism,GCHandleType.Pinned);
			try
			{
				SBPKCS11Base.__Global.PKCS11CheckError(33, SBPKCS11Base.__Global.C_DecryptInit(SlotInfo.Module.HLib, Session.Handle, gch.AddrOfPinnedObject(), PKHandle));
			}
			finally
			{
				gch.Free();
			}
			DataLen = (uint)OutSize;
			GCHandle gch2 = GCHandle.Alloc(InBuffer,GCHandleType.Pinned);
			GCHandle gch3 = GCHandle.Alloc(OutBuffer,GCHandleType.Pinned);
			Result = SBPKCS11Base.__Global.C_Decrypt(SlotInfo.Module.HLib, Session.Handle, Marshal.UnsafeAddrOfPinnedArrayElement(InBuffer, 0), (uint)Len, Marshal.UnsafeAddrOfPinnedArrayElement(OutBuffer, 0), ref DataLen);
			gch2.Free();
			gch3.Free();
			// The status is checked only after both pins are released.
			SBPKCS11Base.__Global.PKCS11CheckError(34, Result);
			OutSize = (int)DataLen;
			
			return true;
		}
	}
}
