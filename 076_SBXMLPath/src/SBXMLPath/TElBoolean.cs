using SBUtils;
using SBXMLDefs;



namespace SBXMLPath
{
	/// <summary>
	/// Class intended to represent the xpath boolean value.
	/// </summary>
    public class TElBoolean : TSBDisposableBase
	{
		
		internal bool m_bValue;
		
		internal bool m_bIsNaN;
		
		public TElBoolean() : 
			base()
		{
			// New instances start as NaN until a value is assigned.
			this.m_bIsNaN = true;
			this.m_bValue = false;
		}
		
		public bool IsNaN()
		{
			return m_bIsNaN;
		}

		public bool GetValue()
		{
			return m_bValue;
		}
	}
}
