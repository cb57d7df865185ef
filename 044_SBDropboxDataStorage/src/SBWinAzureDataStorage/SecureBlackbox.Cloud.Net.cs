using SBUtils;
using SBMessages;
using SBASN1Tree;
using SBRDN;
using SBCustomCertStorage;
using SBConstants;
using SBStrUtils;
using SBX509;
using System;
using System.Runtime.InteropServices;
using SBDataStorage;
using SBStringList;
using SBWinCrypt;
using SBHTTPSClient;
using System.IO;
namespace SBWinAzureDataStorage
{
	#region TElWinAzureDataStorage

	public partial class TElWinAzureDataStorage : TElCustomDataStorage
	{
		#region Public methods

		/// <overloads>The ListNext methods lists the next batch of items (blobs, containers, etc) from the opened list handle, and is intended to support batch processing for handling large object lists. Please refer to each method's description for additional information. </overloads>
		/// <summary>Lists next items using the specified list state, optionally limiting the number of returned items. Please refer to ListFirst for additional information.
		/// </summary>
		/// <param name="State">A list state obtained by previous call to the ListFirst method and holding current enumeration state.</param>
		/// <param name="Objects">Listed objects are returned in this parameter.</param>
		public void ListNext(TElWinAzureDataStorageListState State, SBDataStorage.TElDataStorageObjectList Objects)
		{
			// -1 is passed as MaxCount, the same value the string-returning overload passes when
			// the caller gives no count.
			ListNext(State, Objects, -1);
		}

