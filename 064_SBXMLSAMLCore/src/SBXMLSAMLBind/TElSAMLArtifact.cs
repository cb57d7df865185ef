/*
 * Holds a SAML artifact as a 2-byte type code, a 2-byte endpoint index and two byte parts (source
 * ID and message handle), and converts it to and from its base64 text form. Initialize fills the
 * source ID from a hash of a URI and the message handle with 20 random bytes. SaveToBuffer packs
 * the fields big-endian in that order and base64-encodes them. LoadFromBuffer reverses this and
 * accepts only a 44-byte decoded artifact (2 + 2 + 20 + 20).
 */
using System;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSAMLCore;
using SBUtils;
using SBStrUtils;
using SBX509;
using SBRandom;
using SBEncoding;
using SBDictionary;
using SBHashFunction;

namespace SBXMLSAMLBind
{
	public class TElSAMLArtifact : TSBDisposableBase 
	{
		private ushort FTypeCode;
		private ushort FEndPointIndex;

		private byte[] FSourceID;
		private byte[] FMessageHandle;

		/// <summary>
		/// Builds a new array on each call: the source ID followed by the message handle, which is
		/// 40 bytes when both parts are 20 bytes long.
		/// </summary>
		private byte[] GetRemainingArtifact()
		{
			return SBUtils.__Global.SBConcatArrays(FSourceID, FMessageHandle);
		}

		private void SetSourceID(byte[] Value)
		{
			// A null value counts as length 0, so null and every length other than 20 raise
			// EElSAMLError.
			if (((Value == null) ? 0 : Value.Length) != 20)
				throw new EElSAMLError("Artifact part must be 20 bytes long");

			FSourceID = SBStrUtils.__Global.SBCopy(Value);
		}

		private void SetMessageHandle(byte[] Value)
		{
			if (((Value == null) ? 0 : Value.Length) != 20)
				throw new EElSAMLError("Artifact part must be 20 bytes long");

			FMessageHandle = SBStrUtils.__Global.SBCopy(Value);
		}
		/// <summary>
		/// Both parts start empty, so saving before Initialize or the setters emits only the 4-byte
		/// header.
		/// </summary>
		public TElSAMLArtifact()
		{
			FTypeCode = 0x0004;
			FEndPointIndex = 0x0000;
			FSourceID = SBUtils.__Global.EmptyArray();
			FMessageHandle = SBUtils.__Global.EmptyArray();
		}
		
		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FSourceID);
			SBUtils.__Global.ReleaseArray(ref FMessageHandle);
		}

		/// <summary>
		/// Size works both ways: on entry it is the room in Buf, and on return it is the length
		/// needed or written. A full 44-byte artifact encodes to 60 base64 characters, so a call
		/// with Size 0 only sets Size to 60 and returns without touching Buf. The caller then
		/// passes a buffer of at least 60 bytes and calls again.
		/// </summary>
		public void SaveToBuffer(ref byte[] Buf, ref int Size)
		{
			byte[] Arr;

			byte[] TypeCode = SBUtils.__Global.GetByteArrayFromWordBE(FTypeCode);
			byte[] EndPtrIdx = SBUtils.__Global.GetByteArrayFromWordBE(FEndPointIndex);
			byte[] Remaining = GetRemainingArtifact();
			Arr = SBUtils.__Global.SBConcatArrays(TypeCode, EndPtrIdx, Remaining);
			SBUtils.__Global.ReleaseArrays(ref TypeCode, ref EndPtrIdx, ref Remaining);

			string S = SBEncoding.__Global.Base64EncodeArray(Arr, false);
			SBUtils.__Global.ReleaseArray(ref Arr);
			Arr = SBUtils.__Global.BytesOfString(S);
			SBUtils.__Global.ReleaseString(ref S);

			if (Size < ((Arr == null) ? 0 : Arr.Length))
			{
				Size = (Arr == null) ? 0 : Arr.Length;
				SBUtils.__Global.ReleaseArray(ref Arr);
				return;
			}

			SBUtils.__Global.SBMove(Arr, 0, Buf, 0, (Arr == null) ? 0 : Arr.Length);
			Size = (Arr == null) ? 0 : Arr.Length;
		}

		public void LoadFromBuffer(byte[] Buffer)
		{
			byte[] Arr, Tmp1, Tmp2;
			
			string S = SBUtils.__Global.StringOfBytes(Buffer);
			Arr = SBEncoding.__Global.Base64DecodeArray(S);
			SBUtils.__Global.ReleaseString(ref S);

			// The offsets below follow the 44-byte layout: type code at 0, endpoint index at 2,
			// source ID at 4 and message handle at 24.
			if (((Arr == null) ? 0 : Arr.Length) != 44)
				throw new EElSAMLError("Wrong artifact format");

			Tmp1 = SBStrUtils.__Global.SBCopy(Arr, 0, 2);
			Tmp2 = SBStrUtils.__Global.SBCopy(Arr, 2, 2);

			FTypeCode = SBUtils.__Global.GetWordBEFromByteArray(Tmp1, 0);
			FEndPointIndex = SBUtils.__Global.GetWordBEFromByteArray(Tmp2, 0);
			FSourceID = SBStrUtils.__Global.SBCopy(Arr, 4, 20);
			FMessageHandle = SBStrUtils.__Global.SBCopy(Arr, 24, 20);
			
			SBUtils.__Global.ReleaseArrays(ref Arr, ref Tmp1, ref Tmp2);
		}
		
		/// <summary>
		/// The source ID is taken straight from the hash of the URI's UTF-8 bytes, bypassing
		/// SetSourceID's length check. The type code and endpoint index are left unchanged.
		/// </summary>
		public void Initialize(string URI)
		{
			byte[] Arr = SBStrUtils.__Global.StrToUTF8(URI);
			FSourceID = SBHashFunction.TElHashFunction.Hash(28929, Arr, 0, (Arr == null) ? 0 : Arr.Length);
			SBUtils.__Global.ReleaseArray(ref Arr);

			// Arr was released above, so it is sized to a fresh 20-byte buffer before being filled
			// with random bytes and kept as the message handle.
			SBUtils.__Global.SetLength(ref Arr, 20);
			SBRandom.__Global.SBRndGenerate(Arr, 0, (Arr == null) ? 0 : Arr.Length);
			FMessageHandle = Arr;
		}

		public ushort TypeCode
		{
			get
			{
				return FTypeCode;
			}
		}

		public ushort EndPointIndex
		{
			get
			{
				return FEndPointIndex;
			}
			set
			{
				FEndPointIndex = value;
			}
		}

		public byte[] RemainingArtifact
		{
			get
			{
				return GetRemainingArtifact();
			}
		}

		/// <summary>
		/// The getter hands out the stored array itself; the setter goes through the 20-byte length
		/// check.
		/// </summary>
		public byte[] SourceID
		{
			get
			{
				return FSourceID;
			}
			set
			{
				SetSourceID(value);
			}
		}

		public byte[] MessageHandle
		{
			get
			{
				return FMessageHandle;
			}
			set
			{
				SetMessageHandle(value);
			}
		}
}
}
