using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using PELSANIA.RALSAVEL.RD.Base;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

	#region PDF.NET Font Metrics file structure                     

	/// <summary>
	/// Font metrics. This is the main class of the font metrics class set. It contains all the information known about a particular font.
	/// </summary>
	[Serializable()]
	public class FontMetrics
	{

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create the object while
		/// reading. Removing it breaks Deserialize.
		/// </summary>
		public FontMetrics()
		{
		}

        /// <summary>
        /// An empty string means no prefix has been generated yet. The field is private and not
        /// serialized, so a freshly deserialized instance always starts without a prefix.
        /// </summary>
        private string subsetFontNamePrefix = "";

        /// <summary>
        /// Subset font name, where a 6-letter prefix + "+" is added to the base font name.
        /// </summary>
        [XmlIgnore]
        public string SubsetFontName
        {
            get
            {
                // The prefix is created on the first read and then reused. Every later read on the
                // same instance returns the same subset name, and a different instance gets its
                // own prefix.
                if (String.IsNullOrEmpty(subsetFontNamePrefix))
                {
                    // Generate a new subsetFontNamePrefix
                    Random rnd = new Random();
                    // Builds six uppercase letters followed by "+". For example, prefix "KMPRTB+"
                    // with FamilyName "Arial" gives "KMPRTB+Arial".
                    subsetFontNamePrefix = ((char)(rnd.Next(65, 90))).ToString()  // A
                        + ((char)(rnd.Next(65, 90))).ToString()  // B
                        + ((char)(rnd.Next(65, 90))).ToString()  // C
                        + ((char)(rnd.Next(65, 90))).ToString()  // D
                        + ((char)(rnd.Next(65, 90))).ToString()  // E
                        + ((char)(rnd.Next(65, 90))).ToString()  // F
                        + "+";
                }

                // A null FamilyName is concatenated as empty, so the result is then just the
                // prefix, such as "KMPRTB+".
                return subsetFontNamePrefix + FamilyName;
            }
        }

        /// <summary>
        /// PostScript font name
        /// </summary>
        [XmlIgnore]
        public string PSFontName
        {
            get
            {
                // Panose must be set before this is read, otherwise accessing Weight throws
                // NullReferenceException.
                string str = Panose.Weight.Description();
                // The hyphen is added only when the weight text is non-empty. For example, "Arial"
                // with "Bold" gives "Arial-Bold", and "Arial" with empty text gives "Arial".
                return this.FamilyName + (str.Length > 0 ? ("-" + str) : "");
            }
        }

		/// <summary>
		/// Creates an object based on provided Xml representation of font metrics
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public static FontMetrics Deserialize(string xml)
		{
			// The reader is disposed even when deserialization throws.
			using (StringReader reader = new StringReader(xml))
			{
				// Malformed XML, or a root element the serializer does not map to FontMetrics,
				// makes Deserialize throw InvalidOperationException. A null xml string fails
				// earlier, because StringReader throws ArgumentNullException.
				return new XmlSerializer(typeof(FontMetrics)).Deserialize(reader) as FontMetrics;
			}
		}

		/// <summary>
		/// Each nested type is public and has a parameterless constructor, because XmlSerializer
		/// can only map types that are public and constructible without arguments.
		/// </summary>
		[System.Serializable()]
		public class TextMetricsType
		{
			public TextMetricsType()
			{
			}

			/// <summary>
			/// Total height of characters, including internal leading. For TrueType fonts, this is the sum of the Ascent and Descent. For raster fonts, the Height value is typically the maximum of the heights specified for the cells. Raster font heights are affected by the current mapping mode.
			/// </summary>
			public long Height { get; set; }


			/// <summary>
			/// Ascent of characters above the baseline. For TrueType fonts, the ascent is typically less than the total height of the font; in this case the total height of the font is specified by the tmHeight member.
			/// </summary>
			public long Ascent { get; set; }


			/// <summary>
			/// Descent of characters below the baseline. For TrueType fonts, the descent is typically greater than the external leading, which is specified in the tmExternalLeading member; this indicates that the font designer expects greater vertical spacing.
			/// </summary>
			public long Descent { get; set; }

			/// <summary>
			/// Amount of leading inside the bounds set by the tmHeight member. Designers of raster fonts typically use internal leading to accommodate font effects such as accent marks. This is ordinarily set to zero for TrueType fonts.
			/// </summary>
			public long InternalLeading { get; set; }

			/// <summary>
			/// Amount of extra leading that font designer suggests to be added between lines of text. Fonts typically designed on UPMs greater then 1000 have this value set to zero.
			/// </summary>
			public long ExternalLeading { get; set; }

			/// <summary>
			/// Average width of characters in the font, usually defined as the width of the letter x. This does not include overhang required for bold or italic characters.
			/// </summary>
			public long AveCharWidth { get; set; }

			/// <summary>
			/// Width of the widest character in the font.
			/// </summary>
			public long MaxCharWidth { get; set; }

			/// <summary>
			/// Weight of the font.
			/// </summary>
			public long Weight { get; set; }

			/// <summary>
			/// Extra width per string that may be added to some synthesized fonts. When synthesizing some attributes, such as bold or italic, GDI or a device may have to add width to a string on both a per-character and per-string basis.
			/// </summary>
			public long Overhang { get; set; }

			/// <summary>
			/// Horizontal Aspect of the digitizing aspect ratio (for digitization).
			/// </summary>
			public long DigitizedAspectX { get; set; }

			/// <summary>
			/// Vertical Aspect of the digitizing aspect ratio (for digitization).
			/// </summary>
			public long DigitizedAspectY { get; set; }

			/// <summary>
			/// First character in the font.
			/// </summary>
			public byte FirstChar { get; set; }

			/// <summary>
			/// Last character in the font.
			/// </summary>
			public byte LastChar { get; set; }

			/// <summary>
			/// Character that will be substituted for characters not in the font.
			/// </summary>
			public byte DefaultChar { get; set; }

			/// <summary>
			/// Character that will be used to define word breaks for text justification.
			/// </summary>
			public byte BreakChar { get; set; }

			/// <summary>
			/// Italic attribute flag; nonzero if the font is italicized; otherwise, 0.
			/// </summary>
			public byte Italic { get; set; }

			/// <summary>
			/// Underlined attribute flag; nonzero if the font is underlined; otherwise, 0.
			/// </summary>
			public byte Underlined { get; set; }

			/// <summary>
			/// Strikeout attribute flag; nonzero if the font is struck out; otherwise, 0.
			/// </summary>
			public byte StruckOut { get; set; }

			/// <summary>
			/// Font pitch and family, as described in the table in the remarks.
			/// </summary>
			public byte PitchAndFamily { get; set; }

			/// <summary>
			/// Character set identifier.
			/// </summary>
			public byte CharSet { get; set; }
		}

		[System.Serializable()]
		public class PanoseType
		{
			public PanoseType()
			{

			}
			/// <summary>
			/// Every Panose property defaults to member 0 (ANY) when its element is absent from the
			/// XML.
			/// </summary>
			public PanoseFamily FamilyType { get; set; }

			public PanoseSherifStyle SerifStyle
			{
				get
				;
				set;
			}

			public PanoseWeight Weight
			{
				get
				;
				set;
			}

			public PanoseProportion Proportion
			{
				get
				;
				set;
			}

			public PanoseContrast Contrast
			{
				get
				;
				set;
			}

			public PanoseStrokeVariation StrokeVariation
			{
				get
				;
				set;
			}

			public PanoseArmStyle ArmStyle
			{
				get
				;
				set;
			}

			public PanoseLetterform Letterform
			{
				get
				;
				set;
			}

			public PanoseMidLine Midline
			{
				get
				;
				set;
			}

			public PanoseXHeight XHeight
			{
				get
				;
				set;
			}

		}

		/// <summary>
		/// A flag whose element is absent from the XML reads back as false.
		/// </summary>
		[System.Serializable()]
		public class SelectionType
		{
            public SelectionType()
            {
            }

            public bool Italic
			{
				get
				;
				set;
			}

			public bool Underline
			{
				get
				;
				set;
			}

			public bool Negative
			{
				get
				;
				set;
			}

			public bool Outline
			{
				get
				;
				set;
			}

			public bool StrikeOut
			{
				get
				;
				set;
			}

			public bool Bold
			{
				get
				;
				set;
			}

		}

		[System.Serializable()]
		public class WidthType
		{
			public WidthType()
			{

			}

			public Int32 A { get; set; }

			public UInt32 B { get; set; }

			public Int32 C { get; set; }
		}

		/// <summary>
		/// These nested objects are not created by the constructor and remain null unless their
		/// elements appear in the XML.
		/// </summary>
		public TextMetricsType TextMetrics { get; set; }
		public Byte Filler { get; set; }
		public PanoseType Panose { get; set; }
		public SelectionType Selection { get; set; }

		/// <summary>
		/// Instructions about embedding (none, inclusive, editable, inclusive and resricted) See TTF specification.
		/// </summary>
		public UInt32 Type { get; set; }

		public Int32 CharSlopeRise { get; set; }

		public Int32 CharSlopeRun { get; set; }

		public Int32 ItalicAngle { get; set; }

		public UInt32 EMSquare { get; set; }

		public Int32 Ascent { get; set; }

		public Int32 Descent { get; set; }

		public UInt32 LineGap { get; set; }
		
		public UInt32 CapEmHeight { get; set; }

		public UInt32 XHeight { get; set; }

		public Int64 FontBoxX1 { get; set; }

		public Int64 FontBoxX2 { get; set; }

		public Int64 FontBoxY1 { get; set; }

		public Int64 FontBoxY2 { get; set; }
		
		public Int32 MacAscent { get; set; }

		public Int32 MacDescent { get; set; }

		public UInt32 MacLineGap { get; set; }
		
		public UInt32 MinimumPPEM { get; set; }

		public Int64 SubscriptSizeX { get; set; }

		public Int64 SubscriptSizeY { get; set; }

		public Int64 SubscriptOffsetX { get; set; }

		public Int64 SubscriptOffsetY { get; set; }

		public Int64 SuperscriptSizeX { get; set; }

		public Int64 SuperscriptSizeY { get; set; }

		public Int64 SuperscriptOffsetX { get; set; }

		public Int64 SuperscriptOffsetY { get; set; }

		public UInt32 StrikeoutSize { get; set; }

		public Int32 StrikeoutPosition { get; set; }

		public Int32 UnderscoreSize { get; set; }

		public Int32 UnderscorePosition { get; set; }

		/// <summary>
		/// Used by both SubsetFontName and PSFontName, so it should be set before either is read.
		/// </summary>
		public string FamilyName { get; set; }

		public string FaceName { get; set; }

		public string StyleName { get; set; }

		public string FullName { get; set; }

		/// <summary>
		/// The bytes are stored as base64 text inside a single element. A null array writes no
		/// element and reads back as null.
		/// </summary>
		[XmlElement(DataType = "base64Binary")]
		public Byte[] FontData { get; set; }

        /// <summary>
        /// Widths is not initialized by the constructor. It stays null when the Widths element is
        /// absent, and IsNullable makes a null list round-trip as a nil element rather than an
        /// empty one.
        /// </summary>
        [System.Xml.Serialization.XmlArray(IsNullable = true, ElementName = "Widths")]
        [System.Xml.Serialization.XmlArrayItem(typeof(WidthType), ElementName = "Width")]
        public List<WidthType> Widths { get; set; }


		/// <summary>
		/// Each enum value is written as its number in text form, not its member name, so the XML
		/// holds "0" to "5" here. An unlisted number makes deserialization fail.
		/// </summary>
		public enum PanoseFamily : Byte
		{
			[XmlEnum("0")]
			ANY = 0,    // Any 

			[XmlEnum("1")]
			NO_FIT,     // No fit 

			[XmlEnum("2")]
			TEXT_DISPLAY,   // Text and display 

			[XmlEnum("3")]
			SCRIPT,     // Script 

			[XmlEnum("4")]
			DECORATIVE,     // Decorative 

			[XmlEnum("5")]
			PICTORIAL,    // Pictoral 
		}

		public enum PanoseSherifStyle: Byte
		{
			[XmlEnum("0")]
			ANY = 0,        // Any 

			[XmlEnum("1")]
			NO_FIT,     // No fit 

			[XmlEnum("2")]
			COVE,       // Cove 

			[XmlEnum("3")]
			OBTUSE_COVE,    // Obtuse Cove 

			[XmlEnum("4")]
			SQUARE_COVE,    // Square Cove 

			[XmlEnum("5")]
			OBTUSE_SQUARE_COVE, // Obtuse Square Cove 

			[XmlEnum("6")]
			SQUARE,     // Square 

			[XmlEnum("7")]
			THIN,       // Thin 

			[XmlEnum("8")]
			BONE,       // Bone 

			[XmlEnum("9")]
			EXAGGERATED,    // Exaggerated 

			[XmlEnum("10")]
			TRIANGLE,       // Triangle 

			[XmlEnum("11")]
			NORMAL_SANS,    // Normal Sans 

			[XmlEnum("12")]
			OBTUSE_SANS,    // Obtuse Sans 

			[XmlEnum("13")]
			PERP_SANS,    // Perp Sans 

			[XmlEnum("14")]
			FLARED,       // Flared 

			[XmlEnum("15")]
			ROUNDED,       // Rounded 
		}

		/// <summary>
		/// The Description texts are separate from the XmlEnum numbers. Editing a text does not
		/// change the serialized value, and ANY and VERY_LIGHT carry empty text.
		/// </summary>
		public enum PanoseWeight: Byte
		{
			[XmlEnum("0")]
			[Description("")]
			ANY = 0,  // Any 

			[XmlEnum("1")]
			[Description("Regular")]
			NO_FIT,   // No Fit 

			[XmlEnum("2")]
			[Description("")]
			VERY_LIGHT,   // Very Light 

			[XmlEnum("3")]
			[Description("Light")]
			LIGHT,    // Light 

			[XmlEnum("4")]
			[Description("Thin")]
			THIN,     // Thin 

			[XmlEnum("5")]
			[Description("Book")]
			BOOK,     // Book 

			[XmlEnum("6")]
			[Description("Medium")]
			MEDIUM,   // Medium 

			[XmlEnum("7")]
			[Description("Demi")]
			DEMI,     // Demi 

			[XmlEnum("8")]
			[Description("Bold")]
			BOLD,     // Bold 

			[XmlEnum("9")]
			[Description("Heavy")]
			HEAVY,    // Heavy 

			[XmlEnum("10")]
			[Description("Black")]
			BLACK,    // Black 

			[XmlEnum("11")]
			[Description("Nord")]
			NORD,     // Nord 
		}

		public enum PanoseProportion: Byte
		{
			[XmlEnum("0")]
			[Description("")]
			ANY = 0,    // Any 

			[XmlEnum("1")]
			[Description("")]
			NO_FIT,     // No Fit 

			[XmlEnum("2")]
			[Description("")]
			OLD_STYLE,    // Old Style 

			[XmlEnum("3")]
			[Description("")]
			MODERN,     // Modern 

			[XmlEnum("4")]
			[Description("")]
			EVEN_WIDTH,   // Even Width 

			[XmlEnum("5")]
			[Description("Extended")]
			EXPANDED,     // Expanded 

			[XmlEnum("6")]
			[Description("Condensed")]
			CONDENSED,    // Condensed 

			[XmlEnum("7")]
			[Description("ExtraExtended")]
			VERY_EXPANDED,    // Very Expanded 

			[XmlEnum("8")]
			[Description("ExtraCondensed")]
			VERY_CONDENSED,   // Very Condensed 

			[XmlEnum("9")]
			[Description("")]
			MONOSPACED,    // Monospaced 
		}

		public enum PanoseContrast: byte
		{
			[XmlEnum("0")]
			ANY = 0,    // Any 

			[XmlEnum("1")]
			NO_FIT,     // No Fit 

			[XmlEnum("2")]
			NONE,   // None 

			[XmlEnum("3")]
			VERY_LOW,     // Very Low 

			[XmlEnum("4")]
			LOW,    // Low 

			[XmlEnum("5")]
			MEDIUM_LOW, // Medium Low 

			[XmlEnum("6")]
			MEDIUM,   // Medium 

			[XmlEnum("7")]
			MEDIUM_HIGH,    // Medium High 

			[XmlEnum("8")]
			HIGH,   // High 

			[XmlEnum("9")]
			VERY_HIGH,    // Very High 
		}

		/// <summary>
		/// This enum is backed by int while the others use byte. The XML form is unaffected because
		/// XmlEnum fixes the text of each value.
		/// </summary>
		public enum PanoseStrokeVariation: int
		{
			[XmlEnum("0")]
			ANY = 0,   // Any 

			[XmlEnum("1")]
			NO_FIT,     // No Fit 

			[XmlEnum("2")]
			GRADUAL_DIAG,   // Gradual/Diagonal 

			[XmlEnum("3")]
			GRADUAL_TRAN,   // Gradual/Transitional 

			[XmlEnum("4")]
			GRADUAL_VERT, // Gradual/Vertical 

			[XmlEnum("5")]
			GRADUAL_HORZ,   // Gradual/Horizontal 

			[XmlEnum("6")]
			RAPID_VERT, // Rapid/Vertical 

			[XmlEnum("7")]
			RAPID_HORZ, // Rapid/Horizontal 

			[XmlEnum("8")]
			INSTANT_VERT ,   // Instant/Vertical 
		}

		public enum PanoseArmStyle: Byte
		{
			[XmlEnum("0")]
			ANY = 0,    // Any 

			[XmlEnum("1")]
			NO_FIT,     // No Fit 

			[XmlEnum("2")]
			STRAIGHT_HORZ,    // Straight Arms/Horizontal 

			[XmlEnum("3")]
			STRAIGHT_WEDGE,   // Straight Arms/Wedge 

			[XmlEnum("4")]
			STRAIGHT_VERT,     // Straight Arms/Vertical 

			[XmlEnum("5")]
			STRAIGHT_SINGLE_SERIF,    // Straight Arms/Single-Serif 

			[XmlEnum("6")]
			STRAIGHT_DOUBLE_SERIF,    // Straight Arms/Double-Serif 

			[XmlEnum("7")]
			BENT_HORZ,   // Non-Straight Arms/Horizontal 

			[XmlEnum("8")]
			BENT_WEDGE,    // Non-Straight Arms/Wedge 

			[XmlEnum("9")]
			BENT_VERT,     // Non-Straight Arms/Vertical 

			[XmlEnum("10")]
			BENT_SINGLE_SERIF,     // Non-Straight Arms/Single-Serif 

			[XmlEnum("11")]
			BENT_DOUBLE_SERIF,     // Non-Straight Arms/Double-Serif 
		}

		public enum PanoseLetterform: Byte
		{
			[XmlEnum("0")]
			ANY = 0,     // Any 

			[XmlEnum("1")]
			NO_FIT,     // No Fit 

			[XmlEnum("2")]
			NORMAL_CONTACT,   // Normal/Contact 

			[XmlEnum("3")]
			NORMAL_WEIGHTED,    // Normal/Weighted 

			[XmlEnum("4")]
			NORMAL_BOXED,   // Normal/Boxed 

			[XmlEnum("5")]
			NORMAL_FLATTENED,    // Normal/Flattened 

			[XmlEnum("6")]
			NORMAL_ROUNDED,  // Normal/Rounded 

			[XmlEnum("7")]
			NORMAL_OFF_CENTER, // Normal/Off Center 

			[XmlEnum("8")]
			NORMAL_SQUARE,   // Normal/Square 

			[XmlEnum("9")]
			OBLIQUE_CONTACT,    // Oblique/Contact 

			[XmlEnum("10")]
			OBLIQUE_WEIGHTED,     // Oblique/Weighted 

			[XmlEnum("11")]
			OBLIQUE_BOXED,    // Oblique/Boxed 

			[XmlEnum("12")]
			OBLIQUE_FLATTENED,    // Oblique/Flattened 

			[XmlEnum("13")]
			OBLIQUE_ROUNDED,    // Oblique/Rounded 

			[XmlEnum("14")]
			OBLIQUE_OFF_CENTER,     // Oblique/Off Center 

			[XmlEnum("15")]
			OBLIQUE_SQUARE,    // Oblique/Square 
		}

		public enum PanoseMidLine: Byte
		{
			[XmlEnum("0")]
			ANY = 0,    // Any 

			[XmlEnum("1")]
			NO_FIT,     // No Fit 

			[XmlEnum("2")]
			STANDARD_TRIMMED,    // Standard/Trimmed 

			[XmlEnum("3")]
			STANDARD_POINTED,     // Standard/Pointed 

			[XmlEnum("4")]
			STANDARD_SERIFED,    // Standard/Serifed 

			[XmlEnum("5")]
			HIGH_TRIMMED,    // High/Trimmed 

			[XmlEnum("6")]
			HIGH_POINTED,     // High/Pointed 

			[XmlEnum("7")]
			HIGH_SERIFED,    // High/Serifed 

			[XmlEnum("8")]
			CONSTANT_TRIMMED,    // Constant/Trimmed 

			[XmlEnum("9")]
			CONSTANT_POINTED,     // Constant/Pointed 

			[XmlEnum("10")]
			CONSTANT_SERIFED,    // Constant/Serifed 

			[XmlEnum("11")]
			LOW_TRIMMED,    // Low/Trimmed 

			[XmlEnum("12")]
			LOW_POINTED,     // Low/Pointed 

			[XmlEnum("13")]
			LOW_SERIFED,    // Low/Serifed 
		}

		public enum PanoseXHeight: Byte
		{
			[XmlEnum("0")]
			ANY = 0,    // Any 

			[XmlEnum("1")]
			NO_FIT, // No Fit 

			[XmlEnum("2")]
			CONSTANT_SMALL,     // Constant/Small 

			[XmlEnum("3")]
			CONSTANT_STD,   // Constant/Standard 

			[XmlEnum("4")]
			CONSTANT_LARGE,    // Constant/Large 

			[XmlEnum("5")]
			DUCKING_SMALL,     // Ducking/Small 

			[XmlEnum("6")]
			DUCKING_STD,    // Ducking/Standard 

			[XmlEnum("7")]
			DUCKING_LARGE,    // Ducking/Large 
		}
	}

	/// <summary>
	/// Image settings read from XML. The file names are kept as given and are not checked or opened
	/// here.
	/// </summary>
	[Serializable()]
	public class ImageMetrics
	{
		public ImageMetrics()
		{
		}

        /// <summary>
        /// Creates an object based on provided Xml representation of image metrics
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static ImageMetrics Deserialize(string xml)
        {
            // The reader is disposed even when deserialization throws.
            using (StringReader reader = new StringReader(xml))
            {
                // Malformed XML, or a root element that does not map to ImageMetrics, makes
                // Deserialize throw InvalidOperationException. A null xml string makes
                // StringReader throw ArgumentNullException.
                return new XmlSerializer(typeof(ImageMetrics)).Deserialize(reader) as ImageMetrics;
            }
        }

        public string ImageFileName { get; set; }

		public string MaskFileName { get; set; }
		/// <summary>
		/// Defaults to false when the element is absent.
		/// </summary>
		public bool MaskInverted { get; set; }
		/// <summary>
		/// The value stays null when the XML has no TransparentColor element. Converting it to
		/// Color in that state throws.
		/// </summary>
		public ColorType TransparentColor { get; set; }

		[System.Serializable()]
		public class ColorType
		{
			public ColorType()
			{
			}
			public int R { get; set; }
			public int G { get; set; }
			public int B { get; set; }

            /// <summary>
            /// Color.FromArgb(r, g, b) sets alpha to 255, so the result is always opaque. For
            /// example, R=255, G=0, B=0 gives opaque red. Any component outside 0 to 255 makes
            /// FromArgb throw ArgumentException, and a null ColorType throws NullReferenceException
            /// before FromArgb is reached.
            /// </summary>
            public static implicit operator System.Drawing.Color(ColorType x)
			{
				return System.Drawing.Color.FromArgb(x.R, x.G, x.B);
			}
		}
	}

	#endregion

#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
}
