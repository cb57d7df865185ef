namespace SBZCommonUnit
{
	/// <summary>
	/// The deflate engine's per-stream state that SBZCompressUnit's strategy functions take. The
	/// tree's compression runs in SBZlib over System.IO.Compression (its state is the Engine of
	/// TZStreamRec), so no code reads its fields and it declares none.
	/// </summary>
	public struct internal_state_s
	{
	}
}