		/// <overloads>The ListNext methods lists the next batch of items (blobs, containers, etc) from the opened list handle, and is intended to support batch processing for handling large object lists. Please refer to each method's description for additional information. </overloads>
		/// <summary>Lists next items using the specified list state, optionally limiting the number of returned items. Please refer to ListFirst for additional information.
		/// </summary>
		/// <param name="State">A list state obtained by previous call to the ListFirst method and holding current enumeration state.</param>
		/// <param name="Objects">Listed objects are returned in this parameter.</param>
		/// <param name="MaxCount">Maximum items to return in a single call.</param>
		public void ListNext(TElWinAzureDataStorageListState State, SBDataStorage.TElDataStorageObjectList Objects, int MaxCount)
		{
			// Calling ListNext again after the listing has completed is a hard error (129031)
			// rather than an empty batch. Loops must test State before each call instead of
			// waiting for an empty result.
			if (State.Completed())
				throw new EElWinAzureDataStorageError(129031, "Listing has been completed by previous calls");

			// The object name is empty because listing works at container level. Every filter
			// comes from State, so all batches of one enumeration share the same container,
			// signature, prefix, delimiter, include options and headers. FLastMarker tells the
			// service where the previous batch ended; on the first call it holds whatever
			// ListFirst left there.
			TElWinAzureObjectListParams Params = new TElWinAzureObjectListParams(State.FContainerName, "",
				State.FSharedAccessSignature, State.FPrefix, State.FDelimiter, MaxCount, State.FPrefixes,
				State.FIncludeSnapshots, State.FIncludeMetadata, State.FIncludeUncommittedBlobs, State.FHeaders,
				State.FLastMarker);
			try
			{
				this.DSList(Params, Objects);
				// State is advanced only after DSList has returned normally. If DSList throws,
				// FLastMarker and FExecuted keep their old values, so a repeated call asks for the
				// same batch again rather than skipping one. The marker must be copied out here,
				// because Params is freed in the finally block below.
				State.FLastMarker = Params.FLastMarker;
				State.FExecuted = true;
			}
			finally
			{
				// FreeAndNil takes a ref object, so the typed local is first widened into an
				// object variable. The same pattern is used for every temporary in this class.
				// Params exists only for this one call and is freed whether DSList succeeds or
				// throws.
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}

		/// <overloads>The ListNext methods lists the next batch of items (blobs, containers, etc) from the opened list handle, and is intended to support batch processing for handling large object lists. Please refer to each method's description for additional information. </overloads>
		/// <summary>This method returns present results in an array of string types instead of objects, and is intended to list containers.
		/// </summary>
		/// <param name="State">Enumeration state.</param>
		/// <returns>Objects list.</returns>
		public string[] ListNext(TElWinAzureDataStorageListState State)
		{
			// -1 is passed as MaxCount, matching the object-list overload when no count is given.
			return ListNext(State, -1);
		}

		/// <overloads>The ListNext methods lists the next batch of items (blobs, containers, etc) from the opened list handle, and is intended to support batch processing for handling large object lists. Please refer to each method's description for additional information. </overloads>
		/// <summary>This method returns present results in an array of string types instead of objects, and is intended to list containers.
		/// </summary>
		/// <param name="State">Enumeration state.</param>
		/// <param name="MaxCount">Maximum items to return in a single call.</param>
		/// <returns>Objects list.</returns>
		public string[] ListNext(TElWinAzureDataStorageListState State, int MaxCount)
		{
			// The list exists only for this call. Only the Name strings are copied out, in list
			// order, before the list is freed in the finally block, so the returned array holds no
			// reference to the listed objects.
			SBDataStorage.TElDataStorageObjectList ObjList =
				new SBDataStorage.TElDataStorageObjectList();

			// If the inner ListNext throws, the exception propagates and Result is never returned.
			// The default value only satisfies C# definite assignment.
			string[] Result = default(string[]);
			try
			{
				this.ListNext(State, ObjList, MaxCount);
				// The array is sized to the batch actually returned, so it can hold fewer entries
				// than MaxCount. For example, a batch of 3 items with MaxCount 100 gives an array
				// of length 3.
				SBUtils.__Global.SetLength(ref Result, ObjList.Count);
				for (int i = 0; i <= ObjList.Count - 1; i++)
					Result[i] = ObjList[i].Name;
			}
			finally
			{
				object ListObj = ObjList;
				SBUtils.__Global.FreeAndNil(ref ListObj);
			}
			return Result;
		}

		/// <summary>This method finishes listing process and may be used to cancel listing of the items as well.
		/// </summary>
		/// <param name="State">The list state to finalize. This parameter is passed by reference, and control is returned in a way that guarantees its release.</param>
		public void ListFinal(ref TElWinAzureDataStorageListState State)
		{
			// FreeAndNil needs a ref object, and a ref parameter of a derived type cannot be
			// passed there directly, so the state goes through an object local. Casting the result
			// back writes the cleared reference into the caller's variable. After this call State
			// is null and must not be passed to ListNext again.
			object FState = State;
			SBUtils.__Global.FreeAndNil(ref FState);
			State = (TElWinAzureDataStorageListState)FState;
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Use this method to create an object in the store. Generally this variant should be the first one that is tried when attempting object creation.
		/// </summary>
		/// <param name="ContainerName">Container name, like &ldquo;container1&rdquo;. </param>
		/// <param name="ObjName">New object name.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName)
		{
			// The casts on the null arguments choose the overload with TElStringList Metadata and
			// Headers. The ContentMD5 overload also takes nine parameters and has a string in the
			// sixth position, so bare nulls here could fit both.
			return CreateObject(ContainerName, ObjName, "", "", "", (TElStringList)null, null, null, -1);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>This method allows users to create a new object and return a reference to it. Useful for construct chaining.
		/// </summary>
		/// <param name="Container">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(TElWinAzureDataStorageContainer Container, string ObjName)
		{
			return CreateObject(Container.Name, ObjName, "", "", "", (TElStringList)null, null, null, -1);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify encryption transformation via the Handler parameter.
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name. Must not exceed 127 characters in length.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			// No cast is needed here: a Handler in the eighth position cannot convert to the
			// TElStringList that the ContentMD5 overload expects there.
			return CreateObject(ContainerName, ObjName, "", "", "", null, null, Handler, -1);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify encryption transformation via the Handler parameter.
		/// </summary>
		/// <param name="Container">Container to create object in.</param>
		/// <param name="ObjName">New object name. Must not exceed 127 characters in length.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(TElWinAzureDataStorageContainer Container, string ObjName,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			return CreateObject(Container.Name, ObjName, "", "", "", null, null, Handler, -1);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object and initializes its size with the specified value. This may help in some cases involving letting WinAzure know how large the object will be, when creating it. 
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName, long InitialSize)
		{
			// The casts keep the call on the Metadata and Headers overload, as in the other short
			// variants; InitialSize is passed through unchanged.
			return CreateObject(ContainerName, ObjName, "", "", "", (TElStringList)null, null, null, InitialSize);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object, specifying the expected object size for the new object. This may help in some cases involving letting WinAzure know how large the object will be, when creating it. 
		/// </summary>
		/// <param name="Container">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(TElWinAzureDataStorageContainer Container, string ObjName,
			long InitialSize)
		{
			return CreateObject(Container.Name, ObjName, "", "", "", (TElStringList)null, null, null, InitialSize);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify encryption transformation via the Handler parameter and specify the expected object size for the new object. This may help in some cases involving letting WinAzure know how large the object will be, when creating it. 
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			return CreateObject(ContainerName, ObjName, "", "", "", null, null, Handler, InitialSize);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify encryption transformation via the Handler parameter and specify the expected object size for the new object. This may help in some cases involving letting WinAzure know how large the object will be, when creating it. 
		/// </summary>
		/// <param name="Container">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(TElWinAzureDataStorageContainer Container, string ObjName,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			return CreateObject(Container.Name, ObjName, "", "", "", null, null, Handler, InitialSize);
		}

		/// <summary>Allow for comprehensive control over new object creation.
		/// </summary>
		/// <param name="ContainerName">Container to create new object in.</param>
		/// <param name="ObjName">Object name.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned.</returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			// Unless FOverwrite is set, an existing object makes creation fail with 129032. The
			// existence test is a separate HEAD request made before the write, so it only reflects
			// the store at that moment. A status other than 200 or 404 from that test raises
			// 129029 before anything is written.
			if (!FOverwrite)
			{
				if (ObjectExists(ContainerName, ObjName))
					throw new EElWinAzureDataStorageError(129032, "Object already exists");
			}

			// An empty stream is written, so the caller supplies no content. Only the content
			// properties, metadata, headers, handler and InitialSize given here are passed to the
			// write.
			System.IO.MemoryStream Strm = new System.IO.MemoryStream();
			try
			{
				WriteObject(ContainerName, ObjName, Strm, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, InitialSize);

				// The returned object comes from a second request made after the write, so it
				// reflects what the store reports, not just the arguments given here. The stream
				// is still freed in finally on this return path, and by then the write has already
				// completed.
				return AcquireObject(ContainerName, ObjName);
			}
			finally
			{
				object StrmObj = Strm;
				SBUtils.__Global.FreeAndNil(ref StrmObj);
			}
		}

		/// <summary>Allow for comprehensive control over new page-strored object creation.
		/// </summary>
		/// <param name="ContainerName">Container to create new object in.</param>
		/// <param name="ObjName">Object name.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned.</returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers, long InitialSize)
		{
			// The ContentMD5 variant follows the same order: existence check, empty write, then
			// acquire. Its write takes no handler.
			if (!FOverwrite)
			{
				if (ObjectExists(ContainerName, ObjName))
					throw new EElWinAzureDataStorageError(129032, "Object already exists");
			}

			System.IO.MemoryStream Strm = new System.IO.MemoryStream();
			try
			{
				WriteObject(ContainerName, ObjName, Strm, ContentType, ContentEncoding, ContentLanguage, ContentMD5,
					Metadata, Headers, InitialSize);

				// The object is acquired only after the write has returned. If the write throws,
				// nothing is acquired and the empty stream is still freed.
				return AcquireObject(ContainerName, ObjName);
			}
			finally
			{
				object StrmObj = Strm;
				SBUtils.__Global.FreeAndNil(ref StrmObj);
			}
		}

		#region SAS variants
		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify SAS credentials via the SharedAccessSignature parameter.
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name. Must not exceed 127 characters in length.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName,
			string SharedAccessSignature)
		{
			// The string in the eighth position rules out the ContentMD5 SAS overload, whose
			// eighth parameter is a TElStringList. The bare nulls therefore resolve to the
			// Metadata, Headers and Handler variant.
			return CreateObject(ContainerName, ObjName, "", "", "", null, null, SharedAccessSignature, null, -1);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify encryption transformation via the Handler parameter and SAS credentials via the SharedAccessSignature parameter.
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name. Must not exceed 127 characters in length.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName,
			string SharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			return CreateObject(ContainerName, ObjName, "", "", "", null, null, SharedAccessSignature, Handler, -1);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object and initializes its size with the specified value. This may help in some cases involving letting WinAzure know how large the object will be, when creating it. 
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName, long InitialSize,
			string SharedAccessSignature)
		{
			return CreateObject(ContainerName, ObjName, "", "", "", null, null, SharedAccessSignature, null, InitialSize);
		}

		/// <overloads>The CreateObject methods allow users to create an object of the specified class in the store. This function does not actually create a container, the related object is only returned to the user after its creation.  </overloads>
		/// <summary>Creates a new object with the ability to specify encryption transformation via the Handler parameter and SAS credentials via the SharedAccessSignature parameter and specify the expected object size for the new object. This may help in some cases involving letting WinAzure know how large the object will be, when creating it. 
		/// </summary>
		/// <param name="ContainerName">Container to create object in.</param>
		/// <param name="ObjName">New object name.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned. </returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize,
			string SharedAccessSignature)
		{
			return CreateObject(ContainerName, ObjName, "", "", "", null, null, SharedAccessSignature, Handler, InitialSize);
		}

