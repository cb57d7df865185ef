/*
 * Exposes one static integer array shared process-wide; the class itself cannot be instantiated.
 */
using System;

namespace SBPDF
{
	internal sealed class TSBIntArray
	{
		/// <summary>
		/// Starts null and stays null until some code assigns it.
		/// </summary>
		public static System.Int32[] Value;

		private TSBIntArray() {}
	}
}
