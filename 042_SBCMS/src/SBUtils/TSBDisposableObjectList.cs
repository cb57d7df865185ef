using System;
using System.Collections;

namespace SBUtils
{
	/// <summary>
	/// A list that owns its objects: Clear and Destroy dispose every item that can be disposed.
	/// Replacing an item through the indexer does not dispose the old one.
	/// </summary>
	public class TSBDisposableObjectList : ArrayList, IDisposable
	{
		public override void Clear()
		{
			object[] Items = ToArray();
			base.Clear();
			foreach (object Item in Items)
			{
				IDisposable D = Item as IDisposable;
				if (D != null)
					D.Dispose();
			}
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

		public virtual void Destroy()
		{
			Clear();
		}

		public void Dispose()
		{
			Destroy();
		}
	}
}
