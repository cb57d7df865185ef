// Stand-in host for the plug-in API: a project's file set, the files under a folder that match a mask.
using System.IO;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.CustomActionApi.Host
{
	public class FileSet : IFileSet
	{
		private readonly string[] _files;

		public FileSet(string baseDirectory, string mask)
		{
			ExpandedBaseDirectory = Path.GetFullPath(baseDirectory);
			_files = Directory.GetFiles(ExpandedBaseDirectory, mask, SearchOption.AllDirectories);
		}

		public int Count => _files.Length;

		public string ExpandedBaseDirectory { get; }

		public string get_FileName(int index) => _files[index];
	}
}
