namespace SBArcBase
{
	/// <summary>Whether an entry added under a name the archive holds replaces it: never, when older, always.</summary>
	public enum TSBArcReplaceMode
	{
		armNever = 0,
		armOlder = 1,
		armUpdate = 1,
		armAlways = 2
	}
}
