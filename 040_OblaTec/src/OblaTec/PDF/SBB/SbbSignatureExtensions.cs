/*
 * Builds a composite font with a CIDFontType2 descendant from a TrueType file so that signature
 * widget text can be drawn with it, and sets the widget's automatic layout options.
 * AddTrueTypeFont calls CreateSignatureFont, which loads the font through iText (cached by font
 * name) and maps each code point in the font's cmap to a glyph ID. It then subsets the font to the
 * glyphs whose characters occur in the given text (cached by font name plus text) and fills a
 * ToUnicode CMap template. The four resulting objects are added to the widget. Both caches are
 * process-wide static state guarded by two locks.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using iText.IO.Font;
using iText.IO.Font.Otf;
using iText.Kernel.Font;
using SBPDF;

#endregion

namespace OblaTec.PDF.SBB
{
    public static class SbbSignatureExtensions
    {
        /// <summary>
        /// Folder searched for font files; a requested file that is not there falls back to the
        /// fallback file in this same folder.
        /// </summary>
        public static String FontLocation { get; set; } = "C:\\Windows\\Fonts\\";

        private const String FallbackFontName = "tahoma.ttf";

        private const String PDF_FONT_ENCODING = "Identity-H";
        private const String PDF_FONT_RESOURCE_NAME = "T1_0";
        private const String PDF_FONT_REGISTRY = "Adobe";
        private const String PDF_FONT_ORDERING = "UCS";
        private const String PDF_FONT_SUBTYPE = "CIDFontType2";

        private const String PLACEHOLDER_BFRANGE = "{bfrange}";
        private const String PLACEHOLDER_BFRANGESIZE = "{bfrangesize}";

        /// <summary>
        /// Index 1 is used three times: the code shown is the CID, which is the Unicode value
        /// (CIDToGIDMap takes it to the glyph), so each entry maps it to itself, e.g. U+0041
        /// gives "&lt;0041&gt;&lt;0041&gt;&lt;0041&gt;".
        /// </summary>
        private const String BFRANGE_FORMAT = "<{1}><{1}><{1}>";
        /// <summary>
        /// Lowercase hex without padding, e.g. glyph ID 36 gives "24"; values are padded to four
        /// digits before they go into the CMap.
        /// </summary>
        private const String GRYPT_TOSTRING_FORMAT = "x";
        #region TTF Caches

        /// <summary>
        /// Filled per call with the number of bfrange lines and the lines themselves; the codespace
        /// covers two-byte codes 0000 to FFFF.
        /// </summary>
        internal static readonly Lazy<string> ttfUnicodeTemplate = new Lazy<string>(() =>
            @"%!PS-Adobe-3.0 Resource-CMap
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
%%EOF");

        /// <summary>
        /// Keyed by the name passed in, not the resolved file, so a name that fell back to another
        /// file keeps getting that file's font.
        /// </summary>
        internal static readonly Lazy<IDictionary<String, TrueTypeFont>> FontCaches =
            new Lazy<IDictionary<String, TrueTypeFont>>(() =>
                new ConcurrentDictionary<String, TrueTypeFont>());

        /// <summary>
        /// Subset bytes keyed by font name, a bar and the full text, so the same font with
        /// different text gets separate entries.
        /// </summary>
        internal static readonly Lazy<IDictionary<String, Byte[]>> GlyphCaches =
            new Lazy<IDictionary<String, Byte[]>>(() => new ConcurrentDictionary<String, Byte[]>());

        /// <summary>
        /// _syncLock guards font loading and the first cache lookup; _syncLock2 guards building and
        /// storing subsets.
        /// </summary>
        internal static readonly Object _syncLock = new object();
        internal static readonly Object _syncLock2 = new object();

        #endregion

        /// <summary>
        /// The composite font and its descendant are added as fonts, the system info and descriptor
        /// as font objects; CreateSignatureFont has already linked all four to each other.
        /// </summary>
        public static void AddTrueTypeFont(this TElPDFSignatureWidgetProps sigWidget, String fontName, String text)
        {
            var fonts = CreateSignatureFont(fontName, text);

            var font0 = (TElPDFCustomFont) fonts.Font0;
            var cidFont = (TElPDFCustomFont) fonts.CidFont;
            var systemInfo = (TElPDFCustomFontObject) fonts.SystemInfo;
            var fontDescriptor = (TElPDFCustomFontObject) fonts.FontDescriptor;

            sigWidget.AddFont(font0);
            sigWidget.AddFont(cidFont);
            sigWidget.AddFontObject(systemInfo);
            sigWidget.AddFontObject(fontDescriptor);
        }

        private static SignatureFont CreateSignatureFont(String fontName, String text)
        {
            var font0 = new TElPDFCompositeFont();
            var cidFont = new TElPDFCIDFont();
            var systemInfo = new TElPDFCIDSystemInfo();
            var fontDescriptor = new TElPDFCIDFontDescriptor();

            TrueTypeFont trueTypeFont = null;
            Byte[] glyphCache = null;
            var cached = false;
            // Example: font "myfont" with text "AB" gives the key "myfont|AB".
            var glyphCacheKey = fontName + "|" + text;

            lock (_syncLock)
            {
                // The subset cache is looked up only when the font is already cached; on a first
                // load, cached stays false and the subset is built further down.
                if (FontCaches.Value.ContainsKey(fontName))
                {
                    trueTypeFont = FontCaches.Value[fontName];
                    if (GlyphCaches.Value.ContainsKey(glyphCacheKey))
                    {
                        glyphCache = GlyphCaches.Value[glyphCacheKey];
                        cached = true;
                    }
                }
                else
                {
                    var directory = FontLocation;
                    var file = fontName;
                    // A name without a dot gets the .ttf extension, e.g. "myfont" becomes
                    // "myfont.ttf"; a name containing a dot is used as given.
                    if (!file.Contains(".")) file += ".ttf";

                    var fontFilePath = Path.Combine(directory, file);
                    PdfFont fnt = null;
                    if (!File.Exists(fontFilePath))
                    {
                        // When the file is missing, the path switches to the fallback file, but
                        // for two specific names a registered system font is created instead.
                        fontFilePath = Path.Combine(directory, FallbackFontName);

                        String registeredFontName = null;
                        if (fontName.Equals("ANGSAU", StringComparison.OrdinalIgnoreCase))
                            registeredFontName = "AngsanaUPC";
                        else if (fontName.Equals("CORDIAB", StringComparison.OrdinalIgnoreCase))
                            registeredFontName = "Cordia New Bold";

                        if (registeredFontName != null)
                        {
                            PdfFontFactory.RegisterSystemDirectories();
                            fnt = PdfFontFactory.CreateRegisteredFont(registeredFontName);
                        }
                    }

                    // Reached when the file exists or when no registered font was chosen; the font
                    // is created with Identity-H encoding.
                    if (fnt == null)
                        fnt = PdfFontFactory.CreateFont(fontFilePath, PDF_FONT_ENCODING, false, false);

                    trueTypeFont = fnt.GetFontProgram() as TrueTypeFont;
                    FontCaches.Value.Add(fontName, trueTypeFont);
                }
            }

            var fontMetrix = trueTypeFont.GetFontMetrics();
            var cmap = trueTypeFont.GetActiveCmap();

            var bbox = fontMetrix.GetBbox();

            fontDescriptor.FontName = trueTypeFont.GetFontNames().GetFontName();
            fontDescriptor.Ascent = fontMetrix.GetAscender();
            fontDescriptor.Descent = fontMetrix.GetDescender();
            fontDescriptor.CapHeight = fontMetrix.GetCapHeight();
            fontDescriptor.Flags = trueTypeFont.GetPdfFontFlags();
            fontDescriptor.FontBBoxX1 = bbox[0];
            fontDescriptor.FontBBoxY1 = bbox[1];
            fontDescriptor.FontBBoxX2 = bbox[2];
            fontDescriptor.FontBBoxY2 = bbox[3];
            fontDescriptor.ItalicAngle = fontMetrix.GetItalicAngle();
            fontDescriptor.StemV = fontMetrix.GetStemV();
            // MissingWidth and DW give 700 as the width of any CID without an entry in W.
            fontDescriptor.MissingWidth = 700;

            cidFont.DW = 700;

            // Two bytes per CID for all 65536 CIDs, holding the glyph ID high byte first; unmapped
            // CIDs stay zero, which is glyph 0.
            var cidToGidMap = new Byte[2 * 65536];

            var visibleChars = new Dictionary<String, String>();
            var glyphIDs = new List<int>();

            // Each cmap key is a Unicode code point and is also used as the CID, so text is drawn
            // with CIDs equal to its code points.
            foreach (var unicodeToGlyph in cmap)
            {
                var glyph = trueTypeFont.GetGlyph(unicodeToGlyph.Key);
                if (glyph != null)
                {
                    var unicode = unicodeToGlyph.Key;

                    var glyphID = 0;
                    var glyphWidth = 0;

                    // Code point 92 gets glyph ID 1 and width 0 instead of its own glyph, and
                    // further down it is always added to the subset and to the ToUnicode map.
                    if(unicode == 92)
                    {
                        glyphID = 1;
                        glyphWidth = 0;
                    }
                    else
                    {
                        glyphID = glyph.GetCode();
                        glyphWidth = glyph.GetWidth();
                    }


                    // Code point 65535 and glyph ID 0 are skipped. Example: code point 0x41 with
                    // glyph ID 0x0124 writes 0x01 at index 130 and 0x24 at index 131, and W gets
                    // that glyph's width for CID 65.
                    if (unicode >= 0 && unicode < 65535 && glyphID > 0)
                    {
                        cidFont.W.Add(unicode, glyphWidth);

                        cidToGidMap[(unicode * 2) + 0] = (Byte)(glyphID >> 8 & 0xFF);
                        cidToGidMap[(unicode * 2) + 1] = (Byte)(glyphID & 0xFF);
                    }

                    //Add unicode value for character if it needs to be shown in document

                    if (glyph.GetUnicodeChars().Intersect(text).Any() || unicode == 92)
                    {
                        //if unicode value is found in the form field text, add it to visibleChars
                        glyphIDs.Add(glyphID);

                        // The key is the glyph ID in hex and the value the glyph's Unicode in hex;
                        // when two code points share a glyph ID, the first one seen is kept.
                        var bfSourceHex = glyphID.ToString(GRYPT_TOSTRING_FORMAT);
                        var bfDestinationHex = glyph.GetUnicode().ToString(GRYPT_TOSTRING_FORMAT);

                        if(!visibleChars.ContainsKey(bfSourceHex))
                            visibleChars.Add(bfSourceHex, bfDestinationHex );
                    }
                }
            }

            lock (_syncLock2)
            {
                // Checks the cache again under this lock because another call may have stored the
                // same key since the first lookup.
                if (cached || GlyphCaches.Value.ContainsKey(glyphCacheKey))
                {
                    fontDescriptor.FontFile2 = glyphCache ?? GlyphCaches.Value[glyphCacheKey];
                }
                else
                {
                    // The subset holds only glyphs whose characters occur in the text, plus the
                    // one for code point 92; the cache stores a copy of the bytes.
                    fontDescriptor.FontFile2 = trueTypeFont.GetSubset(glyphIDs, true);
                    GlyphCaches.Value.Add(glyphCacheKey, fontDescriptor.FontFile2.ToArray());
                }
            }

            cidFont.CIDToGIDMapData = cidToGidMap;

            // Each visibleChars entry becomes one bfrange line, and the entry count replaces the
            // size placeholder.
            var toUnicodeCMap = ttfUnicodeTemplate.Value
                .Replace(PLACEHOLDER_BFRANGE, String.Join(Environment.NewLine, visibleChars.Select(s => String.Format(BFRANGE_FORMAT, s.Key.PadLeft(4, '0'), s.Value.PadLeft(4, '0')))))
                .Replace(PLACEHOLDER_BFRANGESIZE, visibleChars.Count.ToString());
            font0.ToUnicode = Encoding.ASCII.GetBytes(toUnicodeCMap);
            font0.BaseFont = fontDescriptor.FontName;
            font0.Encoding = PDF_FONT_ENCODING;
            ((TElPDFCustomFont)font0).ResourceName = PDF_FONT_RESOURCE_NAME;
            font0.DescendantFonts = cidFont;

            systemInfo.Registry = PDF_FONT_REGISTRY;
            systemInfo.Ordering = PDF_FONT_ORDERING;

            cidFont.Subtype = PDF_FONT_SUBTYPE;
            cidFont.BaseFont = fontDescriptor.FontName;
            cidFont.CIDSystemInfo = systemInfo;
            cidFont.FontDescriptor = fontDescriptor;

            return new SignatureFont(font0, cidFont, systemInfo, fontDescriptor);
        }

        /// <summary>
        /// Turns off automatic text, sizing, positioning, background stretching and font sizing,
        /// hides the default text and removes the background, while automatic encoding adjustment
        /// is set to on.
        /// </summary>
        public static void DisableAutoProperties(this TElPDFSignatureWidgetProps sigWidget)
        {
            sigWidget.AutoAdjustEncoding = true;
            sigWidget.AutoText = false;
            sigWidget.AutoSize = false;
            sigWidget.AutoPos = false;
            sigWidget.AutoStretchBackground = false;
            sigWidget.AutoFontSize = false;
            sigWidget.HideDefaultText = true;
            sigWidget.BackgroundStyle = TSBPDFWidgetBackgroundStyle.pbsNoBackground;
        }
    }

    #region Support Classes

    /// <summary>
    /// Bundles the four font objects that CreateSignatureFont builds together, so they can be
    /// returned and added to the widget as a set.
    /// </summary>
    [Serializable]
    internal class SignatureFont
    {
        public readonly TElPDFCompositeFont Font0;
        public readonly TElPDFCIDFont CidFont;
        public readonly TElPDFCIDSystemInfo SystemInfo;
        public readonly TElPDFCIDFontDescriptor FontDescriptor;

        public SignatureFont(TElPDFCompositeFont font0, TElPDFCIDFont cIDFont, TElPDFCIDSystemInfo systemInfo,
            TElPDFCIDFontDescriptor fontDescriptor)
        {
            Font0 = font0;
            CidFont = cIDFont;
            SystemInfo = systemInfo;
            FontDescriptor = fontDescriptor;
        }
    }

    #endregion
}
