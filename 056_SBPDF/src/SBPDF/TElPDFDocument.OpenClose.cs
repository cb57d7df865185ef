/*
 * Reads a PDF from a caller's stream into an in-memory object model, exposes entries of its
 * trailer and catalog, and writes the result back on close. OpenDocument copies the source into a
 * temporary stream and parses it from there. FOpened, FStream, FTempStream and FRealStream are set
 * on open and cleared on close. CloseDocument chooses between appending a revision and
 * reassembling the whole file, re-encrypts where needed, and saves once per new signature entry.
 * It then copies the temporary stream over the caller's stream. SetDecryptionMode must be called
 * before Open, and Encrypt or SignAndEncrypt before any signature entry is calculated.
 */
using System;
using System.IO;

using SBDC;
using SBDCSec;
using SBRDN;
using SBStringList;
using SBUtils;
using SBPDFCore;
using SBPDFUtils;
using static SBUtils.__Global;
using static SBStreams.__Global;
using static SBRandom.__Global;
using static SBPDFUtils.__Global;
namespace SBPDF
{
public partial class TElPDFDocument : TSBControlBase
{
    /// <summary>
    /// Bridges a typed field to the non-generic SBUtils FreeAndNil, which takes an object by
    /// reference. The caller's field is then assigned whatever that call leaves in the temporary.
    /// </summary>
    private static void FreeAndNil<T>(ref T Obj) where T : class
    {
        object tmp = Obj;
        SBUtils.__Global.FreeAndNil(ref tmp);
        Obj = (T)tmp;
    }

    /// <summary>
    /// Returns the trailer's ID array, creating and storing one when the entry is absent. An
    /// encrypted document without ID yields null and gets no new entry. An ID of any other type
    /// raises error 720972.
    /// </summary>
    protected internal TElPDFArray GetDocumentID()
    {
        TElPDFArray Result = default(TElPDFArray);
        var _with1 = FPDFFile.Trailer;
        TElPDFObject tmp = _with1.GetItemByName("ID");
        if ((tmp != null) && tmp is TElPDFArray) {
            Result = tmp as TElPDFArray;
        } else if (tmp is null) {
            if (FEncrypted) {
                Result = null;
                return Result;
            }

            // The generated array is stored in the trailer, so later calls find and return this
            // same object instead of generating again.
            tmp = new TElPDFArray(FPDFFile);
            GenerateDocumentID(tmp as TElPDFArray);
            _with1.SetItemByName("ID", tmp);
            Result = tmp as TElPDFArray;
        } else {
            throw new EElPDFDocumentError(720972, "Invalid document ID");
        }
        return Result;
    }
    
    protected internal int GetDocumentVersion()
    {
        int Result = 0;
        Result = FPDFFile.Version;
        return Result;
    }
    
    /// <summary>
    /// One calculated signature entry is enough to refuse the change; entries added but not yet
    /// calculated do not block it.
    /// </summary>
    protected internal void SetDocumentVersion(int Version)
    {
        int i = 0;
        for (i = 0; i <= FSignatureEntries.Count - 1; i++) {
            if ((FSignatureEntries[i] as TElPDFSignature).FCalculated) {
                throw new EElPDFDocumentError(720979, "Cannot modify version in signed document");
            }
        }
        
        FPDFFile.Version = Version;
    }
    
    protected internal TElPDFArray GetDocumentRoot()
    {
        TElPDFArray Result = default(TElPDFArray);
        Result = FPDFFile.Root;
        return Result;
    }

    protected internal int GetSignatureEntryCount()
    {
        int Result = 0;
        Result = FSignatureEntries.Count;
        return Result;
    }
    
    /// <summary>
    /// For an encrypted document, the trailer's Encrypt entry is followed through its reference
    /// and, if it resolves to a dictionary, handed with the new handler to
    /// ExtractEncryptionInformation. A direct, non-reference Encrypt value is skipped. The handler
    /// is then stored and linked back to this document.
    /// </summary>
    protected internal void SetHandler(TElPDFSecurityHandler Value)
    {
        TElPDFObject EncryptInfo = default(TElPDFObject);
        TElPDFDictionary EncryptDict = default(TElPDFDictionary);
        if (Encrypted) {
            var _with2 = FPDFFile.Trailer;
            EncryptInfo = _with2.GetItemByName("Encrypt");
            if ((EncryptInfo is object) && (EncryptInfo is TElPDFRef) && (((TElPDFRef)EncryptInfo).Obj is object)) {
                EncryptInfo = ((TElPDFRef)EncryptInfo).Obj.Obj;
                if ((EncryptInfo is object) && (EncryptInfo is TElPDFDictionary)) {
                    EncryptDict = EncryptInfo as TElPDFDictionary;
                    ExtractEncryptionInformation(EncryptDict, Value);
                }
            }
        }


        FHandler = Value;
        Value.FDocument = this;
    }
    
