using System.IO;
using System.Text;
using SBPDFCore;
using Xunit;

namespace Security.Tests.Pdf
{
	/// <summary>
	/// The object model, the parser and the writer of SBPDFCore.
	/// </summary>
	public class PdfFileTests
	{
		static TElPDFFile Load(Stream s)
		{
			var f = new TElPDFFile(s);
			f.Load();
			return f;
		}

		static TElPDFDictionary Catalog(TElPDFFile f)
		{
			return (f.Trailer.GetItemByName("Root") as TElPDFRef).Obj.Obj as TElPDFDictionary;
		}

		static string Text(byte[] b) { return Encoding.GetEncoding(28591).GetString(b); }

		[Fact]
		public void ParsesAndAppendsChangesIncrementally()
		{
			byte[] original = PdfSamples.OnePage();
			var ms = PdfSamples.Writable(original);
			var f = Load(ms);
			Assert.Equal(5, f.Root.Count);
			var page = (f.Root[2] as TElPDFRef).Obj.Obj as TElPDFDictionary;
			Assert.Equal("Page", __Global.GetNameObjectFromDictionary(page, "Type", "", true));
			var content = (page.GetItemByName("Contents") as TElPDFRef).Obj.Obj as TElPDFStream;
			Assert.Equal("BT /F1 12 Tf 20 100 Td (Hello PDF) Tj ET", Text(content.Stream));

			var root = f.Trailer.GetItemByName("Root") as TElPDFRef;
			__Global.AddNameObjectToDictionary(Catalog(f), "PageMode", "UseOutlines");
			root.Obj.XrefAdd();
			f.AssembleType = TPDFAssembleType.atAppendChanges;
			f.Save();

			byte[] saved = ms.ToArray();
			Assert.Equal(Text(original), Text(saved).Substring(0, original.Length));
			ms.Position = 0;
			var g = Load(ms);
			Assert.Equal("UseOutlines", __Global.GetNameObjectFromDictionary(Catalog(g), "PageMode", "", true));
			Assert.Equal(Text(original).IndexOf("xref\n0 6"), __Global.GetIntObjectFromDictionary(g.Trailer, "Prev", 0, true));
			Assert.False(g.PromptReassemble);
		}

