using System;
using System.Collections.Generic;
using System.IO;

namespace SBZipEntities
{
	/// <summary>
	/// The NTFS extra field (0x000A): 4 reserved bytes, then tags (id, size, data); tag 1 holds the
	/// three file times as FILETIMEs. Other tags are kept as they are.
	/// </summary>
	public class TElZipEntityNTFSExtension : TElZipEntityExtension
	{
		protected TElZipNTFSTimesTag FTag1;
		protected List<KeyValuePair<uint, byte[]>> FOtherTags = new List<KeyValuePair<uint, byte[]>>();

		public TElZipEntityNTFSExtension() : base(0x000A)
		{
		}

		static DateTime FromFileTime(ulong Value)
		{
			return Value == 0 || Value > (ulong)DateTime.MaxValue.ToFileTimeUtc() ? new DateTime(0) : DateTime.FromFileTime((long)Value);
		}

		static ulong ToFileTime(DateTime Value)
		{
			return Value.Year < 1601 ? 0 : (ulong)Value.ToFileTime();
		}

		public override void LoadData(byte[] Buffer, int Index, int Size)
		{
			FTag1 = null;
			FOtherTags.Clear();
			int P = Index + 4, End = Index + Size;
			while (P + 4 <= End)
			{
				uint Tag = __Global.GetUInt16(Buffer, P), Len = __Global.GetUInt16(Buffer, P + 2);
				P += 4;
				if (P + Len > End)
					break;
				if (Tag == 1 && Len >= 24)
				{
					FTag1 = new TElZipNTFSTimesTag();
					FTag1.ModifyTime = FromFileTime(__Global.GetUInt64(Buffer, P));
					FTag1.AccessTime = FromFileTime(__Global.GetUInt64(Buffer, P + 8));
					FTag1.CreateTime = FromFileTime(__Global.GetUInt64(Buffer, P + 16));
				}
				else
					FOtherTags.Add(new KeyValuePair<uint, byte[]>(Tag, __Global.Copy(Buffer, P, (int)Len)));
				P += (int)Len;
			}
		}

		public override byte[] SaveData()
		{
			MemoryStream M = new MemoryStream();
			__Global.PutUInt32(M, 0);
			if (FTag1 != null)
			{
				__Global.PutUInt16(M, 1);
				__Global.PutUInt16(M, 24);
				__Global.PutUInt64(M, ToFileTime(FTag1.ModifyTime));
				__Global.PutUInt64(M, ToFileTime(FTag1.AccessTime));
				__Global.PutUInt64(M, ToFileTime(FTag1.CreateTime));
			}
			foreach (KeyValuePair<uint, byte[]> T in FOtherTags)
			{
				__Global.PutUInt16(M, T.Key);
				__Global.PutUInt16(M, (uint)T.Value.Length);
				__Global.PutBytes(M, T.Value);
			}
			return M.ToArray();
		}

		/// <summary>Adds tag 1 (the only kind written) when it is missing.</summary>
		public void AddTag(uint Tag)
		{
			if (Tag == 1 && FTag1 == null)
				FTag1 = new TElZipNTFSTimesTag();
		}

		public TElZipNTFSTimesTag Tag1
		{
			get { return FTag1; }
		}
	}
}
