/*
 * Keeps a process-wide registry of Office security handler prototypes and hands out new handler
 * instances by document format, encryption version or signature type. RegisterSecurityHandler
 * builds one instance through a handler's MetaClass and adds it to KnownSecurityHandlers under the
 * writer lock. UnregisterSecurityHandler removes and frees the entry with the same name. The
 * lookup methods take the reader lock and scan the list in registration order. They call
 * NewInstance on the first prototype whose support check accepts the request, and the caller gets
 * the result. The abstract class tree below defines what those prototypes must provide, with one
 * MetaClass per level acting as a class reference.
 */
namespace SBOffice
{
using SBUtils;
using SBOfficeCommon;
using SBOfficeXMLCore;
using SBOfficePackage;
using SBCryptoProv;
using SBSharedResource;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;


public class __Global
{
	
	/// <summary>
	/// Process-wide counter. TickCounter increments it.
	/// </summary>
	internal static long G_TickCounter = 0;
	/// <summary>
	/// Holds the registered prototype instances, each of type TElOfficeCustomSecurityHandler.
	/// Registration rejects a name that is already present. An entry is freed when it is
	/// unregistered.
	/// </summary>
	internal static System.Collections.ArrayList KnownSecurityHandlers = new System.Collections.ArrayList();
	/// <summary>
	/// Reader/writer guard for KnownSecurityHandlers. Lookups take WaitToRead and changes take
	/// WaitToWrite, and each is paired with Done in a finally block so the lock is released even if
	/// the body throws.
	/// </summary>
	internal static TElSharedResource KnownSecurityHandlersSynchronizer = new TElSharedResource();

