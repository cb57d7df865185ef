using System.IO;
using System.Text;

namespace SBStringList
{
	public partial class TElStringList
	{
		public void LoadFromStream(Stream Stream, Encoding Encoding)
		{
			using (StreamReader R = new StreamReader(Stream, Encoding, true, 4096, true))
				Text = R.ReadToEnd();
		}

		public void SaveToStream(Stream Stream, Encoding Encoding)
		{
			byte[] B = Encoding.GetBytes(Text);
			Stream.Write(B, 0, B.Length);
		}
	}
}
