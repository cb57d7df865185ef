namespace SBStrUtils
{
	public static partial class __Global
	{
		/// <summary>Drops the first component of an archive path: "a/b/c" gives "b/c", "c" gives "".</summary>
		public static string PathCutFirstComponent(string Path)
		{
			string P = (Path ?? "").TrimStart('/', '\\');
			int I = P.IndexOfAny(new char[] { '/', '\\' });
			return I < 0 ? "" : P.Substring(I + 1);
		}

		/// <summary>Turns backslashes into the forward slashes archive names use.</summary>
		public static string PathReverseSlashes(string Path)
		{
			return (Path ?? "").Replace('\\', '/');
		}
	}
}
