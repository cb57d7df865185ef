// Stand-in for iText 7's font programs (iText.IO.Font, iText.IO.Font.Otf, iText.Kernel.Font),
// which no registry here serves: a TrueType file (OpenType spec: head, hhea, hmtx, maxp, cmap,
// OS/2, post, name, loca, glyf) read for what part 040's signature font calls: names, metrics
// in 1000-unit glyph space, the Unicode cmap, glyph widths, font flags, and a glyph subset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace iText.IO.Font
{
	public class FontNames
	{
		internal string fontName, fullName;
		public string GetFontName() { return fontName; }
	}

	public class FontMetrics
	{
		internal int[] bbox;
		internal int ascender, descender, capHeight, italicAngle, stemV;
		public int[] GetBbox() { return bbox; }
		public int GetAscender() { return ascender; }
		public int GetDescender() { return descender; }
		public int GetCapHeight() { return capHeight; }
		public int GetItalicAngle() { return italicAngle; }
		public int GetStemV() { return stemV; }
	}

	public abstract class FontProgram
	{
	}

	/// <summary>Fonts read once per path (PdfFontFactory.CreateFont with cached set).</summary>
	public class FontCache
	{
		internal static readonly Dictionary<string, TrueTypeFont> Fonts = new Dictionary<string, TrueTypeFont>(StringComparer.OrdinalIgnoreCase);
	}

	public class TrueTypeFont : FontProgram
	{
		readonly byte[] data;
		readonly Dictionary<string, int[]> tables = new Dictionary<string, int[]>();
		readonly Dictionary<int, int[]> cmap = new Dictionary<int, int[]>();
		readonly FontNames names = new FontNames();
		readonly FontMetrics metrics = new FontMetrics();
		int[] advances;
		int unitsPerEm, numGlyphs, flags;

		int U16(int o) { return (data[o] << 8) | data[o + 1]; }
		short S16(int o) { return (short)U16(o); }
		int S32(int o) { return (U16(o) << 16) | U16(o + 2); }
		int Table(string tag) { return tables.TryGetValue(tag, out var t) ? t[0] : throw new IOException("The font has no " + tag + " table."); }
		int Scale(int v) { return v * 1000 / unitsPerEm; }

		public TrueTypeFont(byte[] data)
		{
			this.data = data;
			int n = U16(4);
			for (int i = 0; i < n; i++)
			{
				int e = 12 + 16 * i;
				tables[Encoding.ASCII.GetString(data, e, 4)] = new[] { S32(e + 8), S32(e + 12) };
			}
			int head = Table("head"), hhea = Table("hhea"), hmtx = Table("hmtx");
			unitsPerEm = U16(head + 18);
			numGlyphs = U16(Table("maxp") + 4);
			metrics.bbox = new[] { Scale(S16(head + 36)), Scale(S16(head + 38)), Scale(S16(head + 40)), Scale(S16(head + 42)) };
			metrics.ascender = Scale(S16(hhea + 4));
			metrics.descender = Scale(S16(hhea + 6));
			int hMetrics = U16(hhea + 34);
			advances = new int[numGlyphs];
			for (int g = 0; g < numGlyphs; g++)
				advances[g] = Scale(U16(hmtx + 4 * Math.Min(g, hMetrics - 1)));
			int weight = 400;
			if (tables.ContainsKey("OS/2"))
			{
				int os2 = Table("OS/2");
				weight = U16(os2 + 4);
				metrics.capHeight = U16(os2) >= 2 ? Scale(S16(os2 + 88)) : metrics.ascender;
			}
			else
				metrics.capHeight = metrics.ascender;
			bool fixedPitch = false;
			if (tables.ContainsKey("post"))
			{
				int post = Table("post");
				metrics.italicAngle = S16(post + 4);
				fixedPitch = S32(post + 12) != 0;
			}
			metrics.stemV = 10 + 220 * (weight - 50) * (weight - 50) / (900 * 900);
			flags = (fixedPitch ? 1 : 0) | 32 | (metrics.italicAngle != 0 ? 64 : 0) | (weight >= 700 ? 262144 : 0);
			ReadNames();
			ReadCmap();
		}

		void ReadNames()
		{
			if (!tables.ContainsKey("name"))
				return;
			int t = Table("name"), count = U16(t + 2), strings = t + U16(t + 4);
			for (int i = 0; i < count; i++)
			{
				int r = t + 6 + 12 * i, platform = U16(r), id = U16(r + 6), len = U16(r + 8), off = strings + U16(r + 10);
				string s = platform == 3 || platform == 0 ? Encoding.BigEndianUnicode.GetString(data, off, len) : Encoding.ASCII.GetString(data, off, len);
				if (id == 6 && names.fontName == null) names.fontName = s;
				if (id == 4 && names.fullName == null) names.fullName = s;
			}
		}

		/// <summary>The Unicode subtable: format 12 (3,10) first, else format 4 (3,1 or 0,x).</summary>
		void ReadCmap()
		{
			int t = Table("cmap"), n = U16(t + 2), best = -1, bestFormat = 0;
			for (int i = 0; i < n; i++)
			{
				int p = U16(t + 4 + 8 * i), e = U16(t + 6 + 8 * i), sub = t + S32(t + 8 + 8 * i), f = U16(sub);
				if ((f == 12 && (p == 3 && e == 10 || p == 0)) || (f == 4 && (p == 3 && e == 1 || p == 0) && bestFormat != 12))
				{
					best = sub;
					bestFormat = f;
				}
			}
			if (best < 0)
				throw new IOException("The font has no Unicode cmap.");
			if (bestFormat == 12)
			{
				int groups = S32(best + 12);
				for (int i = 0; i < groups; i++)
				{
					int g = best + 16 + 12 * i, start = S32(g), end = S32(g + 4), gid = S32(g + 8);
					for (int c = start; c <= end && c <= 0x10FFFF; c++)
						Map(c, gid + c - start);
				}
				return;
			}
			int segs = U16(best + 6) / 2, ends = best + 14, starts = ends + 2 * segs + 2, deltas = starts + 2 * segs, ranges = deltas + 2 * segs;
			for (int s = 0; s < segs; s++)
			{
				int end = U16(ends + 2 * s), start = U16(starts + 2 * s), delta = S16(deltas + 2 * s), ro = U16(ranges + 2 * s);
				for (int c = start; c <= end && c != 0xFFFF; c++)
				{
					int gid = ro == 0 ? (c + delta) & 0xFFFF : U16(ranges + 2 * s + ro + 2 * (c - start));
					if (ro != 0 && gid != 0)
						gid = (gid + delta) & 0xFFFF;
					Map(c, gid);
				}
			}
		}

		void Map(int c, int gid)
		{
			if (gid > 0 && gid < numGlyphs)
				cmap[c] = new[] { gid, advances[gid] };
		}

		public FontNames GetFontNames() { return names; }
		public FontMetrics GetFontMetrics() { return metrics; }
		public int GetPdfFontFlags() { return flags; }

		/// <summary>Unicode code point to {glyph id, width}.</summary>
		public IDictionary<int, int[]> GetActiveCmap() { return cmap; }

		public Otf.Glyph GetGlyph(int unicode)
		{
			return cmap.TryGetValue(unicode, out var g) ? new Otf.Glyph(g[0], g[1], unicode) : null;
		}

		/// <summary>
		/// The font with only the given glyphs' outlines (and glyph 0 and the components of composite
		/// glyphs): glyph ids stay as they were, so a CIDToGIDMap still holds; the other glyphs are
		/// left empty. With subset false, the whole font file.
		/// </summary>
		public byte[] GetSubset(ICollection<int> glyphs, bool subset)
		{
			if (!subset)
				return (byte[])data.Clone();
			int head = Table("head"), loca = Table("loca"), glyf = Table("glyf");
			bool longLoca = S16(head + 50) == 1;
			Func<int, int> at = g => longLoca ? S32(loca + 4 * g) : 2 * U16(loca + 2 * g);
			var keep = new SortedSet<int>(glyphs.Where(g => g >= 0 && g < numGlyphs)) { 0 };
			var todo = new Stack<int>(keep);
			while (todo.Count > 0)
			{
				int g = todo.Pop(), o = glyf + at(g);
				if (at(g + 1) == at(g) || S16(o) >= 0)
					continue;
				int p = o + 10, fl;
				do
				{
					fl = U16(p);
					int component = U16(p + 2);
					if (keep.Add(component))
						todo.Push(component);
					p += 4 + ((fl & 1) != 0 ? 4 : 2) + ((fl & 8) != 0 ? 2 : (fl & 0x40) != 0 ? 4 : (fl & 0x80) != 0 ? 8 : 0);
				} while ((fl & 0x20) != 0);
			}
			var newGlyf = new MemoryStream();
			var newLoca = new byte[4 * (numGlyphs + 1)];
			for (int g = 0; g < numGlyphs; g++)
			{
				Put32(newLoca, 4 * g, (int)newGlyf.Length);
				if (keep.Contains(g))
				{
					newGlyf.Write(data, glyf + at(g), at(g + 1) - at(g));
					while (newGlyf.Length % 4 != 0) newGlyf.WriteByte(0);
				}
			}
			Put32(newLoca, 4 * numGlyphs, (int)newGlyf.Length);
			var newHead = data.Skip(head).Take(tables["head"][1]).ToArray();
			newHead[50] = 0; newHead[51] = 1;
			Put32(newHead, 8, 0);
			var output = new SortedDictionary<string, byte[]>(StringComparer.Ordinal) { { "head", newHead }, { "loca", newLoca }, { "glyf", newGlyf.ToArray() } };
			foreach (string tag in new[] { "hhea", "hmtx", "maxp", "cvt ", "fpgm", "prep" })
				if (tables.TryGetValue(tag, out var t))
					output[tag] = data.Skip(t[0]).Take(t[1]).ToArray();
			return Assemble(output);
		}

		static void Put32(byte[] b, int o, int v)
		{
			b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
		}

		static int CheckSum(byte[] b)
		{
			int sum = 0;
			for (int i = 0; i < b.Length; i += 4)
				sum += ((i < b.Length ? b[i] : 0) << 24) | ((i + 1 < b.Length ? b[i + 1] : 0) << 16) | ((i + 2 < b.Length ? b[i + 2] : 0) << 8) | (i + 3 < b.Length ? b[i + 3] : 0);
			return sum;
		}

		static byte[] Assemble(SortedDictionary<string, byte[]> output)
		{
			int n = output.Count, log = 0;
			while ((2 << log) <= n) log++;
			var dir = new byte[12 + 16 * n];
			Put32(dir, 0, 0x00010000);
			dir[4] = (byte)(n >> 8); dir[5] = (byte)n;
			int range = 16 << log;
			dir[6] = (byte)(range >> 8); dir[7] = (byte)range; dir[9] = (byte)log;
			dir[10] = (byte)((n * 16 - range) >> 8); dir[11] = (byte)(n * 16 - range);
			var body = new MemoryStream();
			int i = 0;
			foreach (var t in output)
			{
				int e = 12 + 16 * i++;
				Encoding.ASCII.GetBytes(t.Key, 0, 4, dir, e);
				Put32(dir, e + 4, CheckSum(t.Value));
				Put32(dir, e + 8, dir.Length + (int)body.Length);
				Put32(dir, e + 12, t.Value.Length);
				body.Write(t.Value, 0, t.Value.Length);
				while (body.Length % 4 != 0) body.WriteByte(0);
			}
			var font = dir.Concat(body.ToArray()).ToArray();
			int entry = Array.IndexOf(output.Keys.ToArray(), "head");
			int headOffset = (font[12 + 16 * entry + 8] << 24) | (font[12 + 16 * entry + 9] << 16) | (font[12 + 16 * entry + 10] << 8) | font[12 + 16 * entry + 11];
			Put32(font, headOffset + 8, unchecked((int)0xB1B0AFBA - CheckSum(font)));
			return font;
		}
	}
}

