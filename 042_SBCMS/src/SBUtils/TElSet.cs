using System;
using System.Collections.Generic;

namespace SBUtils
{
	/// <summary>
	/// A Pascal set: the ordinal values of enum members (or small integers) it holds.
	/// </summary>
	public partial class TElSet
	{
		protected readonly HashSet<long> FItems = new HashSet<long>();

		public TElSet()
		{
		}

		public TElSet(Array Items)
		{
			if (Items != null)
				foreach (object O in Items)
					FItems.Add(Ordinal(O));
		}

		public static explicit operator TElSet(Array Items)
		{
			return new TElSet(Items);
		}

		static long Ordinal(object O)
		{
			return Convert.ToInt64(O);
		}

		/// <summary>
		/// Pascal's "in": true when Set holds Element.
		/// </summary>
		public static bool op_In(object Element, TElSet Set)
		{
			return (object)Set != null && Element != null && Set.FItems.Contains(Ordinal(Element));
		}

		/// <summary>
		/// Set equality with the members listed in Items (Pascal's "Actions <> []"); against null
		/// it is the plain reference test.
		/// </summary>
		public static bool operator ==(TElSet Set, object[] Items)
		{
			if (Items == null)
				return (object)Set == null;
			TElSet Other = new TElSet(Items);
			return (object)Set == null ? Other.FItems.Count == 0 : Set.FItems.SetEquals(Other.FItems);
		}

		public static bool operator !=(TElSet Set, object[] Items)
		{
			return !(Set == Items);
		}

		public void Include(object Element)
		{
			FItems.Add(Ordinal(Element));
		}

		public void Exclude(object Element)
		{
			FItems.Remove(Ordinal(Element));
		}
	}
}
