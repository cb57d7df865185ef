// Stand-in for iText 7's ICC profile reader (iText.IO.Colors.IccProfile): the colour space of an
// ICC profile's header (ICC.1, 7.2.6) gives the number of components an output intent states.
using System;
using System.Text;

namespace iText.IO.Colors
{
	public class IccProfile
	{
		int numComponents;

		public static IccProfile GetInstance(byte[] data)
		{
			if (data == null || data.Length < 128 || Encoding.ASCII.GetString(data, 36, 4) != "acsp")
				throw new ArgumentException("Invalid ICC profile.");
			string space = Encoding.ASCII.GetString(data, 16, 4);
			int n;
			switch (space)
			{
				case "GRAY": n = 1; break;
				case "RGB ": case "Lab ": case "XYZ ": case "YCbr": case "HSV ": case "HLS ": case "CMY ": case "Luv ": case "Yxy ": n = 3; break;
				case "CMYK": n = 4; break;
				default: n = space[0] >= '2' && space[0] <= '9' && space.Substring(1) == "CLR" ? space[0] - '0' : 0; break;
			}
			return new IccProfile { numComponents = n };
		}

		public int GetNumComponents() { return numComponents; }
	}
}
