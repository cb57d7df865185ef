/*
 * Orders DNS resource records by their Data bytes, compared one by one from the start; when one
 * array is a prefix of the other, the shorter one sorts first.
 */
namespace JalroRen
{
	using System.Collections;
	using System.Collections.Generic;

	using SBUtils;

	internal class TElDNSResourceRecordComparer : IComparer
	{
		public int Compare(object Item1, object Item2)
		{
			TElDNSResourceRecord RR1;
			TElDNSResourceRecord RR2;
			int NRR1 = 0, NRR2 = 0, i;
			int result = 0;

			RR1 = Item1 as TElDNSResourceRecord;
			RR2 = Item2 as TElDNSResourceRecord;
			// Null Data counts as empty.
			NRR1 = RR1.Data == null ? 0 : RR1.Data.Length;
			NRR2 = RR2.Data == null ? 0 : RR2.Data.Length;

			for (i = 0; i < NRR1 && i < NRR2; i++)
			{
				if (RR1.Data[i] < RR2.Data[i])
				{
					result = -1;
					return result;
				}

				if (RR1.Data[i] > RR2.Data[i])
				{
					result =  1;
					return result;
				}
			}

			// No byte differed: {1,2} against {1,2,3} leaves the loop at i=2 and gives -1, while
			// equal arrays give 0.
			if (i == NRR1 && i < NRR2)
				result = -1;
			else if (i == NRR2 && i < NRR1)
				result = 1;

			RR1 = null;
			RR2 = null;
			return result;
		}
	}

}
