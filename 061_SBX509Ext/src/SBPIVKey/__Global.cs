using System;
using System.IO;
using System.IO.Compression;

namespace SBPIVKey
{
	/// <summary>
	/// PIV card commands (NIST SP 800-73-4) over a card connection of SBSCWin: application select,
	/// data objects (CHUID, slot certificates), PIN verification, on-card key generation and the
	/// card management key. Each returns 0 on success, a PC/SC code when the exchange failed, or
	/// the card's status word (e.g. 0x6A82) when the card refused.
	/// </summary>
	public class __Global
	{
		/// The key slots: PIV authentication, digital signature, key management, card authentication.
		public static readonly IntPtr[] PIV_KEY_HANDLES_ARR = { (IntPtr)0x9A, (IntPtr)0x9C, (IntPtr)0x9D, (IntPtr)0x9E };

		static readonly byte[] PIV_AID = { 0xA0, 0x00, 0x00, 0x03, 0x08, 0x00, 0x00, 0x10, 0x00 };
		const uint SW_OK = 0x9000;
		const uint SW_FUNC_NOT_SUPPORTED = 0x6A81;
		const byte PIV_CARD_MANAGEMENT_KEY = 0x9B;

		/// <summary>
		/// Sends Command and collects the whole response (following 61xx with GET RESPONSE);
		/// returns 0, the PC/SC code or the status word.
		/// </summary>
		static uint Exchange(IntPtr Card, byte[] Command, ref byte[] Data)
		{
			MemoryStream Collected = new MemoryStream();
			byte[] Resp = null;
			for (int i = 0; i < 256; i++)
			{
				uint Res = SBSCWin.__Global.SCTransmit(Card, Command, ref Resp);
				if (!SBSCWin.__Global.SCSuccess(Res))
					return Res;
				if (Resp.Length < 2)
					return SW_FUNC_NOT_SUPPORTED;
				Collected.Write(Resp, 0, Resp.Length - 2);
				uint SW = (uint)((Resp[Resp.Length - 2] << 8) | Resp[Resp.Length - 1]);
				if ((SW >> 8) != 0x61)
				{
					Data = Collected.ToArray();
					return (SW == SW_OK) ? 0 : SW;
				}
				Command = new byte[] { 0x00, 0xC0, 0x00, 0x00, (byte)(SW & 0xFF) };
			}
			return SW_FUNC_NOT_SUPPORTED;
		}

		/// <summary>
		/// Sends a command with Body (in chained parts of up to 255 bytes, CLA 10 on all but the
		/// last) and Le = 00 when ExpectData; Data receives the response.
		/// </summary>
		static uint Command(IntPtr Card, byte Ins, byte P1, byte P2, byte[] Body, bool ExpectData, ref byte[] Data)
		{
			int Len = (Body != null) ? Body.Length : 0;
			int Pos = 0;
			do
			{
				int Part = Math.Min(255, Len - Pos);
				bool Last = Pos + Part >= Len;
				MemoryStream S = new MemoryStream();
				S.Write(new byte[] { (byte)(Last ? 0x00 : 0x10), Ins, P1, P2 }, 0, 4);
				if (Part > 0)
				{
					S.WriteByte((byte)Part);
					S.Write(Body, Pos, Part);
				}
				if (Last && ExpectData)
					S.WriteByte(0);
				Pos += Part;
				uint Res = Exchange(Card, S.ToArray(), ref Data);
				if ((Res != 0) || Last)
					return Res;
			}
			while (true);
		}

		/// <summary>
		/// A BER-TLV: tag bytes, length (short or 81/82 form), value.
		/// </summary>
		static byte[] Tlv(int Tag, byte[] Value)
		{
			MemoryStream S = new MemoryStream();
			if (Tag > 0xFFFF) S.WriteByte((byte)(Tag >> 16));
			if (Tag > 0xFF) S.WriteByte((byte)(Tag >> 8));
			S.WriteByte((byte)Tag);
			int L = Value.Length;
			if (L < 0x80) S.WriteByte((byte)L);
			else if (L < 0x100) { S.WriteByte(0x81); S.WriteByte((byte)L); }
			else { S.WriteByte(0x82); S.WriteByte((byte)(L >> 8)); S.WriteByte((byte)L); }
			S.Write(Value, 0, L);
			return S.ToArray();
		}

