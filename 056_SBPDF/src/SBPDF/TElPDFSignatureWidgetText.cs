using SBUtils;

namespace SBPDF
{
	/// <summary>
	/// A line of custom text on a signature appearance, at X, Y with the given font size, in the
	/// font named FontResourceName; CustomData is content stream text put before it as it is.
	/// </summary>
	public class TElPDFSignatureWidgetText : TSBDisposableBase
	{
		internal string FText = "";
		internal string FCustomData = "";
		internal string FFontResourceName = "T1_0";
		internal double FX, FY;
		internal double FFontSizeX = 10, FFontSizeY = 10;

		public string Text { get { return FText; } set { FText = value; } }
		public string CustomData { get { return FCustomData; } set { FCustomData = value; } }
		public string FontResourceName { get { return FFontResourceName; } set { FFontResourceName = value; } }
		public double X { get { return FX; } set { FX = value; } }
		public double Y { get { return FY; } set { FY = value; } }
		public double FontSizeX { get { return FFontSizeX; } set { FFontSizeX = value; } }
		public double FontSizeY { get { return FFontSizeY; } set { FFontSizeY = value; } }
	}
}
