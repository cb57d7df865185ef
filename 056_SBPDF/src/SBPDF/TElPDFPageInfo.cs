using SBUtils;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// A page of the document: its dictionary, size, rotation, media and crop boxes.
	/// </summary>
	public class TElPDFPageInfo : TSBDisposableBase
	{
		internal TElPDFDictionary FPageObj;
		internal int FWidth;
		internal int FHeight;
		internal int FRotate;
		internal double FMediaLLX, FMediaLLY, FMediaURX, FMediaURY;
		internal double FCropLLX, FCropLLY, FCropURX, FCropURY;

		public TElPDFDictionary PageObject { get { return FPageObj; } }
		public bool CropBoxEmpty() { return FCropURX == FCropLLX || FCropURY == FCropLLY; }
		public int Width { get { return FWidth; } }
		public int Height { get { return FHeight; } }
		public int Rotate { get { return FRotate; } }
		public double MediaLLX { get { return FMediaLLX; } }
		public double MediaLLY { get { return FMediaLLY; } }
		public double MediaURX { get { return FMediaURX; } }
		public double MediaURY { get { return FMediaURY; } }
		public double CropLLX { get { return FCropLLX; } }
		public double CropLLY { get { return FCropLLY; } }
		public double CropURX { get { return FCropURX; } }
		public double CropURY { get { return FCropURY; } }
	}
}
