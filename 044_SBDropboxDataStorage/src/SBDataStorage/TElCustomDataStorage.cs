using System;
using System.ComponentModel;
using System.IO;
using SBUtils;
using SBTypes;
using SBDataStorageUtils;
using static SBUtils.__Global;

namespace SBDataStorage
{

	[ToolboxItem(false)]
	[PopulateAsyncMethods(true)]
	public class TElCustomDataStorage : TSBComponentBase
	{

		protected internal bool FPassthroughMode;

		/// <summary>
		/// Url with its scheme and host replaced by ServiceURL when that is set (a local stand-in of the
		/// service); else Url as given. The cloud stores' ServiceURL settings point their requests so.
		/// </summary>
		protected internal static string RedirectToServiceURL(string ServiceURL, string Url)
		{
			if (SBStrUtils.__Global.StringIsEmpty(ServiceURL))
				return Url;
			int p = Url.IndexOf('/', Url.IndexOf("//") + 2);
			return ServiceURL.TrimEnd('/') + (p < 0 ? "" : Url.Substring(p));
		}

		protected internal bool FOverwrite;

		protected internal TElCustomDataStorageSecurityHandler FSecurityHandler;

		protected internal bool FEmbeddedMetadataMode;

		protected internal TSBProtectedObjectReadStrategy FObjectInfoReadStrategy;

		protected internal TSBDataStorageOperationStartEvent FOnOperationStart;

		protected internal TSBDataStorageOperationFinishEvent FOnOperationFinish;

		protected internal TSBDataStorageProgressEvent FOnProgress;

		protected internal TSBFDSSecurityHandlerCreatedEvent FOnSecurityHandlerCreated;

		protected internal TSBFDSSecurityHandlerNeededEvent FOnSecurityHandlerNeeded;

		protected internal TSBDataStorageCreateTemporaryStreamEvent FOnCreateTemporaryStream;

		/// <summary>
		/// The base storage reports no optional features; storages that support any must override
		/// this.
		/// </summary>
		protected internal virtual bool DSIsFeatureSupported(TSBDSDataStorageFeature Feat)
		{
			return false;
		}

		/// <summary>
		/// The raw methods move bytes to and from the storage with no protection logic; the base
		/// versions fail until a storage overrides them.
		/// </summary>
		protected internal virtual void DSRawWriteBlock(Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		protected internal virtual void DSRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		protected internal virtual void DSRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		protected internal virtual void DSRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		protected internal virtual TElCustomDataStorageObject DSRawCopyObject(TElCustomDataStorageObject Obj, object Data, byte[] SecMetadata, bool PreserveMetadata, TSBDataStorageProgressFunc ProgressFunc)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		protected internal virtual bool DSGetSecMetadata(TElCustomDataStorageObject Obj, object Data, ref byte[] SecMetadata)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");

		}


		protected internal virtual void DSSetSecMetadata(byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		/// <summary>
		/// Reads only the object's protection header through a protected-object reader. The reader
		/// pulls its bytes through HandleProtObjReaderReadBlock, which reads raw blocks from this
		/// storage. Any error goes to DefaultExceptionHandler, which either rethrows it or lets the
		/// method return false.
		/// </summary>
		protected internal virtual bool DSGetEmbSecMetadata(TElCustomDataStorageObject Obj, object Data, ref byte[] SecMetadata)
		{
			if (!FEmbeddedMetadataMode)
			{
				throw new EElDataStorageError("Operation is unsupported in external metadata mode");
			}


			try
			{
				TElProtectedObjectReader Rdr = null;
				TElDSReadObjectProps PropsObj = new TElDSReadObjectProps(null, Obj, Data, null);
				try
				{
					Rdr = new TElProtectedObjectReader();
					Rdr.Tag = PropsObj;
					Rdr.OnReadBlock += HandleProtObjReaderReadBlock;
					Rdr.ReadObjectInfo(FObjectInfoReadStrategy);
					if (Obj != null)
					{
						// Only these four metadata locations count as secured; any other location
						// leaves FSecured false.
						Obj.FSecured = Rdr.MetadataLocation == TSBProtectedObjectMetadataLocation.omlExternal
							|| Rdr.MetadataLocation == TSBProtectedObjectMetadataLocation.omlExternalObject
							|| Rdr.MetadataLocation == TSBProtectedObjectMetadataLocation.omlBeginning
							|| Rdr.MetadataLocation == TSBProtectedObjectMetadataLocation.omlEnd;
						Obj.FRawSize = Rdr.ObjectSize;
					}

					// Copied because the reader that owns Metadata is freed in the finally below.
					SecMetadata = CloneArray(Rdr.Metadata);
					return true;
				}
				finally
				{
					object Tmp = Rdr;
					FreeAndNil(ref Tmp);
					Tmp = PropsObj;
					FreeAndNil(ref Tmp);
				}
			}
			catch (Exception E)
			{
				if (DefaultExceptionHandler(E))
					throw;
				return false;
			}
		}


		protected internal virtual void DSSecurityHandlerCreated(TElCustomDataStorageSecurityHandler Handler, TElCustomDataStorageObject Obj, object Data)
		{
			if (FOnSecurityHandlerCreated != null)
			{
				FOnSecurityHandlerCreated(this, Obj, Data, Handler);
			}
		}


		/// <summary>
		/// Handler is reset to null before the event so a stale reference is never returned when
		/// the event leaves it unset.
		/// </summary>
		protected internal virtual void DSSecurityHandlerNeeded(TElCustomDataStorageObject Obj, object Data, ref TElCustomDataStorageSecurityHandler Handler)
		{
			if (FOnSecurityHandlerNeeded != null)
			{
				Handler = null;
				FOnSecurityHandlerNeeded(this, Obj, Data, ref Handler);
			}
			else
			{
				Handler = null;
			}
		}


		protected internal virtual TElCustomDataStorageObject DSAcquireObject(object Data)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		/// <summary>
		/// In the base class, releasing and deleting both only free the in-memory instance. Obj is
		/// written back from Tmp so the caller's reference ends up cleared too.
		/// </summary>
		protected internal virtual void DSReleaseObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			object Tmp = Obj;
			FreeAndNil(ref Tmp);
			Obj = (TElCustomDataStorageObject)Tmp;
		}


