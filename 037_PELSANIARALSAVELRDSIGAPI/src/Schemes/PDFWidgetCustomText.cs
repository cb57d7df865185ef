namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System;
    using System.ComponentModel.DataAnnotations;

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFWidgetCustomText
    {

        private string customDataField;

        private string fontResourceNameField;

        private double fontSizeXField;

        private double fontSizeYField;

        private string textField;

        private double xField;

        private double yField;

        public string CustomData
        {
            get
            {
                return this.customDataField;
            }
            set
            {
                this.customDataField = value;
            }
        }

        public string FontResourceName
        {
            get
            {
                return this.fontResourceNameField;
            }
            set
            {
                this.fontResourceNameField = value;
            }
        }

        public double FontSizeX
        {
            get
            {
                return this.fontSizeXField;
            }
            set
            {
                this.fontSizeXField = value;
            }
        }

        public double FontSizeY
        {
            get
            {
                return this.fontSizeYField;
            }
            set
            {
                this.fontSizeYField = value;
            }
        }

        public string Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }

        public double X
        {
            get
            {
                return this.xField;
            }
            set
            {
                this.xField = value;
            }
        }

        public double Y
        {
            get
            {
                return this.yField;
            }
            set
            {
                this.yField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFFontDescriptor
    {

        private int ascentField;

        private bool ascentFieldSpecified;

        private int avgWidthField;

        private int capHeightField;

        private bool capHeightFieldSpecified;

        private string charSetField;

        private int descentField;

        private bool descentFieldSpecified;

        private int flagsField;

        private bool flagsFieldSpecified;

        private int fontBBoxX1Field;

        private bool fontBBoxX1FieldSpecified;

        private int fontBBoxX2Field;

        private bool fontBBoxX2FieldSpecified;

        private int fontBBoxY1Field;

        private bool fontBBoxY1FieldSpecified;

        private int fontBBoxY2Field;

        private bool fontBBoxY2FieldSpecified;

        private string fontFamilyField;

        private byte[] fontFileField;

        private byte[] fontFile2Field;

        private byte[] fontFile3Field;

        private string fontNameField;

        private PDFFontStretch fontStretchField;

        private bool fontStretchFieldSpecified;

        private int fontWeightField;

        private bool fontWeightFieldSpecified;

        private double italicAngleField;

        private bool italicAngleFieldSpecified;

        private int leadingField;

        private int maxWidthField;

        private int missingWidthField;

        private bool missingWidthFieldSpecified;

        private int stemHField;

        private bool stemHFieldSpecified;

        private int stemVField;

        private bool stemVFieldSpecified;

        private int xHeightField;

        private bool xHeightFieldSpecified;

        public PDFFontDescriptor()
        {
            this.avgWidthField = ((int)(0));
            this.leadingField = ((int)(0));
            this.maxWidthField = ((int)(0));
        }

        public int Ascent
        {
            get
            {
                return this.ascentField;
            }
            set
            {
                this.ascentField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AscentSpecified
        {
            get
            {
                return this.ascentFieldSpecified;
            }
            set
            {
                this.ascentFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int AvgWidth
        {
            get
            {
                return this.avgWidthField;
            }
            set
            {
                this.avgWidthField = value;
            }
        }

        public int CapHeight
        {
            get
            {
                return this.capHeightField;
            }
            set
            {
                this.capHeightField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CapHeightSpecified
        {
            get
            {
                return this.capHeightFieldSpecified;
            }
            set
            {
                this.capHeightFieldSpecified = value;
            }
        }

        public string CharSet
        {
            get
            {
                return this.charSetField;
            }
            set
            {
                this.charSetField = value;
            }
        }

        public int Descent
        {
            get
            {
                return this.descentField;
            }
            set
            {
                this.descentField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescentSpecified
        {
            get
            {
                return this.descentFieldSpecified;
            }
            set
            {
                this.descentFieldSpecified = value;
            }
        }

        public int Flags
        {
            get
            {
                return this.flagsField;
            }
            set
            {
                this.flagsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlagsSpecified
        {
            get
            {
                return this.flagsFieldSpecified;
            }
            set
            {
                this.flagsFieldSpecified = value;
            }
        }

        public int FontBBoxX1
        {
            get
            {
                return this.fontBBoxX1Field;
            }
            set
            {
                this.fontBBoxX1Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontBBoxX1Specified
        {
            get
            {
                return this.fontBBoxX1FieldSpecified;
            }
            set
            {
                this.fontBBoxX1FieldSpecified = value;
            }
        }

        public int FontBBoxX2
        {
            get
            {
                return this.fontBBoxX2Field;
            }
            set
            {
                this.fontBBoxX2Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontBBoxX2Specified
        {
            get
            {
                return this.fontBBoxX2FieldSpecified;
            }
            set
            {
                this.fontBBoxX2FieldSpecified = value;
            }
        }

        public int FontBBoxY1
        {
            get
            {
                return this.fontBBoxY1Field;
            }
            set
            {
                this.fontBBoxY1Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontBBoxY1Specified
        {
            get
            {
                return this.fontBBoxY1FieldSpecified;
            }
            set
            {
                this.fontBBoxY1FieldSpecified = value;
            }
        }

        public int FontBBoxY2
        {
            get
            {
                return this.fontBBoxY2Field;
            }
            set
            {
                this.fontBBoxY2Field = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontBBoxY2Specified
        {
            get
            {
                return this.fontBBoxY2FieldSpecified;
            }
            set
            {
                this.fontBBoxY2FieldSpecified = value;
            }
        }

        public string FontFamily
        {
            get
            {
                return this.fontFamilyField;
            }
            set
            {
                this.fontFamilyField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] FontFile
        {
            get
            {
                return this.fontFileField;
            }
            set
            {
                this.fontFileField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] FontFile2
        {
            get
            {
                return this.fontFile2Field;
            }
            set
            {
                this.fontFile2Field = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] FontFile3
        {
            get
            {
                return this.fontFile3Field;
            }
            set
            {
                this.fontFile3Field = value;
            }
        }

        public string FontName
        {
            get
            {
                return this.fontNameField;
            }
            set
            {
                this.fontNameField = value;
            }
        }

        public PDFFontStretch FontStretch
        {
            get
            {
                return this.fontStretchField;
            }
            set
            {
                this.fontStretchField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontStretchSpecified
        {
            get
            {
                return this.fontStretchFieldSpecified;
            }
            set
            {
                this.fontStretchFieldSpecified = value;
            }
        }

        public int FontWeight
        {
            get
            {
                return this.fontWeightField;
            }
            set
            {
                this.fontWeightField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontWeightSpecified
        {
            get
            {
                return this.fontWeightFieldSpecified;
            }
            set
            {
                this.fontWeightFieldSpecified = value;
            }
        }

        public double ItalicAngle
        {
            get
            {
                return this.italicAngleField;
            }
            set
            {
                this.italicAngleField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItalicAngleSpecified
        {
            get
            {
                return this.italicAngleFieldSpecified;
            }
            set
            {
                this.italicAngleFieldSpecified = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int Leading
        {
            get
            {
                return this.leadingField;
            }
            set
            {
                this.leadingField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int MaxWidth
        {
            get
            {
                return this.maxWidthField;
            }
            set
            {
                this.maxWidthField = value;
            }
        }

        public int MissingWidth
        {
            get
            {
                return this.missingWidthField;
            }
            set
            {
                this.missingWidthField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MissingWidthSpecified
        {
            get
            {
                return this.missingWidthFieldSpecified;
            }
            set
            {
                this.missingWidthFieldSpecified = value;
            }
        }

        public int StemH
        {
            get
            {
                return this.stemHField;
            }
            set
            {
                this.stemHField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StemHSpecified
        {
            get
            {
                return this.stemHFieldSpecified;
            }
            set
            {
                this.stemHFieldSpecified = value;
            }
        }

        public int StemV
        {
            get
            {
                return this.stemVField;
            }
            set
            {
                this.stemVField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StemVSpecified
        {
            get
            {
                return this.stemVFieldSpecified;
            }
            set
            {
                this.stemVFieldSpecified = value;
            }
        }

        public int XHeight
        {
            get
            {
                return this.xHeightField;
            }
            set
            {
                this.xHeightField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool XHeightSpecified
        {
            get
            {
                return this.xHeightFieldSpecified;
            }
            set
            {
                this.xHeightFieldSpecified = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFEncodingDifference
    {

        private int codeField;

        private string nameField;

        public int Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFEncoding
    {

        private PDFBaseEncoding baseEncodingField;

        private bool baseEncodingFieldSpecified;

        private PDFEncodingDifference[] differencesField;

        public PDFBaseEncoding BaseEncoding
        {
            get
            {
                return this.baseEncodingField;
            }
            set
            {
                this.baseEncodingField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseEncodingSpecified
        {
            get
            {
                return this.baseEncodingFieldSpecified;
            }
            set
            {
                this.baseEncodingFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Differences")]
        public PDFEncodingDifference[] Differences
        {
            get
            {
                return this.differencesField;
            }
            set
            {
                this.differencesField = value;
            }
        }

        public static PDFEncodingDifference[] Difference1250To1252
        {
            get
            {
                return new PDFEncodingDifference[]
                {
                    new PDFEncodingDifference() { Code = 143, Name = "Zacute" },
                    new PDFEncodingDifference() { Code = 159, Name = "zacute" },
                    new PDFEncodingDifference() { Code = 140, Name = "Sacute" },
                    new PDFEncodingDifference() { Code = 156, Name = "sacute" },
                    new PDFEncodingDifference() { Code = 202, Name = "Eogonek" },
                    new PDFEncodingDifference() { Code = 234, Name = "eogonek" },
                    new PDFEncodingDifference() { Code = 198, Name = "Cacute" },
                    new PDFEncodingDifference() { Code = 230, Name = "cacute" },
                    new PDFEncodingDifference() { Code = 209, Name = "Nacute" },
                    new PDFEncodingDifference() { Code = 241, Name = "nacute" },
                    new PDFEncodingDifference() { Code = 211, Name = "Oacute" },
                    new PDFEncodingDifference() { Code = 243, Name = "oacute" },
                    new PDFEncodingDifference() { Code = 163, Name = "Lslash" },
                    new PDFEncodingDifference() { Code = 179, Name = "lslash" },
                    new PDFEncodingDifference() { Code = 165, Name = "Aogonek" },
                    new PDFEncodingDifference() { Code = 185, Name = "aogonek" },
                    new PDFEncodingDifference() { Code = 175, Name = "Zdotaccent" },
                    new PDFEncodingDifference() { Code = 191, Name = "zdotaccent" },
                };
            }
        }
    }

    [XmlInclude(typeof(PDFCompositeFont))]
    [XmlInclude(typeof(PDFSimpleFont))]
    [XmlInclude(typeof(PDFCIDFont))]
    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFCustomFont
    {

        private string baseFontField;

        private string resourceNameField;

        private PDFFontSubtype subtypeField;

        private byte[] toUnicodeField;

        public string BaseFont
        {
            get
            {
                return this.baseFontField;
            }
            set
            {
                this.baseFontField = value;
            }
        }

        public string ResourceName
        {
            get
            {
                return this.resourceNameField;
            }
            set
            {
                this.resourceNameField = value;
            }
        }

        public PDFFontSubtype Subtype
        {
            get
            {
                return this.subtypeField;
            }
            set
            {
                this.subtypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] ToUnicode
        {
            get
            {
                return this.toUnicodeField;
            }
            set
            {
                this.toUnicodeField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFCIDFont : PDFCustomFont
    {
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFCompositeFont : PDFCustomFont
    {

        private PDFCompositeFont descendantFontsField;

        private string encodingField;

        private byte[] encodingDataField;

        public PDFCompositeFont DescendantFonts
        {
            get
            {
                return this.descendantFontsField;
            }
            set
            {
                this.descendantFontsField = value;
            }
        }

        public string Encoding
        {
            get
            {
                return this.encodingField;
            }
            set
            {
                this.encodingField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute]
        [System.Xml.Serialization.XmlArrayItemAttribute("byte", IsNullable = false)]
        public byte[] EncodingData
        {
            get
            {
                return this.encodingDataField;
            }
            set
            {
                this.encodingDataField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFSimpleFont : PDFCustomFont
    {

        private string encodingField;

        private PDFEncoding encodingObjectField;

        private int firstCharField;

        private bool firstCharFieldSpecified;

        private PDFFontDescriptor fontDescriptorField;

        private string fontNameField;

        private int lastCharField;

        private bool lastCharFieldSpecified;

        private int[] widthsField;

        public string Encoding
        {
            get
            {
                return this.encodingField;
            }
            set
            {
                this.encodingField = value;
            }
        }

        public PDFEncoding EncodingObject
        {
            get
            {
                return this.encodingObjectField;
            }
            set
            {
                this.encodingObjectField = value;
            }
        }

        public int FirstChar
        {
            get
            {
                return this.firstCharField;
            }
            set
            {
                this.firstCharField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstCharSpecified
        {
            get
            {
                return this.firstCharFieldSpecified;
            }
            set
            {
                this.firstCharFieldSpecified = value;
            }
        }

        public PDFFontDescriptor FontDescriptor
        {
            get
            {
                return this.fontDescriptorField;
            }
            set
            {
                this.fontDescriptorField = value;
            }
        }

        public string FontName
        {
            get
            {
                return this.fontNameField;
            }
            set
            {
                this.fontNameField = value;
            }
        }

        public int LastChar
        {
            get
            {
                return this.lastCharField;
            }
            set
            {
                this.lastCharField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LastCharSpecified
        {
            get
            {
                return this.lastCharFieldSpecified;
            }
            set
            {
                this.lastCharFieldSpecified = value;
            }
        }

        public int[] Widths
        {
            get
            {
                return this.widthsField;
            }
            set
            {
                this.widthsField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFFont
    {

        private PDFCustomFont itemField;

        [System.Xml.Serialization.XmlElementAttribute("CIDFont", typeof(PDFCIDFont))]
        [System.Xml.Serialization.XmlElementAttribute("CompositeFont", typeof(PDFCompositeFont))]
        [System.Xml.Serialization.XmlElementAttribute("SimpleFont", typeof(PDFSimpleFont))]
        public PDFCustomFont Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFMaskColorComponent
    {

        private int minCCField;

        private int maxCCField;

        public int MinCC
        {
            get
            {
                return this.minCCField;
            }
            set
            {
                this.minCCField = value;
            }
        }

        public int MaxCC
        {
            get
            {
                return this.maxCCField;
            }
            set
            {
                this.maxCCField = value;
            }
        }
    }

    [XmlInclude(typeof(PDFImageExtended))]
    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFImage
    {

        private int bitsPerComponentField;

        private PDFColorSpaceType colorSpaceTypeField;

        private byte[] dataField;

        private int heightField;

        private PDFImageType imageTypeField;

        private bool interpolateField;

        private PDFImage maskImageField;

        private PDFMaskColorComponent[] maskColorComponentField;

        private string resourceNameField;

        private int widthField;

        public PDFImage()
        {
            this.bitsPerComponentField = ((int)(0));
            this.colorSpaceTypeField = PDFColorSpaceType.RGB;
            this.interpolateField = false;
        }

        [System.ComponentModel.DefaultValueAttribute(((int)(0)))]
        public int BitsPerComponent
        {
            get
            {
                return this.bitsPerComponentField;
            }
            set
            {
                this.bitsPerComponentField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(PDFColorSpaceType.RGB)]
        public PDFColorSpaceType ColorSpaceType
        {
            get
            {
                return this.colorSpaceTypeField;
            }
            set
            {
                this.colorSpaceTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
        public byte[] Data
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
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

        public PDFImageType ImageType
        {
            get
            {
                return this.imageTypeField;
            }
            set
            {
                this.imageTypeField = value;
            }
        }

        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool Interpolate
        {
            get
            {
                return this.interpolateField;
            }
            set
            {
                this.interpolateField = value;
            }
        }

        public PDFImage MaskImage
        {
            get
            {
                return this.maskImageField;
            }
            set
            {
                this.maskImageField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("MaskColorComponent")]
        public PDFMaskColorComponent[] MaskColorComponent
        {
            get
            {
                return this.maskColorComponentField;
            }
            set
            {
                this.maskColorComponentField = value;
            }
        }

        public string ResourceName
        {
            get
            {
                return this.resourceNameField;
            }
            set
            {
                this.resourceNameField = value;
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
    }

    [XmlType(Namespace = "https://svn.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class PDFImageExtended : PDFImage
    {

        private double xField;

        private double yField;

        private double sizeXField;

        private double sizeYField;

        public double X
        {
            get
            {
                return this.xField;
            }
            set
            {
                this.xField = value;
            }
        }

        public double Y
        {
            get
            {
                return this.yField;
            }
            set
            {
                this.yField = value;
            }
        }

        public double SizeX
        {
            get
            {
                return this.sizeXField;
            }
            set
            {
                this.sizeXField = value;
            }
        }

        public double SizeY
        {
            get
            {
                return this.sizeYField;
            }
            set
            {
                this.sizeYField = value;
            }
        }
    }
}
