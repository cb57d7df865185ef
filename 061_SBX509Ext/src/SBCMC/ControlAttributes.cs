/*
 * Six CMC control attribute value types, each converting its own fields to and from ASN.1 bytes.
 * SaveToBuffer builds the encoding at StartIndex and reports through Size. Most types build a
 * SBASN1Tree tag tree: usually a SEQUENCE, a bare INTEGER for the authData type, and a raw OCTET
 * STRING for the popLinkRandom type. Most LoadFromBuffer methods parse the bytes into a tree,
 * check its shape tag by tag and throw EElCertificateRequestError on the first mismatch. GetOID
 * gives each type its identifier, and a nested MetaClass singleton lets code holding a
 * TElControlAttribute.MetaClass create the matching type through @new. Temporary trees are freed
 * in finally blocks, while objects held in fields are freed by Destroy.
 */
using System;

using SBASN1Tree;
using SBX509Ext;
using SBPKCS10;
using SBAlgorithmIdentifier;


namespace SBCMC
{
	/// <summary>
	/// Represents a confirmCertAcceptance control attribute.
	/// </summary>
	public class TElConfirmCertAcceptanceAttribute : TElControlAttribute
	{
		/// <summary>
		/// General name written as the first element of the encoded SEQUENCE. IssuerName stores the
		/// reference without copying, and Destroy frees whatever object is held here, so an
		/// assigned name is owned by this attribute afterwards.
		/// </summary>
		private TElGeneralName FIssuerName;
		/// <summary>
		/// Serial number held as an int and encoded as an ASN.1 INTEGER; it stays 0 until it is set
		/// or loaded.
		/// </summary>
		private int FSerialNumber;

		protected override byte [] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_CONFIRM_CERT_ACCEPTANCE;
		}

		private TElGeneralName GetIssuerName()
		{
			return FIssuerName;
		}

		private void SetIssuerName(TElGeneralName Value)
		{
			FIssuerName = Value;
		}

		private int GetSerialNumber()
		{
			return FSerialNumber;
		}

		private void SetSerialNumber(int Value)
		{
			FSerialNumber = Value;
		}

		public TElConfirmCertAcceptanceAttribute() : base()
		{
			FIssuerName = null;
			FSerialNumber = 0;
		}

		/// <summary>
		/// Frees the owned issuer name before the base cleanup. The null check lets an attribute
		/// that never received a name be destroyed.
		/// </summary>
		public override void  Destroy()
		{
			if (FIssuerName != null)
			{
				object Obj = FIssuerName;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FIssuerName = null;
			}
			base.Destroy();
		}

		/// <summary>
		/// Encodes SEQUENCE { issuer name, INTEGER serial }. IssuerName must be non-null here
		/// because SaveToTag is called on it. The success flag and Size come straight from the
		/// tree's own SaveToBuffer.
		/// </summary>
		public override bool  SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool  Result;
			TElASN1ConstrainedTag Tag;
			TElASN1SimpleTag Field;
			Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				Tag.TagId = 0x30;
                // AddField(false) appends a primitive child and returns its index, and GetField
                // fetches that child so SaveToTag can fill it in.
                Field = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				
				FIssuerName.SaveToTag( Field);
                Field = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				
				SBASN1Tree.__Global.ASN1WriteInteger(Field, FSerialNumber);
				
