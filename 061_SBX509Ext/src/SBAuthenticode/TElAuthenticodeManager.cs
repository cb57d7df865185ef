/*
 * Reads a Portable Executable image from a stream and checks its MZ and PE stamps. It then locates
 * the header checksum field and the certificate table entry, and parses any signature block into a
 * list: the first entry is the primary signature and the rest are nested ones. On open, one pass
 * over the file feeds three things: the PE checksum, a base checksum that leaves out the signature
 * data, and one hash for each distinct file digest algorithm the signatures use. Save then
 * rewrites the image in one of four ways: it copies it with a corrected checksum, appends a new
 * signature block after zero padding, replaces a block at the file end, or cuts that block off.
 * Open must come before AddSignature, Save or GetDigest, and the source stream must stay readable
 * until Close.
 */
using System;
using System.IO;
using System.Collections;
using SBUtils;
using SBRandom;
using SBConstants;
using SBStreams;
using SBX509;
using SBHashFunction;
using SBPKCS7Utils;
using SBCryptoProv;

namespace SBAuthenticode
{
	/// <summary>
	/// This component is used to manipulate Portable Executable signatures.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	[SBTypes.PopulateAsyncMethods(true)]
	public class TElAuthenticodeManager : SBUtils.TSBControlBase
	{
		/// <summary>
		/// The computed checksum.
		/// </summary>
		protected internal uint FActualChecksum;

		/// <summary>
		/// Checksum of the file content without the signature.
		/// </summary>
		protected internal TElAuthenticodeChecksum FBaseChecksum;

		/// <summary>
		/// Is used for reading from the stream.
		/// </summary>
		protected internal byte[] FBuffer;

		/// <summary>
		/// This value determines the Read/Write buffer size.
		/// Is initially 102400.
		/// </summary>
		protected internal int FBufferSize;

		/// <summary>
		/// Contains aligning data.
		/// </summary>
		protected internal byte[] FPadding;

		/// <summary>
		/// Additional offset for 64-bit (PE32+) images.
		/// </summary>
		protected internal uint FPEDelta64Bit;

		/// <summary>
		/// PE header offset.
		/// </summary>
		protected internal uint FPEHeaderOffset;

		/// <summary>
		/// Signature offset.
		/// </summary>
		protected internal uint FPESignatureOffset;

		/// <summary>
		/// Signature size.
		/// </summary>
		protected internal uint FPESignatureSize;

		/// <summary>
		/// Tells if the signatures cannot be safely modified.
		/// </summary>
		protected internal bool FReadOnly;

		/// <summary>
		/// The signature storage.
		/// </summary>
		protected internal ArrayList FSignatures;

		/// <summary>
		/// The specified checksum found in the opened code.
		/// </summary>
		protected internal uint FSpecifiedChecksum;

		/// <summary>
		/// Binary stream with EXE or DLL code.
		/// </summary>
		protected internal Stream FStream;

		/// <summary>
		/// Tells if the stream is owned by us.
		/// </summary>
		protected internal bool FStreamOwned;

		/// <summary>
		/// OnProgress event handler.
		/// </summary>
		protected internal SBUtils.TSBProgressEvent FOnProgress;

		/// <summary>
		/// Cached file digests, indexed by the TSBAuthenticodeDigestAlgorithm value. A null or
		/// empty slot means no digest for that algorithm has been computed since the last Clear.
		/// FinishHashes fills slots during Open, and GetDigest fills missing ones on demand.
		/// </summary>
		protected internal byte[][] FDigests = new byte[11][];

		/// <summary>
		/// Encodes all signatures as one block. Every signature after the first is saved on its
		/// own, and the list of those encodings is handed to the first one's Save, so index 0 is
		/// the outer signature. ParseAuthenticode takes nested signatures back out when reading. At
		/// least one signature is needed; Save only calls SaveSignedFile when the list is not
		/// empty.
		/// </summary>
		protected internal byte[] AssembleSignatures(Stream OriginalStream)
		{
			byte[] result;
			TElAuthenticodeSignature sgn;
			TElAuthenticodeSignature s;
			byte[] sd;
			int i;
			SBUtils.TElByteArrayList the_signs = null;
			sgn = FSignatures[0] as TElAuthenticodeSignature;
			try
			{
				// With a single signature, the_signs stays null and the primary is saved with no
				// nested data.
				if (FSignatures.Count > 1)
				{
					the_signs = new SBUtils.TElByteArrayList();
					for (i = 1; i < FSignatures.Count; i++)
					{
						s = FSignatures[i] as TElAuthenticodeSignature;
						sd = s.Save(null, false);
						the_signs.Add(sd);
						SBUtils.__Global.ReleaseArray(ref sd);
					}
				}
				result = sgn.Save(the_signs, true);
			}
			finally
			{
				// FreeAndNil takes its argument by ref as object, so the value goes through an
				// object local and is written back; the same pattern recurs below.
				object tempLR0 = (the_signs);
				SBUtils.__Global.FreeAndNil(ref tempLR0);
				the_signs = (SBUtils.TElByteArrayList)tempLR0;
			}
			return result;
		}

		/// <summary>
		/// Feeds one byte range into each accumulator given. A null checksum or a null hash entry
		/// is skipped, so a caller chooses which of the PE checksum, the base checksum and the file
		/// hashes see a region by passing null or an empty array.
		/// </summary>
		protected internal void CalcBuffer(byte[] Buffer, int Offset, int Size, TElAuthenticodeChecksum Checksum1, TElAuthenticodeChecksum Checksum2, SBHashFunction.TElHashFunction[] Hashes)
		{
			if (Checksum1 != null)
			{
				Checksum1.Update(Buffer,Offset,Size);
			}
			if (Checksum2 != null)
			{
				Checksum2.Update(Buffer,Offset,Size);
			}
			int hashCount = (Hashes != null) ? Hashes.Length : 0;
			for (int i = 0; i < hashCount; i++)
			{
				if (Hashes[i] != null)
				{
					Hashes[i].Update(Buffer, Offset, Size);
				}
			}
		}

		/// <summary>
		/// Feeds the whole buffer; a null buffer counts as zero length.
		/// </summary>
		protected internal void CalcBuffer(byte[] Buffer, TElAuthenticodeChecksum Checksum1, TElAuthenticodeChecksum Checksum2, SBHashFunction.TElHashFunction[] Hashes)
		{
			CalcBuffer(Buffer, 0, ((Buffer != null) ? ((System.Array)Buffer).Length : 0), Checksum1, Checksum2, Hashes);
		}