		/// <summary>
		/// The value of the first TLV with Tag among the TLVs of Data (one level), or null.
		/// </summary>
		static byte[] FindTag(byte[] Data, int Tag)
		{
			int i = 0;
			while ((Data != null) && (i < Data.Length))
			{
				int T = Data[i++];
				if ((T & 0x1F) == 0x1F)
					do { if (i >= Data.Length) return null; T = (T << 8) | Data[i]; } while ((Data[i++] & 0x80) != 0);
				if (i >= Data.Length) return null;
				int L = Data[i++];
				if (L == 0x81) { if (i >= Data.Length) return null; L = Data[i++]; }
				else if (L == 0x82) { if (i + 1 >= Data.Length) return null; L = (Data[i] << 8) | Data[i + 1]; i += 2; }
				else if (L > 0x82) return null;
				if (i + L > Data.Length) return null;
				if (T == Tag)
					return SBUtils.__Global.CloneArray(Data, i, L);
				i += L;
			}
			return null;
		}

		/// <summary>
		/// Reads a PIV data object (GET DATA) and returns the content of its 53 container.
		/// </summary>
		static uint GetData(IntPtr Card, int ObjectTag, ref byte[] Content)
		{
			byte[] Tag = { (byte)(ObjectTag >> 16), (byte)(ObjectTag >> 8), (byte)ObjectTag };
			byte[] Resp = null;
			uint Res = Command(Card, 0xCB, 0x3F, 0xFF, Tlv(0x5C, Tag), true, ref Resp);
			if (Res != 0)
				return Res;
			Content = FindTag(Resp, 0x53);
			return (Content != null) ? 0 : SW_FUNC_NOT_SUPPORTED;
		}

		public static int PivSelectDefaultApplication(IntPtr Card)
		{
			byte[] Resp = null;
			return (int)Command(Card, 0xA4, 0x04, 0x00, PIV_AID, true, ref Resp);
		}

		/// <summary>
		/// The card's unique ID: the GUID of its CHUID, or the whole CHUID when it has none.
		/// </summary>
		public static uint PivGetCHUID(IntPtr Card, ref byte[] CardID)
		{
			byte[] CHUID = null;
			uint Res = GetData(Card, 0x5FC102, ref CHUID);
			if (Res == 0)
				CardID = FindTag(CHUID, 0x34) ?? CHUID;
			return Res;
		}

		/// <summary>
		/// The certificate in the key slot KeyRef (9A, 9C, 9D or 9E), or null when the slot holds
		/// none.
		/// </summary>
		public static SBX509.TElX509Certificate PivGetAuthX509Cert(IntPtr Card, uint KeyRef)
		{
			int ObjectTag;
			switch (KeyRef)
			{
				case 0x9A: ObjectTag = 0x5FC105; break;
				case 0x9C: ObjectTag = 0x5FC10A; break;
				case 0x9D: ObjectTag = 0x5FC10B; break;
				case 0x9E: ObjectTag = 0x5FC101; break;
				default: return null;
			}
			byte[] Content = null;
			if (GetData(Card, ObjectTag, ref Content) != 0)
				return null;
			byte[] Der = FindTag(Content, 0x70);
			byte[] Info = FindTag(Content, 0x71);
			if ((Der == null) || (Der.Length == 0))
				return null;
			// CertInfo bit 0: the certificate is gzip-compressed.
			if ((Info != null) && (Info.Length > 0) && ((Info[0] & 1) != 0))
			{
				MemoryStream Plain = new MemoryStream();
				using (GZipStream Z = new GZipStream(new MemoryStream(Der), CompressionMode.Decompress))
					Z.CopyTo(Plain);
				Der = Plain.ToArray();
			}
			SBX509.TElX509Certificate Cert = new SBX509.TElX509Certificate(null);
			try
			{
				Cert.LoadFromBuffer(Der);
			}
			catch (Exception)
			{
				Cert.Free();
				throw;
			}
			return Cert;
		}

		/// <summary>
		/// Asks the card (VERIFY with no data) whether the PIN still has to be presented; Tries
		/// receives the tries left when it does.
		/// </summary>
		public static bool PivIsVerifyNeeded(IntPtr Card, ref byte Tries)
		{
			byte[] Resp = null;
			uint Res = Command(Card, 0x20, 0x00, 0x80, null, false, ref Resp);
			if ((Res & 0xFFF0) == 0x63C0)
				Tries = (byte)(Res & 0x0F);
			return Res != 0;
		}

		/// <summary>
		/// Presents the PIN (VERIFY, key reference 80): up to 8 characters, padded with FF.
		/// </summary>
		public static uint PivVerifyCardApp(IntPtr Card, string PIN)
		{
			byte[] Pin = System.Text.Encoding.ASCII.GetBytes(PIN ?? "");
			if (Pin.Length > 8)
				return 0x6A80;
			byte[] Body = new byte[8];
			for (int i = 0; i < 8; i++)
				Body[i] = (i < Pin.Length) ? Pin[i] : (byte)0xFF;
			byte[] Resp = null;
			return Command(Card, 0x20, 0x00, 0x80, Body, false, ref Resp);
		}

