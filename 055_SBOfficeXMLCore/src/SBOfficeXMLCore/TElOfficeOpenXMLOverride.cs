namespace SBOfficeXMLCore
{
	/// <summary>An Override entry of [Content_Types].xml: the content type of one part.</summary>
	public class TElOfficeOpenXMLOverride
	{
		public string PartName = "";
		public string ContentType = "";
	}
}