    /// <summary>
    /// Writes the object count into the trailer's Size entry. Example: SetObjectCount(12) on a
    /// trailer without Size adds a numeric Size of 12. If Size exists with a non-numeric type,
    /// nothing is written.
    /// </summary>
    protected internal void SetObjectCount(int Value)
    {
        var _with3 = FPDFFile.Trailer;
        var obj = _with3.GetItemByName("Size");
        if (obj is null) {
            obj = new TElPDFReal(FPDFFile);
            _with3.Add(SBUtils.__Global.BytesOfString("Size"), obj);
        }
        if (obj is TElPDFReal) {
            ((TElPDFReal)obj).IntValue = Value;
        }
    }
    
    /// <summary>
    /// Walks trailer Root to the catalog, then Pages, then the first element of Kids, each step
    /// through a resolved reference. That first Kids element is returned as found, without
    /// descending further. Only a bad Root raises error 720970; a missing Pages, an empty Kids or
    /// an unexpected type on a later step just gives null.
    /// </summary>
    protected internal TElPDFDictionary GetFirstPage()
    {
        TElPDFDictionary Result = default(TElPDFDictionary);
        TElPDFObject tmp = default(TElPDFObject);
        Result = null;
        var _with4 = FPDFFile.Trailer;
        tmp = _with4.GetItemByName("Root");
        if ((tmp is TElPDFRef) && (((TElPDFRef)tmp).Obj is object) && (((TElPDFRef)tmp).Obj.Obj is TElPDFDictionary)) {
            tmp = ((TElPDFRef)tmp).Obj.Obj;
            tmp = ((TElPDFDictionary)tmp).GetItemByName("Pages");
            if ((tmp is TElPDFRef) && (((TElPDFRef)tmp).Obj is object) && (((TElPDFRef)tmp).Obj.Obj is TElPDFDictionary)) {
                tmp = SBPDFCore.__Global.GetArrayObjectFromDictionary(((TElPDFRef)tmp).Obj.Obj as TElPDFDictionary, "Kids", false);
                if ((tmp is object) && ((TElPDFArray)tmp).Count > 0L) {
                    tmp = ((TElPDFArray)tmp)[0L];
                    if ((tmp is TElPDFRef) && (((TElPDFRef)tmp).Obj is object) && (((TElPDFRef)tmp).Obj.Obj is TElPDFDictionary)) {
                        Result = ((TElPDFRef)tmp).Obj.Obj as TElPDFDictionary;
                    }
                }
            }
        } else {
            throw new EElPDFDocumentError(720970, "Invalid ROOT entry");
        }
        
        return Result;
    }
    
    /// <summary>
    /// Resolves Root through any chain of references. The result must be a dictionary or error
    /// 720973 is raised; a trailer without Root gives null rather than an error.
    /// </summary>
    protected internal TElPDFDictionary GetDocumentCatalog()
    {
        TElPDFDictionary Result = default(TElPDFDictionary);
        TElPDFObject Catalog = default(TElPDFObject);
        Catalog = FPDFFile.Trailer.GetItemByName("Root");
        if ((Catalog is object)) {
            while ((Catalog is TElPDFRef) && ((TElPDFRef)Catalog).Obj is object) Catalog = ((TElPDFRef)Catalog).Obj.Obj;
            if (!(Catalog is TElPDFDictionary)) {
                throw new EElPDFDocumentError(720973, "Invalid document ({0})", "Bad document catalog");
            }

            Result = Catalog as TElPDFDictionary;
        } else {
            Result = null;
        }
        
        return Result;
    }
    
    /// <summary>
    /// Uses the same resolution as GetDocumentCatalog for the optional Info entry: missing Info
    /// gives null, and a resolved non-dictionary raises 720974.
    /// </summary>
    protected internal TElPDFDictionary GetDocumentInfoDictionary()
    {
        TElPDFDictionary Result = default(TElPDFDictionary);
        TElPDFObject Info = default(TElPDFObject);
        Info = FPDFFile.Trailer.GetItemByName("Info");
        if ((Info is object)) {
            while ((Info is TElPDFRef) && ((TElPDFRef)Info).Obj is object) Info = ((TElPDFRef)Info).Obj.Obj;
            if (!(Info is TElPDFDictionary)) {
                throw new EElPDFDocumentError(720974, "Invalid document ({0})", "Bad information dictionary");
            }

            Result = Info as TElPDFDictionary;
        } else {
            Result = null;
        }
        
        return Result;
    }
    
