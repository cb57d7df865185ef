namespace SBCustomFSAdapter
{
	public enum TSBFileSeekOrigin
	{
		soBeginning = 0,
		fsoFromBeginning = 0,
		soCurrent = 1,
		fsoFromCurrent = 1,
		soEnd = 2,
		fsoFromEnd = 2
	}
}
