using SBPDFCore;
using SBPDF;
using System;
using System.Drawing;
using System.Text;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Extensions
{
    public static class PDFExtension
    {
        /// <summary>
        /// Converts text into a PDF/PostScript string literal. Input is encoded with the system
        /// default code page, so the result depends on the machine's ANSI code page.
        /// </summary>
        public static string ToPostScript(this string value)
        {
            string result = "";

            foreach (var character in System.Text.Encoding.Default.GetBytes(value))
            {
                // Control characters and parentheses are escaped, and printable ASCII is copied as
                // is. Anything else becomes a three-digit octal escape, for example byte 0xB1
                // becomes "\261".
                if (character == '\n') // Dokladny koniec linii (ten z podpisu)
                    result += "\\n";
                else if (character == '\r')
                    result += "\\r";
                else if (character == '\t')
                    result += "\\t";
                else if (character == '\b')
                    result += "\\b";
                else if (character == '\f')
                    result += "\\f";
                else if (character == '\\')
                    result += "\\\\";
                else if (character == '(')
                    result += "\\(";
                else if (character == ')')
                    result += "\\)";
                else if (character >= 32 && character <= 126)
                    result += ((char)character).ToString();
                else
                    result += "\\" + Convert.ToString(character, 8).PadLeft(3, '0');
            }

            // String concatenation runs per byte, which is quadratic for long text.
            return result;
        }
    }

    static class SecureBlackBoxExtension
    {
        /// <summary>
        /// Copies the bitmap as packed 8-bit RGB triples, row by row from the top. Alpha is
        /// dropped.
        /// </summary>
        public static void Assign(this TElPDFImage image, Bitmap bitmap)
        {
            image.ColorSpaceType = TSBPDFColorSpaceType.pcstRGB;
            image.BitsPerComponent = 8;
            image.ImageType = TSBPDFImageType.pitCustom;
            image.Width = bitmap.Width;
            image.Height = bitmap.Height;

            // Three bytes per pixel, for example 100x50 gives 15000 bytes. Large bitmaps can
            // overflow this int product.
            byte[] data = new byte[bitmap.Width * bitmap.Height * 3];

            int i = 0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);

                    data[i++] = pixel.R;
                    data[i++] = pixel.G;
                    data[i++] = pixel.B;
                }
            }

            image.Data = data;
        }

        /// <summary>
        /// Width and Height must already be set on the image. This method paints a one-pixel border
        /// around a solid fill.
        /// </summary>
        public static void Fill(this TElPDFImage image, Color borderColor, Color fillColor)
        {
            image.ColorSpaceType = TSBPDFColorSpaceType.pcstRGB;
            image.BitsPerComponent = 8;
            image.ImageType = TSBPDFImageType.pitCustom;

            // A zero width or height yields empty data.
            byte[] data = new byte[image.Width * image.Height * 3];

            int i = 0;
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color pixel = fillColor;

                    if (x == 0 || x == (image.Width - 1) || y == 0 || y == (image.Height - 1))
                        pixel = borderColor;

                    data[i++] = pixel.R;
                    data[i++] = pixel.G;
                    data[i++] = pixel.B;
                }
            }

            image.Data = data;
        }
    }
}
