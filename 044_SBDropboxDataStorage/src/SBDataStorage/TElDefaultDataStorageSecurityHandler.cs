/*
 * Encrypts and authenticates objects held in a data storage, can sign them, and writes and parses
 * the ASN.1 security metadata and trailer that describe them. On write, WriteObject gets a data
 * key, IV and MAC key, either cached or freshly generated. It builds a stream chain for the
 * storage to drain: optional per-block authentication or encoding, then CTR-mode chunked
 * encryption. It then wraps the key material in key protection handlers and saves the metadata. On
 * read, PrepareDecryption recovers the keys from the first handler able to supply them, and
 * ReadObject or ReadBlock build the reverse chain and compare whole-object or per-block digests.
 * InternalLoad and InternalSave keep the exact metadata bytes in FSerializedMetadata, whose hash
 * the trailer methods record and later check.
 */
using System;
using SBSymmetricCrypto;
namespace SBDataStorage {

	[System.ComponentModel.ToolboxItem(true)]
	public partial class TElDefaultDataStorageSecurityHandler : TElCustomDataStorageSecurityHandler {
		/// <summary>
		/// Key protection handlers, each holding the data key material in its own wrapped form;
		/// ProcessKeyInfo appends them while loading and PrepareKeyEncryption rebuilds them before
		/// saving. The list owns them: ClearKeyProtectionHandlers and Reset free each entry before
		/// clearing.
		/// </summary>
		protected internal System.Collections.ArrayList FKeyProtectionHandlers;
		/// <summary>
		/// Plaintext length of the object; WriteObject sets it from the source stream,
		/// ProcessDataInfo from the metadata, and ReadBlock clamps requested ranges to it.
		/// </summary>
		protected internal long FDataSize;
		/// <summary>
		/// Data properties, saved and loaded as the second field of the data info.
		/// </summary>
		protected internal SBRDN.TElRelativeDistinguishedName FDataProps;
		protected internal SBCustomCertStorage.TElCustomCertStorage FEncryptionCertificates;
		protected internal SBCustomCertStorage.TElCustomCertStorage FSigningCertificates;
		/// <summary>
		/// DER OCTET STRING holding the IV; PrepareKeyEncryption writes it into the algorithm
		/// identifier parameters and PrepareDecryption unwraps it, so the IV travels outside the
		/// protection handlers while Key and MACKey go through them.
		/// </summary>
		protected internal byte[] FDataEncryptionAlgorithmParams;
		/// <summary>
		/// Data encryption algorithm constant; 28682 is handled as a case that needs no key
		/// material, gets empty Key and IV, and stores protected user data as a plain copy.
		/// </summary>
		protected internal int FDataEncryptionAlgorithmInt;
		/// <summary>
		/// Key encryption algorithm given to the protection handlers; 32767 makes
		/// PrepareKeyEncryption throw "not set", and PrepareDecryption overwrites it with the
		/// algorithm of each loaded enveloped or encrypted-data handler it visits.
		/// </summary>
		protected internal int FKeyEncryptionAlgorithm;
		/// <summary>
		/// Generic keys; PrepareKeyEncryption creates one encrypted-data protection handler per
		/// entry, and PrepareDecryption and CanDecrypt hand every entry to each loaded
		/// encrypted-data handler.
		/// </summary>
		protected internal SBUtils.TElByteArrayList FGenericEncryptionKeys;
		protected internal TSBDSDataAuthInfoType FAuthInfoType;
		protected internal byte[] FAuthDigestAlgOID;
		protected internal byte[] FAuthDigestAlgParams;
		protected internal int FAuthDigestAlgInt;
		/// <summary>
		/// Whole-object digest for basic authentication. PrepareWriteStream empties it, the
		/// encrypting stream's hash result fills it after the write, and reads compare the
		/// decrypting stream's hash with it; InternalLoadTrailer resets it and may refill it from a
		/// data hash record.
		/// </summary>
		protected internal byte[] FAuthDigestValue;
		/// <summary>
		/// Plaintext bytes per authenticated block in extended mode. With embedded digests each
		/// stored block takes FAuthBlockSize + FAuthHashSize bytes, which is the arithmetic
		/// ReadBlock and PrepareReadStream rely on.
		/// </summary>
		protected internal long FAuthBlockSize;
		protected internal int FAuthHashSize;
		protected internal TSBDSDigestLocation FAuthDigestLocation;
		/// <summary>
		/// Per-block digests for extended mode with local location, in block order with offsets 0,
		/// FAuthBlockSize, 2*FAuthBlockSize and so on; saved into and loaded from the auth info.
		/// Entries are owned and freed before each refill and in Reset.
		/// </summary>
		protected internal System.Collections.ArrayList FAuthDigests;
		/// <summary>
		/// Length in bytes of the random MAC key that GenerateKeyAndIV creates.
		/// </summary>
		protected internal int FAuthKeyLen;
		/// <summary>
		/// Cache of key, IV and MAC key, filled by SetDataEncryptionKey or by GenerateKeyAndIV when
		/// FCacheEncryptionKey is true. GenerateKeyAndIV uses it whenever any part is non-empty.
		/// </summary>
		protected internal byte[] FCachedEncryptionKey;
		protected internal byte[] FCachedIV;
		protected internal byte[] FCachedMACKey;
		protected internal bool FCacheEncryptionKey;
		/// <summary>
		/// Metadata format version, 1 or 2 as InternalLoad accepts; version 2 adds the encoding
		/// algorithm and user data fields to the data info, and PrepareWriteStream raises it to 2
		/// when encoding or user data is present.
		/// </summary>
		protected internal int FVersion;
		protected internal TElCustomDataStorageEncodingHandler FEncodingHandler;
		/// <summary>
		/// True only for an encoding handler that ProcessDataInfo created from metadata;
		/// ReleaseEncodingHandler frees the handler only in that case and otherwise just drops the
		/// reference.
		/// </summary>
		protected internal bool FReleaseEncodingHandler;
		/// <summary>
		/// Protected user data in stored form (encrypted unless the data algorithm is 28682) and as
		/// plaintext; TryDecryptProtectedUserData and EncryptProtectedUserData convert between the
		/// two.
		/// </summary>
		protected internal byte[] FEncryptedProtectedUserData;
		protected internal byte[] FDecryptedProtectedUserData;
		protected internal byte[] FUnprotectedUserData;
		/// <summary>
		/// Exact metadata bytes last loaded by InternalLoad or produced by InternalSave; the
		/// trailer's metadata hash is computed over it, so a trailer must be saved or checked after
		/// its matching metadata.
		/// </summary>
		protected internal byte[] FSerializedMetadata;
		protected internal int FSignatureHashAlgorithm;
		/// <summary>
		/// Bytes added on top of the estimate from GetMaxTrailerSize.
		/// </summary>
		protected internal int FExtraTrailerSpace;
		protected internal TSBDataStorageSecHandlerSignatureFoundEvent FOnSignatureFound;
		protected internal TSBDataStorageSecHandlerSigningPreparedEvent FOnSigningPrepared;
		/// <summary>
		/// Outcome of the last InternalLoadTrailer: whether a signature was seen, the verifier's
		/// result (-1 until one is checked), and whether data and metadata digest records were
		/// found.
		/// </summary>
		protected internal bool FSignatureFound;
		protected internal SBMessages.TElMessageVerifier FSignatureVerifier;
		protected internal int FSignatureVerificationResult;
		protected internal bool FObjectIntegrityRecordAvailable;
		protected internal bool FMetadataIntegrityRecordAvailable;
		/// <summary>
		/// Decrypting chain of a read in progress; while set, GetProcessingStream returns it
		/// instead of building another and ReleaseProcessingStream leaves it alone.
		/// </summary>
		protected internal System.IO.Stream FCurrDecStream;
		/// <summary>
		/// Drops the encoding handler, freeing it only when this object created it, and clears the
		/// ownership flag so the next handler starts out not owned.
		/// </summary>
		protected internal void ReleaseEncodingHandler() {
			if (FEncodingHandler != null && FReleaseEncodingHandler) {
				object tmp = FEncodingHandler;
				SBUtils.__Global.FreeAndNil(ref tmp);
				FEncodingHandler = (TElCustomDataStorageEncodingHandler)tmp;
			} else {
				FEncodingHandler = null;
			}
			FReleaseEncodingHandler = false;
		}

		/// <summary>
		/// Factory hook returning a fresh handler with constructor defaults, not a copy of this
		/// one's settings.
		/// </summary>
		protected internal override TElCustomDataStorageSecurityHandler CreateInstance() {
			return new TElDefaultDataStorageSecurityHandler();
		}

		protected internal override void WriteBlock(TElCustomDataStorage Storage, System.IO.Stream Stream, long Count, long Offset, ref long Written, TElCustomDataStorageObject Obj, object Data) {
		}

		/// <summary>
		/// Encrypts the source stream into the storage and records its security metadata. The order
		/// matters: PrepareEncryption yields the keys, EncryptProtectedUserData fills the stored
		/// user data, PrepareWriteStream may raise FVersion to 2 and clears FAuthDigestValue, and
		/// PrepareKeyEncryption sets the IV parameters and handlers. Only then does Save produce
		/// metadata that matches the stream. Digests exist only after the storage has drained the
		/// stream, so outside embedded metadata mode the metadata is saved again and replaced.
		/// </summary>
		protected internal override void WriteObject(TElCustomDataStorage Storage, System.IO.Stream Stream, long Count, TElCustomDataStorageObject Obj, object Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			System.IO.Stream S;
			byte[] data = null;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			// Count 0 means the rest of the stream, otherwise at most what remains. Example:
			// Length 5000 and Position 1000 give 4000 for Count 0, 3000 for Count 3000 and 4000
			// for Count 6000.
			if (Count == 0) {
				FDataSize = Stream.Length - Stream.Position;
			}
			else {
				FDataSize = SBUtils.__Global.Min(Count, Stream.Length - Stream.Position);
			}
			// Runs before PrepareWriteStream because, with signing certificates, it turns off any
			// auth type other than basic, which changes the stream chain built there.
			this_.PrepareSigning();
			this_.PrepareEncryption(ref Key, ref IV, ref MACKey);
			this_.EncryptProtectedUserData(Key, IV);
			S = this_.PrepareWriteStream(Key, IV, MACKey, Stream, 0, Count);
			try {
				this_.PrepareKeyEncryption(Key, IV, MACKey);
				data = this_.Save();
				// The metadata handed over with the stream was saved before any data was read, so
				// its basic digest is still empty and its local digest list is whatever
				// FAuthDigests held before.
				Storage.DSSafeRawWriteObject(S, 0, data, Obj, this, Data, new TSBDataStorageProgressFunc(Storage.DSDefaultProgressFunc));
				if (!Storage.EmbeddedMetadataMode) {
					// For basic authentication the encrypting stream's hash result becomes the
					// object digest, and the metadata is saved again to carry it.
					if (FAuthInfoType == TSBDSDataAuthInfoType.aitBasic) {
						if (S is SBEncStream.TElChunkedEncryptingStream) {
							FAuthDigestValue = (S as SBEncStream.TElChunkedEncryptingStream).HashResult;
						}
						data = this_.Save();
						Storage.DSSetSecMetadata(data, Obj, Data);
					}
					else {
						// Local extended digests are cached by the authenticated write stream
						// under the encrypting stream; the old list is freed and rebuilt from them
						// with block offsets. Example: three cached digests and block size 1024
						// give offsets 0, 1024 and 2048.
						if ((FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FAuthDigestLocation == TSBDSDigestLocation.dlLocal) && S is SBEncStream.TElChunkedEncryptingStream && (S as SBEncStream.TElChunkedEncryptingStream).SourceStream is SBAuthDataStream.TElAuthenticatedDataWriteStream) {
							SBAuthDataStream.TElAuthenticatedDataWriteStream Writer = (S as SBEncStream.TElChunkedEncryptingStream).SourceStream as SBAuthDataStream.TElAuthenticatedDataWriteStream;
							int i;
							long Offset = 0;
							int stop = Writer.CachedDigests.Count - 1;
							for (i = 0; i <= FAuthDigests.Count - 1; i++) {
								(FAuthDigests[i] as TElDSDataBlockHash).Free();
							}
							FAuthDigests.Clear();
							for (i = 0; i <= stop; i++) {
								FAuthDigests.Add(new TElDSDataBlockHash(Offset, Writer.CachedDigests[i]));
								Offset = Offset + FAuthBlockSize;
							}
							data = this_.Save();
							Storage.DSSetSecMetadata(data, Obj, Data);
						}
					}
				}
			}
			finally {
				// The stream chain and every key buffer are released even when the write fails.
				object tmp = S;
				SBUtils.__Global.FreeAndNil(ref tmp);
				S = (System.IO.Stream)tmp;
				SBUtils.__Global.ReleaseArray(ref data);
				SBUtils.__Global.ReleaseArray(ref Key);
				SBUtils.__Global.ReleaseArray(ref IV);
				SBUtils.__Global.ReleaseArray(ref MACKey);
			}
		}

