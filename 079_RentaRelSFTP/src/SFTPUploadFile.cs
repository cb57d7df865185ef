/*
 * Uploads one local file to the server. SourceFile, DestinationFile and UploadMode are cached on
 * first read and cleared by OnBeforeExecute, so each run reads them again. OnExecute fills in a
 * missing destination name and reports progress for the file.
 */
using System;
using System.IO;
using SBTypes;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.SFTP
{
	/// <summary>
	/// A custom action that is used to upload a file to a SFTP server.
	/// </summary>
	public class SFTPUploadFile : FBSFTPBase
	{
		private string _sourceFile;
		private string _destinationFile;
		private TSBFileTransferMode? _uploadMode;

		#region Get properties

		private string SourceFile
		{
			get { return _sourceFile ?? (_sourceFile = ExpandProperty("SourceFile")); }
		}

		private string DestinationFile
		{
			get { return _destinationFile ?? (_destinationFile = ExpandProperty("DestinationFile")); }
			set { _destinationFile = value; }
		}

		private TSBFileTransferMode UploadMode
		{
			get
			{
				if (!_uploadMode.HasValue)
				{
					// The stored value is unboxed as int before the cast, so the property must
					// hold an int.
					_uploadMode = (TSBFileTransferMode)(int)GetProperty("UploadMode");
				}
				return _uploadMode.Value;
			}
		}
		#endregion

		#region Overrides of FBSFTPBase

		protected override void OnBeforeExecute()
		{
			_sourceFile = null;
			_destinationFile = null;
			_uploadMode = null;
		}

		protected override bool OnExecute(FBSFTPObject connectionObject)
		{
			//if the destination file is empty or it is just a folder use the source filename
			if (string.IsNullOrEmpty(DestinationFile) || DestinationFile.EndsWith("\\"))
			{
				// The setter writes through the cache, so the appended name holds for later reads.
				// An empty destination with source C:\in\a.txt becomes a.txt, and out\ becomes
				// out\a.txt; only a trailing backslash counts as a folder.
				DestinationFile += Path.GetFileName(SourceFile);
			}
			connectionObject.AsciiMode = AsciiMode;
			SendMessage("Uploading " + SourceFile, MessageType.msgVerbose);
			try
			{
				connectionObject.UploadFile(SourceFile, DestinationFile, UploadMode);
			}
			catch (FBSFTPOperationException e)
			{
				SendMessage(e.Message, MessageType.msgError);
				return false;
			}
			SendCompleteMessage("Uploaded [" + SourceFile + "] to [" + DestinationFile + "]");
			return true;
		}

		public override void Validate()
		{
			if (string.IsNullOrEmpty(GetString("SourceFile")))
			{
				SendValidationError("SourceFile", "The path to the file to upload has not been provided.");
			}
		}

		protected override void OnProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			base.OnProgressChanged(sender, e);
			if(e.Cancel || e.Total <= 0)
			{
				return;
			}

			// Current is scaled before dividing; for example, 512 of 2048 gives 51200 / 2048 = 25.
			// Totals of zero or less are filtered out above, so the division never divides by
			// zero.
			var progressValue = e.Current == 0 ? 0 : (int)((e.Current*100)/e.Total);
			Context.SendProgressMessage("Uploading " + SourceFile, progressValue);
		}
		#endregion
	}
}
