/*
 * Removes the remote files that match a mask under a remote directory, with optional recursion, as
 * one custom action. Settings are read lazily through cached properties that OnBeforeExecute
 * clears, so every run reads them again. OnFileOperation records each file the connection reports,
 * and OnProgressChanged uses that name to label progress.
 */
namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to remove a a file or a list of files from a SFTP server.
	/// </summary>
	public class SFTPRemoveFiles : FBSFTPBase
	{
		private string _currentFileBeingTransferred;
		private string _remotePath;
		private string _remoteMask;
		private bool? _caseSensitive;
		private bool? _recursive;

		#region Get Properties

		private string RemotePath
		{
			get { return _remotePath ?? (_remotePath = FBSFTPUtils.IncludeTrailingSlash(ExpandProperty("RemotePath"))); }
		}

		private string RemoteMask
		{
			get { return _remoteMask ?? (_remoteMask = ExpandProperty("RemoteMask")); }
		}

		/// <summary>
		/// The stored property is cast straight to bool, and the nullable field tells a value that
		/// has not been read apart from a cached false.
		/// </summary>
		private bool CaseSensitive
		{
			get
			{
				if (!_caseSensitive.HasValue)
				{
					_caseSensitive = (bool)GetProperty("CaseSensitive");
				}
				return _caseSensitive.Value;
			}
		}

		private bool Recursive
		{
			get
			{
				if (!_recursive.HasValue)
				{
					_recursive = (bool)GetProperty("Recursive");
				}
				return _recursive.Value;
			}
		}
		#endregion
		
		#region Overrides of FBSFTPBase

		protected override void OnBeforeExecute()
		{
			_remotePath = null;
			_remoteMask = null;
			_caseSensitive = null;
			_recursive = null;
		}

		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			StartMessageGroup("Removing files: " + RemotePath + RemoteMask);
			try
			{
				connectionObject.RemoveFiles(RemoteMask, RemotePath, CaseSensitive, Recursive);
			}
			catch (FBSFTPOperationException e)
			{
				// Only FBSFTPOperationException becomes a failed result, and the finally block
				// still closes the message group before the method returns.
				SendMessage(e.Message, RentaRel.CustomActionApi.MessageType.msgError);
				return false;
			}
			finally
			{
				EndMessageGroup();
			}
			SendCompleteMessage("Files removed: " + RemotePath + RemoteMask);
			return true;
		}

		public override void Validate()
		{
			if (string.IsNullOrEmpty(GetString("RemotePath")))
			{
				SendValidationError("RemotePath", "The path to the remote directory has not been provided.");
			}
			if (string.IsNullOrEmpty(GetString("RemoteMask")))
			{
				SendValidationError("RemoteMask", "No file mask has been provided.");
			}
		}

		protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(sender, e);
			if (e.Cancel)
			{
				return;
			}
			if(e.Total <= 0 || string.IsNullOrEmpty(_currentFileBeingTransferred))
			{
				return;
			}
			// Multiplying before dividing keeps whole percentages in long arithmetic; for example,
			// 300 of 1200 gives 30000 / 1200 = 25.
			int progressValue = e.Current == 0 ? 0 : (int)((e.Current * 100) / e.Total);
			Context.SendProgressMessage("Removing " + _currentFileBeingTransferred, progressValue);
		}

		protected override void OnFileOperation(object sender, FileOperationEventArgs e)
		{
			base.OnFileOperation(sender, e);
			// Skipped or cancelled files leave the last recorded name in place.
			if(e.Cancel || e.Skip)
			{
				return;	
			}
			Context.SendProgressMessage("Removing " + e.RemotePath, 0);
			SendMessage("Removing file: " + e.RemotePath, RentaRel.CustomActionApi.MessageType.msgVerbose);
			_currentFileBeingTransferred = e.RemotePath;
		}
		#endregion
	}
}
