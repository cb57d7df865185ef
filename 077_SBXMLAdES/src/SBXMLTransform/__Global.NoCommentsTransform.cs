namespace SBXMLTransform
{
	public partial class __Global
	{
		/// <summary>Transform property: the transform's output carries no comments (the OOXML relationship transform).</summary>
		public const short xmtNoComments = 3;
	}
}
