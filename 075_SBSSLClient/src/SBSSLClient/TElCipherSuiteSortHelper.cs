/*
 * Pairs a public cipher-suite index with a private index and the SSL object whose priorities the
 * comparer reads.
 */
namespace SBSSLClient
{
	internal class TElCipherSuiteSortHelper
	{
		protected internal SBSSLCommon.TElSSLClass FSSLClass;

		protected internal int FPublicIndex;

		protected internal int FPrivateIndex;

		public TElCipherSuiteSortHelper(int PublicIndex, int PrivateIndex, SBSSLCommon.TElSSLClass Obj)
		{
			this.FSSLClass = Obj;
			this.FPublicIndex = PublicIndex;
			this.FPrivateIndex = PrivateIndex;
		}
	}
}
