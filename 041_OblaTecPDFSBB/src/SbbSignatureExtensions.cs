/*
 * Builds a composite PDF font backed by a subsetted TrueType program for a signature widget's
 * text, and turns off the widget's automatic layout so the caller's font and placement are kept.
 * AddTrueTypeFont calls CreateSignatureFont, which loads or reuses the TrueType program and fills
 * a CID font descriptor from its metrics. It then writes a two-byte CID-to-glyph map and a
 * ToUnicode CMap, and subsets the font to the glyphs the given text uses. Parsed fonts and subset
 * bytes sit in two process-wide concurrent caches, each checked and filled under its own lock, so
 * repeat calls with the same font and text reuse earlier work.
 */
using iText.Kernel.Font;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace OblaTec.PDF.SBB
{
    public static class SbbSignatureExtensions
    {
        /// <summary>
        /// Used in place of a requested font whose file is not in FontLocation and that has no
        /// registered-font alternative.
        /// </summary>
        private const string FallbackFontName = "tahoma.ttf";
        private const string PDF_FONT_ENCODING = "Identity-H";
        private const string PDF_FONT_RESOURCE_NAME = "T1_0";
        private const string PDF_FONT_REGISTRY = "Adobe";
        private const string PDF_FONT_ORDERING = "UCS";
        private const string PDF_FONT_SUBTYPE = "CIDFontType2";
        private const string PLACEHOLDER_BFRANGE = "{bfrange}";
        private const string PLACEHOLDER_BFRANGESIZE = "{bfrangesize}";
        private const string BFRANGE_FORMAT = "<{1}><{1}><{1}>";
        /// <summary>
        /// Lowercase hex without padding: 65 becomes "41" and 255 becomes "ff". Padding to four
        /// digits happens when the bfrange lines are built.
        /// </summary>
        private const string GRYPT_TOSTRING_FORMAT = "x";

        /// <summary>
        /// Directory searched first for font files. It is joined to the file name with
        /// Path.Combine, so a missing trailing separator still gives a valid path.
        /// </summary>
        public static string FontLocation { get; set; } = @"C:\Windows\Fonts\";

        /// <summary>
        /// Built once, on first use. For each font, {bfrangesize} is replaced with the entry count
        /// and {bfrange} with the entry lines.
        /// </summary>
        internal static readonly Lazy<string> ttfUnicodeTemplate = new Lazy<string>(() =>
         {
             return @"%!PS-Adobe-3.0 Resource-CMap
%%BeginResource: CMap Test-Map-Name
%%Title: (Test-Map-Name Adobe UCS 0)
%%Version: 1
/CIDInit /ProcSet findresource begin
12 dict begin
begincmap
/CIDSystemInfo 3 dict dup begin
/Registry (Adobe) def
/Ordering (UCS) def
/Supplement 0 def
end def
/CMapName /Test-Map-Name def
/CMapVersion 1 def
/CMapType 0 def
/WMode 0 def
1 begincodespacerange
<0000> <FFFF>
endcodespacerange
{bfrangesize} beginbfrange
{bfrange}
endbfrange
endcmap
CMapName currentdict /CMap defineresource pop
end
end
%%EndResource
%%EOF";
         });

        /// <summary>
        /// Keyed by the font name exactly as the caller passed it, not by the resolved file name.
        /// So "Foo" and "Foo.ttf" are parsed and cached separately.
        /// </summary>
        internal static readonly Lazy<IDictionary<string, iText.IO.Font.TrueTypeFont>> FontCaches = new Lazy<IDictionary<string, iText.IO.Font.TrueTypeFont>>(() =>
        {
            return new ConcurrentDictionary<string, iText.IO.Font.TrueTypeFont>();
        });

        /// <summary>
        /// Holds subset font bytes per font name and text pair, so the same font with different
        /// text gets its own subset.
        /// </summary>
        internal static readonly Lazy<IDictionary<string, byte[]>> GlyphCaches = new Lazy<IDictionary<string, byte[]>>(() =>
        {
            return new ConcurrentDictionary<string, byte[]>();
        });

        /// <summary>
        /// _syncLock makes the font-cache check and load one step, and _syncLock2 does the same for
        /// the subset cache. Concurrent calls for the same key therefore do not both build it.
        /// </summary>
        internal static readonly object _syncLock = new object();
        internal static readonly object _syncLock2 = new object();

        /// <summary>
        /// Adds the four parts of the generated font to the widget: the composite and CID fonts as
        /// fonts, and the system info and descriptor as plain font objects.
        /// </summary>
        public static void AddTrueTypeFont(this SBPDF.TElPDFSignatureWidgetProps sigWidget, string fontName, string text)
        {
            var font = CreateSignatureFont(fontName, text);
            
            sigWidget.AddFont(font.Font0);
            sigWidget.AddFont(font.CidFont);
            sigWidget.AddFontObject(font.SystemInfo);
            sigWidget.AddFontObject(font.FontDescriptor);
        }

        /// <summary>
        /// Returns four linked objects: the composite font points to the CID font, and the CID font
        /// points to the system info and the descriptor.
        /// </summary>
        private static SignatureFont CreateSignatureFont(string fontName, string text)
        {
            SBPDF.TElPDFCompositeFont font0 = new SBPDF.TElPDFCompositeFont();
            SBPDF.TElPDFCIDFont cidFont = new SBPDF.TElPDFCIDFont();
            SBPDF.TElPDFCIDSystemInfo systemInfo = new SBPDF.TElPDFCIDSystemInfo();
            SBPDF.TElPDFCIDFontDescriptor fontDescriptor = new SBPDF.TElPDFCIDFontDescriptor();
            iText.IO.Font.TrueTypeFont fontFile = null;
            byte[] cachedFile = null;
            bool isCachedFileAlreadyExisted = false;
            // For example, font "Foo" with text "AB" gives the key "Foo|AB".
            var glyphCacheKey = fontName + "|" + text;
            lock(_syncLock)
            {
                // On a font-cache hit only the subset may still need building. cachedFile is read
                // here but applied later, under _syncLock2.
                if (FontCaches.Value.ContainsKey(fontName))
                {
                    fontFile = FontCaches.Value[fontName];
                    if (GlyphCaches.Value.ContainsKey(glyphCacheKey))
                    {
                        cachedFile = GlyphCaches.Value[glyphCacheKey];
                        isCachedFileAlreadyExisted = true;
                    }
                }
                else
                {
                    string fontLocation = FontLocation;
                    var effectiveFontName = fontName;
                    // A name with no dot gets ".ttf" appended, so "Foo" looks for "Foo.ttf", while
                    // "Foo.otf" is used as given.
                    if (!effectiveFontName.Contains("."))
                    {
                        effectiveFontName += ".ttf";
                    }
                    var ttfFile = Path.Combine(fontLocation, effectiveFontName);

                    iText.Kernel.Font.PdfFont font = null;

                    // When the file is missing, the fallback path is set first. For two specific
                    // names, a font registered from the system font directories is tried instead,
                    // and the fallback file is used only if font is still null.
                    if (!File.Exists(ttfFile))
                    {
                        ttfFile = Path.Combine(fontLocation, FallbackFontName);

                        //Use registered fonts
                        string dllFallbackFontName = null;
                        if(fontName.Equals("ANGSAU", StringComparison.OrdinalIgnoreCase))
                        {
                            dllFallbackFontName = "AngsanaUPC"; 
                        }
                        else if(fontName.Equals("CORDIAB", StringComparison.OrdinalIgnoreCase))
                        {
                            dllFallbackFontName = "Cordia New Bold";
                        }
                        if (dllFallbackFontName != null)
                        {
                            iText.Kernel.Font.PdfFontFactory.RegisterSystemDirectories();
                            font = iText.Kernel.Font.PdfFontFactory.CreateRegisteredFont(dllFallbackFontName);
                        }
                    }

                    if (font == null)
                    {
                        // Identity-H addresses glyphs by two-byte codes, which matches the
                        // Encoding later set on the composite font.
                        font = PdfFontFactory.CreateFont(ttfFile, PDF_FONT_ENCODING);
                    }
                    fontFile = font.GetFontProgram() as iText.IO.Font.TrueTypeFont;
                    // Stored under the caller's name, so later calls skip the file lookup and the
                    // parsing.
                    FontCaches.Value.TryAdd(fontName, fontFile);
                }
            }
            

            iText.IO.Font.FontMetrics fontMetrics = fontFile.GetFontMetrics();
            var gryphs = fontFile.GetActiveCmap();

            // The box is read as lower-left x and y, then upper-right x and y.
            int[] bbox = fontMetrics.GetBbox();

            fontDescriptor.FontName = fontFile.GetFontNames().GetFontName();
            fontDescriptor.Ascent = fontMetrics.GetAscender();
            fontDescriptor.Descent = fontMetrics.GetDescender();
            fontDescriptor.CapHeight = fontMetrics.GetCapHeight();
            fontDescriptor.Flags = fontFile.GetPdfFontFlags();
            fontDescriptor.FontBBoxX1 = bbox[0];
            fontDescriptor.FontBBoxY1 = bbox[1];
            fontDescriptor.FontBBoxX2 = bbox[2];
            fontDescriptor.FontBBoxY2 = bbox[3];
            fontDescriptor.ItalicAngle = fontMetrics.GetItalicAngle();
            fontDescriptor.StemV = fontMetrics.GetStemV();
            // The missing-glyph width and the CID font's default width are given the same value.
            fontDescriptor.MissingWidth = 700;
            cidFont.DW = 700;

            // Two bytes for each code point from 0 to 0xFFFF: 65536 × 2 = 0x20000.
            var cidMap = new byte[0x20000];
            var hexCMap = new Dictionary<string, string>();
            var codes = new List<int>();

            // Walks each code point in the font's active cmap. Each entry can feed the width table
            // and the CID-to-glyph map, and, when its character appears in text, also the subset
            // and the ToUnicode map.
            foreach (var glyph in gryphs)
            {
                var iGlyph = fontFile.GetGlyph(glyph.Key);
                if (iGlyph != null)
                {
                    int ucode = glyph.Key;
                    int code;
                    int width;

                    // Code point 92 gets glyph code 1 and zero width, and below it is added to the
                    // subset whatever text contains.
                    if (ucode == 92)
                    {
                        code = 1;
                        width = 0;
                    }
                    else
                    {
                        code = iGlyph.GetCode();
                        width = iGlyph.GetWidth();
                    }

                    // Keeps code points 0 to 0xFFFE whose glyph code is nonzero. The map is
                    // big-endian: code point 0x41 with glyph 0x0123 sets cidMap[0x82] = 0x01 and
                    // cidMap[0x83] = 0x23.
                    if (ucode < 0xFFFF && ucode >= 0 && code > 0)
                    {
#pragma warning disable CA1416
                        cidFont.W.Add(ucode, width);
#pragma warning restore CA1416
                        cidMap[ucode * 2] = (byte)((code >> 8) & 0xff);
                        cidMap[ucode * 2 + 1] = (byte)((code) & 0xff);
                    }

                    // Intersect compares the glyph's characters with the characters of text, so
                    // only glyphs the text uses reach the subset and the ToUnicode map.
                    if (iGlyph.GetUnicodeChars().Intersect(text).Any()
                        || ucode == 92)
                    {
                        codes.Add(code);
                        var hexCode = code.ToString(GRYPT_TOSTRING_FORMAT);
                        var hexUnicode = iGlyph.GetUnicode().ToString(GRYPT_TOSTRING_FORMAT);
                        // When two code points share one glyph code, the code goes into the map
                        // once and the first Unicode value seen is kept.
                        if (!hexCMap.ContainsKey(hexCode))
                        {
                            hexCMap.Add(hexCode, hexUnicode);
                        }
                    }
                }
            }

            lock(_syncLock2)
            {
                // Reuses subset bytes found earlier under _syncLock, or added by another call
                // since then. Otherwise it subsets the font to codes and stores the result for
                // later calls with the same key.
                if (isCachedFileAlreadyExisted || GlyphCaches.Value.ContainsKey(glyphCacheKey))
                {
                    fontDescriptor.FontFile2 = cachedFile ?? GlyphCaches.Value[glyphCacheKey];
                }
                else
                {
                    // The second argument asks GetSubset to subset the font rather than embed the
                    // whole program.
                    fontDescriptor.FontFile2 = fontFile.GetSubset(codes, true);
                    GlyphCaches.Value.TryAdd(glyphCacheKey, fontDescriptor.FontFile2.ToArray());
                }
            }
            
            cidFont.CIDToGIDMapData = cidMap;

            // The code shown is the CID, which is the Unicode value (cidMap takes it to the glyph),
            // so each entry maps it to itself, zero-padded to four hex digits: U+0041 becomes
            // "<0041><0041><0041>".
            var toUnicode = ttfUnicodeTemplate.Value.Replace(PLACEHOLDER_BFRANGE, string.Join(Environment.NewLine, hexCMap.Select(s => string.Format(BFRANGE_FORMAT, s.Key.PadLeft(4, '0'), s.Value.PadLeft(4, '0')))));

            // The count goes into {bfrangesize} after the entry lines are in place; for example,
            // three distinct glyph codes give "3 beginbfrange".
            font0.ToUnicode = toUnicode.Replace(PLACEHOLDER_BFRANGESIZE, hexCMap.Count.ToString()).BytesOfString();
            font0.BaseFont = fontDescriptor.FontName;
            font0.Encoding = PDF_FONT_ENCODING;
            font0.ResourceName = PDF_FONT_RESOURCE_NAME;
            font0.DescendantFonts = cidFont;

            systemInfo.Registry = PDF_FONT_REGISTRY;
            systemInfo.Ordering = PDF_FONT_ORDERING;
        
            // CIDFontType2 marks the descendant as TrueType-based, which matches the FontFile2
            // bytes set on its descriptor.
            cidFont.Subtype = PDF_FONT_SUBTYPE;
            cidFont.BaseFont = fontDescriptor.FontName;
            cidFont.CIDSystemInfo = systemInfo;
            cidFont.FontDescriptor = fontDescriptor;

            return new SignatureFont(font0, cidFont, systemInfo, fontDescriptor);
        }

        /*
           Disable auto-properties of TElPDFSignatureWidgetProps
         */
        public static void DisableAutoProperties(this SBPDF.TElPDFSignatureWidgetProps sigWidget)
        {
            //Auto-prp font override begin - to prevent widget font overriden by PDF lib 
            sigWidget.AutoAdjustEncoding = true;
            // Each automatic option is switched off so the library does not resize, reposition or
            // refill the widget, which keeps the fonts added through AddTrueTypeFont.
            sigWidget.AutoText = false;
            sigWidget.AutoSize = false;
            sigWidget.AutoPos = false;
            sigWidget.AutoStretchBackground = false;
            sigWidget.AutoFontSize = false; //hack for making auto-prp font override
            sigWidget.HideDefaultText = true;
            sigWidget.BackgroundStyle = SBPDF.TSBPDFWidgetBackgroundStyle.wbsTransparent;
            //Auto-prp font override end
        }
    }
}
