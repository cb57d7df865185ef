/*
 * Builds and hashes the byte string that an SSH client signs for public-key or host-based user
 * authentication, and adds small server helpers. The signed string is built in one pass: a
 * length-prefixed session ID, then the request fields. The whole buffer is handed back through the
 * ref parameter and then hashed. Other helpers pick an array index under a limit, take an MD5
 * digest, and throw the silent SSH exception.
 */
using System.Security.Cryptography;
using System;
using SBSSHCommon;
using SBCryptoProv;
using SBHashFunction;
using SBTypes;
using SBUtils;
using SBStrUtils;
using SBPEM;
using SBX509;
using SBASN1;
using SBASN1Tree;

namespace SBSSHServer
{
	public partial class TElSSHServer : TElSSHClass
	{
		/// <summary>
		/// Src is overwritten, not read. On return it holds the exact signed buffer, and the return
		/// value is its digest under HashAlg, made through FCryptoProviderManager.
		/// </summary>
		private byte[] ComputeAuthSignatureHash(int HashAlg, ref byte[] Src, byte[] Username, byte[] ServiceName, bool PublicKeyAuth, byte[] AlgName, byte[] KeyBlob, byte[] ClientHostname, byte[] ClientUsername)
		{
			byte[] result = default;
			// The session ID length is written as a 32-bit prefix. A null session ID gives a zero
			// prefix with nothing after it.
			Src = SBUtils.__Global.GetBytes32((uint)(FSSH2Params.SessionID != null ? ((Array)FSSH2Params.SessionID).Length : 0));
			byte[] Dest;
			byte[] Temp1 = SBSSHUtils.__Global.WriteString(Username, false);
			byte[] Temp2 = SBSSHUtils.__Global.WriteString(ServiceName, false);
			// The request starts with the message-type byte 50, followed by the length-prefixed
			// username and service name.
			Dest = SBUtils.__Global.SBConcatArrays((byte)50, Temp1, Temp2);
			SBUtils.__Global.ReleaseArray(ref Temp1);
			SBUtils.__Global.ReleaseArray(ref Temp2);
			// The public-key layout adds the method name, a TRUE flag, the algorithm and the key
			// blob. The host-based layout has no flag and instead adds the client host name and
			// client user name after the key blob.
			if (PublicKeyAuth)
			{
				Temp1 = Dest;
				Temp2 = SBSSHUtils.__Global.WriteString(SBSSHConstants.__Global.SSH_CONST_BUF_PUBLICKEY, false);
				byte[] Temp3 = SBSSHUtils.__Global.WriteBoolean(true);
				byte[] Temp4 = SBSSHUtils.__Global.WriteString(AlgName, false);
				byte[] Temp5 = SBSSHUtils.__Global.WriteString(KeyBlob, false);
				Dest = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Temp1, Temp2, Temp3, Temp4, Temp5 });
				SBUtils.__Global.ReleaseArray(ref Temp1);
				SBUtils.__Global.ReleaseArray(ref Temp2);
				SBUtils.__Global.ReleaseArray(ref Temp3);
				SBUtils.__Global.ReleaseArray(ref Temp4);
				SBUtils.__Global.ReleaseArray(ref Temp5);
			}
			else
			{
				Temp1 = Dest;
				Temp2 = SBSSHUtils.__Global.WriteString(SBSSHConstants.__Global.SSH_CONST_BUF_HOSTBASED, false);
				byte[] Temp3 = SBSSHUtils.__Global.WriteString(AlgName, false);
				byte[] Temp4 = SBSSHUtils.__Global.WriteString(KeyBlob, false);
				byte[] Temp5 = SBSSHUtils.__Global.WriteString(ClientHostname, false);
				byte[] Temp6 = SBSSHUtils.__Global.WriteString(ClientUsername, false);
				Dest = SBUtils.__Global.SBConcatMultipleArrays(new byte[][] { Temp1, Temp2, Temp3, Temp4, Temp5, Temp6 });
				SBUtils.__Global.ReleaseArray(ref Temp1);
				SBUtils.__Global.ReleaseArray(ref Temp2);
				SBUtils.__Global.ReleaseArray(ref Temp3);
				SBUtils.__Global.ReleaseArray(ref Temp4);
				SBUtils.__Global.ReleaseArray(ref Temp5);
				SBUtils.__Global.ReleaseArray(ref Temp6);
			}
			Temp1 = Src;
			Temp2 = FSSH2Params.SessionID;
			// The final order is length prefix, session ID, then request fields, and the separate
			// pieces are released once they are copied into Src.
			Src = SBUtils.__Global.SBConcatArrays(Temp1, Temp2, Dest);
			SBUtils.__Global.ReleaseArray(ref Temp2);
			SBUtils.__Global.ReleaseArray(ref Temp1);
			SBUtils.__Global.ReleaseArray(ref Dest);
			TElHashFunction Hash;
			// The hash object is freed in the finally block, so it is released even when Update or
			// Finish throws.
			Hash = new TElHashFunction(HashAlg, (TElCPParameters)null, FCryptoProviderManager, (TElCustomCryptoProvider)null);
			try
			{
				Hash.Update(Src, 0, Src != null ? ((Array)Src).Length : 0);
				result = Hash.Finish();
			}
			finally
			{
				object HashObj = Hash;
				SBUtils.__Global.FreeAndNil(ref HashObj);
				Hash = (TElHashFunction)HashObj;
			}
			return result;
		}

		private void RaiseSilentException()
		{
			throw new SBSSHCommon.EElSSHSilentException("Internally used and handled exception. Please ignore.");
		}

		/// <summary>
		/// Returns the index of the largest value that is at or below Limit, skipping PrevIdx;
		/// because the comparison is strict, the first of equal maxima wins. Example: Arr {3,7,5},
		/// PrevIdx 0, Limit 6. Index 0 is skipped, 7 is over the limit, and 5 gives result 2. A
		/// null array or no candidate gives -1.
		/// </summary>
		private int FindMaxIndexWithinLimit(int[] Arr, int PrevIdx, int Limit)
		{
			int result = default;
			result = -1;
			int Max = default;
			int i = default;
			Max = int.MinValue;
			if (Arr != null)
			{
				for (i = 0; i <= Arr.Length - 1; i++)
				{
					if ((i != PrevIdx) && (Arr[i] > Max) && (Arr[i] <= Limit))
					{
						Max = Arr[i];
						result = i;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Takes an MD5 digest of the whole buffer and copies it into a 128-bit digest value. The
		/// temporary array and the hash object are freed even if hashing throws.
		/// </summary>
		private TMessageDigest128 ComputeDigest128(byte[] Buffer)
		{
			TElHashFunction Hash = new TElHashFunction(SBConstants.__Global.SB_ALGORITHM_DGST_MD5, (SBCryptoProv.TElCustomCryptoProvider)null);
			byte[] aDigest = null;
			TMessageDigest128 result = default;
			try
			{
				Hash.Update(Buffer);
				aDigest = Hash.Finish();
				SBUtils.__Global.ByteArrayToDigest128(aDigest, 0, ref result);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref aDigest);
				object HashObj = Hash;
				SBUtils.__Global.FreeAndNil(ref HashObj);
				Hash = (TElHashFunction)HashObj;
			}
			return result;
		}
	}

	internal class TElSSHServerForwarding : SBUtils.TSBDisposableBase
	{
		internal string Host;
		internal int Port;
	}

	internal class TElSSHPendingKeys
	{
		internal byte[] IVCS;
		internal byte[] IVSC;
		internal byte[] EKCS;
		internal byte[] EKSC;
		internal byte[] IKCS;
		internal byte[] IKSC;
	}

}