				Result = Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				// Runs in finally so the temporary tree is released even when SaveToTag or the
				// write throws. Result is assigned only on success, so an exception propagates
				// rather than returning a value.
				object Obj = Tag;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			
			return Result;
		}

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            TElASN1ConstrainedTag Subtag;

            try
            {
                if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                // The parsed root acts as a container for the top-level elements of the input, so
                // the attribute SEQUENCE must be its only child. A second top-level element makes
                // Count 2 and is rejected.
                if (Tag.Count != 1 || !Tag.GetField(0).IsConstrained)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                
                Subtag = (TElASN1ConstrainedTag)Tag.GetField(0);
                
                // Requires a constructed SEQUENCE of exactly two elements whose second is a
                // primitive INTEGER (0x02). The first element is validated by
                // TElGeneralName.LoadFromTag below.
                if (!Subtag.CheckType(0x30, true) ||
                    Subtag.Count != 2 ||
                    !Subtag.GetField(1).CheckType(0x02, false))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                // A fresh name object is created on every load. If LoadFromTag fails, FIssuerName
                // already refers to the new object, while FSerialNumber keeps its earlier value
                // because it is read afterwards.
                FIssuerName = new TElGeneralName();
                if (!FIssuerName.LoadFromTag(Subtag.GetField(0)))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");
                
                FSerialNumber = SBASN1Tree.__Global.ASN1ReadInteger
                    ((TElASN1SimpleTag)Subtag.GetField(1));
            }
            finally
            {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

        }
		
		/// <summary>
		/// Public read-only view of the protected GetOID override.
		/// </summary>
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
            
		}
		public TElGeneralName IssuerName
		{
			get
			{
				return GetIssuerName();
			}
			set
			{
				SetIssuerName(value);
			}
		}
		public int SerialNumber
		{
			get
			{
				return GetSerialNumber();
			}
			set
			{
				SetSerialNumber(value);
			}
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly TElConfirmCertAcceptanceAttribute.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElConfirmCertAcceptanceAttribute.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElConfirmCertAcceptanceAttribute);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElConfirmCertAcceptanceAttribute.MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TElConfirmCertAcceptanceAttribute();
			}
		}
		/// <summary>
		/// Returns the same singleton as MetaClass.Instance, so every instance of this type shares
		/// one metaclass object.
		/// </summary>
		public override TElControlAttribute.MetaClass GetMetaClass()
		{
			return TElConfirmCertAcceptanceAttribute.MetaClass.fInstance;
		}
	}

	/// <summary>
	/// Represents a trustedAnchors CMC control attribute. 
	/// </summary>
	public class TElPublishTrustAnchorsAttribute : TElControlAttribute
	{
		/// <summary>
		/// Sequence number encoded as the first INTEGER of the SEQUENCE.
		/// </summary>
		private int FSeqNumber;
		/// <summary>
		/// Algorithm identifier stored by reference through HashAlgorithm and freed by Destroy. It
		/// must be set before SaveToBuffer, which calls SaveToTag on it.
		/// </summary>
		private TElAlgorithmIdentifier FHashAlgorithm;
		/// <summary>
		/// Hash values, one OCTET STRING content per entry. The setter keeps the caller's array
		/// itself rather than a clone, and Destroy does not release it.
		/// </summary>
		private byte[][] FAnchorHashes;

		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_TRUSTED_ANCHORS;
		}
		
		private int GetSeqNumber()
		{
			return FSeqNumber;
		}
		
		private void SetSeqNumber(int Value)
		{
			FSeqNumber = Value;
		}
		
		private TElAlgorithmIdentifier GetHashAlgorithm()
		{
			return FHashAlgorithm;
		}
		
		private void SetHashAlgorithm(TElAlgorithmIdentifier Value)
		{
			FHashAlgorithm = Value;
		}
		
		private byte[][] GetAnchorHashes()
		{
			return FAnchorHashes;
		}
		
		private void SetAnchorHashes(byte[][] Value)
		{
			FAnchorHashes = Value;
		}
		
		public TElPublishTrustAnchorsAttribute() : base()
		{
			FSeqNumber = 0;
			FHashAlgorithm = null;
			// Starts with an empty array, so saving before any hashes are assigned writes an empty
			// inner SEQUENCE.
			SBUtils.__Global.SetLength(ref FAnchorHashes, 0);
		}

		public override void  Destroy()
		{
			if (FHashAlgorithm != null)
			{
				object Obj = FHashAlgorithm;
				SBUtils.__Global.FreeAndNil(ref Obj);
				FHashAlgorithm = null;
			}
			base.Destroy();
		}

		/// <summary>
		/// Encodes SEQUENCE { INTEGER seqNumber, AlgorithmIdentifier, SEQUENCE OF OCTET STRING }.
		/// For example, two hashes produce an inner SEQUENCE with two OCTET STRING children in
		/// array order.
		/// </summary>
		public override bool  SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool  Result;
			TElASN1ConstrainedTag Tag;
			TElASN1ConstrainedTag SubTag;
			TElASN1SimpleTag Field;
			int i;
			Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				Tag.TagId = 0x30;
                Field = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
				SBASN1Tree.__Global.ASN1WriteInteger(Field, FSeqNumber);
                // AddField(true) appends a constructed child, into which the algorithm identifier
                // writes its own structure.
                SubTag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				FHashAlgorithm.SaveToTag(SubTag);
                // The third child is a constructed tag retagged as a SEQUENCE to hold the hashes.
                SubTag = (TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true));
				SubTag.TagId = 0x30;
				// A null array is treated like an empty one and yields an empty inner SEQUENCE.
				for (i = 0; FAnchorHashes != null && i <= FAnchorHashes.Length - 1; i++)
				{
                    Field = (TElASN1SimpleTag)SubTag.GetField(SubTag.AddField(false));
					// WriteOctetString returns a complete OCTET STRING encoding (tag, length and
					// bytes), so the field's own header is switched off. Leaving it on would wrap
					// each hash a second time.
					Field.WriteHeader = false;
					Field.Content = SBASN1.__Global.WriteOctetString(FAnchorHashes[i]);
				}
				Result = Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				object Obj = Tag;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			return Result;
		}

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            TElASN1ConstrainedTag Subtag;
            TElASN1ConstrainedTag AnchorHashesTag;
            TElASN1SimpleTag field;

            int i;

            try
            {
                if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || Tag.Count != 1)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                Subtag = (TElASN1ConstrainedTag)Tag.GetField(0);
                // The root's only child must be a SEQUENCE of exactly three elements: a primitive
                // INTEGER, the algorithm identifier (validated by CreateFromTag), and a
                // constructed SEQUENCE of hashes.
                if (!Subtag.CheckType(0x30, true) ||
                    Subtag.Count != 3 || !Subtag.GetField(0).CheckType(0x02, false) ||
                    !Subtag.GetField(2).CheckType(0x30, true))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                FSeqNumber = SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)Subtag.GetField(0));
                // CreateFromTag builds a new object that replaces the FHashAlgorithm reference.
                FHashAlgorithm = TElAlgorithmIdentifier.CreateFromTag((TElASN1ConstrainedTag)Subtag.GetField(1));

                AnchorHashesTag = (TElASN1ConstrainedTag)Subtag.GetField(2);

                // The array is sized to the child count before the loop. An empty inner SEQUENCE
                // yields a zero-length array. A child that is not an OCTET STRING throws after the
                // earlier entries are already filled.
                SBUtils.__Global.SetLength(ref FAnchorHashes, AnchorHashesTag.Count);

                for (i = 0; i <= AnchorHashesTag.Count - 1; i++)
                {
                    field = (TElASN1SimpleTag)AnchorHashesTag.GetField(i);

                    if (!field.CheckType(0x04, false))
                        throw new EElCertificateRequestError("Control attribute values is corrupted");

                    // Stores only the content bytes, without tag or length. This matches what
                    // SaveToBuffer passes to WriteOctetString, so a save and load round trip gives
                    // back the same hashes.
                    FAnchorHashes[i] = field.Content;
                }
            }
            finally
            {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

        }
		
		public byte[] OID
		{
			get
			{
				return GetOID();
			}
		}
		public int SeqNumber
		{
			get
			{
				return GetSeqNumber();
			}
			set
			{
				SetSeqNumber(value);
			}
		}
		public TElAlgorithmIdentifier HashAlgorithm
		{
			get
			{
				return GetHashAlgorithm();
			}
			set
			{
				SetHashAlgorithm(value);
			}
		}
		public byte[][] AnchorHashes
		{
			get
			{
				return GetAnchorHashes();
			}
			set
			{
				SetAnchorHashes(value);
			}
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly TElPublishTrustAnchorsAttribute.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElPublishTrustAnchorsAttribute.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElPublishTrustAnchorsAttribute);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElPublishTrustAnchorsAttribute.MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TElPublishTrustAnchorsAttribute();
			}
		}
		public override TElControlAttribute.MetaClass GetMetaClass()
		{
			return TElPublishTrustAnchorsAttribute.MetaClass.fInstance;
		}
	}

	/// <summary>
	/// Represents an authData CMC control attribute. 
	/// </summary>
	public class TElAuthenticatedDataAttribute : TElControlAttribute
	{
		/// <summary>
		/// A single integer, encoded as a bare INTEGER with no surrounding SEQUENCE.
		/// </summary>
		private int FAuthPublish;

		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_AUTH_DATA;
		}
		
		private int GetAuthPublish()
		{
			return FAuthPublish;
		}
		
		private void SetAuthPublish(int Value)
		{
			FAuthPublish = Value;
		}
		
		public TElAuthenticatedDataAttribute() : base()
		{
			FAuthPublish = 0;
		}

		/// <summary>
		/// Writes only one primitive INTEGER element. For example, AuthPublish 5 becomes a single
		/// INTEGER tag holding 5.
		/// </summary>
		public override bool  SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool  Result;
			TElASN1SimpleTag Tag;
			Tag = TElASN1SimpleTag.CreateInstance();
			try
			{
				SBASN1Tree.__Global.ASN1WriteInteger(Tag, FAuthPublish);
				Result = Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				object Obj = Tag;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			return Result;
		}

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            TElASN1SimpleTag field;

            try
            {
                // As in the other loaders, the root wraps the top-level elements, so the lone
                // INTEGER must be its only child.
                if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || Tag.Count != 1)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                field = (TElASN1SimpleTag)Tag.GetField(0);

                // Only a primitive INTEGER (0x02) is accepted before the value is read into the
                // int field.
                if (!field.CheckType(0x02, false))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                FAuthPublish = SBASN1Tree.__Global.ASN1ReadInteger(field);
            }
            finally
            {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

        }

		public byte[] OID
		{
			get
			{
				return GetOID();
			}
		}
	
		public int AuthPublish
		{
			get
			{
				return GetAuthPublish();
			}
			set
			{
				SetAuthPublish(value);
			}
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly TElAuthenticatedDataAttribute.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElAuthenticatedDataAttribute.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElAuthenticatedDataAttribute);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElAuthenticatedDataAttribute.MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TElAuthenticatedDataAttribute();
			}
		}
		
		/// <summary>
		/// Returns the type's singleton metaclass built by its static constructor.
		/// </summary>
		public override TElControlAttribute.MetaClass GetMetaClass()
		{
			return TElAuthenticatedDataAttribute.MetaClass.fInstance;
		}
	}

	/// <summary>
	/// Represents the batchRequests CMC control attribute. 
	/// </summary>
	public class TElBatchRequestsAttribute : TElControlAttribute
	{
		/// <summary>
		/// Body part identifiers, encoded as a SEQUENCE of INTEGERs in array order.
		/// </summary>
		private int[] FBodyPartList;

		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_BATCH_REQUESTS;
		}
		
		private int[] GetBodyPartList()
		{
			return FBodyPartList;
		}
		
		/// <summary>
		/// Clones the incoming array, so later edits by the caller do not change this attribute.
		/// The getter, by contrast, hands out the internal array.
		/// </summary>
		private void SetBodyPartList(int[] Value)
		{
			FBodyPartList = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElBatchRequestsAttribute() : base()
		{
			SBUtils.__Global.SetLength(ref FBodyPartList, 0);
		}

		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FBodyPartList);
			base.Destroy();
		}

		/// <summary>
		/// Writes one INTEGER child per entry. For example, {1, 2} gives SEQUENCE { INTEGER 1,
		/// INTEGER 2 }, and a null or empty list gives an empty SEQUENCE.
		/// </summary>
		public override bool  SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool  Result;
			TElASN1ConstrainedTag Tag;
			TElASN1SimpleTag Field;
			int i;
			Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				
				Tag.TagId = 0x30;
				for (i = 0; FBodyPartList != null && i <= FBodyPartList.Length - 1; i++)
				{
                    Field = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
					SBASN1Tree.__Global.ASN1WriteInteger(Field, FBodyPartList[i]);
				}
				Result = Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				object Obj = Tag;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			
			return Result;
		}

        /// <summary>
        /// Accepts a SEQUENCE with any number of elements, including none. Each element must be a
        /// primitive INTEGER, or the load throws.
        /// </summary>
        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            TElASN1ConstrainedTag Subtag;
            TElASN1SimpleTag field;
            int i;

            try
            {
                if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || Tag.Count != 1)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                Subtag = (TElASN1ConstrainedTag)Tag.GetField(0);

                if (!Subtag.CheckType(0x30, true))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                // The list is resized before any element is checked. If element k fails, the list
                // already has the new length, and entries 0 to k-1 hold the values read.
                SBUtils.__Global.SetLength(ref FBodyPartList, Subtag.Count);

                for (i = 0; i <= Subtag.Count - 1; i++)
                {
                    field = (TElASN1SimpleTag)Subtag.GetField(i);

                    if (!field.CheckType(0x02, false))
                        throw new EElCertificateRequestError("Control attribute values is corrupted");

                    FBodyPartList[i] = SBASN1Tree.__Global.ASN1ReadInteger(field);
                }
            }
            finally
            {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }

        }

		public byte[] OID
		{
			get
			{
				return GetOID();
			}
		}
		
		public int[] BodyPartList
		{
			get
			{
				return GetBodyPartList();
			}
			set
			{
				SetBodyPartList(value);
			}
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly TElBatchRequestsAttribute.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElBatchRequestsAttribute.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElBatchRequestsAttribute);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElBatchRequestsAttribute.MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TElBatchRequestsAttribute();
			}
		}
		public override TElControlAttribute.MetaClass GetMetaClass()
		{
			return TElBatchRequestsAttribute.MetaClass.fInstance;
		}
	}

	/// <summary>
	/// Represents the batchResponses CMC control attribute. 
	/// </summary>
	public class TElBatchResponsesAttribute : TElControlAttribute
	{
		/// <summary>
		/// Same SEQUENCE OF INTEGER layout as the batchRequests attribute; the two types differ
		/// only in the OID they return.
		/// </summary>
		private int[] FBodyPartList;

		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_BATCH_RESPONSES;
		}
		
		private int[] GetBodyPartList()
		{
			return FBodyPartList;
		}
		
		private void SetBodyPartList(int[] Value)
		{
			// Clones the incoming array, so the caller keeps ownership of what it passed in.
			FBodyPartList = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElBatchResponsesAttribute() : base()
		{
			SBUtils.__Global.SetLength(ref FBodyPartList, 0);
		}

		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FBodyPartList);
			base.Destroy();
		}

		/// <summary>
		/// Writes one INTEGER per body part identifier in array order. A null list writes an empty
		/// SEQUENCE.
		/// </summary>
		public override bool  SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool  Result;
			TElASN1ConstrainedTag Tag;
			TElASN1SimpleTag Field;
			int i;
			Tag = TElASN1ConstrainedTag.CreateInstance();
			try
			{
				
				Tag.TagId = 0x30;
				for (i = 0; FBodyPartList != null && i <= FBodyPartList.Length - 1; i++)
				{
                    Field = (TElASN1SimpleTag)Tag.GetField(Tag.AddField(false));
					SBASN1Tree.__Global.ASN1WriteInteger(Field, FBodyPartList[i]);
				}
				Result = Tag.SaveToBuffer(ref Buffer, StartIndex, ref Size);
			}
			finally
			{
				object Obj = Tag;
				SBUtils.__Global.FreeAndNil(ref Obj);
			}
			
			return Result;
		}

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            TElASN1ConstrainedTag Tag = TElASN1ConstrainedTag.CreateInstance();
            TElASN1ConstrainedTag Subtag;
            TElASN1SimpleTag field;
            int i;

            try
            {
                if (!Tag.LoadFromBuffer(Buffer, StartIndex, Size) || Tag.Count != 1)
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                Subtag = (TElASN1ConstrainedTag)Tag.GetField(0);

                if (!Subtag.CheckType(0x30, true))
                    throw new EElCertificateRequestError("Control attribute values is corrupted");

                // The array is sized from the SEQUENCE's child count. An empty SEQUENCE leaves a
                // zero-length list rather than null.
                SBUtils.__Global.SetLength(ref FBodyPartList, Subtag.Count);

                for (i = 0; i <= Subtag.Count - 1; i++)
                {
                    field = (TElASN1SimpleTag)Subtag.GetField(i);

                    if (!field.CheckType(0x02, false))
                        throw new EElCertificateRequestError("Control attribute values is corrupted");

                    FBodyPartList[i] = SBASN1Tree.__Global.ASN1ReadInteger(field);
                }
            }
            finally
            {
                object Obj = Tag;
                SBUtils.__Global.FreeAndNil(ref Obj);
            }
        }

		public byte[] OID
		{
			get
			{
				return GetOID();
			}
		}
		
		public int[] BodyPartList
		{
			get
			{
				return GetBodyPartList();
			}
			set
			{
				SetBodyPartList(value);
			}
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly TElBatchResponsesAttribute.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElBatchResponsesAttribute.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElBatchResponsesAttribute);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElBatchResponsesAttribute.MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TElBatchResponsesAttribute();
			}
		}
		
		public override TElControlAttribute.MetaClass GetMetaClass()
		{
			return TElBatchResponsesAttribute.MetaClass.fInstance;
		}
	}

	/// <summary>
	/// Represents a popLinkRandom CMC control attribute.
	/// </summary>
	public class TElPopLinkRandomAttribute : TElControlAttribute
	{
		/// <summary>
		/// Random bytes carried as one OCTET STRING value; the setter clones them, and the loader
		/// stores the parsed content.
		/// </summary>
		private byte[] FPopLinkRandom;

		protected override byte[] GetOID()
		{
			return (byte[])SBConstants.__Global.SB_CMC_OID_POP_LINK_RANDOM;
		}
		
		private byte[] GetPopLinkRandom()
		{
			return FPopLinkRandom;
		}
		
		private void SetPopLinkRandom(byte[] Value)
		{
			FPopLinkRandom = SBUtils.__Global.CloneArray(Value);
		}
		
		public TElPopLinkRandomAttribute() : base()
		{
			// Starts empty, so saving before a value is assigned writes a zero-length OCTET
			// STRING.
			FPopLinkRandom = SBUtils.__Global.EmptyArray();
		}

		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FPopLinkRandom);
			base.Destroy();
		}

		/// <summary>
		/// Skips the tag tree and copies the full OCTET STRING encoding directly. For example, 20
		/// random bytes encode as 22 bytes (tag, one length byte, content). With Size 16, Size
		/// becomes 22 and Buffer is left untouched.
		/// </summary>
		public override bool  SaveToBuffer(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			bool  Result;
			byte[] buf;
			buf = SBASN1.__Global.WriteOctetString(FPopLinkRandom);
			try
			{
				// A null encoding counts as length 0, so it always fits and copies nothing.
				int Length = buf != null ? buf.Length : 0;
				if (Length > Size)
				{
					Size = Length;
					Result = false;
				}
				else
				{
					// The buffer is checked only against Size and written from StartIndex, so
					// the bytes land at the requested position. When the octet string does
					// not fit, the method returns false and sets Size to the length that is
					// needed.
					Size = Length;
					Result = true;
					SBUtils.__Global.SBMove(buf, 0, Buffer, StartIndex, Size);
				}
			}
			finally
			{
				// The temporary encoding is released whether or not the copy happened.
				SBUtils.__Global.ReleaseArray(ref buf);
			}
			return Result;
		}

        public override void LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
        {
            int tagId = 0;
            // Copies Size bytes from StartIndex and reads one primitive value, returning its
            // content and passing its tag back through tagId.
            byte[] buf = SBASN1Tree.__Global.ASN1ReadSimpleValue(SBStrUtils.__Global.SBCopy(Buffer, StartIndex, Size), ref tagId);
            // Only a non-empty OCTET STRING (0x04) is accepted. A zero-length value, which
            // SaveToBuffer can still write from an empty field, is rejected here.
            if (buf == null || buf.Length == 0 || tagId != 0x04)
                throw new EElCertificateRequestError("Control attribute values is corrupted");

            // Stores the content bytes returned by ASN1ReadSimpleValue, without tag or length.
            FPopLinkRandom = buf;

        }

		public byte[] OID
		{
			get
			{
				return GetOID();
			}
		}
		
		public byte[] PopLinkRandom
		{
			get
			{
				return GetPopLinkRandom();
			}
			set
			{
				SetPopLinkRandom(value);
			}
		}

		public new class MetaClass : TElControlAttribute.MetaClass
		{
			internal static readonly TElPopLinkRandomAttribute.MetaClass fInstance;
			public MetaClass() : base()
			{
			}
			
			public static TElPopLinkRandomAttribute.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
				
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElPopLinkRandomAttribute);
				}
				
			}
			
			static MetaClass()
			{
				fInstance = new TElPopLinkRandomAttribute.MetaClass();
			}
			
			public override System.Object @new()
			{
				return new TElPopLinkRandomAttribute();
			}
		}
		/// <summary>
		/// Returns the shared singleton built by the nested static constructor.
		/// </summary>
		public override TElControlAttribute.MetaClass GetMetaClass()
		{
			return TElPopLinkRandomAttribute.MetaClass.fInstance;
		}
	}
}
