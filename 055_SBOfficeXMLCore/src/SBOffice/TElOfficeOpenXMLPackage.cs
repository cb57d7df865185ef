/*
 * Reads and edits the digital signatures of an Open Packaging Conventions package, such as an
 * Office Open XML file. Opening a package finds the signature origin part through its
 * package-level relationship and builds one handler per signature part that the origin part links
 * to. Handlers sit in FSignatureHandlers, and the ones this object frees are also kept in
 * FOwnSignatureHandlers. AddSignature and RemoveSignature keep the origin part, its relationships
 * and the signature parts in step with that list. Close frees the owned handlers and the package,
 * so it must run before another package is opened.
 */
using System;
using System.Collections;
using System.IO;

using SBUtils;
using SBT = SBTypes;

using SBOfficeCommon;
using SBOfficePackage;
using SBOfficeXMLCore;

namespace SBOffice
{

	[SBT.PopulateAsyncMethodsAttribute(true)]
	public class TElOfficeOpenXMLPackage : TSBDisposableBase
	{
		private const int SB_OFFICE_SECURITY_PACKAGE_CORRUPTED = 733230;
		private const int SB_OFFICE_SECURITY_SIGNATURE_ORIGIN_NOT_FOUND = 733231;
		private const int SB_OFFICE_DOCUMENT_ALREADY_CALCULATED = 733204;
		private const int SB_OFFICE_DOCUMENT_INVALID_ARGUMENT_VALUE = 733205;
		private const int SB_OFFICE_DOCUMENT_ALREADY_ATTACHED = 733206;
		private const int SB_OFFICE_DOCUMENT_DETACH_ALREADY_CALCULATED = 733207;
		private const int SB_OFFICE_SECURITY_SIGNATURE_INDEX_OUT_OF_BOUNDS = 733187;
		private const int SB_OFFICE_DOCUMENT_NOT_OPENED = 733195;
		private const int LICENSE_KEY_CHECK_KIND = 15;
		private const int OFFICE_SIGNATURE_PACKAGE_ID = 21;

		public event TSBOfficeCreateTemporaryStreamEvent OnCreateTemporaryStream
		{
            add {FOnCreateTemporaryStream = Delegate.Combine(FOnCreateTemporaryStream, value) as TSBOfficeCreateTemporaryStreamEvent;}
            remove { FOnCreateTemporaryStream = Delegate.Remove(FOnCreateTemporaryStream, value) as TSBOfficeCreateTemporaryStreamEvent;}
		}
		public event TSBOfficeCloseTemporaryStreamEvent OnCloseTemporaryStream
		{
			add { FOnCloseTemporaryStream = Delegate.Combine(FOnCloseTemporaryStream, value) as TSBOfficeCloseTemporaryStreamEvent; }
			remove { FOnCloseTemporaryStream = Delegate.Remove(FOnCloseTemporaryStream, value) as TSBOfficeCloseTemporaryStreamEvent; }

		}
		/// <summary>
		/// Set by Open and freed by Close, even when the caller passed in the package.
		/// </summary>
		protected SBOfficePackage.TElOfficePackage FPackage;
		/// <summary>
		/// The signature origin part, or null when the package has none yet; AddSignature creates
		/// it on first use.
		/// </summary>
		protected SBOfficePackage.TElOfficePackagePart FOriginPart;
		/// <summary>
		/// Every handler visible through the indexer, including ones added by the caller and not
		/// owned.
		/// </summary>
		protected ArrayList FSignatureHandlers = new ArrayList();
		/// <summary>
		/// The subset of handlers that Close and RemoveSignature free; a handler may appear here
		/// and in FSignatureHandlers at once.
		/// </summary>
		protected ArrayList FOwnSignatureHandlers = new ArrayList();
		protected SBOfficeCommon.TSBOfficeCloseTemporaryStreamEvent FOnCloseTemporaryStream;
		protected SBOfficeCommon.TSBOfficeCreateTemporaryStreamEvent FOnCreateTemporaryStream;
		protected SBOfficeCommon.TSBOfficeDocumentFormat FDocumentFormat = SBOfficeCommon.TSBOfficeDocumentFormat.OpenXML;
		protected bool FOpened = false;

