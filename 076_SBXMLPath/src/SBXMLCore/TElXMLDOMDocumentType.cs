using System;
using System.Collections.Generic;
using System.Text;
using SBUtils;

namespace SBXMLCore
{
	/// <summary>
	/// Document type declaration (type 10). The internal subset is kept as text and read for the
	/// general entities (used to expand entity references) and the default attribute values (used by
	/// canonical output); external subsets are not fetched.
	/// </summary>
	public class TElXMLDOMDocumentType : TElXMLDOMNode
	{
		protected internal string fNodeName;
		protected internal string fPublicID;
		protected internal string fSystemID;
		protected internal string fInternalSubset;
		/// <summary>
		/// Default attribute values declared by ATTLIST: s1 element name, s2 attribute name, s3 value.
		/// </summary>
		protected internal System.Collections.ArrayList fDefAttrs;
		protected internal Dictionary<string, string> fEntities;

		protected internal override int GetNodeType()
		{
			return 10;
		}

		protected internal override string GetLocalName()
		{
			return fNodeName;
		}

		protected internal TElXMLDOMDocumentType(TElXMLDOMDocument aOwner, string QualifiedName, string PublicID, string SystemID, string InternalSubset) : base(aOwner)
		{
			fNodeName = QualifiedName;
			fPublicID = PublicID;
			fSystemID = SystemID;
			fDefAttrs = new System.Collections.ArrayList();
			fEntities = new Dictionary<string, string>();
			SetInternalSubset(InternalSubset);
		}

		public override void Destroy()
		{
			ClearDefAttrs();
			object o = fDefAttrs;
			SBUtils.__Global.FreeAndNil(ref o);
			fDefAttrs = null;
			base.Destroy();
		}

		private void ClearDefAttrs()
		{
			for (int i = 0; i < fDefAttrs.Count; i++)
				(fDefAttrs[i] as tRandomData2).Free();
			fDefAttrs.Clear();
		}

		/// <summary>
		/// Replaces the internal subset and reads its ENTITY and ATTLIST declarations again.
		/// </summary>
		protected internal void SetInternalSubset(string Value)
		{
			fInternalSubset = (Value != null) ? Value : "";
			ClearDefAttrs();
			fEntities.Clear();
			int i = 0;
			string s = fInternalSubset;
			while (i < s.Length)
			{
				if (string.CompareOrdinal(s, i, "<!--", 0, 4) == 0)
				{
					int e = s.IndexOf("-->", i + 4, StringComparison.Ordinal);
					i = (e < 0) ? s.Length : e + 3;
				}
				else if (string.CompareOrdinal(s, i, "<!ENTITY", 0, 8) == 0)
				{
					i += 8;
					SkipBlanks(s, ref i);
					bool parameter = (i < s.Length) && (s[i] == '%');
					if (parameter)
					{
						i++;
						SkipBlanks(s, ref i);
					}
					string name = ReadName(s, ref i);
					SkipBlanks(s, ref i);
					if ((i < s.Length) && ((s[i] == '"') || (s[i] == '\'')))
					{
						string value = ReadQuoted(s, ref i);
						if (!parameter && (name.Length > 0) && !fEntities.ContainsKey(name))
							fEntities[name] = value;
					}
					SkipToDeclEnd(s, ref i);
				}
				else if (string.CompareOrdinal(s, i, "<!ATTLIST", 0, 9) == 0)
				{
					i += 9;
					SkipBlanks(s, ref i);
					string elem = ReadName(s, ref i);
					while (true)
					{
						SkipBlanks(s, ref i);
						if ((i >= s.Length) || (s[i] == '>'))
							break;
						string attr = ReadName(s, ref i);
						if (attr.Length == 0)
							break;
						SkipBlanks(s, ref i);
						if ((i < s.Length) && (s[i] == '('))
						{
							int e = s.IndexOf(')', i);
							i = (e < 0) ? s.Length : e + 1;
						}
						else
						{
							string type = ReadName(s, ref i);
							if (type == "NOTATION")
							{
								SkipBlanks(s, ref i);
								int e = s.IndexOf(')', i);
								i = (e < 0) ? s.Length : e + 1;
							}
						}
						SkipBlanks(s, ref i);
						if ((i < s.Length) && (s[i] == '#'))
						{
							i++;
							string kind = ReadName(s, ref i);
							if (kind != "FIXED")
								continue;
							SkipBlanks(s, ref i);
						}
						if ((i < s.Length) && ((s[i] == '"') || (s[i] == '\'')))
						{
							tRandomData2 d = new tRandomData2();
							d.s1 = elem;
							d.s2 = attr;
							d.s3 = ReadQuoted(s, ref i);
							fDefAttrs.Add(d);
						}
					}
					SkipToDeclEnd(s, ref i);
				}
				else if (s[i] == '<')
					SkipToDeclEnd(s, ref i);
				else
					i++;
			}
		}

