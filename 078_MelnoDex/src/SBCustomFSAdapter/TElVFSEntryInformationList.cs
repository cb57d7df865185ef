using System.Collections;

namespace SBCustomFSAdapter
{
	public class TElVFSEntryInformationList : ArrayList
	{
		public new TElVFSEntryInformation this[int Index]
		{
			get { return (TElVFSEntryInformation)base[Index]; }
			set { base[Index] = value; }
		}
	}
}
