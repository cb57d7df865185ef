using System;
using System.IO;

namespace SBMIME
{
	public partial class __Global
	{
		/// <summary>
		/// The part handlers the parser attaches to parts of their content types.
		/// </summary>
		public static readonly TElMessagePartHandlersList RegisteredMessagePartHandlers = new TElMessagePartHandlersList();

		public static bool WideSameText(string S1, string S2)
		{
			return string.Equals(S1, S2, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads a header block from the stream up to and with the blank line that ends it, leaving
		/// the stream at the body.
		/// </summary>
		public static byte[] GetHeaderFromStream(Stream Stream)
		{
			MemoryStream Header = new MemoryStream();
			int B, Breaks = 0;
			while ((B = Stream.ReadByte()) >= 0)
			{
				Header.WriteByte((byte)B);
				if (B == '\n')
				{
					if (++Breaks == 2)
						break;
				}
				else if (B != '\r')
					Breaks = 0;
			}
			return Header.ToArray();
		}
	}
}
