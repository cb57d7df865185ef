/*
 * Represents a PIV smart card to the crypto provider framework through two types: a
 * certificate-backed card object and a card key. The object keeps a card connection handle, always
 * reports itself as an X.509 certificate, takes its subject, issuer, key ID and data from an
 * attached certificate, and disconnects the card when dropped. The key fills its public blob and
 * algorithm from an attached certificate and decodes the RSA modulus and exponent from that blob.
 * It also asks the card to generate RSA or ECDSA key pairs, passing its handle as the key
 * reference. Setting the key-handle property is what triggers the certificate reload, so the
 * certificate must be attached before the handle is set. Each type has a nested singleton
 * MetaClass that constructs instances of it.
 */
using System;
using SBConstants;
using SBCryptoProv;
using SBCryptoProvCard;
using SBCryptoProvUtils;
using SBHMAC;
using SBMD;
using SBPIVKey;
using SBRSA;
using SBUtils;
using SBX509;

namespace SBCryptoProvCardPIV {
	/// <summary>
	/// Card object tied to a card connection handle (FHandle) and an optional certificate; it is
	/// always reported as exportable and persistent, with a size of 0.
	/// </summary>
	public class TElPIVCardCryptoObject : SBCryptoProvCard.TElSmartCardCryptoObject {

		/// <summary>
		/// Certificate behind Subject, KeyID, Issuer and GetData; those accessors dereference it
		/// directly, so it must be attached before they are read.
		/// </summary>
		protected internal SBX509.TElX509Certificate FX509CertObj;

		protected internal override bool GetIsExportable() {
			return true;
		}

		protected internal override bool GetIsPersistent() {
			return true;
		}

		/// <summary>
		/// Converts the handle with GetStringFromInt64, or returns an empty string when no handle
		/// is set, so an empty result means the object is not bound to a card.
		/// </summary>
		protected internal override string GetObjectHandle() {
			if (FHandle != IntPtr.Zero) {
				return SBCryptoProvUtils.__Global.GetStringFromInt64((long) FHandle);
			} else {
				return "";
			}
		}

		protected internal override long GetSize() {
			return 0;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal byte[] GetSubject() {
			// Subject is the certificate's subject unique ID field, not its distinguished name.
			return FX509CertObj.SubjectUniqueID;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal byte[] GetKeyID() {
			// The key ID reported for the object is the certificate's signature value.
			return FX509CertObj.Signature;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal byte[] GetIssuer() {
			return FX509CertObj.IssuerUniqueID;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal override void DropObject() {
			// A zero handle means nothing is connected, so a second DropObject call returns here.
			if (FHandle == IntPtr.Zero) {
				return;
			}
			
			// Disconnects the card and clears the handle, so later DropObject or GetObjectHandle
			// calls see the object as unbound.
			SBSCWin.__Global.SCCardDisconnect(FHandle);
			FHandle = IntPtr.Zero;
		}

		public override void Destroy() {
			// FreeAndNil takes an object by ref, so the field goes through a local and the
			// resulting value is written back before the base class tears down.
			object CertObj = FX509CertObj;
			SBUtils.__Global.FreeAndNil(ref CertObj);
			FX509CertObj = (SBX509.TElX509Certificate) CertObj;
			base.Destroy();
		}

		public IntPtr Handle {
			get {
				return FHandle;
			}
		}

		public byte[] Subject {
			get {
				return GetSubject();
			}
		}

		/// <summary>
		/// Hides the base KeyID with the certificate-derived value.
		/// </summary>
		new public byte[] KeyID {
			get {
				return GetKeyID();
			}
		}

		public byte[] Issuer {
			get {
				return GetIssuer();
			}
		}

		public override SBCryptoProv.TElCustomCryptoObject Clone(SBCryptoProv.TElCPParameters Params = null) {
			// The result is a new object from the provider; this object's handle and certificate
			// are not carried over to it.
			SBCryptoProv.TElCustomCryptoObject Result = CryptoProvider.CreateObject(Params);
			var Obj = Result as TElPIVCardCryptoObject;
			
			return Result;
		}

		public override void Reset() {
			// Unlike the key's Reset, this clears the handle without calling DropObject, so the
			// card is not disconnected here.
			FHandle = IntPtr.Zero;
			SBUtils.__Global.SetLength(ref FKeyID, 0);
		}

		public override void Persistentiate(SBCryptoProv.TElCPParameters Params = null){
			// An object that has a handle counts as persisted and returns at once; one without a
			// handle throws error 88120.
			if (FHandle != IntPtr.Zero) {
				return;
			}
			
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88120, "Object has not been initialized");
		}

		public override void Update(SBCryptoProv.TElCPParameters Params = null){
		}

		public override void Commit(SBCryptoProv.TElCPParameters Params = null){
		}

		public override byte[] GetObjectProp(byte[] PropID, byte[] Default = null) {
			byte[] Result;
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_OBJPROP_SC_OBJ_HANDLE)) {
				// SetObjectProp reads this same property back with GetInt64PropFromBuffer from
				// offset 0.
				Result = SBCryptoProvUtils.__Global.GetBufferFromInt64((long) FHandle);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_OBJPROP_OBJECT_TYPE)) {
				// The object type is fixed at X.509 certificate, whatever the object holds.
				Result = SBCryptoProv.__Global.SB_OBJTYPE_X509CERTIFICATE;
			}
			else {
				Result = Default;
			}
			return Result;
		}