    /// <summary>
    /// Never throws on a bad value. It returns null for a missing catalog, a missing Names entry,
    /// or a value that does not resolve to a dictionary.
    /// </summary>
    protected internal TElPDFDictionary GetDocumentNameDictionary()
    {
        TElPDFDictionary Result = default(TElPDFDictionary);
        TElPDFDictionary DocumentCatalog = default(TElPDFDictionary);
        TElPDFObject Names = default(TElPDFObject);
        Result = null;
        DocumentCatalog = GetDocumentCatalog();
        if ((DocumentCatalog is object)) {
            Names = SBPDFCore.__Global.GetDictionaryObjectFromDictionary(DocumentCatalog, "Names", false);
            if ((Names is object)) {
                while ((Names is TElPDFRef) && ((TElPDFRef)Names).Obj is object) Names = ((TElPDFRef)Names).Obj.Obj;
                if ((Names is TElPDFDictionary)) {
                    Result = Names as TElPDFDictionary;
                }
            }
        }
        
        return Result;
    }
    
    /// <summary>
    /// Resolves the catalog's Pages entry through references. It gives null when the catalog or the
    /// entry is missing, and raises 720975 when the resolved value is not an array.
    /// </summary>
    protected internal TElPDFArray GetDocumentPages()
    {
        TElPDFArray Result = default(TElPDFArray);
        TElPDFDictionary DocumentCatalog = default(TElPDFDictionary);
        TElPDFObject Pages = default(TElPDFObject);
        Result = null;
        DocumentCatalog = GetDocumentCatalog();
        if ((DocumentCatalog is object)) {
            Pages = DocumentCatalog.GetItemByName("Pages");
            if ((Pages is object)) {
                while ((Pages is TElPDFRef) && ((TElPDFRef)Pages).Obj is object) Pages = ((TElPDFRef)Pages).Obj.Obj;
                if (!(Pages is TElPDFArray)) {
                    throw new EElPDFDocumentError(720975, "Invalid document ({0})", "Invalid pages dictionary");
                }

                Result = Pages as TElPDFArray;
            }
        }
        
        return Result;
    }
    
    /// <summary>
    /// Follows the same pattern for Requirements: null when absent, and error 720976 when the
    /// resolved value is not an array.
    /// </summary>
    protected internal TElPDFArray GetDocumentRequirementsArray()
    {
        TElPDFArray Result = default(TElPDFArray);
        TElPDFDictionary DocumentCatalog = default(TElPDFDictionary);
        TElPDFObject Requirements = default(TElPDFObject);
        Result = null;
        DocumentCatalog = GetDocumentCatalog();
        if ((DocumentCatalog is object)) {
            Requirements = DocumentCatalog.GetItemByName("Requirements");
            if ((Requirements is object)) {
                while ((Requirements is TElPDFRef) && ((TElPDFRef)Requirements).Obj is object) Requirements = ((TElPDFRef)Requirements).Obj.Obj;
                if (!(Requirements is TElPDFArray)) {
                    throw new EElPDFDocumentError(720976, "Invalid document ({0})", "Invalid requirements dictionary");
                }

                Result = Requirements as TElPDFArray;
            }
        }
        
        return Result;
    }
    
    /// <summary>
    /// Unlike GetDocumentNameDictionary, a Names value that does not resolve to a dictionary raises
    /// 720977 instead of returning null.
    /// </summary>
    protected internal TElPDFDictionary GetDocumentNames()
    {
        TElPDFDictionary Result = default(TElPDFDictionary);
        TElPDFDictionary Catalog = default(TElPDFDictionary);
        TElPDFObject Names = default(TElPDFObject);
        Result = null;
        Catalog = GetDocumentCatalog();
        if ((Catalog is object)) {
            Names = Catalog.GetItemByName("Names");
            if ((Names is object)) {
                while ((Names is TElPDFRef)) Names = ((TElPDFRef)Names).Obj.Obj;
                if (!(Names is TElPDFDictionary)) {
                    throw new EElPDFDocumentError(720977, "Invalid document ({0})", "Invalid names dictionary");
                }

                Result = Names as TElPDFDictionary;
            }
        }
        
        return Result;
    }
    
    protected internal bool GetEncrypted()
    {
        bool Result = false;
        Result = FEncrypted;
        return Result;
    }
    
    /// <summary>
    /// Any entry counts, calculated or not, so a newly added signature makes the document report as
    /// signed before Close computes it.
    /// </summary>
    protected internal bool GetSigned()
    {
        bool Result = false;
        Result = FSignatureEntries.Count > 0;
        return Result;
    }
    
    protected internal int GetDocumentRequirementCount()
    {
        int Result = 0;
        Result = FDocumentRequirements.Count;
        return Result;
    }
    
