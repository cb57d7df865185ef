/*
 * Orders cipher-suite helpers by descending priority, read from each helper's SSL object, then by
 * private index.
 */
using System.Collections.Generic;
using System.Collections;

namespace SBSSLClient
{
	internal class TCipherSuiteSortFuncClass : IComparer
	{
		public int  Compare(object X,object Y)
		{
			TElCipherSuiteSortHelper Z, Q;
			int R;
			
			Z = X as TElCipherSuiteSortHelper;
			Q = Y as TElCipherSuiteSortHelper;
			// Subtracting X's priority from Y's gives descending order: X at 5 and Y at 3 yields
			// -2, so X sorts first.
			R = Q.FSSLClass.get_CipherSuitePriorities((short)Q.FPublicIndex) - Z.FSSLClass.get_CipherSuitePriorities((short)Z.FPublicIndex);
			if (R == 0)
			{
				// Lower private index sorts first.
				R = (int)Z.FPrivateIndex - (int)Q.FPrivateIndex;
			}
			return R;
		}
	}
}
