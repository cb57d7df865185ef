/*
 * One caption-and-text line with its position and font size, drawn as custom text in the widget;
 * Caption may be left null.
 */
namespace Alpha.FirmaDistribuida
{
    public class TextData
    {
        public string Caption = null;
        public string Text;
        public double X, Y;
        public double FontSize;

        public TextData(string caption, string text, double x, double y, double fontSize)
        {
            Caption = caption;
            Text = text;
            X = x;
            Y = y;
            FontSize = fontSize;
        }
    }
}
