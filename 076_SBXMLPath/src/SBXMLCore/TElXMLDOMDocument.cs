using System;
using System.IO;
using SBUtils;
using SBXMLCharsets;
using SBXMLParser;

namespace SBXMLCore
{
	/// <summary>
	/// The document node (type 9): owns every node it creates, loads itself from a stream through
	/// TElXMLParser and saves itself through a codec. Whitespace between the top-level nodes is kept
	/// as text children, so a document that is loaded and saved unchanged comes back byte for byte
	/// apart from its encoding.
	/// </summary>
	public partial class TElXMLDOMDocument : TElXMLDOMNode
	{
		private const int XMLDeclTag = 1;
		private const int DocTypeTag = 2;
		private const int EntityReferenceTag = 3;
		private const int ElementTag = 4;
		private const int EndTag = 7;
		private const int PITag = 8;
		private const int CDATATag = 9;
		private const int CommentTag = 10;
		private const short FullLoadMode = 7;
		private const int SyntaxErrorCode = 725044;

		protected internal TElXMLDOMNode fFirstChild;
		protected internal TElXMLDOMNode fLastChild;
		protected internal TElXMLDOMNodeList fChildNodes;
		protected internal TElXMLParser fParser;
		/// <summary>
		/// The codec over the stream the document was loaded from; nodes read their raw data and
		/// delayed text through it.
		/// </summary>
		protected internal TElXMLCodec fEnc;
		protected internal TElXMLNamespaceMap FDefaultNSMap;
		protected internal TElXMLDOMImplementation fImplementation;
		protected internal TElXMLDOMAttr FXmlNS;
		protected internal bool FHasXMLDecl;
		protected internal string FXMLVersion;
		protected internal string FXMLEncoding;
		protected internal string FXMLStandalone;
		protected TElXMLCodec FSaveCodec;

		public TElXMLDOMDocument() : base(null)
		{
			fOwnerDocument = this;
			FHasXMLDecl = true;
			FXMLVersion = "1.0";
			FXMLEncoding = "";
			FXMLStandalone = "";
		}

		protected internal override int GetNodeType()
		{
			return 9;
		}

		protected internal override string GetLocalName()
		{
			return "#document";
		}

		protected internal override TElXMLDOMNode GetFirstChild()
		{
			return fFirstChild;
		}

		protected internal override TElXMLDOMNode GetLastChild()
		{
			return fLastChild;
		}

		protected internal override void SetFirstChild(TElXMLDOMNode Node)
		{
			fFirstChild = Node;
		}

		protected internal override void SetLastChild(TElXMLDOMNode Node)
		{
			fLastChild = Node;
		}

		protected internal override void ClearChilds()
		{
			base.ClearChilds();
			fFirstChild = null;
			fLastChild = null;
		}

		protected internal override TElXMLDOMNodeList GetChildNodes()
		{
			if (fChildNodes == null)
				fChildNodes = new TElXMLDOMNodeList(this, "*", false);
			return fChildNodes;
		}

		public override void Destroy()
		{
			ClearChilds();
			object o = fChildNodes;
			SBUtils.__Global.FreeAndNil(ref o);
			fChildNodes = null;
			ReleaseParser();
			o = FDefaultNSMap;
			SBUtils.__Global.FreeAndNil(ref o);
			FDefaultNSMap = null;
			o = FXmlNS;
			SBUtils.__Global.FreeAndNil(ref o);
			FXmlNS = null;
			fImplementation = null;
			base.Destroy();
		}

		private void ReleaseParser()
		{
			object o = fParser;
			SBUtils.__Global.FreeAndNil(ref o);
			fParser = null;
			o = fEnc;
			SBUtils.__Global.FreeAndNil(ref o);
			fEnc = null;
		}

