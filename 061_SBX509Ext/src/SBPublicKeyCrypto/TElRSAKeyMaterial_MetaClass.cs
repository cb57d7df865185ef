/*
 * Provides the singleton factory for TElRSAKeyMaterial and the ASN.1 code that encodes and decodes
 * RSA-OAEP and RSA-PSS algorithm parameters. The readers parse with TElASN1ConstrainedTag. The
 * input must hold one element: either NULL, meaning all defaults, or a SEQUENCE of context-tagged
 * fields in ascending tag order with no repeats. Fields that are absent keep the defaults assigned
 * at entry. The writers build the same tree, leave out fields equal to those defaults, and
 * serialize it with a measure-then-fill pair of SaveToBuffer calls.
 */
using System;
using SBUtils;
using SBPublicKeyCrypto;
using SBConstants;
using SBASN1;
using SBASN1Tree;

namespace SBPublicKeyCrypto
{
public partial class TElRSAKeyMaterial
{
	/// <summary>
	/// Allows late instantiation of a TElRSAKeyMaterial object at runtime.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class MetaClass : TElPublicKeyMaterial.MetaClass
	{
		/// <summary>
		/// Universal ASN.1 tag bytes, where 0x30 is the constructed SEQUENCE form; the context tags
		/// 0xA0 to 0xA3 used below are constructed [0] to [3].
		/// </summary>
		private const byte ASN1_INTEGER = 0x02;
		private const byte ASN1_OCTSTR = 0x04;
		private const byte ASN1_NULL = 0x05;
		private const byte ASN1_OBJECT = 0x06;
		private const byte ASN1_SEQ = 0x30;

		/// <summary>
		/// Created once in the static constructor and shared by every caller, including the static
		/// helpers on TElRSAKeyMaterial.
		/// </summary>
		internal static readonly TElRSAKeyMaterial.MetaClass instance;
		protected internal MetaClass()
		{
		}

		public static TElRSAKeyMaterial.MetaClass Instance
		{
			get { return instance; }
		}

		static MetaClass()
		{
			instance = new TElRSAKeyMaterial.MetaClass();
		}

		public override System.Type ActualType
		{
			get { return typeof(TElRSAKeyMaterial); }
		}

		/// <summary>
		/// Returns true only when the whole structure is accepted; on false, the outputs may still
		/// hold values from fields parsed before the failure.
		/// </summary>
		public bool ReadOAEPParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int MGFHashAlgorithm, ref string StrLabel)
		{
			TElASN1ConstrainedTag t = default(TElASN1ConstrainedTag);
			TElASN1ConstrainedTag t1 = default(TElASN1ConstrainedTag);
			int i = 0;
			int j = 0;
			bool res = false;
			// Defaults are set before parsing, so a NULL parameter or a missing field leaves 28929
			// for both hashes and an empty label; WriteOAEPParams omits exactly these values.
			HashAlgorithm = 28929;
			MGFHashAlgorithm = 28929;
			StrLabel = "";
			t = new TElASN1ConstrainedTag();
			if (!t.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize))
				return res;
			if (t.Count != 1)
				return res;
			if (t.GetField(0).CheckType(ASN1_NULL, false))
			{
				res = true;
				return res;
			}
			if (!t.GetField(0).CheckType(ASN1_SEQ, true))
				return res;
			t1 = t.GetField(0) as TElASN1ConstrainedTag;
			if (t1.Count > 3)
				return res;
			// i records the last field position accepted (1 after [0], 2 after [1], 3 after [2]).
			// Each branch rejects a tag whose position has already passed, which forbids both
			// reordering and repeats. Example: [1] followed by [0] fails, because i is 2 when [0]
			// arrives.
			i = 0;
			j = 0;
			while (i < 3 && j < t1.Count)
			{
				t = t1.GetField(j) as TElASN1ConstrainedTag;
				j++;
				// Every context field must be constructed and wrap exactly one element.
				if (!t.IsConstrained || t.Count != 1)
					return res;
				if (t.TagId == 0xA0)
				{
					if (i > 0)
						return res;
					if (!t.GetField(0).IsConstrained)
						return res;
					// [0] is the hash identifier: a SEQUENCE of an OID and an optional NULL.
					t = t.GetField(0) as TElASN1ConstrainedTag;
					if (t.Count > 2 || t.Count < 1)
						return res;
					if (!t.GetField(0).CheckType(ASN1_OBJECT, false))
						return res;
					if (t.Count > 1 && !t.GetField(1).CheckType(ASN1_NULL, false))
						return res;
					HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID((t.GetField(0) as TElASN1SimpleTag).Content);
					i = 1;
				}
				else if (t.TagId == 0xA1)
				{
					if (i > 1)
						return res;
					if (!t.GetField(0).IsConstrained)
						return res;
					// [1] must name MGF1 and carry a nested hash identifier of the same shape as
					// [0].
					t = t.GetField(0) as TElASN1ConstrainedTag;
					if (t.Count != 2 || !t.GetField(0).CheckType(ASN1_OBJECT, false) || !t.GetField(1).CheckType(ASN1_SEQ, true))
						return res;
					if (!SBUtils.__Global.CompareContent((t.GetField(0) as TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_MGF1.Data))
						return res;
					t = t.GetField(1) as TElASN1ConstrainedTag;
					if (t.Count > 2 || t.Count < 1)
						return res;
					if (!t.GetField(0).CheckType(ASN1_OBJECT, false))
						return res;
					if (t.Count > 1 && !t.GetField(1).CheckType(ASN1_NULL, false))
						return res;
					MGFHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID((t.GetField(0) as TElASN1SimpleTag).Content);
					i = 2;
				}
				else if (t.TagId == 0xA2)
				{
					if (i > 2)
						return res;
					if (!t.GetField(0).CheckType(ASN1_SEQ, true))
						return res;
					// [2] must be the specified-source OID followed by an OCTET STRING, whose
					// bytes become the label string.
					t = t.GetField(0) as TElASN1ConstrainedTag;
					if (t.Count != 2 || !t.GetField(0).CheckType(ASN1_OBJECT, false))
						return res;
					if (!SBUtils.__Global.CompareContent((t.GetField(0) as TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED.Data))
						return res;
					if (!t.GetField(1).CheckType(ASN1_OCTSTR, false))
						return res;
					StrLabel = SBUtils.__Global.StringOfBytes((t.GetField(1) as TElASN1SimpleTag).Content);
					i = 3;
				}
				else
					return res;
			}
			// Getting here means every field present passed its checks; an empty SEQUENCE also
			// lands here and yields all defaults.
			return true;
		}

		/// <summary>
		/// Each argument equal to its default is left out, and if all are, the result is an encoded
		/// NULL rather than an empty SEQUENCE. Example: default hashes and the label "abc" produce
		/// a SEQUENCE holding only [2].
		/// </summary>
		public byte[] WriteOAEPParams(int HashAlgorithm, int MGFHashAlgorithm, string StrLabel)
		{
			TElASN1SimpleTag t = default(TElASN1SimpleTag);
			TElASN1ConstrainedTag t1 = default(TElASN1ConstrainedTag);
			TElASN1ConstrainedTag t2 = default(TElASN1ConstrainedTag);
			int i = 0;
			byte[] res = SBUtils.__Global.EmptyBuffer;
			t1 = new TElASN1ConstrainedTag();
			t1.TagId = ASN1_SEQ;
			if (HashAlgorithm != 28929)
			{
				t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = 0xA0;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_NULL;
			}
			if (MGFHashAlgorithm != 28929)
			{
				t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = 0xA1;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.SB_OID_MGF1.Data;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.GetOIDByHashAlgorithm(MGFHashAlgorithm);
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_NULL;
			}
			if ((StrLabel != null ? StrLabel.Length : 0) != 0)
			{
				t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = 0xA2;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.SB_OID_OAEP_SRC_SPECIFIED.Data;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OCTSTR;
				t.Content = SBUtils.__Global.BytesOfString(StrLabel);
			}
			i = 0;
			if (t1.Count == 0)
				res = SBASN1.__Global.WriteNULL();
			else
			{
				// The first SaveToBuffer with size 0 measures, the buffer is resized, and the
				// second writes; if the second call fails, the result is an empty buffer.
				t1.SaveToBuffer(ref res, ref i);
				SBUtils.__Global.SetLength(ref res, i);
				if (!t1.SaveToBuffer(ref res, ref i))
					res = SBUtils.__Global.EmptyBuffer;
			}
			return res;
		}

		/// <summary>
		/// Parses like ReadOAEPParams with a fourth tag, [3]; the MGF output is only ever left at
		/// its default.
		/// </summary>
		public bool ReadPSSParams(byte[] InBuffer, int InBufferStart, int InBufferSize, ref int HashAlgorithm, ref int SaltSize, ref int MGF, ref int MGFHashAlgorithm, ref int TrailerField)
		{
			TElASN1ConstrainedTag t = default(TElASN1ConstrainedTag);
			TElASN1ConstrainedTag t1 = default(TElASN1ConstrainedTag);
			int i = 0;
			int j = 0;
			bool res = false;
			HashAlgorithm = 28929;
			SaltSize = 20;
			MGF = 513;
			MGFHashAlgorithm = 28929;
			TrailerField = 1;
			t = new TElASN1ConstrainedTag();
			t.LoadFromBuffer(InBuffer, InBufferStart, InBufferSize);
			if (t.Count != 1)
				return res;
			if (t.GetField(0).CheckType(ASN1_NULL, false))
			{
				res = true;
				return res;
			}
			if (!t.GetField(0).CheckType(ASN1_SEQ, true))
				return res;
			t1 = t.GetField(0) as TElASN1ConstrainedTag;
			if (t1.Count > 3)
				return res;
			i = 0;
			j = 0;
			// The loop stops when all four positions are used or the SEQUENCE runs out; i moves to
			// 1 through 4 as [0] through [3] are accepted.
			while (i < 4 && j < t1.Count)
			{
				t = t1.GetField(j) as TElASN1ConstrainedTag;
				j++;
				if (!t.IsConstrained || t.Count != 1)
					return res;
				if (t.TagId == 0xA0)
				{
					if (i > 0)
						return res;
					if (!t.GetField(0).IsConstrained)
						return res;
					t = t.GetField(0) as TElASN1ConstrainedTag;
					if (t.Count > 2 || t.Count < 1)
						return res;
					if (!t.GetField(0).CheckType(ASN1_OBJECT, false))
						return res;
					if (t.Count > 1 && !t.GetField(1).CheckType(ASN1_NULL, false))
						return res;
					HashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID((t.GetField(0) as TElASN1SimpleTag).Content);
					i = 1;
				}
				else if (t.TagId == 0xA1)
				{
					if (i > 1)
						return res;
					if (!t.GetField(0).IsConstrained)
						return res;
					t = t.GetField(0) as TElASN1ConstrainedTag;
					if (t.Count != 2 || !t.GetField(0).CheckType(ASN1_OBJECT, false) || !t.GetField(1).CheckType(ASN1_SEQ, true))
						return res;
					if (!SBUtils.__Global.CompareContent((t.GetField(0) as TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_MGF1.Data))
						return res;
					t = t.GetField(1) as TElASN1ConstrainedTag;
					if (t.Count > 2 || t.Count < 1)
						return res;
					if (!t.GetField(0).CheckType(ASN1_OBJECT, false))
						return res;
					if (t.Count > 1 && !t.GetField(1).CheckType(ASN1_NULL, false))
						return res;
					MGFHashAlgorithm = SBConstants.__Global.GetHashAlgorithmByOID((t.GetField(0) as TElASN1SimpleTag).Content);
					i = 2;
				}
				else if (t.TagId == 0xA2)
				{
					if (i > 2)
						return res;
					// [2] holds the salt size directly as an INTEGER, with no SEQUENCE wrapper.
					if (!t.GetField(0).CheckType(ASN1_INTEGER, false))
						return res;
					SaltSize = SBASN1Tree.__Global.ASN1ReadInteger(t.GetField(0) as TElASN1SimpleTag);
					i = 3;
				}
				else if (t.TagId == 0xA3)
				{
					if (i > 3)
						return res;
					if (!t.GetField(0).CheckType(ASN1_INTEGER, false))
						return res;
					TrailerField = SBASN1Tree.__Global.ASN1ReadInteger(t.GetField(0) as TElASN1SimpleTag);
					// Any trailer value other than 1 fails the whole parse, although TrailerField
					// keeps the value that was read.
					if (TrailerField != 1)
						return res;
					i = 4;
				}
				else
					return res;
			}
			return true;
		}

		/// <summary>
		/// Returns an empty buffer for any MGF code other than 513. A non-default hash is written
		/// twice, once as [0] and once as the MGF1 hash inside [1]. The salt [2] is always written,
		/// and [3] only when the trailer is not 1. Example: default hash, salt 32 and trailer 1
		/// give a SEQUENCE holding just [2] INTEGER 32.
		/// </summary>
		public byte[] WritePSSParams(int HashAlgorithm, int SaltSize, int MGFAlgorithm, int TrailerField)
		{
			TElASN1SimpleTag t = default(TElASN1SimpleTag);
			TElASN1ConstrainedTag t1 = default(TElASN1ConstrainedTag);
			TElASN1ConstrainedTag t2 = default(TElASN1ConstrainedTag);
			int i = 0;
			byte[] res = SBUtils.__Global.EmptyBuffer;
			if (MGFAlgorithm != 513)
				return res;
			t1 = new TElASN1ConstrainedTag();
			t1.TagId = ASN1_SEQ;
			if (HashAlgorithm != 28929)
			{
				t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = 0xA0;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_NULL;
			}
			if (HashAlgorithm != 28929)
			{
				t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = 0xA1;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.SB_OID_MGF1.Data;
				t2 = t2.GetField(t2.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = ASN1_SEQ;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_OBJECT;
				t.Content = SBConstants.__Global.GetOIDByHashAlgorithm(HashAlgorithm);
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_NULL;
			}
			t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
			t2.TagId = 0xA2;
			t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
			t.TagId = ASN1_INTEGER;
			SBASN1Tree.__Global.ASN1WriteInteger(t, SaltSize);
			if (TrailerField != 1)
			{
				t2 = t1.GetField(t1.AddField(true)) as TElASN1ConstrainedTag;
				t2.TagId = 0xA3;
				t = t2.GetField(t2.AddField(false)) as TElASN1SimpleTag;
				t.TagId = ASN1_INTEGER;
				SBASN1Tree.__Global.ASN1WriteInteger(t, TrailerField);
			}
			i = 0;
			// Measure-then-fill serialization as in WriteOAEPParams, so a failed second pass
			// yields an empty buffer.
			t1.SaveToBuffer(ref res, ref i);
			SBUtils.__Global.SetLength(ref res, i);
			if (!t1.SaveToBuffer(ref res, ref i))
				res = SBUtils.__Global.EmptyBuffer;
			return res;
		}

		/// <summary>
		/// Factory for late creation; the parameterless form leaves it to the constructor to handle
		/// the missing provider.
		/// </summary>
		public override object @new() { return new TElRSAKeyMaterial(); }

		public override object @new(SBCryptoProv.TElCustomCryptoProvider Prov) { return new TElRSAKeyMaterial(Prov); }
	}
}
}