		[Fact]
		public void ReadsObjectStreamsAndCompressedXrefStreams()
		{
			var ms = PdfSamples.Writable(PdfSamples.ObjectStreams());
			var f = Load(ms);
			Assert.True(f.XRefStreamsUsed);
			Assert.True(f.ContainsObjectStreams);
			Assert.Equal(1, f.GetXRefEntry(2, 0).EntryType);
			Assert.Equal(0, f.GetXRefEntry(6, 0).EntryType);
			var cat = Catalog(f);
			var pages = __Global.GetDictionaryObjectFromDictionary(cat, "Pages", true);
			var page = (__Global.GetArrayObjectFromDictionary(pages, "Kids", true)[0] as TElPDFRef).Obj.Obj as TElPDFDictionary;
			var content = (page.GetItemByName("Contents") as TElPDFRef).Obj.Obj as TElPDFStream;
			Assert.Equal("BT /F1 12 Tf 20 100 Td (Hello PDF) Tj ET", Text(content.DecompressedStream));

			// appending to such a file writes an xref stream again
			__Global.AddNameObjectToDictionary(cat, "PageMode", "UseNone");
			(f.Trailer.GetItemByName("Root") as TElPDFRef).Obj.XrefAdd();
			f.Save();
			ms.Position = 0;
			var g = Load(ms);
			Assert.Equal("UseNone", __Global.GetNameObjectFromDictionary(Catalog(g), "PageMode", "", true));
			Assert.Equal(407, __Global.GetIntObjectFromDictionary(g.Trailer, "Prev", 0, true));
			// qpdf finds its /Size one more than the highest object number in the xref
			string d = Path.Combine(Path.GetTempPath(), "pdf-xref-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			File.WriteAllBytes(Path.Combine(d, "x.pdf"), ms.ToArray());
			Assert.Contains("No syntax or stream encoding errors", PdfSigning.Run(d, "qpdf", "--check x.pdf"));
		}

		[Fact]
		public void ReassemblesIntoANewFile()
		{
			var ms = PdfSamples.Writable(PdfSamples.ObjectStreams());
			var f = Load(ms);
			f.AssembleType = TPDFAssembleType.atReassemble;
			f.Save();
			Assert.StartsWith("%PDF-1.5", Text(ms.ToArray()));
			ms.Position = 0;
			var g = Load(ms);
			Assert.False(g.XRefStreamsUsed);
			Assert.Equal("Catalog", __Global.GetNameObjectFromDictionary(Catalog(g), "Type", "", true));
		}

		[Fact]
		public void RebuildsAWrongXrefTableFromTheObjects()
		{
			byte[] data = PdfSamples.OnePage();
			string s = Text(data);
			// startxref points at a trailer without its table
			int x = s.IndexOf("xref\n0 6");
			s = s.Substring(0, x) + s.Substring(s.IndexOf("trailer"));
			var f = Load(PdfSamples.Writable(Encoding.GetEncoding(28591).GetBytes(s)));
			Assert.True(f.PromptReassemble);
			Assert.Equal("Catalog", __Global.GetNameObjectFromDictionary(Catalog(f), "Type", "", true));
		}

		[Fact]
		public void AStreamLengthAFewBytesTooLongStopsBeforeEndstream()
		{
			var f = new TElPDFFile(new MemoryStream());
			var s = new TElPDFStream(f);
			s.Dict = new TElPDFDictionary(f);
			__Global.AddIntObjectToDictionary(s.Dict, "Length", 10);
			s.Data = Encoding.ASCII.GetBytes("stream\nq 1 0 0\nendstream");
			Assert.Equal("q 1 0 0", Text(s.Stream));
		}

		[Fact]
		public void DecompressedStreamFollowsNewDataAndFailsAgainAfterAFailure()
		{
			var f = new TElPDFFile(new MemoryStream());
			var s = __Global.CreateStream(f);
			s.Stream = Encoding.ASCII.GetBytes("first");
			__Global.CompressStream(s, false);
			Assert.Equal("first", Text(s.DecompressedStream));
			var t = __Global.CreateStream(f);
			t.Stream = Encoding.ASCII.GetBytes("second");
			__Global.CompressStream(t, false);
			s.Stream = t.Stream;
			Assert.Equal("second", Text(s.DecompressedStream));
			// a TIFF predictor is refused on every read, not only the first
			var parms = new TElPDFDictionary(f);
			__Global.AddIntObjectToDictionary(parms, "Predictor", 2);
			t.Dict.SetItemByName("DecodeParms", parms);
			Assert.ThrowsAny<EElPDFError>(() => t.DecompressedStream);
			Assert.ThrowsAny<EElPDFError>(() => t.DecompressedStream);
			// two whole stored blocks, then one whose LEN and NLEN disagree
			var z = new MemoryStream();
			z.Write(new byte[] { 0x78, 0x9C }, 0, 2);
			for (int k = 0; k < 2; k++) { z.Write(new byte[] { 0, 0xFF, 0xFF, 0, 0 }, 0, 5); z.Write(new byte[65535], 0, 65535); }
			z.Write(new byte[] { 1, 5, 0, 5, 0 }, 0, 5);
			s.Stream = z.ToArray();
			Assert.ThrowsAny<EElPDFError>(() => s.DecompressedStream);
			Assert.ThrowsAny<EElPDFError>(() => s.DecompressedStream);
		}

		[Fact]
		public void ValuesSetInsideARenderedArrayReachItsBytes()
		{
			var f = new TElPDFFile(new MemoryStream());
			var arr = new TElPDFArray(f);
			var str = new TElPDFString(f) { Str = "a" };
			var name = new TElPDFName(f) { Name = "N" };
			var flag = new TElPDFBoolean(f) { Bool = false };
			arr.Add(str);
			arr.Add(name);
			arr.Add(flag);
			arr.Render = true;
			str.Str = "b";
			name.Name = "M";
			flag.Bool = true;
			Assert.Equal(new[] { "[", "(b)", "/M", "true", "]" }, Text(arr.Data).Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void RefusesFilesWithoutATrailer()
		{
			var f = new TElPDFFile(PdfSamples.Writable(Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj\n<< >>\nendobj\n")));
			Assert.ThrowsAny<EElPDFError>(() => f.Load());
		}

		[Fact]
		public void NamesAndStringsKeepTheirEscapes()
		{
			var f = new TElPDFFile(new MemoryStream());
			var name = new TElPDFName(f);
			name.Data = Encoding.ASCII.GetBytes("/A#20B#2F");
			Assert.Equal("A B/", name.Name);
			name.Name = "x y#";
			Assert.Equal("/x#20y#23", Text(name.Data));

			var str = new TElPDFString(f);
			str.Data = Encoding.ASCII.GetBytes("(a\\(b\\)\\101\\n)");
			Assert.Equal("a(b)A\n", str.Str);
			str.Data = Encoding.ASCII.GetBytes("<48656C6C6F7>");
			Assert.Equal("Hellop", str.Str);
			Assert.Equal(TPDFStringEncoding.seHex, str.Encoding);
			str.Encoding = TPDFStringEncoding.sePlain;
			str.Str = "\u0001(x)";
			Assert.Equal("(\\001\\(x\\))", Text(str.Data));

			var real = new TElPDFReal(f);
			real.Data = Encoding.ASCII.GetBytes("-2.5");
			Assert.False(real.IsInt);
			Assert.Equal(-3, real.IntValue);
		}
	}
}
