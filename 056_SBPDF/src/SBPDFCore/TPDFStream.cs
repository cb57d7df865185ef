/*
 * Models a PDF stream object whose body either sits whole in FData or stays in the source stream
 * svf and is read on demand from FStreamOffset and FStreamSize. FStreamLoaded picks between these
 * two modes, and rStream, getData and Write each branch on it. wStream rebuilds FData around a new
 * payload and updates the dictionary's Length entry, while setData switches to loaded mode. Every
 * read from svf saves and restores its Position, so the shared source stream is left where it was.
 */
using SBCrypto;
using SBUtils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using SBASN1Tree;
using static SBASN1Tree.TElASN1SimpleTag;
using SBX509;
using static SBPDF.TSBPDFEncryptionType;
using SBRTL;
using static SBPDF.TSBPDFSignatureType;
using static SBPDFCore.TPDFObjStreamFlags;
using static SBPDFCore.TPDFName;
using static SBPDFCore.TPDFObjType;
using static SBPDFCore.TXrefBlockType;
using static SBTSPClient.TElTSPClient;
using static SBUtils.__Global;
using static SBPDFCore.__Global;

namespace SBPDFCore
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TPDFStream : TPDFCpxObj
	{
		/// <summary>
		/// Bytes placed between the payload and "endstream" when wStream rebuilds FData; set
		/// through CR2.
		/// </summary>
		protected internal byte[] fCR2;// : TByteArray;
		protected internal TPDFDictionary fDict;// : TPDFDictionary;
		/// <summary>
		/// Source stream for lazy mode; the payload is the FStreamSize bytes found at FStreamOffset
		/// in it.
		/// </summary>
		protected internal Stream svf;
		protected internal byte[] FDecompressed;// : TByteArray;
		protected internal int[] FObjNumbers;// : TIntArray;
		protected internal int[] FObjOffsets;// : TIntArray;
		protected internal TPDFObject[] FObjs;// : array of TPDFObject;
		/// <summary>
		/// In lazy mode, the bytes that follow the payload; FData then holds only the part before
		/// it.
		/// </summary>
		protected internal byte[] FEndData;// : TByteArray;
		protected internal long FStreamOffset;//, FStreamSize : int64;// =0
		protected internal long FStreamSize;// : int64;// =0
		/// <summary>
		/// True when FData holds the whole text from "stream" to "endstream"; false when the
		/// payload is still in svf.
		/// </summary>
		protected internal bool FStreamLoaded;// : boolean;// =0

		protected internal byte[] rStream()
		{
			int i;
			int n;
			int t;
			long k;
			long l;
			byte[] result = default;
			SetLength(ref result, 0);
			// ftypeerr stays set on every early return and is cleared only once a payload has been
			// obtained.
			ftypeerr = true;
			if (!FStreamLoaded)
			{
				if (svf == null)
				{
					return result;

				}
				SetLength(ref result, (int)FStreamSize);
				k = svf.Position;
				svf.Position = FStreamOffset;
				l = ReadArr(svf, result);
				svf.Position = k;
				// A short read still returns the buffer, but leaves ftypeerr set.
				if (l == FStreamSize)
				{
					ftypeerr = false;
				}

				return result;

			}

			// 15 is the length of "stream" plus "endstream", the shortest possible body.
			if ((FData ?? Array.Empty<byte>()).Length < 15)
			{
				return result;

			}

			if (!ArrCmp(Copy(FData, 0, 6), Str2Arr("stream")))
			{
				return result;

			}

			i = 6;
			// Skip the single end-of-line after the keyword: CRLF, LF or a lone CR.
			if (FData[i] == 13 && FData[i + 1] == 10)
			{
				i += 2;

			}
			else if (FData[i] == 10)
			{
				i++;

			}
			else if (FData[i] == 13)
			{
				i++;

			}

			if ((FData ?? Array.Empty<byte>()).Length - i < 9)
			{
				return result;

			}

			if (!ArrCmp(Copy(FData, (FData ?? Array.Empty<byte>()).Length - 9, 9), Str2Arr("endstream")))
			{
				return result;

			}

			// Strip one end-of-line before "endstream". Example: "stream\r\nAB\r\nendstream" is 21
			// bytes, so i=8 and n=12; dropping the CRLF gives 10, and the payload length is
			// 10-8=2.
			n = (FData ?? Array.Empty<byte>()).Length - 9;
			if (FData[n - 2] == 13 && FData[n - 1] == 10)
			{
				n -= 2;

			}
			else if (FData[n - 1] == 13 || FData[n - 1] == 10)
			{
				n--;

			}

			n -= i;
			if (Dict is not null)
			{
				// A larger /Length wins if it still fits before "endstream", so an end-of-line
				// byte that belongs to the data is kept. In the example, Length 3 fits the limit
				// 21-9-8=4 and keeps the "\r".
				t = GetIntObjectFromDictionary(Dict, "Length", 0, false);
				if (t > n && t <= (FData ?? Array.Empty<byte>()).Length - 9 - i)
				{
					n = t;

				}

			}

			if (n > 0)
			{
				SetLength(ref result, n);
				ArrCpy(FData, (int)(i), result, 0, (int)(n));

			}
			else
			{
				SetLength(ref result, 0);

			}

			ftypeerr = false;
			return result;

		}

		protected internal void wStream(byte[] v)
		{
			TPDFObject t;
			int i;
			FStreamLoaded = true;
			// The extra 15 bytes hold the two keywords.
			SetLength(ref FData, (sp_before ?? Array.Empty<byte>()).Length + (v ?? Array.Empty<byte>()).Length + (fCR2 ?? Array.Empty<byte>()).Length + 15);
			i = 0;
			AddB(ref FData, ref i, Str2Arr("stream"));
			AddB(ref FData, ref i, sp_before);
			AddB(ref FData, ref i, v);
			AddB(ref FData, ref i, fCR2);
			AddB(ref FData, ref i, Str2Arr("endstream"));
			// From here i holds the payload length that goes into /Length.
			i = (v ?? Array.Empty<byte>()).Length;
			t = Dict.GetItemByName("Length");
			if (t == null)
			{
				t = new TPDFReal(FFile);
				Dict.SetItemByName("Length", t);
			}
			else if (t is TPDFRef)
			{
				(t as TPDFRef).Obj.XrefAdd();
				// An indirect Length is resolved to its target object, which is passed to XrefAdd
				// before being updated.
				t = (t as TPDFRef).Obj.Obj;
			}

			if (!(t is TPDFReal))
			{
				throw new EElPDFError("Invalid stream dictionary");

			}

			(t as TPDFReal).IntValue = i;
			// Flags the dictionary to be rendered again with the new Length.
			Dict.Render = true;
		}

		protected internal override void setData(byte[] d)
		{
			base.setData(d);
			FStreamLoaded = true;
			// Called only so that ftypeerr reflects whether the new data parses as a stream; the
			// payload it returns is discarded.
			rStream();
		}

		protected internal virtual byte[] getData()
		{
			long i, j;
			byte[] result = default;
			if (FStreamLoaded)
			{
				// Returns FData itself rather than a copy.
				result = FData;

			}
			else
			{
				if (svf == null)
				{
					throw new EElPDFParseError("Invalid stream data");

				}

				// Lazy mode: rebuild the full text from FData, then the payload read from svf,
				// then FEndData; a short read throws.
				SetLength(ref result, (int)((FData ?? Array.Empty<byte>()).Length + FStreamSize + (FEndData ?? Array.Empty<byte>()).Length));
				ArrCpy(FData, 0, result, 0, (FData ?? Array.Empty<byte>()).Length);
				i = svf.Position;
				svf.Position = FStreamOffset;
				j = svf.Read(result, (FData ?? Array.Empty<byte>()).Length, ((int)(FStreamSize)));
				svf.Position = i;
				if (j != FStreamSize)
				{
					throw new EElPDFParseError("Invalid stream data");

				}

				ArrCpy(FEndData, 0, result, (int)((FData ?? Array.Empty<byte>()).Length + FStreamSize), (FEndData ?? Array.Empty<byte>()).Length);

			}

			return result;

		}

		public TPDFStream(TPDFFile Owner) : base(Owner)
		{
			FFile = Owner;
			SetLength(ref FDecompressed, 0);
			SetLength(ref FObjNumbers, 0);
			SetLength(ref FObjOffsets, 0);
			SetLength(ref FEndData, 0);
			// New streams start in loaded mode, so they never use svf.
			FStreamLoaded = true;

		}

		public override void Write(Stream s, [DefaultParameterValue(true)] bool Assemble)
		{
			// The dictionary is always written first, directly before the stream body.
			Dict.Write(s, Assemble);
			byte[] result = default;
			if (FStreamLoaded)
			{
				base.Write(s, Assemble);

			}
			else
			{
				if (Assemble)
				{
					Refresh();

				}

				// FOffset and FSize record where this object lands in s; FSize counts the leading
				// bytes, payload and FEndData, but not sp_after.
				FOffset = s.Position;
				FSize = (FData ?? Array.Empty<byte>()).Length + (long)FStreamSize + (FEndData ?? Array.Empty<byte>()).Length;
				WriteArr(s, FData);
				if (svf == null)
				{
					throw new EElPDFParseError("Invalid stream data");

				}

				SetLength(ref result, (int)(FStreamSize));
				long t = svf.Position;
				svf.Position = FStreamOffset;
				// The payload is copied from svf into s unchanged; a short read throws.
				long r = ReadArr(svf, result);
				svf.Position = t;
				if (r != FStreamSize)
				{
					throw new EElPDFParseError("Invalid stream data");

				}

				WriteArr(s, result);
				WriteArr(s, FEndData);
				if ((sp_after ?? Array.Empty<byte>()).Length > 0)
				{
					WriteArr(s, sp_after);

				}

			}

		}

		#region Properties

		public override byte[] Data
		{
			// Data gives the full stream text; setting it switches to loaded mode.
			get => getData();
			set => setData(value);
		}
		public byte[] CR2
		{
			set => fCR2 = value;
		}
		/// <summary>
		/// Gives the payload without the keywords or the end-of-lines around it; setting it
		/// rebuilds the text and /Length.
		/// </summary>
		public byte[] Stream
		{
			get => rStream();
			set => wStream(value);
		}
		public TPDFDictionary Dict
		{
			get => fDict;
			set => fDict = value;
		}

		#endregion Properties

	}
}
