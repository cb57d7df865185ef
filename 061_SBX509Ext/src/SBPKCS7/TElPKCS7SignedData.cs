/*
 * Holds a signed-data structure's version, content type, signers, certificate store, CRL store and
 * content. The content is an ordered list of ASN.1 data sources, and GetContent joins their
 * buffers. Content is added piece by piece through the AddContentPart overloads or replaced whole
 * through the Content setter. The save methods emit only the first field of the tag the owner
 * fills.
 */
using System;
using System.IO;
using System.Collections;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBCustomCertStorage;
using SBRandom;
using SBMath;
using SBConstants;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBRSA;
using SBPEM;

namespace SBPKCS7
{
	/// <summary>
	/// Signed-data container: content parts, signers, certificates and CRLs. Saving goes through FOwner,
	/// which must be set before SaveToBuffer or SaveToStream is called.
	/// </summary>
	public class TElPKCS7SignedData : IDisposable
	{
		internal int FVersion;
		
		/// <summary>
		/// Holds TElPKCS7Signer objects; the Signers indexer and RemoveSigner both address entries
		/// by their position in this list.
		/// </summary>
		internal ArrayList FSignerList;
		
		internal TElMemoryCertStorage FCertStorage;

		internal SBCRLStorage.TElMemoryCRLStorage FCRLs = new SBCRLStorage.TElMemoryCRLStorage();
		
		internal TElPKCS7Message FOwner;
		
		internal bool FDisposed;
		
		internal byte[] FContentType;
		
		internal ArrayList FContentParts;
		
		/// <summary>
		/// Stores a new source filled by DataSource.Clone, not DataSource itself. The return value
		/// is the new part's index from ArrayList.Add.
		/// </summary>
		internal int AddContentPart(TElASN1DataSource DataSource)
		{			
			TElASN1DataSource aNewSource = new TElASN1DataSource();
			
			DataSource.Clone(aNewSource);
			
			return FContentParts.Add(aNewSource);
		}
		
		internal int AddContentPart(byte[] Data)
		{
			TElASN1DataSource aNewSource = new TElASN1DataSource();
			aNewSource.Init(Data);
			
			return FContentParts.Add(aNewSource);
		}
		
		internal int AddContentPart(byte[] Buffer, int StartIndex, int Size)
		{
			TElASN1DataSource aNewSource = new TElASN1DataSource();
			aNewSource.Init(Buffer, StartIndex, Size);
			
			return FContentParts.Add(aNewSource);
		}
		
		internal TElPKCS7Signer GetSigner(int Index)
		{
			return FSignerList[Index] as TElPKCS7Signer;
		}
		
		internal int GetSignerCount()
		{
			return FSignerList.Count;
		}
		
		internal TElASN1DataSource GetContentPart(int Index)
		{
			return FContentParts[Index] as TElASN1DataSource;
		}
		
		internal int GetContentPartCount()
		{
			return FContentParts.Count;
		}
		
		internal byte[] GetContent()
		{
			// Concatenates each part's buffer in list order, starting from an empty buffer, so no
			// parts gives an empty array. For example, parts of 3 and 5 bytes give 8 bytes.
			byte[] result = SBUtils.__Global.EmptyBuffer;
			
			for (int i = 0; i < ContentPartCount; i++)
				result = (byte[])((SBUtils.TBufferTypeConst)result + get_ContentParts(i).ToBuffer());
			
			return result;
		}
		
		internal void SetContent(byte[] Value)
		{
			// Replaces all existing parts with a single part holding Value.
			ClearContentParts();
			AddContentPart(Value);
		}
		
		internal TElASN1DataSource GetDataSource()
		{
			// Creates an empty first part when none exists, so callers always get part 0 to write
			// into.
			if (GetContentPartCount() == 0)
				FContentParts.Add(new TElASN1DataSource());
			
			return GetContentPart(0);
		}
		
		public TElPKCS7SignedData()
		{
        	FCertStorage = new TElMemoryCertStorage((System.ComponentModel.Component)null);
        	FSignerList = new ArrayList();
        	FContentParts = new ArrayList();
        	FDisposed = false;
		}

