using System;

namespace SBUtils
{
	/// <summary>
	/// Root of the library's disposable classes. Dispose() runs Dispose(true) once, and that runs
	/// Destroy(); descendants free their fields in either override and call the base.
	/// </summary>
	public partial class TSBDisposableBase : IDisposable
	{
		protected bool FDisposed;

		public TSBDisposableBase()
		{
		}

		~TSBDisposableBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// True once Dispose has run.
		/// </summary>
		public bool Disposed
		{
			get { return FDisposed; }
		}

		/// <summary>
		/// The Pascal destructor; called from Dispose(true).
		/// </summary>
		public virtual void Destroy()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool Disposing)
		{
			if (FDisposed)
				return;
			FDisposed = true;
			if (Disposing)
				Destroy();
		}

		public void Free()
		{
			Dispose();
		}
	}
}