		public override void SetObjectProp(byte[] PropID, byte[] Value) {
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_OBJPROP_SC_OBJ_HANDLE)) {
				// Only the handle property can be set; any other ID is ignored without error.
				FHandle = (IntPtr) SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0);
			}
		}

		public override byte[] GetObjectAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null) {
			// No attributes are stored, so every lookup reports unprotected and returns the
			// caller's default.
			Protected = false;
			return Default;
		}

		public override void SetObjectAttribute(byte[] AttrID, byte[] AttrValue, bool Protected) {
		}

		public override byte[] GetData() {
			// Passes the certificate binary through CloneArray; requires FX509CertObj to be set.
			return SBUtils.__Global.CloneArray(FX509CertObj.CertificateBinary);
		}

		/// <summary>
		/// Stream export and both PutData overloads do nothing; the object's data comes only from
		/// its certificate.
		/// </summary>
		public override void GetData(System.IO.Stream Stream) {
		}

		public override void PutData(System.IO.Stream Data) {
		}

		public override void PutData(byte[] Data, int StartIndex, int Count) {
		}

		public TElPIVCardCryptoObject(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider) {
		}

		public override SBCryptoProv.TElCustomCryptoObject.MetaClass GetMetaClass() {
			return TElPIVCardCryptoObject.MetaClass.Instance;
		}

		public class MetaClass : TElSmartCardCryptoObject.MetaClass {

			/// <summary>
			/// Single shared MetaClass returned by Instance and GetMetaClass.
			/// </summary>
			static internal readonly MetaClass fInstance = new TElPIVCardCryptoObject.MetaClass();

			public MetaClass() : base() {
			}

			public static new MetaClass Instance {
				get {
					return fInstance;
				}
			}

			public override System.Type ActualType {
				get {
					return typeof(TElPIVCardCryptoObject);
				}
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				// Factory hook that builds a PIV card object bound to the given provider.
				return new TElPIVCardCryptoObject(CryptoProvider);
			}
		}
	}

	/// <summary>
	/// Card key whose public part comes from an attached certificate or an imported blob and whose
	/// key pairs are generated on the card; mode, secret import/export, algorithm change,
	/// persistence and signing/encryption preparation all throw.
	/// </summary>
	public class TElPIVCardCryptoKey : SBCryptoProvCard.TElSmartCardCryptoKey {

		/// <summary>
		/// Certificate that supplies the public blob, algorithm, bit size and key ID; having one
		/// also makes GetIsSecret true.
		/// </summary>
		protected internal SBX509.TElX509Certificate FX509CertObj;

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal void RefreshPublicKeyValues() {
			int n = 0;
			int x = 0;
			byte[] M = null;
			byte[] E = null;
			byte[] PubBlob = FPublicKeyBlob;
			// Decoding runs only when a public blob exists and the algorithm is 29697, the value
			// that Generate routes to GenerateRSA; otherwise FRSAM and FRSAE keep their earlier
			// contents.
			if ((PubBlob != null ? PubBlob.Length : 0) > 0 && Algorithm == 29697) {
						n = 0;
						x = 0;
						// The first pass uses empty buffers only to obtain n and x, which size the
						// buffers for the second pass.
						SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref E, ref n, ref E, ref x, ref M, FRawPublicKey);
						// If either length is not positive, both parameters are cleared rather
						// than left stale.
						if (( n <= 0 )||( x  <= 0 )) {
							SBUtils.__Global.SetLength(ref FRSAM, 0);
							SBUtils.__Global.SetLength(ref FRSAE, 0);
							return;
						}
						SBUtils.__Global.SetLength(ref FRSAM, n);
						SBUtils.__Global.SetLength(ref FRSAE, x);
						// The second pass fills the buffers, and the arrays are then cut to the n
						// and x it returns; if it fails, both are emptied so no half-decoded
						// values remain.
						if (SBRSA.__Global.DecodePublicKey(FPublicKeyBlob, ref FRSAM, ref n, ref FRSAE, ref x, ref M, FRawPublicKey))
						{
							SBUtils.__Global.SetLength(ref FRSAM, n);
							SBUtils.__Global.SetLength(ref FRSAE, x);
							TrimParams();
						} else {
							SBUtils.__Global.SetLength(ref FRSAM, 0);
							SBUtils.__Global.SetLength(ref FRSAE, 0);
						}
			}
		}

		/// <summary>
		/// Passes both RSA parameters through TrimParam; this runs after each successful decode and
		/// after card RSA generation.
		/// </summary>
		protected internal void TrimParams() {
			FRSAM = SBUtils.__Global.TrimParam(FRSAM);
			FRSAE = SBUtils.__Global.TrimParam(FRSAE);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal void ReloadPublicKeyInfo() {
			// Without a certificate nothing changes; with one, the private blob is emptied, so
			// GetIsExportable turns false, and the public blob is rebuilt from the certificate.
			if (!(FX509CertObj == null)) {
				SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
				SBUtils.__Global.SetLength(ref FPublicKeyBlob, 0);

				int Size = 0;
				// The first call with an empty blob reports the needed size, and the second call
				// fills the resized blob.
				FX509CertObj.GetPublicKeyBlob(ref FPublicKeyBlob, ref Size);
				if (Size > 0) {
					SBUtils.__Global.SetLength(ref FPublicKeyBlob, Size);
					FX509CertObj.GetPublicKeyBlob(ref FPublicKeyBlob, ref Size);
				}
				// The algorithm must be set before decoding, because RefreshPublicKeyValues
				// decodes only when it equals 29697.
				FAlgorithm = FX509CertObj.KeyMaterial.Algorithm;
				RefreshPublicKeyValues();
			}
		}

		[System.Security.SecurityCritical]  // auto-generated
		protected internal void GenerateRSA(int Bits, SBRDN.TElRelativeDistinguishedName Params) {
			byte[] M = null;
			byte[] E = null;
			// Assumes the provider is a TElSmartCardCryptoProvider; its card handle and this key's
			// handle, cast to uint, go to PivGenerateRSAKeyPair, which returns modulus M and
			// exponent E.
			long CardHandle = (long)(FCryptoProvider as TElSmartCardCryptoProvider).CardHandle;
			long KeyHandle = (long) FHandle;
			SBPIVKey.__Global.PivGenerateRSAKeyPair((IntPtr) CardHandle, (uint) KeyHandle, ref M, ref E);
			// The returned modulus and exponent are copied into the key's public fields before
			// the buffers are released.
			FRSAM = SBUtils.__Global.CloneArray(M);
			FRSAE = SBUtils.__Global.CloneArray(E);
			TrimParams();
			SBUtils.__Global.ReleaseArray(ref M);
			SBUtils.__Global.ReleaseArray(ref E);
		}

		[System.Security.SecurityCritical]  // auto-generated
		protected internal void GenerateECDSA(int Bits, byte[] CurveOID, SBRDN.TElRelativeDistinguishedName Params) {
			long AHandle = (long)(FCryptoProvider as TElSmartCardCryptoProvider).CardHandle;
			long KHandle = (long) FHandle;
			byte[] Q = null;
			// Bits chooses the card call: 256 and 384 each have their own call, and any other
			// value makes no card call.
			if (Bits == 256) {
				SBPIVKey.__Global.PivGenerateECDSA256KeyPair((IntPtr) AHandle, (uint) KHandle, ref Q);
			}
			else if (Bits == 384) {
				SBPIVKey.__Global.PivGenerateECDSA384KeyPair((IntPtr) AHandle, (uint) KHandle, ref Q);
			}
			SBUtils.__Global.ReleaseArray(ref Q);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal void AcquireObject(bool Token, byte[] InitialValue) {
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal override void DropObject() {
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal bool IsGenericSecret() {
			bool Result = default(bool);
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal byte[] GetKeyID() {
			byte[] Result;
			// Returns the certificate's signature when a certificate is attached, else an empty
			// array; the separate FKeyID set through SetKeyProp is what GetKeyProp returns
			// instead.
			if (!(FX509CertObj == null)) {
				Result = FX509CertObj.Signature;
			} else {
				Result = SBUtils.__Global.EmptyArray();
			}
			return Result;
		}

		/// <summary>
		/// Same string form as the object's handle: empty when no handle is set.
		/// </summary>
		protected internal override string GetKeyHandle() {
			string Result;
			if (FHandle != IntPtr.Zero) {
				Result = SBCryptoProvUtils.__Global.GetStringFromInt64((long) FHandle);
			} else {
				Result = "";
			}
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal override int GetECKeyBits() {
			int Result = default(int);
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override bool GetIsPublic() {
			return true;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override bool GetIsSecret() {
			bool Result;
			if (!(FX509CertObj == null)) {
				Result = true;
			} else {
				Result = false;
			}
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override bool GetIsExportable() {
			bool Result;
			byte[] PrivBlob = FPrivateKeyBlob;
			// Exportable only when the private blob is non-empty; ReloadPublicKeyInfo, Reset and
			// ClearSecret all empty it.
			if (PrivBlob != null) {
				Result = PrivBlob.Length > 0;
			} else {
				Result = false;
			}
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override bool GetIsPersistent() {
			return true;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override bool GetIsValid() {
			return true;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override int GetBits() {
			int Result;
			// The bit size is read from the certificate's public key; without a certificate it is
			// 0.
			if (!(FX509CertObj == null)) {
				Result = FX509CertObj.GetPublicKeySize();
			} else {
				Result = 0;
			}
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override int GetAlgorithm() {
			// FAlgorithm is set from the certificate by ReloadPublicKeyInfo and set to 32767 by
			// Reset.
			return FAlgorithm;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal override TElCustomCryptoKeyContainer GetKeyContainer() {
			return null;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override int GetMode() {
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override void SetMode(int Value) {
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override byte[] GetIV() {
			return FIV;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override void SetIV(byte[] Value) {
			// The IV and value setters pass their input through CloneArray, while the getters
			// return the stored field as is.
			FIV = SBUtils.__Global.CloneArray(Value);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override byte[] GetValue() {
			return FValue;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected override void SetValue(byte[] Value) {
			FValue = SBUtils.__Global.CloneArray(Value);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		protected internal override SBCryptoProv.TElCustomCryptoKey GetPublic() {
			SBCryptoProv.TElCustomCryptoKey Result = default(SBCryptoProv.TElCustomCryptoKey);
			return Result;
		}

		public override void Destroy() {
			// Same ref-through-local pattern as the object's Destroy, so the certificate is freed
			// before base teardown.
			object CertObj = FX509CertObj;
			SBUtils.__Global.FreeAndNil(ref CertObj);
			FX509CertObj = (SBX509.TElX509Certificate) CertObj;
			base.Destroy();
		}

		public byte[] KeyID {
			get {
				return GetKeyID();
			}
		}

		public IntPtr Handle {
			get {
				return FHandle;
			}
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void Reset() {
			// Drops the card object first, then returns the blob, EC, IV, ID and value fields to
			// empty defaults, sets FAlgorithm to 32767 and frees the certificate, leaving the key
			// with no handle.
			if (FHandle != IntPtr.Zero) {
				DropObject();
			}
			FHandle = IntPtr.Zero;
			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, 0);

			FRawPublicKey = true;
			FAlgorithm = 32767;
			FDisposeTokenObject = false;
			SBUtils.__Global.SetLength(ref FIV, 0);
			FInMemoryPublicKey = false;

			FCurveOID = SBUtils.__Global.EmptyArray();
			SBUtils.__Global.SetLength(ref FECQ, 0);
			SBUtils.__Global.SetLength(ref FECD, 0);
			FECDomainParameters.Reset();
			FECCompressPoints = false;
			FECHybridPoints = false;
			SBUtils.__Global.SetLength(ref FECQX, 0);
			SBUtils.__Global.SetLength(ref FECQY, 0);

			SBUtils.__Global.SetLength(ref FKeyID, 0);
			SBUtils.__Global.SetLength(ref FValue, 0);
			object CertObj = FX509CertObj;
			SBUtils.__Global.FreeAndNil(ref CertObj);
			FX509CertObj = (SBX509.TElX509Certificate) CertObj;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void Generate(int Bits, SBRDN.TElRelativeDistinguishedName Params = null, SBUtils.TSBProgressFunc ProgressFunc = null, object ProgressData = null) {
			// Symmetric and MAC algorithms are not generated on the card and throw 88066.
			int Alg = FAlgorithm;
			if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Alg) || SBConstants.__Global.IsMACAlgorithm(Alg)) {
				throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Feature not available");
			}
			
			// A positive MaxPublicKeySize caps Bits: with a cap of 2048, Bits 4096 throws 88071
			// and 2048 passes; a cap of 0 disables the check.
			if (FCryptoProvider != null && FCryptoProvider.Options.MaxPublicKeySize > 0 && Bits > FCryptoProvider.Options.MaxPublicKeySize) {
				throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88071, "Public key is too long");
			}

			// Algorithm, curve and handle are captured before Reset because Reset sets FAlgorithm
			// to 32767, empties FCurveOID and zeroes FHandle; only the handle is put back, because
			// both generate helpers read FHandle to address the card.
			Alg = FAlgorithm;
			byte[] Curve = FCurveOID;
			IntPtr KeyHandle = FHandle;
			Reset();
			FHandle = KeyHandle;
			// 29697 goes to RSA, and 29701 and 29702 go to ECDSA; any other algorithm leaves the
			// key reset with nothing generated.
			switch (Alg) {
				case 29697:
					GenerateRSA(Bits, Params);
					break;
				case 29702:
				case 29701:
					GenerateECDSA(Bits, Curve, Params);
					break;
			}
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ChangeAlgorithm(int Algorithm) {
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ImportPublic(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null) {
			// Resizes the blob to Size and copies exactly Size bytes from Buffer starting at
			// StartIndex, then derives the RSA values again; Buffer must hold StartIndex + Size
			// bytes.
			SBUtils.__Global.SetLength(ref FPublicKeyBlob, Size);
			SBUtils.__Global.SBMove(Buffer, StartIndex, FPublicKeyBlob, 0, FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0);
			RefreshPublicKeyValues();
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ImportSecret(byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null) {
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError("Feature not available");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null) {
			// Size-query protocol, for a 270-byte blob: Size 0 or a null Buffer sets Size to 270
			// and copies nothing; Size 300 copies 270 bytes to StartIndex and sets Size to 270;
			// Size 100 throws.
			if (Size == 0 || (Buffer == null)) {
				Size = FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0;
			} else if (Size >= (FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0)) {
				Size = FPublicKeyBlob != null ? FPublicKeyBlob.Length : 0;
				SBUtils.__Global.SBMove(FPublicKeyBlob, 0, Buffer, StartIndex, Size);
			} else {
				throw new SBCryptoProvCard.EElSmartCardCryptoProviderError("Buffer too small");
			}
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null) {
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override SBCryptoProv.TElCustomCryptoKey Clone(SBRDN.TElRelativeDistinguishedName Params = null) {
			// Relies on the provider's CreateKey returning a TElPIVCardCryptoKey for this
			// algorithm; otherwise Key is null and the assignments below throw.
			SBCryptoProv.TElCustomCryptoKey Result = CryptoProvider.CreateKey(FAlgorithm, 0, Params);
			TElPIVCardCryptoKey Key = Result as TElPIVCardCryptoKey;
			Key.FPrivateKeyBlob = SBUtils.__Global.CloneArray(FPrivateKeyBlob);
			Key.FPublicKeyBlob = SBUtils.__Global.CloneArray(FPublicKeyBlob);
			Key.FRawPublicKey = FRawPublicKey;
			Key.FRSAM = SBUtils.__Global.CloneArray(FRSAM);
			Key.FRSAE = SBUtils.__Global.CloneArray(FRSAE);
			Key.FDSAP = SBUtils.__Global.CloneArray(FDSAP);
			Key.FDSAQ = SBUtils.__Global.CloneArray(FDSAQ);
			Key.FDSAG = SBUtils.__Global.CloneArray(FDSAG);
			Key.FDSAY = SBUtils.__Global.CloneArray(FDSAY);
			Key.FIV = SBUtils.__Global.CloneArray(FIV);
			// The card handle is shared, not duplicated, so both keys address the same key on the
			// card.
			Key.FHandle = FHandle;
			Key.FKeyID = SBUtils.__Global.CloneArray(FKeyID);
			Key.FValue = SBUtils.__Global.CloneArray(FValue);
			if (FX509CertObj != null) {
				// The certificate is cloned into a new instance, so each key frees its own in
				// Destroy.
				Key.FX509CertObj = new SBX509.TElX509Certificate(null);
				FX509CertObj.Clone(Key.FX509CertObj, true);
			}
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override SBCryptoProv.TElCustomCryptoKey ClonePublic(SBRDN.TElRelativeDistinguishedName Params = null) {
			// A public clone is the same as a full clone, private blob included.
			return Clone(Params);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ClearPublic() {
			// Clearing the public part resets the whole key, including its handle and certificate.
			Reset();
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void ClearSecret() {
			// Only the private blob is cleared, which turns GetIsExportable false.
			SBUtils.__Global.SetLength(ref FPrivateKeyBlob, 0);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override byte[] GetKeyProp(byte[] PropID, byte[] Default = null) {
			// Property IDs that match nothing return null; Default is not consulted.
			byte[] Result = default(byte[]);
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_OBJPROP_SC_KEY_HANDLE)) {
				Result = SBCryptoProvUtils.__Global.GetBufferFromInt64((long) FHandle);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_KEYFORMAT)) {
				// Key format and hash algorithm are fixed answers, PKCS#1 and the SHA-256 OID,
				// whatever the key's algorithm.
				Result = SBCryptoProv.__Global.SB_KEYPROP_RSA_KEYFORMAT_PKCS1;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_HASH_ALGORITHM)) {
				Result = SBConstants.__Global.SB_OID_SHA256;
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_M)) {
				Result = SBUtils.__Global.CloneArray(FRSAM);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_RSA_E)) {
				Result = SBUtils.__Global.CloneArray(FRSAE);
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ID)) {
				return SBUtils.__Global.CloneArray(FKeyID);
			}
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void SetKeyProp(byte[] PropID, byte[] Value) {
			if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_OBJPROP_SC_KEY_HANDLE)) {
				// Setting the handle reloads public info from the attached certificate; with no
				// certificate, only the handle changes.
				FHandle = (IntPtr) SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0);
				ReloadPublicKeyInfo();
			}
			else if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_KEYPROP_ID)) {
				// GetKeyProp returns this stored ID, while the KeyID property reads the
				// certificate instead.
				FKeyID = SBUtils.__Global.CloneArray(Value);
			}
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override byte[] GetKeyAttribute(byte[] AttrID, ref bool Protected, byte[] Default = null) {
			byte[] Result = default(byte[]);
			return Result;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void SetKeyAttribute(byte[] AttrID, byte[] AttrValue, bool Protected) {
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void PrepareForEncryption(bool MultiUse = false) {
			// Signing and encryption preparation are not available on this key and throw 88066.
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Unsupported feature");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void PrepareForSigning(bool MultiUse = false) {
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Unsupported feature");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void CancelPreparation() {
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override bool AsyncOperationFinished() {
			// This class runs no asynchronous operations, so it always reports unfinished.
			return false;
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override bool Equals(SBCryptoProv.TElCustomCryptoKey Source, bool PublicOnly, SBRDN.TElRelativeDistinguishedName Params = null) {
			return base.Equals(Source, PublicOnly, Params);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override bool Matches(SBCryptoProv.TElCustomCryptoKey Source, SBRDN.TElRelativeDistinguishedName Params = null) {
			return base.Matches(Source, Params);
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void Persistentiate(SBRDN.TElRelativeDistinguishedName Params = null) {
			// Unlike the object's Persistentiate, the key's version always throws 88066.
			throw new SBCryptoProvCard.EElSmartCardCryptoProviderError(88066, "Feature not available");
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void Update(SBRDN.TElRelativeDistinguishedName Params = null) {
		}

		[System.Security.SecuritySafeCritical]  // auto-generated
		public override void Commit(SBRDN.TElRelativeDistinguishedName Params = null) {
		}

		public TElPIVCardCryptoKey(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider) {
		}

		public override SBCryptoProv.TElCustomCryptoKey.MetaClass GetMetaClass() {
			return TElPIVCardCryptoKey.MetaClass.Instance;
		}

		public class MetaClass : TElSmartCardCryptoKey.MetaClass {

			/// <summary>
			/// Single shared MetaClass returned by Instance and GetMetaClass.
			/// </summary>
			static internal readonly MetaClass fInstance = new TElPIVCardCryptoKey.MetaClass();

			public MetaClass() : base() {
			}

			public static new MetaClass Instance {
				get {
					return fInstance;
				}
			}

			public override System.Type ActualType {
				get {
					return typeof(TElPIVCardCryptoKey);
				}
			}

			public override object @new(SBCryptoProv.TElCustomCryptoProvider CryptoProvider) {
				// Factory hook that builds a PIV card key for the provider.
				return new TElPIVCardCryptoKey(CryptoProvider);
			}
		}
	}

}