		/// <summary>
		/// Only for a file with no signature: works out the zero bytes needed to bring the file
		/// length up to a multiple of 16. SaveSignedFile writes these bytes before a newly appended
		/// block, and CalcStream adds them to the file hashes. For example, a 1000-byte file has
		/// 1000 &amp; 15 = 8, so it gets 8 padding bytes; a 1024-byte file needs none. For a signed
		/// file FPadding is left as Clear left it.
		/// </summary>
		protected internal void CalcPadding()
		{
			if (FPESignatureOffset == 0)
			{
				uint streamSize = (uint) SBStreams.__Global.StreamSize(FStream);
				if ((streamSize & 15) == 0)
				{
					SBUtils.__Global.SetLength(ref FPadding, 0);
				}
				else
				{
					SBUtils.__Global.SetLength(ref FPadding, (int) (16 - (streamSize & 15)));
					SBUtils.__Global.FillChar(FPadding,0,(byte)((FPadding != null) ? ((System.Array)FPadding).Length : 0),0);
				}
			}
		}

		/// <summary>
		/// Reads from the stream's current position up to the absolute offset ToPosition in
		/// FBuffer-sized chunks, passing each chunk to CalcBuffer. Nothing is read if the position
		/// is already at or past ToPosition. FBuffer must already be allocated. Progress is
		/// reported as the absolute position reached, against Total. For example, with the default
		/// 102400-byte buffer a 250000-byte region is read as 102400, 102400 and 45200 bytes.
		/// </summary>
		protected internal void CalcPart(Stream Stream, long ToPosition, long Total, TElAuthenticodeChecksum Checksum1, TElAuthenticodeChecksum Checksum2, SBHashFunction.TElHashFunction[] Hashes)
		{
			int len = (int)(ToPosition - SBStreams.__Global.StreamPosition(Stream));
			while (len > 0)
			{
				int portion = (int)SBUtils.__Global.Min(len,((FBuffer != null) ? ((System.Array)FBuffer).Length : 0));
				SBStreams.__Global.StreamRead(Stream, ref FBuffer, 0, portion);
				CalcBuffer(FBuffer,0,portion,Checksum1,Checksum2,Hashes);
				len = len - portion;
				DoProgress(ToPosition - len,Total);
			}
		}

		/// <summary>
		/// Runs the pass made on Open. It builds one hash object per distinct file digest algorithm
		/// among the loaded signatures and hashes the stream. It then stores the finished PE
		/// checksum in FActualChecksum and the finished hashes in FDigests. FBaseChecksum is also
		/// fed during this pass but is not finished here; SaveUnsignedFile finishes it later.
		/// </summary>
		protected internal void CalcStream(Stream Stream)
		{
			SBHashFunction.TElHashFunction[] hashes;
			int[] nums = new int[11];
			TElAuthenticodeChecksum checksum;
			int j;
			int count = 0;
			// With no signatures only the checksums are computed; GetDigest hashes later on
			// demand.
			if (FSignatures.Count == 0)
			{
				hashes = new SBHashFunction.TElHashFunction[0];
			}
			else
			{
				TSBAuthenticodeDigestAlgorithm v;
				for (v = TSBAuthenticodeDigestAlgorithm.acdUnknown; v <= TSBAuthenticodeDigestAlgorithm.acdSHA3_512; v++)
				{
					nums[((int) v)] = -1;
				}
				// nums maps an algorithm value to its slot in hashes, with -1 meaning unused, so
				// signatures sharing an algorithm share one hash. For example, signatures using
				// algorithms A, B, A give slot 0 to A and slot 1 to B, with count 2.
				for (int i = 0; i < FSignatures.Count; i++)
				{
					if (nums[((int) (FSignatures[i] as TElAuthenticodeSignature).FileDigestAlgorithm)] < 0)
					{
						nums[((int) (FSignatures[i] as TElAuthenticodeSignature).FileDigestAlgorithm)] = count;
						count++;
					}
				}
				hashes = new SBHashFunction.TElHashFunction[count];
			}
			checksum = new TElAuthenticodeChecksum();
			try
			{
				if (((hashes != null) ? ((System.Array)hashes).Length : 0) != 0)
				{
					TSBAuthenticodeDigestAlgorithm k;
					for (k = TSBAuthenticodeDigestAlgorithm.acdUnknown; k <= TSBAuthenticodeDigestAlgorithm.acdSHA3_512; k++)
					{
						if (nums[((int) k)] >= 0)
						{
							hashes[nums[((int) k)]] = new SBHashFunction.TElHashFunction(__Global.GetDigestAlgorithm(k), (SBCryptoProv.TElCustomCryptoProvider)null);
						}
					}
				}
				CalcStream(Stream, checksum, true, hashes);
				// The PE checksum is finished with the full stream length.
				FActualChecksum = checksum.Finish((uint) SBStreams.__Global.StreamSize(Stream));
				FinishHashes(hashes);
			}
			finally
			{
				// Hash objects and the temporary checksum are freed even when the pass fails or is
				// cancelled through OnProgress.
				int hashCount = (hashes != null) ? hashes.Length : 0;
				for (j = 0; j < hashCount; j++)
				{
					object tempLR1 = (hashes[j]);
					SBUtils.__Global.FreeAndNil(ref tempLR1);
					hashes[j] = (SBHashFunction.TElHashFunction)tempLR1;
				}
				object tempLR2 = (checksum);
				SBUtils.__Global.FreeAndNil(ref tempLR2);
				checksum = (TElAuthenticodeChecksum)tempLR2;
			}
		}

