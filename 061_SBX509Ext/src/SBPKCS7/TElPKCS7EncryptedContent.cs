/*
 * Holds the encrypted content of a PKCS#7 message: content type, encryption algorithm OID and
 * parameters, and ciphertext. The ciphertext is kept as an ordered list of TElASN1DataSource
 * parts. EncryptedContent reads by joining all parts and writes by replacing them with a single
 * part. DataSource returns the first part and creates an empty one if the list is empty. Dispose
 * clears the list and releases it only on the first call.
 */
using System;
using System.Collections;
using SBConstants;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBCryptoProv;
using SBX509;
using SBSymmetricCrypto;
using SBCustomCrypto;
using SBStrUtils;
using SBRSA;

namespace SBPKCS7
{
	public class TElPKCS7EncryptedContent : IDisposable
	{
		internal byte[] FContentType;
		internal byte[] FContentEncryptionAlgorithm;
		internal byte[] FContentEncryptionAlgorithmParams;
		internal bool FUseImplicitContentEncoding;
		internal ArrayList FEncryptedContentParts;
		internal bool FDisposed;

		internal int AddContentPart(TElASN1DataSource DataSource)
		{
			// The caller's source is cloned into a new object, so the stored part is a separate
			// instance. The index returned is the one ArrayList.Add assigned.
			TElASN1DataSource NewDataSource = new TElASN1DataSource();
			DataSource.Clone(NewDataSource);

			return this.FEncryptedContentParts.Add(NewDataSource);
		}

		internal int AddContentPart(byte[] Value)
		{
			TElASN1DataSource NewDataSource = new TElASN1DataSource();
			NewDataSource.Init(Value);

			return this.FEncryptedContentParts.Add(NewDataSource);
		}

		internal void ClearContentParts()
		{
			this.FEncryptedContentParts.Clear();
		}

		internal TElASN1DataSource GetEncryptedContentPart(int Index)
		{
			return this.FEncryptedContentParts[Index] as TElASN1DataSource;
		}

		internal int GetEncryptedContentPartCount()
		{
			return this.FEncryptedContentParts.Count;
		}

		internal byte[] GetEncryptedContent()
		{
			byte[] Result = SBUtils.__Global.EmptyBuffer;
			// Parts are joined in index order. For example, parts of 3 and 5 bytes yield 8 bytes.
			// With no parts, the result is EmptyBuffer.
			for (int i = 0; i <= this.FEncryptedContentParts.Count - 1; i++)
				Result = (byte[]) ((TBufferTypeConst) Result + (this.FEncryptedContentParts[i] as TElASN1DataSource).ToBuffer());
			return Result;
		}

		internal void SetEncryptedContent(byte[] Value)
		{
			// After this call there is exactly one part, even when Value is empty.
			this.ClearContentParts();
			this.AddContentPart(Value);
		}

		internal TElASN1DataSource GetDataSource()
		{
			TElASN1DataSource Result = null;

			// Ensures that index 0 exists, so the property never fails on an empty list.
			if (this.GetEncryptedContentPartCount() == 0)
				this.FEncryptedContentParts.Add(new TElASN1DataSource());
			Result = this.GetEncryptedContentPart(0);

			return Result;
		}

		// -------------------------------------------------------------------------

		public byte[] ContentType
		{
			get {
				return FContentType;
			}
			set {
				FContentType = value;
			}
		}

		public byte[] ContentEncryptionAlgorithm
		{
			get {
				return (byte[]) FContentEncryptionAlgorithm;
			}
			set {
				FContentEncryptionAlgorithm = ((byte[]) value);
			}
		}

		public byte[] ContentEncryptionAlgorithmParams
		{
			get {
				return (byte[]) FContentEncryptionAlgorithmParams;
			}
			set {
				FContentEncryptionAlgorithmParams = ((byte[]) value);
			}
		}

		public byte[] EncryptedContent
		{
			get {
				return GetEncryptedContent();
			}
			set {
				SetEncryptedContent(value);
			}
		}

		[System.Runtime.CompilerServices.IndexerName("EncryptedContentParts")]
		public TElASN1DataSource this[int Index]
		{
			get {
				return GetEncryptedContentPart(Index);
			}
		}

		public int EncryptedContentPartCount
		{
			get {
				return GetEncryptedContentPartCount();
			}
		}

		public TElASN1DataSource DataSource
		{
			get {
				return GetDataSource();
			}
		}

		public bool UseImplicitContentEncoding
		{
			get {
				return FUseImplicitContentEncoding;
			}
			set {
				FUseImplicitContentEncoding = value;
			}
		}

		// -------------------------------------------------------------------------

		public TElPKCS7EncryptedContent() : base()
		{
			FEncryptedContentParts = new ArrayList();
			FUseImplicitContentEncoding = false;

			FDisposed = false;
		}

		public virtual void Dispose()
		{
			if (!FDisposed)
			{
				ClearContentParts();
				// A ref argument must match the parameter type exactly, so the field goes through
				// an object-typed temporary and the result is copied back.
				object TempFEncryptedContentParts = FEncryptedContentParts;
				SBUtils.__Global.FreeAndNil(ref TempFEncryptedContentParts);
				FEncryptedContentParts = TempFEncryptedContentParts as ArrayList;

				FDisposed = true;
			}
		}
	}
}
