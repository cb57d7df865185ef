namespace SBASN1Tree
{
	/// <summary>
	/// What a path handler tells the processor to do next.
	/// </summary>
	public enum TSBASN1TagPathAction
	{
		tpaContinue
	}
}
