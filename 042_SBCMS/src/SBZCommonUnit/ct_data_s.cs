namespace SBZCommonUnit
{
	/// <summary>
	/// One node of a Huffman tree of the deflate engine's block state. The tree's compression runs
	/// in SBZlib over System.IO.Compression, so no code reads its fields and it declares none.
	/// </summary>
	public struct ct_data_s
	{
	}
}
