using System;

// Added by the XML DOM work (core-xml) before the unit's owner wrote them; to be joined with the
// owner's copy if one lands.
namespace SBUtils
{
	/// <summary>
	/// A class that is no TSBDisposableBase but is disposed through TElDisposalHelper.
	/// </summary>
	public interface IElDisposalTarget
	{
		void Destroy();
	}

	/// <summary>
	/// Gives a class outside TSBDisposableBase the same disposal: Destroy runs once, on the first
	/// Dispose.
	/// </summary>
	public class TElDisposalHelper
	{
		protected bool FDisposed;

		public void DisposeOfMe(IElDisposalTarget Target, bool Disposing)
		{
			if (FDisposed)
				return;
			FDisposed = true;
			if (Disposing)
				Target.Destroy();
			GC.SuppressFinalize(Target);
		}

	}
}
