/*
 * Holds an XPath string value for variable binding. A new instance is marked NaN with an empty
 * value until a caller such as TElXMLVarMap.AddString sets the value and clears the flag.
 */
using SBUtils;
using SBXMLCore;



namespace SBXMLPath
{
	/// <summary>
	/// Class intended to represent the xpath string.
	/// </summary>
	public class TElString : TSBDisposableBase
	{
		
		internal string m_sValue;
		
		internal bool m_bIsNaN;
		
		public TElString() : 
			base()
		{
			this.m_bIsNaN = true;
			this.m_sValue = SBXMLDefs.__Global.EmptyXMLString;
		}
		
		public override void  Destroy()
		{
			SBUtils.__Global.ReleaseString(ref this.m_sValue);
			base.Destroy();
		}

		public bool IsNaN()
		{
			return m_bIsNaN;
		}

		public string GetValue()
		{
			return m_sValue;
		}
	}
}