		/// <summary>
		/// Reads the top-level nodes: whitespace, comments, processing instructions, the document
		/// type and exactly one document element; anything else is a syntax error.
		/// </summary>
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			TElXMLDOMNode Child;
			if (aReload)
				return ReloadChildrenFromStream(Mode);
			while (!Parser().sEOF())
			{
				int SavedPos = (int)Parser().LastPos;
				int ChildType = Parser().CheckForMulti(new int[] { EndTag, PITag, CDATATag, CommentTag, DocTypeTag, EntityReferenceTag, ElementTag }, false);
				if (ChildType == 0)
				{
					string ws = Parser().GetWhile(ParserCharSetFlags.hCSF_WS);
					if (ws.Length == 0)
						Parser().RaiseExc("TElXMLDOMDocument: text outside the document element");
					AppendChild(CreateTextNode(ws));
					continue;
				}
				if (ChildType == DocTypeTag)
				{
					if ((DocumentType != null) || (DocumentElement != null))
						Parser().RaiseExc("TElXMLDOMDocument: misplaced document type declaration");
					Child = new TElXMLDOMDocumentType(this, "", "", "", "");
				}
				else if (ChildType == PITag)
					Child = CreateProcessingInstruction(" ", "");
				else if (ChildType == CommentTag)
					Child = CreateComment("");
				else if (ChildType == ElementTag)
				{
					if (DocumentElement != null)
						Parser().RaiseExc("TElXMLDOMDocument: more than one document element");
					Child = CreateElementNS("", " ");
				}
				else
				{
					Parser().RaiseExc("TElXMLDOMDocument: markup outside the document element");
					return false;
				}
				AppendChild(Child);
				Parser().sPos = SavedPos;
				Parser().NextChar();
				if (!Child.SafeParseFromStream(Mode, false))
					Parser().RaiseExc("TElXMLDOMDocument: parsing error");
			}
			if (DocumentElement == null)
				Parser().RaiseExc("TElXMLDOMDocument: document element expected");
			return true;
		}

		/// <summary>
		/// Plain output starts with the XML declaration; every method then writes the children.
		/// </summary>
		protected internal override void InternalSaveToStream(short aMethod)
		{
			if ((aMethod == 0) && FHasXMLDecl)
			{
				Parser().Write("<?xml version=\"");
				Parser().Write(FXMLVersion);
				Parser().Write('"');
				string enc = (FSaveCodec != null) ? FSaveCodec.CharsetName : FXMLEncoding;
				if (!string.IsNullOrEmpty(enc))
				{
					Parser().Write(" encoding=\"");
					Parser().Write(enc);
					Parser().Write('"');
				}
				if (!string.IsNullOrEmpty(FXMLStandalone))
				{
					Parser().Write(" standalone=\"");
					Parser().Write(FXMLStandalone);
					Parser().Write('"');
				}
				Parser().Write("?>");
			}
			SaveChildrenToStream(aMethod);
		}

		/// <summary>
		/// Picks the codec from the byte order mark, or from the first bytes of a UTF-16 declaration
		/// without one; otherwise UTF-8 until the declaration names another encoding.
		/// </summary>
		private TElXMLCodec DetectCodec(Stream aStream)
		{
			long start = aStream.Position;
			byte[] b = new byte[4];
			int n = aStream.Read(b, 0, 4);
			aStream.Position = start;
			if ((n >= 3) && (b[0] == 0xEF) && (b[1] == 0xBB) && (b[2] == 0xBF))
			{
				aStream.Position = start + 3;
				return new TElXMLUTF8Codec(aStream);
			}
			if ((n >= 2) && (b[0] == 0xFF) && (b[1] == 0xFE))
			{
				aStream.Position = start + 2;
				return TElXMLCharsetCodec.CreateCodec("utf-16", aStream);
			}
			if ((n >= 2) && (b[0] == 0xFE) && (b[1] == 0xFF))
			{
				aStream.Position = start + 2;
				return TElXMLCharsetCodec.CreateCodec("utf-16BE", aStream);
			}
			if ((n == 4) && (b[0] == 0x3C) && (b[1] == 0) && (b[2] == 0x3F) && (b[3] == 0))
				return TElXMLCharsetCodec.CreateCodec("utf-16", aStream);
			if ((n == 4) && (b[0] == 0) && (b[1] == 0x3C) && (b[2] == 0) && (b[3] == 0x3F))
				return TElXMLCharsetCodec.CreateCodec("utf-16BE", aStream);
			return new TElXMLUTF8Codec(aStream);
		}

