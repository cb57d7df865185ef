using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using SBMIMEStream;

namespace SBMIME
{
	/// <summary>
	/// A MIME entity (RFC 2045, 2046): a header, and either a body (Data, decoded) or subparts. A
	/// parsed part also knows where it stands in the stream it was read from (Stream,
	/// StreamPosBegin, BodyLen). A handler attached to the part may assemble and parse it its own way.
	/// </summary>
	public class TElMessagePart : SBUtils.TSBDisposableBase
	{
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public static MetaClass Instance
			{
				get { return fInstance; }
			}

			public virtual object @new()
			{
				return new TElMessagePart();
			}

			/// <summary>
			/// A new part with the given header, inside Parent of Message.
			/// </summary>
			public TElMessagePart CreatePartForHeader(TElMessageHeader Header, TElMessage Message, TElMessagePart Parent)
			{
				TElMessagePart Result = (TElMessagePart)@new();
				Result.FHeader = Header;
				Result.FParentMessage = Message;
				Result.FParent = Parent;
				return Result;
			}
		}

		protected internal TElMessageHeader FHeader = new TElMessageHeader();
		protected internal List<TElMessagePart> FParts = new List<TElMessagePart>();
		protected internal TElMessagePart FParent;
		protected internal TElMessage FParentMessage;
		protected internal TElMessagePartHandler FHandler;
		protected internal byte[] FData;
		public Stream Stream;
		public int StreamPosBegin;
		public int BodyLen;
		public int DataSize;
		public Stream DataStream;
		public bool DisposeStream;

		public TElMessageHeader Header
		{
			get { return FHeader; }
		}

		public TElMessagePart Parent
		{
			get { return FParent; }
		}

		public TElMessage ParentMessage
		{
			get { return FParentMessage; }
		}

		public byte[] Data
		{
			get { return FData; }
			set
			{
				FData = value;
				DataSize = value == null ? 0 : value.Length;
			}
		}

		public TElMessagePartHandler MessagePartHandler
		{
			get { return FHandler; }
			set
			{
				FHandler = value;
				if (value != null)
					value.fElMessagePart = this;
			}
		}

		public bool IsMultipart()
		{
			return FHeader.ContentType.StartsWith("multipart/", StringComparison.Ordinal);
		}

		public int PartsCount
		{
			get { return FParts.Count; }
		}

		public TElMessagePart GetPart(int Index)
		{
			return FParts[Index];
		}

		public void AddPart(TElMessagePart Part)
		{
			Part.FParent = this;
			Part.FParentMessage = FParentMessage;
			FParts.Add(Part);
		}

