namespace SBASN1Tree
{
	/// <summary>
	/// Called by TElASN1SmartStreamProcessor for an element whose path matches Path.
	/// </summary>
	public delegate void TSBASN1TagPathHandler(object Sender, TElASN1TagPath Path, TElASN1TagInfo TagInfo, ref TSBASN1TagPathAction Action);
}
