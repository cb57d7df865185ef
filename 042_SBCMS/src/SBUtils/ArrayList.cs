using System;

namespace SBUtils
{
	/// <summary>
	/// The library's object list; the .NET ArrayList under the unit's own name.
	/// </summary>
	public partial class ArrayList : System.Collections.ArrayList
	{
		public ArrayList() : base() {}

		public ArrayList(int Capacity) : base(Capacity) {}

		public ArrayList(System.Collections.ICollection C) : base(C) {}
	}
}
