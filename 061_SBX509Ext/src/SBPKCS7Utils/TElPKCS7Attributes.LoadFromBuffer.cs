using SBASN1Tree;

namespace SBPKCS7Utils
{
	/// <summary>
	/// Reading an encoded attribute SET back, as the DC units do with the attributes that travel
	/// in their requests (the form SaveToBuffer writes).
	/// </summary>
	public partial class TElPKCS7Attributes
	{
		/// <summary>True when Buffer holds one SET of attributes and they were read.</summary>
		public bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Size)
		{
			TElASN1ConstrainedTag Tag = new TElASN1ConstrainedTag();
			try
			{
				Count = 0;
				return Tag.LoadFromBuffer(Buffer, StartIndex, Size) && (Tag.Count == 1) && (SBPKCS7Utils.__Global.ProcessAttributes(Tag.GetField(0), this) == 0);
			}
			finally
			{
				Tag.Dispose();
			}
		}
	}
}