		/// <summary>Allow for comprehensive control over new object creation.
		/// </summary>
		/// <param name="ContainerName">Container to create new object in.</param>
		/// <param name="ObjName">Object name.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Handler">Transformation handler to encrypt the stored data.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned.</returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			string SharedAccessSignature, SBDataStorage.TElCustomDataStorageSecurityHandler Handler,
			long InitialSize)
		{
			// The same SharedAccessSignature is used for the existence check, the write and the
			// final acquire. It must therefore be accepted for all three requests, not only for
			// writing.
			if (!FOverwrite)
			{
				if (ObjectExists(ContainerName, ObjName, SharedAccessSignature))
					throw new EElWinAzureDataStorageError(129032, "Object already exists");
			}

			System.IO.MemoryStream Strm = new System.IO.MemoryStream();
			try
			{
				WriteObject(ContainerName, ObjName, SharedAccessSignature, Strm, ContentType, ContentEncoding,
					ContentLanguage, Metadata, Headers, Handler, InitialSize);

				return AcquireObject(ContainerName, ObjName, SharedAccessSignature);
			}
			finally
			{
				object StrmObj = Strm;
				SBUtils.__Global.FreeAndNil(ref StrmObj);
			}
		}

		/// <summary>Allow for comprehensive control over new page-strored object creation.
		/// </summary>
		/// <param name="ContainerName">Container to create new object in.</param>
		/// <param name="ObjName">Object name.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="InitialSize">Initial object size. -1 is not valid value, in this variant.</param>
		/// <returns>A reference to the Object<br></br> <font face="Courier New" color="#0000FF"> object</font> TElWinAzureDataStorageObject instance will be returned.</returns>
		public TElWinAzureDataStorageObject CreateObject(string ContainerName, string ObjName, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers, string SharedAccessSignature, long InitialSize)
		{
			// As in the other SAS variant, one signature serves the existence check, the write and
			// the acquire.
			if (!FOverwrite)
			{
				if (ObjectExists(ContainerName, ObjName, SharedAccessSignature))
					throw new EElWinAzureDataStorageError(129032, "Object already exists");
			}

			System.IO.MemoryStream Strm = new System.IO.MemoryStream();
			try
			{
				WriteObject(ContainerName, ObjName, SharedAccessSignature, Strm, ContentType, ContentEncoding,
					ContentLanguage, ContentMD5, Metadata, Headers, InitialSize);

				return AcquireObject(ContainerName, ObjName, SharedAccessSignature);
			}
			finally
			{
				object StrmObj = Strm;
				SBUtils.__Global.FreeAndNil(ref StrmObj);
			}
		}
		#endregion SAS variants