		/// <summary>
		/// GENERATE ASYMMETRIC KEY PAIR in slot KeyRef; returns the public key template (7F49).
		/// </summary>
		static uint Generate(IntPtr Card, uint KeyRef, byte Alg, ref byte[] PublicKey)
		{
			byte[] Resp = null;
			uint Res = Command(Card, 0x47, 0x00, (byte)KeyRef, Tlv(0xAC, Tlv(0x80, new byte[] { Alg })), true, ref Resp);
			if (Res == 0)
				PublicKey = FindTag(Resp, 0x7F49);
			return (Res == 0) && (PublicKey == null) ? SW_FUNC_NOT_SUPPORTED : Res;
		}

		public static uint PivGenerateRSAKeyPair(IntPtr Card, uint KeyRef, ref byte[] M, ref byte[] E)
		{
			byte[] Pub = null;
			uint Res = Generate(Card, KeyRef, 0x07, ref Pub);
			if (Res == 0)
			{
				M = FindTag(Pub, 0x81);
				E = FindTag(Pub, 0x82);
			}
			return Res;
		}

		static uint GenerateEC(IntPtr Card, uint KeyRef, byte Alg, ref byte[] Q)
		{
			byte[] Pub = null;
			uint Res = Generate(Card, KeyRef, Alg, ref Pub);
			if (Res == 0)
				Q = FindTag(Pub, 0x86);
			return Res;
		}

		public static uint PivGenerateECDSA256KeyPair(IntPtr Card, uint KeyRef, ref byte[] Q) { return GenerateEC(Card, KeyRef, 0x11, ref Q); }
		public static uint PivGenerateECDSA384KeyPair(IntPtr Card, uint KeyRef, ref byte[] Q) { return GenerateEC(Card, KeyRef, 0x14, ref Q); }

		/// <summary>
		/// Encrypts Size bytes of Buffer in place with the card management key (GENERAL
		/// AUTHENTICATE, challenge 81 answered by response 82).
		/// </summary>
		static uint Encrypt(IntPtr Card, byte Alg, byte[] Buffer, int StartIndex, int Size)
		{
			byte[] Template = Tlv(0x7C, SBUtils.__Global.SBConcatArrays(Tlv(0x81, SBUtils.__Global.CloneArray(Buffer, StartIndex, Size)), new byte[] { 0x82, 0x00 }));
			byte[] Resp = null;
			uint Res = Command(Card, 0x87, Alg, PIV_CARD_MANAGEMENT_KEY, Template, true, ref Resp);
			if (Res != 0)
				return Res;
			byte[] Out = FindTag(FindTag(Resp, 0x7C), 0x82);
			if ((Out == null) || (Out.Length != Size))
				return SW_FUNC_NOT_SUPPORTED;
			Array.Copy(Out, 0, Buffer, StartIndex, Size);
			return 0;
		}

		public static uint PivEncrypt3DES(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return Encrypt(Card, 0x03, Buffer, StartIndex, Size); }
		public static uint PivEncryptAES128(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return Encrypt(Card, 0x08, Buffer, StartIndex, Size); }
		public static uint PivEncryptAES192(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return Encrypt(Card, 0x0A, Buffer, StartIndex, Size); }
		public static uint PivEncryptAES256(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return Encrypt(Card, 0x0C, Buffer, StartIndex, Size); }

		/// <summary>
		/// Signs Data (an RSA block or a hash) with the private key in slot KeyRef (GENERAL
		/// AUTHENTICATE: response 82 asked for, challenge 81 given).
		/// </summary>
		public static uint PivSign(IntPtr Card, byte Alg, uint KeyRef, byte[] Data, ref byte[] Signature)
		{
			byte[] Template = Tlv(0x7C, SBUtils.__Global.SBConcatArrays(new byte[] { 0x82, 0x00 }, Tlv(0x81, Data)));
			byte[] Resp = null;
			uint Res = Command(Card, 0x87, Alg, (byte)KeyRef, Template, true, ref Resp);
			if (Res == 0)
				Signature = FindTag(FindTag(Resp, 0x7C), 0x82);
			return (Res == 0) && (Signature == null) ? SW_FUNC_NOT_SUPPORTED : Res;
		}

		/// A PIV card has no decryption with its management key (SP 800-73-4 offers none): these
		/// report "function not supported".
		public static uint PivDecrypt3DES(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return SW_FUNC_NOT_SUPPORTED; }
		public static uint PivDecryptAES128(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return SW_FUNC_NOT_SUPPORTED; }
		public static uint PivDecryptAES192(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return SW_FUNC_NOT_SUPPORTED; }
		public static uint PivDecryptAES256(IntPtr Card, byte[] Buffer, int StartIndex, int Size) { return SW_FUNC_NOT_SUPPORTED; }
	}
}
