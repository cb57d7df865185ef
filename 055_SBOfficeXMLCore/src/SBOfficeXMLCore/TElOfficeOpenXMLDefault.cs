namespace SBOfficeXMLCore
{
	/// <summary>A Default entry of [Content_Types].xml: the content type of an extension.</summary>
	public class TElOfficeOpenXMLDefault
	{
		public string Extension = "";
		public string ContentType = "";
	}
}
