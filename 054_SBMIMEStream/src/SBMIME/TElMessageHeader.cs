using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SBMIME
{
	/// <summary>
	/// The header of a message or part: its fields in order. StreamPosBegin and BodyLen give where
	/// the header stands in the parsed stream and its length, blank line included.
	/// </summary>
	public class TElMessageHeader : SBUtils.TSBDisposableBase
	{
		protected internal List<TElMessageHeaderField> FFields = new List<TElMessageHeaderField>();
		public int StreamPosBegin;
		public int BodyLen;

		public int FieldsCount
		{
			get { return FFields.Count; }
		}

		public TElMessageHeaderField GetField(int Index)
		{
			return (Index >= 0 && Index < FFields.Count) ? FFields[Index] : null;
		}

		/// <summary>
		/// The Index-th field (from 0) with the name, case-insensitive, or null.
		/// </summary>
		public TElMessageHeaderField GetField(string Name, int Index)
		{
			foreach (TElMessageHeaderField F in FFields)
				if (__Global.WideSameText(F.Name, Name) && Index-- == 0)
					return F;
			return null;
		}

		/// <summary>
		/// Sets the Index-th field with the name, adding it when there is none (or always, with
		/// AddNew).
		/// </summary>
		public TElMessageHeaderField SetField(string Name, string Value, int Index, bool AddNew)
		{
			TElMessageHeaderField F = AddNew ? null : GetField(Name, Index);
			if (F == null)
			{
				F = new TElMessageHeaderField(Name, Value);
				FFields.Add(F);
			}
			else
				F.Value = Value;
			return F;
		}

		public void RemoveField(string Name)
		{
			FFields.RemoveAll(F => __Global.WideSameText(F.Name, Name));
		}

		/// <summary>
		/// The lower-case media type of the Content-Type field, "text/plain" when there is none.
		/// </summary>
		public string ContentType
		{
			get
			{
				TElMessageHeaderField F = GetField("Content-Type", 0);
				return (F == null || F.MainValue.Length == 0) ? "text/plain" : F.MainValue;
			}
		}

		/// <summary>
		/// Reads the fields of a header block (folded lines joined). The charset parameter of the
		/// Content-Type field replaces Charset unless IgnoreNativeCharset. Returns 0.
		/// </summary>
		public int Parse(byte[] Data, ref string Charset, bool IgnoreNativeCharset)
		{
			FFields.Clear();
			string Text = SBUtils.__Global.StringOfBytes(Data ?? new byte[0]);
			TElMessageHeaderField Last = null;
			foreach (string Line in Text.Replace("\r\n", "\n").Split('\n'))
			{
				if (Line.Length == 0)
					continue;
				if ((Line[0] == ' ' || Line[0] == '\t') && Last != null)
					Last.Value = Last.Value + " " + Line.Trim();
				else
				{
					int Colon = Line.IndexOf(':');
					if (Colon <= 0)
						continue;
					Last = new TElMessageHeaderField(Line.Substring(0, Colon).Trim(), Line.Substring(Colon + 1).Trim());
					FFields.Add(Last);
				}
			}
			TElMessageHeaderField CT = GetField("Content-Type", 0);
			if (!IgnoreNativeCharset && CT != null && CT.GetParam("charset").Length > 0)
				Charset = CT.GetParam("charset");
			return 0;
		}

		/// <summary>
		/// The line a field is written as; a value with non-ASCII characters is written as an
		/// RFC 2047 encoded word.
		/// </summary>
		internal static byte[] FieldLine(TElMessageHeaderField Field)
		{
			string Value = Field.Value;
			foreach (char C in Value)
				if (C > 126)
				{
					Value = "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Value)) + "?=";
					break;
				}
			return SBUtils.__Global.BytesOfString(Field.Name + ": " + Value + "\r\n");
		}
	}
}