    protected internal int GetPageInfoCount()
    {
        int Result = 0;
        Result = FPageInfos.Count;
        return Result;
    }
    
    protected internal int GetEmptySignatureFieldCount()
    {
        int Result = 0;
        Result = FEmptySigFields.Count;
        return Result;
    }
    
    protected internal int GetAttachedFileCount()
    {
        int Result = 0;
        Result = FAttachedFiles.Count;
        return Result;
    }
    
    /// <summary>
    /// Rejected while FOpened is set, so the mode read by CloseDocument is the one in force when
    /// the document was opened.
    /// </summary>
    protected internal void SetDecryptionMode(short Value)
    {
        if (FOpened) {
            throw new EElPDFDocumentError(720980, "Cannot change DecryptionMode property for opened document");
        }

        FDecryptionMode = Value;
    }

    /// <summary>
    /// Runs a full Close(true) with the async method, parameters and user data in place, and
    /// returns whatever FAsyncState holds afterwards. If no document is open, Close returns at once
    /// and the current FAsyncState is returned unchanged. The finally block clears FAsyncMode and
    /// releases the user data even when Close throws, so a later plain Close does not run in async
    /// mode.
    /// </summary>
    protected internal TElDCAsyncState InternalInitiateAsyncOperation(TSBDCAsyncSignMethod AsyncSignMethod, TElDCParameters Pars, byte[] UserData)
    {
        TElDCAsyncState Result = default(TElDCAsyncState);
        FAsyncMode = true;
        FAsyncSignMethod = AsyncSignMethod;
        FAsyncPars = Pars;
        // A clone is stored, so the release in the finally block never touches the caller's array.
        FAsyncUserData = CloneArray(UserData);
        try {
            Close(true);
            Result = FAsyncState;
        } finally {
            FAsyncMode = false;
            ReleaseArray(ref FAsyncUserData);
        }
        return Result;
    }
            
    /// <summary>
    /// Indexed getters accept 0 to Count-1 only. For example, with two entries, index 2 or -1
    /// raises EElPDFError 720899 carrying the index.
    /// </summary>
    public TElPDFSignature GetSignatureEntry(int Index)
    {
        TElPDFSignature Result = default(TElPDFSignature);
        if (Index >= 0 && Index < FSignatureEntries.Count) {
            Result = FSignatureEntries[Index] as TElPDFSignature;
        } else {
            throw new EElPDFError(720899, "Index out of bounds ({0})", Index);
        }
        
        return Result;
    }

    public TElPDFRequirement GetDocumentRequirement(int Index)
    {
        TElPDFRequirement Result = default(TElPDFRequirement);
        if (Index >= 0 && Index < FDocumentRequirements.Count) {
            Result = FDocumentRequirements[Index] as TElPDFRequirement;
        } else {
            throw new EElPDFError(720899, "Index out of bounds ({0})", Index);
        }
        
        return Result;
    }

    public TElPDFPageInfo GetPageInfo(int Index)
    {
        TElPDFPageInfo Result = default(TElPDFPageInfo);
        if (Index >= 0 && Index < FPageInfos.Count) {
            Result = FPageInfos[Index] as TElPDFPageInfo;
        } else {
            throw new EElPDFError(720899, "Index out of bounds ({0})", Index);
        }
        
        return Result;
    }

    public TElPDFSignatureInfo GetEmptySignatureField(int Index)
    {
        TElPDFSignatureInfo Result = default(TElPDFSignatureInfo);
        if (Index >= 0 && Index < FEmptySigFields.Count) {
            Result = FEmptySigFields[Index] as TElPDFSignatureInfo;
        } else {
            throw new EElPDFError(720899, "Index out of bounds ({0})", Index);
        }
        
        return Result;
    }