		protected virtual void ExtractDocumentInfo()
		{
			ExtractSignatureInfo();
		}

		protected void ExtractSignatureInfo()
		{
			// If several origin relationships exist, the last valid one wins; a later one with a
			// wrong content type resets FOriginPart to null.
			for (int i = 0; i <= FPackage.Relationships.Count - 1; i++)
			{
				if (FPackage.Relationships[i].RelationshipType == 
				    "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin")
				{
					TElOfficeOpenXMLRelationship Relationship = FPackage.Relationships[i];

					// Origin relationships with an empty target are skipped rather than treated as
					// corruption.
					if (Relationship.Target == null || Relationship.Target.Length == 0)
					{
						continue;
					}

					// Only an internal target can name a part, so an external origin is rejected.
					if (Relationship.TargetMode != TargetModeEnum.tmInternal)
					{
						throw new SBOfficeCommon.EElOfficeSecurityError(SB_OFFICE_SECURITY_PACKAGE_CORRUPTED, 
							"Package signature corrupted");
					}

					FOriginPart = FPackage.GetPart(
						SBOfficeXMLCore.__Global.ResolveRelativePartURI("/", 
							SBOfficeXMLCore.__Global.ConvertPartIRIToURI(Relationship.Target)));
					if (FOriginPart == null)
					{
						throw new SBOfficeCommon.EElOfficeSecurityError(SB_OFFICE_SECURITY_SIGNATURE_ORIGIN_NOT_FOUND, 
							"Digital Signature Origin part not found");
					}

					// A part of another content type is not treated as the origin, and signature
					// loading is skipped when none qualifies.
					if (FOriginPart.ContentType != "application/vnd.openxmlformats-package.digital-signature-origin")
					{
						FOriginPart = null;
					}
				}
			}

			if (FOriginPart == null)
			{
				return;
			}

			for (int i = 0; i <= FOriginPart.Relationships.Count - 1; i++)
			{
				// Targets are resolved against the origin part's folder, so "sig1.xml" under
				// "/_xmlsignatures/origin.sigs" becomes "/_xmlsignatures/sig1.xml"; missing parts
				// are silently skipped.
				SBOfficePackage.TElOfficePackagePart part = 
					FPackage.GetPart(SBOfficeXMLCore.__Global.ResolveRelativePartURI(
						SBOfficeXMLCore.__Global.GetPartURIPath(FOriginPart.URI), 
						SBOfficeXMLCore.__Global.ConvertPartIRIToURI(FOriginPart.Relationships[i].Target)));
				if (part == null)
				{
					continue;
				}

				TElOfficeOpenXMLCustomSignatureHandler handler;
				// The handler class is picked by the relationship type; a null result means no
				// handler is registered for it.
				handler = __Global.GetOpenXMLSignatureHandler(
					SBOfficeXMLCore.__Global.ConvertPartIRIToURI(
						FOriginPart.Relationships[i].RelationshipType), FDocumentFormat);

				if (handler != null)
				{
					try
					{
						handler.LoadFromPart(part);
						handler.FOriginPart = FOriginPart;
					}
					catch (Exception E)
					{
						// Unless the default handler asks to rethrow, a part that fails to load is
						// kept as an invalid-signature handler that records the error text, so it
						// still shows up in the list.
						if (SBUtils.__Global.DefaultExceptionHandler(E))
						{
							throw;
						}
						object freedHandler = handler;
						SBUtils.__Global.FreeAndNil(ref freedHandler);
						handler = new TElOfficeOpenXMLInvalidSignatureHandler(null);
						handler.LoadFromPart(part);
						(handler as TElOfficeOpenXMLInvalidSignatureHandler).FErrorMessage = E.Message;
					}
				}
				else
				{
					handler = new TElOfficeOpenXMLUnsupportedSignatureHandler(null);
					handler.LoadFromPart(part);
				}

				// Handlers built here are always owned, so Close frees them.
				FSignatureHandlers.Add(handler);
				FOwnSignatureHandlers.Add(handler);
			}
		}

