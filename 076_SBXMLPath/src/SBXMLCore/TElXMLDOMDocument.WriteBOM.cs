namespace SBXMLCore
{
	public partial class TElXMLDOMDocument
	{
		private bool FWriteBOM;

		/// <summary>Whether SaveToStream with no codec of the caller's starts with a byte order mark.</summary>
		public bool WriteBOM { get { return FWriteBOM; } set { FWriteBOM = value; } }
	}
}
