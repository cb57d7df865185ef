/*
 * Defines seven control attributes for certificate-management requests. Each is a subclass of
 * TElControlAttribute that names its OID through GetOID and converts one payload to and from DER.
 * The identity proof, POP link witness, data return and sender nonce attributes each hold one byte
 * array written as a bare OCTET STRING. The transaction identifier holds an int written as an
 * INTEGER, and the two V2 attributes hold two algorithm identifiers plus a witness inside a
 * SEQUENCE. LoadFromBuffer throws EElCertificateRequestError when the encoding has the wrong
 * shape, and each class exposes a singleton MetaClass so generic code can create the matching
 * subclass.
 */
using System;
using SBAlgorithmIdentifier;
using SBASN1Tree;
using SBConstants;
using SBPKCS10;
using SBStrUtils;
using SBUtils;
using SBX509;

namespace SBCMC
{
	/// <summary>
	/// Holds a hash algorithm, a MAC algorithm and witness bytes, written as a three-member
	/// SEQUENCE in that order; the algorithm identifiers belong to the attribute once they are
	/// assigned or loaded.
	/// </summary>
	public class TElIdentityProofV2Attribute : TElControlAttribute
	{
		
		/// <summary>
		/// Owned by the attribute: Destroy frees it, so an identifier assigned through HashAlgID
		/// must not be freed by the caller as well.
		/// </summary>
		private TElAlgorithmIdentifier FHashAlgID;
		
		private TElAlgorithmIdentifier FMacAlgID;
		
		/// <summary>
		/// Witness content without the OCTET STRING tag and length; it starts as an empty array.
		/// </summary>
		private byte[] FWitness;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_IDENTITY_PROOF_V2;
		}
		
		private TElAlgorithmIdentifier GetHashAlgID()
		{
			return FHashAlgID;
		}
		
		private void SetHashAlgID(TElAlgorithmIdentifier Value)
		{
			// Stores the reference as given, unlike SetWitness, which clones; the object is then
			// freed together with the attribute in Destroy.
			FHashAlgID = Value;
		}
		
		private TElAlgorithmIdentifier GetMacAlgID()
		{
			return FMacAlgID;
		}
		
		private void SetMacAlgID(TElAlgorithmIdentifier Value)
		{
			FMacAlgID = Value;
		}
		
		private byte[] GetWitness()
		{
			return FWitness;
		}
		
