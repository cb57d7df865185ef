using System;

namespace SBUtils
{
	/// <summary>
	/// A list that owns disposable objects: Clear and the list's own Dispose dispose the items
	/// it still holds. RemoveAt only takes an item out; its caller frees it.
	/// </summary>
	public partial class TSBDisposableObjectList : System.Collections.ArrayList, IDisposable
	{
		public TSBDisposableObjectList() : base()
		{
		}

		public override void Clear()
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				IDisposable D = this[i] as IDisposable;
				if (D != null)
					D.Dispose();
			}
			base.Clear();
		}

		/// <summary>
		/// Takes Item out of the list without disposing it; returns it (null when absent).
		/// </summary>
		public object Extract(object Item)
		{
			int I = IndexOf(Item);
			if (I < 0)
				return null;
			RemoveAt(I);
			return Item;
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
