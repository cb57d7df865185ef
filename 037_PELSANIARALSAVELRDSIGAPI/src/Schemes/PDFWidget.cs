using System;
using System.Linq;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "https://svn.vendor.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    public class PDFWidget
    {
        public PDFWidget()
        {
            this.algorithmCaptionField = "Algorytm:";
            this.autoFontSizeField = true;
            this.autoPosField = true;
            this.autoSizeField = true;
            this.autoStretchBackgroundField = true;
            this.autoTextField = true;
            this.backgroundStyleField =  PDFWidgetBackgroudStyle.NoBackground;
            this.compressWidgetDataField = false;
            this.headerField = "P.kwalifikowany";
            this.hideDefaultTextField = false;
            this.lockedField = false;
            this.lockedContentsField = false;
            this.noRotateField = false;
            this.noViewField = false;
            this.noZoomField = false;
            this.printField = true;
            this.readOnlyField = false;
            this.rotateField = 0;
            this.saveStringsInUnicodeEncodingField = false;
            this.showOnAllPagesField = true;
            this.showTimestampField = true;
            this.showVisualStatusField = false;
            this.signerCaptionField = "Podpisał:";
            this.toggleNoViewField = false;
        }

        private string algorithmCaptionField;

        private string algorithmInfoField;

        private bool autoFontSizeField;

        private bool autoPosField;

        private bool autoSizeField;

        private bool autoStretchBackgroundField;

        private bool autoTextField;

        private PDFImage backgroundField;

        private PDFWidgetBackgroudStyle backgroundStyleField;

        private bool compressWidgetDataField;

        private PDFFont[] fontField;

        private PDFWidgetCustomText[] customTextField;

        private string customVisualStatusMatrixField;

        private string dateCaptionFormatField;

        private string headerField;

        private int heightField;

        private bool heightFieldSpecified;

        private bool hideDefaultTextField;

        private PDFImageExtended[] imageField;

        private bool lockedField;

        private bool lockedContentsField;

        private bool noRotateField;

        private bool noViewField;

        private bool noZoomField;

        private int offsetXField;

        private bool offsetXFieldSpecified;

        private int offsetYField;

        private bool offsetYFieldSpecified;

        private int[] pagesToPlaceOnField;

        private bool printField;

        private bool readOnlyField;

        private int rotateField;

        private bool saveStringsInUnicodeEncodingField;

        private double sectionTextFontSizeField;

        private bool sectionTextFontSizeFieldSpecified;

        private double sectionTitleFontSizeField;

        private bool sectionTitleFontSizeFieldSpecified;

        private bool showOnAllPagesField;

        private bool showTimestampField;

        private bool showVisualStatusField;

        private string signerCaptionField;

        private double stretchXField;

        private bool stretchXFieldSpecified;

        private double stretchYField;

        private bool stretchYFieldSpecified;

        private double timestampFontSizeField;

        private bool timestampFontSizeFieldSpecified;

        private double titleFontSizeField;

        private bool titleFontSizeFieldSpecified;

        private bool toggleNoViewField;

        private int widthField;

        private bool widthFieldSpecified;

        [System.ComponentModel.DefaultValueAttribute("Algorytm:")]
        public string AlgorithmCaption
        {
            get
            {
                return this.algorithmCaptionField;
            }
            set
            {
                this.algorithmCaptionField = value;
            }
        }

        public string AlgorithmInfo
        {
            get
            {
                return this.algorithmInfoField;
            }
            set
            {
                this.algorithmInfoField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AutoFontSize
        {
            get
            {
                return this.autoFontSizeField;
            }
            set
            {
                this.autoFontSizeField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AutoPos
        {
            get
            {
                return this.autoPosField;
            }
            set
            {
                this.autoPosField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AutoSize
        {
            get
            {
                return this.autoSizeField;
            }
            set
            {
                this.autoSizeField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AutoStretchBackground
        {
            get
            {
                return this.autoStretchBackgroundField;
            }
            set
            {
                this.autoStretchBackgroundField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool AutoText
        {
            get
            {
                return this.autoTextField;
            }
            set
            {
                this.autoTextField = value;
            }
        }

        public PDFImage Background
        {
            get
            {
                return this.backgroundField;
            }
            set
            {
                this.backgroundField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(PDFWidgetBackgroudStyle.NoBackground)]
        public PDFWidgetBackgroudStyle BackgroundStyle
        {
            get
            {
                return this.backgroundStyleField;
            }
            set
            {
                this.backgroundStyleField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CompressWidgetData
        {
            get
            {
                return this.compressWidgetDataField;
            }
            set
            {
                this.compressWidgetDataField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Font")]
        public PDFFont[] Font
        {
            get
            {
                return this.fontField;
            }
            set
            {
                this.fontField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("CustomText")]
        public PDFWidgetCustomText[] CustomText
        {
            get
            {
                return this.customTextField;
            }
            set
            {
                this.customTextField = value;
            }
        }

        public string CustomVisualStatusMatrix
        {
            get
            {
                return this.customVisualStatusMatrixField;
            }
            set
            {
                this.customVisualStatusMatrixField = value;
            }
        }

        public string DateCaptionFormat
        {
            get
            {
                return this.dateCaptionFormatField;
            }
            set
            {
                this.dateCaptionFormatField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute("P.kwalifikowany")]
        public string Header
        {
            get
            {
                return this.headerField;
            }
            set
            {
                this.headerField = value;
            }
        }

        public int Height
        {
            get
            {
                return this.heightField;
            }
            set
            {
                this.heightField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HeightSpecified
        {
            get
            {
                return this.heightFieldSpecified;
            }
            set
            {
                this.heightFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HideDefaultText
        {
            get
            {
                return this.hideDefaultTextField;
            }
            set
            {
                this.hideDefaultTextField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Image")]
        public PDFImageExtended[] Image
        {
            get
            {
                return this.imageField;
            }
            set
            {
                this.imageField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Locked
        {
            get
            {
                return this.lockedField;
            }
            set
            {
                this.lockedField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool LockedContents
        {
            get
            {
                return this.lockedContentsField;
            }
            set
            {
                this.lockedContentsField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NoRotate
        {
            get
            {
                return this.noRotateField;
            }
            set
            {
                this.noRotateField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NoView
        {
            get
            {
                return this.noViewField;
            }
            set
            {
                this.noViewField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool NoZoom
        {
            get
            {
                return this.noZoomField;
            }
            set
            {
                this.noZoomField = value;
            }
        }

        public int OffsetX
        {
            get
            {
                return this.offsetXField;
            }
            set
            {
                this.offsetXField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffsetXSpecified
        {
            get
            {
                return this.offsetXFieldSpecified;
            }
            set
            {
                this.offsetXFieldSpecified = value;
            }
        }

        public int OffsetY
        {
            get
            {
                return this.offsetYField;
            }
            set
            {
                this.offsetYField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OffsetYSpecified
        {
            get
            {
                return this.offsetYFieldSpecified;
            }
            set
            {
                this.offsetYFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("PagesToPlaceOn")]
        public int[] PagesToPlaceOn
        {
            get
            {
                return this.pagesToPlaceOnField;
            }
            set
            {
                this.pagesToPlaceOnField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool Print
        {
            get
            {
                return this.printField;
            }
            set
            {
                this.printField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ReadOnly
        {
            get
            {
                return this.readOnlyField;
            }
            set
            {
                this.readOnlyField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(0)]
        public int Rotate
        {
            get
            {
                return this.rotateField;
            }
            set
            {
                this.rotateField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool SaveStringsInUnicodeEncoding
        {
            get
            {
                return this.saveStringsInUnicodeEncodingField;
            }
            set
            {
                this.saveStringsInUnicodeEncodingField = value;
            }
        }

        public double SectionTextFontSize
        {
            get
            {
                return this.sectionTextFontSizeField;
            }
            set
            {
                this.sectionTextFontSizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SectionTextFontSizeSpecified
        {
            get
            {
                return this.sectionTextFontSizeFieldSpecified;
            }
            set
            {
                this.sectionTextFontSizeFieldSpecified = value;
            }
        }

        public double SectionTitleFontSize
        {
            get
            {
                return this.sectionTitleFontSizeField;
            }
            set
            {
                this.sectionTitleFontSizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SectionTitleFontSizeSpecified
        {
            get
            {
                return this.sectionTitleFontSizeFieldSpecified;
            }
            set
            {
                this.sectionTitleFontSizeFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowOnAllPages
        {
            get
            {
                return this.showOnAllPagesField;
            }
            set
            {
                this.showOnAllPagesField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool ShowTimestamp
        {
            get
            {
                return this.showTimestampField;
            }
            set
            {
                this.showTimestampField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowVisualStatus
        {
            get
            {
                return this.showVisualStatusField;
            }
            set
            {
                this.showVisualStatusField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute("Podpisał:")]
        public string SignerCaption
        {
            get
            {
                return this.signerCaptionField;
            }
            set
            {
                this.signerCaptionField = value;
            }
        }

        public double StretchX
        {
            get
            {
                return this.stretchXField;
            }
            set
            {
                this.stretchXField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StretchXSpecified
        {
            get
            {
                return this.stretchXFieldSpecified;
            }
            set
            {
                this.stretchXFieldSpecified = value;
            }
        }

        public double StretchY
        {
            get
            {
                return this.stretchYField;
            }
            set
            {
                this.stretchYField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StretchYSpecified
        {
            get
            {
                return this.stretchYFieldSpecified;
            }
            set
            {
                this.stretchYFieldSpecified = value;
            }
        }

        public double TimestampFontSize
        {
            get
            {
                return this.timestampFontSizeField;
            }
            set
            {
                this.timestampFontSizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimestampFontSizeSpecified
        {
            get
            {
                return this.timestampFontSizeFieldSpecified;
            }
            set
            {
                this.timestampFontSizeFieldSpecified = value;
            }
        }

        public double TitleFontSize
        {
            get
            {
                return this.titleFontSizeField;
            }
            set
            {
                this.titleFontSizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TitleFontSizeSpecified
        {
            get
            {
                return this.titleFontSizeFieldSpecified;
            }
            set
            {
                this.titleFontSizeFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ToggleNoView
        {
            get
            {
                return this.toggleNoViewField;
            }
            set
            {
                this.toggleNoViewField = value;
            }
        }

        public int Width
        {
            get
            {
                return this.widthField;
            }
            set
            {
                this.widthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WidthSpecified
        {
            get
            {
                return this.widthFieldSpecified;
            }
            set
            {
                this.widthFieldSpecified = value;
            }
        }

        public void AddBackground(string imageMetrics)
        {
            var metrics = ImageMetrics.Deserialize(imageMetrics);

            using (var image = new System.Drawing.Bitmap(metrics.ImageFileName))
            {
                Background = PDFWidgetBuilder.CreateImage(image);
                BackgroundStyle = PDFWidgetBackgroudStyle.Custom;

                if (!string.IsNullOrEmpty(metrics.MaskFileName))
                {
                    using (var mask = new System.Drawing.Bitmap(metrics.MaskFileName))
                    {
                        Background.MaskImage = PDFWidgetBuilder.CreateImageMask(mask, metrics.MaskInverted, metrics.TransparentColor);
                    }
                }
            }
        }

        public void AddImage(string imageMetrics)
        {
            var metrics = ImageMetrics.Deserialize(imageMetrics);

            using (var image = new System.Drawing.Bitmap(metrics.ImageFileName))
            {
                var imaways = Image ?? new PDFImageExtended[0];
                Array.Resize(ref imaways, imaways.Length + 1);

                var pdfImage = PDFWidgetBuilder.CreateImageExtended(image, 0, 0);

                if (!string.IsNullOrEmpty(metrics.MaskFileName))
                {
                    using (var mask = new System.Drawing.Bitmap(metrics.MaskFileName))
                    {
                        pdfImage.MaskImage = PDFWidgetBuilder.CreateImageMask(mask, metrics.MaskInverted, metrics.TransparentColor);
                    }
                }

                imaways[imaways.Length - 1] = pdfImage;

                Image = imaways;
            }
        }

        public void AddFont(string fontMetrics)
        {
            var metrics = FontMetrics.Deserialize(fontMetrics);

            var fonts = Font ?? new PDFFont[] { };
            Array.Resize(ref fonts, fonts.Length + 1);

            fonts[fonts.Length - 1] = new PDFFont()
            {
                Item = new PDFSimpleFont()
                {
                    BaseFont = metrics.PSFontName,
                    EncodingObject = new PDFEncoding()
                    {
                        BaseEncoding = PDFBaseEncoding.WinAnsiEncoding,
                        BaseEncodingSpecified = true,
                        Differences = PDFEncoding.Difference1250To1252
                    },
                    FirstChar = metrics.TextMetrics.FirstChar,
                    FirstCharSpecified = true,
                    FontDescriptor = new PDFFontDescriptor()
                    {
                        Ascent = metrics.Ascent,
                        AscentSpecified = true,
                        Descent = metrics.Descent,
                        DescentSpecified = true,
                        Flags = 32,
                        FlagsSpecified = true,
                        FontBBoxX1 = (int)metrics.FontBoxX1,
                        FontBBoxX1Specified = true,
                        FontBBoxX2 = (int)metrics.FontBoxX2,
                        FontBBoxX2Specified = true,
                        FontBBoxY1 = (int)metrics.FontBoxY1,
                        FontBBoxY1Specified = true,
                        FontBBoxY2 = (int)metrics.FontBoxY2,
                        FontBBoxY2Specified = true,
                        FontFamily = metrics.FamilyName,
                        FontName = metrics.FamilyName,
                        FontWeight = (int)metrics.TextMetrics.Weight,
                        FontWeightSpecified = true,
                        ItalicAngle = metrics.ItalicAngle,
                        ItalicAngleSpecified = true,
                        Leading = (int)metrics.TextMetrics.InternalLeading,
                        XHeight = (int)metrics.XHeight,
                        XHeightSpecified = true,
                        AvgWidth = (int)metrics.TextMetrics.AveCharWidth,
                        CapHeight = (int)metrics.CapEmHeight,
                        CapHeightSpecified = true,
                        MaxWidth = (int)metrics.TextMetrics.MaxCharWidth
                    },
                    FontName = metrics.SubsetFontName,
                    LastChar = metrics.TextMetrics.LastChar,
                    LastCharSpecified = true,
                    ResourceName = $"font{fonts.Length}",
                    Subtype = PDFFontSubtype.TrueType,
                    Widths = metrics.Widths.Select(w => (int)((w.A + w.B + w.C) * 72L)).ToArray()
                }
            };

            Font = fonts;
        }

        public void AddText(string textValue)
        {
            this.AutoText = false;

            var texts = CustomText ?? new PDFWidgetCustomText[] { };
            Array.Resize(ref texts, texts.Length + 1);

            var textField = new PDFWidgetCustomText()
            {
                FontResourceName = $"font{(Font != null ? Font.Length : 0)}",
                FontSizeX = 8,
                FontSizeY = 8,
                X = 1,
                Y = 1,
                Text = textValue
            };

            texts[texts.Length - 1] = textField;
            CustomText = texts;
        }
    }
}
