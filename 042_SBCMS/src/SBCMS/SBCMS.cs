using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBConstants;
using SBUtils;
using SBTypes;
using SBX509;
using SBASN1Tree;

namespace SBCMS {
#if KEPT_OUT_REPEAT // repeat of SBCMS.TElCMSProperty; the copy built is 061_SBX509Ext/src/SBCMS/TElCMSProperty.cs
	/// <summary>
	/// Base for a CMS signed or unsigned attribute. Included and Signed start false. Subclasses
	/// supply the attribute OID and its DER-encoded value.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElCMSProperty : TSBDisposableBase 
	{
		protected internal bool FIncluded;
		protected internal bool FSigned;
		protected internal byte[] FValue;
		/// <summary>
		/// The base returns an empty OID, so a subclass must override this to give the attribute an
		/// identity.
		/// </summary>
		protected internal virtual byte[] GetObjectID() 
		{
			return SBUtils.__Global.EmptyBuffer;
		}
		/* TElCMSProperty.GetObjectID */
		protected internal virtual byte[] GetValue() 
		{
			return SBUtils.__Global.EmptyBuffer;
		}
		/* TElCMSProperty.GetValue */
		protected internal virtual void SetValue(byte[] Value) 
		{
			// Stores a copy, so later changes to the caller's array do not reach the stored value.
			FValue = SBUtils.__Global.CloneBuffer(Value);
		}
		/* TElCMSProperty.SetValue */
		public TElCMSProperty() : base() 
		{
			FIncluded = false;
			FSigned = false;
		}
		/* Constructor TElCMSProperty.Create */
		public bool Included {
			get { return FIncluded; }
			set { FIncluded = value; }
		}
		public bool Signed {
			get { return FSigned; }
			set { FSigned = value; }
		}
	} /* TElCMSProperty */
#endif
	/// <summary>
	/// Signature policy attribute: either an implied policy, encoded as ASN.1 NULL, or an explicit
	/// policy made of an OID, the policy hash and optional qualifiers.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class TElCMSSignaturePolicy : TElCMSProperty 
	{
		private const byte SB_ASN1_NULL = 5;
		private const byte SB_ASN1_OBJECT = 6;
		private const byte SB_ASN1_SEQUENCE = 48;

		protected internal bool FImplied;
		protected internal byte[] FPolicyIdentifier;
		protected internal TElCMSHash FPolicyHash;
		protected internal ArrayList FQualifiers;
		protected internal override byte[] GetObjectID() 
		{
			return (byte[])SBConstants.__Global.SB_OID_SIGNATURE_POLICY;
		}
		/* TElCMSSignaturePolicy.GetObjectID */
		protected internal override byte[] GetValue() 
		{
			TElASN1ConstrainedTag MainTag = null;
			TElASN1ConstrainedTag Tag = null;
			TElASN1ConstrainedTag SubTag = null;		
			TElASN1SimpleTag STag = null;
			int I = 0;
			int Size = 0;

			byte[] result = null;
			if (!FImplied) 
			{
				MainTag = new TElASN1ConstrainedTag();
				try 
				{
					// Builds SEQUENCE { OID policyIdentifier, hash, SEQUENCE OF qualifier } in
					// that order, because a reader matches fields by position.
					MainTag.TagId = SB_ASN1_SEQUENCE;
					STag = MainTag.GetField(MainTag.AddField(false)) as TElASN1SimpleTag;
					STag.TagId = SB_ASN1_OBJECT;
					STag.Content = FPolicyIdentifier;
					Tag = MainTag.GetField(MainTag.AddField(true))
						as TElASN1ConstrainedTag;
					FPolicyHash.SaveToTag(Tag);
					// The qualifier SEQUENCE is written only when there are qualifiers,
					// because the optional field must be omitted or non-empty.
					if (QualifierCount > 0) 
					{
						Tag = MainTag.GetField(MainTag.AddField(true))
							as TElASN1ConstrainedTag;
						Tag.TagId = SB_ASN1_SEQUENCE;
						for (I = 0; I <= QualifierCount - 1; I++) 
						{
							SubTag = Tag.GetField(Tag.AddField(true)) 
								as TElASN1ConstrainedTag;
							this[I].SaveToTag(SubTag);
						}
					}
					// The first call, with an empty buffer, reports the needed length in Size. The
					// buffer is resized and the call repeated to fill it.
					MainTag.SaveToBuffer(ref result, ref Size);
					SBUtils.__Global.SetLength(ref result, Size);
					MainTag.SaveToBuffer(ref result, ref Size);
					SBUtils.__Global.SetLength(ref result, Size);
				}
				finally 
				{
					object tmp_1;
					tmp_1 = MainTag;
					SBUtils.__Global.FreeAndNil(ref tmp_1);
					MainTag = tmp_1 as TElASN1ConstrainedTag;
				}
			}
			else 
			{
				// Two bytes, NULL tag and zero length: the implied-policy form.
				SBUtils.__Global.SetLength(ref result, 2);
				result[0] = SB_ASN1_NULL;
				result[1] = 0;
			}
			return result;
		}
		/* TElCMSSignaturePolicy.GetValue */
		protected internal override void SetValue(byte[] Value) 
		{
			TElASN1ConstrainedTag Tag = null;
			TElASN1ConstrainedTag Tag1 = null;			
			int I = 0;

			Clear();
			Tag = new TElASN1ConstrainedTag();
			try 
			{
				if (!Tag.LoadFromBuffer(Value))
					throw new EElCMSError("Invalid signature policy");

				// The buffer must hold exactly one top-level element.
				if (Tag.Count != 1)
					throw new EElCMSError("Invalid signature policy");

				FImplied = Tag.GetField(0).CheckType(SB_ASN1_NULL, false);
				// An implied policy carries no other fields, so parsing stops here.
				if (FImplied)
					return;

				if (!Tag.GetField(0).CheckType(SB_ASN1_SEQUENCE, true))
					throw new EElCMSError("Invalid signature policy");

				Tag1 = Tag.GetField(0) as TElASN1ConstrainedTag;

				// Two fields are the identifier and hash. A third, optional one holds the
				// qualifiers. Anything else is rejected.
				if (Tag1.Count < 2 || Tag1.Count > 3)
					throw new EElCMSError("Invalid signature policy");

				if (!(Tag1.GetField(0).CheckType(SB_ASN1_OBJECT, false) && 
					Tag1.GetField(1).CheckType(SB_ASN1_SEQUENCE, true)))
					throw new EElCMSError("Invalid signature policy");

				FPolicyIdentifier = (Tag1.GetField(0) as TElASN1SimpleTag).Content;
				FPolicyHash.LoadFromTag(
					Tag1.GetField(1) as TElASN1ConstrainedTag);

				if (Tag1.Count == 3) 
				{
					if (!Tag1.GetField(2).CheckType(SB_ASN1_SEQUENCE, true))
						throw new EElCMSError("Invalid signature policy");
					Tag1 = Tag1.GetField(2) as TElASN1ConstrainedTag;
					for (I = 0; I <= Tag1.Count - 1; I++) 
					{
						if (!Tag1.GetField(I).CheckType(
							SB_ASN1_SEQUENCE, true))
							throw new EElCMSError("Invalid signature policy");
						// The qualifier is added before loading so the indexer can reach it. If it
						// fails to parse, it is dropped and the rest are still read, so a bad
						// qualifier never aborts the policy.
						int QualifierIndex = AddQualifier();
						try 
						{
							this[QualifierIndex].LoadFromTag(
								Tag1.GetField(I) as TElASN1ConstrainedTag);
						}
						catch
						{
							RemoveQualifier(QualifierIndex);
						}
					}
				}
			}
			finally 
			{
				object tmp_1;
				tmp_1 = Tag;
				SBUtils.__Global.FreeAndNil(ref tmp_1);
				Tag = tmp_1 as TElASN1ConstrainedTag;
			}
		}
		/* TElCMSSignaturePolicy.SetValue */
		protected internal int GetQualifierCount() 
		{
			return FQualifiers.Count;
		}
		/* TElCMSSignaturePolicy.GetQualifierCount */
		protected override void Dispose(bool Disposing) 
		{
			object tmp_1;
			object tmp_2;
			if (!FDisposed)
			{
				try 
				{
					if (Disposing) 
					{
						ClearQualifiers();
						tmp_1 = FQualifiers;
						SBUtils.__Global.FreeAndNil(ref tmp_1);
						FQualifiers = tmp_1 as ArrayList;
						tmp_2 = FPolicyHash;
						SBUtils.__Global.FreeAndNil(ref tmp_2);
						FPolicyHash = tmp_2 as TElCMSHash;
					}
				}
				finally 
				{
					base.Dispose(Disposing);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TElCMSSigPolicyQualifier GetQualifier(int Index) 
		{
			return FQualifiers[Index] as TElCMSSigPolicyQualifier;
		}
		/* TElCMSSignaturePolicy.GetQualifier */
		public TElCMSSignaturePolicy() : base() 
		{
			FQualifiers = new ArrayList();
			FPolicyHash = new TElCMSHash();
		}
		/* Constructor TElCMSSignaturePolicy.Create */
		public int AddQualifier() 
		{
			return FQualifiers.Add(new TElCMSSigPolicyQualifier());
		}
		/* TElCMSSignaturePolicy.AddQualifier */
		public void RemoveQualifier(int Index) 
		{
			FQualifiers.RemoveAt(Index);
		}
		/* TElCMSSignaturePolicy.RemoveQualifier */
		public void ClearQualifiers() 
		{
			FQualifiers.Clear();
		}
		/* TElCMSSignaturePolicy.ClearQualifiers */
		public void Clear() 
		{
			ClearQualifiers();
			FPolicyIdentifier = SBUtils.__Global.EmptyBuffer;
			FImplied = false;
			FPolicyHash.Clear();
		}
		/* TElCMSSignaturePolicy.Clear */
		public byte[] PolicyIdentifier {
			get { return FPolicyIdentifier; }
			set { FPolicyIdentifier = value; }
		}
		/// <summary>
		/// Read-only: callers change the hash in place instead of replacing it.
		/// </summary>
		public TElCMSHash PolicyHash {
			get { return FPolicyHash; }
		}
		[IndexerName("Qualifiers")]
		public TElCMSSigPolicyQualifier this[int Index] {
			get { return GetQualifier(Index); }
		}
		public int QualifierCount {
			get { return GetQualifierCount(); }
		}
		public bool Implied {
			get { return FImplied; }
			set { FImplied = value; }
		}
	}  /* TElCMSSignaturePolicy */
} //namespace