namespace iText.IO.Font.Otf
{
	public class Glyph
	{
		readonly int code, width, unicode;
		public Glyph(int code, int width, int unicode) { this.code = code; this.width = width; this.unicode = unicode; }
		public int GetCode() { return code; }
		public int GetWidth() { return width; }
		public int GetUnicode() { return unicode; }
		public char[] GetUnicodeChars() { return char.ConvertFromUtf32(unicode).ToCharArray(); }
	}
}

namespace iText.Kernel.Font
{
	using iText.IO.Font;

	public class PdfFont
	{
		readonly FontProgram program;
		internal PdfFont(FontProgram program) { this.program = program; }
		public FontProgram GetFontProgram() { return program; }
	}

	public static class PdfFontFactory
	{
		static readonly List<string> Directories = new List<string>();

		/// <summary>The system's font folders: Windows' Fonts folder, or the usual ones of Linux.</summary>
		public static void RegisterSystemDirectories()
		{
			lock (Directories)
				foreach (string d in new[] { Path.Combine(Environment.GetEnvironmentVariable("WINDIR") ?? "C:\\Windows", "Fonts"), "/usr/share/fonts", "/usr/local/share/fonts" })
					if (Directory.Exists(d) && !Directories.Contains(d))
						Directories.Add(d);
		}

		/// <summary>A font of a registered folder whose full or PostScript name is the one given; null if none.</summary>
		public static PdfFont CreateRegisteredFont(string fontName)
		{
			string[] dirs;
			lock (Directories)
				dirs = Directories.ToArray();
			foreach (string d in dirs)
				foreach (string f in Directory.GetFiles(d, "*.ttf", SearchOption.AllDirectories))
				{
					var font = Load(f, true);
					if (string.Equals(font.GetFontNames().fullName, fontName, StringComparison.OrdinalIgnoreCase)
						|| string.Equals(font.GetFontNames().GetFontName(), fontName, StringComparison.OrdinalIgnoreCase))
						return new PdfFont(font);
				}
			return null;
		}

		public static PdfFont CreateFont(string fontProgram, string encoding, bool embedded, bool cached)
		{
			return new PdfFont(Load(fontProgram, cached));
		}

		static TrueTypeFont Load(string path, bool cached)
		{
			lock (FontCache.Fonts)
			{
				if (cached && FontCache.Fonts.TryGetValue(path, out var font))
					return font;
				font = new TrueTypeFont(File.ReadAllBytes(path));
				if (cached)
					FontCache.Fonts[path] = font;
				return font;
			}
		}
	}
}