		/// <summary>
		/// Reads "&lt;?xml version=... encoding=... standalone=...?&gt;" when the input starts with
		/// it, and returns the encoding it names.
		/// </summary>
		private string ParseXMLDecl()
		{
			string res = "";
			FHasXMLDecl = false;
			if (!Parser().CheckFor("<?xml", true))
				return res;
			long savedPos = Parser().sPos;
			char savedLast = Parser().Last;
			long savedLastPos = Parser().LastPos;
			Parser().CheckFor("<?xml", false);
			if (!__Global.isXMLblank(Parser().Last))
			{
				Parser().sPos = savedPos;
				Parser().Last = savedLast;
				Parser().LastPos = savedLastPos;
				Parser().FLastCharUsed = false;
				return res;
			}
			FHasXMLDecl = true;
			string name = null;
			while (true)
			{
				Parser().SkipBlank();
				if (Parser().CheckFor("?>", false))
					break;
				if (!Parser().GetNMtok(ref name))
					Parser().RaiseExc("TElXMLDOMDocument: invalid XML declaration");
				Parser().SkipBlank();
				Parser().ExpectString("=");
				Parser().SkipBlank();
				char q = Parser().Last;
				if ((q != '"') && (q != '\''))
					Parser().RaiseExc("TElXMLDOMDocument: quotes expected");
				Parser().NextChar();
				string value = Parser().UntilString(new string(q, 1), false);
				if (name == "version")
					FXMLVersion = value;
				else if (name == "encoding")
					res = value;
				else if (name == "standalone")
					FXMLStandalone = value;
				else
					Parser().RaiseExc("TElXMLDOMDocument: invalid XML declaration");
			}
			FXMLEncoding = res;
			return res;
		}

		/// <summary>
		/// Loads the document from the stream's current position, replacing the current content.
		/// Unless LoadPartially is set every node is read at once (Mode 7); with it, Mode decides what
		/// is read now, and the rest is read later from the stream, which must then stay open. An
		/// empty Encoding lets the document name its own; CR LF becomes LF when NormalizeEOL is set.
		/// </summary>
		public void LoadFromStream(Stream Stream, bool LoadPartially, short Mode, string Encoding, bool NormalizeEOL)
		{
			ClearChilds();
			ReleaseParser();
			if (!Stream.CanSeek)
			{
				MemoryStream copy = new MemoryStream();
				Stream.CopyTo(copy);
				copy.Position = 0;
				Stream = copy;
			}
			if (!LoadPartially)
				Mode = FullLoadMode;
			fParser = new TElXMLParser(this, true, Encoding, NormalizeEOL);
			try
			{
				fEnc = DetectCodec(Stream);
				fParser.fDocEnc = fEnc;
				fParser.NextChar();
				string declared = ParseXMLDecl();
				string wanted = !string.IsNullOrEmpty(Encoding) ? Encoding : declared;
				if (!string.IsNullOrEmpty(wanted) && (fEnc is TElXMLUTF8Codec) && !string.Equals(wanted, "utf-8", StringComparison.OrdinalIgnoreCase) && !string.Equals(wanted, "utf8", StringComparison.OrdinalIgnoreCase) && !wanted.StartsWith("utf-16", StringComparison.OrdinalIgnoreCase))
				{
					long pos = fParser.LastPos;
					TElXMLCodec codec = TElXMLCharsetCodec.CreateCodec(wanted, Stream);
					fEnc.Free();
					fEnc = codec;
					fParser.fDocEnc = codec;
					fParser.sPos = pos;
					fParser.NextChar();
				}
				ParseFromStream(Mode, false);
			}
			catch
			{
				ClearChilds();
				ReleaseParser();
				throw;
			}
		}

