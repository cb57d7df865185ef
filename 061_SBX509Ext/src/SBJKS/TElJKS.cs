/*
 * Reads, builds and writes an in-memory keystore. Each entry holds an alias, a creation time, and
 * either a password-protected private key with its certificate chain or a single trusted
 * certificate. The four load and save methods share one layout: magic number, version 2, entry
 * count, the entries, and a trailing 20-byte SHA-1 digest. Every byte they read or write passes
 * through the ...ViaSha helpers, which feed the shared FSha context after it is seeded with the
 * keystore password and a fixed phrase, so the digest covers the whole body. Loading appends to
 * the entries already held and does not clear them.
 */
using System;
using System.Runtime.InteropServices;

namespace SBJKS
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElJKS
	{
		/// <summary>
		/// Entry storage. Every method that adds or removes entries keeps its length equal to
		/// FEntries_Count, and each growth reallocates through SetLength one slot at a time.
		/// </summary>
		private TEntry[] FEntries;
		/// <summary>
		/// Number of live entries. The index checks in GetIsPrivateKey and GetChainCount compare
		/// against this count rather than the array.
		/// </summary>
		private int FEntries_Count;
		/// <summary>
		/// Running SHA-1 state shared by the load and save methods and the ...ViaSha helpers. Each
		/// top-level load or save reinitializes it, so only one such operation can run at a time on
		/// an instance.
		/// </summary>
		private SBSHA.TSHA1Context FSha;
		
		/// <summary>
		/// Starts with an empty array so the SetLength growth in loads and adds has an array to
		/// extend.
		/// </summary>
		public TElJKS()
		{
			FEntries = new TEntry[0];
		}
		
		/// <summary>
		/// An entry counts as a private key exactly when its EncodedKey has bytes; a null or
		/// zero-length key means a trusted-certificate entry. The check throws for an index of
		/// FEntries_Count or more; for example, Index 3 with 3 entries gives 4 &gt; 3.
		/// </summary>
		protected bool GetIsPrivateKey(int Index)
		{
			if ((Index + 1) > FEntries_Count)
				throw new SBUtils.ESecureBlackboxError("Index out of entries count!");
			
			int KeyLength;
			byte[] EncodedKey = FEntries[Index].EncodedKey;
			if (EncodedKey != null)
				KeyLength = EncodedKey.Length;
			else
				KeyLength = 0;
			return !((KeyLength == 0));
		}
		
		/// <summary>
		/// Returns the chain length of an entry, treating a null chain as 0, and throws under the
		/// same index rule as GetIsPrivateKey. After a load or AddTrustedCertificate, a trusted
		/// entry holds one certificate.
		/// </summary>
		protected int GetChainCount(int Index)
		{
			if ((Index + 1) > FEntries_Count)
				throw new SBUtils.ESecureBlackboxError("Index out of entries count!");
			
			int ChainLength;
			SBX509.TElX509Certificate[] Chain = FEntries[Index].Certificate_Chain;
			if (Chain != null)
				ChainLength = Chain.Length;
			else
				ChainLength = 0;
			return ChainLength;
		}

        /// <summary>
        /// Public wrapper over GetIsPrivateKey, keeping its bounds exception.
        /// </summary>
        public bool get_IsPrivateKey(int Index) { return  GetIsPrivateKey(Index); }

        /// <summary>
        /// Parses a keystore from the stream and appends its entries. Returns 0 on success;
        /// otherwise 1 for bad magic, 2 for a short read, 4 for a version other than 2, 5 for a key
        /// that does not parse, 6 for a non-X.509 certificate, or 8 for a digest mismatch. The
        /// password only seeds the digest here; private keys stay encrypted in EncodedKey.
        /// </summary>
        public int LoadFromStream(System.IO.Stream Stream, string JKS_Pass)
        {
            byte [] TAG = new byte[1024] ;
            // The digest is seeded with the password bytes and then the fixed phrase before any
            // file byte is hashed. This is the same order SaveToStream uses; any other order would
            // give code 8 on a correct file.
            SBSHA.__Global.InitializeSHA1(ref FSha) ;
            byte [] pass = SBJKS.__Global.StringToUniBe(JKS_Pass) ;
            SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : (uint)0) ;
            pass = SBUtils.__Global.BytesOfString("Mighty Aphrodite") ;
            SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : (uint)0) ;
            byte [] Buffer = new byte[0] ;
            // TAG goes through an object reference because the helper may swap in a bigger array.
            // With 1024 bytes and reads of at most 4, it keeps the same array, so TAG sees the
            // data.
            object TagObj = TAG ;
            int res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
            if (res != 4)
                return 2 ;
            // The file must open with the four magic bytes 254, 237, 254, 237.
            if (((TAG[0] != 254) || (TAG[1] != 237)) || (TAG[2] != 254) || (TAG[3] != 237))
                return 1 ;
            res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
            if (res != 4)
                return 2 ;
            // Only the last byte of the 4-byte version word is compared with 2.
            if (TAG[3] != 2)
                return 4 ;
            res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
            if (res != 4)
                return 2 ;
            // The entry count is an unsigned big-endian word; a count of 0 goes straight to the
            // digest check.
            uint entry_count = SBJKS.__Global.BEData2Int(TAG, 4) ;
            // Each pass first appends a default entry (empty chain and key, empty alias, current
            // time) and then fills it. A failure therefore leaves that partly filled entry, and
            // all earlier ones, in the list.
            for (uint i = 1; i <= entry_count; i ++)
            {
                FEntries_Count ++ ;
                object EntriesObj = FEntries ;
                SBUtils.__Global.SetLength(ref EntriesObj, FEntries_Count);
                FEntries = (TEntry[]) EntriesObj ;
                FEntries[FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[0] ;
                FEntries[FEntries_Count - 1].EncodedKey = new byte[0] ;
                FEntries[FEntries_Count - 1].Alias = "" ;
                FEntries[FEntries_Count - 1].CreationDate = System.DateTime.Now ;
                res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
                if (res != 4)
                    return 2 ;
                // Entry tag 1 marks a private-key entry; any other value is read as a trusted
                // certificate.
                bool IsPrivateKey = SBJKS.__Global.BEData2Int(TAG, 4) == 1;
                res = LoadFromStreamViaSha(Stream, ref TagObj, 2) ;
                if (res != 2)
                    return 2 ;
                int AliasSize = (int) SBJKS.__Global.BEData2Int(TAG, 2) ;
                // pass still holds the fixed phrase bytes. It is resized to exactly the alias
                // length, so the helper keeps this array and the bytes can be decoded from pass
                // after the read.
                SBUtils.__Global.SetLength(ref pass, AliasSize);
                string Alias = "";
                object PassObj = pass ;
                res = LoadFromStreamViaSha(Stream, ref PassObj, AliasSize) ;
                Alias = SBUtils.__Global.StringOfBytes(pass);
                if (res != AliasSize)
                    return 2 ;
                FEntries[FEntries_Count - 1].Alias = Alias ;
                res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
                if (res != 4)
                    return 2 ;
                // The creation time is a count of milliseconds since 1970-01-01, stored as a high
                // and then a low big-endian 32-bit word.
                long dt = (int) SBJKS.__Global.BEData2Int(TAG, 4) ;
                res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
                if (res != 4)
                    return 2 ;
                dt = (dt << 32) + SBJKS.__Global.BEData2Int(TAG, 4) ;
                // Worked example: dt = 172805000 gives 2 days and 5000 ms, so the date becomes
                // 1970-01-03 00:00:05.
                int header_days = (int) (dt / 86400000);
                int milliseconds = (int) (dt % 86400000);
                FEntries[FEntries_Count - 1].CreationDate = (new System.DateTime(1970, 1, 1)).AddDays(header_days);
                FEntries[FEntries_Count - 1].CreationDate = FEntries[FEntries_Count - 1].CreationDate.AddMilliseconds(milliseconds);
                if (IsPrivateKey)
                {
                    res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
                    if (res != 4)
                        return 2 ;
                    int KeySize = (int) SBJKS.__Global.BEData2Int(TAG, 4) ;
                    // An empty array makes the helper allocate one of KeySize bytes, which is why
                    // the result is read back from PassObj.
                    PassObj = new byte[0] ;
                    res = LoadFromStreamViaSha(Stream, ref PassObj, KeySize) ;
                    if (res != KeySize)
                        return 2 ;
                    pass = (byte[]) PassObj ;
                    // The key blob is parsed as an encrypted PKCS#8 structure, but only its
                    // EncryptedData is kept. The algorithm fields are rebuilt with fixed values
                    // when saving.
                    SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo Key = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
                    if (Key.LoadFromBuffer(pass, 0, KeySize) != 0)
                        return 5 ;
                    // EncodedKey is cleared and resized to the encrypted data length before the
                    // copy. An empty EncryptedData therefore leaves a zero-length key, and
                    // GetIsPrivateKey then treats the entry as a trusted certificate.
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, 0);
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, (Key.EncryptedData != null) ? Key.EncryptedData.Length : 0);
                    SBUtils.__Global.Move(Key.EncryptedData, 0, FEntries[FEntries_Count - 1].EncodedKey, 0, (Key.EncryptedData != null) ? Key.EncryptedData.Length : 0);
                    res = LoadFromStreamViaSha(Stream, ref TagObj, 4) ;
                    if (res != 4)
                        return 2 ;
                    // Each chain certificate grows the array by one slot and is loaded into a new
                    // certificate object in that slot. The first failing certificate ends the
                    // whole load with its code.
                    uint CertCount = SBJKS.__Global.BEData2Int(TAG, 4);
                    for (int j = 1; j <= CertCount; j ++)
                    {
                        int ChainLength = ((FEntries[FEntries_Count - 1].Certificate_Chain != null) ? FEntries[FEntries_Count - 1].Certificate_Chain.Length : 0) + 1;
                        object ChainObj = FEntries[FEntries_Count - 1].Certificate_Chain;
                        SBUtils.__Global.SetLength(ref ChainObj, ChainLength);
                        FEntries[FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[]) ChainObj;
                        FEntries[FEntries_Count - 1].Certificate_Chain[ChainLength - 1] = new SBX509.TElX509Certificate(null);
                        int err_code = LoadCertFromStream(Stream, ref FEntries[FEntries_Count - 1].Certificate_Chain[ChainLength - 1]);
                        if (err_code != 0)
                            return err_code ;
                    }
                }
                else
                {
                    // A trusted entry carries exactly one certificate record, with no count field
                    // before it.
                    object ChainObj = FEntries[FEntries_Count - 1].Certificate_Chain;
                    SBUtils.__Global.SetLength(ref ChainObj, 1);
                    FEntries[FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[]) ChainObj;
                    FEntries[FEntries_Count - 1].Certificate_Chain[0] = new SBX509.TElX509Certificate(null);
                    int err_code_0 = LoadCertFromStream(Stream, ref FEntries[FEntries_Count - 1].Certificate_Chain[0]);
                    if (err_code_0 != 0)
                        return err_code_0 ;
                }
            }
            // The digest is finalized over everything read so far and compared with the next 20
            // bytes of the input.
            SBUtils.TMessageDigest160 FinalDigest = SBSHA.__Global.FinalizeSHA1(ref FSha);
            SBUtils.__Global.SetLength(ref pass, 20);
            pass = SBUtils.__Global.StructureToByteArray(FinalDigest);
            SBUtils.__Global.SetLength(ref Buffer, 20);
            object BufferObj = Buffer ;
            res = LoadFromStreamViaSha(Stream, ref BufferObj, 20) ;
            if (res != 20)
                return 2 ;
            if (!SBUtils.__Global.CompareMem(pass, Buffer))
                return 8 ;
            return 0 ;
        }
        /// <summary>
        /// Same parsing and return codes as LoadFromStream, but it reads Src_Buffer from BufferPos
        /// up to BufferSize. BufferPos advances past every consumed byte, so on success it points
        /// just after the digest, and on failure it marks where reading stopped.
        /// </summary>
        public int LoadFromBuffer(byte[] Src_Buffer, int BufferSize, ref int BufferPos, string JKS_Pass)
        {
            byte [] TAG = new byte[1024] ;
            SBSHA.__Global.InitializeSHA1(ref FSha) ;
            byte [] pass = SBJKS.__Global.StringToUniBe(JKS_Pass) ;
            SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : (uint)0) ;
            pass = SBUtils.__Global.BytesOfString("Mighty Aphrodite") ;
            SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : (uint)0) ;
            byte [] Buffer = new byte[0] ;
            object TagObj = TAG ;
            int res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
            if (res != 4)
                return 2 ;
            if (((TAG[0] != 254) || (TAG[1] != 237)) || (TAG[2] != 254) || (TAG[3] != 237))
                return 1 ;
            res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
            if (res != 4)
                return 2 ;
            if (TAG[3] != 2)
                return 4 ;
            res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
            if (res != 4)
                return 2 ;
            uint entry_count = SBJKS.__Global.BEData2Int(TAG, 4) ;
            for (uint i = 1; i <= entry_count; i ++)
            {
                FEntries_Count ++ ;
                object EntriesObj = FEntries ;
                SBUtils.__Global.SetLength(ref EntriesObj, FEntries_Count);
                FEntries = (TEntry[]) EntriesObj ;
                FEntries[FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[0] ;
                FEntries[FEntries_Count - 1].EncodedKey = new byte[0] ;
                FEntries[FEntries_Count - 1].Alias = "" ;
                FEntries[FEntries_Count - 1].CreationDate = System.DateTime.Now ;
                res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
                if (res != 4)
                    return 2 ;
                bool IsPrivateKey = SBJKS.__Global.BEData2Int(TAG, 4) == 1;
                res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 2) ;
                if (res != 2)
                    return 2 ;
                int AliasSize = (int) SBJKS.__Global.BEData2Int(TAG, 2) ;
                // A new array of exactly AliasSize bytes is made, so the helper copies straight
                // into pass.
                pass = new byte[AliasSize] ;
                string Alias = "";
                object PassObj = pass ;
                res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref PassObj, AliasSize) ;
                Alias = SBUtils.__Global.StringOfBytes(pass);
                if (res != AliasSize)
                    return 2 ;
                FEntries[FEntries_Count - 1].Alias = Alias ;
                res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
                if (res != 4)
                    return 2 ;
                long dt = (int) SBJKS.__Global.BEData2Int(TAG, 4) ;
                res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
                if (res != 4)
                    return 2 ;
                dt = (dt << 32) + SBJKS.__Global.BEData2Int(TAG, 4) ;
                int header_days = (int) (dt / 86400000);
                int milliseconds = (int) (dt % 86400000);
                FEntries[FEntries_Count - 1].CreationDate = (new System.DateTime(1970, 1, 1)).AddDays(header_days);
                FEntries[FEntries_Count - 1].CreationDate = FEntries[FEntries_Count - 1].CreationDate.AddMilliseconds(milliseconds);
                if (IsPrivateKey)
                {
                    res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
                    if (res != 4)
                        return 2 ;
                    int KeySize = (int) SBJKS.__Global.BEData2Int(TAG, 4) ;
                    // The key size is checked against the bytes left before allocating, so a
                    // corrupt length returns 2 rather than sizing an array from it.
                    if ((KeySize < 0) || (KeySize > BufferSize - BufferPos))
                        return 2 ;
                    SBUtils.__Global.SetLength(ref pass, KeySize);
                    PassObj = pass ;
                    res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref PassObj, KeySize) ;
                    if (res != KeySize)
                        return 2 ;
                    SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo Key = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
                    if (Key.LoadFromBuffer(pass, 0, KeySize) != 0)
                        return 5 ;
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, 0);
                    SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, (Key.EncryptedData != null) ? Key.EncryptedData.Length : 0);
                    SBUtils.__Global.Move(Key.EncryptedData, 0, FEntries[FEntries_Count - 1].EncodedKey, 0, (Key.EncryptedData != null) ? Key.EncryptedData.Length : 0);
                    res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TagObj, 4) ;
                    if (res != 4)
                        return 2 ;
                    uint CertCount = SBJKS.__Global.BEData2Int(TAG, 4);
                    for (int j = 1; j <= CertCount; j ++)
                    {
                        int ChainLength = ((FEntries[FEntries_Count - 1].Certificate_Chain != null) ? FEntries[FEntries_Count - 1].Certificate_Chain.Length : 0) + 1;
                        object ChainObj = FEntries[FEntries_Count - 1].Certificate_Chain;
                        SBUtils.__Global.SetLength(ref ChainObj, ChainLength);
                        FEntries[FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[]) ChainObj;
                        FEntries[FEntries_Count - 1].Certificate_Chain[ChainLength - 1] = new SBX509.TElX509Certificate(null);
                        int err_code = LoadCertFromBuffer(Src_Buffer, BufferSize, ref BufferPos, ref FEntries[FEntries_Count - 1].Certificate_Chain[ChainLength - 1]);
                        if (err_code != 0)
                            return err_code ;
                    }
                }
                else
                {
                    object ChainObj = FEntries[FEntries_Count - 1].Certificate_Chain;
                    SBUtils.__Global.SetLength(ref ChainObj, 1);
                    FEntries[FEntries_Count - 1].Certificate_Chain = (SBX509.TElX509Certificate[]) ChainObj;
                    FEntries[FEntries_Count - 1].Certificate_Chain[0] = new SBX509.TElX509Certificate(null);
                    int err_code_0 = LoadCertFromBuffer(Src_Buffer, BufferSize, ref BufferPos, ref FEntries[FEntries_Count - 1].Certificate_Chain[0]);
                    if (err_code_0 != 0)
                        return err_code_0 ;
                }
            }
            SBUtils.TMessageDigest160 FinalDigest = SBSHA.__Global.FinalizeSHA1(ref FSha);
            SBUtils.__Global.SetLength(ref pass, 20);
            pass = SBUtils.__Global.StructureToByteArray(FinalDigest);
            SBUtils.__Global.SetLength(ref Buffer, 20);
            object BufferObj = Buffer ;
            res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref BufferObj, 20) ;
            if (res != 20)
                return 2 ;
            if (!SBUtils.__Global.CompareMem(pass, Buffer))
                return 8 ;
            return 0 ;
        }
        
		/// <summary>
		/// Mirrors the SaveToBuffer layout to count the bytes it writes. That is 12 for the magic,
		/// version and count words, and per entry 14 (4 tag, 2 alias length, 8 time) plus the
		/// alias. A private key adds 8 (key length and certificate count) plus the wrapped key.
		/// Each certificate adds 11 (2 type length, 5 type bytes, 4 length) plus its size, and 20
		/// more go to the digest.
		/// </summary>
		public int GetSaveBufferSize()
		{
			int size = 12;
			byte[] Buffer = new byte[0];
			for (int i = 1; i <= FEntries_Count; i++)
			{
				// An empty alias is counted as the name the save will substitute; for example,
				// entry 3 adds 6 characters for "alias3".
				if (((FEntries[i - 1].Alias != null) ? FEntries[i - 1].Alias.Length : 0) == 0)
					size += ((string)("alias" + SBStrUtils.__Global.IntToStr(i))).Length;
				else
					size += (FEntries[i - 1].Alias != null) ? FEntries[i - 1].Alias.Length : 0;
				size += 14;
				int KeyLength = (FEntries[i - 1].EncodedKey != null) ? FEntries[i - 1].EncodedKey.Length : 0;
				if (KeyLength != 0)
				{
					size += 8;
					// The key is wrapped exactly as the save wraps it, into a scratch buffer twice
					// its length, so KeyBufferSize comes back as the encoded size.
					SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo Key = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
					Key.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("\x002B\x0006\x0001\x0004\x0001\x002A\x0002\x0011\x0001\x0001");
					Key.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x0005\x0000");
					Key.EncryptedData = FEntries[i - 1].EncodedKey;
					int KeyBufferSize = KeyLength * 2;
					SBUtils.__Global.SetLength(ref Buffer, KeyBufferSize);
					Key.SaveToBuffer(Buffer, 0, ref KeyBufferSize);
					size += KeyBufferSize;
					int ChainLength = (FEntries[i - 1].Certificate_Chain != null) ? FEntries[i - 1].Certificate_Chain.Length : 0;
					for (int j = 1; j <= ChainLength; j++)
						size += (int) FEntries[i - 1].Certificate_Chain[j - 1].CertificateSize + 11;
				}
				else
					size += (int) FEntries[i - 1].Certificate_Chain[0].CertificateSize + 11;
			}
			return (size + 20);
		}
		
		/// <summary>
		/// Writes all entries in the layout LoadFromStream reads, hashing every byte into the
		/// seeded digest and appending the digest last. Returns 0, 3 when a write fails, or a code
		/// from SaveCertToStream. An entry with an empty alias is renamed in place to "alias" plus
		/// its 1-based position, so the entries themselves change.
		/// </summary>
		public int SaveToStream(System.IO.Stream Stream, string JKS_Pass)
		{
			byte[] TAG = new byte[1024];
			SBSHA.__Global.InitializeSHA1(ref FSha);
			byte[] pass = SBJKS.__Global.StringToUniBe(JKS_Pass);
			SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : 0);
			pass = SBUtils.__Global.BytesOfString("Mighty Aphrodite");
			SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : 0);
			TAG[0] = 254;
			TAG[1] = 237;
			TAG[2] = 254;
			TAG[3] = 237;
			object TagObj = TAG;
			int res = SaveToStreamViaSha(Stream, ref TagObj, 4);
			if (res != 4)
				return 3;
			// Version word 2, written big-endian.
			SBJKS.__Global.Int2BEData(2, ref TAG, 4);
			TagObj = TAG;
			res = SaveToStreamViaSha(Stream, ref TagObj, 4);
			if (res != 4)
				return 3;
			SBJKS.__Global.Int2BEData((uint) FEntries_Count, ref TAG, 4);
			TagObj = TAG;
			res = SaveToStreamViaSha(Stream, ref TagObj, 4);
			if (res != 4)
				return 3;
			for (int i = 1; i <= FEntries_Count; i++)
			{
				int KeyLength = (FEntries[i - 1].EncodedKey != null) ? FEntries[i - 1].EncodedKey.Length : 0;
				// Tag 1 marks a private-key entry and 2 a trusted certificate, chosen by whether
				// EncodedKey has bytes.
				if (KeyLength != 0)
					SBJKS.__Global.Int2BEData(1, ref TAG, 4);
				else
					SBJKS.__Global.Int2BEData(2, ref TAG, 4);
				TagObj = TAG;
				res = SaveToStreamViaSha(Stream, ref TagObj, 4);
				if (res != 4)
					return 3;
				if (((FEntries[i - 1].Alias != null) ? FEntries[i - 1].Alias.Length : 0) == 0)
					FEntries[i - 1].Alias = "alias" + SBStrUtils.__Global.IntToStr(i);
				// The 2-byte big-endian alias prefix counts the bytes from BytesOfString, which
				// are then written as they are.
				pass = SBUtils.__Global.BytesOfString(FEntries[i - 1].Alias);
				int AliasLength = (pass != null) ? pass.Length : 0;
				SBJKS.__Global.Int2BEData((uint) AliasLength, ref TAG, 2);
				TagObj = TAG;
				res = SaveToStreamViaSha(Stream, ref TagObj, 2);
				if (res != 2)
					return 3;
				object PassObj = pass;
				res = SaveToStreamViaSha(Stream, ref PassObj, AliasLength);
				if (res != AliasLength)
					return 3;
				System.DateTime epoch = new System.DateTime(1970, 1, 1);
				// The time is rebuilt as whole days since 1970-01-01 times 86400000 plus
				// milliseconds into the day. For example, 2 days and 5000 ms give 172805000, which
				// is then written high word first.
				long days = (int) SBJKS.__Global.DaysBetween(epoch, (System.DateTime) FEntries[i - 1].CreationDate);
				long milliseconds = (long) SBJKS.__Global.MilliSecondOfTheDay(FEntries[i - 1].CreationDate);
				long dt = days * 86400000 + milliseconds;
				SBJKS.__Global.Int2BEData((uint) (dt >> 32), ref TAG, 4);
				TagObj = TAG;
				res = SaveToStreamViaSha(Stream, ref TagObj, 4);
				if (res != 4)
					return 3;
				SBJKS.__Global.Int2BEData((uint) (dt & 0xFFFFFFFF), ref TAG, 4);
				TagObj = TAG;
				res = SaveToStreamViaSha(Stream, ref TagObj, 4);
				if (res != 4)
					return 3;
				if (KeyLength != 0)
				{
					// EncodedKey holds only encrypted bytes, so it is wrapped in a PKCS#8
					// encrypted-key structure with fixed algorithm and parameter bytes. Size
					// starts at twice the key length and comes back as the encoded length used for
					// both the prefix and the write.
					SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo Key = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
					Key.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("\x002B\x0006\x0001\x0004\x0001\x002A\x0002\x0011\x0001\x0001");
					Key.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x0005\x0000");
					Key.EncryptedData = FEntries[i - 1].EncodedKey;
					int Size = KeyLength * 2;
					SBUtils.__Global.SetLength(ref pass, Size);
					Key.SaveToBuffer(pass, 0, ref Size);
					SBJKS.__Global.Int2BEData((uint) Size, ref TAG, 4);
					TagObj = TAG;
					res = SaveToStreamViaSha(Stream, ref TagObj, 4);
					if (res != 4)
						return 3;
					PassObj = pass;
					res = SaveToStreamViaSha(Stream, ref PassObj, Size);
					if (res != Size)
						return 3;
					// A private-key entry writes its chain count and then each certificate; the
					// first certificate error is returned unchanged.
					uint Cert_Count = (uint) ((FEntries[i - 1].Certificate_Chain != null) ? FEntries[i - 1].Certificate_Chain.Length : 0);
					SBJKS.__Global.Int2BEData(Cert_Count, ref TAG, 4);
					TagObj = TAG;
					res = SaveToStreamViaSha(Stream, ref TagObj, 4);
					if (res != 4)
						return 3;
					for (int j = 1; j <= Cert_Count; j++)
					{
						Size = SaveCertToStream(Stream, FEntries[i - 1].Certificate_Chain[j - 1]);
						if (Size != 0)
							return Size;
					}
				}
				else
				{
					// A trusted entry writes only its first certificate, with no count.
					res = SaveCertToStream(Stream, FEntries[i - 1].Certificate_Chain[0]);
					if (res != 0)
						return res;
				}
			}
			// The digest covers the password, the fixed phrase and every byte written so far. It
			// goes out through the same helper.
			SBUtils.TMessageDigest160 FinalDigest = SBSHA.__Global.FinalizeSHA1(ref FSha);
			SBUtils.__Global.SetLength(ref pass, 20);
			pass = SBUtils.__Global.StructureToByteArray(FinalDigest);
			object DigestObj = pass;
			res = SaveToStreamViaSha(Stream, ref DigestObj, 20);
			if (res != 20)
				return 3;
			return 0;
		}
		
		/// <summary>
		/// Buffer counterpart of SaveToStream, writing into DstBuffer from BufferPos. It first
		/// compares the room left with GetSaveBufferSize and returns 9 without writing anything if
		/// the room is smaller. On success BufferPos ends just past the digest.
		/// </summary>
		public int SaveToBuffer(ref byte[] DstBuffer, int BufferSize, ref int BufferPos, string JKS_Pass)
		{
			if ((BufferSize - BufferPos) < GetSaveBufferSize())
				return 9;
			byte[] TAG = new byte[1024];
			SBSHA.__Global.InitializeSHA1(ref FSha);
			byte[] pass = SBJKS.__Global.StringToUniBe(JKS_Pass);
			SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : (uint) 0);
			pass = SBUtils.__Global.BytesOfString("Mighty Aphrodite");
			SBSHA.__Global.HashSHA1(ref FSha, pass, (pass != null) ? ((uint) pass.Length) : (uint) 0);
			TAG[0] = 254;
			TAG[1] = 237;
			TAG[2] = 254;
			TAG[3] = 237;
			// SaveToBufferViaSha copies from the start of TAG, so each field is encoded into TAG's
			// first bytes before the call.
			int res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
			if (res != 4)
				return 3;
			SBJKS.__Global.Int2BEData(2, ref TAG, 4);
			res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
			if (res != 4)
				return 3;
			SBJKS.__Global.Int2BEData((uint) FEntries_Count, ref TAG, 4);
			res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
			if (res != 4)
				return 3;
			for (int i = 1; i <= FEntries_Count; i++)
			{
				int KeyLength = (FEntries[i - 1].EncodedKey != null) ? FEntries[i - 1].EncodedKey.Length : 0;
				if (KeyLength != 0)
					SBJKS.__Global.Int2BEData(1, ref TAG, 4);
				else
					SBJKS.__Global.Int2BEData(2, ref TAG, 4);
				res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
				if (res != 4)
					return 3;
				if (((FEntries[i - 1].Alias != null) ? FEntries[i - 1].Alias.Length : 0) == 0)
					FEntries[i - 1].Alias = "alias" + SBStrUtils.__Global.IntToStr(i);
				pass = SBUtils.__Global.BytesOfString(FEntries[i - 1].Alias);
				int AliasLength = (pass != null) ? pass.Length : 0;
				SBJKS.__Global.Int2BEData((uint) AliasLength, ref TAG, 2);
				res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 2);
				if (res != 2)
					return 3;
				res = SaveToBufferViaSha(pass, ref DstBuffer, ref BufferPos, AliasLength);
				if (res != AliasLength)
					return 3;
				System.DateTime epoch = new System.DateTime(1970, 1, 1);
				long days = (int) SBJKS.__Global.DaysBetween(epoch, (System.DateTime) FEntries[i - 1].CreationDate);
				long milliseconds = (long) SBJKS.__Global.MilliSecondOfTheDay(FEntries[i - 1].CreationDate);
				long dt = days * 86400000 + milliseconds;
				SBJKS.__Global.Int2BEData((uint) (dt >> 32), ref TAG, 4);
				res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
				if (res != 4)
					return 3;
				SBJKS.__Global.Int2BEData((uint) (dt & 0xFFFFFFFF), ref TAG, 4);
				res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
				if (res != 4)
					return 3;
				if (KeyLength != 0)
				{
					SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo Key = new SBPKCS8.TElPKCS8EncryptedPrivateKeyInfo();
					Key.EncryptionAlgorithm = SBUtils.__Global.BytesOfString("\x002B\x0006\x0001\x0004\x0001\x002A\x0002\x0011\x0001\x0001");
					Key.EncryptionAlgorithmParams = SBUtils.__Global.BytesOfString("\x0005\x0000");
					Key.EncryptedData = FEntries[i - 1].EncodedKey;
					int Size = KeyLength * 2;
					SBUtils.__Global.SetLength(ref pass, Size);
					Key.SaveToBuffer(pass, 0, ref Size);
					SBJKS.__Global.Int2BEData((uint) Size, ref TAG, 4);
					res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
					if (res != 4)
						return 3;
					res = SaveToBufferViaSha(pass, ref DstBuffer, ref BufferPos, Size);
					if (res != Size)
						return 3;
					uint Cert_Count = (uint) ((FEntries[i - 1].Certificate_Chain != null) ? FEntries[i - 1].Certificate_Chain.Length : 0);
					SBJKS.__Global.Int2BEData(Cert_Count, ref TAG, 4);
					res = SaveToBufferViaSha(TAG, ref DstBuffer, ref BufferPos, 4);
					if (res != 4)
						return 3;
					for (int j = 1; j <= Cert_Count; j++)
					{
						// Each certificate record is written at BufferPos, which the writer
						// advances.
						res = SaveCertToBuffer(FEntries[i - 1].Certificate_Chain[j - 1], ref DstBuffer, BufferSize - BufferPos, ref BufferPos);
						if (res != 0)
							return res;
					}
				}
				else
				{
					res = SaveCertToBuffer(FEntries[i - 1].Certificate_Chain[0], ref DstBuffer, BufferSize - BufferPos, ref BufferPos);
					if (res != 0)
						return res;
				}
			}
			SBUtils.TMessageDigest160 FinalDigest = SBSHA.__Global.FinalizeSHA1(ref FSha);
			SBUtils.__Global.SetLength(ref pass, 20);
			pass = SBUtils.__Global.StructureToByteArray(FinalDigest);
			res = SaveToBufferViaSha(pass, ref DstBuffer, ref BufferPos, 20);
			if (res != 20)
				return 3;
			return 0;
		}
		
		/// <summary>
		/// IndexerName gives the indexer the metadata name PrivateKeyCert_Count. Indexing returns
		/// the chain length of that entry through GetChainCount, with its bounds exception.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("PrivateKeyCert_Count")]
		public int this[int index] { get { return  GetChainCount(index); } }

		public int Entries_Count { get { return  FEntries_Count; } }
		/// <summary>
		/// Decrypts a protected key laid out as a 20-byte seed, the encrypted body and a 20-byte
		/// check digest. Each keystream block is SHA-1 of the password followed by the previous
		/// block, starting from the seed, and is XORed over the next 20 body bytes. Returns false
		/// with an empty key when Data is shorter than 40 bytes. Otherwise it returns true only if
		/// SHA-1 of the password then the plaintext equals the stored check.
		/// </summary>
		private bool Decryptkey(byte[] Data, byte[] Pass, ref byte[] Key)
		{
			SBSHA.TSHA1Context SHA = new SBSHA.TSHA1Context();
			byte[] IV = new byte[20];
			byte[] Check = new byte[20];
			byte[] hashres = new byte[20];
			int DataLength = (Data != null) ? Data.Length : 0;
			if (DataLength < 40)
			{
				Key = new byte[0];
				return false;
			}
			// Example: 100 bytes of Data give a 60-byte key, decrypted in three rounds at i = 0,
			// 20 and 40.
			Key = new byte[(DataLength - 40)];
			SBUtils.__Global.Move(Data, 0, IV, 0, 20);
			SBUtils.__Global.Move(Data, DataLength - 20, Check, 0, 20);
			for (int i = 0; i < Key.Length; i += 20)
			{
				SBSHA.__Global.InitializeSHA1(ref SHA);
				SBSHA.__Global.HashSHA1(ref SHA, Pass, (Pass != null) ? ((uint) Pass.Length) : (uint)0);
				SBSHA.__Global.HashSHA1(ref SHA, IV, (uint) IV.Length);
				SBUtils.TMessageDigest160 Digest = SBSHA.__Global.FinalizeSHA1(ref SHA);
				hashres = SBUtils.__Global.StructureToByteArray(Digest);
				// IV is overwritten with the new digest, chaining each keystream block to the one
				// before.
				SBUtils.__Global.Move(hashres, 0, IV, 0, 20);
				// The inner bound ends the last round early when the key length is not a multiple
				// of 20. Body bytes sit 20 past the key index because the seed comes first.
				for (int j = 0; (j < IV.Length) && ((i + j) < Key.Length); j ++)
					Key[i + j] = (byte) (IV[j] ^ Data[(i + j) + 20]);
			}
			// Key is filled even when the check fails; only the return value shows that the
			// password was wrong.
			SBSHA.__Global.InitializeSHA1(ref SHA);
			SBSHA.__Global.HashSHA1(ref SHA, Pass, (Pass != null) ? ((uint) Pass.Length) : (uint)0);
			SBSHA.__Global.HashSHA1(ref SHA, Key, (uint) Key.Length);
			SBUtils.TMessageDigest160 KeyDigest = SBSHA.__Global.FinalizeSHA1(ref SHA);
			hashres = SBUtils.__Global.StructureToByteArray(KeyDigest);
			return SBUtils.__Global.CompareMem(Check, hashres);
		}
		
		/// <summary>
		/// Inverse of Decryptkey. The output is KeyLength + 40 bytes: a random 20-byte seed, the
		/// key XORed with the SHA-1 chain over password and seed, and SHA-1 of the password then
		/// the plain key as the last 20 bytes. Always returns true. Example: a 45-byte key gives 85
		/// bytes, with rounds at 0, 20 and 40, the last covering 5 bytes.
		/// </summary>
		private bool Encryptkey(byte[] Key, byte[] Pass, ref byte[] Encrypted)
		{
			int KeyLength = (Key != null) ? Key.Length : 0;
			Encrypted = new byte[(KeyLength + 40)];
			SBSHA.TSHA1Context SHA = new SBSHA.TSHA1Context();
			byte[] IV = new byte[20];
			byte[] IVTr = new byte[20];
			SBRandom.TElRandom RandGenerator = new SBRandom.TElRandom();
			RandGenerator.Randomize(SBUtils.__Global.BytesOfString("secureblackbox"));
			RandGenerator.Generate(ref IV, 20);
			SBUtils.__Global.Move(IV, 0, Encrypted, 0, 20);
			for (int i = 0; i < KeyLength; i += 20)
			{
				SBSHA.__Global.InitializeSHA1(ref SHA);
				SBSHA.__Global.HashSHA1(ref SHA, Pass, (Pass != null) ? ((uint) Pass.Length) : (uint)0);
				SBSHA.__Global.HashSHA1(ref SHA, IV, (IV != null) ? ((uint) IV.Length) : (uint)0);
				SBUtils.TMessageDigest160 Digest = SBSHA.__Global.FinalizeSHA1(ref SHA);
				IVTr = SBUtils.__Global.StructureToByteArray(Digest);
				SBUtils.__Global.Move(IVTr, 0, IV, 0, 20);
				for (int j = 0; (j < ((IV != null) ? IV.Length : 0)) && ((i + j) < KeyLength); j ++)
					Encrypted[(i + j) + 20] = (byte) (IV[j] ^ Key[i + j]);
			}
			SBSHA.__Global.InitializeSHA1(ref SHA);
			SBSHA.__Global.HashSHA1(ref SHA, Pass, (Pass != null) ? ((uint) Pass.Length) : (uint)0);
			SBSHA.__Global.HashSHA1(ref SHA, Key, (uint) KeyLength);
			SBUtils.TMessageDigest160 KeyDigest = SBSHA.__Global.FinalizeSHA1(ref SHA);
			IVTr = SBUtils.__Global.StructureToByteArray(KeyDigest);
			// The check digest fills the final 20 bytes, after the encrypted body.
			SBUtils.__Global.Move(IVTr, 0, Encrypted, ((Encrypted != null) ? Encrypted.Length : 0) - 20, 20);
			return true;
		}
		
		/// <summary>
		/// Decrypts the key of a private-key entry, converting the password with StringToUniBe as
		/// the store password is. Throws for a bad index or a trusted entry, and returns true only
		/// when the check digest matches.
		/// </summary>
		public bool GetPrivateKey(int Index, string Pass, ref byte[] Key)
		{
			if (!GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a private key!");
			
			byte[] UniPass = SBJKS.__Global.StringToUniBe(Pass);
			return Decryptkey(FEntries[Index].EncodedKey, UniPass, ref Key);
		}
		
		/// <summary>
		/// Re-encrypts the key of an existing private-key entry, leaving its chain, alias and time.
		/// Because the test looks at the current key, a trusted-certificate entry cannot be turned
		/// into a key entry this way.
		/// </summary>
		public bool SetPrivateKey(int Index, string Pass, byte[] Key)
		{
			if (!GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a private key!");
			
			byte[] UniPass = SBJKS.__Global.StringToUniBe(Pass);
			return Encryptkey(Key, UniPass, ref FEntries[Index].EncodedKey);
		}
		
		/// <summary>
		/// Appends a private-key entry with an empty chain, empty alias and the current time.
		/// Returns the new count, which is the entry's 1-based position. An empty or null key
		/// leaves EncodedKey at length 0, so the entry then reads as a trusted-certificate entry.
		/// Certificates are added afterwards with AddKeyCertificate.
		/// </summary>
		public int AddPrivateKey(string Pass, byte[] Key)
		{
			byte[] UniPass = SBJKS.__Global.StringToUniBe(Pass);
			FEntries_Count ++ ;
			object EntriesObj = FEntries;
			SBUtils.__Global.SetLength(ref EntriesObj, FEntries_Count);
			FEntries = (TEntry[])EntriesObj;
			FEntries[FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[0];
			FEntries[FEntries_Count - 1].EncodedKey = new byte[((Key != null) ? Key.Length : 0) + 40];
			if (((Key != null) ? Key.Length : 0) == 0)
				SBUtils.__Global.SetLength(ref FEntries[FEntries_Count - 1].EncodedKey, 0);
			else
				Encryptkey(Key, UniPass, ref FEntries[FEntries_Count - 1].EncodedKey);
			FEntries[FEntries_Count - 1].Alias = "";
			FEntries[FEntries_Count - 1].CreationDate = System.DateTime.Now;
			return FEntries_Count;
		}


		/// <summary>
		/// Returns the stored certificate object itself, so changes made through it reach the
		/// entry. Throws for a trusted entry or a Cert_Index at or past the chain length.
		/// </summary>
		public SBX509.TElX509Certificate GetKeyCertificate(int Index, int Cert_Index)
		{
			if (!GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a private key!");
			
			if ((Cert_Index + 1) > GetChainCount(Index))
				throw new SBUtils.ESecureBlackboxError("Cert number out of index!");
			
			return FEntries[Index].Certificate_Chain[Cert_Index];
		}
		
		/// <summary>
		/// Grows a private-key entry's chain by one and has Cert.Clone fill a new certificate
		/// object placed in the last slot. Cert itself is not stored; the new chain length is
		/// returned.
		/// </summary>
		public int AddKeyCertificate(int Index, SBX509.TElX509Certificate Cert)
		{
			if (!GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a private key!");
			
			object ChainObj = FEntries[Index].Certificate_Chain;
			int ChainLength = (FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0;
			SBUtils.__Global.SetLength(ref ChainObj, ChainLength + 1);
			FEntries[Index].Certificate_Chain = (SBX509.TElX509Certificate[])ChainObj;
			int NewLength = (FEntries[Index].Certificate_Chain != null) ? FEntries[Index].Certificate_Chain.Length : 0;
			FEntries[Index].Certificate_Chain[NewLength - 1] = new SBX509.TElX509Certificate(null);
			Cert.Clone(FEntries[Index].Certificate_Chain[NewLength - 1], true);
			return NewLength;
		}
		
		/// <summary>
		/// Removes a certificate by shifting later ones down a slot and shrinking the array. For
		/// example, with 3 certificates and Cert_Index 0, items 1 and 2 move to 0 and 1 and the
		/// length drops to 2.
		/// </summary>
		public void DelKeyCertificate(int Index, int Cert_Index)
		{
			if (!GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a private key!");
			
			if ((Cert_Index + 1) > GetChainCount(Index))
				throw new SBUtils.ESecureBlackboxError("Cert number out of index!");
			
			int CertCount = GetChainCount(Index);
			for (int i = Cert_Index + 1; i <= CertCount - 1; i ++)
				FEntries[Index].Certificate_Chain[i - 1] = FEntries[Index].Certificate_Chain[i];
			object ChainObj = FEntries[Index].Certificate_Chain;
			SBUtils.__Global.SetLength(ref ChainObj, CertCount - 1);
			FEntries[Index].Certificate_Chain = (SBX509.TElX509Certificate[])ChainObj;
		}
		
		/// <summary>
		/// Returns the stored certificate of a trusted entry, not a copy. Throws for a key entry or
		/// an empty chain.
		/// </summary>
		public SBX509.TElX509Certificate GetTrustedCertificate(int Index)
		{
			if (GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a trusted certificate!");
			
			if (GetChainCount(Index) == 0)
				throw new SBUtils.ESecureBlackboxError("Cert number out of index!");
			
			return FEntries[Index].Certificate_Chain[0];
		}
		
		/// <summary>
		/// Appends a trusted entry whose one certificate is filled by Cert.Clone, with an empty
		/// key, empty alias and the current time. Returns the new count.
		/// </summary>
		public int AddTrustedCertificate(SBX509.TElX509Certificate Cert)
		{
			FEntries_Count ++ ;
			object EntriesObj = FEntries;
			SBUtils.__Global.SetLength(ref EntriesObj, FEntries_Count);
			FEntries = (TEntry[])EntriesObj;
			FEntries[FEntries_Count - 1].Certificate_Chain = new SBX509.TElX509Certificate[1];
			FEntries[FEntries_Count - 1].EncodedKey = new byte[0];
			FEntries[FEntries_Count - 1].Certificate_Chain[0] = new SBX509.TElX509Certificate(null);
			Cert.Clone(FEntries[FEntries_Count - 1].Certificate_Chain[0], true);
			FEntries[FEntries_Count - 1].Alias = "";
			FEntries[FEntries_Count - 1].CreationDate = System.DateTime.Now;
			return FEntries_Count;
		}
		
		/// <summary>
		/// Removes a trusted entry by shifting later entries down and shrinking the array and count
		/// together, so later entries' indexes drop by one. Throws for a key entry or an index at
		/// or past the count.
		/// </summary>
		public void DelTrustedCertificate(int Index)
		{
			if (GetIsPrivateKey(Index))
				throw new SBUtils.ESecureBlackboxError("Entry is not a trusted certificate!");
			
			int LastIndex = FEntries_Count - 1;
			for (int i = Index + 1; i <= LastIndex; i ++)
				FEntries[i - 1] = FEntries[i];
			object EntriesObj = FEntries;
			SBUtils.__Global.SetLength(ref EntriesObj, FEntries_Count - 1);
			FEntries = (TEntry[])EntriesObj;
			FEntries_Count -- ;
		}
		
		/// <summary>
		/// Reads exactly Count bytes in chunks of at most 65536, looping because Read may return
		/// fewer bytes than asked. Returns 0, hashing nothing, if Count is negative or the stream
		/// ends first. Otherwise it replaces a too-small Buffer with a new array and hands the
		/// bytes to LoadFromBufferViaSha at position 0, so copying and hashing happen in one place.
		/// </summary>
		private int LoadFromStreamViaSha(System.IO.Stream Stream, ref object Buffer, int Count)
		{
			if (Count < 0)
				return 0;
			System.IO.MemoryStream Received = new System.IO.MemoryStream();
			byte[] chunk = new byte[Math.Min(Count, 65536)];
			while (Received.Length < Count)
			{
				int readed = Stream.Read(chunk, 0, (int) Math.Min((long) chunk.Length, Count - Received.Length));
				if (readed <= 0)
					break;
				Received.Write(chunk, 0, readed);
			}
			byte[] pad_buffer = Received.ToArray();
			if (pad_buffer.Length < Count)
				return 0;
			if (((byte[]) Buffer).Length < Count)
				Buffer = new byte[Count];
			int zero = 0;
			return LoadFromBufferViaSha(pad_buffer, pad_buffer.Length, ref zero, ref Buffer, Count);
		}
		
		/// <summary>
		/// Routes the bytes through SaveToBufferViaSha into a scratch array so they are hashed,
		/// then writes them. A write exception turns the result into 0, which callers report as 3;
		/// the bytes are hashed either way.
		/// </summary>
		private int SaveToStreamViaSha(System.IO.Stream Stream, ref object Buffer, int Count)
		{
			byte[] pad_buffer = new byte[Count];
			int zero = 0;
			int res = SaveToBufferViaSha(Buffer, ref pad_buffer, ref zero, Count);
			try
			{
				Stream.Write(pad_buffer, 0, Count);
			}
			catch (System.Exception)
			{
				res = 0;
			}
			return res;
		}
		
		/// <summary>
		/// Core of every read. It checks that Count bytes remain from BufferPos, copies them into
		/// Buffer, hashes them into FSha and advances BufferPos. When the range is out of bounds it
		/// returns 0 and leaves BufferPos unchanged.
		/// </summary>
		private int LoadFromBufferViaSha(byte[] Src_Buffer, int BufferSize, ref int BufferPos, ref object Buffer, int Count)
		{
			if ((Count < 0) || (BufferPos < 0) || (Count > BufferSize - BufferPos))
				return 0;
			
			byte[] res_buffer = new byte[Count];
			System.Buffer.BlockCopy(Src_Buffer, BufferPos, res_buffer, 0, Count);
			SBSHA.__Global.HashSHA1(ref FSha, res_buffer, (uint) Count);
			System.Buffer.BlockCopy(res_buffer, 0, (byte[]) Buffer, 0, Count);
			BufferPos += Count;
			return Count;
		}
		
		/// <summary>
		/// Core of every write: copies Count bytes from the start of Buffer to DstBuffer at
		/// BufferPos, hashes them, advances BufferPos and returns Count.
		/// </summary>
		private int SaveToBufferViaSha(object Buffer, ref byte[] DstBuffer, ref int BufferPos, int Count)
		{
			byte[] res_buffer = new byte[Count];
			System.Buffer.BlockCopy((byte[]) Buffer, 0, res_buffer, 0, Count);
			SBSHA.__Global.HashSHA1(ref FSha, res_buffer, (uint) Count);
			System.Buffer.BlockCopy(res_buffer, 0, DstBuffer, BufferPos, Count);
			BufferPos += Count;
			return Count;
		}
		/// <summary>
		/// Reads one certificate record: a 2-byte type length, the type string, a 4-byte
		/// certificate length and the certificate bytes. Returns 2 on a short read and 6 when the
		/// type is not exactly "X.509". For another type the length word is read and hashed but the
		/// body is not. tmp_buffer gathers a copy of the record as it goes.
		/// </summary>
		private int LoadCertFromStream(System.IO.Stream Stream, ref SBX509.TElX509Certificate Cert)
		{
			int readed, cert_size, res;
			string cert_type;
			byte[] tmp_buffer = new byte[4];
			int offset = 2;
			object TmpObj = tmp_buffer;
			res = LoadFromStreamViaSha(Stream, ref TmpObj, 2);
			readed = res;
			if (readed != 2)
			{
				res = 2;
				return res;
			}
			cert_type = "";
			cert_size = (int) SBJKS.__Global.BEData2Int(tmp_buffer, 2);
			SBUtils.__Global.SetLength(ref tmp_buffer, offset + cert_size);
			byte[] TmpBuffer = new byte[cert_size] ;
			TmpObj = TmpBuffer;
			res = LoadFromStreamViaSha(Stream, ref TmpObj, cert_size);
			readed = res;
			if (readed != cert_size)
			{
				res = 2;
				return res;
			}
			SBUtils.__Global.Move(TmpBuffer, 0, tmp_buffer, offset, res);
			offset += res;
			cert_type = SBUtils.__Global.StringOfBytes(TmpBuffer);
			SBUtils.__Global.SetLength(ref tmp_buffer, offset + 4);
			SBUtils.__Global.SetLength(ref TmpBuffer, 4);
			TmpObj = TmpBuffer;
			res = LoadFromStreamViaSha(Stream, ref TmpObj, 4);
			readed = res;
			if (readed != 4)
			{
				res = 2;
				return res;
			}
			SBUtils.__Global.Move(TmpBuffer, 0, tmp_buffer, offset, res);
			offset += 4;
			cert_size = (int) SBJKS.__Global.BEData2Int(TmpBuffer, 4);
			readed = cert_size;
			if (cert_type == "X.509")
			{
				TmpObj = new byte[0];
				res = LoadFromStreamViaSha(Stream, ref TmpObj, readed);
				cert_size = res;
				if (readed != cert_size)
				{
					res = 2;
					return res;
				}
				TmpBuffer = (byte[]) TmpObj;
				SBUtils.__Global.SetLength(ref tmp_buffer, offset + readed);
				SBUtils.__Global.Move(TmpBuffer, 0, tmp_buffer, offset, res);
				offset += readed;
				// Only X.509 bodies reach Cert.LoadFromBuffer, using exactly the length read from
				// the record.
				Cert.LoadFromBuffer(TmpBuffer, 0, readed);
				res = 0;
			}
			else
				res = 6;
			return res;
		}
		/// <summary>
		/// Buffer counterpart of LoadCertFromStream with the same layout and codes. Before reading
		/// an X.509 body, it also returns 2 when the length is negative or longer than what
		/// remains.
		/// </summary>
		private int LoadCertFromBuffer(byte[] Src_Buffer, int BufferSize, ref int BufferPos, ref SBX509.TElX509Certificate Cert)
		{
			int readed, cert_size, res;
			int result = 0;
			string cert_type;
			byte[] tmp_buffer = new byte[4];
			object TmpObj = tmp_buffer;
			res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TmpObj, 2);
			readed = res;
			if (readed != 2)
			{
				result = 2;
				return result;
			}
			cert_type = "";
			cert_size = (int) SBJKS.__Global.BEData2Int(tmp_buffer, 2);
			SBUtils.__Global.SetLength(ref tmp_buffer, cert_size);
			TmpObj = tmp_buffer;
			res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TmpObj, cert_size);
			readed = res;
			if (readed != cert_size)
			{
				result = 2;
				return result;
			}
			cert_type = SBUtils.__Global.StringOfBytes(tmp_buffer);
			SBUtils.__Global.SetLength(ref tmp_buffer, 4);
			TmpObj = tmp_buffer;
			res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TmpObj, 4);
			readed = res;
			if (readed != 4)
			{
				result = 2;
				return result;
			}
			cert_size = (int) SBJKS.__Global.BEData2Int(tmp_buffer, 4);
			readed = cert_size;
			if (cert_type == "X.509")
			{
				if ((cert_size < 0) || (cert_size > BufferSize - BufferPos))
				{
					result = 2;
					return result;
				}
				SBUtils.__Global.SetLength(ref tmp_buffer, cert_size);
				TmpObj = tmp_buffer;
				res = LoadFromBufferViaSha(Src_Buffer, BufferSize, ref BufferPos, ref TmpObj, readed);
				cert_size = res;
				if (readed != cert_size)
				{
					result = 2;
					return result;
				}
				Cert.LoadFromBuffer(tmp_buffer, 0, readed);
			}
			else
				result = 6;
			return result;
		}
		/// <summary>
		/// Writes one certificate record: type length 5, the bytes of "X.509", the encoded length
		/// and the encoded certificate. Cert.SaveToBuffer gets 32000 bytes of room and reports the
		/// used size in actual. Returns 0, or 3 on a short write.
		/// </summary>
		private int SaveCertToStream(System.IO.Stream Stream, SBX509.TElX509Certificate Cert)
		{
			ushort res;
			int actual;
			string cert_type;
			byte[] tmp_buffer, cert_buffer;
			int result = 0;
			tmp_buffer = new byte[4];
			cert_type = "X.509";
			SBJKS.__Global.Int2BEData((uint) ((cert_type != null) ? cert_type.Length : 0), ref tmp_buffer, 2);
			object BufferObj = tmp_buffer;
			actual = SaveToStreamViaSha(Stream, ref BufferObj, 2);
			if (actual != 2)
			{
				result = 3;
				return result;
			}
			cert_buffer = SBUtils.__Global.BytesOfString(cert_type);
			BufferObj = cert_buffer;
			actual = SaveToStreamViaSha(Stream, ref BufferObj, (cert_buffer != null) ? cert_buffer.Length : 0);
			if (actual != ((cert_type != null) ? cert_type.Length : 0))
			{
				result = 3;
				return result;
			}
			SBUtils.__Global.SetLength(ref tmp_buffer, 32000);
			actual = 32000;
			Cert.SaveToBuffer(ref tmp_buffer, ref actual);
			SBUtils.__Global.SetLength(ref cert_buffer, 4);
			SBJKS.__Global.Int2BEData((uint) actual, ref cert_buffer, 4);
			BufferObj = cert_buffer;
			res = (ushort) SaveToStreamViaSha(Stream, ref BufferObj, 4);
			if (res != 4)
			{
				result = 3;
				return result;
			}
			BufferObj = tmp_buffer;
			res = (ushort) SaveToStreamViaSha(Stream, ref BufferObj, actual);
			if (actual != (int) res)
			{
				result = 3;
				return result;
			}
			return result;
		}
		/// <summary>
		/// Buffer counterpart of SaveCertToStream with the same record layout; BufferPos advances
		/// past each field.
		/// </summary>
		private int SaveCertToBuffer(SBX509.TElX509Certificate Cert, ref byte[] DstBuffer, int BufferSize, ref int BufferPos)
		{
			ushort res;
			int actual;
			string cert_type;
			byte[] tmp_buffer, cert_buffer;
			int result = 0;
			tmp_buffer = new byte[4];
			cert_type = "X.509";
			SBJKS.__Global.Int2BEData((uint) ((cert_type != null) ? cert_type.Length : 0), ref tmp_buffer, 2);
			actual = SaveToBufferViaSha(tmp_buffer, ref DstBuffer, ref BufferPos, 2);
			if (actual != 2)
			{
				result = 3;
				return result;
			}
			cert_buffer = SBUtils.__Global.BytesOfString(cert_type);
			actual = SaveToBufferViaSha(cert_buffer, ref DstBuffer, ref BufferPos, (cert_buffer != null) ? cert_buffer.Length : 0);
			if (actual != ((cert_type != null) ? cert_type.Length : 0))
			{
				result = 3;
				return result;
			}
			SBUtils.__Global.SetLength(ref tmp_buffer, 32000);
			actual = 32000;
			Cert.SaveToBuffer(ref tmp_buffer, ref actual);
			SBUtils.__Global.SetLength(ref cert_buffer, 4);
			SBJKS.__Global.Int2BEData((uint) actual, ref cert_buffer, 4);
			res = (ushort) SaveToBufferViaSha(cert_buffer, ref DstBuffer, ref BufferPos, 4);
			if (res != 4)
			{
				result = 3;
				return result;
			}
			res = (ushort) SaveToBufferViaSha(tmp_buffer, ref DstBuffer, ref BufferPos, actual);
			if (actual != (int) res)
			{
				result = 3;
				return result;
			}
			return result;
		}
	}
}
