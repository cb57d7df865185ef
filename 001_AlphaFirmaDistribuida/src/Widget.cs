using System.Collections.Generic;


namespace Alpha.FirmaDistribuida
{
    public class Widget
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        private int _Rotate = 0;
        public bool Visible;
        public Reason Reason
        {
            get { return _reason; }
            set { _reason = value; }

        }
        private Reason _reason = null;
        public int Page;
        public bool AutoText = false;
        public byte[] BackgroundImage;
        public byte[] BackgroundMaskImage = null;
        public string AlgorithmCaption = null;
        public string AlgorithmInfo = null;
        public string Header = null;
        public bool ShowTimestamp = true;
        public string SignerCaption = null;
        public bool ShowVisualStatus = false;

        private List<TextData> _listTextData = new List<TextData>();
        public List<TextData> ListTextData
        {
            get { return _listTextData; }
        }

        public void addTextData(TextData textData)
        {
            _listTextData.Add(textData);
        }


        public int Rotate
        {
            get { return _Rotate; }
            set { _Rotate = value; }
        }
    }
}
