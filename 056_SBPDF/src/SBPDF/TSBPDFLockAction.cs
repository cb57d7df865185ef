namespace SBPDF
{
	/// <summary>
	/// Which form fields a signature locks (the fma* values of the unit): all of them, those in
	/// LockFields, or all but those. 255 locks none.
	/// </summary>
	public sealed class TSBPDFLockAction
	{
		public const short spmFull = 1;
		public const short spmInclude = 2;
		public const short spmExclude = 3;
	}
}