		protected internal virtual void DSDeleteObject(ref TElCustomDataStorageObject Obj, object Data)
		{
			object Tmp = Obj;
			FreeAndNil(ref Tmp);
			Obj = (TElCustomDataStorageObject)Tmp;
		}


		protected internal virtual void DSList(object Data, TElDataStorageObjectList ObjList)
		{
			// abstract method
			throw new EElDataStorageError("Unsupported operation");
		}


		/// <summary>
		/// Per-block access needs the metadata to live outside the object, so it is refused in
		/// embedded mode unless passthrough is on.
		/// </summary>
		protected internal void DSSafeRawWriteBlock(Stream Stream, long Count, long Offset, byte[] SecMetadata, bool OverwriteMetadata, ref long Written, TElCustomDataStorageObject Obj, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			if (FEmbeddedMetadataMode && !FPassthroughMode)
			{
				throw new EElDataStorageError("Per block access is not supported in this mode");
			}


			DSRawWriteBlock(Stream, Count, Offset, SecMetadata, OverwriteMetadata, ref Written, Obj, Data, ProgressFunc);
		}


		/// <summary>
		/// In embedded mode the metadata travels inside the object, so the source is wrapped in an
		/// upload stream that writes it as an encoded plaintext header. The raw write then gets
		/// Count 0 and empty metadata because both are already carried by the wrapper stream.
		/// </summary>
		protected internal void DSSafeRawWriteObject(Stream Stream, long Count, byte[] SecMetadata, TElCustomDataStorageObject Obj, TElCustomDataStorageSecurityHandler Handler, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			if (FEmbeddedMetadataMode && !FPassthroughMode)
			{
				// Room for the handler's largest possible trailer is reserved up front; with no
				// handler none is reserved.
				TElProtectedObjectUploadStream PrStream = PrepareProtObjWriteStream(Stream, SecMetadata, Handler != null ? Handler.GetMaxTrailerSize() : 0);
				try
				{
					// The trailer-needed event reads the handler back from Tag, so Tag must hold
					// the handler (or null, giving an empty trailer) before the raw write starts.
					PrStream.Tag = Handler;
					DSRawWriteObject(PrStream, 0, EmptyArray(), Obj, Data, ProgressFunc);
				}
				finally
				{
					object Tmp = PrStream;
					FreeAndNil(ref Tmp);
				}
			}
			else
			{
				DSRawWriteObject(Stream, Count, SecMetadata, Obj, Data, ProgressFunc);
			}
		}