	/// <summary>
	/// Registers a handler class by creating one instance and keeping it as the prototype for later
	/// lookups. Throws EElOfficeSecurityError when a handler whose GetName result matches under
	/// CompareStr is already registered.
	/// </summary>
	public static void RegisterSecurityHandler(TElOfficeCustomSecurityHandler.MetaClass HandlerClass)
	{
		TElOfficeCustomSecurityHandler Handler;

		// HandlerClass.@new must come from a concrete handler's MetaClass. Every abstract
		// MetaClass in this file throws from both @new overloads.
		Handler = HandlerClass.@new() as TElOfficeCustomSecurityHandler;
		if (FindSecurityHandlerClassByName(Handler.GetName()) != null)
			throw new EElOfficeSecurityError(733198, "Security handler already registered");
		
		KnownSecurityHandlersSynchronizer.WaitToWrite();
		try
	{
			KnownSecurityHandlers.Add(Handler);
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
	}
	
	/// <summary>
	/// Removes the registered handler whose name matches the name reported by an instance of
	/// HandlerClass, and frees the stored prototype. If no name matches, the list is left
	/// unchanged.
	/// </summary>
	public static void UnregisterSecurityHandler(TElOfficeCustomSecurityHandler.MetaClass HandlerClass)
	{
		TElOfficeCustomSecurityHandler Handler;
		String HandlerName;
		int I;
		object HandlerObj;

		// When either static field is null there is no registry to remove from, so the method
		// returns early.
		if (KnownSecurityHandlers == null || KnownSecurityHandlersSynchronizer == null)
			return;
		
		// A temporary instance is created only to learn the handler name. The finally block frees
		// it even if GetName throws, before the writer lock is taken.
		Handler = HandlerClass.@new() as TElOfficeCustomSecurityHandler;
		try
		{
			HandlerName = Handler.GetName();
		}
		finally
		{
			HandlerObj = Handler;
			SBUtils.__Global.FreeAndNil(ref HandlerObj);
			Handler = (TElOfficeCustomSecurityHandler)HandlerObj;
		}
		
		KnownSecurityHandlersSynchronizer.WaitToWrite();
		try
	{
			// Only the first matching entry is removed and freed. The break ends the scan straight
			// after RemoveAt, so the loop never reads an index shifted by the removal.
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if (SBUtils.__Global.CompareStr(HandlerName, (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).GetName()) ==  0)
				{
					Handler = KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler;
					KnownSecurityHandlers.RemoveAt(I);
					HandlerObj = Handler;
					SBUtils.__Global.FreeAndNil(ref HandlerObj);
					Handler = (TElOfficeCustomSecurityHandler)HandlerObj;
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
	}

	/// <summary>
	/// Maps a document format to its display name. Any value not listed, including one added to the
	/// enum later, yields "Unknown".
	/// </summary>
	public static string DocumentFormatToString(TSBOfficeDocumentFormat DocumentFormat)
	{
		string result;

		switch (DocumentFormat)
		{
			case TSBOfficeDocumentFormat.Binary:
				result = "Binary";
				break;
			case TSBOfficeDocumentFormat.OpenXML:
				result = "Office Open XML";
				break;
			case TSBOfficeDocumentFormat.OpenXPS:
				result = "Office Open XPS";
				break;
			case TSBOfficeDocumentFormat.OpenDocument:
				result = "OpenDocument";
				break;
			default:
				result = "Unknown";
				break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Maps a binary document type to its display name, with "Unknown" for anything not listed.
	/// </summary>
	public static string BinaryDocumentTypeToString(TSBOfficeBinaryDocumentType DocumentType)
	{
		string result;

		switch (DocumentType)
		{
			case TSBOfficeBinaryDocumentType.Document:
				result = "Document";
				break;
			case TSBOfficeBinaryDocumentType.Spreadsheet:
				result = "Spreadsheet";
				break;
			case TSBOfficeBinaryDocumentType.Presentation:
				result = "Presentation";
				break;
			default:
				result = "Unknown";
				break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Maps an OpenXML document type to its display name. The template, add-in, binary and
	/// slideshow variants each get their own label, and anything not listed gives "Unknown".
	/// </summary>
	public static string OpenXMLDocumentTypeToString(TSBOfficeOpenXMLDocumentType DocumentType)
	{
		string result;

		switch (DocumentType)
		{
			case TSBOfficeOpenXMLDocumentType.Document:
				result = "Document";
				break;
			case TSBOfficeOpenXMLDocumentType.DocumentTemplate:
				result = "Document Template";
				break;
			case TSBOfficeOpenXMLDocumentType.Spreadsheet:
				result = "Spreadsheet";
				break;
			case TSBOfficeOpenXMLDocumentType.SpreadsheetTemplate:
				result = "Spreadsheet Template";
				break;
			case TSBOfficeOpenXMLDocumentType.SpreadsheetBinary:
				result = "Spreadsheet Binary";
				break;
			case TSBOfficeOpenXMLDocumentType.SpreadsheetAdd:
				result = "Spreadsheet Add-In";
				break;
			case TSBOfficeOpenXMLDocumentType.Presentation:
				result = "Presentation";
				break;
			case TSBOfficeOpenXMLDocumentType.PresentationTemplate:
				result = "Presentation Template";
				break;
			case TSBOfficeOpenXMLDocumentType.PresentationShow:
				result = "Presentation Slideshow";
				break;
			case TSBOfficeOpenXMLDocumentType.PresentationAdd:
				result = "Presentation Add-In";
				break;
			default:
				result = "Unknown";
				break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Maps an OpenDocument type to its display name, with "Unknown" for anything not listed.
	/// </summary>
	public static string OpenDocumentTypeToString(TSBOpenOfficeDocumentType DocumentType)
	{
		string result;

		switch (DocumentType)
		{
			case TSBOpenOfficeDocumentType.Text:
				result = "Text";
				break;
			case TSBOpenOfficeDocumentType.TextTemplate:
				result = "Text Template";
				break;
			case TSBOpenOfficeDocumentType.TextMaster:
				result = "Text Master";
				break;
			case TSBOpenOfficeDocumentType.TextWeb:
				result = "Text Web";
				break;
			case TSBOpenOfficeDocumentType.Spreadsheet:
				result = "Spreadsheet";
				break;
			case TSBOpenOfficeDocumentType.SpreadsheetTemplate:
				result = "Spreadsheet Template";
				break;
			case TSBOpenOfficeDocumentType.Drawing:
				result = "Drawing";
				break;
			case TSBOpenOfficeDocumentType.DrawingTemplate:
				result = "Drawing Template";
				break;
			case TSBOpenOfficeDocumentType.Presentation:
				result = "Presentation";
				break;
			case TSBOpenOfficeDocumentType.PresentationTemplate:
				result = "Presentation Template";
				break;
			case TSBOpenOfficeDocumentType.Chart:
				result = "Chart";
				break;
			case TSBOpenOfficeDocumentType.ChartTemplate:
				result = "Chart Template";
				break;
			case TSBOpenOfficeDocumentType.Image:
				result = "Image";
				break;
			case TSBOpenOfficeDocumentType.ImageTemplate:
				result = "Image Template";
				break;
			case TSBOpenOfficeDocumentType.Formula:
				result = "Formula";
				break;
			case TSBOpenOfficeDocumentType.FormulaTemplate:
				result = "Formula Template";
				break;
			case TSBOpenOfficeDocumentType.Database:
				result = "Database";
				break;
			default:
				result = "Unknown";
				break;
		}
		
		return result;
	}

	/// <summary>
	/// Returns true only when the root entry holds both a "Workbook" stream and a "User Names"
	/// stream. Either stream alone gives false.
	/// </summary>
	public static bool IsSharedWorkbook(SBCompoundFile.TElCompoundFileStorage Storage)
	{
		return Storage.RootEntry.StreamExists("Workbook") && Storage.RootEntry.StreamExists("User Names");
	}

	internal static void TickCounter()
	{
		G_TickCounter++;
	}

	/// <summary>
	/// Returns the MetaClass of the first registered prototype whose name matches Name under
	/// CompareStr, or null if none matches. The value comes from that instance's GetMetaClass, so
	/// it is the override that the instance's own class provides.
	/// </summary>
	internal static TElOfficeCustomSecurityHandler.MetaClass FindSecurityHandlerClassByName(string Name)
	{
		TElOfficeCustomSecurityHandler.MetaClass result;
		int I;

		result = null;
		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if (SBUtils.__Global.CompareStr(Name, (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).GetName()) ==  0)
				{
					result = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).GetMetaClass();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		return result;
	}
	
	/// <summary>
	/// Creates a new binary-format encryption handler for Version from the first registered
	/// prototype that supports it, or returns null when none does. Registration order decides which
	/// handler wins when several accept the same version.
	/// </summary>
	internal static TElOfficeBinaryCustomEncryptionHandler GetBinaryEncryptionHandler(TSBOfficeVersion Version)
	{
		TElOfficeCustomSecurityHandler temp = null;
		int I;

		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if ((KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).IsEncryptionVersionSupported(Version, TSBOfficeDocumentFormat.Binary))
				{
					// NewInstance runs while the reader lock is held. The lock is released before
					// the type check below.
					temp = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).NewInstance();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		if (temp ==  null)
		{
			return null;
		}
		
		try
	{
			// If the new instance is not a TElOfficeBinaryCustomEncryptionHandler, the cast throws
			// InvalidCastException. The catch frees the instance and rethrows, so the caller gets
			// either a usable handler or the exception.
			return ((TElOfficeBinaryCustomEncryptionHandler)(temp));
		}
		catch (Exception )
		{
			object tempObj = temp;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			throw;
		}
	}
	
	/// <summary>
	/// Same scan and ownership rules as GetBinaryEncryptionHandler, but it matches prototypes that
	/// support Version for the OpenXML format.
	/// </summary>
	internal static TElOfficeOpenXMLCustomEncryptionHandler GetOpenXMLEncryptionHandler(TSBOfficeVersion Version)
	{
		TElOfficeCustomSecurityHandler temp = null;
		int I;

		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if ((KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).IsEncryptionVersionSupported(Version, TSBOfficeDocumentFormat.OpenXML))
				{
					temp = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).NewInstance();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		if (temp ==  null)
		{
			return null;
		}
		
		try
	{
			return ((TElOfficeOpenXMLCustomEncryptionHandler)(temp));
		}
		catch (Exception )
		{
			object tempObj = temp;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			throw;
		}
	}

	/// <summary>
	/// Same scan and ownership rules as GetBinaryEncryptionHandler, but it matches prototypes that
	/// support Version for the OpenDocument format.
	/// </summary>
	internal static TElOpenOfficeCustomEncryptionHandler GetOpenDocumentEncryptionHandler(TSBOfficeVersion Version)
	{
		TElOfficeCustomSecurityHandler temp = null;
		int I;

		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if ((KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).IsEncryptionVersionSupported(Version, TSBOfficeDocumentFormat.OpenDocument))
				{
					temp = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).NewInstance();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		if (temp ==  null)
		{
			return null;
		}
		
		try
	{
			return ((TElOpenOfficeCustomEncryptionHandler)(temp));
		}
		catch (Exception )
		{
			object tempObj = temp;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			throw;
		}
	}

	/// <summary>
	/// Returns a new binary-format signature handler for SigType from the first prototype that
	/// accepts it, or null. A failed cast frees the instance and rethrows.
	/// </summary>
	internal static TElOfficeBinaryCustomSignatureHandler GetBinarySignatureHandler(string SigType)
	{
		TElOfficeCustomSecurityHandler temp = null;
		int I;

		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if ((KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).IsSignatureTypeSupported(SigType, TSBOfficeDocumentFormat.Binary))
				{
					temp = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).NewInstance();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		if (temp ==  null)
		{
			return null;
		}
		
		try
	{
			return ((TElOfficeBinaryCustomSignatureHandler)(temp));
		}
		catch (Exception )
		{
			object tempObj = temp;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			throw;
		}
	}

	/// <summary>
	/// Unlike the other lookups, the document format comes from the caller, so one method serves
	/// every format that uses OpenXML-style signature handlers. RelType is passed to
	/// IsSignatureTypeSupported as the signature type.
	/// </summary>
	internal static TElOfficeOpenXMLCustomSignatureHandler GetOpenXMLSignatureHandler(string RelType, TSBOfficeDocumentFormat DocumentFormat)
	{
		TElOfficeCustomSecurityHandler temp = null;
		int I;

		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if ((KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).IsSignatureTypeSupported(RelType, DocumentFormat))
				{
					temp = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).NewInstance();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		if (temp ==  null)
		{
			return null;
		}
		
		try
	{
			return ((TElOfficeOpenXMLCustomSignatureHandler)(temp));
		}
		catch (Exception )
		{
			object tempObj = temp;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			throw;
		}
	}
	
	/// <summary>
	/// Returns a new OpenDocument signature handler for SigType from the first prototype that
	/// accepts it, or null. A failed cast frees the instance and rethrows.
	/// </summary>
	internal static TElOpenOfficeCustomSignatureHandler GetOpenDocumentSignatureHandler(string SigType)
	{
		TElOfficeCustomSecurityHandler temp = null;
		int I;

		KnownSecurityHandlersSynchronizer.WaitToRead();
		try
	{
			for (I = 0; I <= KnownSecurityHandlers.Count - 1; I++)
			{
				if ((KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).IsSignatureTypeSupported(SigType, TSBOfficeDocumentFormat.OpenDocument))
				{
					temp = (KnownSecurityHandlers[I] as TElOfficeCustomSecurityHandler).NewInstance();
					break;
				}
			}
		}
		finally
		{
			KnownSecurityHandlersSynchronizer.Done();
		}
		
		if (temp ==  null)
		{
			return null;
		}
		
		try
	{
			return ((TElOpenOfficeCustomSignatureHandler)(temp));
		}
		catch (Exception )
		{
			object tempObj = temp;
			SBUtils.__Global.FreeAndNil(ref tempObj);
			throw;
		}
	}
}

public class Unit : __Global
{
}

/// <summary>
/// Base for a view of one signature inside an OpenXML package. It keeps a reference to the package
/// and to the signature handler.
/// </summary>
public abstract class TElOfficeOpenXMLSignatureView : TSBDisposableBase
{
	protected internal TElOfficeOpenXMLPackage FPackage;
	protected internal TElOfficeOpenXMLCustomSignatureHandler FSignatureHandler;
	
	/// <summary>
	/// Does not assign FSignatureHandler itself. It passes the value and this view to the package's
	/// AttachSignatureHandlerToSignatureView. A view built with a null package throws
	/// EElOfficeDocumentError instead.
	/// </summary>
	protected internal void SetSignatureHandler(TElOfficeOpenXMLCustomSignatureHandler Value)
	{
		if (FPackage ==  null)
			throw new EElOfficeDocumentError(733205, "The signature handler is not attached to a document");
		
		FPackage.AttachSignatureHandlerToSignatureView(Value, this);
	}
	
	public TElOfficeOpenXMLSignatureView(TElOfficeOpenXMLPackage APackage) : base()
	{
		FPackage = APackage;
		FSignatureHandler = null;
	}
	
	/// <summary>
	/// Only clears the references. Neither the package nor the handler is freed here.
	/// </summary>
	public override void Destroy()
	{
		FPackage = null;
		FSignatureHandler = null;
		base.Destroy();
	}
	
	#region Public properties
	public TElOfficeOpenXMLCustomSignatureHandler SignatureHandler
	{
		get { return FSignatureHandler; }
		set { SetSignatureHandler(value); }
	}

	public TElOfficeOpenXMLPackage Package
	{
		get { return FPackage; }
	}

	#endregion
}

/// <summary>
/// Root of the handler hierarchy. A registered instance acts as a prototype: NewInstance produces
/// the working copy, and the two virtual support checks decide which requests it serves. Both
/// checks return false here, so a subclass must override at least one of them to ever be picked by
/// a lookup.
/// </summary>
[ToolboxItem(false)]
public abstract class TElOfficeCustomSecurityHandler : TSBControlBase
{
	protected internal TElCustomCryptoProviderManager FCryptoProviderManager;

	protected internal abstract TElOfficeCustomSecurityHandler NewInstance();

	public abstract void Reset();

	protected internal string GetHandlerName()
	{
		return GetName();
	}
	
	protected internal virtual bool IsEncryptionVersionSupported(TSBOfficeVersion Version, TSBOfficeDocumentFormat DocumentFormat)
	{
		return false;
	}
	
	protected internal virtual bool IsSignatureTypeSupported(string SigType, TSBOfficeDocumentFormat DocumentFormat)
	{
		return false;
	}

	/// <summary>
	/// Virtual, so a subclass can act when a provider manager is assigned through the
	/// CryptoProviderManager property.
	/// </summary>
	protected internal virtual void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
	{
		FCryptoProviderManager = Value;
	}
	
	/// <summary>
	/// The returned name is the key that RegisterSecurityHandler, UnregisterSecurityHandler and
	/// FindSecurityHandlerClassByName compare with CompareStr.
	/// </summary>
	public virtual string GetName()
	{
		return "";
	}
	
	public TElOfficeCustomSecurityHandler(TSBComponentBase Owner) : base()
	{
	}
	
	public TElOfficeCustomSecurityHandler() : this((TSBComponentBase)(null))
	{
	}


	public string HandlerName
	{
		get { TElOfficeCustomSecurityHandler recv = this; return recv.GetHandlerName(); }
	}

	public TElCustomCryptoProviderManager CryptoProviderManager
	{
		get { return FCryptoProviderManager; }
		set { SetCryptoProviderManager(value); }
	}


	/// <summary>
	/// Each level overrides this to return its own MetaClass singleton.
	/// FindSecurityHandlerClassByName returns this value for the matched prototype.
	/// </summary>
	public virtual TElOfficeCustomSecurityHandler.MetaClass GetMetaClass() { return TElOfficeCustomSecurityHandler.MetaClass.fInstance; }

	#region Metaclass stuff
	public class MetaClass
	{
		internal static readonly MetaClass fInstance;

		public static MetaClass Instance { get { return fInstance; } }

		public virtual System.Type ActualType { get { return typeof(TElOfficeCustomSecurityHandler); } }

		static MetaClass()
		{
			fInstance = new MetaClass();
		}

		public virtual object @new(TSBComponentBase Owner)
		{
			throw new System.Exception("abstract method");
		}

		public virtual object @new()
		{
			throw new System.Exception("abstract method");
		}
	}
	#endregion
}

/// <summary>
/// Intermediate level for encryption handlers. It adds only its own MetaClass.
/// </summary>
[ToolboxItem(false)]
public abstract class TElOfficeCustomEncryptionHandler : TElOfficeCustomSecurityHandler
{

	public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass() { return TElOfficeCustomEncryptionHandler.MetaClass.fInstance; }

	protected internal TElOfficeCustomEncryptionHandler(TSBComponentBase Owner) : base(Owner)
	{
	}
	
	protected internal TElOfficeCustomEncryptionHandler()
	{
	}

	#region Metaclass stuff
	public new class MetaClass : TElOfficeCustomSecurityHandler.MetaClass
	{
		internal new static readonly MetaClass fInstance;

		public static new MetaClass Instance { get { return fInstance; } }

		public override System.Type ActualType { get { return typeof(TElOfficeCustomEncryptionHandler); } }

		static MetaClass()
		{
			fInstance = new MetaClass();
		}

		public override object @new(TSBComponentBase Owner)
		{
			throw new System.Exception("abstract method");
		}

		public override object @new()
		{
			throw new System.Exception("abstract method");
		}
	}
	#endregion
}

/// <summary>
/// Abstract members for binary compound-file encryption. Encryption data is loaded from and saved
/// to a stream for a given document type, and content is decrypted and encrypted block by block
/// after ResetBlock sets the block position.
/// </summary>
[ToolboxItem(false)]
public abstract class TElOfficeBinaryCustomEncryptionHandler : TElOfficeCustomEncryptionHandler
{
	protected internal abstract void LoadFromStream(System.IO.Stream Stream, TSBOfficeBinaryDocumentType DocumentType);
	
	protected internal abstract void SaveToStream(System.IO.Stream Stream, TSBOfficeBinaryDocumentType DocumentType);
	
	protected internal abstract bool CanEncrypt(TSBOfficeBinaryDocumentType DocumentType);
	
	protected internal abstract bool IsStreamEncrypted(string Path, TSBOfficeBinaryDocumentType DocumentType);
	
	protected internal abstract bool IsStreamEncryptedInEncryptionStream(string Path, TSBOfficeBinaryDocumentType DocumentType);
	
	protected internal abstract bool IsStorageEncryptedInEncryptionStream(string Path, TSBOfficeBinaryDocumentType DocumentType);
	
	protected internal abstract void ResetBlock(TSBOfficeBinaryDocumentType DocumentType, uint BlockNumber = 0u, bool AutoIncrementBlock = true);
	
	protected internal abstract void DecryptBlock(System.IO.Stream Source, System.IO.Stream Dest, long Count, bool IgnoreData = false);
	
	protected internal abstract void EncryptBlock(System.IO.Stream Source, System.IO.Stream Dest, long Count, bool IgnoreData = false);
	
	protected internal abstract TSBOfficeVersion GetEncryptionVersionInfo();


	public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass() { return TElOfficeBinaryCustomEncryptionHandler.MetaClass.fInstance; }

	protected internal TElOfficeBinaryCustomEncryptionHandler(TSBComponentBase Owner) : base(Owner)
	{
	}
	
	protected internal TElOfficeBinaryCustomEncryptionHandler()
	{
	}

	#region Metaclass stuff
	public new class MetaClass : TElOfficeCustomEncryptionHandler.MetaClass
	{
		internal new static readonly MetaClass fInstance;

		public static new MetaClass Instance { get { return fInstance; } }

		public override System.Type ActualType { get { return typeof(TElOfficeBinaryCustomEncryptionHandler); } }

		static MetaClass()
		{
			fInstance = new MetaClass();
		}

		public override object @new(TSBComponentBase Owner)
		{
			throw new System.Exception("abstract method");
		}

		public override object @new()
		{
			throw new System.Exception("abstract method");
		}
	}
	#endregion
}

/// <summary>
/// Abstract members for OpenXML encryption. Encryption info is loaded and saved separately from the
/// encrypted package, and whole streams are encrypted and decrypted. Transform info is written to
/// its own stream.
/// </summary>
[ToolboxItem(false)]
public abstract class TElOfficeOpenXMLCustomEncryptionHandler : TElOfficeCustomEncryptionHandler
{
	protected internal abstract void LoadFromStream(System.IO.Stream Stream);
	
	protected internal abstract void SaveToStream(System.IO.Stream Stream);
	
	protected internal abstract void DecryptStream(System.IO.Stream Source, System.IO.Stream Dest);
	
	protected internal abstract void EncryptStream(System.IO.Stream Source, System.IO.Stream Dest);
	
	protected internal abstract TSBOfficeVersion GetEncryptionVersionInfo();
	
	protected internal abstract void WriteEncryptionTransformInfo(System.IO.Stream Stream);


	public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass() { return TElOfficeOpenXMLCustomEncryptionHandler.MetaClass.fInstance; }

	protected internal TElOfficeOpenXMLCustomEncryptionHandler(TSBComponentBase Owner) : base(Owner)
	{
	}
	
	protected internal TElOfficeOpenXMLCustomEncryptionHandler()
	{
	}

	#region Metaclass stuff
	public new class MetaClass : TElOfficeCustomEncryptionHandler.MetaClass
	{
		internal new static readonly MetaClass fInstance;

		public static new MetaClass Instance { get { return fInstance; } }

		public override System.Type ActualType { get { return typeof(TElOfficeOpenXMLCustomEncryptionHandler); } }

		static MetaClass()
		{
			fInstance = new MetaClass();
		}

		public override object @new(TSBComponentBase Owner)
		{
			throw new System.Exception("abstract method");
		}

		public override object @new()
		{
			throw new System.Exception("abstract method");
		}
	}
	#endregion
}

/// <summary>
/// Abstract members for OpenDocument encryption. Settings are read from the package manifest, and
/// each stream is encrypted or decrypted using the manifest file entry it belongs to.
/// </summary>
[ToolboxItem(false)]
public abstract class TElOpenOfficeCustomEncryptionHandler : TElOfficeCustomEncryptionHandler
{
	protected internal abstract void LoadFromManifest(TElOpenOfficeXMLManifest Manifest, TElOpenOfficePackage Package);
	
	protected internal abstract void DecryptStream(System.IO.Stream Source, System.IO.Stream Dest, TElOpenOfficeXMLManifestFileEntry FileEntry);
	
	protected internal abstract void EncryptStream(System.IO.Stream Source, System.IO.Stream Dest, TElOpenOfficeXMLManifestFileEntry FileEntry);


	public override TElOfficeCustomSecurityHandler.MetaClass GetMetaClass() { return TElOpenOfficeCustomEncryptionHandler.MetaClass.fInstance; }

	protected internal TElOpenOfficeCustomEncryptionHandler(TSBComponentBase Owner) : base(Owner)
	{
	}
	
	protected internal TElOpenOfficeCustomEncryptionHandler()
	{
	}

	#region Metaclass stuff
	public new class MetaClass : TElOfficeCustomEncryptionHandler.MetaClass
	{
		internal new static readonly MetaClass fInstance;

		public static new MetaClass Instance { get { return fInstance; } }

		public override System.Type ActualType { get { return typeof(TElOpenOfficeCustomEncryptionHandler); } }

		static MetaClass()
		{
			fInstance = new MetaClass();
		}

		public override object @new(TSBComponentBase Owner)
		{
			throw new System.Exception("abstract method");
		}

		public override object @new()
		{
			throw new System.Exception("abstract method");
		}
	}
	#endregion
}
}
