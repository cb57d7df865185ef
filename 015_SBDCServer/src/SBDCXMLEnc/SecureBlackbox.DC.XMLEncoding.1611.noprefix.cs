/*
 * Creates one shared XML DC encoding on the first DCXMLEncoding call, registers it globally, and
 * returns it from then on.
 */
namespace SBDCXMLEnc
{
	public class __Global
	{
		public static SBDCEnc.TElDCEncoding DCXMLEncoding() 
		{
			if (G_DCXMLEncoding == null)
			{
				G_DCXMLEncoding = new TElDCXMLEncoding();
				SBUtils.__Global.RegisterGlobalObject(G_DCXMLEncoding);
			}

			return G_DCXMLEncoding;
		}
		
		internal static SBDCEnc.TElDCEncoding G_DCXMLEncoding = null;
	}

	public class Unit : __Global
	{
	}
}