		/// <summary>
		/// Hashes the image in the region layout that the signed output reproduces. Every region
		/// except one goes to Checksum; the 4-byte checksum field at header+88 goes to nothing. The
		/// 8-byte certificate table entry and any existing signature block up to the end go to
		/// Checksum only. Everything else also goes to the base checksum, when CalcBaseChecksum is
		/// set, and to Hashes. FBuffer is allocated at FBufferSize for the pass and released
		/// afterwards.
		/// </summary>
		protected internal void CalcStream(Stream Stream, TElAuthenticodeChecksum Checksum, bool CalcBaseChecksum, SBHashFunction.TElHashFunction[] Hashes)
		{
			TElAuthenticodeChecksum baseChecksum;
			SBHashFunction.TElHashFunction[] noHashes;
			SBUtils.__Global.SetLength(ref FBuffer, FBufferSize);
			try
			{
				// Passing false keeps FBaseChecksum from being fed again when GetDigest makes an
				// extra pass, since it accumulates and only Clear resets it.
				if (CalcBaseChecksum)
				{
					baseChecksum = FBaseChecksum;
				}
				else
				{
					baseChecksum = null;
				}
				noHashes = new SBHashFunction.TElHashFunction[0];
				SBStreams.__Global.StreamRewind(Stream);
				long streamSize = SBStreams.__Global.StreamSize(Stream);
				DoProgress(0,streamSize);
				CalcPart(Stream,FPEHeaderOffset + 88,streamSize,Checksum,baseChecksum,Hashes);
				// Skips the stored checksum field, so neither checksums nor hashes depend on its
				// old value.
				SBStreams.__Global.StreamSkip(Stream,4);
				CalcPart(Stream,FPEHeaderOffset + FPEDelta64Bit + 152,streamSize,Checksum,baseChecksum,Hashes);
				// The certificate table entry reaches the PE checksum only, because saving
				// rewrites it with new values.
				CalcPart(Stream,FPEHeaderOffset + FPEDelta64Bit + 152 + 8,streamSize,Checksum,null,noHashes);
				// With no signature yet, the hashes also cover the zero padding that
				// SaveSignedFile inserts before the new block, so digests computed now match the
				// saved file.
				if (FPESignatureOffset == 0)
				{
					CalcPart(Stream,SBStreams.__Global.StreamSize(Stream),streamSize,Checksum,baseChecksum,Hashes);
					if (((FPadding != null) ? ((System.Array)FPadding).Length : 0) != 0)
					{
						CalcBuffer(FPadding,null,null,Hashes);
					}
				}
				else
				{
					// The existing signature block is kept out of the base checksum and the
					// hashes, but still counts in the PE checksum of the current file.
					CalcPart(Stream,FPESignatureOffset,streamSize,Checksum,baseChecksum,Hashes);
					CalcPart(Stream,SBStreams.__Global.StreamSize(Stream),streamSize,Checksum,null,noHashes);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref FBuffer);
			}
		}

		/// <summary>
		/// Throws unless a stream is set and a non-zero PE header offset has been read.
		/// </summary>
		protected internal void CheckLoaded()
		{
			if (FStream == null || FPEHeaderOffset == 0)
			{
				throw new EElAuthenticodeError(9224,"No PE file open");
			}
		}

		/// <summary>
		/// FReadOnly is true when the existing signature block does not end exactly at the file
		/// end, and also after Clear until a file is opened.
		/// </summary>
		protected internal void CheckReadOnly()
		{
			if (FReadOnly)
			{
				throw new EElAuthenticodeError(9225,"Authenticode block is not at the file end so, it's not safe to remove it");
			}
		}

		/// <summary>
		/// Resets to the not-loaded state. It frees signatures and cached digests and resets
		/// offsets and checksums. The stream is freed only if Open(string) created it; a caller's
		/// stream is just dropped.
		/// </summary>
		protected internal void Clear()
		{
			ClearSignatures();
			ClearDigests();
			FActualChecksum = 0;
			FBaseChecksum.Clear();
			SBUtils.__Global.ReleaseArray(ref FBuffer);
			SBUtils.__Global.ReleaseArray(ref FPadding);
			FPEDelta64Bit = 0;
			FPEHeaderOffset = 0;
			FPESignatureOffset = 0;
			FPESignatureSize = 0;
			FReadOnly = true;
			FSpecifiedChecksum = 0;
			if (FStreamOwned)
			{
				object tempLR3 = (FStream);
				SBUtils.__Global.FreeAndNil(ref tempLR3);
				FStream = (Stream)tempLR3;
			}
			else
			{
				FStream = null;
			}
		}

		/// <summary>
		/// Releases every cached digest, so the next GetDigest recomputes it.
		/// </summary>
		protected internal void ClearDigests()
		{
			TSBAuthenticodeDigestAlgorithm a;
			for (a = TSBAuthenticodeDigestAlgorithm.acdUnknown; a <= TSBAuthenticodeDigestAlgorithm.acdSHA3_512; a++)
			{
				SBUtils.__Global.ReleaseArray(ref FDigests[((int) a)]);
			}
		}

		/// <summary>
		/// Frees each signature and empties the list. Each entry is nulled before it is freed, so
		/// the list never holds a freed object.
		/// </summary>
		protected internal void ClearSignatures()
		{
			TElAuthenticodeSignature signature;
			for (int i = 0; i < FSignatures.Count; i++)
			{
				signature = (FSignatures[i] as TElAuthenticodeSignature);
				FSignatures[i] = null;
				object tempLR5 = (signature);
				SBUtils.__Global.FreeAndNil(ref tempLR5);
			}
			FSignatures.Clear();
		}

		/// <summary>
		/// Copies from FromStream's current position up to the absolute offset EndPosition in
		/// FBuffer-sized chunks. Each chunk feeds Checksum when it is not null, and progress is
		/// reported as the absolute position reached. The caller must allocate FBuffer.
		/// </summary>
		protected internal void CopyStreamPart(Stream FromStream, Stream ToStream, long EndPosition, long Total, TElAuthenticodeChecksum Checksum)
		{
			int len = (int)(EndPosition - SBStreams.__Global.StreamPosition(FromStream));
			while (len > 0)
			{
				int portion = (int)SBUtils.__Global.Min(len, ((FBuffer != null) ? ((System.Array)FBuffer).Length : 0));
				SBStreams.__Global.StreamRead(FromStream,ref FBuffer,0,portion);
				if (Checksum != null)
				{
					Checksum.Update(FBuffer,0,portion);
				}
				SBStreams.__Global.StreamWrite(ToStream,FBuffer,0,portion);
				len = len - portion;
				DoProgress(EndPosition - len,Total);
			}
		}