    public TElPDFFileAttachment GetAttachedFile(int Index)
    {
        TElPDFFileAttachment Result = default(TElPDFFileAttachment);
        if (Index >= 0 && Index < FAttachedFiles.Count) {
            Result = FAttachedFiles[Index] as TElPDFFileAttachment;
        } else {
            throw new EElPDFError(720899, "Index out of bounds ({0})", Index);
        }
        
        return Result;
    }
    /// <summary>
    /// Creates every list and an empty TElPDFFile with no stream attached; nothing is read until
    /// Open. Security handlers are activated by default, compression is off, and the decryption
    /// mode starts at 0.
    /// </summary>
    public TElPDFDocument() : base()
    {
        FSignatureEntries = new ArrayList();
        FRemovedSignatures = new ArrayList();
        FPDFFile = new TElPDFFile(null);
        FStream = null;
        FHandler = null;
        FUsedSignatureNames = new TElStringList();
        FLinearized = false;
        FActivateSecurityHandlers = true;
        FOwnActivatedSecurityHandlers = false;
        FActivatedSecurityHandlers = new ArrayList();
        FEncrypted = false;
        FDecrypted = false;
        FDecryptedObjectsCount = 0;
        FSignAndEncrypt = false;
        FOpened = false;
        FRealStream = null;
        FTempStream = null;
        FDestroyTempStream = false;
        FDocumentRequirements = new ArrayList();
        FPageInfos = new ArrayList();
        FCompress = false;
        FEmptySigFields = new ArrayList();
        FAttachedFiles = new ArrayList();
        FRemovedAttachedFiles = new ArrayList();
        FAssemblyOptions = 1;
        FSignatureUpdatePerformed = false;
        FDocChangedBySecHandler = false;
        FDecryptionMode = 0;
        FAsyncMode = false;
        FAsyncSignMethod = default(TSBDCAsyncSignMethod);
        FAsyncPars = null;
        FAdobe8Compatibility = true;
        FExtractSignaturesFromPages = true;
        FLegalContentAttestation = new TElPDFLegalContentAttestation();
        FSignatureCustomDataName = "MivaZo.SecureBlackbox.AttachedData";
        FLastObjectNum = 0;
        FAsyncState = null;
        FDSSRevocationInfo = new TElPDFPublicKeyRevocationInfo();
    }

    /// <summary>
    /// Closes without saving, so an open document releases its streams and leaves the caller's
    /// stream unwritten. Each list is emptied by its Clear method before the list object is freed,
    /// and the event handlers are dropped.
    /// </summary>
    public override void Destroy()
    {
        // This must come before FPDFFile is freed, because CloseDocument clears
        // FPDFFile.FOnProgress.
        Close(false);
        FreeAndNil(ref FPDFFile);
        ClearSignatures();
        FreeAndNil(ref FSignatureEntries);
        ClearRemovedSignatures();
        FreeAndNil(ref FRemovedSignatures);
        FreeAndNil(ref FUsedSignatureNames);
        ClearActivatedSecurityHandlers();
        FreeAndNil(ref FActivatedSecurityHandlers);
        ClearDocumentRequirements();
        FreeAndNil(ref FDocumentRequirements);
        ClearPageInfos();
        FreeAndNil(ref FPageInfos);
        ClearEmptySignatureFields();
        FreeAndNil(ref FEmptySigFields);
        ClearAttachedFiles();
        FreeAndNil(ref FAttachedFiles);
        FreeAndNil(ref FRemovedAttachedFiles);
        FOnProgress = null;
        FOnBeforeSign = null;
        FreeAndNil(ref FLegalContentAttestation);
        FreeAndNil(ref FDSSRevocationInfo);
        ReleaseString(ref FSignatureCustomDataName);
        FAsyncState = null;
        base.Destroy();
    }

    /// <summary>
    /// Parses the handler's async data as a set of OID and value pairs. It returns a copy of the
    /// value of the first pair whose OID equals SB_OID_DC_PDF_USER_DATA, or an empty array when
    /// there is no match.
    /// </summary>
    public static byte[] ExtractAdditionalDataFromAsyncState(TElPDFSecurityHandler Handler, TElDCAsyncState State)
    {
        byte[] Result;
        byte[] AsyncData = default(byte[]);
        TElRelativeDistinguishedName Parser = default(TElRelativeDistinguishedName);
        int i = 0;
        Result = EmptyArray();
        AsyncData = Handler.ExtractAsyncData(State);
        Parser = new TElRelativeDistinguishedName();
        try {
            // Null or empty data skips parsing, so Parser.Count stays zero, the loop is skipped
            // and the empty result is returned.
            if (AsyncData != null && AsyncData.Length > 0) {
                Parser.LoadFromBuffer(AsyncData, 0, AsyncData.Length, false);
            }
            // Only the search loop is wrapped: an error there is rethrown as is when
            // DefaultExceptionHandler returns true, and otherwise replaced by error 721211. Errors
            // from LoadFromBuffer pass through unchanged.
            try {
                for (i = 0; i <= Parser.Count - 1; i++) {
                    if (CompareContent(Parser.get_OIDs(i), __Global.SB_OID_DC_PDF_USER_DATA)) {
                        // The value is cloned because the parser is freed in the finally block
                        // before the result is returned.
                        Result = CloneArray(Parser.get_Values(i));
                        break;
                    }
                }
            } catch (Exception E)
            {
                if (DefaultExceptionHandler(E)) throw;
                throw new EElPDFError(721211, "Bad asynchronous operation state");
            }
        } finally {
            FreeAndNil(ref Parser);
            ReleaseArray(ref AsyncData);
        }
        
        return Result;
    }
    