		public void LoadFromStream(Stream Stream, bool LoadPartially, TElXMLDOMParserReadMode Mode, string Encoding, bool NormalizeEOL)
		{
			LoadFromStream(Stream, LoadPartially, (short)Mode, Encoding, NormalizeEOL);
		}

		public void LoadFromStream(Stream Stream, string Encoding, bool NormalizeEOL)
		{
			LoadFromStream(Stream, false, FullLoadMode, Encoding, NormalizeEOL);
		}

		public void LoadFromStream(Stream Stream)
		{
			LoadFromStream(Stream, false, FullLoadMode, "", true);
		}

		public void LoadFromFile(string FileName)
		{
			using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				MemoryStream ms = new MemoryStream();
				fs.CopyTo(ms);
				ms.Position = 0;
				LoadFromStream(ms);
			}
		}

		/// <summary>
		/// Writes the document with the given method (0 for plain XML, see SBXMLDefs.cDOMMethod*)
		/// through the codec, which the caller keeps; a null codec means UTF-8, with a byte order
		/// mark only when WriteBOM is set. The output goes through the parser's output codec, so nodes that are not loaded
		/// yet can still be read from the source stream while saving.
		/// </summary>
		public void SaveToStream(Stream Stream, short Method, TElXMLCodec Codec)
		{
			bool ownCodec = Codec == null;
			if (ownCodec)
			{
				Codec = new TElXMLUTF8Codec();
				Codec.WriteBOM = FWriteBOM;
			}
			if (fParser == null)
				fParser = new TElXMLParser(this, false, "", true);
			TElXMLCodec oldOEnc = fParser.fOEnc;
			Codec.Stream = Stream;
			fParser.fOEnc = Codec;
			FSaveCodec = Codec;
			try
			{
				Codec.WriteStartup();
				InternalSaveToStream(Method);
			}
			finally
			{
				fParser.fOEnc = oldOEnc;
				FSaveCodec = null;
				Codec.Stream = null;
				if (ownCodec)
					Codec.Free();
			}
		}

		/// <summary>
		/// Writes the document in the named encoding ("" for UTF-8), without a byte order mark.
		/// </summary>
		public void SaveToStream(Stream Stream, short Method, string Encoding)
		{
			TElXMLCodec codec = TElXMLCharsetCodec.CreateCodec(Encoding, null);
			codec.WriteBOM = false;
			try
			{
				SaveToStream(Stream, Method, codec);
			}
			finally
			{
				codec.Free();
			}
		}

		public void SaveToStream(Stream Stream, TElXMLCodec Codec)
		{
			SaveToStream(Stream, 0, Codec);
		}

		public void SaveToStream(Stream Stream)
		{
			SaveToStream(Stream, 0, (TElXMLCodec)null);
		}

		/// <summary>
		/// The replacement text of an entity declared in the document type, or the reference
		/// itself when none is declared.
		/// </summary>
		protected internal string LookupEntityByRef(string Name)
		{
			string res = (DocumentType != null) ? DocumentType.GetEntityValue(Name) : null;
			return (res != null) ? res : "&" + Name + ";";
		}

		public TElXMLDOMElement CreateElement(string TagName)
		{
			return CreateElementNS("", TagName);
		}

		/// <summary>
		/// The prefix is taken from the qualified name; the declaration it needs is added when the
		/// element is saved, or found among its ancestors once it is appended.
		/// </summary>
		public TElXMLDOMElement CreateElementNS(string NamespaceURI, string QualifiedName)
		{
			TElXMLDOMElement res = new TElXMLDOMElement(this);
			res.fNamespaceURI = (NamespaceURI != null) ? NamespaceURI : "";
			res.fPrefix = __Global.XMLGetPrefix(QualifiedName);
			res.fNodeName = __Global.XMLGetLocalName(QualifiedName);
			return res;
		}

		public TElXMLDOMAttr CreateAttribute(string Name)
		{
			return CreateAttributeNS("", Name);
		}

		/// <summary>
		/// A bare "xmlns" is kept as prefix "xmlns" with an empty local name, as the element's
		/// namespace lookups expect.
		/// </summary>
		public TElXMLDOMAttr CreateAttributeNS(string NamespaceURI, string QualifiedName)
		{
			TElXMLDOMAttr res = new TElXMLDOMAttr(this);
			res.fNamespaceURI = (NamespaceURI != null) ? NamespaceURI : "";
			if (QualifiedName == "xmlns")
			{
				res.fPrefix = "xmlns";
				res.fNodeName = "";
			}
			else
			{
				res.fPrefix = __Global.XMLGetPrefix(QualifiedName);
				res.fNodeName = __Global.XMLGetLocalName(QualifiedName);
			}
			return res;
		}

		public TElXMLDOMText CreateTextNode(string Data)
		{
			TElXMLDOMText res = new TElXMLDOMText(this);
			res.fNodeValue = (Data != null) ? Data : "";
			return res;
		}

		public TElXMLDOMComment CreateComment(string Data)
		{
			TElXMLDOMComment res = new TElXMLDOMComment(this);
			res.fNodeValue = (Data != null) ? Data : "";
			return res;
		}

		public TElXMLDOMCDATASection CreateCDATASection(string Data)
		{
			TElXMLDOMCDATASection res = new TElXMLDOMCDATASection(this);
			res.fNodeValue = (Data != null) ? Data : "";
			return res;
		}

		public TElXMLDOMProcessingInstruction CreateProcessingInstruction(string Target, string Data)
		{
			TElXMLDOMProcessingInstruction res = new TElXMLDOMProcessingInstruction(this);
			res.fNodeName = Target;
			res.fNodeValue = (Data != null) ? Data : "";
			return res;
		}

		/// <summary>
		/// The reference keeps its name as its value, like a parsed "&amp;name;".
		/// </summary>
		public TElXMLDOMEntityReference CreateEntityReference(string Name)
		{
			TElXMLDOMEntityReference res = new TElXMLDOMEntityReference(this);
			res.fNodeValue = Name;
			return res;
		}

		protected internal TElXMLDOMElement GetDocumentElement()
		{
			TElXMLDOMNode n = fFirstChild;
			while ((n != null) && (n.NodeType != 1))
				n = n.NextSibling;
			return n as TElXMLDOMElement;
		}

		protected internal TElXMLDOMDocumentType GetDocumentType()
		{
			TElXMLDOMNode n = fFirstChild;
			while ((n != null) && (n.NodeType != 10))
				n = n.NextSibling;
			return n as TElXMLDOMDocumentType;
		}

		/// <summary>
		/// The implicit declaration of the "xml" prefix, which the namespace axis of XPath always
		/// reports.
		/// </summary>
		protected internal TElXMLDOMAttr GetXmlNS()
		{
			if (FXmlNS == null)
			{
				FXmlNS = CreateAttributeNS("http://www.w3.org/2000/xmlns/", "xmlns:xml");
				FXmlNS.Value = "http://www.w3.org/XML/1998/namespace";
			}
			return FXmlNS;
		}

		public TElXMLDOMElement DocumentElement
		{
			get { return GetDocumentElement(); }
		}

		public TElXMLDOMDocumentType DocumentType
		{
			get { return GetDocumentType(); }
		}

		public TElXMLDOMAttr XmlNS
		{
			get { return GetXmlNS(); }
		}
	}
}
