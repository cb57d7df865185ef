/*
 * Holds OCSP settings: a requestor name the component creates and frees itself, a
 * certificate-inclusion flag, a signing certificate storage it only references, and a
 * certificate-needed event. The requestor name lives from construction until Dispose, while the
 * storage is never released here, so its owner must keep it alive.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SBOCSPCommon
{
	  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ToolboxItem(false)]
	public partial class TElOCSPClass : Component
	{
		protected bool FDisposed;
		
		protected bool FIncludeCertificates;

		protected SBX509Ext.TElGeneralName FRequestorName;

		protected SBCustomCertStorage.TElCustomCertStorage FSigningCertStorage;

		protected TSBOCSPCertificateNeededEvent FOnCertificateNeeded;

		protected void SetSigningCertStorage(SBCustomCertStorage.TElCustomCertStorage Value)
		{
			FSigningCertStorage = Value;
		}

		/// <summary>
		/// Cleanup runs once, guarded by FDisposed, and base.Dispose runs from the finally block
		/// even if freeing the requestor name throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						// FreeAndNil takes an object by ref, so the field goes through a temporary
						// and is written back with an as cast.
						object TempObj = FRequestorName;
						SBUtils.__Global.FreeAndNil(ref TempObj);
						FRequestorName = TempObj as SBX509Ext.TElGeneralName;

						GC.SuppressFinalize(this);
					}

					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElOCSPClass(System.ComponentModel.Component Owner) : base()
		{
			FRequestorName = new SBX509Ext.TElGeneralName();
		}

		public TElOCSPClass() : this(null)
		{
		}

		public SBX509Ext.TElGeneralName RequestorName { get {return FRequestorName;} }

		public bool IncludeCertificates { get {return FIncludeCertificates;} set {FIncludeCertificates = value;} }

		public SBCustomCertStorage.TElCustomCertStorage SigningCertStorage { get {return FSigningCertStorage;} set {SetSigningCertStorage(value);} }

		/// <summary>
		/// Handlers are merged into one multicast delegate, and removing a handler that was never
		/// added leaves it unchanged.
		/// </summary>
		public event TSBOCSPCertificateNeededEvent OnCertificateNeeded { add {FOnCertificateNeeded = (TSBOCSPCertificateNeededEvent) Delegate.Combine(FOnCertificateNeeded, value);} remove {FOnCertificateNeeded = (TSBOCSPCertificateNeededEvent) Delegate.Remove(FOnCertificateNeeded, value);} }
	}
}
