namespace SBCryptoProv
{
	/// <summary>
	/// How a key container is reached: an existing one opened, a new one created, or either.
	/// </summary>
	public enum TSBKeyContainerAccessMode
	{
		acOpenExisting,
		acCreateNew,
		acOpenOrCreate
	}
}