		/// <overloads>The DeleteObject methods marks object for ultimate deletion. </overloads>
		/// <summary>
		/// Deletes an object from the store.
		/// </summary>
		/// <param name="ContainerName">Container holding the object.</param>
		/// <param name="Name">Object to delete.</param>
		public void DeleteObject(string ContainerName, string Name)
		{
			DeleteObject(ContainerName, Name, (TElStringList)null);	
		}

		/// <overloads>The DeleteObject methods marks object for ultimate deletion. </overloads>
		/// <summary>
		/// Deletes an object from the store.
		/// </summary>
		/// <param name="Obj">Object to delete.</param>
		public void DeleteObject(ref TElWinAzureDataStorageObject Obj)
		{
			// The store object is deleted first, and the local wrapper is released only after that
			// succeeds. If the delete throws, Obj is neither released nor cleared, so the caller
			// still holds it.
			DeleteObject(Obj.ContainerName, Obj.Name, (TElStringList)null);

			// ReleaseObject takes a base-class ref, so the typed reference goes through a local of
			// that type. Obj is cleared explicitly because ReleaseObject receives that local, not
			// Obj itself.
			TElCustomDataStorageObject tmp = Obj;
			ReleaseObject(ref tmp);
			Obj = null;
		}

		/// <summary>
		/// Deletes an object from the store and allows specification of custom HTTP headers.
		/// </summary>
		/// <param name="ContainerName">Container holding the object.</param>
		/// <param name="Name">Object to delete.</param>
		/// <param name="Headers">Headers.</param>
		public void DeleteObject(string ContainerName, string Name, TElStringList Headers)
		{
			// Params exists only for this call and is freed in the finally block whether or not
			// the delete succeeds.
			TElWinAzureBaseParams Params =
				new TElWinAzureBaseParams(ContainerName, Name, Headers);
			try
			{
                // Deletion here works from the container and object names held in Params, so no
                // object instance is passed. The null local only fills the ref parameter.
                TElCustomDataStorageObject li = null;
                DSDeleteObject(ref li, Params);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}

		/// <overloads>The DeleteObject methods marks object for ultimate deletion. </overloads>
		/// <summary>
		/// Deletes an object from the store.
		/// </summary>
		/// <param name="ContainerName">Container holding the object.</param>
		/// <param name="Name">Object to delete.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		public void DeleteObject(string ContainerName, string Name, string SharedAccessSignature)
		{
			DeleteObject(ContainerName, Name, SharedAccessSignature, null);
		}

		/// <overloads>The DeleteObject methods marks object for ultimate deletion. </overloads>
		/// <summary>
		/// Deletes an object from the store.
		/// </summary>
		/// <param name="Obj">Object to delete.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		public void DeleteObject(ref TElWinAzureDataStorageObject Obj, string SharedAccessSignature)
		{
			// The signature applies only to the delete request; releasing the local wrapper
			// afterwards makes no request.
			DeleteObject(Obj.ContainerName, Obj.Name, SharedAccessSignature, null);

			// Same release order as the overload without a signature: the wrapper is released and
			// Obj cleared only after the remote delete has returned.
			TElCustomDataStorageObject tmp = Obj;
			ReleaseObject(ref tmp);
			Obj = null;
		}

		/// <summary>
		/// Deletes an object from the store and allows specification of custom HTTP headers.
		/// </summary>
		/// <param name="ContainerName">Container holding the object.</param>
		/// <param name="Name">Object to delete.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Headers">Headers.</param>
		public void DeleteObject(string ContainerName, string Name, string SharedAccessSignature,
			TElStringList Headers)
		{
			TElWinAzureBaseParams Params =
				new TElWinAzureBaseParams(ContainerName, Name, SharedAccessSignature, Headers);
			try
			{
                // As in the overload without a signature, the delete works by name and the null
                // local only fills the ref parameter.
                TElCustomDataStorageObject li = null;
                DSDeleteObject(ref li, Params);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}

		/// <overloads>The ObjectExists function determines if object already exists. </overloads>
		/// <summary>
		/// Tests existence of an object.
		/// </summary>
		/// <param name="ContainerName">Container to check.</param>
		/// <param name="Name">Object to check.</param>
		/// <returns>True if object exists, False otherwise.</returns>
		public bool ObjectExists(string ContainerName, string Name)
		{
			return ObjectExists(ContainerName, Name, (TElStringList)null);
		}

		/// <overloads>The ObjectExists function determines if object already exists. </overloads>
		/// <summary>
		/// Tests existence of an object.
		/// </summary>
		/// <param name="Obj">Object to check.</param>
		/// <returns>True if object exists, False otherwise.</returns>
		public bool ObjectExists(TElWinAzureDataStorageObject Obj)
		{
			return ObjectExists(Obj.ContainerName, Obj.Name, (TElStringList)null);
		}

		/// <summary>Tests existence of an object and checks if object modification date, ETag, etc. of the tested object against parameters list.
		/// </summary>
		/// <param name="ContainerName">Container to check.</param>
		/// <param name="Name">Object to check.</param>
		/// <param name="Headers">Header containing required attributes to test against.</param>
		/// <returns>True if object exists and attributes match, False otherwise.</returns>
		public bool ObjectExists(string ContainerName, string Name, TElStringList Headers)
		{
			return ObjectExists(ContainerName, Name, "", Headers);
		}

		/// <summary>Tests existence of an object using specific SAS credentials.
		/// </summary>
		/// <param name="ContainerName">Container to check.</param>
		/// <param name="Name">Object to check.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <returns>True if object exists, False otherwise.</returns>
		public bool ObjectExists(string ContainerName, string Name, string SharedAccessSignature)
		{
			return ObjectExists(ContainerName, Name, SharedAccessSignature, null);
		}

		/// <summary>Tests existence of an object using specific SAS credentials.
		/// </summary>
		/// <param name="Obj">Object to check.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <returns>True if object exists, False otherwise.</returns>
		public bool ObjectExists(TElWinAzureDataStorageObject Obj, string SharedAccessSignature)
		{
			return ObjectExists(Obj.ContainerName, Obj.Name, SharedAccessSignature, null);
		}

		/// <summary>Tests existence of an object using specific SAS credentials and checks if object modification date, ETag, etc. of the tested object against parameters list.
		/// </summary>
		/// <param name="ContainerName">Container to check.</param>
		/// <param name="Name">Object to check.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Headers">Header containing required attributes to test against.</param>
		/// <returns>True if object exists and attributes match, False otherwise.</returns>
		public bool ObjectExists(string ContainerName, string Name, string SharedAccessSignature,
			TElStringList Headers)
		{
			// The caller's Headers are copied into a private list, so request preparation works on
			// that copy and the caller's list is left as it was passed. A null Headers simply
			// yields an empty list.
			TElStringList hdrs = new TElStringList();
			string Prefix;
			int code;
			try
			{
				if (Headers != null)
				{
					for (int i = 0; i <= Headers.Count - 1; i++)
						hdrs.Add(Headers.get_Strings(i));
				}

				// A HEAD request carries no body, hence the null stream and zero length. The
				// header list is freed in the finally block right after this call, so preparation
				// must take everything it needs from hdrs before it returns. Nothing may read that
				// list once this try block has finished.
				PrepareHTTPRequest("HEAD", FAccountName, ContainerName, Name, null, "", "", 0, hdrs,
					SharedAccessSignature, "", null);
			}
			finally
			{
				object hdrsObj = hdrs;
				SBUtils.__Global.FreeAndNil(ref hdrsObj);
			}

			// The prefix is built only after PrepareHTTPRequest has returned. If preparation
			// throws, the exception leaves the method before any URL is built or any request is
			// sent.
			Prefix = GetHTTPPrefix();
            
			// FinalizeHTTPRequest sits in finally so the client is finalized even when Head
			// throws. This block is only entered after preparation has succeeded, so every
			// prepared request is finalized exactly once.
			try
			{
				code = FHTTPClient.Head(Prefix + GetResourceURL(true, FAccountName, ContainerName, Name, null,
					SharedAccessSignature, false));
			}
			finally
			{
				FinalizeHTTPRequest();
			}

			// Only two statuses give a result: 200 returns true and 404 returns false. Any other
			// status, including whatever a conditional header in Headers leads the service to
			// return, raises error 129029 with the numeric code and the server's reason phrase.
			// Callers therefore cannot treat every non-true outcome as "absent"; they must also
			// handle the exception.
			if (code == (int)System.Net.HttpStatusCode.OK)
				return true;
			else if (code == (int)System.Net.HttpStatusCode.NotFound)
				return false;
			else
				throw new EElWinAzureDataStorageError(129029, code,
					"HTTP request failed with code {0}, message is {1}", code, FHTTPClient.ServerReasonPhrase);
		}

		/// <overloads>The RefreshObject update all attribures of an object from the store.</overloads>
		/// <summary>
		/// Re-loads the object data from the store.
		/// </summary>
		/// <param name="Obj">The previously acquired object to refresh.</param>
		public void RefreshObject(TElWinAzureDataStorageObject Obj)
		{
			RefreshObject(Obj, (TElStringList)null);
		}

		/// <overloads>The RefreshObject update all attribures of an object from the store.</overloads>
		/// <summary>
		/// Re-loads the object data from the store.
		/// </summary>
		/// <param name="Obj">The previously acquired object to refresh.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		public void RefreshObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature)
		{
			RefreshObject(Obj, SharedAccessSignature, null);
		}

		/// <summary>
		/// Re-loads the object data from the store and makes sure it matches Headers, if specified.
		/// </summary>
		/// <param name="Obj">The previously acquired object to refresh.</param>
		/// <param name="Headers">Optional headers to pass to the request.</param>
		public void RefreshObject(TElWinAzureDataStorageObject Obj, TElStringList Headers)
		{
			RefreshObject(Obj, "", Headers);
		}

		/// <summary>
		/// Re-loads the object data from the store and makes sure it matches Headers, if specified.
		/// </summary>
		/// <param name="Obj">The previously acquired object to refresh.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Headers">Optional headers to pass to the request.</param>
		public void RefreshObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature,
			TElStringList Headers)
		{
			TElStringList Metadata;
			string CT = null, CE = null, CL = null, CMD5 = null, Tag = null;
			string CpSt = null;
			string LsSt = null;

			DateTime LM = default(DateTime);
			long SeqNum = 0, ObjSz = 0, SecFlags = 0;
			int i;
			bool Lock = false;
			byte[] PlainSecMetadata = null;

			// Metadata is a temporary list that GetObjectInfo fills and the finally block frees.
			// The object keeps the entries only through the Assign call below.
			Metadata = new TElStringList();

			try
			{

				// Every value is read into a local first and copied onto Obj only after
				// GetObjectInfo returns. If the request throws, Obj keeps all of its previous
				// values instead of a half-updated mix. The same signature and headers rule
				// applies as for the other requests: an empty signature comes from the overloads
				// that take none.
				GetObjectInfo(Obj.ContainerName, Obj.Name, SharedAccessSignature, Headers, Metadata, ref CT, ref CE, ref CL,
					ref CMD5, ref Tag, ref SeqNum, ref LM, ref ObjSz, ref SecFlags, ref Lock, ref CpSt, ref LsSt, ref PlainSecMetadata);


				Obj.FContentType = CT;
				Obj.FContentEncoding = CE;
				Obj.FContentLanguage = CL;
				Obj.FContentMD5 = CMD5;
				Obj.FETag = Tag;
				Obj.FSequenceNumber = SeqNum;

				Obj.FLocked = Lock;
				Obj.FLastModified = LM;
				// Assign is used rather than storing the list reference, because the local list is
				// freed in the finally block below. Keeping the reference would leave Obj pointing
				// at a freed list.
				Obj.FMetadata.Assign(Metadata);
				Obj.FSize = ObjSz;
				Obj.FCopyStatus = CpSt;
				Obj.FLeaseStatus = LsSt;

				// The array is cloned so Obj owns its own copy and shares no storage with the
				// local array filled by GetObjectInfo.
				Obj.FPlainSecMetadata = SBUtils.__Global.CloneArray(PlainSecMetadata);
				// An object counts as secured when the plain security metadata holds at least one
				// byte, or, in the loop below, when any metadata entry starts with FSecMetadataID.
				// This method only sets FSecured to true and never sets it to false, so a true
				// value set earlier on the same object stays in place.
				if ((PlainSecMetadata != null) && ((uint)PlainSecMetadata.Length > 0))
					Obj.FSecured = true;

				// Each metadata entry is tested as a whole string with a prefix match, so
				// FSecMetadataID has to match the start of the entry text. One match is enough to
				// mark the object, hence the break.
				for (i = 0; i <= Metadata.Count - 1; i++)
				{
					if (SBStrUtils.__Global.StringStartsWith(Metadata.get_Strings(i), FSecMetadataID))
					{
						Obj.FSecured = true;
						break;
					}
				}
			}
			finally
			{
				object MetadataObj = Metadata;
				SBUtils.__Global.FreeAndNil(ref MetadataObj);
			}
		}

		/// <overloads>The WriteObject methods copies streams content to the blob storage, overwriting it partially or fully.</overloads>
		/// <summary>
		/// Writes object to the store and specifies a security handler to use.
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			// -1 is passed as InitialSize, as in every shorter overload that takes no size.
			WriteObject(ContainerName, Name, Data, Handler, -1);
		}

