/*
 * A plain container for the parts of a PKCS#7 digested-data structure: version, digest algorithm
 * and its parameters, content, and digest. Each property reads or writes its field directly, with
 * no checks and no copying, so callers share the arrays they assign.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS7 {
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7DigestedData {
		internal int FVersion;
		internal byte[] FDigestAlgorithm;
		internal byte[] FDigestAlgorithmParams;
		internal byte[] FContent;
		internal byte[] FDigest;

		/// <summary>
		/// Leaves Version at 0 and every array null.
		/// </summary>
		public TElPKCS7DigestedData()
		{
		}

		public byte[] DigestAlgorithm {
			get 
			{
				return FDigestAlgorithm;
			}
			set 
			{
				FDigestAlgorithm = value;
			}
		}

		public byte[] DigestAlgorithmParams {
			get 
			{
				return FDigestAlgorithmParams;
			}
			set 
			{
				FDigestAlgorithmParams = value;
			}
		}

		public byte[] Content {
			get 
			{
				return FContent;
			}
			set 
			{
				FContent = value;
			}
		}

		public byte[] Digest {
			get 
			{
				return FDigest;
			}
			set 
			{
				FDigest = value;
			}
		}

		public int Version {
			get 
			{
				return FVersion;
			}
			set 
			{
				FVersion = value;
			}
		}
	}
}
