/*
 * Exposes every SBArcGZip.__Global member under the class name Unit.
 */
using SBArcBase;

using SBCustomFSAdapter;

using SBStreams;

using SBUtils;



namespace SBArcGZip

{
	public class Unit :
		SBArcGZip.__Global
	{
	}
}
