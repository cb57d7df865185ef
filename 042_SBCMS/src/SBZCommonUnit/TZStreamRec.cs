using System.IO;

namespace SBZCommonUnit
{
	/// <summary>
	/// State of one inflate run: the compressed input received so far, whether it carries the zlib
	/// header and check value, and how many output bytes were already handed on.
	/// </summary>
	public class TZStreamRec
	{
		internal MemoryStream Input;
		internal bool ZlibFormat;
		internal long Emitted;
	}
}
