using System;
using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>
	/// A step of the licence-key check: it takes its input from the top of a stack of values and
	/// pushes what it finds; Process returns the step's result code.
	/// </summary>
	internal abstract class TElSwSBaseProcessingUnit : TSBDisposableBase
	{
		public abstract int Process(ArrayList Stack);

		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.fInstance;
		}

		/// <summary>
		/// The class reference of the processing units.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			internal static readonly MetaClass fInstance = new MetaClass();

			public virtual Type ActualType
			{
				get { return typeof(TElSwSBaseProcessingUnit); }
			}

			public virtual object @new()
			{
				throw new ESecureBlackboxError("Abstract processing unit");
			}
		}
	}
}