		/// <summary>
		/// Makes this a text part holding Text in UTF-8.
		/// </summary>
		public void SetText(string Text, string MediaType)
		{
			FHeader.SetField("Content-Type", MediaType + "; charset=\"utf-8\"", 0, false);
			Data = Encoding.UTF8.GetBytes(Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
		}

		#region Parsing

		/// <summary>
		/// Reads the part whose header is Header and whose body starts at Source's position and runs
		/// to the end, or to the next line "--Boundary". Subparts and their handlers (with
		/// bActivatePartHandlers) are read too. Returns 0, or a handler's error code.
		/// </summary>
		public int Parse(TElMessageHeader Header, Stream Source, string Boundary, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers)
		{
			FHeader = Header;
			long Start = Source.Position;
			Source.Position = 0;
			MemoryStream Copy = new MemoryStream();
			Source.CopyTo(Copy);
			byte[] All = Copy.ToArray();
			int End = All.Length;
			if (!string.IsNullOrEmpty(Boundary))
			{
				int i = IndexOf(All, SBUtils.__Global.BytesOfString("\r\n--" + Boundary), (int)Start, All.Length);
				if (i >= 0)
					End = i;
			}
			int Result = ParseBody(Source, All, (int)Start, End, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
			Source.Position = End;
			return Result;
		}

		internal int ParseBody(Stream Source, byte[] All, int Begin, int End, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers)
		{
			Stream = Source;
			StreamPosBegin = Begin;
			BodyLen = End - Begin;
			if (bActivatePartHandlers && FHandler == null)
			{
				TElMessagePartHandler.MetaClass HandlerClass = __Global.RegisteredMessagePartHandlers.FindHandler(FHeader.ContentType, FHeader.GetField("Content-Type", 0), FHeader);
				if (HandlerClass != null)
					MessagePartHandler = (TElMessagePartHandler)HandlerClass.@new(null);
			}
			// a multipart part's handler is called after its header once the subparts are read too
			int Result = IsMultipart() ? 0 : CallParseHandler(TElOnParseState.AfterHeader, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
			if (IsMultipart())
			{
				byte[] Delimiter = SBUtils.__Global.BytesOfString("--" + FHeader.GetField("Content-Type", 0).GetParam("boundary"));
				int Pos = (Begin + Delimiter.Length <= End && IndexOf(All, Delimiter, Begin, Begin + Delimiter.Length) == Begin) ? Begin : IndexOf(All, Concat("\r\n", Delimiter), Begin, End);
				while (Pos >= 0)
				{
					int LineStart = (Pos == Begin && All[Pos] == '-') ? Pos : Pos + 2;
					int LineEnd = IndexOf(All, SBUtils.__Global.BytesOfString("\r\n"), LineStart, End);
					if (LineEnd < 0 || (LineStart + Delimiter.Length + 1 < End && All[LineStart + Delimiter.Length] == '-' && All[LineStart + Delimiter.Length + 1] == '-'))
						break;
					int PartStart = LineEnd + 2;
					int Next = IndexOf(All, Concat("\r\n", Delimiter), PartStart - 2, End);
					int PartEnd = Next < 0 ? End : Next;
					int HeaderEnd;
					if (PartStart + 1 < PartEnd && All[PartStart] == '\r' && All[PartStart + 1] == '\n')
						HeaderEnd = PartStart + 2;
					else
					{
						HeaderEnd = IndexOf(All, SBUtils.__Global.BytesOfString("\r\n\r\n"), PartStart, PartEnd);
						HeaderEnd = HeaderEnd < 0 ? PartEnd : HeaderEnd + 4;
					}
					TElMessageHeader SubHeader = new TElMessageHeader();
					string Charset = HeaderCharset;
					SubHeader.Parse(SBUtils.__Global.CloneArray(All, PartStart, HeaderEnd - PartStart), ref Charset, IgnoreHeaderNativeCharset);
					SubHeader.StreamPosBegin = PartStart;
					SubHeader.BodyLen = HeaderEnd - PartStart;
					TElMessagePart Sub = MetaClass.Instance.CreatePartForHeader(SubHeader, FParentMessage, this);
					FParts.Add(Sub);
					int R = Sub.ParseBody(Source, All, HeaderEnd, PartEnd, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
					if (Result == 0)
						Result = R;
					Pos = Next;
				}
				int HeaderResult = CallParseHandler(TElOnParseState.AfterHeader, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
				if (Result == 0)
					Result = HeaderResult;
			}
			else
				Data = Decode(SBUtils.__Global.CloneArray(All, Begin, End - Begin), FHeader.GetField("Content-Transfer-Encoding", 0));
			int AfterResult = CallParseHandler(TElOnParseState.psAfterPart, HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers);
			return Result != 0 ? Result : AfterResult;
		}

		int CallParseHandler(TElOnParseState State, string HeaderCharset, string BodyCharset, short AOptions, bool IgnoreHeaderNativeCharset, bool IgnoreBodyNativeCharset, bool bActivatePartHandlers)
		{
			if (FHandler == null)
				return 0;
			bool Handled = false, Stop = false;
			return FHandler.OnParse(Stream, "", HeaderCharset, BodyCharset, AOptions, IgnoreHeaderNativeCharset, IgnoreBodyNativeCharset, bActivatePartHandlers, State, 0, ref Handled, ref Stop);
		}

		static byte[] Decode(byte[] Body, TElMessageHeaderField Encoding)
		{
			string Name = Encoding == null ? "" : Encoding.MainValue;
			if (Name == "base64")
			{
				StringBuilder Text = new StringBuilder();
				foreach (byte B in Body)
					if (!char.IsWhiteSpace((char)B))
						Text.Append((char)B);
				return Convert.FromBase64String(Text.ToString());
			}
			if (Name == "quoted-printable")
			{
				MemoryStream Result = new MemoryStream();
				for (int i = 0; i < Body.Length; i++)
				{
					if (Body[i] == '=' && i + 2 < Body.Length && Body[i + 1] == '\r' && Body[i + 2] == '\n')
						i += 2;
					else if (Body[i] == '=' && i + 2 < Body.Length && Uri.IsHexDigit((char)Body[i + 1]) && Uri.IsHexDigit((char)Body[i + 2]))
					{
						Result.WriteByte((byte)Convert.ToInt32(((char)Body[i + 1]).ToString() + (char)Body[i + 2], 16));
						i += 2;
					}
					else
						Result.WriteByte(Body[i]);
				}
				return Result.ToArray();
			}
			return Body;
		}

		static byte[] Concat(string A, byte[] B)
		{
			return SBUtils.__Global.SBConcatArrays(SBUtils.__Global.BytesOfString(A), B);
		}

		static int IndexOf(byte[] Data, byte[] Pattern, int From, int To)
		{
			for (int i = Math.Max(From, 0); i + Pattern.Length <= To; i++)
			{
				int j = 0;
				while (j < Pattern.Length && Data[i + j] == Pattern[j])
					j++;
				if (j == Pattern.Length)
					return i;
			}
			return -1;
		}

		#endregion

		#region Assembling

		/// <summary>
		/// Writes the part: its handler first (it may write the whole part), then the header fields,
		/// the blank line and the body or the subparts between boundary lines. Returns 0, or the
		/// handler's error code.
		/// </summary>
		public int Assemble(TAnsiStringMIMEStream Destination, string Charset, TElHeaderEncoding HeaderEncoding, string BodyEncoding, string AttachEncoding)
		{
			bool Handled = false, Stop = false;
			int Result;
			string Boundary = "";
			if (IsMultipart())
			{
				TElMessageHeaderField CT = FHeader.GetField("Content-Type", 0);
				Boundary = CT.GetParam("boundary");
				if (Boundary.Length == 0)
				{
					Boundary = "=_Part_" + Guid.NewGuid().ToString("N");
					CT.Value = CT.MainValue + "; boundary=\"" + Boundary + "\"";
				}
			}
			if (FHandler != null)
			{
				Result = FHandler.OnAssemble(Destination, Charset, HeaderEncoding, BodyEncoding, AttachEncoding, TElOnAssembleState.asStarted, 0, Boundary, ref Handled, ref Stop);
				if (Result != 0 || Handled || Stop)
					return Result;
			}
			if (!IsMultipart() && FHeader.GetField("Content-Transfer-Encoding", 0) == null && !Is7Bit(FData))
				FHeader.SetField("Content-Transfer-Encoding", "base64", 0, false);
			for (int i = 0; i < FHeader.FieldsCount; i++)
			{
				Handled = false;
				if (FHandler != null)
				{
					Result = FHandler.OnAssemble(Destination, Charset, HeaderEncoding, BodyEncoding, AttachEncoding, TElOnAssembleState.asAfterFields, i, Boundary, ref Handled, ref Stop);
					if (Result != 0)
						return Result;
				}
				if (!Handled)
					Write(Destination, TElMessageHeader.FieldLine(FHeader.GetField(i)));
			}
			Write(Destination, "\r\n");
			if (IsMultipart())
			{
				foreach (TElMessagePart Sub in FParts)
				{
					Write(Destination, "--" + Boundary + "\r\n");
					Result = Sub.Assemble(Destination, Charset, HeaderEncoding, BodyEncoding, AttachEncoding);
					if (Result != 0)
						return Result;
					Write(Destination, "\r\n");
				}
				Write(Destination, "--" + Boundary + "--\r\n");
			}
			else if (FData != null)
			{
				TElMessageHeaderField CTE = FHeader.GetField("Content-Transfer-Encoding", 0);
				if (CTE != null && CTE.MainValue == "base64")
					Write(Destination, Convert.ToBase64String(FData, Base64FormattingOptions.InsertLineBreaks));
				else
					Destination.Write(FData, 0, FData.Length);
			}
			if (FHandler == null)
				return 0;
			Handled = false;
			return FHandler.OnAssemble(Destination, Charset, HeaderEncoding, BodyEncoding, AttachEncoding, TElOnAssembleState.asAfterPart, 0, Boundary, ref Handled, ref Stop);
		}

		static bool Is7Bit(byte[] Data)
		{
			int Line = 0;
			foreach (byte B in Data ?? new byte[0])
			{
				if (B > 126 || B == 0 || ++Line > 998)
					return false;
				if (B == '\n')
					Line = 0;
			}
			return true;
		}

		internal static void Write(Stream Destination, string Text)
		{
			byte[] Bytes = SBUtils.__Global.BytesOfString(Text);
			Destination.Write(Bytes, 0, Bytes.Length);
		}

		internal static void Write(Stream Destination, byte[] Bytes)
		{
			Destination.Write(Bytes, 0, Bytes.Length);
		}

		#endregion

		public override void Destroy()
		{
			if (FHandler != null)
				FHandler.Dispose();
			FHandler = null;
			foreach (TElMessagePart Sub in FParts)
				Sub.Dispose();
			FParts.Clear();
			if (DisposeStream && Stream != null)
				Stream.Dispose();
			Stream = null;
			base.Destroy();
		}
	}
}
