using System;

namespace SBOfficeSecurity
{
	/// <summary>
	/// The ODF manifest names of the encryption, digest and checksum algorithms (ODF 1.2, part 3,
	/// 4.8) and the library's algorithm constants they stand for.
	/// </summary>
	public static partial class __Global
	{
		private const int AES128 = 28677, AES192 = 28678, AES256 = 28679, Blowfish = 28688, SHA1 = 28929, SHA256 = 28932;

		public static string OpenOfficeEncryptionAlgorithmToString(int Algorithm)
		{
			switch (Algorithm)
			{
				case AES128: return "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
				case AES192: return "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
				case AES256: return "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
				default: return "Blowfish CFB";
			}
		}

		public static int OpenOfficeEncryptionStringToAlgorithm(string Name)
		{
			switch (Name)
			{
				case "http://www.w3.org/2001/04/xmlenc#aes128-cbc": return AES128;
				case "http://www.w3.org/2001/04/xmlenc#aes192-cbc": return AES192;
				case "http://www.w3.org/2001/04/xmlenc#aes256-cbc": return AES256;
				case "Blowfish CFB": return Blowfish;
			}
			throw new SBOfficeCommon.EElOfficeSecurityError("Unsupported encryption algorithm " + Name);
		}

		public static string OpenOfficeDigestAlgorithmToString(int Algorithm)
		{
			return Algorithm == SHA256 ? "http://www.w3.org/2000/09/xmldsig#sha256" : "SHA1";
		}

		public static int OpenOfficeDigestStringToAlgorithm(string Name)
		{
			switch (Name)
			{
				case "SHA1":
				case "http://www.w3.org/2000/09/xmldsig#sha1": return SHA1;
				case "SHA256":
				case "http://www.w3.org/2000/09/xmldsig#sha256":
				case "http://www.w3.org/2001/04/xmlenc#sha256": return SHA256;
			}
			throw new SBOfficeCommon.EElOfficeSecurityError("Unsupported digest algorithm " + Name);
		}

		/// <summary>Is1K: the checksum covers only the first 1024 bytes of the plain data.</summary>
		public static string OpenOfficeChecksumAlgorithmToString(int Algorithm, bool Is1K)
		{
			if (Algorithm == SHA256)
				return "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0#sha256" + (Is1K ? "-1k" : "");
			return Is1K ? "SHA1/1K" : "SHA1";
		}

		public static int OpenOfficeChecksumStringToAlgorithm(string Name)
		{
			switch (Name)
			{
				case "SHA1/1K":
				case "SHA1":
				case "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0#sha1-1k": return SHA1;
				case "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0#sha256-1k":
				case "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0#sha256": return SHA256;
			}
			throw new SBOfficeCommon.EElOfficeSecurityError("Unsupported checksum algorithm " + Name);
		}

		public static bool OpenOfficeChecksumStringIs1K(string Name)
		{
			return Name != null && (Name.EndsWith("/1K") || Name.EndsWith("-1k"));
		}

		/// <summary>The signer's certificate that a DC server's PKCS#1 answer carries (the caller frees it), or null.</summary>
		public static SBX509.TElX509Certificate ExtractCertificateFromAsyncState(SBDC.TElDCAsyncState State)
		{
			byte[] Hash = null, Signature = null, Data = null;
			int HashAlgorithm = 0;
			SBUtils.TElByteArrayList Certs = new SBUtils.TElByteArrayList();
			SBDCDef.__Global.DefaultDCRequestFactory().ProcessPKCS1SignResponse(State, ref Hash, ref HashAlgorithm, ref Signature, ref Data, null, Certs);
			if (Certs.Count == 0)
				return null;
			SBX509.TElX509Certificate Result = new SBX509.TElX509Certificate(null);
			Result.LoadFromBuffer(Certs[0]);
			return Result;
		}

		/// <summary>
		/// Root entries the binary (CryptoAPI) signature leaves out of its digest: the stream that
		/// holds that signature, and the storage of the XML signatures beside it (MS-OFFCRYPTO 2.5).
		/// </summary>
		internal static readonly string[] EXCLUDE_CRYPTOAPI_SIG_STREAM_ENTRIES = new string[] { "_signatures" };
		internal static readonly string[] EXCLUDE_CRYPTOAPI_SIG_STORAGE_ENTRIES = new string[] { "_xmlsignatures" };

		/// <summary>An entry name without its control characters ("\u0005SummaryInformation" sorts as "SummaryInformation").</summary>
		internal static string GetPrintableName(string Name)
		{
			System.Text.StringBuilder Result = new System.Text.StringBuilder();
			foreach (char C in Name ?? "")
				if (C >= ' ')
					Result.Append(C);
			return Result.ToString();
		}

		/// <summary>
		/// Hashes a BIFF8 Workbook stream record by record, leaving out each BoundSheet8 record's
		/// lbPlyPos (the sheet's stream offset, which changes whenever the file is saved).
		/// </summary>
		internal static void UpdateDigestForWorkbookStream(System.IO.Stream Stream, SBHashFunction.TElHashFunction HashFunc)
		{
			byte[] Header = new byte[4];
			while (true)
			{
				int Got = ReadFull(Stream, Header, 4);
				HashFunc.Update(Header, 0, Got);
				if (Got < 4)
					return;
				int Size = Header[2] | (Header[3] << 8);
				byte[] Data = new byte[Size];
				Got = ReadFull(Stream, Data, Size);
				int Skip = ((Header[0] | (Header[1] << 8)) == 0x0085) ? System.Math.Min(4, Got) : 0;
				HashFunc.Update(Data, Skip, Got - Skip);
				if (Got < Size)
					return;
			}
		}

		internal static int ReadFull(System.IO.Stream Stream, byte[] Buffer, int Count)
		{
			int Total = 0, N;
			while (Total < Count && (N = Stream.Read(Buffer, Total, Count - Total)) > 0)
				Total += N;
			return Total;
		}
	}
}