		public virtual void Dispose() {
			// FDisposed makes repeated calls do nothing. FreeAndNil sets the content and signer
			// lists and the certificate store to null, so members that use them are not usable
			// afterwards.
			if (!FDisposed) 
			{
				ClearContentParts();
				object tmp1 = FContentParts; SBUtils.__Global.FreeAndNil(ref tmp1); FContentParts = tmp1 as ArrayList;
				object tmp2 = FCertStorage; SBUtils.__Global.FreeAndNil(ref tmp2); FCertStorage = tmp2 as TElMemoryCertStorage;
				FSignerList.Clear();
				object tmp3 = FSignerList; SBUtils.__Global.FreeAndNil(ref tmp3); FSignerList = tmp3 as ArrayList;
				FDisposed = true;
			}
		}

		public int AddContentPart() {
			return FContentParts.Add(new TElASN1DataSource());
		}

		public void ClearContentParts() {
			FContentParts.Clear();
		}

		public int AddSigner() {
			return FSignerList.Add(new TElPKCS7Signer());
		}

		public bool RemoveSigner(int Index) {
			// Returns false instead of throwing for an index at or past the end of the list.
			if (Index < FSignerList.Count) 
			{
				FSignerList.RemoveAt(Index);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Size is both input and output. On entry it sizes the temporary buffer, and the first
		/// field's SaveToBuffer updates it. The bytes are copied to Buffer at StartIndex only when
		/// that save succeeds, so Buffer must have room for StartIndex plus Size bytes. Returns
		/// false when the owner produced no field.
		/// </summary>
		public bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size) {
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try 
			{
				FOwner.SaveSignedData(Tag);
				if (Tag.Count > 0) 
				{
					byte[] Buf = null;

	                SBUtils.__Global.SetLength(ref Buf, Size);
				    bool res = Tag.GetField(0).SaveToBuffer(ref Buf, ref Size);
				    if (res)
					    SBUtils.__Global.Move(Buf, 0, Buffer, StartIndex, Size);
	                return res;
				}
				return false;
			}
			finally
			{
				// Freed in finally, so the tag is released even when the owner's save throws.
				object tmp1 = Tag; SBUtils.__Global.FreeAndNil(ref tmp1); Tag = tmp1 as TElASN1ConstrainedTag;
			}
		}

		public void SaveToStream(Stream Stream) {
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try 
			{
				FOwner.SaveSignedData(Tag);
				// Nothing is written to the stream when the owner produced no field.
				if (Tag.Count > 0)
					Tag.GetField(0).SaveToStream(Stream);
			}
			finally
			{
				object tmp1 = Tag; SBUtils.__Global.FreeAndNil(ref tmp1); Tag = tmp1 as TElASN1ConstrainedTag;
			}
		}

		public int Version 
		{
			get { return FVersion; }
			set { FVersion = value; }
		}

		/// <summary>
		/// Read-only indexer exposed under the name Signers; an index outside the list throws from
		/// ArrayList.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Signers")]
		public TElPKCS7Signer this[int Index] 
		{
			get { return GetSigner(Index); }
		}

		public int SignerCount 
		{
			get { return GetSignerCount(); }
		}

		public TElMemoryCertStorage Certificates 
		{
			get { return FCertStorage; }
		}

		public SBCRLStorage.TElMemoryCRLStorage CRLs 
		{
			get { return FCRLs; }
		}

		/// <summary>
		/// The getter builds a fresh concatenated array on each read. The setter discards every
		/// existing part.
		/// </summary>
		public byte[] Content 
		{
			get { return GetContent(); }
			set { SetContent(value); }
		}

		public byte[] ContentType 
		{
			get { return FContentType; }
			set { FContentType = value; }
		}

		public TElASN1DataSource get_ContentParts(int Index) {
			return GetContentPart(Index);
		}
		
		public int ContentPartCount 
		{
			get { return GetContentPartCount(); }
		}

		public TElASN1DataSource DataSource 
		{
			get { return GetDataSource(); }
		}
	}
}
