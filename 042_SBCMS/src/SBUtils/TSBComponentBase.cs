using System;
using System.ComponentModel;

namespace SBUtils
{
	/// <summary>
	/// Base of the library's components: a Component whose Dispose runs the Pascal Destroy().
	/// </summary>
	public partial class TSBComponentBase : Component
	{
		protected bool FDisposed;

		public TSBComponentBase()
		{
		}

		public TSBComponentBase(Component AOwner) : this()
		{
		}

		public bool Disposed
		{
			get { return FDisposed; }
		}

		public virtual void Destroy()
		{
		}

		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				FDisposed = true;
				if (Disposing)
					Destroy();
			}
			base.Dispose(Disposing);
		}

		public void Free()
		{
			Dispose();
		}
	}
}
