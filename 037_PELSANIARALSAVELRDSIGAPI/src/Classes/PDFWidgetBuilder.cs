/*
 * Copies a request's widget description onto the visible-signature properties of an SBPDF
 * signature, turning schema enums, fonts, images and custom texts into their SBPDF counterparts.
 * The constructor captures the signature's WidgetProps and the signing certificate. Build then
 * copies settings one by one, and for each list entry creates an SBPDF object, fills it through a
 * matching Assign overload and adds it to the widget. Custom text is expanded by EvaluateText,
 * which fills placeholders from certificate and signature data, before it is converted with
 * ToPostScript. Static helpers turn a Bitmap into a JPEG image or a 1-bit mask description, which
 * callers can put into those parameters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PELSANIA.RALSAVEL.RD.Entity;
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.API.Extensions;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using SBPDF;
using PDFImage = PELSANIA.RALSAVEL.RD.SIG.API.Schemes.PDFImage;
namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
    internal class PDFWidgetBuilder
    {
        public PDFWidget Parameters { get; }

        public TElPDFSignature Signature { get; }

        public TElPDFSignatureWidgetProps Widget { get; }

        public X509Certificate2 Certificate { get; }

        public PDFWidgetBuilder(PDFWidget parameters, TElPDFSignature signature, X509Certificate2 certificate)
        {
            Parameters = parameters;
            Signature = signature;
            // Widget is read once from signature.WidgetProps. Build writes every setting to that
            // object, and EvaluateText later reads AlgorithmInfo and SignerInfo back from it.
            Widget = signature.WidgetProps;
            Certificate = certificate;
        }

        public void Build()
        {
            // A null caption or info leaves the widget's current value in place instead of
            // clearing it.
            if (Parameters.AlgorithmCaption != null)
            {
                Widget.AlgorithmCaption = Parameters.AlgorithmCaption;
            }

            if (Parameters.AlgorithmInfo != null)
            {
                Widget.AlgorithmInfo = Parameters.AlgorithmInfo;
            }

            // Plain flags and sizes are copied without any check, so the values in Parameters
            // always replace the widget's own defaults.
            Widget.AutoFontSize = Parameters.AutoFontSize;

            Widget.AutoPos = Parameters.AutoPos;
            Widget.AutoSize = Parameters.AutoSize;
            Widget.AutoStretchBackground = Parameters.AutoStretchBackground;
            Widget.AutoText = Parameters.AutoText;

            if (Parameters.Background != null)
            {
                // The background is written into the widget's existing Background image object
                // through the TElPDFImage overload; no new image is created.
                Assign(Widget.Background, Parameters.Background);
            }

            // An enum value outside the three known styles throws SignerException here, before any
            // later setting is copied.
            Widget.BackgroundStyle = Assign(Parameters.BackgroundStyle);

            Widget.CompressWidgetData = Parameters.CompressWidgetData;

            // This must run after AlgorithmInfo is set above, because EvaluateText reads
            // Widget.AlgorithmInfo to fill %AlgorithmInfo%. If the two steps were swapped, custom
            // text would get the widget's previous value.
            if (Parameters.CustomText != null)
            {
                foreach (var customText in Parameters.CustomText)
                {
                    var text = new TElPDFSignatureWidgetText();
                    Assign(text, customText);
                    Widget.CustomText.Add(text);
                }
            }

            if (Parameters.CustomVisualStatusMatrix != null)
            {
                Widget.CustomVisualStatusMatrix = Parameters.CustomVisualStatusMatrix;
            }

            Widget.DateCaptionFormat = Parameters.DateCaptionFormat;

            // Each font entry's Item is tested as a simple, then composite, then CID font. An item
            // that matches none of the three is skipped without an error.
            if (Parameters.Font != null)
            {
                foreach (var font in Parameters.Font)
                {
                    var simpleFont = font.Item as PDFSimpleFont;
                    if (simpleFont != null)
                    {

                        var simple = new TElPDFSimpleFont();
                        Assign(simple, simpleFont);

                        Widget.AddFont(simple);
                        // A simple font's encoding object, when its Assign created one, is also
                        // registered with the widget as a separate font object.
                        if (simple.EncodingObject != null)
                        {
                            Widget.AddFontObject(simple.EncodingObject);
                        }
                    }
                    else
                    {
                        var compositeFont = font.Item as PDFCompositeFont;
                        if (compositeFont != null)
                        {

                            var composite = new TElPDFCompositeFont();
                            Assign(composite, compositeFont);

                            Widget.AddFont(composite);
                        }
                        else
                        {
                            var cidFont = font.Item as PDFCIDFont;
                            if (cidFont != null)
                            {

                                var cid = new TElPDFCIDFont();
                                Assign(cid, cidFont);

                                Widget.AddFont(cid);
                            }
                        }
                    }
                }
            }

            Widget.Header = Parameters.Header;
            Widget.Height = Parameters.Height;
            Widget.HideDefaultText = Parameters.HideDefaultText;

            if (Parameters.Image != null)
            {
                // X and Y give the placement and SizeX and SizeY the drawn size. These are
                // separate from the image's pixel Width and Height, which are set by Assign.
                foreach (var imageExtended in Parameters.Image)
                {
                    var image = new TElPDFImage();
                    Assign(image, imageExtended);

                    Widget.AddImage(image, imageExtended.X, imageExtended.Y, imageExtended.SizeX, imageExtended.SizeY);
                }
            }

            Widget.Locked = Parameters.Locked;
            Widget.LockedContents = Parameters.LockedContents;
            Widget.NoRotate = Parameters.NoRotate;
            Widget.NoView = Parameters.NoView;
            Widget.NoZoom = Parameters.NoZoom;
            Widget.OffsetX = Parameters.OffsetX;
            Widget.OffsetY = Parameters.OffsetY;
            if (Parameters.PagesToPlaceOn != null)
            {
                // Each listed index is switched on through the widget's indexer. Pages not listed
                // are not switched off, and an empty list changes nothing.
                foreach (var pageIdx in Parameters.PagesToPlaceOn)
                {
                    Widget[pageIdx] = true;
                }
            }
            Widget.Print = Parameters.Print;
            Widget.ReadOnly = Parameters.ReadOnly;
            Widget.Rotate = Parameters.Rotate;
            Widget.SaveStringsInUnicodeEncoding = Parameters.SaveStringsInUnicodeEncoding;

            // The Specified flags gate optional numbers, so an absent font size, stretch or
            // timestamp size keeps the widget's default instead of becoming zero.
            if (Parameters.SectionTextFontSizeSpecified)
            {
                Widget.SectionTextFontSize = Parameters.SectionTextFontSize;
            }

            if (Parameters.SectionTitleFontSizeSpecified)
            {
                Widget.SectionTitleFontSize = Parameters.SectionTitleFontSize;
            }

            Widget.ShowOnAllPages = Parameters.ShowOnAllPages;
            Widget.ShowTimestamp = Parameters.ShowTimestamp;
            Widget.ShowVisualStatus = Parameters.ShowVisualStatus;
            Widget.SignerCaption = Parameters.SignerCaption;

            if (Parameters.StretchXSpecified)
            {
                Widget.StretchX = Parameters.StretchX;
            }

            if (Parameters.StretchYSpecified)
            {
                Widget.StretchY = Parameters.StretchY;
            }

            if (Parameters.TimestampFontSizeSpecified)
            {
                Widget.TimestampFontSize = Parameters.TimestampFontSize;
            }

            if (Parameters.TitleFontSizeSpecified)
            {
                Widget.TitleFontSize = Parameters.TitleFontSize;
            }

            Widget.ToggleNoView = Parameters.ToggleNoView;
            Widget.Width = Parameters.Width;
        }

        /// <summary>
        /// Placeholders are replaced in a fixed order on the text built up so far. A value
        /// substituted early that contains another placeholder's token is therefore replaced again
        /// by a later step. A null value passed to string.Replace removes the token. %SigningTime%
        /// does not match inside %SigningTimeLocal%, because the next character after Time differs.
        /// </summary>
        private string EvaluateText(string text)
        {
            // The certificate given to the constructor is read here, so it must not be null
            // whenever custom text is present.
            var issuerDn = new DistinguishedName(Certificate.Issuer);
            // The DN's serialNumber is decoded by SignatureInfo.DecodeSerialNumber, and the
            // results are joined with commas. For example, two results A and B give "A,B", one
            // gives "A", and none gives "".
            var issuerId = SignatureInfo
                .DecodeSerialNumber(issuerDn.SerialNumber)
                .Select(s => s.ToString())
                .Aggregate("", (all, next) => all + ((all.Length > 0) ? "," : "") + next);

            var subjectDn = new DistinguishedName(Certificate.Subject);
            var subjectId = SignatureInfo
                .DecodeSerialNumber(subjectDn.SerialNumber)
                .Select(s => s.ToString())
                .Aggregate("", (all, next) => all + ((all.Length > 0) ? "," : "") + next);

            // In %SignerInfo%, CRLF line breaks become ", " so multi-line signer info fits on one
            // line. SigningTime is formatted with the current culture, and the local variant
            // converts it to local time first.
            return text
                .Replace("%AlgorithmInfo%", Widget.AlgorithmInfo)
                .Replace("%SignerInfo%", Widget.SignerInfo.Replace("\r\n", ", "))
                .Replace("%SigningTime%", Signature.SigningTime.ToString())
                .Replace("%SigningTimeLocal%", Signature.SigningTime.ToLocalTime().ToString())
                .Replace("%SerialNumber%", Certificate.SerialNumber)
                .Replace("%Thumbprint%", Certificate.Thumbprint)
                .Replace("%FriendlyName%", Certificate.FriendlyName)
                .Replace("%IssuerName%", issuerDn.Name)
                .Replace("%IssuerCommonName%", issuerDn.CommonName)
                .Replace("%IssuerGivenName%", issuerDn.GivenName)
                .Replace("%IssuerSurname%", issuerDn.Surname)
                .Replace("%IssuerInitials%", issuerDn.Initials)
                .Replace("%IssuerSerialNumber%", issuerDn.SerialNumber)
                .Replace("%IssuerID%", issuerId)
                .Replace("%SubjectName%", subjectDn.Name)
                .Replace("%SubjectCommonName%", subjectDn.CommonName)
                .Replace("%SubjectGivenName%", subjectDn.GivenName)
                .Replace("%SubjectSurname%", subjectDn.Surname)
                .Replace("%SubjectInitials%", subjectDn.Initials)
                .Replace("%SubjectSerialNumber%", subjectDn.SerialNumber)
                .Replace("%SubjectID%", subjectId);

        }

        /// <summary>
        /// Maps the schema background style one to one. Any other value throws SignerException
        /// rather than falling back to a default.
        /// </summary>
        private TSBPDFWidgetBackgroundStyle Assign(PDFWidgetBackgroudStyle source)
        {
            switch (source)
            {
                case PDFWidgetBackgroudStyle.Default:
                    return TSBPDFWidgetBackgroundStyle.pbsDefault;
                case PDFWidgetBackgroudStyle.NoBackground:
                    return TSBPDFWidgetBackgroundStyle.pbsNoBackground;
                case PDFWidgetBackgroudStyle.Custom:
                    return TSBPDFWidgetBackgroundStyle.pbsCustom;
                default:
                    throw new SignerException($"Unknown BackgroundStyle {source}");
            }
        }

        /// <summary>
        /// Maps the color space one to one. An unknown value throws SignerException.
        /// </summary>
        private TSBPDFColorSpaceType Assign(PDFColorSpaceType source)
        {
            switch (source)
            {
                case PDFColorSpaceType.None:
                    return TSBPDFColorSpaceType.pcstNone;
                case PDFColorSpaceType.Gray:
                    return TSBPDFColorSpaceType.pcstGray;
                case PDFColorSpaceType.RGB:
                    return TSBPDFColorSpaceType.pcstRGB;
                case PDFColorSpaceType.CMYK:
                    return TSBPDFColorSpaceType.pcstCMYK;
                default:
                    throw new SignerException($"Unknown ColorSpaceType {source}");
            }
        }

        /// <summary>
        /// Maps the image type one to one. An unknown value throws SignerException.
        /// </summary>
        private TSBPDFImageType Assign(PDFImageType source)
        {
            switch (source)
            {
                case PDFImageType.JPEG2000:
                    return TSBPDFImageType.pitJPEG2000;
                case PDFImageType.JPEG:
                    return TSBPDFImageType.pitJPEG;
                case PDFImageType.Mask:
                    return TSBPDFImageType.pitMask;
                case PDFImageType.MaskInverted:
                    return TSBPDFImageType.pitMaskInverted;
                case PDFImageType.Custom:
                    return TSBPDFImageType.pitCustom;

                default:
                    throw new SignerException($"Unknown ImageType {source}");
            }
        }

        /// <summary>
        /// Fills an existing TElPDFImage. A null source leaves the target untouched. Both enum
        /// conversions can throw SignerException, which stops the copy partway.
        /// </summary>
        private void Assign(TElPDFImage target, PDFImage source)
        {
            if (source == null)
            {
                return;
            }

            target.BitsPerComponent = source.BitsPerComponent;
            target.ColorSpaceType = Assign(source.ColorSpaceType);
            target.Data = source.Data;
            target.Height = source.Height;
            target.ImageType = Assign(source.ImageType);
            target.Interpolate = source.Interpolate;

            if (source.MaskImage != null)
            {
                // The mask is copied by calling this method again on the target's existing
                // MaskImage object, so a nested mask chain is copied to any depth.
                Assign(target.MaskImage, source.MaskImage);
            }

            if (source.MaskColorComponent != null)
            {
                foreach (var maskColorComponent in source.MaskColorComponent)
                {
                    // Each MinCC/MaxCC pair is added as a separate mask color range, in list
                    // order.
                    target.AddMaskColorComponent(maskColorComponent.MinCC, maskColorComponent.MaxCC);
                }
            }

            target.ResourceName = source.ResourceName;
            target.Width = source.Width;
        }

        /// <summary>
        /// A null source leaves the text object empty, but Build still adds it to the widget.
        /// </summary>
        private void Assign(TElPDFSignatureWidgetText target, PDFWidgetCustomText source)
        {
            if (source == null)
            {
                return;
            }

            if (source.CustomData != null)
            {
                target.CustomData = source.CustomData;
            }

            target.FontResourceName = source.FontResourceName;
            target.FontSizeX = source.FontSizeX;
            target.FontSizeY = source.FontSizeY;

            // Placeholders are expanded first and then converted with the ToPostScript extension.
            // The converter therefore sees the final text, including any certificate values.
            target.Text = EvaluateText(source.Text).ToPostScript();

            target.X = source.X;
            target.Y = source.Y;
        }

        /// <summary>
        /// Fields with a Specified flag are copied only when that flag is set. AvgWidth, CharSet,
        /// Leading, MaxWidth, FontFamily and FontName are always copied. A null font file keeps the
        /// target's value.
        /// </summary>
        private void Assign(TElPDFFontDescriptor target, PDFFontDescriptor source)
        {
            if (source == null)
            {
                return;
            }

            if (source.AscentSpecified)
            {
                target.Ascent = source.Ascent;
            }

            target.AvgWidth = source.AvgWidth;

            if (source.CapHeightSpecified)
            {
                target.CapHeight = source.CapHeight;
            }

            target.CharSet = source.CharSet;

            if (source.DescentSpecified)
            {
                target.Descent = source.Descent;
            }

            if (source.FlagsSpecified)
            {
                target.Flags = source.Flags;
            }

            if (source.FontBBoxX1Specified)
            {
                target.FontBBoxX1 = source.FontBBoxX1;
            }

            if (source.FontBBoxX2Specified)
            {
                target.FontBBoxX2 = source.FontBBoxX2;
            }

            if (source.FontBBoxY1Specified)
            {
                target.FontBBoxY1 = source.FontBBoxY1;
            }

            if (source.FontBBoxY2Specified)
            {
                target.FontBBoxY2 = source.FontBBoxY2;
            }

            target.FontFamily = source.FontFamily;

            if (source.FontFile != null)
            {
                target.FontFile = source.FontFile;
            }

            if (source.FontFile2 != null)
            {
                target.FontFile2 = source.FontFile2;
            }

            if (source.FontFile3 != null)
            {
                target.FontFile3 = source.FontFile3;
            }

            target.FontName = source.FontName;
            // The stretch enum is passed on as its name string.
            target.FontStretch = source.FontStretch.ToString();

            if (source.FontWeightSpecified)
            {
                target.FontWeight = source.FontWeight;
            }

            if (source.ItalicAngleSpecified)
            {
                // The cast to int drops the fraction toward zero. For example, -12.5 becomes -12
                // and 11.9 becomes 11.
                target.ItalicAngle = (int)source.ItalicAngle;
            }

            target.Leading = source.Leading;
            target.MaxWidth = source.MaxWidth;

            if (source.MissingWidthSpecified)
            {
                target.MissingWidth = source.MissingWidth;
            }

            if (source.StemHSpecified)
            {
                target.StemH = source.StemH;
            }

            if (source.StemVSpecified)
            {
                target.StemV = source.StemV;
            }

            if (source.XHeightSpecified)
            {
                target.XHeight = source.XHeight;
            }
        }

        /// <summary>
        /// Copies the fields shared by all three font kinds. The simple, composite and CID
        /// overloads reach this method by casting to the base types, which selects this overload
        /// instead of calling themselves.
        /// </summary>
        private void Assign(TElPDFCustomFont target, PDFCustomFont source)
        {
            if (source == null)
            {
                return;
            }

            target.BaseFont = source.BaseFont;
            target.ResourceName = source.ResourceName;
            // The subtype enum is stored as its name string.
            target.Subtype = source.Subtype.ToString();

            if (source.ToUnicode != null)
            {
                target.ToUnicode = source.ToUnicode;
            }
        }

        private void Assign(TElPDFSimpleFont target, PDFSimpleFont source)
        {
            if (source == null)
            {
                return;
            }

            // The casts select the base-font overload; without them, this call would select this
            // same method again.
            Assign((TElPDFCustomFont)target, (PDFCustomFont)source);
            if (source.Encoding != null)
            {
                target.Encoding = source.Encoding;
            }
            if (source.EncodingObject != null)
            {
                // A new TElPDFEncoding is created only when the source has an encoding object, so
                // Build's later EncodingObject null check reflects the source.
                target.EncodingObject = new TElPDFEncoding();
                if (source.EncodingObject.BaseEncodingSpecified)
                {
                    target.EncodingObject.BaseEncoding = source.EncodingObject.BaseEncoding.ToString();
                }
                if (source.EncodingObject.Differences != null)
                {
                    foreach (var encodingCode in source.EncodingObject.Differences)
                    {
                        // Each Differences entry maps one character code to a glyph name. A
                        // repeated code is passed to the setter again.
                        target.EncodingObject.set_Differences(encodingCode.Code, encodingCode.Name);
                    }
                }
            }

            if (source.FirstCharSpecified)
            {
                target.FirstChar = source.FirstChar;
            }

            if (source.FontDescriptor != null)
            {
                // The descriptor is created first because the descriptor overload only fills an
                // existing object and cannot create one.
                target.FontDescriptor = new TElPDFFontDescriptor();
                Assign(target.FontDescriptor, source.FontDescriptor);
            }

            target.FontName = source.FontName;

            if (source.LastCharSpecified)
            {
                target.LastChar = source.LastChar;
            }

            if (source.Widths != null)
            {
                target.Widths = source.Widths;
            }
        }

        private void Assign(TElPDFCompositeFont target, PDFCompositeFont source)
        {
            if (source == null)
            {
                return;
            }

            // The base fields are copied first, then the descendant fonts are written into the
            // target's existing DescendantFonts.
            Assign((TElPDFCustomFont)target, (PDFCustomFont)source);
            Assign(target.DescendantFonts, source.DescendantFonts);
            target.Encoding = source.Encoding;
            // Encoding and EncodingData are copied even when null, unlike the simple font's
            // null-checked Encoding.
            target.EncodingData = source.EncodingData;
        }

        private void Assign(TElPDFCIDFont target, PDFCIDFont source)
        {
            if (source == null)
            {
                return;
            }

            // A CID font copies only the shared base fields; nothing specific to CID fonts is set.
            Assign((TElPDFCustomFont)target, (PDFCustomFont)source);
        }

        /// <summary>
        /// Gray is checked first, then RGB, then CMYK. A bitmap carrying more than one of these
        /// flags gets the first match.
        /// </summary>
        private static PDFColorSpaceType Assign(System.Drawing.Imaging.ImageFlags flags)
        {
            if (flags.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceGray)) return PDFColorSpaceType.Gray;
            if (flags.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceRgb)) return PDFColorSpaceType.RGB;
            if (flags.HasFlag(System.Drawing.Imaging.ImageFlags.ColorSpaceCmyk)) return PDFColorSpaceType.CMYK;
            // A bitmap with none of the gray, RGB or CMYK flags is treated as RGB, matching the
            // three-channel JPEG data it is saved as.
            return PDFColorSpaceType.RGB;
        }

        /// <summary>
        /// The bitmap is encoded as JPEG in memory. ToArray copies the bytes out before the using
        /// block disposes the stream. Width and Height come from the bitmap's pixel size.
        /// </summary>
        public static PDFImage CreateImage(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);

                return new PDFImage()
                {
                    ImageType = PDFImageType.JPEG,
                    Height = bitmap.Height,
                    Width = bitmap.Width,
                    ColorSpaceType = Assign((System.Drawing.Imaging.ImageFlags)bitmap.Flags),
                    Data = stream.ToArray()
                };
            }
        }

        /// <summary>
        /// A pixel becomes bit 1 when its full ARGB value, alpha included, equals the transparent
        /// color, and bit 0 otherwise. Bits fill each byte from the high bit down. The inverted
        /// flag only selects MaskInverted as the image type; the bit data stays the same.
        /// </summary>
        public static PDFImage CreateImageMask(Bitmap bitmap, bool inverted, Color transparent)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }


            // One bit per pixel, each row padded to a whole byte. Size is
            // Height*((Width+7)/8); e.g. 10x10 gives 10*2 = 20 bytes.
            // The last byte of each row may be only partly filled.
            var bytes = new byte[bitmap.Height * ((bitmap.Width + 7) / 8)];
            // b is the bit position in the current byte, counting down from 7 to 0. offset is the
            // byte being filled.
            byte b = 7;
            long offset = 0;

            for (var row = 0; row < bitmap.Height; row++)
            {
                for (var col = 0; col < bitmap.Width; col++)
                {
                    var pixel = bitmap.GetPixel(col, row);
                    // A color that matches in RGB but differs in alpha does not count as
                    // transparent.
                    var value = (byte)((pixel.ToArgb() == transparent.ToArgb()) ? 1 : 0);
                    value <<= b;
                    bytes[offset] |= value;
                    // The test reads b before the decrement. When b was 0, the byte is full, so b
                    // resets to 7 and offset moves on. For example, in a 10-pixel row, pixels 0 to
                    // 7 fill byte 0, and pixels 8 and 9 take bits 7 and 6 of byte 1.
                    if (b-- == 0)
                    {
                        b = 7;
                        ++offset;
                    }
                }
                // Start every row on a fresh byte.
                if (b != 7)
                {
                    b = 7;
                    ++offset;
                }
            }

            // BitsPerComponent 1 and color space None describe a stencil mask rather than a color
            // image.
            return new PDFImage()
            {
                BitsPerComponent = 1,
                ImageType = (inverted) ? PDFImageType.MaskInverted : PDFImageType.Mask,
                Height = bitmap.Height,
                Width = bitmap.Width,
                ColorSpaceType = PDFColorSpaceType.None,
                Data = bytes

            };

        }

        /// <summary>
        /// Same JPEG encoding as CreateImage, plus a placement. SizeX and SizeY default to the
        /// pixel width and height, so the image is drawn at one unit per pixel unless the caller
        /// changes them.
        /// </summary>
        public static PDFImageExtended CreateImageExtended(Bitmap bitmap, double x, double y)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap");
            }

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);

                return new PDFImageExtended()
                {
                    ImageType = PDFImageType.JPEG,
                    X = x,
                    Y = y,
                    SizeX = bitmap.Width,
                    SizeY = bitmap.Height,
                    Height = bitmap.Height,
                    Width = bitmap.Width,
                    ColorSpaceType = Assign((System.Drawing.Imaging.ImageFlags)bitmap.Flags),
                    Data = stream.ToArray()
                };
            }
        }

    }
}
