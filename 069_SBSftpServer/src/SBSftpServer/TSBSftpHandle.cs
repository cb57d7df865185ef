/*
 * Holds the state of one handle: whether it is allocated, a name, a file info object it creates in
 * its constructor and frees in Destroy, end-of-file and directory flags, and an untyped data slot.
 * Each property reads or writes its backing field with no checks.
 */
using System;
using SBUtils;
using System.IO;
namespace SBSftpServer
{
	public class TSBSftpHandle : SBUtils.TSBDisposableBase
	{
		protected internal bool FAllocated;
		
		protected internal string FName;
		
		protected internal SBSftpCommon.TElSftpFileInfo FInfo;
		
		protected internal bool FInfoUsed;
		
		protected internal bool FEof;
		
		protected internal System.Object FData;
		
		protected internal bool FDirectory;
		
		public TSBSftpHandle() : base()
		{
			FAllocated = false;
			FInfoUsed = false;
			// Starts with its own empty file info, while FName and FData stay null until set.
			FInfo = new SBSftpCommon.TElSftpFileInfo();
			FEof = false;
			FDirectory = false;
		}
		
		public override void  Destroy()
		{
			// FreeAndNil takes an object by reference, so FInfo goes through a temporary and is
			// cast back afterwards.
			System.Object tempObject = FInfo;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FInfo = (SBSftpCommon.TElSftpFileInfo) tempObject;
			base.Destroy();
		}
		
		public bool Allocated
		{
			get
			{
				return FAllocated;
			}
			
			set
			{
				FAllocated = value;
			}
			
		}
		public string Name
		{
			get
			{
				return FName;
			}
			
			set
			{
				FName = value;
			}
			
		}
		public SBSftpCommon.TElSftpFileInfo Info
		{
			get
			{
				return FInfo;
			}
			
			set
			{
				// Replaces the reference without freeing the previous object; Destroy frees
				// whichever object is held at that time.
				FInfo = value;
			}
			
		}
		public bool InfoUsed
		{
			get
			{
				return FInfoUsed;
			}
			
			set
			{
				FInfoUsed = value;
			}
			
		}
		public bool Eof
		{
			get
			{
				return FEof;
			}
			
			set
			{
				FEof = value;
			}
			
		}
		public System.Object Data
		{
			get
			{
				return FData;
			}
			
			set
			{
				FData = value;
			}
			
		}
		public bool Directory
		{
			get
			{
				return FDirectory;
			}
			
			set
			{
				FDirectory = value;
			}
			
		}
	}
}
