using System.Collections.Generic;
using SBPDFCore;

namespace SBPDF
{
	/// <summary>
	/// The widths of single CIDs of a CID font (its /W array).
	/// </summary>
	public class TElPDFCIDWidths
	{
		internal SortedDictionary<int, int> FWidths = new SortedDictionary<int, int>();

		public void Add(int CID, int Width)
		{
			FWidths[CID] = Width;
		}

		public void Clear()
		{
			FWidths.Clear();
		}

		public int Count
		{
			get { return FWidths.Count; }
		}

		internal TElPDFArray ToArray(TElPDFFile File)
		{
			TElPDFArray Result = new TElPDFArray(File);
			foreach (KeyValuePair<int, int> w in FWidths)
			{
				SBPDFCore.__Global.AddIntObjectToArray(Result, w.Key);
				TElPDFArray One = new TElPDFArray(File);
				SBPDFCore.__Global.AddIntObjectToArray(One, w.Value);
				Result.Add(One);
			}
			Result.Render = true;
			return Result;
		}
	}
}