		/// <summary>
		/// Calls the OnProgress handler, if any, with Total and Current. When the handler sets the
		/// cancel flag, EElAuthenticodeError 9218 is thrown; this aborts whatever pass or copy is
		/// running and can leave an output stream partly written.
		/// </summary>
		protected internal void DoProgress(long Current, long Total)
		{
			bool isCancel = false;
			if (FOnProgress != null)
			{
				FOnProgress(this, Total, Current, ref isCancel);
				if (isCancel)
				{
					throw new EElAuthenticodeError(9218,"Operation cancelled");
				}
			}
		}

		/// <summary>
		/// Stores each finished hash in FDigests under the algorithm mapped back from the hash
		/// object's own algorithm, releasing any digest cached there before.
		/// </summary>
		protected internal void FinishHashes(SBHashFunction.TElHashFunction[] Hashes)
		{
			TSBAuthenticodeDigestAlgorithm v;
			int hashCount = (Hashes != null) ? Hashes.Length : 0;
			for (int j = 0; j < hashCount; j++)
			{
				if (Hashes[j] != null)
				{
					v = __Global.GetAuthenticodeDigestAlgorithm(Hashes[j].Algorithm);
					SBUtils.__Global.ReleaseArray(ref FDigests[((int) v)]);
					FDigests[((int) v)] = Hashes[j].Finish();
				}
			}
		}

		/// <summary>
		/// Returns the whole-file digest for the given algorithm, rejecting acdUnknown. A digest
		/// cached by Open is used when present. Otherwise an extra pass over FStream computes and
		/// caches it without feeding any checksum, so this relies on FStream still being open. An
		/// algorithm not used by the loaded signatures therefore costs one more read of the file.
		/// </summary>
		protected internal byte[] GetDigest(TSBAuthenticodeDigestAlgorithm DigestAlgorithm)
		{
			byte[] result;
			if (DigestAlgorithm == TSBAuthenticodeDigestAlgorithm.acdUnknown)
			{
				throw new EElAuthenticodeError(9217,"Invalid algorithm or unsupported algorithm");
			}
			if (((FDigests[((int) DigestAlgorithm)] != null) ? ((System.Array)FDigests[((int) DigestAlgorithm)]).Length : 0) == 0)
			{
				SBHashFunction.TElHashFunction[] hashes = new SBHashFunction.TElHashFunction[1];
				hashes[0] = new SBHashFunction.TElHashFunction(__Global.GetDigestAlgorithm(DigestAlgorithm), (SBCryptoProv.TElCustomCryptoProvider)null);
				try
				{
					CalcStream(FStream, null, false, hashes);
					FDigests[((int) DigestAlgorithm)] = hashes[0].Finish();
				}
				finally
				{
					object tempLR6 = (hashes[0]);
					SBUtils.__Global.FreeAndNil(ref tempLR6);
					hashes[0] = (SBHashFunction.TElHashFunction)tempLR6;
				}
			}
			// Hands out a copy, so changing the result does not alter the cache.
			result = SBUtils.__Global.CloneArray(FDigests[((int) DigestAlgorithm)]);
			return result;
		}

		/// <summary>
		/// No range check here; an out-of-range index throws from ArrayList.
		/// </summary>
		protected internal TElAuthenticodeSignature GetSignature(int Index)
		{
			return (FSignatures[Index] as TElAuthenticodeSignature);
		}

		protected internal int GetSignatureCount()
		{
			return FSignatures.Count;
		}

		/// <summary>
		/// Loads each nested signature from Storage, whose items are byte arrays, and appends it
		/// after those already listed. A signature is added before loading, and removed and freed
		/// if Load fails. DefaultExceptionHandler then decides whether the error is rethrown or the
		/// bad signature is skipped and loading goes on.
		/// </summary>
		protected internal void LoadNestedAuthenticode(System.Collections.ArrayList Storage)
		{
			TElAuthenticodeSignature sg;
			int i;
			MemoryStream s;
			if (Storage.Count == 0)
			{
				return;
			}
			for (i = 0; i < Storage.Count; i++)
			{
				s = new MemoryStream();
				try
				{
					SBStreams.__Global.StreamWrite(s,(byte[])Storage[i],0,((Storage[i] != null) ? ((System.Array)Storage[i]).Length : 0));
					SBStreams.__Global.StreamRewind(s);
					sg = new TElAuthenticodeSignature(this);
					try
					{
						FSignatures.Add(sg);
						sg.Load(s,false);
						// s is set to null after a successful Load, so the outer handler never
						// frees a stream the signature has taken.
						s = null;
					}
					catch (Exception E)
					{
						FSignatures.Remove(sg);
						object tempLR7 = (sg);
						SBUtils.__Global.FreeAndNil(ref tempLR7);
						sg = (TElAuthenticodeSignature)tempLR7;
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
					}
				}
				catch (Exception)
				{
					// If the inner handler rethrew, Load failed before s was nulled, so the stream
					// is freed here before rethrowing.
					object tempLR8 = (s);
					SBUtils.__Global.FreeAndNil(ref tempLR8);
					s = (MemoryStream)tempLR8;
					throw;
				}
			}
		}

		/// <summary>
		/// Moves a signature given by reference. A signature not in the list is ignored, and
		/// NewIndex is clamped into the list's range. For example, with three signatures NewIndex 7
		/// becomes 2 and -1 becomes 0.
		/// </summary>
		protected internal void MoveSignature(TElAuthenticodeSignature Signature, int NewIndex)
		{
			int currIndex = FSignatures.IndexOf(Signature);
			if (currIndex < 0)
			{
				return;
			}
			if (NewIndex < 0)
			{
				NewIndex = 0;
			}
			else if (NewIndex >= FSignatures.Count)
			{
				NewIndex = FSignatures.Count - 1;
			}
			MoveSignature(currIndex,NewIndex);
		}

		/// <summary>
		/// Removes the signature and reinserts it at NewIndex; indexes are not clamped here. For
		/// example, moving index 0 to 2 in [A, B, C] gives [B, C], then [B, C, A]. Index 0 becomes
		/// the primary signature on Save. A move to the same index returns before the read-only
		/// check, so it succeeds even on a read-only file.
		/// </summary>
		public void MoveSignature(int CurrentIndex, int NewIndex)
		{
			if (CurrentIndex == NewIndex)
			{
				return;
			}
			CheckReadOnly();
			TElAuthenticodeSignature tempVar = this[CurrentIndex];
			FSignatures.RemoveAt(CurrentIndex);
			FSignatures.Insert(NewIndex,tempVar);
		}