    public void Open(Stream Stream)
    {
        // The licence checks run first; a missing package raises EElLicenseError before any stream
        // is read.
        CheckLicenseKey(32);
        if (!SwSPackageIncluded(5)) {
            throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
        }
        OpenDocument(Stream);
    }

    /// <summary>What Open does once the licence is checked.</summary>
    internal void OpenDocument(Stream Stream)
    {
        if (GetTimeLen() != 1){
            TickCounter();
        }
        // The random generator is seeded with an empty array both on open and on close.
        SBRndSeed(EmptyArray());
        Reset();
        CreateTemporaryStream();
        // Parsing works on this temporary copy only; the caller's stream is not written until
        // Close(true).
        CopyStream(Stream, FTempStream, 0);
        FStream = FTempStream;
        // On a failed load, FStream is cleared and the exception rethrown. FRealStream and FOpened
        // stay unset, so a following Close returns at once.
        try	{
            LoadFromStream(FStream, 0);
        }
        catch  {
            FStream = null;
            throw;
        }
        // Only after a successful load is the caller's stream remembered and the document marked
        // open.
        FRealStream = Stream;
        FOpened = true;
    }

    public void Close(bool Save)
    {
        // With nothing open, Close returns before any licence check, so repeated calls do nothing.
        if (!FOpened)
            return;
        CheckLicenseKey(32);
        if (!SwSPackageIncluded(5)) {
            throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
        }
        CloseDocument(Save);
    }