		protected void HandleCreateTemporaryStream(object Sender, ulong ExpectedSize, ref Stream Stream, 
			ref bool FreeOnClose)
		{
			if (FOnCreateTemporaryStream != null)
			{
				FOnCreateTemporaryStream(Sender, ExpectedSize, ref Stream, ref FreeOnClose);
			}
		}

		protected void HandleCloseTemporaryStream(object Sender, Stream Stream)
		{
			if (FOnCloseTemporaryStream != null)
			{
				FOnCloseTemporaryStream(Sender, Stream);
			}
		}

		/// <summary>
		/// Binds Handler to View, or only detaches when Handler is null. All checks run before the
		/// old handler is detached, so a thrown error leaves the view unchanged.
		/// </summary>
		protected internal void AttachSignatureHandlerToSignatureView(TElOfficeOpenXMLCustomSignatureHandler Handler, 
			TElOfficeOpenXMLSignatureView View)
		{
			// Re-attaching the current handler is a no-op, so it does not trip the "already
			// attached" check below.
			if (View.SignatureHandler == Handler)
			{
				return;
			}

			if (Handler != null)
			{
				if (Handler.IsCalculated)
				{
					throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_ALREADY_CALCULATED, 
						"Cannot attach (signature already calculated)");
				}

				// Only handlers in this package's list may be attached.
				if (FSignatureHandlers.IndexOf(Handler) < 0)
				{
					throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_INVALID_ARGUMENT_VALUE, 
						"The signature handler is not attached to a document");
				}