		/// <summary>
		/// Decrypts Size bytes from plaintext Offset into Dest and checks the digests of the blocks
		/// they span. In extended mode Offset must be a block multiple, as PrepareReadStream
		/// enforces. With embedded digests Read is reduced so that it counts only data bytes.
		/// </summary>
		protected internal override void ReadBlock(TElCustomDataStorage Storage, long Offset, long Size, System.IO.Stream Dest, ref long Read, TElCustomDataStorageObject Obj, object Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			System.IO.Stream SS, TS;
			System.IO.MemoryStream MS;
			long Cnt;
			SBAuthDataStream.TElAuthenticatedDataReadStream Rdr;
			long tmp, tmp1, tmp2;
			byte[] hash = null;
			// Encoded objects can be read piecewise only if the encoding handler reports random
			// access decoding.
			if (!(FEncodingHandler == null) && !FEncodingHandler.IsFeatureSupported(TSBEncodingHandlerFeature.ehfRandomAccessDecoding)) {
				throw new EElDataStorageSecurityHandlerError("Random access to encoded objects is not supported");
			}
			// Clamps the range to the end of the data. Example: FDataSize 10000, Offset 9000 and
			// Size 2000 give Size 1000.
			if (Size > FDataSize - Offset) {
				Size = FDataSize - Offset;
			}
			this_.PrepareDecryption(ref Key, ref IV, ref MACKey);
			SS = this_.PrepareReadStream(Key, IV, MACKey, Dest, Offset, Size);
			try {
				// Published so that storage callbacks asking GetProcessingStream during the read
				// reuse this chain.
				FCurrDecStream = SS;
				// With embedded digests the storage holds block-plus-digest units, so the
				// plaintext range is widened to whole stored blocks. Example with block 1024 and
				// hash 16: Offset 2048 and Size 2500 become Offset 2*1040 = 2080 and Size 3*1040 =
				// 3120.
				if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FAuthDigestLocation == TSBDSDigestLocation.dlEmbedded) {
					Size = ((Size - 1) / FAuthBlockSize + 1) * (FAuthBlockSize + FAuthHashSize);
					Offset = (Offset / FAuthBlockSize) * (FAuthBlockSize + FAuthHashSize);
				}
				Storage.DSSafeRawReadBlock(Offset, Size, SS, ref Read, Obj, this, Data, new TSBDataStorageProgressFunc(Storage.DSDefaultProgressFunc));
				if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FAuthDigestLocation == TSBDSDigestLocation.dlEmbedded && Read != 0) {
					// A short read means the range reached the end of the object, whose last block
					// is partial; that block is pushed through by finalizing the decrypting stream
					// and then the authenticated read stream below it.
					if (Read < Size && SS is SBEncStream.TElChunkedDecryptingStream) {
						(SS as SBEncStream.TElChunkedDecryptingStream).FinalizeOutput();
						if ((SS as SBEncStream.TElChunkedDecryptingStream).DestStream is SBAuthDataStream.TElAuthenticatedDataReadStream) {
							Rdr = (SS as SBEncStream.TElChunkedDecryptingStream).DestStream as SBAuthDataStream.TElAuthenticatedDataReadStream;
							Rdr.FinalizeOutput();
						}
					}
					// Turns raw bytes read into data bytes by removing one digest per started
					// stored block. Example with block 1024 and hash 16: Read 2080 gives Cnt 2 and
					// Read 2048; Read 1060 gives Cnt 2 and Read 1028.
					Cnt = (Read - 1) / (FAuthBlockSize + FAuthHashSize) + 1;
					Read = Read - Cnt * FAuthHashSize;
				}
				else {
					// Appended digests lie after all FDataSize data bytes, FAuthHashSize bytes per
					// block, decrypted with the same key and IV at their own stream offset. The
					// slice for the blocks read goes into MS and is compared with the digests the
					// read stream computed.
					if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FAuthDigestLocation == TSBDSDigestLocation.dlAppended && Read != 0) {
						if (SS is SBEncStream.TElChunkedDecryptingStream) {
							(SS as SBEncStream.TElChunkedDecryptingStream).FinalizeOutput();
							if ((SS as SBEncStream.TElChunkedDecryptingStream).DestStream is SBAuthDataStream.TElAuthenticatedDataReadStream) {
								Rdr = (SS as SBEncStream.TElChunkedDecryptingStream).DestStream as SBAuthDataStream.TElAuthenticatedDataReadStream;
								Rdr.FinalizeOutput();
							}
						}
						// Example: FDataSize 10000, Offset 2048, Size 2500, block 1024 and hash 16
						// put the digest slice at 10000 + 2*16 = 10032, spanning 3*16 = 48 bytes.
						tmp = FDataSize + (Offset / FAuthBlockSize) * FAuthHashSize;
						tmp1 = ((Size - 1) / FAuthBlockSize + 1) * FAuthHashSize;
						tmp2 = 0;
						MS = new System.IO.MemoryStream();
						try {
							// Separate decrypting stream for the digest slice only, at offset tmp
							// and length tmp1; no progress callback is passed for this read.
							TS = new SBEncStream.TElChunkedDecryptingStream(MS, FDataEncryptionAlgorithmInt, TSBSymmetricCryptoMode.cmCTR, Key, IV, tmp, tmp1, null, false);
							try {
								Storage.DSSafeRawReadBlock(tmp, tmp1, TS, ref tmp2, Obj, this, Data, null);
							}
							finally {
								object tmp3 = TS;
								SBUtils.__Global.FreeAndNil(ref tmp3);
								TS = (System.IO.Stream)tmp3;
							}
							if ((SS as SBEncStream.TElChunkedDecryptingStream).DestStream is SBAuthDataStream.TElAuthenticatedDataReadStream) {
								Rdr = (SS as SBEncStream.TElChunkedDecryptingStream).DestStream as SBAuthDataStream.TElAuthenticatedDataReadStream;
								// The decrypted slice must hold exactly one digest per block the
								// read stream processed, and each must equal its counterpart in
								// order.
								if (MS.Length != Rdr.CachedDigests.Count * FAuthHashSize) {
									throw new EElDataStorageSecurityHandlerError("Data authentication failed");
								}
								MS.Position = 0;
								SBUtils.__Global.SetLength(ref hash, FAuthHashSize);
								int i;
								int stop = Rdr.CachedDigests.Count - 1;
								for (i = 0; i <= stop; i++) {
									if (MS.Read(hash, 0, (hash != null) ? (hash.Length) : (0)) != FAuthHashSize) {
										throw new EElDataStorageSecurityHandlerError("Data authentication failed");
									}
									if (!SBUtils.__Global.CompareContent(hash, Rdr.CachedDigests[i])) {
										throw new EElDataStorageSecurityHandlerError("Data authentication failed");
									}
								}
							}
						}
						finally {
							object tmp3 = MS;
							SBUtils.__Global.FreeAndNil(ref tmp3);
							MS = (System.IO.MemoryStream)tmp3;
						}
					}
					else {
						// Local digests come from the metadata: the range covers blocks tmp to tmp
						// + tmp1 - 1, which must all exist in FAuthDigests and match the read
						// stream's digests one to one. Example: Offset 2048, Size 1500 and block
						// 1024 give tmp 2 and tmp1 2, so FAuthDigests[2] and [3] are compared with
						// cached digests 0 and 1.
						if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FAuthDigestLocation == TSBDSDigestLocation.dlLocal && Read != 0) {
							if (SS is SBEncStream.TElChunkedDecryptingStream) {
								(SS as SBEncStream.TElChunkedDecryptingStream).FinalizeOutput();
								if ((SS as SBEncStream.TElChunkedDecryptingStream).DestStream is SBAuthDataStream.TElAuthenticatedDataReadStream) {
									Rdr = (SS as SBEncStream.TElChunkedDecryptingStream).DestStream as SBAuthDataStream.TElAuthenticatedDataReadStream;
									Rdr.FinalizeOutput();
								}
							}
							if ((SS as SBEncStream.TElChunkedDecryptingStream).DestStream is SBAuthDataStream.TElAuthenticatedDataReadStream) {
								Rdr = (SS as SBEncStream.TElChunkedDecryptingStream).DestStream as SBAuthDataStream.TElAuthenticatedDataReadStream;
								tmp = Offset / FAuthBlockSize;
								tmp1 = (Size - 1) / FAuthBlockSize + 1;
								if (tmp1 != Rdr.CachedDigests.Count || tmp + tmp1 > FAuthDigests.Count) {
									throw new EElDataStorageSecurityHandlerError("Data authentication failed");
								}
								int i;
								int stop = (int)(tmp1 - 1);
								for (i = 0; i <= stop; i++) {
									if (!SBUtils.__Global.CompareContent((FAuthDigests[(int)(tmp + i)] as TElDSDataBlockHash).Hash, Rdr.CachedDigests[i])) {
										throw new EElDataStorageSecurityHandlerError("Data authentication failed");
									}
								}
							}
						}
					}
				}
			}
			finally {
				// Clears the current-stream marker and releases the chain and key buffers on every
				// path, including authentication failures.
				FCurrDecStream = null;
				object tmp3 = SS;
				SBUtils.__Global.FreeAndNil(ref tmp3);
				SS = (System.IO.Stream)tmp3;
				SBUtils.__Global.ReleaseArray(ref Key);
				SBUtils.__Global.ReleaseArray(ref IV);
				SBUtils.__Global.ReleaseArray(ref MACKey);
			}
		}

		/// <summary>
		/// Decrypts the whole object into Dest and then verifies it. For extended local digests the
		/// block digests must match FAuthDigests in count and content. For basic authentication the
		/// decrypting stream's hash must equal FAuthDigestValue. For embedded and appended digests
		/// no comparison is made here once the streams are finalized.
		/// </summary>
		protected internal override void ReadObject(TElCustomDataStorage Storage, System.IO.Stream Dest, TElCustomDataStorageObject Obj, object Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			System.IO.Stream S;
			SBAuthDataStream.TElAuthenticatedDataReadStream Rdr;
			int i;
			byte[] Digest = SBUtils.__Global.EmptyArray();
			this_.PrepareDecryption(ref Key, ref IV, ref MACKey);
			S = this_.PrepareReadStream(Key, IV, MACKey, Dest, 0, 0);
			try {
				// Cleared in an inner finally, so the verification below runs with no current
				// stream set.
				FCurrDecStream = S;
				try {
					Storage.DSSafeRawReadObject(S, Obj, this, Data, new TSBDataStorageProgressFunc(Storage.DSDefaultProgressFunc));
				}
				finally {
					FCurrDecStream = null;
				}
				// Finalizing comes first so that the last partial chunk has been processed before
				// hash results and cached digests are read.
				if (S is SBEncStream.TElChunkedDecryptingStream) {
					(S as SBEncStream.TElChunkedDecryptingStream).FinalizeOutput();
					if ((S as SBEncStream.TElChunkedDecryptingStream).DestStream is SBAuthDataStream.TElAuthenticatedDataReadStream) {
						Rdr = (S as SBEncStream.TElChunkedDecryptingStream).DestStream as SBAuthDataStream.TElAuthenticatedDataReadStream;
						Rdr.FinalizeOutput();
						if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FAuthDigestLocation == TSBDSDigestLocation.dlLocal) {
							if (Rdr.CachedDigests.Count != FAuthDigests.Count) {
								throw new EElDataStorageSecurityHandlerError("Data authentication failed");
							}
							int stop = Rdr.CachedDigests.Count - 1;
							for (i = 0; i <= stop; i++) {
								if (!SBUtils.__Global.CompareContent(Rdr.CachedDigests[i], (FAuthDigests[i] as TElDSDataBlockHash).Hash)) {
									throw new EElDataStorageSecurityHandlerError("Data authentication failed");
								}
							}
						}
					}
					else {
						// Basic authentication never puts an authenticated read stream into the
						// chain, so it is checked in this branch.
						if (FAuthInfoType == TSBDSDataAuthInfoType.aitBasic) {
							Digest = (S as SBEncStream.TElChunkedDecryptingStream).HashResult;
							if (!SBUtils.__Global.CompareContent(Digest, FAuthDigestValue)) {
								throw new EElDataStorageSecurityHandlerError("Data authentication failed");
							}
						}
					}
				}
			}
			finally {
				object tmp = S;
				SBUtils.__Global.FreeAndNil(ref tmp);
				S = (System.IO.Stream)tmp;
				SBUtils.__Global.ReleaseArray(ref Key);
				SBUtils.__Global.ReleaseArray(ref IV);
				SBUtils.__Global.ReleaseArray(ref MACKey);
			}
		}

		/// <summary>
		/// Copies an object under freshly built security metadata. PrepareEncryption supplies the
		/// key: the cached one if SetDataEncryptionKey or key caching filled the cache, otherwise
		/// new random values. The protection handlers are rebuilt around that key, and the saved
		/// metadata is handed to the storage's raw copy.
		/// </summary>
		protected internal override TElCustomDataStorageObject CopyObject(TElCustomDataStorage Storage, TElCustomDataStorageObject Obj, object Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			this_.PrepareSigning();
			this_.PrepareEncryption(ref Key, ref IV, ref MACKey);
			try {
				this_.PrepareKeyEncryption(Key, IV, MACKey);
				byte[] SecMetaData = this_.Save();
				try {
					return Storage.DSRawCopyObject(Obj, Data, SecMetaData, false, new TSBDataStorageProgressFunc(Storage.DSDefaultProgressFunc));
				}
				finally {
					SBUtils.__Global.ReleaseArray(ref SecMetaData);
				}
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref Key);
				SBUtils.__Global.ReleaseArray(ref IV);
				SBUtils.__Global.ReleaseArray(ref MACKey);
			}
		}

		/// <summary>
		/// Returns a decrypting chain for storage code that processes data itself: the active
		/// read's chain when one exists, otherwise a new whole-object chain that the caller passes
		/// back to ReleaseProcessingStream.
		/// </summary>
		protected internal override System.IO.Stream GetProcessingStream(TElCustomDataStorage Storage, System.IO.Stream Dest, TElCustomDataStorageObject Obj, object Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			System.IO.Stream Result;
			if (FCurrDecStream != null) {
				Result = FCurrDecStream;
			}
			else {
				this_.PrepareDecryption(ref Key, ref IV, ref MACKey);
				Result = this_.PrepareReadStream(Key, IV, MACKey, Dest, 0, 0);
			}
			return Result;
		}

		/// <summary>
		/// Finalizes and frees a chain from GetProcessingStream after checking the basic digest;
		/// the active read's chain is skipped because its owner frees it. The stream is freed even
		/// when the digest check throws.
		/// </summary>
		protected internal override void ReleaseProcessingStream(System.IO.Stream Stream) {
			if (FCurrDecStream != Stream) {
				if (Stream is SBEncStream.TElChunkedDecryptingStream) {
					try {
						(Stream as SBEncStream.TElChunkedDecryptingStream).FinalizeOutput();
						if (FAuthInfoType == TSBDSDataAuthInfoType.aitBasic && (!SBUtils.__Global.CompareContent((Stream as SBEncStream.TElChunkedDecryptingStream).HashResult, FAuthDigestValue))) {
							throw new EElDataStorageSecurityHandlerError("Data authentication failed");
						}
					}
					finally {
						object tmp = Stream;
						SBUtils.__Global.FreeAndNil(ref tmp);
						Stream = (System.IO.Stream)tmp;
					}
				}
			}
		}

		/// <summary>
		/// Parses the security metadata SEQUENCE { INTEGER version, data info, data encryption
		/// AlgorithmIdentifier, SEQUENCE OF key info, auth info }. Fields past the fifth are
		/// ignored, and any structural error throws "Bad security info". On success the input bytes
		/// are kept in FSerializedMetadata for the metadata hash.
		/// </summary>
		protected internal override void InternalLoad(byte[] Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			SBASN1Tree.TElASN1ConstrainedTag Container, Tag, Inner;
			int i;
			byte[] AlgID = null;
			byte[] AlgParams = null;
			Container = new SBASN1Tree.TElASN1ConstrainedTag();
			try {
				if (Container.LoadFromBuffer(Data, 0, (Data != null) ? (Data.Length) : (0))) {
					if (Container.Count != 1 || !Container.GetField(0).CheckType(48, true)) {
						throw new EElDataStorageError("Bad security info");
					}
					Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(0));
					if (Tag.Count < 5) {
						throw new EElDataStorageError("Bad security info");
					}
					if (!Tag.GetField(0).CheckType(2, false)) {
						throw new EElDataStorageError("Bad security info");
					}
					// Read first because ProcessDataInfo parses the data info differently for
					// versions 1 and 2.
					FVersion = SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
					switch (FVersion) {
						case 1:
						case 2:
							break;
						default:
							throw new EElDataStorageError("Bad security info");
					}
					if (!Tag.GetField(1).CheckType(48, true)) {
						throw new EElDataStorageError("Bad security info");
					}
					this_.ProcessDataInfo(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)));
					if (SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(Tag.GetField(2), ref AlgID, ref AlgParams, false) != 0) {
						throw new EElDataStorageError("Bad security info");
					}
					// The parameters carry the DER-wrapped IV that PrepareDecryption unwraps
					// later.
					FDataEncryptionAlgorithmParams = AlgParams;
					SBUtils.__Global.ReleaseArray(ref AlgParams);
					FDataEncryptionAlgorithmInt = SBConstants.__Global.GetAlgorithmByOID(AlgID, false);
					SBUtils.__Global.ReleaseArray(ref AlgID);
					if (!Tag.GetField(3).CheckType(48, true)) {
						throw new EElDataStorageError("Bad security info");
					}
					Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(3));
					int stop = Inner.Count - 1;
					// Each key info creates and appends one protection handler;
					// FKeyProtectionHandlers is not cleared first here.
					for (i = 0; i <= stop; i++) {
						if (Inner.GetField(i).CheckType(48, true)) {
							this_.ProcessKeyInfo(SBASN1Tree.TElASN1CustomTag.op_Implicit(Inner.GetField(i)));
						}
						else {
							throw new EElDataStorageError("Bad security info");
						}
					}
					if (!Tag.GetField(4).CheckType(48, true)) {
						throw new EElDataStorageError("Bad security info");
					}
					this_.ProcessAuthInfo(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(4)));
				}
				else {
					throw new EElDataStorageError("Bad security info");
				}
				FSerializedMetadata = SBUtils.__Global.CloneArray(Data);
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
		}

		/// <summary>
		/// Builds the same five-field SEQUENCE that InternalLoad reads, with one key info per
		/// current protection handler, and stores a copy of the result in FSerializedMetadata.
		/// WriteObject and CopyObject run PrepareKeyEncryption first so the handlers and IV
		/// parameters match the key in use.
		/// </summary>
		protected internal override byte[] InternalSave() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			SBASN1Tree.TElASN1ConstrainedTag Container = new SBASN1Tree.TElASN1ConstrainedTag();
			byte[] result = default(byte[]);
			try {
				Container.TagId = 48;
				SBASN1Tree.TElASN1SimpleTag Tag2 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
				SBASN1Tree.__Global.ASN1WriteInteger(Tag2, FVersion);
				SBASN1Tree.TElASN1ConstrainedTag Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
				this_.SaveDataInfo(Tag);
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
				SBPKCS7Utils.__Global.SaveAlgorithmIdentifier(Tag, SBConstants.__Global.GetOIDByAlgorithm(FDataEncryptionAlgorithmInt), FDataEncryptionAlgorithmParams, 0, true);
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
				Tag.TagId = 48;
				int i;
				SBASN1Tree.TElASN1ConstrainedTag Inner;
				int Size;
				int stop = FKeyProtectionHandlers.Count - 1;
				for (i = 0; i <= stop; i++) {
					Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
					this_.SaveKeyInfo(FKeyProtectionHandlers[i] as TElDSCustomKeyProtectionHandler, Inner);
				}
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
				this_.SaveAuthInfo(Tag);
				// SaveToBuffer runs twice: with Size 0 it only reports the needed length, then the
				// buffer is sized and filled. The other encoders here follow the same two-pass
				// pattern.
				Size = 0;
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				FSerializedMetadata = SBUtils.__Global.CloneArray(result);
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
			return result;
		}

		/// <summary>
		/// Parses the trailer SEQUENCE { INTEGER 1, SEQUENCE { content type OID, content } }. The
		/// content is either a plain SEQUENCE of properties or a signed-data blob, verified before
		/// its content is parsed. Each property is SEQUENCE { OID, SEQUENCE { AlgorithmIdentifier,
		/// OCTET STRING } }. Malformed or unknown structure is ignored without error; only a failed
		/// signature or a metadata hash mismatch throws.
		/// </summary>
		protected internal override void InternalLoadTrailer(byte[] Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			SBASN1Tree.TElASN1ConstrainedTag Container, TrailerProps, Contents, AuthTag;
			byte[] UnsC;
			int i;
			byte[] hashValue = null;
			byte[] hashAlgID = null;
			byte[] metadataHash = null;
			// Status flags and the basic digest are reset, so a trailer without a data hash record
			// leaves FAuthDigestValue empty.
			FSignatureFound = false;
			FSignatureVerificationResult = -1;
			FObjectIntegrityRecordAvailable = false;
			FMetadataIntegrityRecordAvailable = false;
			// Metadata hash algorithm used unless a metadata hash record names another.
			int metadataAlg = 28932;
			SBUtils.__Global.SetLength(ref FAuthDigestValue, 0);
			SBUtils.__Global.SetLength(ref metadataHash, 0);
			AuthTag = null;
			Container = new SBASN1Tree.TElASN1ConstrainedTag();
			try {
				if (Container.LoadFromBuffer(Data, 0, (Data != null) ? (Data.Length) : (0))) {
					if (Container.Count == 1 && Container.GetField(0).CheckType(48, true)) {
						TrailerProps = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(0));
						// Only trailer version 1 is recognized; any other version leaves the
						// trailer ignored.
						if (TrailerProps.Count == 2 && TrailerProps.GetField(0).CheckType(2, false) && SBUtils.__Global.CompareContent(SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(0)).Content, SBUtils.__Global.GetByteArrayFromByte(1)) && TrailerProps.GetField(1).CheckType(48, true)) {
							TrailerProps = SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(1));
							if (TrailerProps.Count == 2 && TrailerProps.GetField(0).CheckType(6, false) && TrailerProps.GetField(1).CheckType(48, true)) {
								if (SBUtils.__Global.CompareContent(SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(0)).Content, SBPKCS7.__Global.SB_OID_PKCS7_DATA)) {
									Contents = SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(1));
								}
								else {
									if (SBUtils.__Global.CompareContent(SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(0)).Content, SBPKCS7.__Global.SB_OID_PKCS7_SIGNED_DATA)) {
										// VerifyAndExtractContent throws when the signature fails,
										// so properties from a signed trailer are used only after
										// successful verification.
										UnsC = this_.VerifyAndExtractContent(SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(1)));
										AuthTag = new SBASN1Tree.TElASN1ConstrainedTag();
										if (!AuthTag.LoadFromBuffer(UnsC, 0, (UnsC != null) ? (UnsC.Length) : (0))) {
											return;
										}
										if (AuthTag.Count != 1 || !AuthTag.GetField(0).CheckType(48, true)) {
											return;
										}
										Contents = SBASN1Tree.TElASN1CustomTag.op_Implicit(AuthTag.GetField(0));
									}
									else {
										return;
									}
								}
								int stop = Contents.Count - 1;
								for (i = 0; i <= stop; i++) {
									if (Contents.GetField(i).CheckType(48, true)) {
										TrailerProps = SBASN1Tree.TElASN1CustomTag.op_Implicit(Contents.GetField(i));
										if (TrailerProps.Count == 2 && TrailerProps.GetField(0).CheckType(6, false)) {
											if (SBUtils.__Global.CompareContent(SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(0)).Content, __Global.SB_OID_MIVAZO_TRAILER_PROPERTY_DATA_HASH)) {
												// The data hash is taken only for basic
												// authentication and only if its algorithm equals
												// FAuthDigestAlgInt; otherwise the record is
												// skipped.
												if (this_.DecodeDigestAlgIdAndValue(TrailerProps.GetField(1), ref hashAlgID, ref hashValue) && SBConstants.__Global.GetAlgorithmByOID(hashAlgID, false) == FAuthDigestAlgInt && FAuthInfoType == TSBDSDataAuthInfoType.aitBasic) {
													FAuthDigestValue = SBUtils.__Global.CloneArray(hashValue);
													FObjectIntegrityRecordAvailable = true;
												}
											}
											else {
												if (SBUtils.__Global.CompareContent(SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(0)).Content, __Global.SB_OID_MIVAZO_TRAILER_PROPERTY_METADATA_HASH) && this_.DecodeDigestAlgIdAndValue(TrailerProps.GetField(1), ref hashAlgID, ref hashValue)) {
													metadataAlg = SBConstants.__Global.GetAlgorithmByOID(hashAlgID, false);
													metadataHash = SBUtils.__Global.CloneArray(hashValue);
													FMetadataIntegrityRecordAvailable = true;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
				if (AuthTag != null) {
					tmp = AuthTag;
					SBUtils.__Global.FreeAndNil(ref tmp);
					AuthTag = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
				}
			}
			// The hash is recomputed over FSerializedMetadata with the recorded algorithm, so
			// InternalLoad must have run on the matching metadata before the trailer is loaded.
			if ((metadataHash != null ? (metadataHash.Length) : (0)) > 0) {
				byte[] tmp = this_.CalculateMetadataHash(metadataAlg);
				if (!SBUtils.__Global.CompareContent(tmp, metadataHash)) {
					throw new EElDataStorageSecurityHandlerError("Metadata digest mismatch");
				}
			}
		}

		/// <summary>
		/// Writes the trailer that InternalLoadTrailer reads. With signing certificates the
		/// property content is signed and tagged as signed-data, otherwise stored as plain data. At
		/// least one signing certificate must have a private key, else it throws.
		/// </summary>
		protected internal override byte[] InternalSaveTrailer() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] result = default(byte[]);
			SBASN1Tree.TElASN1ConstrainedTag Container, TrailerProps;
			SBASN1Tree.TElASN1SimpleTag Tag;
			int i, Size;
			bool _HasSignDataOpts;
			if (FSigningCertificates != null) {
				bool HasSKey = false;
				int stop = FSigningCertificates.Count - 1;
				for (i = 0; i <= stop; i++) {
					if (FSigningCertificates.get_Certificates(i).PrivateKeyExists) {
						HasSKey = true;
						break;
					}
				}
				if (!HasSKey) {
					throw new EElDataStorageSecurityHandlerError("No signing-capable certificate found");
				}
				_HasSignDataOpts = true;
			}
			else {
				_HasSignDataOpts = false;
			}
			Container = new SBASN1Tree.TElASN1ConstrainedTag();
			try {
				Container.TagId = 48;
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
				Tag.TagId = 2;
				Tag.Content = SBUtils.__Global.GetByteArrayFromByte(1);
				TrailerProps = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
				TrailerProps.TagId = 48;
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(TrailerProps.AddField(false)));
				Tag.TagId = 6;
				if (_HasSignDataOpts) {
					Tag.Content = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_SIGNED_DATA;
				}
				else {
					Tag.Content = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
				}
				byte[] UnsignedContent = this_.SaveUnsignedTrailerContent();
				if (_HasSignDataOpts) {
					UnsignedContent = this_.SignContent(UnsignedContent);
				}
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(TrailerProps.GetField(TrailerProps.AddField(false)));
				// The content is already a complete DER encoding (the property SEQUENCE or the
				// signed blob), so it is written without a new header.
				Tag.WriteHeader = false;
				Tag.Content = UnsignedContent;
				Size = 0;
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
			return result;
		}

		/// <summary>
		/// Estimates trailer space: two digest records of digest size plus 64 bytes each, then each
		/// signing certificate's size plus 16 and a fixed 1024 when signing, then
		/// FExtraTrailerSpace. Example: a 32-byte digest without signing gives 2*(32+64) = 192.
		/// </summary>
		protected internal override int GetMaxTrailerSize() {
			int i;
			int result = 2 * ((SBHashFunction.TElHashFunction.GetDigestSizeBits(FAuthDigestAlgInt, null) >> 3) + 64);
			if (FSigningCertificates != null) {
				int stop = FSigningCertificates.Count - 1;
				for (i = 0; i <= stop; i++) {
					result = result + FSigningCertificates.get_Certificates(i).CertificateSize + 16;
				}
				result = result + 1024;
			}
			result = result + FExtraTrailerSpace;
			return result;
		}

		/// <summary>
		/// Exports the recovered Key, IV and MACKey as a SEQUENCE of three OCTET STRINGs, the form
		/// SetDataEncryptionKey accepts; it needs a protection handler that can supply the key.
		/// </summary>
		protected internal override byte[] GetDataEncryptionKey() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			this_.PrepareDecryption(ref Key, ref IV, ref MACKey);
			SBASN1Tree.TElASN1ConstrainedTag Container = new SBASN1Tree.TElASN1ConstrainedTag();
			SBASN1Tree.TElASN1SimpleTag Tag;
			int Size;
			byte[] result = default(byte[]);
			try {
				Container.TagId = 48;
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
				Tag.TagId = 4;
				Tag.Content = Key;
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
				Tag.TagId = 4;
				Tag.Content = IV;
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
				Tag.TagId = 4;
				Tag.Content = MACKey;
				Size = 0;
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
				SBUtils.__Global.ReleaseArray(ref Key);
				SBUtils.__Global.ReleaseArray(ref IV);
				SBUtils.__Global.ReleaseArray(ref MACKey);
			}
			return result;
		}

		/// <summary>
		/// Imports key material exported by GetDataEncryptionKey into the cache, where
		/// GenerateKeyAndIV picks it up for the next write or copy. Anything other than a SEQUENCE
		/// of exactly three OCTET STRINGs throws "Bad key material" and leaves the cache as it was.
		/// </summary>
		protected internal override void SetDataEncryptionKey(byte[] Value) {
			SBASN1Tree.TElASN1ConstrainedTag Container;
			Container = new SBASN1Tree.TElASN1ConstrainedTag();
			try {
				if (Container.LoadFromBuffer(Value)) {
					if (Container.Count == 1 && Container.GetField(0).CheckType(48, true)) {
						SBASN1Tree.TElASN1ConstrainedTag Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(0));
						if (Tag.Count == 3 && Tag.GetField(0).CheckType(4, false) && Tag.GetField(1).CheckType(4, false) && Tag.GetField(2).CheckType(4, false)) {
							FCachedEncryptionKey = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)).Content;
							FCachedIV = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)).Content;
							FCachedMACKey = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(2)).Content;
							return;
						}
					}
				}
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
			throw new EElDataStorageSecurityHandlerError("Bad key material");
		}

		/// <summary>
		/// Copies version, data info and auth info from another default handler by encoding them
		/// from the source and parsing them here. ProcessDataInfo thereby also takes the data size,
		/// properties, user data and encoding handler, and tries to decrypt protected user data
		/// with this handler's keys. The version is copied first because ProcessDataInfo branches
		/// on it.
		/// </summary>
		protected internal override void AssignAuthSettings(TElCustomDataStorageSecurityHandler Source) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			if (!(Source is TElDefaultDataStorageSecurityHandler)) {
				throw new EElDataStorageSecurityHandlerError("Unsupported security handler type");
			}
			FVersion = (Source as TElDefaultDataStorageSecurityHandler).FVersion;
			SBASN1Tree.TElASN1ConstrainedTag AuthTag = new SBASN1Tree.TElASN1ConstrainedTag();
			SBASN1Tree.TElASN1ConstrainedTag DataTag = new SBASN1Tree.TElASN1ConstrainedTag();
			try {
				(Source as TElDefaultDataStorageSecurityHandler).SaveAuthInfo(AuthTag);
				(Source as TElDefaultDataStorageSecurityHandler).SaveDataInfo(DataTag);
				this_.ProcessDataInfo(DataTag);
				this_.ProcessAuthInfo(AuthTag);
			}
			finally {
				object tmp = AuthTag;
				SBUtils.__Global.FreeAndNil(ref tmp);
				AuthTag = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
				tmp = DataTag;
				SBUtils.__Global.FreeAndNil(ref tmp);
				DataTag = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
		}

		/// <summary>
		/// Copying is allowed only between default handlers that use the same data encryption
		/// algorithm.
		/// </summary>
		protected internal override bool CanCopyWith(TElCustomDataStorageSecurityHandler Handler) {
			bool result;
			if (!(Handler is TElDefaultDataStorageSecurityHandler)) {
				result = false;
			}
			else {
				result = (Handler as TElDefaultDataStorageSecurityHandler).FDataEncryptionAlgorithmInt == FDataEncryptionAlgorithmInt;
			}
			return result;
		}

		/// <summary>
		/// With signing certificates set, only basic or no authentication is kept; extended
		/// authentication is switched to none, which also changes the chain PrepareWriteStream
		/// builds.
		/// </summary>
		protected internal void PrepareSigning() {
			if (FSigningCertificates == null) {
				return;
			}
			if (FAuthInfoType != TSBDSDataAuthInfoType.aitNone && FAuthInfoType != TSBDSDataAuthInfoType.aitBasic) {
				FAuthInfoType = TSBDSDataAuthInfoType.aitNone;
			}
		}

		/// <summary>
		/// Checks that encryption can proceed and then produces Key, IV and MACKey. Certificates or
		/// generic keys are required unless the data algorithm is 28682; the data algorithm must
		/// have an OID, and with generic keys so must the key encryption algorithm.
		/// </summary>
		protected internal void PrepareEncryption(ref byte[] Key, ref byte[] IV, ref byte[] MACKey) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			if (FDataEncryptionAlgorithmInt != 28682 && (FEncryptionCertificates == null || FEncryptionCertificates.Count == 0) && FGenericEncryptionKeys.Count == 0) {
				throw new EElDataStorageSecurityHandlerError("No encryption key material found");
			}
			byte[] OID = SBConstants.__Global.GetOIDByAlgorithm(FDataEncryptionAlgorithmInt);
			if ((OID != null ? (OID.Length) : (0)) == 0) {
				throw new EElDataStorageSecurityHandlerError("Unsupported data encryption algorithm");
			}
			if (FGenericEncryptionKeys.Count > 0) {
				OID = SBConstants.__Global.GetOIDByAlgorithm(FKeyEncryptionAlgorithm);
				if ((OID != null ? (OID.Length) : (0)) == 0) {
					throw new EElDataStorageSecurityHandlerError("Unsupported key encryption algorithm");
				}
			}
			this_.GenerateKeyAndIV(ref Key, ref IV, ref MACKey);
		}

		/// <summary>
		/// Wraps Key and MACKey as SEQUENCE { OCTET STRING Key, OCTET STRING MACKey } with a CRC
		/// appended. That blob goes into one enveloped-data handler for all encryption
		/// certificates, one encrypted-data handler per generic key and, for algorithm 28682, a
		/// plain handler. The IV goes separately into FDataEncryptionAlgorithmParams. Existing
		/// handlers are freed first.
		/// </summary>
		protected internal void PrepareKeyEncryption(byte[] Key, byte[] IV, byte[] MACKey) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			if (FDataEncryptionAlgorithmInt != 28682 && (FEncryptionCertificates == null || FEncryptionCertificates.Count == 0) && FGenericEncryptionKeys.Count == 0) {
				throw new EElDataStorageSecurityHandlerError("No encryption key material found");
			}
			byte[] PlainKeyMaterial;
			TElDSEnvelopedDataKeyProtectionHandler Handler;
			TElDSEncryptedDataKeyProtectionHandler Handler1;
			TElDSPlainKeyProtectionHandler Handler2;
			byte[] TmpData;
			int i;
			byte[] TmpData1 = SBASN1Tree.__Global.FormatAttributeValue(4, Key);
			byte[] TmpData2 = SBASN1Tree.__Global.FormatAttributeValue(4, MACKey);
			TmpData = SBUtils.__Global.SBConcatArrays(TmpData1, TmpData2);
			PlainKeyMaterial = this_.AddChecksumToKey(SBASN1Tree.__Global.FormatAttributeValue(48, TmpData));
			SBUtils.__Global.ReleaseArray(ref TmpData1);
			SBUtils.__Global.ReleaseArray(ref TmpData2);
			SBUtils.__Global.ReleaseArray(ref TmpData);
			try {
				FDataEncryptionAlgorithmParams = SBASN1Tree.__Global.FormatAttributeValue(4, IV);
				this_.ClearKeyProtectionHandlers();
				if (FEncryptionCertificates != null && FEncryptionCertificates.Count > 0) {
					// 32767 means the key encryption algorithm is unset, and both certificate and
					// generic-key protection need a real one.
					if (FKeyEncryptionAlgorithm == 32767) {
						throw new EElDataStorageSecurityHandlerError("Key encryption algorithm is not set");
					}
					Handler = new TElDSEnvelopedDataKeyProtectionHandler();
					Handler.CertStorage = FEncryptionCertificates;
					Handler.Algorithm = FKeyEncryptionAlgorithm;
					// For key encryption algorithm 28676 the handler's key length is set to 128
					// bits.
					if (FKeyEncryptionAlgorithm == 28676) {
						Handler.BitsInKey = 128;
					}
					Handler.SetKey(PlainKeyMaterial);
					this_.AddKeyProtectionHandler(Handler);
				}
				int stop = FGenericEncryptionKeys.Count - 1;
				for (i = 0; i <= stop; i++) {
					if (FKeyEncryptionAlgorithm == 32767) {
						throw new EElDataStorageSecurityHandlerError("Key encryption algorithm is not set");
					}
					Handler1 = new TElDSEncryptedDataKeyProtectionHandler();
					Handler1.EncryptionKey = FGenericEncryptionKeys[i];
					Handler1.Algorithm = FKeyEncryptionAlgorithm;
					if (FKeyEncryptionAlgorithm == 28676) {
						Handler1.BitsInKey = 128;
					}
					Handler1.SetKey(PlainKeyMaterial);
					this_.AddKeyProtectionHandler(Handler1);
				}
				if (FDataEncryptionAlgorithmInt == 28682) {
					Handler2 = new TElDSPlainKeyProtectionHandler();
					Handler2.SetKey(PlainKeyMaterial);
					this_.AddKeyProtectionHandler(Handler2);
				}
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref PlainKeyMaterial);
			}
		}

		/// <summary>
		/// Recovers Key, MACKey and IV for reading. Each loaded handler first receives the current
		/// encryption certificates or generic keys, and the first that reports its key available
		/// supplies the wrapped blob. ExtractKey checks the blob's CRC, and its two OCTET STRINGs
		/// give Key and MACKey; the IV comes from FDataEncryptionAlgorithmParams.
		/// </summary>
		protected internal void PrepareDecryption(ref byte[] Key, ref byte[] IV, ref byte[] MACKey) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] KeyEncKey = null;
			byte[] KeMaterial;
			SBASN1Tree.TElASN1ConstrainedTag Tag, Tag1;
			int AlgParams;
			int i;
			SBUtils.__Global.SetLength(ref KeyEncKey, 0);
			int stop = this_.KeyProtectionHandlerCount - 1;
			for (i = 0; i <= stop; i++) {
				if (this_[i] is TElDSEnvelopedDataKeyProtectionHandler) {
					(this_[i] as TElDSEnvelopedDataKeyProtectionHandler).CertStorage = FEncryptionCertificates;
					FKeyEncryptionAlgorithm = (this_[i] as TElDSEnvelopedDataKeyProtectionHandler).Algorithm;
				}
				else {
					if (this_[i] is TElDSEncryptedDataKeyProtectionHandler) {
						(this_[i] as TElDSEncryptedDataKeyProtectionHandler).GenericKeys.Clear();
						int stop1 = FGenericEncryptionKeys.Count - 1;
						int j;
						for (j = 0; j <= stop1; j++) {
							(this_[i] as TElDSEncryptedDataKeyProtectionHandler).GenericKeys.Add(FGenericEncryptionKeys[j]);
						}
						FKeyEncryptionAlgorithm = (this_[i] as TElDSEncryptedDataKeyProtectionHandler).Algorithm;
					}
				}
				try {
					if (this_[i].KeyAvailable()) {
						KeyEncKey = this_[i].GetKey();
						break;
					}
				}
				catch (System.Exception E) {
					// A failing handler is skipped so the next can be tried, unless
					// DefaultExceptionHandler asks for the exception to propagate.
					if (SBUtils.__Global.DefaultExceptionHandler(E)) {
						throw;
					}
				}
			}
			// An empty result is tolerated only for algorithm 28682, and ExtractKey still rejects
			// input shorter than its 4 checksum bytes.
			if (((KeyEncKey != null ? (KeyEncKey.Length) : (0)) == 0) && FDataEncryptionAlgorithmInt != 28682) {
				throw new EElDataStorageSecurityHandlerError("Failed to extract key material");
			}
			KeMaterial = this_.ExtractKey(KeyEncKey);
			try {
				Tag = new SBASN1Tree.TElASN1ConstrainedTag();
				try {
					if (!Tag.LoadFromBuffer(KeMaterial, 0, (KeMaterial != null) ? (KeMaterial.Length) : (0))) {
						throw new EElDataStorageSecurityHandlerError("Failed to extract key material");
					}
					if (Tag.Count != 1 || !Tag.GetField(0).CheckType(48, true)) {
						throw new EElDataStorageSecurityHandlerError("Failed to extract key material");
					}
					Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0));
					if (Tag1.Count != 2 || !Tag1.GetField(0).CheckType(4, false) || !Tag1.GetField(1).CheckType(4, false)) {
						throw new EElDataStorageSecurityHandlerError("Failed to extract key material");
					}
					Key = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag1.GetField(0)).Content;
					MACKey = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag1.GetField(1)).Content;
				}
				finally {
					object tmp = Tag;
					SBUtils.__Global.FreeAndNil(ref tmp);
					Tag = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
				}
				IV = SBASN1Tree.__Global.UnformatAttributeValue(FDataEncryptionAlgorithmParams, out AlgParams);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref KeyEncKey);
				SBUtils.__Global.ReleaseArray(ref KeMaterial);
			}
		}

		/// <summary>
		/// Builds the write chain that the storage reads from: the source stream, wrapped by an
		/// authenticated write stream in extended mode or by an encoding stream, feeding a CTR
		/// chunked encrypting stream. With extended authentication the encoding handler is only
		/// checked for random access support and is not placed in the chain. In extended mode
		/// Offset must fall on a block boundary.
		/// </summary>
		protected internal System.IO.Stream PrepareWriteStream(byte[] Key, byte[] IV, byte[] MACKey, System.IO.Stream SrcStream, long Offset, long Count) {
			if ((FAuthInfoType == TSBDSDataAuthInfoType.aitExtended && FEncodingHandler != null) && !FEncodingHandler.IsFeatureSupported(TSBEncodingHandlerFeature.ehfRandomAccessEncoding)) {
				throw new EElDataStorageSecurityHandlerError("Extended authentication information is not supported by the selected encoding handler");
			}
			System.IO.Stream S, D;
			bool temp;
			if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended) {
				if (FAuthBlockSize == 0) {
					throw new EElDataStorageSecurityHandlerError("Bad block size");
				}
				if (Offset % FAuthBlockSize != 0) {
					throw new EElDataStorageSecurityHandlerError("Offset should be a multiple of block size");
				}
				// Maps the digest location onto the stream's; dlLocal becomes external, so digests
				// are only cached in the writer and WriteObject later copies them into
				// FAuthDigests.
				SBAuthDataStream.TSBAuthenticatedDataDigestsLocation Location;
				if (FAuthDigestLocation == TSBDSDigestLocation.dlAppended) {
					Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlAppended;
				}
				else {
					if (FAuthDigestLocation == TSBDSDigestLocation.dlEmbedded) {
						Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlEmbedded;
					}
					else {
						Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlExternal;
					}
				}
				// The starting block index is Offset / FAuthBlockSize, for example 2 for Offset
				// 2048 with block size 1024.
				S = new SBAuthDataStream.TElAuthenticatedDataWriteStream(SrcStream, FAuthDigestAlgInt, FAuthBlockSize, FAuthHashSize, Location, MACKey, Offset / FAuthBlockSize, Count, null);
				D = S;
				temp = true;
			}
			else {
				if (FEncodingHandler != null) {
					if (Offset != 0) {
						throw new EElDataStorageEncodingHandlerError("Random access to encoded objects is not supported");
					}
					S = FEncodingHandler.CreateEncodingStream(SrcStream, Count, false);
					D = S;
					temp = true;
					// Once encoding is in place the encrypting stream gets Count -1, and FVersion
					// 2 lets SaveDataInfo record the encoding algorithm.
					Count = -1;
					FVersion = 2;
				}
				else {
					D = SrcStream;
					temp = false;
				}
			}
			// User data fields exist only in version 2 metadata.
			if ((FDecryptedProtectedUserData != null ? (FDecryptedProtectedUserData.Length) : (0)) > 0 || (FUnprotectedUserData != null ? (FUnprotectedUserData.Length) : (0)) > 0) {
				FVersion = 2;
			}
			// The final flag is true exactly when D is a wrapper created above rather than the
			// caller's stream.
			System.IO.Stream result = new SBEncStream.TElChunkedEncryptingStream(D, FDataEncryptionAlgorithmInt, TSBSymmetricCryptoMode.cmCTR, Key, IV, Offset, Count, null, temp);
			// For basic authentication the encrypting stream hashes the data and reports the
			// result through HandleEncStreamHashResultAvailable.
			if (FAuthInfoType == TSBDSDataAuthInfoType.aitBasic) {
				(result as SBEncStream.TElChunkedEncryptingStream).HashAlgorithm = FAuthDigestAlgInt;
				(result as SBEncStream.TElChunkedEncryptingStream).OnHashResultAvailable += new SBUtils.TNotifyEvent(HandleEncStreamHashResultAvailable);
			}
			// Cleared so that metadata saved before the write finishes carries no stale digest.
			SBUtils.__Global.SetLength(ref FAuthDigestValue, 0);
			return result;
		}

		/// <summary>
		/// Builds the read chain that the storage writes into: a CTR chunked decrypting stream
		/// whose output goes to a decoding stream, an authenticated read stream or straight to
		/// DestStream. Offset must be a block multiple. A Count that is not a block multiple is
		/// allowed only when the range ends at or past FDataSize.
		/// </summary>
		protected internal System.IO.Stream PrepareReadStream(byte[] Key, byte[] IV, byte[] MACKey, System.IO.Stream DestStream, long Offset, long Count) {
			System.IO.Stream result, TempDest;
			bool IsChunkedInput;
			// With an encoding handler no authenticated read stream is inserted and the block
			// checks below are skipped.
			if (FEncodingHandler != null) {
				TempDest = FEncodingHandler.CreateDecodingStream(DestStream, false);
				result = TempDest;
				IsChunkedInput = true;
			}
			else {
				if (FAuthInfoType == TSBDSDataAuthInfoType.aitExtended) {
					if (FAuthBlockSize == 0) {
						throw new EElDataStorageSecurityHandlerError("Bad block size");
					}
					if (Offset % FAuthBlockSize != 0) {
						throw new EElDataStorageSecurityHandlerError("Offset should be a multiple of block size");
					}
					if (Count % FAuthBlockSize != 0 && Offset + Count < FDataSize) {
						throw new EElDataStorageSecurityHandlerError("Size should be a multiple of block size");
					}
					SBAuthDataStream.TSBAuthenticatedDataDigestsLocation Location;
					if (FAuthDigestLocation == TSBDSDigestLocation.dlAppended) {
						// A whole-object read checks appended digests inline; a partial read
						// treats them as external, because ReadBlock decrypts and compares the
						// appended digest slice itself.
						if (Offset == 0 && Count == 0) {
							Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlAppended;
						}
						else {
							Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlExternal;
						}
					}
					else {
						if (FAuthDigestLocation == TSBDSDigestLocation.dlEmbedded) {
							Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlEmbedded;
						}
						else {
							Location = SBAuthDataStream.TSBAuthenticatedDataDigestsLocation.addlExternal;
						}
					}
					TempDest = new SBAuthDataStream.TElAuthenticatedDataReadStream(DestStream, FAuthDigestAlgInt, FAuthBlockSize, FAuthHashSize, Location, MACKey, Offset / FAuthBlockSize, null);
					result = TempDest;
					IsChunkedInput = true;
					if (FAuthDigestLocation == TSBDSDigestLocation.dlEmbedded && Count > 0) {
						// The same widening to stored-block units as in ReadBlock, applied to the
						// decrypting stream's own offset and count (a whole-object read, Count 0, stays so).
						Count = ((Count - 1) / FAuthBlockSize + 1) * (FAuthBlockSize + FAuthHashSize);
						Offset = (Offset / FAuthBlockSize) * (FAuthBlockSize + FAuthHashSize);
					}
				}
				else {
					result = DestStream;
					IsChunkedInput = false;
				}
			}
			// IsChunkedInput is true exactly when result is a wrapper created above.
			TempDest = new SBEncStream.TElChunkedDecryptingStream(result, FDataEncryptionAlgorithmInt, TSBSymmetricCryptoMode.cmCTR, Key, IV, Offset, Count, null, IsChunkedInput);
			// The decrypting stream hashes data for basic authentication; ReadObject and
			// ReleaseProcessingStream compare its HashResult with FAuthDigestValue.
			if (FAuthInfoType == TSBDSDataAuthInfoType.aitBasic) {
				(TempDest as SBEncStream.TElChunkedDecryptingStream).HashAlgorithm = FAuthDigestAlgInt;
			}
			return TempDest;
		}

		/// <summary>
		/// Supplies Key, IV and MACKey for a write: copies of the cache when any cached part is
		/// non-empty, otherwise fresh random values. A fresh MACKey is FAuthKeyLen bytes, and fresh
		/// Key and IV take the algorithm's default key and block lengths. For algorithm 28682 Key
		/// and IV are empty and only MACKey is random.
		/// </summary>
		protected internal void GenerateKeyAndIV(ref byte[] Key, ref byte[] IV, ref byte[] MACKey) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			if ((FCachedEncryptionKey != null ? (FCachedEncryptionKey.Length) : (0)) > 0 || (FCachedIV != null ? (FCachedIV.Length) : (0)) > 0 || (FCachedMACKey != null ? (FCachedMACKey.Length) : (0)) > 0) {
				Key = SBUtils.__Global.CloneArray(FCachedEncryptionKey);
				IV = SBUtils.__Global.CloneArray(FCachedIV);
				MACKey = SBUtils.__Global.CloneArray(FCachedMACKey);
				// Without FCacheEncryptionKey the cache is single-use: a key set by
				// SetDataEncryptionKey serves one write or copy and is then cleared.
				if (!FCacheEncryptionKey) {
					FCachedEncryptionKey = SBUtils.__Global.EmptyArray();
					FCachedIV = SBUtils.__Global.EmptyArray();
					FCachedMACKey = SBUtils.__Global.EmptyArray();
				}
			}
			else {
				// The MAC key is random for new key material even with algorithm 28682, since
				// extended authentication uses it regardless of encryption.
				SBUtils.__Global.SetLength(ref MACKey, FAuthKeyLen);
				SBRandom.__Global.SBRndGenerate(MACKey, 0, (MACKey != null) ? (MACKey.Length) : (0));
				if (FDataEncryptionAlgorithmInt != 28682) {
					SBSymmetricCrypto.TElSymmetricCryptoFactory SCF = new SBSymmetricCrypto.TElSymmetricCryptoFactory();
					try {
						int KL = 0, BL = 0;
						SCF.GetDefaultKeyAndBlockLengths(FDataEncryptionAlgorithmInt, ref KL, ref BL);
						SBUtils.__Global.SetLength(ref Key, KL);
						SBRandom.__Global.SBRndGenerate(Key, 0, (Key != null) ? (Key.Length) : (0));
						SBUtils.__Global.SetLength(ref IV, BL);
						SBRandom.__Global.SBRndGenerate(IV, 0, (IV != null) ? (IV.Length) : (0));
						// With FCacheEncryptionKey set, generated values are kept so later writes
						// reuse the same key, IV and MAC key.
						if (FCacheEncryptionKey) {
							FCachedEncryptionKey = SBUtils.__Global.CloneArray(Key);
							FCachedIV = SBUtils.__Global.CloneArray(IV);
							FCachedMACKey = SBUtils.__Global.CloneArray(MACKey);
						}
					}
					finally {
						object tmp = SCF;
						SBUtils.__Global.FreeAndNil(ref tmp);
						SCF = (SBSymmetricCrypto.TElSymmetricCryptoFactory)tmp;
					}
				}
				else {
					Key = SBUtils.__Global.EmptyArray();
					IV = SBUtils.__Global.EmptyArray();
					if (FCacheEncryptionKey) {
						FCachedEncryptionKey = SBUtils.__Global.CloneArray(Key);
						FCachedIV = SBUtils.__Global.CloneArray(IV);
						FCachedMACKey = SBUtils.__Global.CloneArray(MACKey);
					}
				}
			}
		}

		/// <summary>Checks and removes the 4 trailing CRC32 bytes AddChecksumToKey added.</summary>
		protected internal byte[] ExtractKey(byte[] Key) {
			int L = ((Key != null) ? (Key.Length) : (0)) - 4;
			// Inputs under 4 bytes give L < 0 and fail. Example: a 40-byte input has L 36, and
			// bytes 36 to 39 must equal the CRC32 of bytes 0 to 35 computed with the same extra
			// argument AddChecksumToKey passes.
			if (L < 0 || !SBUtils.__Global.CompareContent(SBUtils.__Global.CloneArray(Key, L, 4), SBUtils.__Global.GetBytes32(SBCRC.__Global.CRC32(Key, 0, L, 0xFEFF0123)))) {
				throw new EElDataStorageSecurityHandlerError("Bad key material");
			}
			return SBUtils.__Global.CloneArray(Key, 0, L);
		}

		/// <summary>
		/// Appends the 4-byte CRC32 of the whole input, computed with the extra argument
		/// 0xFEFF0123, giving L + 4 bytes; ExtractKey checks and removes it.
		/// </summary>
		protected internal byte[] AddChecksumToKey(byte[] Key) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			int L = (Key != null) ? (Key.Length) : (0);
			byte[] CRC = SBUtils.__Global.GetBytes32(SBCRC.__Global.CRC32(Key, 0, L, 0xFEFF0123));
			byte[] Result = default(byte[]);
			SBUtils.__Global.SetLength(ref Result, L + 4);
			SBUtils.__Global.SBMove(Key, 0, Result, 0, L);
			SBUtils.__Global.SBMove(CRC, 0, Result, L, 4);
			SBUtils.__Global.ReleaseArray(ref CRC);
			return Result;
		}

		/// <summary>
		/// Only checks that the storage has security metadata for the object, throwing "Object does
		/// not exist" otherwise; the fetched bytes are discarded.
		/// </summary>
		protected internal void ReadSecurityInfo(TElCustomDataStorage Storage, TElCustomDataStorageObject Obj, object Data) {
			byte[] TempData = null;
			if (!Storage.DSGetSecMetadata(Obj, Data, ref TempData)) {
				throw new EElDataStorageError("Object does not exist");
			}
			SBUtils.__Global.ReleaseArray(ref TempData);
		}

		/// <summary>
		/// Parses the data info. Version 1 is SEQUENCE { INTEGER size, SEQUENCE properties }.
		/// Version 2 adds an encoding AlgorithmIdentifier or NULL, then optionally a SEQUENCE
		/// holding an implicitly tagged [0] unprotected and [1] protected user data, either one
		/// absent. Decryption of protected user data is then attempted.
		/// </summary>
		protected internal void ProcessDataInfo(SBASN1Tree.TElASN1ConstrainedTag Tag) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Enc = null;
			byte[] Params = null;
			if (FVersion == 1) {
				if (Tag.Count != 2 || !Tag.GetField(0).CheckType(2, false) || !Tag.GetField(1).CheckType(48, true)) {
					throw new EElDataStorageError("Bad security info");
				}
				FDataSize = SBASN1Tree.__Global.ASN1ReadInteger64(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
				FDataProps.LoadFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)), false);
			}
			else {
				if (FVersion == 2) {
					if (Tag.Count < 3 || !Tag.GetField(0).CheckType(2, false) || !Tag.GetField(1).CheckType(48, true)) {
						throw new EElDataStorageError("Bad security info");
					}
					FDataSize = SBASN1Tree.__Global.ASN1ReadInteger64(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)));
					FDataProps.LoadFromTag(SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)), false);
					if (Tag.GetField(2).CheckType(48, true)) {
						if (SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(Tag.GetField(2), ref Enc, ref Params, false) == 0) {
							// The previous handler is released (freed only if owned), and the one
							// built from the metadata becomes owned so ReleaseEncodingHandler
							// frees it later.
							this_.ReleaseEncodingHandler();
							FEncodingHandler = __Global.DataStorageEncodingHandlersFactory().CreateInstance(Enc, Params);
							FReleaseEncodingHandler = true;
							SBUtils.__Global.ReleaseArray(ref Enc);
							SBUtils.__Global.ReleaseArray(ref Params);
						}
						else {
							throw new EElDataStorageError("Bad security info");
						}
					}
					else {
						if (!Tag.GetField(2).CheckType(5, false)) {
							throw new EElDataStorageError("Bad security info");
						}
					}
					// Anything other than a SEQUENCE in the fourth position, such as the NULL
					// SaveDataInfo writes when there is no user data, is ignored.
					if (Tag.Count >= 4 && Tag.GetField(3).CheckType(48, true)) {
						SBASN1Tree.TElASN1ConstrainedTag Tag0;
						Tag0 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(3));
						int i = 0;
						if (i < Tag0.Count && Tag0.GetField(i).CheckType(128, false)) {
							FUnprotectedUserData = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag0.GetField(i)).Content;
							i++;
						}
						if (i < Tag0.Count && Tag0.GetField(i).CheckType(129, false)) {
							FEncryptedProtectedUserData = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag0.GetField(i)).Content;
						}
					}
				}
			}
			// Runs for both versions; with no stored protected user data it just empties the
			// decrypted copy.
			this_.TryDecryptProtectedUserData();
		}

		/// <summary>
		/// Parses SEQUENCE { OID, OCTET STRING }: the OID selects a handler class from the factory
		/// and the octets are its saved state. A handler that fails to load is freed before the
		/// exception propagates, so only loaded handlers are appended.
		/// </summary>
		protected internal void ProcessKeyInfo(SBASN1Tree.TElASN1ConstrainedTag Tag) {
			if (Tag.Count != 2 || !Tag.GetField(0).CheckType(6, false) || !Tag.GetField(1).CheckType(4, false)) {
				throw new EElDataStorageError("Bad key info record");
			}
			byte[] OID, Data;
			OID = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)).Content;
			Data = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)).Content;
			try {
				TElDSCustomKeyProtectionHandler Handler = __Global.KeyProtectionHandlersFactory().CreateInstance(OID);
				try {
					Handler.Load(Data);
				}
				catch (System.Exception) {
					object tmp = Handler;
					SBUtils.__Global.FreeAndNil(ref tmp);
					Handler = (TElDSCustomKeyProtectionHandler)tmp;
					throw;
				}
				FKeyProtectionHandlers.Add(Handler);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref OID);
				SBUtils.__Global.ReleaseArray(ref Data);
			}
		}

		/// <summary>
		/// Parses SEQUENCE { OID, OCTET STRING }, where the octets hold a nested DER structure
		/// chosen by the OID. None carries nothing; basic is SEQUENCE { AlgorithmIdentifier, OCTET
		/// STRING digest }; extended is SEQUENCE { AlgorithmIdentifier, INTEGER block size, INTEGER
		/// hash size, ENUMERATED location, optional SEQUENCE OF OCTET STRING digests }. An unknown
		/// OID changes nothing.
		/// </summary>
		protected internal void ProcessAuthInfo(SBASN1Tree.TElASN1ConstrainedTag Tag) {
			int i;
			long Offset;
			byte[] OID, Data;
			byte[] AlgID = null;
			byte[] AlgParams = null;
			SBASN1Tree.TElASN1ConstrainedTag Inner, SubTag;
			if (Tag.Count != 2 || !Tag.GetField(0).CheckType(6, false) || !Tag.GetField(1).CheckType(4, false)) {
				throw new EElAuthInfoError("Bad data authentication info");
			}
			OID = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(0)).Content;
			Data = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(1)).Content;
			try {
				if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_MIVAZO_AUTHINFO_NONE)) {
					FAuthInfoType = TSBDSDataAuthInfoType.aitNone;
				}
				else {
					if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_MIVAZO_AUTHINFO_BASIC)) {
						FAuthInfoType = TSBDSDataAuthInfoType.aitBasic;
						Inner = new SBASN1Tree.TElASN1ConstrainedTag();
						try {
							if (Inner.LoadFromBuffer(Data, 0, (Data != null) ? (Data.Length) : (0))) {
								if (Inner.Count == 1 && Inner.GetField(0).CheckType(48, true)) {
									SubTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Inner.GetField(0));
									if (SubTag.Count == 2 && SubTag.GetField(0).CheckType(48, true) && SubTag.GetField(1).CheckType(4, false)) {
										if (SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(SubTag.GetField(0), ref AlgID, ref AlgParams, false) != 0) {
											throw new EElAuthInfoError("Bad data authentication info");
										}
										FAuthDigestAlgOID = AlgID;
										FAuthDigestAlgParams = AlgParams;
										FAuthDigestValue = SBASN1Tree.TElASN1CustomTag.op_Implicit(SubTag.GetField(1)).Content;
										FAuthDigestAlgInt = SBConstants.__Global.GetAlgorithmByOID(AlgID, false);
									}
									else {
										throw new EElAuthInfoError("Bad data authentication info");
									}
								}
								else {
									throw new EElAuthInfoError("Bad data authentication info");
								}
							}
							else {
								throw new EElAuthInfoError("Bad data authentication info");
							}
						}
						finally {
							object tmp = Inner;
							SBUtils.__Global.FreeAndNil(ref tmp);
							Inner = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
						}
					}
					else {
						if (SBUtils.__Global.CompareContent(OID, __Global.SB_OID_MIVAZO_AUTHINFO_EXTENDED)) {
							FAuthInfoType = TSBDSDataAuthInfoType.aitExtended;
							Inner = new SBASN1Tree.TElASN1ConstrainedTag();
							try {
								if (Inner.LoadFromBuffer(Data, 0, (Data != null) ? (Data.Length) : (0))) {
									if (Inner.Count == 1 && Inner.GetField(0).CheckType(48, true)) {
										SubTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Inner.GetField(0));
										// The location is an ENUMERATED; a value outside the three
										// known locations throws.
										if (SubTag.Count < 4 || !SubTag.GetField(0).CheckType(48, true) || !SubTag.GetField(1).CheckType(2, false) || !SubTag.GetField(2).CheckType(2, false) || !SubTag.GetField(3).CheckType(10, false)) {
											throw new EElAuthInfoError("Bad data authentication info");
										}
										if (SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(SubTag.GetField(0), ref AlgID, ref AlgParams, false) != 0) {
											throw new EElAuthInfoError("Bad data authentication info");
										}
										FAuthDigestAlgOID = AlgID;
										FAuthDigestAlgInt = SBConstants.__Global.GetAlgorithmByOID(AlgID, false);
										SBUtils.__Global.ReleaseArray(ref AlgID);
										FAuthDigestAlgParams = AlgParams;
										SBUtils.__Global.ReleaseArray(ref AlgParams);
										FAuthBlockSize = SBASN1Tree.__Global.ASN1ReadInteger64(SBASN1Tree.TElASN1CustomTag.op_Implicit(SubTag.GetField(1)));
										// A zero or negative block size is rejected here, since
										// every offset and count calculation divides by it.
										if (FAuthBlockSize <= 0) {
											throw new EElAuthInfoError("Bad data authentication info");
										}
										FAuthHashSize = SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(SubTag.GetField(2)));
										i = SBASN1Tree.__Global.ASN1ReadInteger(SBASN1Tree.TElASN1CustomTag.op_Implicit(SubTag.GetField(3)));
										if (i == __Global.SB_DIGEST_LOCATION_LOCAL) {
											FAuthDigestLocation = TSBDSDigestLocation.dlLocal;
										}
										else {
											if (i == __Global.SB_DIGEST_LOCATION_APPENDED_TO_DATA) {
												FAuthDigestLocation = TSBDSDigestLocation.dlAppended;
											}
											else {
												if (i == __Global.SB_DIGEST_LOCATION_EMBEDDED_TO_DATA) {
													FAuthDigestLocation = TSBDSDigestLocation.dlEmbedded;
												}
												else {
													throw new EElAuthInfoError("Bad data authentication info");
												}
											}
										}
										// Only local digests are stored in the metadata; they are
										// appended to FAuthDigests with offsets advancing by the
										// block size, and earlier entries are not cleared.
										if (FAuthDigestLocation == TSBDSDigestLocation.dlLocal) {
											if (SubTag.Count < 5 || !SubTag.GetField(4).CheckType(48, true)) {
												throw new EElAuthInfoError("Bad data authentication info");
											}
											SubTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(SubTag.GetField(4));
											Offset = 0;
											int stop = SubTag.Count - 1;
											for (i = 0; i <= stop; i++) {
												if (SubTag.GetField(i).CheckType(4, false)) {
													FAuthDigests.Add(new TElDSDataBlockHash(Offset, SBASN1Tree.TElASN1CustomTag.op_Implicit(SubTag.GetField(i)).Content));
													Offset = Offset + FAuthBlockSize;
												}
												else {
													throw new EElAuthInfoError("Bad data authentication info");
												}
											}
										}
									}
									else {
										throw new EElAuthInfoError("Bad data authentication info");
									}
								}
								else {
									throw new EElAuthInfoError("Bad data authentication info");
								}
							}
							finally {
								object tmp = Inner;
								SBUtils.__Global.FreeAndNil(ref tmp);
								Inner = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
							}
						}
					}
				}
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref OID);
				SBUtils.__Global.ReleaseArray(ref Data);
			}
		}

		/// <summary>
		/// Writes the data info that ProcessDataInfo reads. For version 2 the third field is the
		/// encoding AlgorithmIdentifier or NULL, and the fourth the user data SEQUENCE or NULL. The
		/// protected part written is FEncryptedProtectedUserData, so EncryptProtectedUserData must
		/// run before saving.
		/// </summary>
		protected internal void SaveDataInfo(SBASN1Tree.TElASN1ConstrainedTag Tag) {
			Tag.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			SBASN1Tree.__Global.ASN1WriteInteger64(Inner, FDataSize);
			SBASN1Tree.TElASN1ConstrainedTag Fld = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
			FDataProps.SaveToTag(Fld);
			if (FVersion >= 2) {
				if (FEncodingHandler != null) {
					byte[] OID = FEncodingHandler.GetOID();
					byte[] Params = FEncodingHandler.InternalSave();
					Fld = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
					SBPKCS7Utils.__Global.SaveAlgorithmIdentifier(Fld, OID, Params, 0, true);
					SBUtils.__Global.ReleaseArray(ref OID);
					SBUtils.__Global.ReleaseArray(ref Params);
				}
				else {
					Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
					Inner.TagId = 5;
				}
				if ((FEncryptedProtectedUserData != null ? (FEncryptedProtectedUserData.Length) : (0)) > 0 || (FUnprotectedUserData != null ? (FUnprotectedUserData.Length) : (0)) > 0) {
					Fld = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(true)));
					Fld.TagId = 48;
					// [0] must precede [1], since ProcessDataInfo looks for them in that order.
					if ((FUnprotectedUserData != null ? (FUnprotectedUserData.Length) : (0)) > 0) {
						Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Fld.GetField(Fld.AddField(false)));
						Inner.TagId = 128;
						Inner.Content = SBUtils.__Global.CloneArray(FUnprotectedUserData);
					}
					if ((FEncryptedProtectedUserData != null ? (FEncryptedProtectedUserData.Length) : (0)) > 0) {
						Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Fld.GetField(Fld.AddField(false)));
						Inner.TagId = 129;
						Inner.Content = SBUtils.__Global.CloneArray(FEncryptedProtectedUserData);
					}
				}
				else {
					Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
					Inner.TagId = 5;
				}
			}
		}

		/// <summary>
		/// Writes SEQUENCE { OID, OCTET STRING } from the handler's OID and saved state, the form
		/// ProcessKeyInfo loads.
		/// </summary>
		protected internal void SaveKeyInfo(TElDSCustomKeyProtectionHandler Handler, SBASN1Tree.TElASN1ConstrainedTag Tag) {
			Tag.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag OID = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			OID.TagId = 6;
			OID.Content = Handler.GetOID();
			SBASN1Tree.TElASN1SimpleTag Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			Tag1.TagId = 4;
			Tag1.Content = Handler.Save();
		}

		/// <summary>
		/// Writes the auth info that ProcessAuthInfo reads; the inner structure is DER-encoded
		/// separately and stored as the OCTET STRING. The digest algorithm OID is recomputed from
		/// FAuthDigestAlgInt, overwriting FAuthDigestAlgOID. For basic authentication the current
		/// FAuthDigestValue is written, which is empty before the data has been streamed.
		/// </summary>
		protected internal void SaveAuthInfo(SBASN1Tree.TElASN1ConstrainedTag Tag) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			SBASN1Tree.TElASN1SimpleTag OID, Tag2, Tag1;
			SBASN1Tree.TElASN1ConstrainedTag Container, Inner;
			byte[] Temp = null;
			Tag.TagId = 48;
			OID = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			OID.TagId = 6;
			Tag2 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag.GetField(Tag.AddField(false)));
			Tag2.TagId = 4;
			if (FAuthInfoType == TSBDSDataAuthInfoType.aitNone) {
				OID.Content = (byte[])__Global.SB_OID_MIVAZO_AUTHINFO_NONE;
				Tag2.Content = SBUtils.__Global.EmptyArray();
			}
			else {
				int i;
				int Size;
				if (this_.AuthInfoType == TSBDSDataAuthInfoType.aitBasic) {
					OID.Content = (byte[])__Global.SB_OID_MIVAZO_AUTHINFO_BASIC;
					Container = new SBASN1Tree.TElASN1ConstrainedTag();
					try {
						Container.TagId = 48;
						Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
						FAuthDigestAlgOID = SBConstants.__Global.GetOIDByAlgorithm(FAuthDigestAlgInt);
						SBPKCS7Utils.__Global.SaveAlgorithmIdentifier(Inner, FAuthDigestAlgOID, FAuthDigestAlgParams, 0, true);
						Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
						Tag1.TagId = 4;
						Tag1.Content = FAuthDigestValue;
						Size = 0;
						Container.SaveToBuffer(ref Temp, 0, ref Size);
						SBUtils.__Global.SetLength(ref Temp, Size);
						Container.SaveToBuffer(ref Temp, 0, ref Size);
						SBUtils.__Global.SetLength(ref Temp, Size);
						Tag2.Content = SBUtils.__Global.CloneArray(Temp);
						SBUtils.__Global.ReleaseArray(ref Temp);
					}
					finally {
						object tmp = Container;
						SBUtils.__Global.FreeAndNil(ref tmp);
						Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
					}
				}
				else {
					if (this_.AuthInfoType == TSBDSDataAuthInfoType.aitExtended) {
						OID.Content = (byte[])__Global.SB_OID_MIVAZO_AUTHINFO_EXTENDED;
						Container = new SBASN1Tree.TElASN1ConstrainedTag();
						try {
							Container.TagId = 48;
							Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
							FAuthDigestAlgOID = SBConstants.__Global.GetOIDByAlgorithm(FAuthDigestAlgInt);
							SBPKCS7Utils.__Global.SaveAlgorithmIdentifier(Inner, FAuthDigestAlgOID, FAuthDigestAlgParams, 0, true);
							Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
							SBASN1Tree.__Global.ASN1WriteInteger64(Tag1, FAuthBlockSize);
							Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
							SBASN1Tree.__Global.ASN1WriteInteger(Tag1, FAuthHashSize);
							Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
							if (FAuthDigestLocation == TSBDSDigestLocation.dlLocal) {
								i = __Global.SB_DIGEST_LOCATION_LOCAL;
							}
							else {
								if (FAuthDigestLocation == TSBDSDigestLocation.dlAppended) {
									i = __Global.SB_DIGEST_LOCATION_APPENDED_TO_DATA;
								}
								else {
									if (FAuthDigestLocation == TSBDSDigestLocation.dlEmbedded) {
										i = __Global.SB_DIGEST_LOCATION_EMBEDDED_TO_DATA;
									}
									else {
										throw new EElAuthInfoError("Internal error");
									}
								}
							}
							// ASN1WriteInteger writes an INTEGER, and retagging it as 10 turns it
							// into the ENUMERATED the loader expects.
							SBASN1Tree.__Global.ASN1WriteInteger(Tag1, i);
							Tag1.TagId = 10;
							if (FAuthDigestLocation == TSBDSDigestLocation.dlLocal) {
								Inner = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
								Inner.TagId = 48;
								int stop = FAuthDigests.Count - 1;
								for (i = 0; i <= stop; i++) {
									Tag1 = SBASN1Tree.TElASN1CustomTag.op_Implicit(Inner.GetField(Inner.AddField(false)));
									Tag1.TagId = 4;
									Tag1.Content = (FAuthDigests[i] as TElDSDataBlockHash).Hash;
								}
							}
							Size = 0;
							Container.SaveToBuffer(ref Temp, 0, ref Size);
							SBUtils.__Global.SetLength(ref Temp, Size);
							Container.SaveToBuffer(ref Temp, 0, ref Size);
							SBUtils.__Global.SetLength(ref Temp, Size);
							Tag2.Content = SBUtils.__Global.CloneArray(Temp);
							SBUtils.__Global.ReleaseArray(ref Temp);
						}
						finally {
							object tmp = Container;
							SBUtils.__Global.FreeAndNil(ref tmp);
							Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
						}
					}
				}
			}
		}

		protected internal int AddKeyProtectionHandler(TElDSCustomKeyProtectionHandler Value) {
			return FKeyProtectionHandlers.Add(Value);
		}

		/// <summary>
		/// The as cast yields null for an entry that is not a key protection handler.
		/// </summary>
		protected internal TElDSCustomKeyProtectionHandler GetKeyProtectionHandler(int Index) {
			return FKeyProtectionHandlers[Index] as TElDSCustomKeyProtectionHandler;
		}

		protected internal int GetKeyProtectionHandlerCount() {
			return FKeyProtectionHandlers.Count;
		}

		/// <summary>
		/// Frees each handler before emptying the list, since the list owns them.
		/// </summary>
		protected internal void ClearKeyProtectionHandlers() {
			int i;
			int stop = FKeyProtectionHandlers.Count - 1;
			for (i = 0; i <= stop; i++) {
				(FKeyProtectionHandlers[i] as TElDSCustomKeyProtectionHandler).Free();
			}
			FKeyProtectionHandlers.Clear();
		}

		/// <summary>
		/// Fills FDecryptedProtectedUserData from the stored form. For algorithm 28682 the stored
		/// bytes are copied unchanged. Otherwise, only when CanDecrypt finds a handler with its
		/// key, the data key and IV are recovered and a separate key and IV derived from them. The
		/// bytes are then decrypted with PKCS#5 padding and checked against their CRC32. If no
		/// handler can supply a key, the decrypted field keeps its previous value.
		/// </summary>
		protected internal void TryDecryptProtectedUserData() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] Key = null;
			byte[] IV = null;
			byte[] MACKey = null;
			SBSymmetricCrypto.TElSymmetricCryptoFactory Crypto;
			SBSymmetricCrypto.TElSymmetricCrypto Engine;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMat;
			byte[] K = null, IV1 = null;
			byte[] Temp = null;
			int TempLen;
			if ((FEncryptedProtectedUserData != null ? (FEncryptedProtectedUserData.Length) : (0)) > 0) {
				if (this_.DataEncryptionAlgorithm != 28682) {
					if (CanDecrypt()) {
						this_.PrepareDecryption(ref Key, ref IV, ref MACKey);
						this_.GenerateProtectedUserDataParams(Key, IV, ref K, ref IV1);
						try {
							Crypto = new SBSymmetricCrypto.TElSymmetricCryptoFactory();
							try {
								Engine = Crypto.CreateInstance(this_.DataEncryptionAlgorithm, TSBSymmetricCryptoMode.cmDefault);
							}
							finally {
								object tmp = Crypto;
								SBUtils.__Global.FreeAndNil(ref tmp);
								Crypto = (SBSymmetricCrypto.TElSymmetricCryptoFactory)tmp;
							}
							try {
								KeyMat = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
								try {
									Engine.Padding = TSBSymmetricCipherPadding.cpPKCS5;
									KeyMat.Key = K;
									KeyMat.IV = IV1;
									// The output buffer gets 32 bytes beyond the ciphertext
									// length; TempLen comes back as the actual plaintext length
									// used below.
									TempLen = (FEncryptedProtectedUserData != null ? (FEncryptedProtectedUserData.Length) : (0)) + 32;
									SBUtils.__Global.SetLength(ref Temp, TempLen);
									Engine.KeyMaterial = KeyMat;
									Engine.Decrypt(FEncryptedProtectedUserData, 0, (FEncryptedProtectedUserData != null ? (FEncryptedProtectedUserData.Length) : (0)), ref Temp, 0, ref TempLen);
									try {
										// A checksum failure leaves the decrypted data empty
										// unless DefaultExceptionHandler asks for a rethrow.
										FDecryptedProtectedUserData = this_.CheckAndTrimChecksumFromProtUserData(SBUtils.__Global.CloneArray(Temp, 0, TempLen));
									}
									catch (System.Exception Ex) {
										if (SBUtils.__Global.DefaultExceptionHandler(Ex)) {
											throw;
										}
										SBUtils.__Global.SetLength(ref FDecryptedProtectedUserData, 0);
									}
									SBUtils.__Global.ReleaseArray(ref Temp);
								}
								finally {
									object tmp = KeyMat;
									SBUtils.__Global.FreeAndNil(ref tmp);
									KeyMat = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmp;
								}
							}
							finally {
								object tmp = Engine;
								SBUtils.__Global.FreeAndNil(ref tmp);
								Engine = (SBSymmetricCrypto.TElSymmetricCrypto)tmp;
							}
						}
						finally {
							SBUtils.__Global.ReleaseArray(ref Key);
							SBUtils.__Global.ReleaseArray(ref IV);
							SBUtils.__Global.ReleaseArray(ref MACKey);
							SBUtils.__Global.ReleaseArray(ref K);
							SBUtils.__Global.ReleaseArray(ref IV1);
						}
					}
				}
				else {
					FDecryptedProtectedUserData = SBUtils.__Global.CloneArray(FEncryptedProtectedUserData);
				}
			}
			else {
				SBUtils.__Global.SetLength(ref FDecryptedProtectedUserData, 0);
			}
		}

		/// <summary>
		/// Produces FEncryptedProtectedUserData from the plaintext with a key and IV derived from
		/// the write's Key and IV: CRC32 appended, then encryption with PKCS#5 padding. The result
		/// is empty without plaintext and a plain copy for algorithm 28682. WriteObject calls it
		/// before Save so SaveDataInfo writes the new ciphertext.
		/// </summary>
		protected internal void EncryptProtectedUserData(byte[] Key, byte[] IV) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			SBSymmetricCrypto.TElSymmetricCryptoFactory Crypto;
			SBSymmetricCrypto.TElSymmetricCrypto Engine;
			SBSymmetricCrypto.TElSymmetricKeyMaterial KeyMat;
			byte[] K = null, IV1 = null;
			byte[] Temp = null;
			byte[] Temp1 = SBUtils.__Global.EmptyArray();
			if ((FDecryptedProtectedUserData != null ? (FDecryptedProtectedUserData.Length) : (0)) > 0) {
				if (this_.DataEncryptionAlgorithm != 28682) {
					int TempLen;
					this_.GenerateProtectedUserDataParams(Key, IV, ref K, ref IV1);
					try {
						Crypto = new SBSymmetricCrypto.TElSymmetricCryptoFactory();
						try {
							Engine = Crypto.CreateInstance(this_.DataEncryptionAlgorithm, TSBSymmetricCryptoMode.cmDefault);
						}
						finally {
							object tmp = Crypto;
							SBUtils.__Global.FreeAndNil(ref tmp);
							Crypto = (SBSymmetricCrypto.TElSymmetricCryptoFactory)tmp;
						}
						try {
							KeyMat = new SBSymmetricCrypto.TElSymmetricKeyMaterial();
							try {
								Engine.Padding = TSBSymmetricCipherPadding.cpPKCS5;
								KeyMat.Key = K;
								KeyMat.IV = IV1;
								Temp1 = this_.AddChecksumToProtUserData(FDecryptedProtectedUserData);
								// 64 bytes beyond the input cover the padding; TempLen comes back
								// as the actual ciphertext length.
								TempLen = (Temp1 != null ? (Temp1.Length) : (0)) + 64;
								SBUtils.__Global.SetLength(ref Temp, TempLen);
								Engine.KeyMaterial = KeyMat;
								Engine.Encrypt(Temp1, 0, (Temp1 != null ? (Temp1.Length) : (0)), ref Temp, 0, ref TempLen);
								FEncryptedProtectedUserData = SBUtils.__Global.CloneArray(Temp, 0, TempLen);
								SBUtils.__Global.ReleaseArray(ref Temp);
							}
							finally {
								object tmp = KeyMat;
								SBUtils.__Global.FreeAndNil(ref tmp);
								KeyMat = (SBSymmetricCrypto.TElSymmetricKeyMaterial)tmp;
							}
						}
						finally {
							object tmp = Engine;
							SBUtils.__Global.FreeAndNil(ref tmp);
							Engine = (SBSymmetricCrypto.TElSymmetricCrypto)tmp;
						}
					}
					finally {
						SBUtils.__Global.ReleaseArray(ref K);
						SBUtils.__Global.ReleaseArray(ref IV1);
					}
				}
				else {
					FEncryptedProtectedUserData = SBUtils.__Global.CloneArray(FDecryptedProtectedUserData);
				}
			}
			else {
				SBUtils.__Global.SetLength(ref FEncryptedProtectedUserData, 0);
			}
		}

		/// <summary>
		/// Derives the user data key and IV from the base key and IV with PerformDerivation, hash
		/// algorithm 28932 and the labels "key" and "iv"; each result is as long as its base value,
		/// so an empty base IV gives an empty derived IV.
		/// </summary>
		protected internal void GenerateProtectedUserDataParams(byte[] BaseKey, byte[] BaseIV, ref byte[] Key, ref byte[] IV) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			Key = this_.PerformDerivation(28932, BaseKey, SBUtils.__Global.BytesOfString("key"), (BaseKey != null) ? (BaseKey.Length) : (0));
			IV = this_.PerformDerivation(28932, BaseIV, SBUtils.__Global.BytesOfString("iv"), (BaseIV != null) ? (BaseIV.Length) : (0));
		}

		/// <summary>Checks and removes the 4 trailing CRC32 bytes AddChecksumToProtUserData added.</summary>
		protected internal byte[] CheckAndTrimChecksumFromProtUserData(byte[] Value) {
			int L = ((Value != null) ? (Value.Length) : (0)) - 4;
			// The CRC32 here takes no extra argument, unlike the key checksum, matching
			// AddChecksumToProtUserData; values under 4 bytes fail.
			if (L < 0 || !SBUtils.__Global.CompareContent(SBUtils.__Global.CloneArray(Value, L, 4), SBUtils.__Global.GetBytes32(SBCRC.__Global.CRC32(Value, 0, L)))) {
				throw new EElDataStorageSecurityHandlerError("Bad user data checksum");
			}
			return SBUtils.__Global.CloneArray(Value, 0, L);
		}

		/// <summary>
		/// Appends the 4-byte CRC32 of the value; CheckAndTrimChecksumFromProtUserData verifies and
		/// removes it.
		/// </summary>
		protected internal byte[] AddChecksumToProtUserData(byte[] Value) {
			byte[] CRC = SBUtils.__Global.GetBytes32(SBCRC.__Global.CRC32(Value, 0, (Value != null) ? (Value.Length) : (0)));
			byte[] Result = SBUtils.__Global.SBConcatArrays(Value, CRC);
			SBUtils.__Global.ReleaseArray(ref CRC);
			return Result;
		}

		/// <summary>
		/// Attached by PrepareWriteStream for basic authentication: keeps a copy of the encrypting
		/// stream's hash as the object digest, or clears the digest if the sender is anything else.
		/// </summary>
		protected internal void HandleEncStreamHashResultAvailable(object Sender) {
			if (Sender is SBEncStream.TElChunkedEncryptingStream) {
				FAuthDigestValue = SBUtils.__Global.CloneArray((Sender as SBEncStream.TElChunkedEncryptingStream).HashResult);
			}
			else {
				SBUtils.__Global.SetLength(ref FAuthDigestValue, 0);
			}
		}

		/// <summary>
		/// Builds the SEQUENCE of trailer properties: a data hash record only for basic
		/// authentication with a known digest, and always a metadata hash record over
		/// FSerializedMetadata. Both use FAuthDigestAlgInt, the same algorithm InternalLoadTrailer
		/// requires for the data hash.
		/// </summary>
		protected internal byte[] SaveUnsignedTrailerContent() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			int Size = 0;
			SBASN1Tree.TElASN1ConstrainedTag Container = new SBASN1Tree.TElASN1ConstrainedTag();
			byte[] result = default(byte[]);
			try {
				Container.TagId = 48;
				if (this_.AuthInfoType == TSBDSDataAuthInfoType.aitBasic && (FAuthDigestValue != null ? (FAuthDigestValue.Length) : (0)) > 0) {
					this_.StoreTrailerPropertyHash(Container, (byte[])__Global.SB_OID_MIVAZO_TRAILER_PROPERTY_DATA_HASH, this_.EncodeDigestAlgIdAndValue(FAuthDigestAlgInt, FAuthDigestValue, ref Size));
				}
				this_.StoreTrailerPropertyHash(Container, (byte[])__Global.SB_OID_MIVAZO_TRAILER_PROPERTY_METADATA_HASH, this_.EncodeDigestAlgIdAndValue(FAuthDigestAlgInt, this_.CalculateMetadataHash(FAuthDigestAlgInt), ref Size));
				// Size served as scratch for EncodeDigestAlgIdAndValue and must start at 0 for the
				// sizing pass.
				Size = 0;
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
			return result;
		}

		/// <summary>
		/// Hashes the serialized metadata with Alg; an empty FSerializedMetadata gives the hash of
		/// no data.
		/// </summary>
		protected internal byte[] CalculateMetadataHash(int Alg) {
			SBHashFunction.TElHashFunction Hash = new SBHashFunction.TElHashFunction(Alg);
			try {
				Hash.Update(FSerializedMetadata, 0, (FSerializedMetadata != null) ? (FSerializedMetadata.Length) : (0));
				return Hash.Finish();
			}
			finally {
				Hash.Free();
			}
		}

		/// <summary>
		/// Signs the property content with the signing certificates and returns the signed blob
		/// that InternalSaveTrailer stores. OnSigningPrepared receives the configured signer and
		/// can change it before the two-pass Sign, which sizes the output and then fills it.
		/// </summary>
		protected internal byte[] SignContent(byte[] Data) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			SBMessages.TElMessageSigner Signer = new SBMessages.TElMessageSigner();
			int Size;
			byte[] result = default(byte[]);
			try {
				Signer.HashAlgorithm = FSignatureHashAlgorithm;
				Signer.SigningTime = SBUtils.__Global.UTCNow();
				Signer.CertStorage = FSigningCertificates;
				Signer.IncludeCertificates = true;
				Signer.SigningOptions = 49;
				if (FOnSigningPrepared != null) {
					FOnSigningPrepared(this, Signer);
				}
				Size = 0;
				Signer.Sign(Data, 0, (Data != null) ? (Data.Length) : (0), result, 0, ref Size, false);
				SBUtils.__Global.SetLength(ref result, Size);
				Signer.Sign(Data, 0, (Data != null) ? (Data.Length) : (0), result, 0, ref Size, false);
				SBUtils.__Global.SetLength(ref result, Size);
			}
			finally {
				object tmp = Signer;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Signer = (SBMessages.TElMessageSigner)tmp;
			}
			return result;
		}

		/// <summary>
		/// Re-encodes the signed-data tag, verifies it against SigningCertificates and returns the
		/// signed content. The outcome is recorded in FSignatureFound and
		/// FSignatureVerificationResult and reported through OnSignatureFound; any non-zero result
		/// throws with the code in the message.
		/// </summary>
		protected internal byte[] VerifyAndExtractContent(SBASN1Tree.TElASN1ConstrainedTag Tag) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] SignedData = null;
			int Size;
			int SignatureVerificationResult = -1;
			Size = 0;
			Tag.SaveToBuffer(ref SignedData, 0, ref Size);
			SBUtils.__Global.SetLength(ref SignedData, Size);
			Tag.SaveToBuffer(ref SignedData, 0, ref Size);
			SBUtils.__Global.SetLength(ref SignedData, Size);
			FSignatureVerifier.CertStorage = this_.SigningCertificates;
			byte[] result = default(byte[]);
			for (; ; ) {
				Size = 0;
				FSignatureVerifier.Verify(SignedData, 0, (SignedData != null) ? (SignedData.Length) : (0), result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				SignatureVerificationResult = FSignatureVerifier.Verify(SignedData, 0, (SignedData != null) ? (SignedData.Length) : (0), result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				bool stop = false;
				FSignatureFound = true;
				this.FSignatureVerificationResult = SignatureVerificationResult;
				if (FOnSignatureFound != null) {
					FOnSignatureFound(this, (SignatureVerificationResult == 0), SignatureVerificationResult, FSignatureVerifier, ref stop);
				}
				// Verification repeats only when it failed and the handler set stop to true; the
				// handler gets the verifier, so it can change it before the next pass. Success, or
				// stop left false, ends the loop.
				if ((SignatureVerificationResult == 0) || (!stop)) {
					break;
				}
			}
			this.FSignatureVerificationResult = SignatureVerificationResult;
			if (SignatureVerificationResult != 0) {
				throw new EElDataStorageSecurityHandlerError(String.Format("Signature validation failed ({0})", new object[]{SignatureVerificationResult}));
			}
			return result;
		}

		protected internal void SetEncryptionCertificates(SBCustomCertStorage.TElCustomCertStorage Value) {
			FEncryptionCertificates = Value;
		}

		protected internal void SetSigningCertificates(SBCustomCertStorage.TElCustomCertStorage Value) {
			FSigningCertificates = Value;
		}

		/// <summary>
		/// Reading the single-key view on an empty list adds an empty entry, which then counts
		/// toward FGenericEncryptionKeys.Count in PrepareEncryption and PrepareKeyEncryption.
		/// </summary>
		protected internal byte[] GetGenericEncryptionKey() {
			if (FGenericEncryptionKeys.Count == 0) {
				FGenericEncryptionKeys.Add(SBUtils.__Global.EmptyArray());
			}
			return FGenericEncryptionKeys[0];
		}

		/// <summary>
		/// Sets the first generic key, adding an entry first if the list is empty.
		/// </summary>
		protected internal void SetGenericEncryptionKey(byte[] Value) {
			if (FGenericEncryptionKeys.Count == 0) {
				FGenericEncryptionKeys.Add(SBUtils.__Global.EmptyArray());
			}
			FGenericEncryptionKeys[0] = Value;
		}

		protected internal bool GetGenericEncryptionKeyUsed() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			int i;
			bool result = false;
			int stop = FKeyProtectionHandlers.Count - 1;
			for (i = 0; i <= stop; i++) {
				if (this_[i] is TElDSEncryptedDataKeyProtectionHandler) {
					result = true;
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Replacing the handler releases the old one and leaves the new one unowned, so a handler
		/// assigned here is not freed by this object.
		/// </summary>
		protected internal void SetEncodingHandler(TElCustomDataStorageEncodingHandler Value) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			if (Value != FEncodingHandler) {
				this_.ReleaseEncodingHandler();
			}
			FEncodingHandler = Value;
		}

		/// <summary>
		/// Returns the plaintext user data, decrypting it on first access if only the stored form
		/// is present; with neither, the result is null.
		/// </summary>
		protected internal byte[] GetProtectedUserData() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			byte[] result = default(byte[]);
			if ((FDecryptedProtectedUserData != null ? (FDecryptedProtectedUserData.Length) : (0)) > 0) {
				result = FDecryptedProtectedUserData;
			}
			else {
				if ((FEncryptedProtectedUserData != null ? (FEncryptedProtectedUserData.Length) : (0)) > 0) {
					this_.TryDecryptProtectedUserData();
					result = FDecryptedProtectedUserData;
				}
			}
			return result;
		}

		/// <summary>
		/// Keeps a copy of the plaintext and drops the stored form; the next WriteObject encrypts
		/// it under that write's key.
		/// </summary>
		protected internal void SetProtectedUserData(byte[] Value) {
			SBUtils.__Global.SetLength(ref FEncryptedProtectedUserData, 0);
			FDecryptedProtectedUserData = SBUtils.__Global.CloneArray(Value);
		}

		/// <summary>
		/// Indexes the certificate IDs of all enveloped-data handlers as one flat list. Example:
		/// handlers holding 2 and 3 IDs cover indexes 0-1 and 2-4, so Index 3 returns the second
		/// handler's entry 1. An index out of range returns null.
		/// </summary>
		protected internal SBPKCS7Utils.TElPKCS7Issuer GetCertID(int Index) {
			TElDefaultDataStorageSecurityHandler this_ = this;
			int i, j, n;
			TElDSEnvelopedDataKeyProtectionHandler Handler;
			SBPKCS7Utils.TElPKCS7Issuer result = null;
			n = 0;
			int stop = FKeyProtectionHandlers.Count - 1;
			for (i = 0; i <= stop; i++) {
				if (this_[i] is TElDSEnvelopedDataKeyProtectionHandler) {
					Handler = this_[i] as TElDSEnvelopedDataKeyProtectionHandler;
					int stop1 = Handler.CertIDCount - 1;
					for (j = 0; j <= stop1; j++) {
						if (n == Index) {
							result = Handler[j];
							break;
						}
						n++;
					}
					if (result != null) {
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Total certificate IDs across enveloped-data handlers, matching GetCertID's flat
		/// indexing.
		/// </summary>
		protected internal int GetCertIDCount() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			int i;
			int result = 0;
			int stop = FKeyProtectionHandlers.Count - 1;
			for (i = 0; i <= stop; i++) {
				if (this_[i] is TElDSEnvelopedDataKeyProtectionHandler) {
					result = result + (this_[i] as TElDSEnvelopedDataKeyProtectionHandler).CertIDCount;
				}
			}
			return result;
		}

		/// <summary>
		/// Defaults: block size 1024, hash size 16, MAC key length 16, version 1, no
		/// authentication, local digest location. The key encryption algorithm starts at 32767 and
		/// must be set before certificates or generic keys can protect the key. FCachedMACKey stays
		/// null until first assigned.
		/// </summary>
		public TElDefaultDataStorageSecurityHandler() {
			FDataEncryptionAlgorithmInt = 28677;
			FKeyEncryptionAlgorithm = 32767;
			FKeyProtectionHandlers = new System.Collections.ArrayList();
			FDataProps = new SBRDN.TElRelativeDistinguishedName();
			FDataSize = 0;
			FDataProps.Clear();
			FAuthInfoType = TSBDSDataAuthInfoType.aitNone;
			FAuthDigestLocation = TSBDSDigestLocation.dlLocal;
			FAuthDigestAlgInt = 28932;
			FAuthBlockSize = 1024;
			FAuthHashSize = 16;
			FAuthKeyLen = 16;
			FAuthDigests = new System.Collections.ArrayList();
			FCacheEncryptionKey = false;
			FCachedEncryptionKey = SBUtils.__Global.EmptyArray();
			FCachedIV = SBUtils.__Global.EmptyArray();
			FGenericEncryptionKeys = new SBUtils.TElByteArrayList();
			FVersion = 1;
			FEncodingHandler = null;
			FReleaseEncodingHandler = false;
			FEncryptedProtectedUserData = SBUtils.__Global.EmptyArray();
			FDecryptedProtectedUserData = SBUtils.__Global.EmptyArray();
			FUnprotectedUserData = SBUtils.__Global.EmptyArray();
			FSerializedMetadata = SBUtils.__Global.EmptyArray();
			FSignatureHashAlgorithm = 28932;
			FExtraTrailerSpace = 0;
			FSignatureFound = false;
			FSignatureVerifier = new SBMessages.TElMessageVerifier();
			FSignatureVerificationResult = -1;
			FObjectIntegrityRecordAvailable = false;
			FMetadataIntegrityRecordAvailable = false;
			FCurrDecStream = null;
		}

		/// <summary>
		/// Reset runs first so each protection handler and block digest is freed before the lists
		/// themselves.
		/// </summary>
		public override void Destroy() {
			Reset();
			object tmp = FAuthDigests;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FAuthDigests = (System.Collections.ArrayList)tmp;
			tmp = FKeyProtectionHandlers;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FKeyProtectionHandlers = (System.Collections.ArrayList)tmp;
			tmp = FGenericEncryptionKeys;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FGenericEncryptionKeys = (SBUtils.TElByteArrayList)tmp;
			tmp = FDataProps;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FDataProps = (SBRDN.TElRelativeDistinguishedName)tmp;
			tmp = FSignatureVerifier;
			SBUtils.__Global.FreeAndNil(ref tmp);
			FSignatureVerifier = (SBMessages.TElMessageVerifier)tmp;
			SBUtils.__Global.ReleaseArray(ref FCachedEncryptionKey);
			SBUtils.__Global.ReleaseArray(ref FCachedIV);
			SBUtils.__Global.ReleaseArray(ref FEncryptedProtectedUserData);
			SBUtils.__Global.ReleaseArray(ref FDecryptedProtectedUserData);
			SBUtils.__Global.ReleaseArray(ref FUnprotectedUserData);
			SBUtils.__Global.ReleaseArray(ref FSerializedMetadata);
			base.Destroy();
		}
		/// <summary>
		/// Encryption is reported possible without any check; missing key material surfaces in
		/// PrepareEncryption.
		/// </summary>
		public override bool CanEncrypt() {
			return true;
		}

		/// <summary>
		/// True for algorithm 28682. Otherwise each loaded handler gets the current certificates or
		/// generic keys, as in PrepareDecryption, and the first that reports its key available
		/// decides. Unlike PrepareDecryption, exceptions from KeyAvailable are not caught here.
		/// </summary>
		public override bool CanDecrypt() {
			TElDefaultDataStorageSecurityHandler tmpSelf = this;
			int i;
			bool result;
			if (FDataEncryptionAlgorithmInt == 28682) {
				result = true;
			}
			else {
				result = false;
				int stop = tmpSelf.KeyProtectionHandlerCount - 1;
				for (i = 0; i <= stop; i++) {
					if (tmpSelf[i] is TElDSEnvelopedDataKeyProtectionHandler) {
						(tmpSelf[i] as TElDSEnvelopedDataKeyProtectionHandler).CertStorage = FEncryptionCertificates;
					}
					else {
						if (tmpSelf[i] is TElDSEncryptedDataKeyProtectionHandler) {
							(tmpSelf[i] as TElDSEncryptedDataKeyProtectionHandler).GenericKeys.Clear();
							int stop1 = FGenericEncryptionKeys.Count - 1;
							int j;
							for (j = 0; j <= stop1; j++) {
								(tmpSelf[i] as TElDSEncryptedDataKeyProtectionHandler).GenericKeys.Add(FGenericEncryptionKeys[j]);
							}
						}
					}
					if (tmpSelf[i].KeyAvailable()) {
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Clears each handler's cache and the cached key, IV and MAC key, so the next write
		/// generates new key material.
		/// </summary>
		public override void ClearCache() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			int i;
			int stop = this_.KeyProtectionHandlerCount - 1;
			for (i = 0; i <= stop; i++) {
				this_[i].ClearCache();
			}
			FCachedEncryptionKey = SBUtils.__Global.EmptyArray();
			FCachedIV = SBUtils.__Global.EmptyArray();
			FCachedMACKey = SBUtils.__Global.EmptyArray();
		}

		public override string GetDescription() {
			return "Default data storage security handler (MivaZo Corp.)";
		}

		public override byte[] GetOID() {
			return (byte[])__Global.SB_OID_MIVAZO_SECINFO_DEFAULT;
		}

		/// <summary>
		/// Returns to a blank state: handlers and block digests are freed, and generic keys and
		/// properties cleared. Some defaults differ from the constructor: AuthBlockSize and
		/// AuthHashSize become 0 and SignatureHashAlgorithm 28929. Extended authentication
		/// therefore needs block and hash sizes set again, since a zero block size makes
		/// PrepareWriteStream throw. Cached keys, user data, certificates and the data algorithm
		/// are untouched.
		/// </summary>
		public override void Reset() {
			TElDefaultDataStorageSecurityHandler this_ = this;
			base.Reset();
			int i;
			int stop = FAuthDigests.Count - 1;
			for (i = 0; i <= stop; i++) {
				(FAuthDigests[i] as TElDSDataBlockHash).Free();
			}
			FAuthDigests.Clear();
			stop = FKeyProtectionHandlers.Count - 1;
			for (i = 0; i <= stop; i++) {
				(FKeyProtectionHandlers[i] as TElDSCustomKeyProtectionHandler).Free();
			}
			FKeyProtectionHandlers.Clear();
			FGenericEncryptionKeys.Clear();
			FDataProps.Clear();
			FDataSize = 0;
			FAuthInfoType = TSBDSDataAuthInfoType.aitNone;
			FAuthDigestLocation = TSBDSDigestLocation.dlLocal;
			FAuthDigestAlgInt = 28932;
			FAuthBlockSize = 0;
			FAuthHashSize = 0;
			FVersion = 1;
			FSerializedMetadata = SBUtils.__Global.EmptyArray();
			this_.ReleaseEncodingHandler();
			FKeyEncryptionAlgorithm = 32767;
			FSignatureHashAlgorithm = 28929;
			FSignatureFound = false;
			FSignatureVerificationResult = -1;
			FObjectIntegrityRecordAvailable = false;
			FMetadataIntegrityRecordAvailable = false;
			FCurrDecStream = null;
		}

		[System.Runtime.CompilerServices.IndexerName("KeyProtectionHandlers")]
		protected internal TElDSCustomKeyProtectionHandler this[int Index] {
			get { return GetKeyProtectionHandler(Index); }
		}

		protected internal int KeyProtectionHandlerCount {
			get { return GetKeyProtectionHandlerCount(); }
		}

		public SBPKCS7Utils.TElPKCS7Issuer get_CertIDs(int Index) { return GetCertID(Index); }

		public int CertIDCount {
			get { return GetCertIDCount(); }
		}

		public long DataSize {
			get { return FDataSize; }
		}

		public byte[] GenericEncryptionKey {
			get { return GetGenericEncryptionKey(); }
			set { SetGenericEncryptionKey(value); }
		}

		public SBUtils.TElByteArrayList GenericEncryptionKeys {
			get { return FGenericEncryptionKeys; }
		}

		public bool GenericEncryptionKeyUsed {
			get { return GetGenericEncryptionKeyUsed(); }
		}

		public byte[] ProtectedUserData {
			get { return GetProtectedUserData(); }
			set { SetProtectedUserData(value); }
		}

		public byte[] UnprotectedUserData {
			get { return FUnprotectedUserData; }
			set { FUnprotectedUserData = value; }
		}

		public bool SignatureFound {
			get { return FSignatureFound; }
		}

		public SBMessages.TElMessageVerifier SignatureVerifier {
			get { return FSignatureVerifier; }
		}

		public int SignatureVerificationResult {
			get { return FSignatureVerificationResult; }
		}

		public bool ObjectIntegrityRecordAvailable {
			get { return FObjectIntegrityRecordAvailable; }
		}

		public bool MetadataIntegrityRecordAvailable {
			get { return FMetadataIntegrityRecordAvailable; }
		}

		[System.ComponentModel.DefaultValue(1024)]
		public long AuthBlockSize {
			get { return FAuthBlockSize; }
			set { FAuthBlockSize = value; }
		}
		public int AuthDigestAlgorithm {
			get { return FAuthDigestAlgInt; }
			set { FAuthDigestAlgInt = value; }
		}
		[System.ComponentModel.DefaultValue(TSBDSDigestLocation.dlLocal)]
		public TSBDSDigestLocation AuthDigestLocation {
			get { return FAuthDigestLocation; }
			set { FAuthDigestLocation = value; }
		}
		[System.ComponentModel.DefaultValue(16)]
		public int AuthHashSize {
			get { return FAuthHashSize; }
			set { FAuthHashSize = value; }
		}
		/// <summary>
		/// Setting extended authentication has no effect on writes while signing certificates are
		/// assigned, since PrepareSigning switches it to none.
		/// </summary>
		[System.ComponentModel.DefaultValue(TSBDSDataAuthInfoType.aitNone)]
		public TSBDSDataAuthInfoType AuthInfoType {
			get { return FAuthInfoType; }
			set { FAuthInfoType = value; }
		}
		[System.ComponentModel.DefaultValue(16)]
		public int AuthKeyLen {
			get { return FAuthKeyLen; }
			set { FAuthKeyLen = value; }
		}
		[System.ComponentModel.DefaultValue(false)]
		public bool CacheEncryptionKey {
			get { return FCacheEncryptionKey; }
			set { FCacheEncryptionKey = value; }
		}
		public int DataEncryptionAlgorithm {
			get { return FDataEncryptionAlgorithmInt; }
			set { FDataEncryptionAlgorithmInt = value; }
		}
		public TElCustomDataStorageEncodingHandler EncodingHandler {
			get { return FEncodingHandler; }
			set { SetEncodingHandler(value); }
		}
		public SBCustomCertStorage.TElCustomCertStorage EncryptionCertificates {
			get { return FEncryptionCertificates; }
			set { SetEncryptionCertificates(value); }
		}
		public int KeyEncryptionAlgorithm {
			get { return FKeyEncryptionAlgorithm; }
			set { FKeyEncryptionAlgorithm = value; }
		}
		public SBCustomCertStorage.TElCustomCertStorage SigningCertificates {
			get { return FSigningCertificates; }
			set { SetSigningCertificates(value); }
		}
		public int SignatureHashAlgorithm {
			get { return FSignatureHashAlgorithm; }
			set { FSignatureHashAlgorithm = value; }
		}
		public int ExtraTrailerSpace {
			get { return FExtraTrailerSpace; }
			set { FExtraTrailerSpace = value; }
		}
		public event TSBDataStorageSecHandlerSignatureFoundEvent OnSignatureFound {
			add { FOnSignatureFound = (TSBDataStorageSecHandlerSignatureFoundEvent)Delegate.Combine(FOnSignatureFound, value); }
			remove { FOnSignatureFound = (TSBDataStorageSecHandlerSignatureFoundEvent)Delegate.Remove(FOnSignatureFound, value); }
		}
		public event TSBDataStorageSecHandlerSigningPreparedEvent OnSigningPrepared {
			add { FOnSigningPrepared = (TSBDataStorageSecHandlerSigningPreparedEvent)Delegate.Combine(FOnSigningPrepared, value); }
			remove { FOnSigningPrepared = (TSBDataStorageSecHandlerSigningPreparedEvent)Delegate.Remove(FOnSigningPrepared, value); }
		}
		public class MetaClass : TElCustomDataStorageSecurityHandler.MetaClass {
			public MetaClass() {
			}

			internal static readonly TElDefaultDataStorageSecurityHandler.MetaClass fInstance;
			public static new TElDefaultDataStorageSecurityHandler.MetaClass Instance {
				get { return fInstance; }
			}
			public override Type ActualType {
				get { return typeof(TElDefaultDataStorageSecurityHandler); }
			}
			static MetaClass() {
				fInstance = new TElDefaultDataStorageSecurityHandler.MetaClass();
			}
			public override object @new() {
				return new TElDefaultDataStorageSecurityHandler();
			}
		}
		public override TElCustomDataStorageSecurityHandler.MetaClass GetMetaClass() { return TElDefaultDataStorageSecurityHandler.MetaClass.fInstance; }

		/// <summary>
		/// Parses SEQUENCE { AlgorithmIdentifier, OCTET STRING } into an algorithm OID and digest.
		/// Returns true only when the identifier parses, though HashValue may be filled even on
		/// false; both outputs are empty if the tag is not such a SEQUENCE.
		/// </summary>
		private bool DecodeDigestAlgIdAndValue(SBASN1Tree.TElASN1CustomTag Tag, ref byte[] AlgID, ref byte[] HashValue) {
			SBASN1Tree.TElASN1ConstrainedTag Seq;
			byte[] AlgParams = null;
			bool result = false;
			AlgID = SBUtils.__Global.EmptyArray();
			HashValue = SBUtils.__Global.EmptyArray();
			if (!Tag.CheckType(48, true)) {
				return result;
			}
			Seq = SBASN1Tree.TElASN1CustomTag.op_Implicit(Tag);
			if (Seq.Count == 2 && Seq.GetField(0).CheckType(48, true) && Seq.GetField(1).CheckType(4, false)) {
				result = SBPKCS7Utils.__Global.ProcessAlgorithmIdentifier(Seq.GetField(0), ref AlgID, ref AlgParams, false) == 0;
				HashValue = SBASN1Tree.TElASN1CustomTag.op_Implicit(Seq.GetField(1)).Content;
			}
			return result;
		}

		/// <summary>
		/// Adds SEQUENCE { OID, value } to Parent, with Value written as pre-encoded bytes under no
		/// new header.
		/// </summary>
		private void StoreTrailerPropertyHash(SBASN1Tree.TElASN1ConstrainedTag Parent, byte[] OID, byte[] Value) {
			SBASN1Tree.TElASN1ConstrainedTag Prop = SBASN1Tree.TElASN1CustomTag.op_Implicit(Parent.GetField(Parent.AddField(true)));
			Prop.TagId = 48;
			SBASN1Tree.TElASN1SimpleTag Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Prop.GetField(Prop.AddField(false)));
			Tag.TagId = 6;
			Tag.Content = OID;
			Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Prop.GetField(Prop.AddField(false)));
			Tag.WriteHeader = false;
			Tag.Content = Value;
		}

		/// <summary>
		/// Encodes SEQUENCE { AlgorithmIdentifier with empty parameters, OCTET STRING digest };
		/// Size returns the encoded length.
		/// </summary>
		private byte[] EncodeDigestAlgIdAndValue(int DigestAlg, byte[] HashValue, ref int Size) {
			SBASN1Tree.TElASN1ConstrainedTag Container = new SBASN1Tree.TElASN1ConstrainedTag();
			SBASN1Tree.TElASN1ConstrainedTag AlgTag;
			SBASN1Tree.TElASN1SimpleTag Tag;
			byte[] result = default(byte[]);
			try {
				Container.TagId = 48;
				AlgTag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(true)));
				AlgTag.TagId = 48;
				SBPKCS7Utils.__Global.SaveAlgorithmIdentifier(AlgTag, SBConstants.__Global.GetOIDByAlgorithm(DigestAlg), SBUtils.__Global.EmptyArray(), 0, true);
				Tag = SBASN1Tree.TElASN1CustomTag.op_Implicit(Container.GetField(Container.AddField(false)));
				Tag.TagId = 4;
				Tag.Content = SBUtils.__Global.CloneArray(HashValue);
				Size = 0;
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
				Container.SaveToBuffer(ref result, 0, ref Size);
				SBUtils.__Global.SetLength(ref result, Size);
			}
			finally {
				object tmp = Container;
				SBUtils.__Global.FreeAndNil(ref tmp);
				Container = (SBASN1Tree.TElASN1ConstrainedTag)tmp;
			}
			return result;
		}

		/// <summary>
		/// Expands Secret to Bytes bytes with HMAC over hash Alg: A starts as HMAC(Seed), each
		/// output chunk is HMAC(A then Seed), and A advances to HMAC(A). Example: a 20-byte digest
		/// and Bytes 32 give Count (32-1)/20+1 = 2, so 40 bytes are produced and cut to 32. Bytes 0
		/// gives Count 1 and an empty result, since -1 / DigestLen truncates to 0.
		/// </summary>
		private byte[] PerformDerivation(int Alg, byte[] Secret, byte[] Seed, int Bytes) {
			int Count, i;
			byte[] A, Chunk;
			SBHashFunction.TElHashFunction HMAC;
			SBHashFunction.TElHMACKeyMaterial KeyMat;
			int HMACAlg = SBConstants.__Global.GetHMACAlgorithmByHashAlgorithm(Alg);
			// A lookup result of 32767 means no HMAC algorithm exists for Alg.
			if (HMACAlg == 32767) {
				throw new EElDataStorageSecurityHandlerError("Unsupported HMAC algorithm");
			}
			int DigestLen = SBHashFunction.TElHashFunction.GetDigestSizeBits(Alg, null) >> 3;
			Count = (Bytes - 1) / DigestLen + 1;
			byte[] result = default(byte[]);
			SBUtils.__Global.SetLength(ref result, DigestLen * Count);
			KeyMat = new SBHashFunction.TElHMACKeyMaterial(null);
			KeyMat.Key = Secret;
			HMAC = new SBHashFunction.TElHashFunction(HMACAlg, KeyMat);
			HMAC.Update(Seed);
			A = HMAC.Finish();
			try {
				int stop = Count - 1;
				for (i = 0; i <= stop; i++) {
					HMAC.Reset();
					HMAC.Update(A);
					HMAC.Update(Seed);
					Chunk = HMAC.Finish();
					SBUtils.__Global.SBMove(Chunk, 0, result, i * DigestLen, DigestLen);
					SBUtils.__Global.ReleaseArray(ref Chunk);
					HMAC.Reset();
					HMAC.Update(A);
					A = HMAC.Finish();
				}
				object tmp = HMAC;
				SBUtils.__Global.FreeAndNil(ref tmp);
				HMAC = (SBHashFunction.TElHashFunction)tmp;
				tmp = KeyMat;
				SBUtils.__Global.FreeAndNil(ref tmp);
				KeyMat = (SBHashFunction.TElHMACKeyMaterial)tmp;
				// Trims the Count whole digests down to the requested length.
				SBUtils.__Global.SetLength(ref result, Bytes);
			}
			finally {
				SBUtils.__Global.ReleaseArray(ref A);
			}
			return result;
		}
	}
}