		private static void SkipBlanks(string s, ref int i)
		{
			while ((i < s.Length) && __Global.isXMLblank(s[i]))
				i++;
		}

		private static string ReadName(string s, ref int i)
		{
			int start = i;
			while ((i < s.Length) && __Global.isXMLnmtok(s[i]))
				i++;
			return s.Substring(start, i - start);
		}

		private static string ReadQuoted(string s, ref int i)
		{
			char q = s[i];
			int e = s.IndexOf(q, i + 1);
			if (e < 0)
				e = s.Length;
			string res = s.Substring(i + 1, e - i - 1);
			i = Math.Min(e + 1, s.Length);
			return res;
		}

		private static void SkipToDeclEnd(string s, ref int i)
		{
			while ((i < s.Length) && (s[i] != '>'))
			{
				if ((s[i] == '"') || (s[i] == '\''))
					ReadQuoted(s, ref i);
				else
					i++;
			}
			i++;
		}

		/// <summary>
		/// Reads "&lt;!DOCTYPE name [PUBLIC "pub" "sys" | SYSTEM "sys"] [[subset]]&gt;".
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			string name = null;
			if (aReload)
			{
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
				fPosInStream = (int)Parser().LastPos;
			if (!Parser().CheckFor("<!DOCTYPE", false))
				return false;
			Parser().SkipBlank();
			if (!Parser().GetNMtok(ref name))
				Parser().RaiseExc("TElXMLDOMDocumentType: name expected");
			fNodeName = name;
			Parser().SkipBlank();
			if (Parser().CheckFor("PUBLIC", false))
			{
				Parser().SkipBlank();
				fPublicID = ReadLiteral();
				Parser().SkipBlank();
				fSystemID = ReadLiteral();
			}
			else if (Parser().CheckFor("SYSTEM", false))
			{
				Parser().SkipBlank();
				fSystemID = ReadLiteral();
			}
			Parser().SkipBlank();
			string subset = "";
			if (Parser().CheckFor("[", false))
			{
				StringBuilder sb = new StringBuilder();
				while (true)
				{
					if (Parser().sEOF())
						Parser().RaiseExc("TElXMLDOMDocumentType: \"]\" expected");
					char c = Parser().Last;
					if (c == ']')
					{
						Parser().NextChar();
						break;
					}
					if ((c == '"') || (c == '\''))
					{
						sb.Append(c);
						Parser().NextChar();
						sb.Append(Parser().UntilString(new string(c, 1), true));
					}
					else if (Parser().CheckFor("<!--", false))
					{
						sb.Append("<!--");
						sb.Append(Parser().UntilString("-->", true));
					}
					else
					{
						sb.Append(c);
						Parser().NextChar();
					}
				}
				subset = sb.ToString();
				Parser().SkipBlank();
			}
			Parser().ExpectString(">");
			SetInternalSubset(subset);
			fLenInStream = (int)(Parser().LastPos - fPosInStream);
			return true;
		}

		private string ReadLiteral()
		{
			char q = Parser().Last;
			if ((q != '"') && (q != '\''))
				Parser().RaiseExc("TElXMLDOMDocumentType: quotes expected");
			Parser().NextChar();
			return Parser().UntilString(new string(q, 1), false);
		}

		/// <summary>
		/// Only plain output keeps the declaration; canonical forms drop it.
		/// </summary>
		protected internal override void InternalSaveToStream(short aMethod)
		{
			if (aMethod != 0)
				return;
			Parser().Write("<!DOCTYPE ");
			Parser().Write(fNodeName);
			if (!string.IsNullOrEmpty(fPublicID))
			{
				Parser().Write(" PUBLIC \"");
				Parser().Write(fPublicID);
				Parser().Write("\" \"");
				Parser().Write(fSystemID);
				Parser().Write('"');
			}
			else if (!string.IsNullOrEmpty(fSystemID))
			{
				Parser().Write(" SYSTEM \"");
				Parser().Write(fSystemID);
				Parser().Write('"');
			}
			if (fInternalSubset.Length > 0)
			{
				Parser().Write(" [");
				Parser().Write(fInternalSubset);
				Parser().Write(']');
			}
			Parser().Write('>');
		}

		/// <summary>
		/// The replacement text of a general entity of the internal subset, or null.
		/// </summary>
		public string GetEntityValue(string Name)
		{
			string res;
			return fEntities.TryGetValue(Name, out res) ? res : null;
		}

		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			return new TElXMLDOMDocumentType(aCloneOwner, fNodeName, fPublicID, fSystemID, fInternalSubset);
		}

	}
}
