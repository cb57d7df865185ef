namespace SBXMLCore
{
	/// <summary>
	/// Load modes of TElXMLDOMDocument.LoadFromStream; rmAuto reads every node at once.
	/// </summary>
	public enum TElXMLDOMParserReadMode : short
	{
		rmAuto = 7
	}
}