    /// <summary>What Close does once the licence is checked.</summary>
    internal void CloseDocument(bool Save)
    {
        TElPDFObject Prev = default(TElPDFObject);
        ArrayList PreviousList = default(ArrayList);
        int VersionIndex = 0;
        int i = 0;
        bool UpdateRequired = false;
        bool UpdateAll = false;
        bool DocumentChanged = false;
        bool Decrypt = false;
        bool ResignRequired = false;
        SBRndSeed(EmptyArray());
        // When Save is false, nothing is assembled and the caller's stream is left as it was. Only
        // the stream references are released.
        if (Save) {
            // Once a signature update has been performed, assembling is replaced by
            // RefreshUpdatedSignatures.
            if (!FSignatureUpdatePerformed) {
                FPDFFile.OnProgress += new TSBPDFProgressEvent(HandlePDFFileProgress);
                UpdateRequired = false;
                // If any entry is already calculated, the existing signed bytes are kept and
                // changes are appended; otherwise the file may be rebuilt.
                if ((FSignatureEntries.Count > 0) | (FRemovedSignatures.Count > 0)) {
                    DocumentChanged = false;
                    for (i = 0; i <= FSignatureEntries.Count - 1; i++) {
                        if ((FSignatureEntries[i] as TElPDFSignature).FCalculated) {
                            DocumentChanged = true;
                            break;
                        }
                    }

                    if (DocumentChanged) {
                        FPDFFile.AssembleType = TPDFAssembleType.atAppendChanges;
                    } else {
                        FPDFFile.AssembleType = TPDFAssembleType.atReassemble;
                    }
                    // UpdateRequired marks that at least one entry still needs its signature
                    // computed.
                    for (i = 0; i <= FSignatureEntries.Count - 1; i++) {
                        if (!(FSignatureEntries[i] as TElPDFSignature).FCalculated) {
                            UpdateRequired = true;
                            break;
                        }
                    }

                    // Only the first entry's type is checked. With pending work and type 2, the
                    // document must pass DocumentSupportsMDP, or error 720968 is raised, and it is
                    // normalized before signing.
                    if (UpdateRequired && (FSignatureEntries[0] as TElPDFSignature).SignatureType == 2) {
                        if (!DocumentSupportsMDP()) {
                            throw new EElPDFDocumentError(720968, "Unsupported document format");
                        }

                        NormalizeDocumentForMDP();
                    }
                    // Unless signing and encrypting, any signature forces append mode. Trace: one
                    // new uncalculated entry first gives atReassemble above, then atAppendChanges
                    // here.
                    if (!FSignAndEncrypt && (FSignatureEntries.Count > 0)) {
                        FPDFFile.AssembleType = TPDFAssembleType.atAppendChanges;
                    }
                } else {
                    FPDFFile.AssembleType = TPDFAssembleType.atReassemble;
                    DocumentChanged = false;
                }
                // The result of RefreshAttachedFiles is kept to decide below whether
                // BeforeCalcSignatures must run in append mode.
                UpdateAll = RefreshAttachedFiles();
                // A reassembled file is written whole, so the trailer's Prev link to earlier
                // cross-reference data is dropped.
                if (FPDFFile.AssembleType == TPDFAssembleType.atReassemble) {
                    Prev = FPDFFile.Trailer.GetItemByName("Prev");
                    if (Prev is object) {
                        FPDFFile.Trailer.Remove(Prev);
                    }

                    // Without signatures or removed signatures, this is the only write. Otherwise
                    // saving happens inside the per-signature loop below.
                    if ((FSignatureEntries.Count == 0) & (FRemovedSignatures.Count == 0)) {
                        FPDFFile.Save();
                    }
                }

                // For a decrypted document, Decrypt is set when a signature is still pending, or
                // always in decryption mode 2.
                Decrypt = false;
                if (FDecrypted) {
                    for (i = 0; i <= FSignatureEntries.Count - 1; i++) {
                        if (!(FSignatureEntries[i] as TElPDFSignature).FCalculated) {
                            Decrypt = true;
                            break;
                        }
                    }

                    if (!Decrypt && FDecryptionMode == 2) {
                        Decrypt = true;
                    }
                }

                if (Decrypt) {
                    // Re-encryption is allowed only in mode 2. Trace: a decrypted document with a
                    // new signature in mode 0 sets Decrypt true and raises 721173 here.
                    if (FDecryptionMode != 2) {
                        throw new EElPDFDocumentError(721173, "Invalid decryption mode");
                    }

                    // Content is re-encrypted in two EnumerateStringsAndStreams passes with
                    // different flags; the second starts at FDecryptedObjectsCount.
                    EnumerateStringsAndStreams(EncryptCallback, true, false, 0, false, null, false);
                    EnumerateStringsAndStreams(EncryptCallback, false, true, FDecryptedObjectsCount, true, null, false);
                }

                // Both conditions below are checked separately, so BeforeCalcSignatures can run
                // twice when both hold.
                if (FPDFFile.AssembleType == TPDFAssembleType.atAppendChanges && UpdateAll) {
                    BeforeCalcSignatures(true, Decrypt);
                }

                if (FPDFFile.AssembleType == TPDFAssembleType.atAppendChanges && FDocChangedBySecHandler) {
                    BeforeCalcSignatures(true, Decrypt);
                }

                ResignRequired = FSignatureEntries.Count > 0 && (FSignatureEntries[0] as TElPDFSignature).FCalculated;
                // Falls back to reassembly from append mode in two cases. The first is an
                // encrypted or decrypted document that is not being re-encrypted. The second is a
                // file that prompts reassembly while its first entry is not already calculated.
                // Prev is removed again and BeforeCalcSignatures rerun for the new mode.
                if ((((FSignAndEncrypt || FDecrypted) && !Decrypt) || (FPDFFile.PromptReassemble && !ResignRequired)) && FPDFFile.AssembleType == TPDFAssembleType.atAppendChanges) {
                    // With Decrypt true, this branch is reachable only through the
                    // PromptReassemble condition; the stream decrypt handler is then detached from
                    // FPDFFile.
                    if (Decrypt) {
                        FPDFFile.OnDecryptStream -= DecryptCallback;
                    }

                    FPDFFile.AssembleType = TPDFAssembleType.atReassemble;
                    Prev = FPDFFile.Trailer.GetItemByName("Prev");
                    if (Prev is object) {
                        FPDFFile.Trailer.Remove(Prev);
                    }

                    BeforeCalcSignatures(true, Decrypt);
                }

                // Signatures marked for removal are taken out before the new ones are saved.
                RemoveDeletedSignatures();

                ArrayList rootRoot = null;
                PreviousList = new ArrayList();
                try {
                    // The pending entries are snapshotted and processed in order, with one Save
                    // each. Example: two new entries give two saves, with
                    // BeforeCalcSignatures(false, false) between them but not after the last.
                    for (i = 0; i <= FSignatureEntries.Count - 1; i++) {
                        if (!(FSignatureEntries[i] as TElPDFSignature).FCalculated) {
                            PreviousList.Add(FSignatureEntries[i]);
                        }
                    }
                    for (i = 0; i <= PreviousList.Count - 1; i++) {
                        if (UpdateRequired) {
                            // The current number of DocumentRoot entries is passed as the starting
                            // index to the decrypt and encrypt passes for this entry.
                            VersionIndex = (int)DocumentRoot.Count;

                            // For encrypted output, the catalog, its AcroForm dictionary and its
                            // Fields array are collected into rootRoot once and reused for later
                            // entries. They are passed to the passes that decrypt before and
                            // re-encrypt after signature precalculation.
                            if (FSignAndEncrypt || Decrypt) {
                                Prev = FPDFFile.Trailer.GetItemByName("Root");
                                if (Prev is object) {
                                    if (rootRoot is null) {
                                        rootRoot = new ArrayList();
                                        if ((Prev is TElPDFRef) && (((TElPDFRef)Prev).Obj is object)) {
                                            Prev = ((TElPDFRef)Prev).Obj.Obj;
                                        }

                                        rootRoot.Add(Prev);
                                        if (Prev is TElPDFDictionary) {
                                            Prev = ((TElPDFDictionary)Prev).GetItemByName("AcroForm");
                                            if ((Prev is TElPDFRef) && (((TElPDFRef)Prev).Obj is object) && ((TElPDFRef)Prev).Obj.Obj is TElPDFDictionary) {
                                                Prev = ((TElPDFRef)Prev).Obj.Obj;
                                                rootRoot.Add(Prev);
                                            }

                                            if (Prev is TElPDFDictionary) {
                                                Prev = ((TElPDFDictionary)Prev).GetItemByName("Fields");
                                                if ((Prev is TElPDFRef) && (((TElPDFRef)Prev).Obj is object) && ((TElPDFRef)Prev).Obj.Obj is TElPDFArray) {
                                                    rootRoot.Add(((TElPDFRef)Prev).Obj.Obj);
                                                }
                                            }
                                        }
                                    }
                                    EnumerateStringsAndStreams(DecryptCallback, true, true, VersionIndex, false, rootRoot, false);
                                }
                            }

                            // Precalculation runs before OnBeforeSign, so the handler sees the
                            // entry prepared but not yet saved.
                            PreCalculateSignatures(DocumentChanged);
                            if (FOnBeforeSign is object) {
                                FOnBeforeSign.Invoke(this, PreviousList[i] as TElPDFSignature);
                            }

                            if (FSignAndEncrypt || Decrypt) {
                                EnumerateStringsAndStreams(EncryptCallback, true, true, VersionIndex, true, rootRoot, false);
                            }
                        }

                        FPDFFile.Save();

                        if (UpdateRequired) {
                            // Actual signature data is inserted only after Save has produced the
                            // output. Marking the entry calculated makes later version changes and
                            // encryption calls refuse to modify the document.
                            InsertActualSignatureInformation(DocumentChanged);
                        }
                        (PreviousList[i] as TElPDFSignature).FCalculated = true;

                        if (i < PreviousList.Count - 1) {
                            BeforeCalcSignatures(false, false);
                        }
                    }
                } finally {
                    FreeAndNil(ref rootRoot);
                    FreeAndNil(ref PreviousList);
                }
            } else {
                RefreshUpdatedSignatures();
            }
            // The temporary stream is rewound, and the caller's stream is truncated and rewritten
            // from position zero. The caller's stream must therefore support SetLength, seeking
            // and writing.
            FTempStream.Position = 0;
            FRealStream.SetLength(0);
            FRealStream.Position = 0;
            CopyStream(FTempStream, FRealStream, 0);
        }
        // The temporary stream is freed only when FDestroyTempStream is set; otherwise FTempStream
        // keeps it.
        if (FDestroyTempStream) {
            FreeAndNil(ref FTempStream);
        }
        // These resets run only when the close completes; an exception above leaves the document
        // marked open.
        FRealStream = null;
        FPDFFile.FOnProgress = null;
        FStream = null;
        FOpened = false;
    }