		/// <summary>
		/// Parses the raw signature block. It must be longer than 8 bytes, its first 4-byte value
		/// must equal the buffer length, and its second must equal the fixed value SaveSignedFile
		/// writes. The remaining size - 8 bytes load as the primary signature, which joins the list
		/// only after a successful Load. Nested signatures are then taken out of the primary's
		/// unsigned attributes and loaded after it.
		/// </summary>
		protected internal void ParseAuthenticode(byte[] Buffer)
		{
			uint size;
			MemoryStream s = null;
			TElAuthenticodeSignature sg;
			int i;
			SBPKCS7Utils.TElPKCS7Attributes us;
			if (((Buffer != null) ? ((System.Array)Buffer).Length : 0) <= 8)
			{
				throw new EElAuthenticodeError(9223,"Signature section is too small, so it must be corrupted");
			}
			size = __Global.BytesToUInt32(Buffer,0);
			if (size != ((Buffer != null) ? ((System.Array)Buffer).Length : 0))
			{
				throw new EElAuthenticodeError(9223,"Actual signature size differs from the size stored in the signature");
			}
			if (__Global.BytesToUInt32(Buffer,4) != 131584)
			{
				throw new EElAuthenticodeError(9223,"There is no \"magic\" number, the signature must be corrupted");
			}
			s = new MemoryStream();
			try
			{
				SBStreams.__Global.StreamWrite(s,Buffer,8,((int)(size - 8)));
				SBStreams.__Global.StreamRewind(s);
				sg = new TElAuthenticodeSignature(this);
				try
				{
					sg.Load(s,true);
					// After a successful Load the stream is no longer freed here, since s is null
					// in the finally block.
					s = null;
					FSignatures.Add(sg);
				}
				catch (Exception)
				{
					object tempLR9 = (sg);
					SBUtils.__Global.FreeAndNil(ref tempLR9);
					sg = (TElAuthenticodeSignature)tempLR9;
					throw;
				}
			}
			finally
			{
				object tempLR10 = (s);
				SBUtils.__Global.FreeAndNil(ref tempLR10);
				s = (MemoryStream)tempLR10;
			}
			// Nested-signature attributes are removed from the primary once loaded, so they are
			// held only as separate list entries until AssembleSignatures rebuilds them.
			us = sg.FMessage[0].CustomUnsignedAttributes;
			i = 0;
			// After a nested-signature attribute is removed, i stays put because the next
			// attribute moves into its place.
			while (true)
			{
				if (i >= us.Count)
				{
					break;
				}
				if (SBUtils.__Global.CompareContent(us.get_Attributes(i),SBConstants.__Global.SB_OID_SPC_NESTED_SIGNATURE))
				{
					LoadNestedAuthenticode(us.get_Values(i));
					us.Remove(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Validates the image and reads the layout fields in order. These are the MZ stamp, the PE
		/// header offset at byte 60, the PE stamp, and the two bytes after the 20-byte file header
		/// that select the 64-bit layout. Then come the stored checksum at header+88 and the
		/// certificate table offset and size at header+152 (+16 in the 64-bit layout). Any
		/// signature block is parsed, then padding and the opening pass run. Returns true only if
		/// the file had a signature block.
		/// </summary>
		protected internal bool ReadStream(Stream Stream)
		{
			byte[] buffer = null;
			bool res = false;

			SBUtils.__Global.CheckLicenseKey(5);
			if (!(SBUtils.__Global.SwSPackageIncluded(1)))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}
			if (1u - SBUtils.__Global.GetTimeLen() != 0)
			{
				__Global.TickCounter();
			}
			// At least 64 bytes are needed so that the 4-byte value at offset 60 can be read.
			if (SBStreams.__Global.StreamSize(Stream) < 64)
			{
				throw new EElAuthenticodeError(9219,"File size is too small, so it is not a correct EXE-file");
			}
			SBUtils.__Global.SetLength(ref buffer,4);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,2);
			if (buffer[0] != 77 || buffer[1] != 90)
			{
				throw new EElAuthenticodeError(9220,"The file seems not to be a valid EXE-file as it doesn't contain a correct MZ stamp");
			}
			SBStreams.__Global.StreamSetPosition(Stream, 60);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,4);
			FPEHeaderOffset = __Global.BytesToUInt32(buffer,0);
			// Requires at least 160 bytes from the PE header offset to the file end.
			if (FPEHeaderOffset + 160 > SBStreams.__Global.StreamSize(Stream) || SBStreams.__Global.StreamSize(Stream) < 0)
			{
				throw new EElAuthenticodeError(9221,"PE header offset {0} is greater then file size {1}", (int)(FPEHeaderOffset + 160), (int)(SBStreams.__Global.StreamSize(Stream)));
			}
			SBStreams.__Global.StreamSetPosition(Stream,FPEHeaderOffset);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,4);
			if (buffer[0] != 80 || buffer[1] != 69 || buffer[2] != 0 || buffer[3] != 0)
			{
				throw new EElAuthenticodeError(9221,"The file seems not to be a valid PE-file as it doesn't contain a correct PE stamp");
			}
			if (SBStreams.__Global.StreamPosition(Stream) + 20 >= SBStreams.__Global.StreamSize(Stream))
			{
				throw new EElAuthenticodeError(9219,"File size is too small, so it is not a correct EXE-file");
			}
			// Skips the 20-byte file header that follows the PE stamp.
			SBStreams.__Global.StreamSetPosition(Stream,SBStreams.__Global.StreamPosition(Stream) + 20);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,2);
			// When these two bytes are 0x0B, 0x02, later fields are shifted by 16, as
			// FPEDelta64Bit describes.
			if (buffer[0] == 0x0B && buffer[1] == 2)
			{
				FPEDelta64Bit = 16;
			}
			SBStreams.__Global.StreamSetPosition(Stream,FPEHeaderOffset + 88);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,4);
			FSpecifiedChecksum = __Global.BytesToUInt32(buffer,0);
			SBStreams.__Global.StreamSetPosition(Stream,FPEHeaderOffset + 152 + FPEDelta64Bit);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,4);
			FPESignatureOffset = __Global.BytesToUInt32(buffer,0);
			SBStreams.__Global.StreamRead(Stream,ref buffer,0,4);
			FPESignatureSize = __Global.BytesToUInt32(buffer,0);
			// An offset of 0 means unsigned, and the size is then ignored. A nonzero offset needs
			// a nonzero size whose block fits inside the file.
			if (FPESignatureOffset == 0)
			{
				FPESignatureSize = 0;
			}
			else if (FPESignatureSize == 0 || FPESignatureOffset + FPESignatureSize > SBStreams.__Global.StreamSize(Stream) || SBStreams.__Global.StreamSize(Stream) < 0)
			{
				throw new EElAuthenticodeError(9223,"Signature parameters are invalid");
			}
			if (FPESignatureOffset != 0)
			{
				SBStreams.__Global.StreamSetPosition(Stream,FPESignatureOffset);
				SBUtils.__Global.SetLength(ref buffer,((int)FPESignatureSize));
				SBStreams.__Global.StreamRead(Stream,ref buffer,0,((int)FPESignatureSize));
				ParseAuthenticode(buffer);
				res = true;
			}
			SBUtils.__Global.ReleaseArray(ref buffer);
			// The file is read-only when a signature exists and its block does not end exactly at
			// the file end; an unsigned file is editable. For example, in a 5000-byte file a block
			// at 4000 of size 1000 is editable, but one of size 900 is not.
			FReadOnly = res && (FPESignatureOffset + FPESignatureSize != SBStreams.__Global.StreamSize(Stream) || SBStreams.__Global.StreamSize(Stream) < 0);
			// Padding and signatures must be known before CalcStream, since it hashes the padding
			// and takes its hash algorithms from FSignatures.
			CalcPadding();
			CalcStream(Stream);
			return res;
		}

		/// <summary>
		/// Removes and frees the signature without a read-only check; the public overload adds that
		/// check.
		/// </summary>
		protected internal void RemoveSignature(TElAuthenticodeSignature Signature)
		{
			FSignatures.Remove(Signature);
			object tempLR11 = ((object) Signature);
			SBUtils.__Global.FreeAndNil(ref tempLR11);
			Signature = ((TElAuthenticodeSignature)tempLR11);
		}

		public void RemoveSignature(int Index)
		{
			CheckReadOnly();
			// The indexer supplies the signature, so a bad index throws from ArrayList.
			RemoveSignature(this[Index]);
		}

		/// <summary>
		/// Writes the image with a new signature block from AssembleSignatures. With
		/// NewAuthenticode the block goes after the whole original plus padding; otherwise it
		/// replaces the old block at FPESignatureOffset, which Save has checked lies at the file
		/// end. Every byte written except the checksum placeholder feeds a fresh checksum. That
		/// checksum is finished with the new length and written back at header+88 last, so
		/// NewStream must allow seeking.
		/// </summary>
		protected internal void SaveSignedFile(Stream OriginalStream, Stream NewStream, bool NewAuthenticode)
		{
			byte[] b;
			TElAuthenticodeChecksum check;
			uint newPESignatureOffset;
			uint newPESignatureSize;
			uint newChecksum;
			byte[] buf;
			b = AssembleSignatures(OriginalStream);
			if (NewAuthenticode)
			{
				// For example, a 1000-byte unsigned file with 8 padding bytes and a 2000-byte
				// encoding gives offset 1008, size 2008 and a total length of 3016.
				newPESignatureOffset = (uint) (SBStreams.__Global.StreamSize(OriginalStream) + ((FPadding != null) ? ((System.Array)FPadding).Length : 0));
			}
			else
			{
				newPESignatureOffset = FPESignatureOffset;
			}
			// The 8 extra bytes are the block header: the size and the fixed value written below.
			newPESignatureSize = (uint) (((b != null) ? ((System.Array)b).Length : 0) + 8);
			SBUtils.__Global.SetLength(ref FBuffer, FBufferSize);
			check = new TElAuthenticodeChecksum();
			try
			{
				SBStreams.__Global.StreamRewind(OriginalStream);
				long total = newPESignatureOffset + newPESignatureSize;
				DoProgress(0,total);
				CopyStreamPart(OriginalStream,NewStream,FPEHeaderOffset + 88,total,check);
				SBStreams.__Global.StreamSkip(OriginalStream,4);
				// A zero placeholder fills the checksum field and stays out of check; the real
				// value is written at the end.
				buf = __Global.UInt32ToBytes(0);
				SBStreams.__Global.StreamWrite(NewStream,buf);
				SBUtils.__Global.ReleaseArray(ref buf);
				CopyStreamPart(OriginalStream,NewStream,FPEHeaderOffset + FPEDelta64Bit + 152,total,check);
				// The old certificate table entry is skipped, and the new offset and size are
				// written in its place and counted in the checksum.
				SBStreams.__Global.StreamSkip(OriginalStream,8);
				buf = __Global.UInt32ToBytes(newPESignatureOffset);
				SBStreams.__Global.StreamWrite(NewStream,buf);
				check.Update(buf);
				SBUtils.__Global.ReleaseArray(ref buf);
				buf = __Global.UInt32ToBytes(newPESignatureSize);
				SBStreams.__Global.StreamWrite(NewStream,buf);
				check.Update(buf);
				SBUtils.__Global.ReleaseArray(ref buf);
				if (NewAuthenticode)
				{
					CopyStreamPart(OriginalStream,NewStream,SBStreams.__Global.StreamSize(OriginalStream),total,check);
					if (((FPadding != null) ? ((System.Array)FPadding).Length : 0) != 0)
					{
						SBStreams.__Global.StreamWrite(NewStream,FPadding);
						check.Update(FPadding);
					}
				}
				else
				{
					// Copies only up to the old block, which is dropped and replaced by the one
					// written below.
					CopyStreamPart(OriginalStream,NewStream,newPESignatureOffset,total,check);
				}
				buf = __Global.UInt32ToBytes(newPESignatureSize);
				SBStreams.__Global.StreamWrite(NewStream,buf);
				check.Update(buf);
				SBUtils.__Global.ReleaseArray(ref buf);
				buf = __Global.UInt32ToBytes(131584);
				SBStreams.__Global.StreamWrite(NewStream,buf);
				check.Update(buf);
				SBUtils.__Global.ReleaseArray(ref buf);
				DoProgress(newPESignatureOffset + 8,total);
				SBStreams.__Global.StreamWrite(NewStream,b);
				check.Update(b);
				DoProgress(newPESignatureOffset + newPESignatureSize,total);
				// Seeks back to the checksum field; the new checksum covers the whole new file,
				// whose length is total.
				SBStreams.__Global.StreamSetPosition(NewStream,FPEHeaderOffset + 88);
				newChecksum = check.Finish((uint) total);
				buf = __Global.UInt32ToBytes(newChecksum);
				SBStreams.__Global.StreamWrite(NewStream,buf);
				SBUtils.__Global.ReleaseArray(ref buf);
			}
			finally
			{
				object tempLR12 = (check);
				SBUtils.__Global.FreeAndNil(ref tempLR12);
				check = (TElAuthenticodeChecksum)tempLR12;
				SBUtils.__Global.ReleaseArray(ref FBuffer);
				SBUtils.__Global.ReleaseArray(ref b);
			}
		}

		/// <summary>
		/// Writes the image without a signature block, always in order, so no seek is needed. When
		/// RemoveAuthenticode is false (the file had none), the finished base checksum is compared
		/// with the stored one. On a match the file is copied unchanged; otherwise only the
		/// checksum field is replaced. When it is true, the file is cut at FPESignatureOffset, the
		/// checksum field gets the base checksum finished with that length, and the certificate
		/// table entry is zeroed.
		/// </summary>
		protected internal void SaveUnsignedFile(Stream OriginalStream, Stream NewStream, bool RemoveAuthenticode)
		{
			uint calculatedChecksum;
			byte[] calculatedChecksumBytes;
			long calculatedChecksumBytesLen;
			SBStreams.__Global.StreamRewind(OriginalStream);
			SBUtils.__Global.SetLength(ref FBuffer,FBufferSize);
			try
			{
				if (!RemoveAuthenticode)
				{
					calculatedChecksumBytesLen = SBStreams.__Global.StreamSize(OriginalStream);
					DoProgress(0,calculatedChecksumBytesLen);
					calculatedChecksum = FBaseChecksum.Finish((uint) SBStreams.__Global.StreamSize(OriginalStream));
					if (calculatedChecksum == FSpecifiedChecksum)
					{
						CopyStreamPart(OriginalStream,NewStream,SBStreams.__Global.StreamSize(OriginalStream),calculatedChecksumBytesLen,null);
					}
					else
					{
						CopyStreamPart(OriginalStream,NewStream,FPEHeaderOffset + 88,calculatedChecksumBytesLen,null);
						calculatedChecksumBytes = __Global.UInt32ToBytes(calculatedChecksum);
						SBStreams.__Global.StreamWrite(NewStream,calculatedChecksumBytes);
						SBUtils.__Global.ReleaseArray(ref calculatedChecksumBytes);
						SBStreams.__Global.StreamSkip(OriginalStream,4);
						CopyStreamPart(OriginalStream,NewStream,SBStreams.__Global.StreamSize(OriginalStream),calculatedChecksumBytesLen,null);
					}
				}
				else
				{
					// The progress total and the checksum length are both the new file length,
					// which ends where the signature block began.
					calculatedChecksumBytesLen = FPESignatureOffset;
					DoProgress(0,calculatedChecksumBytesLen);
					calculatedChecksum = FBaseChecksum.Finish(FPESignatureOffset);
					CopyStreamPart(OriginalStream,NewStream,FPEHeaderOffset + 88,calculatedChecksumBytesLen,null);
					calculatedChecksumBytes = __Global.UInt32ToBytes(calculatedChecksum);
					SBStreams.__Global.StreamWrite(NewStream,calculatedChecksumBytes);
					SBUtils.__Global.ReleaseArray(ref calculatedChecksumBytes);
					SBStreams.__Global.StreamSkip(OriginalStream,4);
					CopyStreamPart(OriginalStream,NewStream,FPEHeaderOffset + FPEDelta64Bit + 152,calculatedChecksumBytesLen,null);
					calculatedChecksumBytes = __Global.UInt32ToBytes(0);
					SBStreams.__Global.StreamWrite(NewStream,calculatedChecksumBytes);
					SBStreams.__Global.StreamWrite(NewStream,calculatedChecksumBytes);
					SBUtils.__Global.ReleaseArray(ref calculatedChecksumBytes);
					SBStreams.__Global.StreamSkip(OriginalStream,8);
					CopyStreamPart(OriginalStream,NewStream,FPESignatureOffset,calculatedChecksumBytesLen,null);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref FBuffer);
			}
		}

		/// <summary>
		/// Constructs the class.
		/// </summary>
		public TElAuthenticodeManager() : base()
		{
			FActualChecksum = 0;
			FBaseChecksum = new TElAuthenticodeChecksum();
			SBUtils.__Global.SetLength(ref FBuffer,0);
			// BufferSize only sets how large FBuffer is made at the start of each pass or save;
			// the buffer itself stays empty until then.
			FBufferSize = 102400;
			SBUtils.__Global.SetLength(ref FPadding,0);
			FPEDelta64Bit = 0;
			FPEHeaderOffset = 0;
			FPESignatureOffset = 0;
			FPESignatureSize = 0;
			// Starts read-only until a file is opened.
			FReadOnly = true;
			FSignatures = new ArrayList();
			FSpecifiedChecksum = 0;
			FStream = null;
			FStreamOwned = false;
		}

		/// <summary>
		/// This method destroys the component instance.
		/// </summary>
		public override void Destroy()
		{
			// Clear frees an owned stream and the signatures before the list and base checksum
			// themselves are freed.
			Clear();
			object tempLR13 = (FSignatures);
			SBUtils.__Global.FreeAndNil(ref tempLR13);
			FSignatures = (ArrayList)tempLR13;
			object tempLR14 = (FBaseChecksum);
			SBUtils.__Global.FreeAndNil(ref tempLR14);
			FBaseChecksum = (TElAuthenticodeChecksum)tempLR14;
			base.Destroy();
		}

		/// <summary>
		/// Requires an open file that is not read-only, a known algorithm and statement type, and a
		/// certificate with its private key. The signature is created with this manager as its
		/// owner, then initialised and computed. If either step fails it is freed and the error
		/// rethrown. On success it is appended, so the first one added to an unsigned file becomes
		/// the primary signature.
		/// </summary>
		public TElAuthenticodeSignature AddSignature(TSBAuthenticodeDigestAlgorithm DigestAlgorithm, SBX509.TElX509Certificate SigningCertificate, TSBAuthenticodeStatementType StatementType, string Description, string URL, bool IncludeSigningTime)
		{
			TElAuthenticodeSignature result;
			TElAuthenticodeSignature s;
			CheckLoaded();
			CheckReadOnly();
			if (DigestAlgorithm == TSBAuthenticodeDigestAlgorithm.acdUnknown)
			{
				throw new EElAuthenticodeError(9217,"Invalid algorithm or unsupported algorithm");
			}
			if (StatementType == TSBAuthenticodeStatementType.acsUnknown)
			{
				throw new EElAuthenticodeError(9217,"Statement type cannot have \"unknown\" value");
			}
			if (SigningCertificate == null)
			{
				throw new EElAuthenticodeError(9217,"Signing certificate cannot be null/nil");
			}
			if (!SigningCertificate.PrivateKeyExists)
			{
				throw new EElAuthenticodeError(9217,"The signing certificate must have its private key available");
			}
			s = new TElAuthenticodeSignature(this);
			try
			{
				s.Init(DigestAlgorithm,SigningCertificate,StatementType,Description,URL,IncludeSigningTime);
				s.CalcSignature();
			}
			catch (Exception)
			{
				object tempLR15 = (s);
				SBUtils.__Global.FreeAndNil(ref tempLR15);
				s = (TElAuthenticodeSignature)tempLR15;
				throw;
			}
			FSignatures.Add(s);
			result = s;
			return result;
		}

		/// <summary>
		/// Frees all signatures. On a signed file the next Save then strips the block; on an
		/// unsigned file it just copies with a corrected checksum.
		/// </summary>
		public void RemoveSignatures()
		{
			CheckReadOnly();
			ClearSignatures();
		}

		/// <summary>
		/// Closes any open file first, then rewinds the stream and reads it. The stream stays the
		/// caller's and is not freed on Close. It must stay open and readable, because GetDigest
		/// and Save read it again.
		/// </summary>
		public virtual bool Open(Stream Stream)
		{
			bool result;
			Close();
			SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
			if (SBStreams.__Global.StreamPosition(Stream) != 0)
			{
				SBStreams.__Global.StreamRewind(Stream);
			}
			FStream = Stream;
			FStreamOwned = false;
			result = ReadStream(Stream);
			return result;
		}

		/// <summary>
		/// Opens the file for reading with read sharing. The manager owns this stream and frees it
		/// on Close.
		/// </summary>
		public virtual bool Open(string FileName)
		{
			bool result;
			Close();
			SBRandom.__Global.SBRndSeed(SBUtils.__Global.EmptyArray());
			FStream = new FileStream(FileName,FileMode.Open,FileAccess.Read,FileShare.Read);
			FStreamOwned = true;
			result = ReadStream(FStream);
			return result;
		}

		/// <summary>
		/// Picks the save path. An unsigned file is copied with a corrected checksum, or gets a new
		/// block appended if signatures were added. A signed file must not be read-only; its block
		/// is then stripped or replaced.
		/// </summary>
		public void Save(Stream NewStream)
		{
			CheckLoaded();
			if (FPESignatureOffset == 0)
			{
				if (FSignatures.Count == 0)
				{
					SaveUnsignedFile(FStream,NewStream,false);
				}
				else
				{
					SaveSignedFile(FStream,NewStream,true);
				}
			}
			else
			{
				CheckReadOnly();
				if (FSignatures.Count == 0)
				{
					SaveUnsignedFile(FStream,NewStream,true);
				}
				else
				{
					SaveSignedFile(FStream,NewStream,false);
				}
			}
		}

		public void Save(string NewFileName)
		{
			FileStream s;
			CheckLoaded();
			// Creates or overwrites the file before Save(s) runs, so a save that throws can leave
			// a partial or empty file behind.
			s = new FileStream(NewFileName,FileMode.Create,FileAccess.Write,FileShare.Read);
			try
			{
				Save(s);
			}
			finally
			{
				object tempLR16 = (s);
				SBUtils.__Global.FreeAndNil(ref tempLR16);
				s = (FileStream)tempLR16;
			}
		}

		public void Close()
		{
			// The next Open also calls this before reading.
			Clear();
		}

		/// <summary>
		/// The computed checksum.
		/// This is a runtime, read-only property.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public uint ActualChecksum
		{
			get
			{
				// Comparing it with SpecifiedChecksum shows whether the checksum stored in the
				// file matches the file as opened.
				return FActualChecksum;
			}
		}

		/// <summary>
		/// Tells if the signatures cannot be safely modified.
		/// This is a runtime, read-only property.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool ReadOnly
		{
			get
			{
				return FReadOnly;
			}
		}

		/// <summary>
		/// The number of signatures.
		/// This is a runtime, read-only property.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public int SignatureCount
		{
			get
			{
				return GetSignatureCount();
			}
		}

		/// <summary>
		/// Provides access to the signatures.
		/// This is a runtime, read-only property.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Signatures")]
		[System.ComponentModel.Browsable(false)]
		public TElAuthenticodeSignature this[int Index]
		{
			get
			{
				return GetSignature(Index);
			}
		}

		/// <summary>
		/// The specified checksum found in the opened code.
		/// This is a runtime, read-only property.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public uint SpecifiedChecksum
		{
			get
			{
				return FSpecifiedChecksum;
			}
		}

		/// <summary>
		/// This value determines the Read/Write buffer size.
		/// Is initially 102400.
		/// </summary>
		[System.ComponentModel.DefaultValue(102400)]
		public int BufferSize
		{
			get
			{
				return FBufferSize;
			}
			set
			{
				// A new value takes effect at the next pass or save, when FBuffer is resized.
				FBufferSize = value;
			}
		}

		/// <summary>
		/// OnProgress event handler.
		/// </summary>
		public event SBUtils.TSBProgressEvent OnProgress
		{
			add
			{
				// Handlers are combined, so all subscribers are called in turn with the same
				// cancel flag passed by reference.
				FOnProgress = System.Delegate.Combine(FOnProgress, value) as SBUtils.TSBProgressEvent;
			}
			remove
			{
				FOnProgress = System.Delegate.Remove(FOnProgress, value) as SBUtils.TSBProgressEvent;
			}
		}
	}
} // namespace SBAuthenticode