		private void SetWitness(byte[] Value)
		{
			// Cloning means later changes to the caller's array do not alter the stored witness.
			FWitness = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElIdentityProofV2Attribute()
		{
			FHashAlgID = null;
			FMacAlgID = null;
			FWitness = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			object dummy;
			if (FHashAlgID != null)
			{
				// FreeAndNil takes a ref object, so the field goes through an object variable, and
				// the nil result is cast back to clear the field.
				dummy = FHashAlgID;
				SBUtils.__Global.FreeAndNil(ref dummy);
				FHashAlgID = (TElAlgorithmIdentifier) dummy;
			}
			if (FMacAlgID != null)
			{
				dummy = FMacAlgID;
				SBUtils.__Global.FreeAndNil(ref dummy);
				FMacAlgID = (TElAlgorithmIdentifier) dummy;
			}
			base.Destroy();
		}
		
		/// <summary>
		/// Builds a SEQUENCE (tag 48) holding the hash identifier, the MAC identifier and the
		/// witness, then serializes it into Buffer from StartIndex. Both identifiers must be set
		/// before calling, because SaveToTag is called on each. Size and the return value come from
		/// V.SaveToBuffer.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			TElASN1ConstrainedTag V;
			TElASN1ConstrainedTag C;
			TElASN1SimpleTag Cnt;
			
			object varas;
			V = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				V.TagId = 48;
				// AddField(true) appends a constrained child and returns its index; GetField
				// fetches that child so the identifier can write its own SEQUENCE into it.
				C = (TElASN1ConstrainedTag) V.GetField(V.AddField(true));
				FHashAlgID.SaveToTag(C);
				C = (TElASN1ConstrainedTag) V.GetField(V.AddField(true));
				FMacAlgID.SaveToTag(C);
				Cnt = (TElASN1SimpleTag) V.GetField(V.AddField(false));
				// The WriteOctetString result is put in as Content, so the child's own header is
				// switched off to keep the tag and length from being written twice.
				Cnt.WriteHeader = false;
				Cnt.Content = SBASN1.__Global.WriteOctetString(FWitness);
				Result = V.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				// The temporary tree is freed whether serialization returned or threw.
				varas = V;
				SBUtils.__Global.FreeAndNil(ref varas);
				V = (TElASN1ConstrainedTag) varas;
			}
			return Result;
		}
		
		/// <summary>
		/// Parses the layout written by SaveToBuffer. The buffer must decode to exactly one
		/// top-level element, and that element must be a constrained tag with three children.
		/// </summary>
		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			TElASN1ConstrainedTag Seq;
			TElASN1ConstrainedTag Members;
			TElASN1ConstrainedTag C;
			TElASN1SimpleTag Cn;
			
			object varas;
			
			Seq = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				// Seq serves as a container, so Count is the number of top-level elements; any
				// extra element after the SEQUENCE makes Count differ from 1 and is rejected.
				if (!Seq.LoadFromBuffer(Buffer, StartIndex, Size) || Seq.Count != 1)
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				if (!(Seq.GetField(0).IsConstrained))
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				Members = (TElASN1ConstrainedTag) Seq.GetField(0);
				// Checks both order and kind: a constrained tag 48 (SEQUENCE) twice, then a
				// primitive tag 4 (OCTET STRING). A missing, extra or reordered member throws
				// before any field is changed.
				if (Members.Count != 3 || !(Members.GetField(0).CheckType(48, true))
					|| !(Members.GetField(1).CheckType(48, true)) || !(Members.GetField(2).CheckType(4, false)))
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				C = (TElASN1ConstrainedTag) Members.GetField(0);
				// CreateFromTag returns identifier objects that are stored in the fields and freed
				// later in Destroy.
				FHashAlgID = TElAlgorithmIdentifier.CreateFromTag(C);
				C = (TElASN1ConstrainedTag) Members.GetField(1);
				FMacAlgID = TElAlgorithmIdentifier.CreateFromTag(C);
				Cn = (TElASN1SimpleTag) Members.GetField(2);
				// Content is the octet bytes without their header, the same form the Witness
				// property exposes.
				FWitness = Cn.Content;
			}
			finally
			{
				varas = Seq;
				SBUtils.__Global.FreeAndNil(ref varas);
				Seq = (TElASN1ConstrainedTag) varas;
			}
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public TElAlgorithmIdentifier HashAlgID
		{
			get
			{
				return this.GetHashAlgID();
			}
			
			set
			{
				this.SetHashAlgID(value);
			}
			
		}
		
		public TElAlgorithmIdentifier MacAlgID
		{
			get
			{
				return this.GetMacAlgID();
			}
			
			set
			{
				this.SetMacAlgID(value);
			}
			
		}
		
		public byte[] Witness
		{
			get
			{
				return this.GetWitness();
			}
			
			set
			{
				this.SetWitness(value);
			}
			
		}
		
		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElIdentityProofV2Attribute);
				}
			}

			/// <summary>
			/// The static constructor creates the single shared descriptor that Instance and
			/// GetMetaClass return.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}
			public override Object @new()
			{
				return new TElIdentityProofV2Attribute();
			}
		}
		
		 /// <summary>
		 /// Every instance of this class returns the same shared descriptor.
		 /// </summary>
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
	
	/// <summary>
	/// Carries one opaque byte string, written as a single OCTET STRING with no enclosing SEQUENCE.
	/// </summary>
	public class TElIdentityProofAttribute : TElControlAttribute
	{
		
		/// <summary>
		/// Starts empty. The setter stores a clone, and LoadFromBuffer stores the decoded value.
		/// </summary>
		private byte[] FIdentifyProof;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_IDENTITY_PROOF;
		}
		
		private byte[] GetIdentifyProof()
		{
			return FIdentifyProof;
		}
		
		private void SetIdentityProof(byte[] Value)
		{
			// The clone keeps the stored proof independent of the caller's array.
			FIdentifyProof = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElIdentityProofAttribute()
		{
			FIdentifyProof = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			// Releases the proof array before the base teardown runs.
			SBUtils.__Global.ReleaseArray(ref FIdentifyProof);
			base.Destroy();
		}
		
		/// <summary>
		/// Encodes the proof as an OCTET STRING and copies it to Buffer at StartIndex. When Size is
		/// too small, nothing is written, Size is set to the needed length and false is returned,
		/// so a caller can first ask for the length. Example: a 20-byte proof encodes to 22 bytes
		/// (tag, one length byte, 20 content bytes); with Size 16 the call returns false and Size
		/// becomes 22.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			byte[] Content;
			
			Content = SBASN1.__Global.WriteOctetString(FIdentifyProof);
			try
			{
				// A null encoding counts as zero bytes here and in the assignments below.
				if (((Content != null)?Content.Length:0) > Size)
				{
					Size = (Content != null)?Content.Length:0;
					Result = false;
					return Result;
				}
				// On success Size reports the number of bytes written.
				Size = (Content != null)?Content.Length:0;
				Result = true;
				// Only Size is checked, not Buffer.Length, so Buffer must have room for Size bytes
				// starting at StartIndex.
				SBUtils.__Global.SBMove(Content, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				// The temporary encoding is released on both the early-return path and the success
				// path.
				SBUtils.__Global.ReleaseArray(ref Content);
			}
			return Result;
		}
		
		/// <summary>
		/// Copies the Size-byte region, reads one simple ASN.1 value from the start of the copy and
		/// keeps that value's content as the proof.
		/// </summary>
		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			int Pos = 0;
			byte[] Val;
			
			Val = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size), ref Pos);
			// A null or empty value, or a read that leaves Pos at any value other than 4, counts
			// as corrupted, so an empty proof is rejected here.
			if (Val == null || Val.Length == 0 || Pos != 4)
			{
				throw new EElCertificateRequestError("Control attribute values is corrupted");
			}
			
			FIdentifyProof = Val;
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public byte[] IdentifyProof
		{
			get
			{
				return this.GetIdentifyProof();
			}
			
			set
			{
				this.SetIdentityProof(value);
			}
			
		}

		/// <summary>
		/// Descriptor that lets generic code create a TElIdentityProofAttribute from its metaclass.
		/// </summary>
		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElIdentityProofAttribute);
				}
			}

			/// <summary>
			/// Creates the shared singleton once, before its first use.
			/// </summary>
			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new()
			{
				return new TElIdentityProofAttribute();
			}
		}
		
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
	
	/// <summary>
	/// Same three-member SEQUENCE layout as TElIdentityProofV2Attribute, except that the first
	/// identifier names the key generation algorithm instead of a hash.
	/// </summary>
	public class TElPopLinkWitnessV2Attribute : TElControlAttribute
	{
		
		/// <summary>
		/// Owned once assigned or loaded: Destroy frees it.
		/// </summary>
		private TElAlgorithmIdentifier FKeyGenAlgID;
		
		/// <summary>
		/// Owned like FKeyGenAlgID and freed in Destroy.
		/// </summary>
		private TElAlgorithmIdentifier FMacAlgID;
		
		private byte[] FWitness;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_POP_LINK_WITNESS_V2;
		}
		
		private TElAlgorithmIdentifier GetKeyGenAlgID()
		{
			return FKeyGenAlgID;
		}
		
		private void SetKeyGenAlgID(TElAlgorithmIdentifier Value)
		{
			FKeyGenAlgID = Value;
		}
		
		private TElAlgorithmIdentifier GetMacAlgID()
		{
			return FMacAlgID;
		}
		
		private void SetMacAlgID(TElAlgorithmIdentifier Value)
		{
			FMacAlgID = Value;
		}
		
		private byte[] GetWitness()
		{
			return FWitness;
		}
		
		private void SetWitness(byte[] Value)
		{
			// Cloned, so the caller can reuse its array without affecting the witness.
			FWitness = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElPopLinkWitnessV2Attribute()
		{
			FKeyGenAlgID = null;
			FMacAlgID = null;
			FWitness = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			object dummy;
			if (FKeyGenAlgID != null)
			{
				// Goes through an object variable because FreeAndNil needs a ref object; the cast
				// back clears the field.
				dummy = FKeyGenAlgID;
				SBUtils.__Global.FreeAndNil(ref dummy);
				FKeyGenAlgID = (TElAlgorithmIdentifier) dummy;
			}
			if (FMacAlgID != null)
			{
				dummy = FMacAlgID;
				SBUtils.__Global.FreeAndNil(ref dummy);
				FMacAlgID = (TElAlgorithmIdentifier) dummy;
			}
			base.Destroy();
		}
		
		/// <summary>
		/// Members are written as key generation identifier, then MAC identifier, then witness,
		/// which is the order LoadFromBuffer checks. Both identifiers must be assigned first,
		/// because SaveToTag is called on each.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			TElASN1ConstrainedTag V;
			TElASN1ConstrainedTag C;
			TElASN1SimpleTag Cnt;
			
			object varas;
			
			V = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				V.TagId = 48;
				C = (TElASN1ConstrainedTag) V.GetField(V.AddField(true));
				FKeyGenAlgID.SaveToTag(C);
				C = (TElASN1ConstrainedTag) V.GetField(V.AddField(true));
				FMacAlgID.SaveToTag(C);
				Cnt = (TElASN1SimpleTag) V.GetField(V.AddField(false));
				// The header is turned off because the WriteOctetString output already holds the
				// tag and length.
				Cnt.WriteHeader = false;
				Cnt.Content = SBASN1.__Global.WriteOctetString(FWitness);
				Result = V.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				varas = V;
				SBUtils.__Global.FreeAndNil(ref varas);
				V = (TElASN1ConstrainedTag) varas;
			}
			
			return Result;
		}
		
		/// <summary>
		/// Rejects any buffer that is not one constrained element whose children are SEQUENCE,
		/// SEQUENCE and OCTET STRING, throwing before the fields are touched.
		/// </summary>
		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			TElASN1ConstrainedTag Seq;
			TElASN1ConstrainedTag Members;
			TElASN1ConstrainedTag C;
			TElASN1SimpleTag Cn;

			object varas;
			
			Seq = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				// Count must be 1; trailing top-level data is treated as corruption.
				if (!Seq.LoadFromBuffer(Buffer, StartIndex, Size) || Seq.Count != 1)
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				if (!(Seq.GetField(0).IsConstrained))
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				Members = (TElASN1ConstrainedTag) Seq.GetField(0);
				if (Members.Count != 3 || !(Members.GetField(0).CheckType(48, true))
					|| !(Members.GetField(1).CheckType(48, true)) || !(Members.GetField(2).CheckType(4, false)))
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				C = (TElASN1ConstrainedTag) Members.GetField(0);
				// The identifier from CreateFromTag is stored in the field and freed in Destroy.
				FKeyGenAlgID = TElAlgorithmIdentifier.CreateFromTag(C);
				C = (TElASN1ConstrainedTag) Members.GetField(1);
				FMacAlgID = TElAlgorithmIdentifier.CreateFromTag(C);
				Cn = (TElASN1SimpleTag) Members.GetField(2);
				// Keeps the OCTET STRING content without its header.
				FWitness = Cn.Content;
			}
			finally
			{
				// The parse tree is freed on both the success path and the exception paths.
				varas = Seq;
				SBUtils.__Global.FreeAndNil(ref varas);
				Seq = (TElASN1ConstrainedTag) varas;
			}
		}
		
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public TElAlgorithmIdentifier KeyGenAlgID
		{
			get
			{
				return this.GetKeyGenAlgID();
			}
			
			set
			{
				this.SetKeyGenAlgID(value);
			}
			
		}
		
		public TElAlgorithmIdentifier MacAlgID
		{
			get
			{
				return this.GetMacAlgID();
			}
			
			set
			{
				this.SetMacAlgID(value);
			}
			
		}
		
		public byte[] Witness
		{
			get
			{
				return this.GetWitness();
			}
			
			set
			{
				this.SetWitness(value);
			}
			
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElPopLinkWitnessV2Attribute);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new()
			{
				return new TElPopLinkWitnessV2Attribute();
			}
		}
		
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
	
	/// <summary>
	/// Holds the witness as a single OCTET STRING; encoding and parsing mirror
	/// TElIdentityProofAttribute.
	/// </summary>
	public class TElPopLinkWitnessAttribute : TElControlAttribute
	{
		
		private byte[] FPopLinkWitness;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_POP_LINK_WITNESS;
		}
		
		private byte[] GetPopLinkWitness()
		{
			return FPopLinkWitness;
		}
		
		private void SetPopLinkWitness(byte[] Value)
		{
			// The clone keeps the stored witness independent of the caller's array.
			FPopLinkWitness = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElPopLinkWitnessAttribute()
		{
			FPopLinkWitness = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FPopLinkWitness);
			base.Destroy();
		}
		
		/// <summary>
		/// Returns false with Size set to the encoded length when the given space is too short.
		/// Otherwise it copies the encoding to Buffer at StartIndex and sets Size to the number of
		/// bytes written.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			byte[] Content;
			
			Content = SBASN1.__Global.WriteOctetString(FPopLinkWitness);
			try
			{
				if (((Content != null)?Content.Length:0) > Size)
				{
					Size = (Content != null)?Content.Length:0;
					Result = false;
					return Result;
				}
				Size = (Content != null)?Content.Length:0;
				Result = true;
				SBUtils.__Global.SBMove(Content, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				// Frees the temporary encoding whichever path returns.
				SBUtils.__Global.ReleaseArray(ref Content);
			}
			return Result;
		}
		
		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			int Pos = 0;
			byte[] Val;
			
			// SBCopy takes the Size bytes from StartIndex so the reader starts at offset 0 of the
			// copy; Pos then reports how far it read.
			Val = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size), ref Pos);
			// Empty or unreadable values, and any Pos other than 4, are rejected as corrupted.
			if (Val == null || Val.Length == 0 || Pos != 4)
			{
				throw new EElCertificateRequestError("Control attribute values is corrupted");
			}

			FPopLinkWitness = Val;
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public byte[] PopLinkWitness
		{
			get
			{
				return this.GetPopLinkWitness();
			}
			
			set
			{
				this.SetPopLinkWitness(value);
			}
			
		}

		/// <summary>
		/// Descriptor for TElPopLinkWitnessAttribute, returned by GetMetaClass.
		/// </summary>
		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElPopLinkWitnessAttribute);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new()
			{
				return new TElPopLinkWitnessAttribute();
			}
		}
		
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
	
	
	/// <summary>
	/// Carries arbitrary data as one OCTET STRING, using the same layout as the other single-value
	/// attributes.
	/// </summary>
	public class TElDataReturnAttribute : TElControlAttribute
	{
		
		private byte[] FDataReturn;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_DATA_RETURN;
		}
		
		private byte[] GetDataReturn()
		{
			return FDataReturn;
		}
		
		private void SetDataReturn(byte[] Value)
		{
			// Stores a clone of the value, not the caller's array.
			FDataReturn = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElDataReturnAttribute()
		{
			FDataReturn = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FDataReturn);
			base.Destroy();
		}
		
		/// <summary>
		/// Example: a 3-byte value encodes to 5 bytes. With Size 5 or more, those bytes go to
		/// Buffer from StartIndex to StartIndex + 4 and Size becomes 5; with Size 4, nothing is
		/// copied, Size becomes 5 and the result is false.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			byte[] Content;
			
			Content = SBASN1.__Global.WriteOctetString(FDataReturn);
			try
			{
				if (((Content != null)?Content.Length:0) > Size)
				{
					Size = (Content != null)?Content.Length:0;
					Result = false;
					return Result;
				}
				Size = (Content != null)?Content.Length:0;
				Result = true;
				SBUtils.__Global.SBMove(Content, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Content);
			}
			return Result;
		}
		
		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			int Pos = 0;
			byte[] Val;
			
			// Reads one simple value from a copy of the region; the checks below decide whether it
			// is accepted.
			Val = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size), ref Pos);
			// The value must be non-empty and Pos must equal 4 after the read; otherwise the data
			// is rejected.
			if (Val == null || Val.Length == 0 || Pos != 4)
			{
				throw new EElCertificateRequestError("Control attribute values is corrupted");
			}
			
			FDataReturn = Val;
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public byte[] DataReturn
		{
			get
			{
				return this.GetDataReturn();
			}
			
			set
			{
				this.SetDataReturn(value);
			}
			
		}

		/// <summary>
		/// Descriptor for TElDataReturnAttribute with a shared singleton instance.
		/// </summary>
		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElDataReturnAttribute);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new()
			{
				return new TElDataReturnAttribute();
			}
		}
		
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
	
	/// <summary>
	/// Carries an integer transaction identifier encoded as a single ASN.1 INTEGER. It holds no
	/// arrays or owned objects, so it does not override Destroy.
	/// </summary>
	public class TElTransactionIdentifierAttribute : TElControlAttribute
	{
		
		/// <summary>
		/// Defaults to 0 until it is set or loaded.
		/// </summary>
		private int FTransactionId;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_TRANSACTION_ID;
		}
		
		private int GetTransactionId()
		{
			return FTransactionId;
		}
		
		private void SetTransactionId(int Value)
		{
			FTransactionId = Value;
		}
		
		public TElTransactionIdentifierAttribute()
		{
			FTransactionId = 0;
		}
		
		/// <summary>
		/// Writes the INTEGER through a temporary simple tag; Size and the return value come from
		/// that tag's SaveToBuffer.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			TElASN1SimpleTag Value;

			object @as;
			Value = TElASN1SimpleTag.CreateInstance();
			try
			{
				// Fills the tag from FTransactionId through the shared INTEGER writer.
				SBASN1Tree.__Global.ASN1WriteInteger(Value, FTransactionId);
				Result = Value.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				@as = Value;
				SBUtils.__Global.FreeAndNil(ref @as);
				Value = (TElASN1SimpleTag) @as;
			}
			return Result;
		}
		
		/// <summary>
		/// Expects exactly one top-level element. That element is read as a simple tag and must be
		/// a primitive INTEGER (tag 2) before its value is taken.
		/// </summary>
		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			TElASN1ConstrainedTag Seq;
			TElASN1SimpleTag C;

			object @as;
			Seq = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				if (!Seq.LoadFromBuffer(Buffer, StartIndex, Size) || Seq.Count != 1)
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				C = (TElASN1SimpleTag) Seq.GetField(0);
				// Tag 2 without the constrained flag is the only form accepted.
				if (!(C.CheckType(2, false)))
				{
					throw new EElCertificateRequestError("Control attribute values is corrupted");
				}
				// The field changes only after every check passes; if any check throws, it keeps
				// its old value.
				FTransactionId = SBASN1Tree.__Global.ASN1ReadInteger(C);
			}
			finally
			{
				@as = Seq;
				SBUtils.__Global.FreeAndNil(ref @as);
				Seq = (TElASN1ConstrainedTag) @as;
			}
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public int TransactionId
		{
			get
			{
				return this.GetTransactionId();
			}
			
			set
			{
				this.SetTransactionId(value);
			}
			
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElTransactionIdentifierAttribute);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new()
			{
				return new TElTransactionIdentifierAttribute();
			}
		}
		
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
	
	/// <summary>
	/// Holds the sender nonce bytes as one OCTET STRING.
	/// </summary>
	public class TElSenderNonceAttribute : TElControlAttribute
	{
		
		private byte[] FNonce;
		
		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_SENDER_NONCE;
		}
		
		private byte[] GetNonce()
		{
			return FNonce;
		}
		
		private void SetNonce(byte[] Value)
		{
			// The clone keeps the stored nonce independent of the caller's array.
			FNonce = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElSenderNonceAttribute()
		{
			FNonce = SBUtils.__Global.EmptyArray();
		}
		
		public override void  Destroy()
		{
			// Releases the nonce array before the base teardown runs.
			SBUtils.__Global.ReleaseArray(ref FNonce);
			base.Destroy();
		}
		
		/// <summary>
		/// Uses the same size query as the other single-value attributes: if Size is too small it
		/// returns false with the needed length in Size, and otherwise it copies the encoded nonce
		/// to Buffer at StartIndex.
		/// </summary>
		public override bool SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool Result;
			byte[] Content;
			
			Content = SBASN1.__Global.WriteOctetString(FNonce);
			try
			{
				if (((Content != null)?Content.Length:0) > Size)
				{
					Size = (Content != null)?Content.Length:0;
					Result = false;
					return Result;
				}
				Size = (Content != null)?Content.Length:0;
				Result = true;
				SBUtils.__Global.SBMove(Content, 0, Buffer, StartIndex, Size);
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Content);
			}
			return Result;
		}

		public override void  LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			int Pos = 0;
			byte[] Val;
			
			// Reads one simple value from a copy of the Size bytes at StartIndex.
			Val = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size), ref Pos);
			// A missing or empty nonce, or any Pos other than 4 after the read, throws as
			// corrupted data.
			if (Val == null || Val.Length == 0 || Pos != 4)
			{
				throw new EElCertificateRequestError("Control attribute values is corrupted");
			}
			
			FNonce = Val;
		}
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
			
		}
		
		public byte[] Nonce
		{
			get
			{
				return this.GetNonce();
			}
			
			set
			{
				this.SetNonce(value);
			}
			
		}
		
		/// <summary>
		/// Descriptor for TElSenderNonceAttribute; its singleton is created in the static
		/// constructor.
		/// </summary>
		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly MetaClass fInstance;
			public MetaClass()
			{}

			public static MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElSenderNonceAttribute);
				}
			}

			static MetaClass()
			{
				fInstance = new MetaClass();
			}

			public override Object @new()
			{
				return new TElSenderNonceAttribute();
			}
		}
		
		 /// <summary>
		 /// Returns the shared descriptor for this class.
		 /// </summary>
		 public override TElControlAttribute.MetaClass GetMetaClass()
		 {
		    return MetaClass.fInstance;
		 }
	}
}