		/// <overloads>The WriteObject methods copies streams content to the blob storage, overwriting it partially or fully.</overloads>
		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			// -1 is passed as InitialSize; the remaining arguments are forwarded unchanged.
			WriteObject(ContainerName, Name, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, -1);
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="LeaseID">Object lease to assume upon request performing, if the target object is leased.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, string LeaseID)
		{
			// The lease is forwarded with -1 as InitialSize, the value every shorter WriteObject
			// overload passes when the caller gives no size.
			WriteObject(ContainerName, Name, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, -1, LeaseID);
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers)
		{
			WriteObject(ContainerName, Name, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, Headers, -1);
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			WriteObject(Obj, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, -1);

		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers)
		{
			WriteObject(Obj, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, Headers, -1);
		}

		/// <summary>
		/// Writes object to the store and specifies a security handler to use.
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			// Empty content properties and null metadata and headers are passed, so the write sets
			// only what the handler and InitialSize imply.
			WriteObject(ContainerName, Name, Data, "", "", "", null, null, Handler, InitialSize);
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			// An empty LeaseID is passed, so this call goes through the lease overload without
			// naming a lease.
			WriteObject(ContainerName, Name, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, InitialSize, "");
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="InitialSize">Initial size of the object. Applicable when uploading pages, has no meaning with block objects.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers, long InitialSize)
		{
			// The name is checked before Params is built and before any request is made, so a name
			// rejected there never reaches the store.
			ValidateObjectName(Name);

			// This variant has no signature parameter and passes an empty string in its place.
			TElWinAzureObjectWriteParams Params =
				new TElWinAzureObjectWriteParams(ContainerName, Name, "", ContentType,
					ContentEncoding, ContentLanguage, ContentMD5, Metadata, Headers, InitialSize);
			try
			{
				// The ContentMD5 variants take no handler and pass null here. A caller who needs a
				// transformation handler must use one of the Handler overloads, which take no
				// ContentMD5.
				DSWriteObject(Data, 0, null, Params, null);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object. Allows to set blob size.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			// Obj supplies only its container and name. Its other properties are not used for the
			// write, and Obj is not refreshed afterwards, so its cached size, tag and dates can be
			// stale until RefreshObject is called.
			WriteObject(Obj.ContainerName, Obj.Name, Data, ContentType, ContentEncoding, ContentLanguage, Metadata,
				Headers, Handler, InitialSize);
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object. Allows to set blob size.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="InitialSize">Initial size of the object. Applicable when uploading pages, has no meaning with block objects.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers, long InitialSize)
		{
			// Obj supplies only its container and name; the MD5 and other properties come from the
			// arguments.
			WriteObject(Obj.ContainerName, Obj.Name, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5,
				Metadata, Headers, InitialSize);
		}

		#region SAS variants
		/// <summary>
		/// Writes to the store using SAS credentials to access the data.
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		public void WriteObject(string ContainerName, string Name, string SharedAccessSignature, System.IO.Stream Data,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			WriteObject(ContainerName, Name, SharedAccessSignature, Data, "", "", "", null, null, Handler, -1);
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		public void WriteObject(string ContainerName, string Name, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			WriteObject(ContainerName, Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, -1);
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		public void WriteObject(string ContainerName, string Name, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers)
		{
			WriteObject(ContainerName, Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, Headers, -1);
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler)
		{
			// Obj supplies only its container and name, and -1 is passed as InitialSize.
			WriteObject(Obj.ContainerName, Obj.Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, Metadata, Headers, Handler, -1);
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers)
		{
			WriteObject(Obj.ContainerName, Obj.Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5, Metadata, Headers, -1);

		}

		/// <summary>
		/// Writes to the store using SAS credentials to access the data.
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		public void WriteObject(string ContainerName, string Name, string SharedAccessSignature, System.IO.Stream Data,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			WriteObject(ContainerName, Name, SharedAccessSignature, Data, "", "", "", null, null, Handler, InitialSize);
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		public void WriteObject(string ContainerName, string Name, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			// The name is checked before Params is built, the same as in the variants without a
			// signature.
			ValidateObjectName(Name);

			TElWinAzureObjectWriteParams Params =
				new TElWinAzureObjectWriteParams(ContainerName, Name, SharedAccessSignature, ContentType,
					ContentEncoding, ContentLanguage, Metadata, Headers, InitialSize);
			try
			{
				// The handler is passed through to the write. Params is freed in finally whether
				// or not the write succeeds.
				DSWriteObject(Data, 0, null, Params, Handler);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}

		/// <summary>This is an extended version of the <b> WriteObject</b> method. It  allows to specify default values for new object and set metadata, along with headers. 
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="InitialSize">Initial size of the object. Applicable when uploading pages, has no meaning with block objects.</param>
		public void WriteObject(string ContainerName, string Name, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers, long InitialSize)
		{
			ValidateObjectName(Name);

			TElWinAzureObjectWriteParams Params =
				new TElWinAzureObjectWriteParams(ContainerName, Name, SharedAccessSignature, ContentType,
					ContentEncoding, ContentLanguage, ContentMD5, Metadata, Headers, InitialSize);
			try
			{
				// Like the other ContentMD5 variant, this one passes null as the handler.
				DSWriteObject(Data, 0, null, Params, null);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object. Allows to set blob size.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize)
		{
			// As in the variant without a signature, Obj supplies only its container and name and
			// is not refreshed after the write.
			WriteObject(Obj.ContainerName, Obj.Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, Metadata,
				Headers, Handler, InitialSize);
		}

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object. Allows to set blob size.
		/// </summary>
		/// <param name="Obj">Destination object.</param>
		/// <param name="SharedAccessSignature">SAS credentials.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentMD5">MD5 sum value valid for use with blocks. Base 64-encoded value. (Use this to pre-calculate MD5 sum if you don't whish to use the builtin mechanism.)</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="InitialSize">Initial size of the object. Applicable when uploading pages, has no meaning with block objects.</param>
		public void WriteObject(TElWinAzureDataStorageObject Obj, string SharedAccessSignature, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, string ContentMD5, TElStringList Metadata,
			TElStringList Headers, long InitialSize)
		{
			WriteObject(Obj.ContainerName, Obj.Name, SharedAccessSignature, Data, ContentType, ContentEncoding, ContentLanguage, ContentMD5,
				Metadata, Headers, InitialSize);
		}
		#endregion SAS variants

		#region lease variants

		/// <summary>
		/// Writes to the store using a pre-initialized as per GetObject method object. Allows to set blob size.
		/// </summary>
		/// <param name="ContainerName">Container name to write to.</param>
		/// <param name="Name">Object name to write to.</param>
		/// <param name="Data">Stream to write or append.</param>
		/// <param name="ContentType">MIME type of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentEncoding">MIME encoding of new object content. You can set this to null to use the default.</param>
		/// <param name="ContentLanguage">MIME language of new object content. You can set this to null to use the default.</param>
		/// <param name="InitialSize">Initial blob size. Applicable to new blobs only.</param>
		/// <param name="Metadata">New object Metadata ( to allow any custom metadata to be attached to the object.). You can set this to null to use the default.</param>
		/// <param name="Headers">HTTP headers. You can set this to null to use the default.</param>
		/// <param name="Handler">Transformation handler to use when writing values.</param>
		/// <param name="LeaseID">Object lease to assume upon request performing, if the target object is leased.</param>
		public void WriteObject(string ContainerName, string Name, System.IO.Stream Data, string ContentType,
			string ContentEncoding, string ContentLanguage, TElStringList Metadata, TElStringList Headers,
			SBDataStorage.TElCustomDataStorageSecurityHandler Handler, long InitialSize, string LeaseID)
		{
			ValidateObjectName(Name);

			// The lease constructor takes no signature argument, so this method cannot combine a
			// lease with SAS credentials.
			TElWinAzureObjectWriteParams Params =
				new TElWinAzureObjectWriteParams(ContainerName, Name, ContentType,
					ContentEncoding, ContentLanguage, Metadata, Headers, InitialSize, LeaseID);
			try
			{
				DSWriteObject(Data, 0, null, Params, Handler);
			}
			finally
			{
				object ParamsObj = Params;
				SBUtils.__Global.FreeAndNil(ref ParamsObj);
			}
		}
		#endregion lease variants

		/// <overloads>The ReadObject method copies strem contents object from storage to the provided stream.</overloads>
		/// <summary>
		/// Reads object from the storage to the provided stream.
		/// </summary>
		/// <param name="ContainerName">Container name to read from.</param>
		/// <param name="Name">Object name to read from.</param>
		/// <param name="Strm">Stream to receive object data.</param>
		public void ReadObject(string ContainerName, string Name, System.IO.Stream Strm)
		{
			string ct = null;
			string ce = null;
			string cl = null;
			string md5 = null;
			// The access condition is msoaNone, so the date and empty tag passed here only fill
			// the condition parameters. The content type, encoding, language and MD5 that the full
			// overload returns are discarded.
			ReadObject(ContainerName, Name, Strm, TSBWinAzureObjectAccessCondition.msoaNone, DateTime.Now, "", 
				0, null, null, ref ct, ref ce, ref cl, ref md5);
		}
		#endregion
	}
	#endregion 
}
