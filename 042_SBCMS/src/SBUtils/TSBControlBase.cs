using System;
using System.ComponentModel;

namespace SBUtils
{
	/// <summary>
	/// Base of the library's non-visual controls (servers, clients); behaves as TSBComponentBase.
	/// </summary>
	public partial class TSBControlBase : TSBComponentBase
	{
		public TSBControlBase()
		{
		}

		public TSBControlBase(Component AOwner) : base(AOwner)
		{
		}
	}
}
