namespace SBCMS
{
	/// <summary>
	/// Detached on every CMS message, as the PAdES handler sets it through the base class: a
	/// detached message is saved without its content. TElSignedCMSMessage keeps its own flag.
	/// </summary>
	public partial class TElCMSMessage
	{
		protected internal bool FBaseDetached;

		public virtual bool Detached
		{
			get { return FBaseDetached; }
			set { FBaseDetached = value; }
		}
	}
}
