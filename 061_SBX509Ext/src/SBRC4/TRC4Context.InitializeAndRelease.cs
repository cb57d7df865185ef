namespace SBRC4
{
	/// <summary>
	/// Setting up and wiping a context, as the PDF security handler does around its use.
	/// </summary>
	public partial struct TRC4Context
	{
		/// <summary>An empty state, ready for SBRC4.__Global.Initialize with a key.</summary>
		public void Initialize()
		{
			S = new byte[256];
			I = 0;
			J = 0;
		}

		/// <summary>Wipes the permutation and the indices.</summary>
		public void Release()
		{
			if (S != null)
				System.Array.Clear(S, 0, S.Length);
			I = 0;
			J = 0;
		}
	}
}
