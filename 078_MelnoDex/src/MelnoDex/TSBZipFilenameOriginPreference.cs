global using TExtractorFilenameOriginPreference = MelnoDex.TSBZipFilenameOriginPreference;

namespace MelnoDex
{
	/// <summary>
	/// Where the name of an entry stored without the UTF-8 flag comes from: the name field in the
	/// archive's charset, the Unicode path field (an error without a valid one), or that field
	/// when valid and else the name field. The entry's code names them after the extractor.
	/// </summary>
	public enum TSBZipFilenameOriginPreference
	{
		fopHeader = 0,
		fopExtension = 1,
		fopIntelligent = 2,
		fopRegular = fopHeader,
		fopUTF8Strict = fopExtension,
		fopUTF8Greedy = fopIntelligent
	}
}