		protected internal void DSSafeRawReadBlock(long Offset, long Size, Stream Stream, ref long Read, TElCustomDataStorageObject Obj, TElCustomDataStorageSecurityHandler Handler, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{
			if (FEmbeddedMetadataMode && !FPassthroughMode)
			{
				throw new EElDataStorageError("Per block access is not supported in this mode");
			}


			DSRawReadBlock(Offset, Size, Stream, ref Read, Obj, Data, ProgressFunc);
		}


		protected internal void DSSafeRawReadObject(Stream Stream, TElCustomDataStorageObject Obj, TElCustomDataStorageSecurityHandler Handler, object Data, TSBDataStorageProgressFunc ProgressFunc)
		{

			// In embedded mode the protection details are only discovered while the object is
			// streamed. The download stream's events mark the object as secured, pick a handler
			// when metadata arrives, and supply either the handler's processing stream or the
			// caller's stream as output.
			if (FEmbeddedMetadataMode && !FPassthroughMode)
			{
				TElProtectedObjectDownloadStream PrStream = new TElProtectedObjectDownloadStream(null, false);
				try
				{
					PrStream.OnHeaderProcessed += HandleUnprotObjStreamHeaderProcessed;
					PrStream.OnObjectReadBegin += HandleUnprotObjStreamReadBegin;
					PrStream.OnObjectReadEnd += HandleUnprotObjStreamReadEnd;
					PrStream.OnObjectRead += HandleUnprotObjStreamRead;
					PrStream.OnMetadataReceived += HandleUnprotObjStreamMDReceived;
					PrStream.OnTrailerReceived += HandleUnprotObjStreamTrailerReceived;
					PrStream.OnOutputStreamNeeded += HandleUnprotObjStreamOutputStreamNeeded;
					TElDSReadObjectProps LocalProps = new TElDSReadObjectProps(Stream, Obj, Data, Handler);
					PrStream.Tag = LocalProps;
					try
					{
						DSRawReadObject(PrStream, Obj, Data, ProgressFunc);
						// Flushed after the raw read returns so any data still buffered in the
						// download stream reaches the output before the processing stream is
						// released below.
						PrStream.FlushCachedData();
					}
					finally
					{
						// The handler may have been set during the read by the metadata event. Its
						// processing stream is handed back whether it was recorded on the download
						// stream itself or only on its reader.
						if (LocalProps.Handler != null)
						{
							if (PrStream.DestStream != null)
								LocalProps.Handler.ReleaseProcessingStream(PrStream.DestStream);
							else if ((PrStream.Reader != null) && (PrStream.Reader.DestStream != null))
								LocalProps.Handler.ReleaseProcessingStream(PrStream.Reader.DestStream);
						}

						object TmpProps = LocalProps;
						FreeAndNil(ref TmpProps);
					}
				}

				finally
				{
					object TmpStream = PrStream;
					FreeAndNil(ref TmpStream);
				}
			}

			else
			{
				DSRawReadObject(Stream, Obj, Data, ProgressFunc);
			}
		}


		/// <summary>
		/// Rules for writing a block outside passthrough mode. A false result from DSGetSecMetadata
		/// is treated elsewhere as a missing object, so NeedStore true means the object already
		/// exists. An existing object with no metadata is plaintext and cannot take an encrypted
		/// block. An existing protected object needs a handler able to decrypt before its block can
		/// be rewritten. A new object is written through the handler if one is given, otherwise
		/// raw.
		/// </summary>
		protected internal void DSWriteBlock(Stream Stream, long Count, long Offset, ref long Written, TElCustomDataStorageObject Obj, object Data, TElCustomDataStorageSecurityHandler Handler)
		{
			byte[] SecMetadata = null;
			if (FEmbeddedMetadataMode && !FPassthroughMode)
			{
				throw new EElDataStorageError("Per block access is not supported in this mode");
			}
			
			if (FPassthroughMode)
			{
				// Passthrough writes the bytes as given, with no metadata, and asks for the
				// metadata to be overwritten.
				DSRawWriteBlock(Stream, Count, Offset, EmptyArray(), true, ref Written, Obj, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			}
			else
			{
				bool NeedStore = DSGetSecMetadata(Obj, Data, ref SecMetadata);
				try
				{
					if ((SecMetadata == null ? 0 : SecMetadata.Length) == 0)
					{
						if (Handler == null)
						{
							DSSafeRawWriteBlock(Stream, Count, Offset, EmptyArray(), true, ref Written, Obj, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
						}
						else if (!NeedStore)
						{
							Handler.WriteBlock(this, Stream, Count, Offset, ref Written, Obj, Data);
						}
						
						else
						{
							throw new EElDataStorageError("Object is stored in unencrypted form");
						}
					}
					else
					{
						// Handler lookup order, used the same way in every read, write and copy
						// path: the caller's handler, then one supplied through
						// OnSecurityHandlerNeeded, then one built by the factory from the object's
						// metadata, which also raises OnSecurityHandlerCreated.
						if (Handler == null)
						{
							Handler = RequestExistingSecurityHandler(Obj, Data);
						}
						


						if (Handler == null)
						{
							Handler = CreateSecurityHandler(SecMetadata, Obj, Data);
						}
						


						if (Handler == null)
						{
							throw new EElDataStorageError("Failed to create security handler of the needed type");
						}
						


						if (NeedStore && !Handler.CanDecrypt())
						{
							throw new EElDataStorageError("Encryption key is not available");
						}
						


						Handler.WriteBlock(this, Stream, Count, Offset, ref Written, Obj, Data);
					}
				}
				finally
				{
					ReleaseArray(ref SecMetadata);
				}
			}
		}


		/// <summary>
		/// Without a handler, or in passthrough mode, the data is stored as given with no metadata,
		/// so the object is unprotected.
		/// </summary>
		protected internal void DSWriteObject(Stream Stream, long Count, TElCustomDataStorageObject Obj, object Data, TElCustomDataStorageSecurityHandler Handler)
		{
			if (GetTimeLen() != 1)
			{
				__Global.TickCounter();
			}
			
			if ((Handler == null) || FPassthroughMode)
			{
				DSRawWriteObject(Stream, Count, EmptyArray(), Obj, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			}
			else
			{
				Handler.WriteObject(this, Stream, Count, Obj, Data);
			}
		}


		/// <summary>
		/// Passthrough returns stored bytes undecrypted. A handler that can already decrypt skips
		/// the metadata lookup entirely. Otherwise the metadata decides: empty means a raw read,
		/// non-empty means a handler must be found or the call fails. A resolved handler is
		/// returned through Handler so the caller can cache it.
		/// </summary>
		protected internal void DSReadBlock(long Offset, long Size, Stream Dest, ref long Read, TElCustomDataStorageObject Obj, object Data, ref TElCustomDataStorageSecurityHandler Handler)
		{
			byte[] SecMetadata = null;
			if (FEmbeddedMetadataMode && !FPassthroughMode)
			{
				throw new EElDataStorageError("Per block access is not supported in this mode");
			}


			if (FPassthroughMode)
			{
				DSRawReadBlock(Offset, Size, Dest, ref Read, Obj, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			}
			else if ((Handler != null) && Handler.CanDecrypt())
			{
				Handler.ReadBlock(this, Offset, Size, Dest, ref Read, Obj, Data);
			}
			else
			{
				if (!DSGetSecMetadata(Obj, Data, ref SecMetadata))
				{
					throw new EElDataStorageError("Object does not exist");
				}
				
				try
				{
					if ((SecMetadata == null ? 0 : SecMetadata.Length) == 0)
					{
						DSSafeRawReadBlock(Offset, Size, Dest, ref Read, Obj, null, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
					}
					else
					{
						if (Handler == null)
						{
							Handler = RequestExistingSecurityHandler(Obj, Data);
						}
						if (Handler == null)
						{
							Handler = CreateSecurityHandler(SecMetadata, Obj, Data);
						}
						if (Handler == null)
						{
							throw new EElDataStorageError("Failed to create security handler of the needed type");
						}
						Handler.ReadBlock(this, Offset, Size, Dest, ref Read, Obj, Data);
					}
				}
				finally
				{
					ReleaseArray(ref SecMetadata);
				}
			}
		}


		protected internal void DSReadObject(Stream Dest, TElCustomDataStorageObject Obj, object Data, ref TElCustomDataStorageSecurityHandler Handler)
		{
			byte[] SecMetadata = null;

			if (GetTimeLen() != 1)
			{
				__Global.TickCounter();
			}
			if (FPassthroughMode)
			{
				DSRawReadObject(Dest, Obj, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			}
			else if ((Handler != null) && Handler.CanDecrypt())
			{
				Handler.ReadObject(this, Dest, Obj, Data);
			}
			else if (!(FEmbeddedMetadataMode))
			{
				if (!DSGetSecMetadata(Obj, Data, ref SecMetadata))
				{
					throw new EElDataStorageError("Object does not exist");
				}
				
				try
				{
					if ((SecMetadata == null ? 0 : SecMetadata.Length) == 0)
					{
						DSSafeRawReadObject(Dest, Obj, null, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
					}
					else
					{
						if (Handler == null)
						{
							Handler = RequestExistingSecurityHandler(Obj, Data);
						}
						if (Handler == null)
						{
							Handler = CreateSecurityHandler(SecMetadata, Obj, Data);
						}
						if (Handler == null)
						{
							throw new EElDataStorageError("Failed to create security handler of the needed type");
						}
						Handler.ReadObject(this, Dest, Obj, Data);
					}
				}
				finally
				{
					ReleaseArray(ref SecMetadata);
				}
			}
			else
			{
				DSSafeRawReadObject(Dest, Obj, null, Data, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			}
		}


		/// <summary>
		/// Data is not forwarded to OnProgress; a Cancel set by the handler is passed back to the
		/// caller of the progress function.
		/// </summary>
		protected internal void DSDefaultProgressFunc(TSBDataStorageOperation Operation, long Total, long Current, object Data, ref bool Cancel)
		{
			if (FOnProgress != null)
			{
				FOnProgress(this, Operation, Total, Current, ref Cancel);
			}
		}


		/// <summary>
		/// Copy rules outside passthrough and embedded modes. An unprotected source may only be
		/// copied with no NewHandler. A protected source must have a NewHandler that the source
		/// handler accepts. The destination reuses the source's data key and auth settings, so the
		/// data is not re-encrypted under a new key.
		/// </summary>
		protected internal TElCustomDataStorageObject DSCopyObject(TElCustomDataStorageObject Obj, object Data, ref TElCustomDataStorageSecurityHandler Handler, TElCustomDataStorageSecurityHandler NewHandler)
		{
			byte[] SecMetadata = null;
			byte[] DataKey;
			TElCustomDataStorageObject R = null;
			// In passthrough or embedded mode the stored bytes and their metadata are copied as
			// they are, so any protection is kept without decrypting.
			if (FPassthroughMode || FEmbeddedMetadataMode)
			{
				R = DSRawCopyObject(Obj, Data, EmptyArray(), true, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
			}
			else
			{
				if ((Handler != null) && Handler.CanDecrypt())
				{
					DataKey = Handler.GetDataEncryptionKey();
				}
				else
				{
					if (!DSGetSecMetadata(Obj, Data, ref SecMetadata))
					{
						throw new EElDataStorageError("Object does not exist");
					}
					
					try
					{
						if ((SecMetadata == null ? 0 : SecMetadata.Length) == 0)
						{
							if (NewHandler != null)
							{
								throw new EElDataStorageError("Cannot copy unprotected object to protected");
							}
							
							// Leaving here still runs the finally below, so SecMetadata is
							// released on this path too.
							return DSRawCopyObject(Obj, Data, EmptyArray(), true, new TSBDataStorageProgressFunc(DSDefaultProgressFunc));
						}
						
						else
						{
							if (Handler == null)
							{
								Handler = RequestExistingSecurityHandler(Obj, Data);
							}
							


							if (Handler == null)
							{
								Handler = CreateSecurityHandler(SecMetadata, Obj, Data);
							}
							


							if (Handler == null)
							{
								throw new EElDataStorageError("Failed to create security handler of the needed type");
							}
							


							DataKey = Handler.GetDataEncryptionKey();
						}
					}
					finally
					{
						ReleaseArray(ref SecMetadata);
					}
				}
				try
				{
					if (NewHandler == null)
					{
						throw new EElDataStorageError("Cannot copy protected object to unprotected");
					}
					
					if (!Handler.CanCopyWith(NewHandler))
					{
						throw new EElDataStorageError("Incompatible destination security handler or its configuration");
					}
					
					// The key and auth settings are copied before CopyObject so the new object is
					// protected with the same data key as the source. DataKey is released in the
					// finally whether or not the copy succeeds.
					NewHandler.SetDataEncryptionKey(DataKey);

					
					NewHandler.AssignAuthSettings(Handler);
					R = NewHandler.CopyObject(this, Obj, Data);
				}
				finally
				{
					ReleaseArray(ref DataKey);
				}
			}
			
			return R;
		}


		protected internal void DSStartOperation(TSBDataStorageOperation Operation)
		{
			bool Cancel = false;
			if (FOnOperationStart != null)
			{
				FOnOperationStart(this, Operation, ref Cancel);
			}
			
			// Cancelling through OnOperationStart aborts the operation with an exception rather
			// than returning quietly.
			if (Cancel)
			{
				throw new EElDataStorageError("Synchronous operation has been cancelled");
			}
		}


		protected internal void DSFinishOperation(TSBDataStorageOperation Operation)
		{
			if (FOnOperationFinish != null)
			{
				FOnOperationFinish(this, Operation);
			}
		}


		protected internal TElCustomDataStorageSecurityHandler RequestExistingSecurityHandler(TElCustomDataStorageObject Obj, object Data)
		{
			TElCustomDataStorageSecurityHandler R = null;
			DSSecurityHandlerNeeded(Obj, Data, ref R);
			return R;
		}


		/// <summary>
		/// Returns null when the factory cannot build a handler from the metadata;
		/// OnSecurityHandlerCreated is raised only for a handler that was actually created.
		/// </summary>
		protected internal TElCustomDataStorageSecurityHandler CreateSecurityHandler(byte[] SecMetadata, TElCustomDataStorageObject Obj, object Data)
		{
			TElCustomDataStorageSecurityHandler R = null;
			R = __Global.DataStorageSecurityHandlersFactory().CreateInstanceFromMetadata(SecMetadata);
			if (R != null)
			{
				DSSecurityHandlerCreated(R, Obj, Data);
			}
			
			return R;
		}


		protected internal void HandleUnprotObjStreamHeaderProcessed(object Sender)
		{
			TElDSReadObjectProps Props = (Sender as TElProtectedObjectDownloadStream).Tag as TElDSReadObjectProps;
			if ((Props != null) && (Props.FObj != null))
			{
				Props.FObj.FSecured = (Sender as TElProtectedObjectDownloadStream).Reader.MetadataLocation == TSBProtectedObjectMetadataLocation.omlExternal
					|| (Sender as TElProtectedObjectDownloadStream).Reader.MetadataLocation == TSBProtectedObjectMetadataLocation.omlExternalObject
					|| (Sender as TElProtectedObjectDownloadStream).Reader.MetadataLocation == TSBProtectedObjectMetadataLocation.omlBeginning
					|| (Sender as TElProtectedObjectDownloadStream).Reader.MetadataLocation == TSBProtectedObjectMetadataLocation.omlEnd;
				Props.FObj.FRawSize = (Sender as TElProtectedObjectDownloadStream).Reader.ObjectSize;
			}
		}


		/// <summary>
		/// Empty metadata means the object is unprotected: no handler is set, so the output-stream
		/// event hands back the caller's stream unchanged.
		/// </summary>
		protected internal void HandleUnprotObjStreamMDReceived(object Sender, byte[] Metadata)
		{
			TElDSReadObjectProps Props = (Sender as TElProtectedObjectDownloadStream).Tag as TElDSReadObjectProps;

			if ((Metadata == null ? 0 : Metadata.Length) == 0)
			{
				return;
			}
			
			TElCustomDataStorageSecurityHandler Handler = Props.Handler;
			if (Handler == null)
			{
				Handler = RequestExistingSecurityHandler(Props.Obj, Props.Data);
			}
			

			if (Handler == null)
			{
				Handler = CreateSecurityHandler(Metadata, Props.Obj, Props.Data);
			}
			

			
			if (Handler == null)
			{
				throw new EElDataStorageError("Failed to create security handler of the needed type");
			}
			// Stored on the props so the output-stream, trailer and cleanup steps of the same read
			// use this handler.
			Props.FHandler = Handler;
		}


		protected internal void HandleUnprotObjStreamReadBegin(object Sender)
		{
			
		}


		protected internal void HandleUnprotObjStreamReadEnd(object Sender)
		{
			
		}


		protected internal void HandleUnprotObjStreamRead(object Sender, byte[] Buffer, int StartIndex, int Size)
		{
		}


		/// <summary>
		/// The trailer is loaded only when a handler was resolved; for an unprotected object it is
		/// ignored.
		/// </summary>
		protected internal void HandleUnprotObjStreamTrailerReceived(object Sender, byte[] Trailer)
		{
			TElDSReadObjectProps Props = (Sender as TElProtectedObjectDownloadStream).Tag as TElDSReadObjectProps;
			if ((Props != null) && (Props.Handler != null))
			{
				Props.Handler.InternalLoadTrailer(Trailer);
			}
		}


		/// <summary>
		/// With a handler, decrypted output goes through its processing stream, which
		/// DSSafeRawReadObject releases when the read ends.
		/// </summary>
		protected internal void HandleUnprotObjStreamOutputStreamNeeded(object Sender, ref Stream Stream)
		{
			TElDSReadObjectProps Props = (Sender as TElProtectedObjectDownloadStream).Tag as TElDSReadObjectProps;
			if (Props.Handler == null)
			{
				Stream = Props.DestStream;
			}
			else
			{
				Stream = Props.Handler.GetProcessingStream(this, Props.DestStream, Props.Obj, Props.Data);
			}
		}


		/// <summary>
		/// The planned size comes from SrcStream.Length, so the source must be a stream that
		/// supports Length.
		/// </summary>
		protected internal TElProtectedObjectUploadStream PrepareProtObjWriteStream(Stream SrcStream, byte[] Metadata, int MaxTrailerSize)
		{
			TElProtectedObjectUploadStream R = new TElProtectedObjectUploadStream(
				SrcStream,
				TSBProtectedObjectMetadataLocation.omlEncodedPlaintext,
				Metadata == null ? 0 : Metadata.Length,
				SrcStream.Length,
				MaxTrailerSize, 
				Metadata,
				"",
				0,
				false
			);
			R.OnObjectWriteBegin += HandleProtObjStmWriteBegin;
			R.OnObjectWriteEnd += HandleProtObjStmWriteEnd;
			R.OnObjectWrite += HandleProtObjStmWrite;
			R.OnTrailerNeeded += HandleProtObjStmTrailerNeeded;
			return R;
		}


		protected internal void HandleProtObjStmWriteBegin(object Sender)
		{
			
		}


		protected internal void HandleProtObjStmWriteEnd(object Sender)
		{
			
		}


		protected internal void HandleProtObjStmWrite(object Sender, byte[] Buffer, int StartIndex, int Size)
		{
		}


		protected internal void HandleProtObjStmTrailerNeeded(object Sender, ref byte[] Trailer)
		{
			Trailer = EmptyArray();
			if (Sender is TElProtectedObjectUploadStream && (Sender as TElProtectedObjectUploadStream).Tag is TElCustomDataStorageSecurityHandler)
			{
				Trailer = ((Sender as TElProtectedObjectUploadStream).Tag as TElCustomDataStorageSecurityHandler).InternalSaveTrailer();
			}
		}


		/// <summary>
		/// Adapts raw block reads to the reader's buffer. A result shorter than MaxSize marks the
		/// last block, and at most MaxSize bytes are copied. For example, MaxSize 4096 with 1000
		/// bytes available gives Read 1000 and Last true. No progress function is passed, so these
		/// header reads raise no progress events.
		/// </summary>
		protected internal void HandleProtObjReaderReadBlock(object Sender, long Offset, byte[] Buffer, int StartIndex, int MaxSize, ref int Read, ref bool Last)
		{
			long Out = 0;
			Read = 0;
			TElDSReadObjectProps Props = (Sender as TElProtectedObjectReader).Tag as TElDSReadObjectProps;
			// Tag is set to a TElDSReadObjectProps before any read, so a missing one means the
			// reader was not prepared by this class.
			if (Props == null)
			{
				throw new EElDataStorageError("Internal error");
			}
			MemoryStream S = new MemoryStream();
			try
			{
				DSRawReadBlock(Offset, MaxSize, S, ref Out, Props.Obj, Props.Data, null);
				Last = (Out < MaxSize) || (Out == 0);
				Read = (int)Min(Out, MaxSize);
				if (Read != 0)
				{
					S.Position = 0;
					S.Read(Buffer, StartIndex, Read);
				}
			}
			finally
			{
				object Tmp = S;
				FreeAndNil(ref Tmp);
			}
		}

		protected void SetSecurityHandler(TElCustomDataStorageSecurityHandler Value)
		{
			FSecurityHandler = Value;
		}

		protected bool GetEmbeddedMetadataMode()
		{
			return FEmbeddedMetadataMode;
		}

		protected void SetEmbeddedMetadataMode(bool Value)
		{
			FEmbeddedMetadataMode = Value;
		}

		/// <summary>
		/// With an OnCreateTemporaryStream handler, ReleaseStreamAfterUse starts false and the
		/// handler decides ownership; it may also leave the stream null, which
		/// CreateTemporaryStreamCopy rejects. Without a handler a MemoryStream is returned and the
		/// caller must free it.
		/// </summary>
		protected virtual Stream CreateTemporaryStream(ref bool ReleaseStreamAfterUse)
		{
			Stream R = null;
			if (FOnCreateTemporaryStream != null)
			{
				ReleaseStreamAfterUse = false;
				FOnCreateTemporaryStream(this, ref R, ref ReleaseStreamAfterUse);
			}
			else
			{
				R = new MemoryStream();
				ReleaseStreamAfterUse = true;
			}
			
			return R;
		}

		/// <summary>
		/// Copies Count bytes from the current position of SrcStream into a temporary stream, and
		/// stops early if the source runs out. Count 0 means copy until the source is exhausted.
		/// For example, Count 100000 reads 65536 and then 34464 bytes. The copy is rewound to
		/// position 0 for the caller.
		/// </summary>
		protected virtual Stream CreateTemporaryStreamCopy(Stream SrcStream, long Count, ref bool ReleaseStreamAfterUse)
		{
			bool complete;
			long HaveRead, ToRead, Read;
			byte[] Data = null;
			Stream R = CreateTemporaryStream(ref ReleaseStreamAfterUse);
			if (R == null)
			{
				throw new EElDataStorageError(129086, "Stream object is bad");
			}

			// With complete set, the HaveRead check never stops the loop; only a zero-byte read
			// ends it.
			complete = Count == 0;
			HaveRead = 0;
			SetLength(ref Data, 65536);
			try
			{
				while (true)
				{
					if ((HaveRead >= Count) && !(complete))
						break;
					if (complete)
					{
						ToRead = 65536;
					}
					else
					{
						ToRead = Min(65536L, Count - HaveRead);
					}
					Read = SrcStream.Read(Data, 0, (int)ToRead);
					if (Read == 0)
						break;
					R.Write(Data, 0, (int)Read);
					HaveRead += Read;
				}
			}
			finally
			{
				ReleaseArray(ref Data);
			}
			
			R.Position = 0;
			return R;
		}


		/// <summary>
		/// Defaults: protection is applied, nothing is overwritten, metadata is kept outside the
		/// object, and object info is read with as few block reads as possible.
		/// </summary>
		public TElCustomDataStorage()
		{
			FPassthroughMode = false;
			FOverwrite = false;
			FObjectInfoReadStrategy = TSBProtectedObjectReadStrategy.orsMinimizeBlockReads;
			FEmbeddedMetadataMode = false;
		}


		/// <summary>
		/// Creates an object in currently selected data storage.
		/// </summary>
		/// <returns>Returns a <see cref="TElCustomDataStorageObject"/> instance representing the new object.  Use <see cref="ReleaseObject"/> to free the object instance when it is no longer needed.</returns>
		/// <seealso cref="DeleteObject"/>
		/// <seealso cref="ReleaseObject"/>
		public TElCustomDataStorageObject AcquireObject()
		{
			return DSAcquireObject(null);
		}


		/// <summary>
		/// Releases an in-memory object.
		/// </summary>
		/// <param name="Obj">Object to release.</param>
		/// <seealso cref="AcquireObject"/>
		/// <seealso cref="DeleteObject"/>
		/// <seealso cref="TElCustomDataStorageObject"/>
		public void ReleaseObject(ref TElCustomDataStorageObject Obj)
		{
			DSReleaseObject(ref Obj, null);
		}


		/// <summary>
		/// Reads and decrypts data of the specified object and stores in the <see cref="Stream"/>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="ReadObject"/> method downloads the binary data of the specified object.  If the object is encrypted, it is decrypted transparently.
		/// </para>
		/// <para>
		/// The behavior of the function is affected by <see cref="PassthroughMode"/>, which can drastically change the semantics of the function and even make it unusable.
		/// </para>
		/// </remarks>
		/// <param name="Obj">Object to read.</param>
		/// <param name="Strm">Destination stream for data.</param>
		/// <seealso cref="ReadBlock"/>
		/// <seealso cref="PassthroughMode"/>
		public void ReadObject(TElCustomDataStorageObject Obj, Stream Strm)
		{
			// Obj must not be null, since its cached handler is read first. When the read resolves
			// a different handler, the old cached one is freed and the new one is cached on Obj
			// for later calls.
			TElCustomDataStorage _this = this;
			TElCustomDataStorageSecurityHandler Handler = (Obj.FHandler != null ? Obj.FHandler : null);
			_this.DSReadObject(Strm, Obj, null, ref Handler);
			if ((Handler != null) && (Handler != Obj.FHandler))
			{
				object OldHandler = Obj.FHandler;
				FreeAndNil(ref OldHandler);
				Obj.FHandler = Handler;
			}
		}


		/// <summary>
		/// Uploads data and encrypts it.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="Strm">Data for writing.</param>
		/// <param name="Handler">Security handler used for upload.</param>
		public void WriteObject(TElCustomDataStorageObject Obj, Stream Strm, TElCustomDataStorageSecurityHandler Handler)
		{
			TElCustomDataStorage _this = this;
			_this.DSWriteObject(Strm, 0, Obj, null, Handler);
		}


		/// <summary>
		/// Downloads and decrypts the specified data block of an object.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="ReadBlock"/> method downloads and decrypts <c>Size</c> bytes of an object starting at the specified offset.
		/// </para>
		/// <para>
		/// The behaviour of the function is affected by <see cref="PassthroughMode"/>, which can drastically change the semantics of the function and even make it unusable.
		/// Per-block access is not supported in embedded metadata mode unless <see cref="PassthroughMode"/> is set.
		/// </para>
		/// </remarks>
		/// <param name="Obj">Source data storage object.</param>
		/// <param name="Strm">Destination data stream.</param>
		/// <param name="Offset">Offset from the beginning of data to the first byte to read.</param>
		/// <param name="Size">Number of bytes to read.</param>
		/// <param name="Read">Number of bytes actually read.  It may be different from <c>Size</c> when it is close to the end of object.</param>
		/// <seealso cref="ReadObject"/>
		/// <seealso cref="WriteBlock"/>
		/// <seealso cref="PassthroughMode"/>
		public void ReadBlock(TElCustomDataStorageObject Obj, Stream Strm, long Offset, long Size, ref long Read)
		{
			TElCustomDataStorage _this = this;
			TElCustomDataStorageSecurityHandler Handler = (Obj.FHandler != null ? Obj.FHandler : null);
			_this.DSReadBlock(Offset, Size, Strm, ref Read, Obj, null, ref Handler);
			if ((Handler != null) && (Handler != Obj.FHandler))
			{
				object OldHandler = Obj.FHandler;
				FreeAndNil(ref OldHandler);
				Obj.FHandler = Handler;
			}
		}


		/// <summary>
		/// Encrypts and uploads a data block.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="WriteBlock"/> method uploads the specified data block, encrypting it transparently if the object is protected.
		/// </para>
		/// <para>
		/// Per-block access is not supported in embedded metadata mode unless <see cref="PassthroughMode"/> is set.
		/// </para>
		/// </remarks>
		/// <param name="Obj">Destination object.</param>
		/// <param name="Strm">Data stream.</param>
		/// <param name="Handler">Security handler to use to encrypt the data.</param>
		/// <param name="Offset">Offset from the beginning of data to write to.</param>
		/// <param name="Written">Number of bytes actually written.  It equals to the Length of <c>Strm</c> in most cases.</param>
		/// <seealso cref="PassthroughMode"/>
		/// <seealso cref="WriteObject"/>
		/// <seealso cref="ReadBlock"/>
		public void WriteBlock(TElCustomDataStorageObject Obj, Stream Strm, TElCustomDataStorageSecurityHandler Handler, long Offset, ref long Written)
		{
			TElCustomDataStorage _this = this;
			// The whole remaining stream is written, so Strm must support Length.
			_this.DSWriteBlock(Strm, Strm.Length, Offset, ref Written, Obj, null, Handler);
		}


		/// <summary>
		/// Deletes an object that exists in currently selected data storage.
		/// </summary>
		/// <param name="Obj">Object to delete.</param>
		/// <seealso cref="AcquireObject"/>
		/// <seealso cref="ReleaseObject"/>
		public void DeleteObject(ref TElCustomDataStorageObject Obj)
		{
			DSDeleteObject(ref Obj, null);
		}


		/// <summary>
		/// Gets security handler and info associated with the file.
		/// </summary>
		/// <param name="Obj">Object to retrieve protection info for.</param>
		/// <returns>Security handler associated with the file and controlling its encryption.</returns>
		public TElCustomDataStorageSecurityHandler GetProtectionInfo(TElCustomDataStorageObject Obj)
		{
			byte[] SecMetadata = null;
			if (Obj.FHandler != null)
			{
				object OldHandler = Obj.FHandler;
				FreeAndNil(ref OldHandler);
				Obj.FHandler = (TElCustomDataStorageSecurityHandler)OldHandler;
			}
			TElCustomDataStorageSecurityHandler R = null;
			// In embedded mode the metadata is read from inside the object, and failure is
			// reported as bad security info rather than a missing object.
			if (FEmbeddedMetadataMode)
			{
				if (!DSGetEmbSecMetadata(Obj, null, ref SecMetadata))
				{
					throw new EElDataStorageError("Bad security info");
				}
			}
			else
			{
				if (!DSGetSecMetadata(Obj, null, ref SecMetadata))
				{
					throw new EElDataStorageError("Object does not exist");
				}
			}
			




			if ((SecMetadata == null ? 0 : SecMetadata.Length) > 0)
			{
				R = __Global.DataStorageSecurityHandlersFactory().CreateInstanceFromMetadata(SecMetadata);
				ReleaseArray(ref SecMetadata);
				Obj.FHandler = R;
			}
			
			return R;
		}


		/// <summary>
		/// Loads object list.
		/// </summary>
		/// <param name="Objs">Object list to populate.</param>
		public void List(TElDataStorageObjectList Objs)
		{
			DSList(null, Objs);
		}


		/// <summary>
		/// Creates a copy of the specified object.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The new object will reside in the same storage.
		/// Copying encrypted objects preserves their encryption as-is thus requires at least accessing them with <see cref="NewHandler"/>.
		/// </para>
		/// </remarks>
		/// <param name="Obj">Source object.</param>
		/// <param name="NewHandler">Security handler through which copied object will be accessible after copy and its info written. Please note, <see cref="NewHandler"/> will be adjusted in accordance with source file encryption and will have its properties changed to anything necessary to make proper encryption.</param>
		/// <returns>Copied object.</returns>
		public TElCustomDataStorageObject CopyObject(TElCustomDataStorageObject Obj, TElCustomDataStorageSecurityHandler NewHandler)
		{
			TElCustomDataStorage _this = this;
			// Only a cached handler that can already decrypt is passed in; otherwise DSCopyObject
			// resolves a fresh one from the object's metadata.
			TElCustomDataStorageSecurityHandler Handler = (((Obj.FHandler != null) && Obj.FHandler.CanDecrypt()) ? Obj.FHandler : null);
			TElCustomDataStorageObject R = _this.DSCopyObject(Obj, null, ref Handler, NewHandler);
			if ((Handler != null) && (Handler != Obj.FHandler))
			{
				object OldHandler = Obj.FHandler;
				FreeAndNil(ref OldHandler);
				Obj.FHandler = Handler;
			}
			return R;
		}


		protected internal virtual bool EmbeddedMetadataMode
		{
			get
			{
				return GetEmbeddedMetadataMode();
			}
			set
			{
				SetEmbeddedMetadataMode(value);
			}
		}


		/// <summary>
		/// <para>
		/// Setting this property to True makes the component skip protection from the data it writes to disks and forces to only acknowledge such protection when reading.
		/// </para>
		/// <para>
		/// Also note that in case <see cref="PassthroughMode"/>=True, protected file will be downloaded encrypted and  not be visually accessible without adequate decryption.
		/// It is user's responsibility to control such data.
		/// </para>
		/// </summary>
		[DefaultValue(false)]
		public virtual bool PassthroughMode
		{
			get
			{
				return FPassthroughMode;
			}
			set
			{
				FPassthroughMode = value;
			}
		}


		/// <summary>
		/// <para>
		/// Defines whether existing objects can be overwritten with <c>Write*</c> methods. The value assigned to this variable should be enabled
		/// to perform such operation wittingly. This is intended to help eliminate unintended overwriting of files by other applications or by this one (in a multithreaded scenario).
		/// If Overwrite is set to False then an exception will be thrown if a <c>Write*</c> procedure is called with the name of an object that already exists in a data storage.
		/// </para>
		/// </summary>
		[DefaultValue(false)]
		public virtual bool Overwrite
		{
			get
			{
				return FOverwrite;
			}
			set
			{
				FOverwrite = value;
			}
		}


		/// <summary>
		/// Sets/requests security handler used when reading/writing objects from the data storage.
		/// </summary>
		/// <remarks>
		/// Security handlers are used to protect objects or object groups based on various credential databases the application has access to.
		/// </remarks>
		public TElCustomDataStorageSecurityHandler SecurityHandler
		{
			get
			{
				return FSecurityHandler;
			}
			set
			{
				TElCustomDataStorage _this = this;
				_this.SetSecurityHandler(value);
			}
		}


		/// <summary>
		/// The ObjectInfoReadStrategy property defines in what manner the embedded-mode storage reads
		/// per-object protection information.
		/// </summary>
		[DefaultValue(TSBProtectedObjectReadStrategy.orsMinimizeBlockReads)]
		public TSBProtectedObjectReadStrategy ObjectInfoReadStrategy
		{
			get
			{
				return FObjectInfoReadStrategy;
			}
			set
			{
				FObjectInfoReadStrategy = value;
			}
		}

		public event TSBDataStorageProgressEvent OnProgress
		{
			add
			{
				FOnProgress += value;
			}
			remove
			{
				FOnProgress -= value;
			}
		}

		public event TSBDataStorageOperationStartEvent OnOperationStart
		{
			add
			{
				FOnOperationStart += value;
			}
			remove
			{
				FOnOperationStart -= value;
			}
		}

		public event TSBDataStorageOperationFinishEvent OnOperationFinish
		{
			add
			{
				FOnOperationFinish += value;
			}
			remove
			{
				FOnOperationFinish -= value;
			}
		}


		/// <summary>
		/// Arises when security of the affected object is needed.
		/// </summary>
		/// <remarks>
		/// <see cref="OnSecurityHandlerNeeded"/> event arises when the component needs to decrypt an object to provide a security handler that is capable of doing so.  The handler you provide will be used to decrypt the data that is being read from data storage.
		/// </remarks>
		/// <seealso cref="OnSecurityHandlerCreated"/>
		/// <seealso cref="TElCustomDataStorageSecurityHandler"/>
		public event TSBFDSSecurityHandlerNeededEvent OnSecurityHandlerNeeded
		{
			add
			{
				FOnSecurityHandlerNeeded += value;
			}
			remove
			{
				FOnSecurityHandlerNeeded -= value;
			}
		}


		/// <summary>
		/// Arised when a new security handler needs to be initialized.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <see cref="OnSecurityHandlerCreated"/> event arises when the component creates a new security handler in order to satisfy security requirements of an object being read from the data storage.  The handler will usually be used to decrypt the object data, so you should supply any required decryption information for the handler here.
		/// </para>
		/// </remarks>
		/// <seealso cref="OnSecurityHandlerNeeded"/>
		/// <seealso cref="TElCustomDataStorageSecurityHandler"/>
		public event TSBFDSSecurityHandlerCreatedEvent OnSecurityHandlerCreated
		{
			add
			{
				FOnSecurityHandlerCreated += value;
			}
			remove
			{
				FOnSecurityHandlerCreated -= value;
			}
		}
	}
}
