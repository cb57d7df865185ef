namespace SBCRL
{
	public abstract partial class TElAbstractCRL
	{
		public abstract TElCRLExtensions Extensions { get; }
	}
}
