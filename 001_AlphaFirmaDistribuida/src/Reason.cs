namespace Alpha.FirmaDistribuida
{
    public class Reason
    {
        public string ReasonText;
        public string ReasonCaption = null;
        public double X;
        public double Y;
        public double FontSize;
        public Reason(){}

        public Reason(string reasonCaption, string reasonText, double x, double y, double fontSize)
        {
            ReasonCaption = reasonCaption;
            ReasonText = reasonText;
            X = x;
            Y = y;
            FontSize = fontSize;
        }
    }
}
