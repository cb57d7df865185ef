using System.Collections.Generic;
using SBUtils;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// An image XObject of a signature appearance. JPEG and JPEG 2000 data are embedded as they are
	/// (DCTDecode, JPXDecode); custom data are raw samples (Width x Height x components x
	/// BitsPerComponent), compressed on writing. A mask image or mask colour ranges make parts
	/// transparent; mask types are stencil masks of 1 bit per sample.
	/// </summary>
	public class TElPDFImage : TSBDisposableBase
	{
		internal int FObjNum;
		internal int FGenNum;
		internal byte[] FData;
		internal int FWidth;
		internal int FHeight;
		internal int FBitsPerComponent = 8;
		internal TSBPDFImageType FImageType = TSBPDFImageType.pitJPEG;
		internal TSBPDFColorSpaceType FColorSpaceType = TSBPDFColorSpaceType.pcstRGB;
		internal bool FInterpolate;
		internal string FResourceName = "";
		internal TElPDFImage FMaskImage;
		internal List<int> FMaskColors = new List<int>();

		public void AddMaskColorComponent(int MinValue, int MaxValue)
		{
			FMaskColors.Add(MinValue);
			FMaskColors.Add(MaxValue);
		}

		public void ClearMaskColorComponents()
		{
			FMaskColors.Clear();
		}

		/// <summary>
		/// Adds the image (and its mask image) to Doc as a new object and returns it.
		/// </summary>
		public TElPDFIndirect AddToDocument(TElPDFDocument Doc)
		{
			TElPDFStream s = SBPDFCore.__Global.CreateStream(Doc.FPDFFile);
			TElPDFDictionary d = s.Dict;
			SBPDFCore.__Global.AddNameObjectToDictionary(d, "Type", "XObject");
			SBPDFCore.__Global.AddNameObjectToDictionary(d, "Subtype", "Image");
			SBPDFCore.__Global.AddIntObjectToDictionary(d, "Width", FWidth);
			SBPDFCore.__Global.AddIntObjectToDictionary(d, "Height", FHeight);
			s.Stream = FData ?? SBUtils.__Global.EmptyArray();
			bool Mask = FImageType == TSBPDFImageType.pitMask || FImageType == TSBPDFImageType.pitMaskInverted;
			if (Mask)
			{
				SBPDFCore.__Global.AddBooleanObjectToDictionary(d, "ImageMask", true);
				if (FImageType == TSBPDFImageType.pitMaskInverted)
				{
					TElPDFArray Decode = new TElPDFArray(Doc.FPDFFile);
					SBPDFCore.__Global.AddIntObjectToArray(Decode, 1);
					SBPDFCore.__Global.AddIntObjectToArray(Decode, 0);
					d.Add("Decode", Decode);
				}
			}
			else
			{
				if (FImageType != TSBPDFImageType.pitJPEG2000)
				{
					SBPDFCore.__Global.AddIntObjectToDictionary(d, "BitsPerComponent", FBitsPerComponent);
					string[] Spaces = { "", "DeviceGray", "DeviceRGB", "DeviceCMYK" };
					if (FColorSpaceType != TSBPDFColorSpaceType.pcstNone)
						SBPDFCore.__Global.AddNameObjectToDictionary(d, "ColorSpace", Spaces[(int)FColorSpaceType]);
				}
				if (FMaskImage != null)
				{
					TElPDFIndirect m = FMaskImage.AddToDocument(Doc);
					SBPDFCore.__Global.AddReferenceToDictionary(d, "Mask", Doc.CreateReference(m.ObjNumber, m.GenNumber));
				}
				else if (FMaskColors.Count > 0)
				{
					TElPDFArray Colors = new TElPDFArray(Doc.FPDFFile);
					foreach (int c in FMaskColors)
						SBPDFCore.__Global.AddIntObjectToArray(Colors, c);
					d.Add("Mask", Colors);
				}
			}
			if (FInterpolate)
				SBPDFCore.__Global.AddBooleanObjectToDictionary(d, "Interpolate", true);
			if (FImageType == TSBPDFImageType.pitJPEG)
				SBPDFCore.__Global.AddNameObjectToDictionary(d, "Filter", "DCTDecode");
			else if (FImageType == TSBPDFImageType.pitJPEG2000)
				SBPDFCore.__Global.AddNameObjectToDictionary(d, "Filter", "JPXDecode");
			else
				SBPDFCore.__Global.CompressStream(s, false);
			d.Render = true;
			return Doc.CreateIndirectObject(s, ref FObjNum, ref FGenNum);
		}

		public byte[] Data { get { return FData; } set { FData = value; } }
		public int Width { get { return FWidth; } set { FWidth = value; } }
		public int Height { get { return FHeight; } set { FHeight = value; } }
		public int BitsPerComponent { get { return FBitsPerComponent; } set { FBitsPerComponent = value; } }
		public TSBPDFImageType ImageType { get { return FImageType; } set { FImageType = value; } }
		public TSBPDFColorSpaceType ColorSpaceType { get { return FColorSpaceType; } set { FColorSpaceType = value; } }
		public bool Interpolate { get { return FInterpolate; } set { FInterpolate = value; } }
		public string ResourceName { get { return FResourceName; } set { FResourceName = value; } }
		public TElPDFImage MaskImage { get { return FMaskImage; } set { FMaskImage = value; } }
	}
}
