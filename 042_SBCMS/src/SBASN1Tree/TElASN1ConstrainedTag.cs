using System;
using System.Collections.Generic;
using System.IO;

namespace SBASN1Tree
{
	/// <summary>
	/// A constructed element and its fields. LoadFromBuffer and LoadFromStream make every
	/// element of the data a field of this tag; the Single forms read one element only and make
	/// it the only field.
	/// </summary>
	public class TElASN1ConstrainedTag : TElASN1CustomTag
	{
		protected internal List<TElASN1CustomTag> FFields = new List<TElASN1CustomTag>();
		protected int FMaxSimpleTagLength;

		public static TElASN1ConstrainedTag CreateInstance()
		{
			return new TElASN1ConstrainedTag();
		}

		public override void Destroy()
		{
			Clear();
			base.Destroy();
		}

		public override bool IsConstrained
		{
			get { return true; }
		}

		public int Count
		{
			get { return FFields.Count; }
		}

		/// <summary>
		/// Primitive contents longer than this (when above zero) that are loaded from a stream
		/// are left in the stream and read when used.
		/// </summary>
		public int MaxSimpleTagLength
		{
			get { return FMaxSimpleTagLength; }
			set { FMaxSimpleTagLength = value; }
		}

		/// <summary>
		/// The field at Index, or null when there is none.
		/// </summary>
		public TElASN1CustomTag GetField(int Index)
		{
			return ((Index >= 0) && (Index < FFields.Count)) ? FFields[Index] : null;
		}

		/// <summary>
		/// Appends a new constructed or primitive field and returns its index.
		/// </summary>
		public int AddField(bool Constrained)
		{
			FFields.Add(Constrained ? (TElASN1CustomTag)new TElASN1ConstrainedTag() : new TElASN1SimpleTag());
			return FFields.Count - 1;
		}

		public void RemoveField(int Index)
		{
			TElASN1CustomTag Field = FFields[Index];
			FFields.RemoveAt(Index);
			Field.Dispose();
		}

		public void Clear()
		{
			foreach (TElASN1CustomTag Field in FFields)
				Field.Dispose();
			FFields.Clear();
		}

		/// <summary>
		/// Makes the elements of Source, up to End, the fields of this tag.
		/// </summary>
		bool LoadFields(Stream Source, long End, long Base)
		{
			Clear();
			try
			{
				while (Source.Position < End)
					FFields.Add(ReadTag(Source, End, Base, FMaxSimpleTagLength));
				return true;
			}
			catch (Exception)
			{
				Clear();
				return false;
			}
		}

		/// <summary>
		/// Reads one constructed element of Source into this tag; -1 when there is none.
		/// </summary>
		int LoadSingle(Stream Source, long End, long Base)
		{
			Clear();
			long Start = Source.Position;
			try
			{
				// the one element read becomes this tag's only field (the callers look for it at
				// GetField(0))
				TElASN1CustomTag Tag = ReadTag(Source, End, Base, FMaxSimpleTagLength);
				if (Tag == null)
					return -1;
				FFields.Add(Tag);
				return (int)(Source.Position - Start);
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public override bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			return LoadFields(new TElASN1BufferStream(Buffer, StartIndex, Size), Size, StartIndex);
		}

		/// <summary>
		/// Loads the first element of the data into this tag and returns its length, or -1.
		/// Bytes after it are not read.
		/// </summary>
		public int LoadFromBufferSingle(byte[] Buffer, int StartIndex, int Size)
		{
			return LoadSingle(new TElASN1BufferStream(Buffer, StartIndex, Size), Size, StartIndex);
		}

		public int LoadFromBufferSingle(byte[] Buffer)
		{
			return LoadFromBufferSingle(Buffer, 0, (Buffer != null) ? Buffer.Length : 0);
		}

		/// <summary>
		/// The stream from its position, Count bytes of it (all when Count is 0), seekable.
		/// </summary>
		static Stream Seekable(Stream Source, ref long Count)
		{
			if (Source.CanSeek)
			{
				if (Count <= 0)
					Count = Source.Length - Source.Position;
				return Source;
			}
			MemoryStream Copy = new MemoryStream();
			byte[] Chunk = new byte[65536];
			for (;;)
			{
				int N = Source.Read(Chunk, 0, (Count > 0) ? (int)Math.Min(Chunk.Length, Count - Copy.Length) : Chunk.Length);
				if (N <= 0)
					break;
				Copy.Write(Chunk, 0, N);
			}
			Copy.Position = 0;
			Count = Copy.Length;
			return Copy;
		}

		public bool LoadFromStream(Stream Stream, long Count)
		{
			Stream Source = Seekable(Stream, ref Count);
			return LoadFields(Source, Source.Position + Count, 0);
		}

		public bool LoadFromStreamSingle(Stream Stream, long Count)
		{
			Stream Source = Seekable(Stream, ref Count);
			return LoadSingle(Source, Source.Position + Count, 0) >= 0;
		}

		long ContentSize()
		{
			long Result = 0;
			foreach (TElASN1CustomTag Field in FFields)
				Result += Field.GetEncodedSize();
			return Result;
		}

		internal override long GetEncodedSize()
		{
			long Len = ContentSize();
			if (!FWriteHeader)
				return Len;
			return FUndefSize ? 4 + Len : 1 + LengthSize(Len) + Len;
		}

		internal override void WriteTo(Stream Dest)
		{
			if (FWriteHeader)
			{
				Dest.WriteByte(FTagId);
				if (FUndefSize)
					Dest.WriteByte(0x80);
				else
					WriteLength(Dest, ContentSize());
			}
			foreach (TElASN1CustomTag Field in FFields)
				Field.WriteTo(Dest);
			if (FWriteHeader && FUndefSize)
			{
				Dest.WriteByte(0);
				Dest.WriteByte(0);
			}
		}

		void WriteContent(Stream Dest)
		{
			foreach (TElASN1CustomTag Field in FFields)
			{
				if (Field is TElASN1ConstrainedTag)
					((TElASN1ConstrainedTag)Field).WriteContent(Dest);
				else
					((TElASN1SimpleTag)Field).DataSource.WriteTo(Dest);
			}
		}

		/// <summary>
		/// The value of a constructed string (such as a segmented OCTET STRING): the contents of
		/// its primitive parts joined. Size works as in SaveToBuffer.
		/// </summary>
		public bool SaveContentToBuffer(ref byte[] Buffer, ref int Size)
		{
			MemoryStream Dest = new MemoryStream();
			WriteContent(Dest);
			if (Size < Dest.Length)
			{
				Size = (int)Dest.Length;
				return false;
			}
			if ((Buffer == null) || (Buffer.Length < Dest.Length))
				Array.Resize(ref Buffer, (int)Dest.Length);
			Dest.Position = 0;
			Dest.Read(Buffer, 0, (int)Dest.Length);
			Size = (int)Dest.Length;
			return true;
		}
	}
}