				if (Handler.FSignatureView != null)
				{
					throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_ALREADY_ATTACHED, 
						"Cannot attach (signature already attached)");
				}
			}

			if (View.SignatureHandler != null)
			{
				if (View.SignatureHandler.IsCalculated)
				{
					throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_DETACH_ALREADY_CALCULATED, 
						"Cannot detach (signature already calculated)");
				}

				View.SignatureHandler.DetachFromSignatureView(View);
				View.FSignatureHandler = null;
			}

			if (Handler == null)
			{
				return;
			}

			Handler.AttachToSignatureView(View);
			View.FSignatureHandler = Handler;
		}

		/// <summary>
		/// Returns false unless a derived class overrides it.
		/// </summary>
		protected virtual bool GetEncryptable()
		{
			return false;
		}

		/// <summary>
		/// Counts every handler in the list, so a newly added, not yet calculated handler or an
		/// invalid or unsupported one makes the package count as signed.
		/// </summary>
		protected bool GetIsSigned()
		{
			return SignatureHandlerCount > 0;
		}

		protected bool GetSignable()
		{
			return true;
		}

		protected int GetSignatureHandlerCount()
		{
			return FSignatureHandlers.Count;
		}

		protected TElOfficeOpenXMLCustomSignatureHandler GetSignatureHandler(int Index)
		{
			TElOfficeOpenXMLCustomSignatureHandler retval;
			// Valid indexes run from 0 to Count - 1; anything else raises a document error
			// carrying the index.
			if (Index < 0 || Index >= FSignatureHandlers.Count)
			{
				throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_SECURITY_SIGNATURE_INDEX_OUT_OF_BOUNDS, 
					"Index out of bounds ({0})", Index);
			}

			retval = FSignatureHandlers[Index] as TElOfficeOpenXMLCustomSignatureHandler;

			return retval;
		}

		protected TElOfficeOpenXMLCoreProperties GetCoreProperties()
		{
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_NOT_OPENED, 
					"Document is not opened");
			}

			return FPackage.CoreProperties;
		}

		protected SBOfficePackage.TElOfficePackagePart GetPackageRelatedPartByType(string RelType)
		{
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_NOT_OPENED, 
					"Document is not opened");
			}

			return FPackage.GetPackageRelatedPartByType(RelType);
		}

		protected SBOfficePackage.TElOfficePackagePart GetThumbnailPart()
		{
			return GetPackageRelatedPartByType(
					"http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail");
		}

		public override void Destroy()
		{
			// Closes first so owned handlers are freed while the lists still exist.
			if (FOpened)
			{
				Close();
			}

			object list = FSignatureHandlers;
			SBUtils.__Global.FreeAndNil(ref list);
			FSignatureHandlers = list as ArrayList;
			list = FOwnSignatureHandlers;
			SBUtils.__Global.FreeAndNil(ref list);
			FOwnSignatureHandlers = list as ArrayList;

			base.Destroy();
		}

		/// <summary>
		/// Takes ownership of APackage: Close later frees it.
		/// </summary>
		public void Open(SBOfficePackage.TElOfficePackage APackage)
		{
			Close();
			FPackage = APackage;
			FPackage.OnCreateTemporaryStream += HandleCreateTemporaryStream;
			FPackage.OnCloseTemporaryStream += HandleCloseTemporaryStream;
			FOpened = true;

			ExtractDocumentInfo();
		}

		public void Open(Stream Stream)
		{
			Open(Stream, false, false);
		}

		public void Open(Stream Stream, bool OwnStream)
		{
			Open (Stream, OwnStream, false);
		}

		public void Open(Stream Stream, bool OwnStream, bool ReadOnly)
		{
			Close();
			// The temporary-stream handlers are hooked before the ZIP is opened, so streams the
			// package asks for during opening reach this object's events.
			FPackage = new SBOfficePackage.TElOfficeZipPackage();
			FPackage.OnCreateTemporaryStream += HandleCreateTemporaryStream;
			FPackage.OnCloseTemporaryStream += HandleCloseTemporaryStream;
			(FPackage as TElOfficeZipPackage).Open(Stream, OwnStream, ReadOnly);
			FOpened = true;

			ExtractDocumentInfo();
		}


		public virtual void Close()
		{
			if (!FOpened)
			{
				return;
			}

			int i;
			int stop;

			// Handlers not owned are only dropped from the list; the caller still has to free
			// them.
			for (i = 0, stop = FOwnSignatureHandlers.Count - 1; i <= stop; i++)
			{
				(FOwnSignatureHandlers[i] as TElOfficeOpenXMLCustomSignatureHandler).Free();
				FOwnSignatureHandlers[i] = null;
			}

			FOwnSignatureHandlers.Clear();
			FSignatureHandlers.Clear();

			FOriginPart = null;

			object package = FPackage;
			SBUtils.__Global.FreeAndNil(ref package);
			FPackage = package as SBOfficePackage.TElOfficePackage;

			FOpened = false;
		}

		public void Flush()
		{
			if (FPackage == null)
			{
				throw new SBOfficeCommon.EElOfficeDocumentError(SB_OFFICE_DOCUMENT_NOT_OPENED,
					"Document is not opened");
			}

			FPackage.Flush();
		}

		public int AddSignature(TElOfficeOpenXMLCustomSignatureHandler Handler)
		{
			return AddSignature(Handler, false);
		}

		public int AddSignature(TElOfficeOpenXMLCustomSignatureHandler Handler, bool OwnHandler)
		{
			// Adding requires a passing license check and the signature package to be included;
			// otherwise a license error is raised before anything changes.
			SBUtils.__Global.CheckLicenseKey(LICENSE_KEY_CHECK_KIND);

		if (!SBUtils.__Global.SwSPackageIncluded(OFFICE_SIGNATURE_PACKAGE_ID)) throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				__Global.TickCounter();
			}

			// Picks the first free folder name. For example, if "/_xmlsignatures" or its
			// origin.sigs exists, Index becomes 1 and "/_xmlsignatures1" is tried next.
			if (FOriginPart == null)
			{
				int Index = 0;
				string PartURI = "/_xmlsignatures";

				while (FPackage.GetPart(PartURI) != null ||
				       FPackage.GetPart(PartURI + "/origin.sigs") != null)
				{
					Index++;
					PartURI = "/_xmlsignatures" + Index;
				}

				FOriginPart = FPackage.CreatePart(PartURI + "/origin.sigs",
					"application/vnd.openxmlformats-package.digital-signature-origin");

				// Links the new origin part from the package root through a relationship with a
				// freshly generated unique ID, so the next Open finds it.
				FPackage.Relationships.Add(
					SBOfficeXMLCore.__Global.GenerateUniqueIdForRelationship(FPackage.Relationships), 
					SBOfficeXMLCore.__Global.GetRelativePartURI(FOriginPart.URI, "/"), 
					"http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin");

				SBUtils.__Global.ReleaseString(ref PartURI);
			}

			// Reset clears any earlier state before the handler is bound to this package and
			// origin part.
			Handler.Reset();
			Handler.FPackage = Package;
			Handler.FOriginPart = FOriginPart;

			// The returned value is the handler's index, usable with the indexer and
			// RemoveSignature.
			int Result = FSignatureHandlers.Add(Handler);
			if (OwnHandler)
			{
				FOwnSignatureHandlers.Add(Handler);
			}

			return Result;
		}

		public void RemoveSignature(int Index)
		{
			SBUtils.__Global.CheckLicenseKey(LICENSE_KEY_CHECK_KIND);

		if (!SBUtils.__Global.SwSPackageIncluded(OFFICE_SIGNATURE_PACKAGE_ID)) throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (SBUtils.__Global.GetTimeLen() != 1)
			{
				__Global.TickCounter();
			}

			// The indexer validates Index and throws before any part is touched.
			TElOfficeOpenXMLCustomSignatureHandler Handler = this[Index];

			if (Handler.SignaturePart != null)
			{
				if (FOriginPart != null)
				{
					// Walks backwards so deleting a relationship does not shift entries still to
					// be visited.
					for (int i = FOriginPart.Relationships.Count - 1; i >= 0; i--)
					{
						// A target may be stored as the absolute part URI or relative to the
						// origin folder, so both forms are matched.
						if ((FOriginPart.Relationships[i].TargetMode == TargetModeEnum.tmInternal) &&
							(FOriginPart.Relationships[i].RelationshipType == "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/signature") &&
						    (FOriginPart.Relationships[i].Target == Handler.SignaturePart.URI || 
						     FOriginPart.Relationships[i].Target == 
						     SBOfficeXMLCore.__Global.GetRelativePartURI(
						     	Handler.SignaturePart.URI, 
						     	SBOfficeXMLCore.__Global.GetPartURIPath(FOriginPart.URI))))
						{
							FOriginPart.Relationships.Delete(i);
						}
					}
				}

				// The part and its relationships are removed only for a handler that has a
				// signature part; otherwise only the list entry goes.
				FPackage.DeletePart(Handler.SignaturePart.URI);
				Handler.Reset();
			}
			
			FSignatureHandlers.RemoveAt(Index);

			// Only an owned handler is freed; a caller-supplied one survives removal.
			int i2 = FOwnSignatureHandlers.IndexOf(Handler);
			if (i2 >= 0)
			{
				FOwnSignatureHandlers.RemoveAt(i2);
				object freedHandler = Handler;
				SBUtils.__Global.FreeAndNil(ref freedHandler);
				Handler = freedHandler as TElOfficeOpenXMLCustomSignatureHandler;
			}
		}

		public void CompleteAsyncSign(TElOfficeOpenXMLCustomSignatureHandler Handler, SBDC.TElDCAsyncState State)
		{
        	// Passes the async state straight to the handler; the package itself keeps no async
        	// state.
        	Handler.CompleteAsyncSign(State);
        }

		public int SignatureHandlerCount
		{
			get { return GetSignatureHandlerCount(); }
		}

		/// <summary>
		/// Exposes the indexer under the name SignatureHandlers to languages that use named
		/// indexers.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("SignatureHandlers")]
		public TElOfficeOpenXMLCustomSignatureHandler this[int Index]
		{
			get { return GetSignatureHandler(Index); }
		}

		public bool Encryptable
		{
			get { return GetEncryptable(); }
		}

		public bool Signable
		{
			get { return GetSignable(); }
		}

		public bool IsSigned
		{
			get { return GetIsSigned(); }
		}

		public SBOfficePackage.TElOfficePackage Package
		{
			get { return FPackage; }
		}

		/// <summary>
		/// Throws a "not opened" error when no package is loaded; ThumbnailPart does the same.
		/// </summary>
		public TElOfficeOpenXMLCoreProperties CoreProperties
		{
			get { return GetCoreProperties(); }
		}
		
		public SBOfficePackage.TElOfficePackagePart ThumbnailPart
		{
			get { return GetThumbnailPart(); }
		}
	}
}