    public void Encrypt()
    {
        // Any signature entry, including one not yet calculated, blocks plain encryption, as does
        // a prior signature update.
        if (Signed) {
            throw new EElPDFDocumentError(721167, "Cannot encrypt signed document");
        }

        if (FSignatureUpdatePerformed) {
            throw new EElPDFSignatureError(721175, "Cannot modify document after signature update");
        }
        InternalEncrypt();
    }

    /// <summary>
    /// Only calculated entries block this call, so one uncalculated signature may already be added;
    /// more than one entry raises 721172.
    /// </summary>
    public void SignAndEncrypt()
    {
        for (int i = 0; i <= FSignatureEntries.Count - 1; i++) {
            if ((FSignatureEntries[i] as TElPDFSignature).FCalculated) {
                throw new EElPDFDocumentError(721167, "Cannot encrypt signed document");
            }
        }

        if (FSignatureUpdatePerformed) {
            throw new EElPDFSignatureError(721175, "Cannot modify document after signature update");
        }
        if (FSignatureEntries.Count > 1) {
            throw new EElPDFDocumentError(721172, "Cannot sign and encrypt document with more than one signature.");
        }
        // The flag makes CloseDocument keep reassembly instead of forcing append mode, and makes
        // it encrypt content around signature calculation.
        FSignAndEncrypt = true;
        InternalEncrypt();
    }
}
}
