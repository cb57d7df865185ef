using System;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
	/// <summary>
	/// A collection of useful utility methods.
	/// </summary>
	public static class FBSFTPUtils
	{
		/// <summary>
		/// If the given path doesn't end with a trailing slash then one is appended. If the path appears to be a windows
		/// path (it contains a backslash) then a backslash is appended. Otherwise, it is assumed to be a unix-style
		/// path and a forward slash is appended.
		/// </summary>
		/// <param name="path">The path to make sure has a trailing slash.</param>
		/// <returns>The path with a trailing slash.</returns>
		internal static string IncludeTrailingSlash(string path)
		{
			// Backslash paths take a backslash and forward-slash paths take a forward slash; a
			// path with neither takes a forward slash.
			if (path.Contains("\\"))
			{
				if (!path.EndsWith("\\"))
				{
					return path + "\\";
				}
			}
			else if (path.Contains("/"))
			{
				if (!path.EndsWith("/"))
				{
					return path + "/";
				}
			}
			else
			{
				// A bare name such as "data" becomes "data/".
				return path + "/";
			}
			// A path already ending in its separator comes back unchanged.
			return path;
		}
		
		public delegate void TryCodeBlock();
	}
}
