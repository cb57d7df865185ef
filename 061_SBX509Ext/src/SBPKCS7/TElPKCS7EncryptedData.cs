/*
 * Holds a version number and one TElPKCS7EncryptedContent that this object creates and owns.
 * Dispose frees that content once, and EncryptedContent has only a getter, so callers can change
 * the owned instance but never swap it for another.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security.Permissions;

using SBX509; using SBConstants;

namespace SBPKCS7
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7EncryptedData : IDisposable
	{
		internal int FVersion;
		internal TElPKCS7EncryptedContent FEncryptedContent;
		internal bool FDisposed;
		
		public TElPKCS7EncryptedData()
		{
			FEncryptedContent = new TElPKCS7EncryptedContent();
			FDisposed = false;
		}
		
		public virtual void Dispose()
		{
			// FDisposed makes repeated Dispose calls do nothing after the first one has freed the
			// content.
			if (!FDisposed)
			{
				// FreeAndNil takes a ref object, so the field goes through an object local and is
				// cast back afterwards.
				object tmp_EncryptedContent = FEncryptedContent;
				SBUtils.__Global.FreeAndNil(ref tmp_EncryptedContent);
				FEncryptedContent = tmp_EncryptedContent as TElPKCS7EncryptedContent;
				FDisposed = true;
			}
		}
		
		public int Version
		{
			get { return FVersion; }
			set { FVersion = value; }
		}
		
		// readonly !!!
		public TElPKCS7EncryptedContent EncryptedContent
		{
			get { return FEncryptedContent; }
		}
		
	}
}
