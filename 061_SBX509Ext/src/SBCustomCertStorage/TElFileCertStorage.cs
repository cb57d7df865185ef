/*
 * A certificate storage backed by one PKCS#7 file. The file is read once, on first use (on-demand
 * mode) or as soon as the file name or access type is set (immediate mode); FLoaded records that
 * it has been read. FCertificateList holds the storage's own certificate objects and is read and
 * written under FSharedResource's read and write calls. Bits of SaveOptions decide when Save
 * writes the list back: bit 1 on dispose, bit 2 before the file name changes, and bit 4 after each
 * Add, Remove or Clear. Naming a file that does not exist first writes an empty storage there.
 */
namespace SBCustomCertStorage {

using System;

using SBUtils;
using SBCryptoProv;
using SBX509;
using SBASN1;
using SBASN1Tree;

using System.ComponentModel;
[ToolboxItem(true)]
public class TElFileCertStorage : TElCustomCertStorage {
    /// <summary>
    /// A null or empty name turns loading and saving into no-ops.
    /// </summary>
    private string FFileName;
    private TSBDisposableObjectList FCertificateList = new TSBDisposableObjectList();
    /// <summary>
    /// Set only once a file has actually been read. An empty file name returns from LoadFromFile
    /// early and leaves it false, and an exception while reading skips the assignment.
    /// </summary>
    private bool FLoaded = false;
    private TSBFileCertStorageAccessType FAccessType = TSBFileCertStorageAccessType.csatOnDemand;
    /// <summary>
    /// Bit flags: 1 saves on dispose, 2 saves to the old file before the name changes, and 4 saves
    /// after each Add, Remove or Clear. For example, 5 saves on dispose and after every change.
    /// </summary>
    private short FSaveOptions = 0;
    /// <summary>
    /// Reads the whole file into a buffer sized from the stream length and hands it to
    /// LoadFromBufferPKCS7. The stream is closed in the finally block even when reading or parsing
    /// throws, and the exception then propagates with FLoaded still false.
    /// </summary>
    protected void LoadFromFile() {
        if ((FFileName == null) || (FFileName.Length == 0)) return;
        if (!FLoaded) {
            int BufLen;
            System.IO.Stream Stream = null;
            byte[] Buf = null;
            try {
                Stream = new System.IO.FileStream(FFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                BufLen = (int)Stream.Length;
                SBUtils.__Global.SetLength(ref Buf, BufLen);
                Stream.Read(Buf, 0, BufLen);
                LoadFromBufferPKCS7(Buf);
            }
            finally {
                if (Stream != null)
                    Stream.Close();
            }
        }

        FLoaded = true;
    }

    /// <summary>
    /// Triggers the lazy load, so the first call on an on-demand storage opens the file.
    /// </summary>
    protected override int GetCount() {
        if (!FLoaded)
            LoadFromFile();

        return ((System.Collections.ArrayList)FCertificateList).Count;
    }

    protected override TElX509Certificate GetCertificates(int Index) {
        if (!FLoaded)
            LoadFromFile();
        FSharedResource.WaitToRead();
        try {
            // An index at or past the end yields null rather than an exception.
            if (Index < ((System.Collections.ArrayList)FCertificateList).Count)
                return ((System.Collections.ArrayList)FCertificateList)[Index] as TElX509Certificate;
            else
                return null;
        } finally {
            FSharedResource.Done();
        }
    }

    /// <summary>
    /// The order matters here. The old file is saved first (when bit 2 is set), then the list is
    /// emptied, and only then is the name switched, so the old certificates are neither lost nor
    /// carried into the new file. Assigning the same name again does nothing.
    /// </summary>
    protected void SetFileName(string FileName) {
        if (SBUtils.__Global.CompareStr(FileName, FFileName) != 0) {
            bool B;
            // B is true only when bit 2 is set and a previous name exists. For example, with
            // SaveOptions 6 and an old name, 6 & 2 = 2 and the length is above 0, so Save writes
            // to the old file; on the very first assignment there is no old name, so nothing is
            // saved.
            if ((2 & FSaveOptions) == 2) {
                string TempValue = FFileName;
                int TempInt;
                if (TempValue != null)
                    TempInt = TempValue.Length;
                else
                    TempInt = 0;
                B = TempInt > 0;
            }
            else
                B = false;
            if (B)
                Save();

            InternalClear();
            FFileName = FileName;
            // Cleared so that the next access reads the new file.
            FLoaded = false;
            // A missing file is created empty. CreateEmptyStorage also marks the storage loaded,
            // so the Reload below clears and re-reads that empty file.
            if (!System.IO.File.Exists(FileName))
                CreateEmptyStorage();

            if (FAccessType == TSBFileCertStorageAccessType.csatImmediate)
                Reload();
        }
    }

    /// <summary>
    /// Switching to immediate loads at once if nothing has been read yet. Switching back to on
    /// demand leaves the current contents as they are.
    /// </summary>
    protected void SetAccessType(TSBFileCertStorageAccessType Value) {
        if (FAccessType != Value) {
            FAccessType = Value;
            if ((Value == TSBFileCertStorageAccessType.csatImmediate) && !FLoaded)
                LoadFromFile();
        }
    }

    /// <summary>
    /// Takes entries out from index 0 until the list is empty, holding the write lock throughout.
    /// It touches neither FLoaded nor the base storage.
    /// </summary>
    protected void InternalClear() {
        FSharedResource.WaitToWrite();
        try {
            while (((System.Collections.ArrayList)FCertificateList).Count > 0) {
                FCertificateList.Extract(((System.Collections.ArrayList)FCertificateList)[0]);
            }
        } finally {
            FSharedResource.Done();
        }
    }

    /// <summary>
    /// FLoaded is set before writing so that later reads use the now-empty list instead of trying
    /// to load. Any failure in SaveToFile surfaces as EElCertStorageException, and FLoaded stays
    /// true even then.
    /// </summary>
    protected void CreateEmptyStorage() {
        InternalClear();
        try {
            FLoaded = true;
            SaveToFile(FFileName);
        }
        catch {
            throw new EElCertStorageException("Unable to mount file storage");
        }
    }

    /// <summary>
    /// The save for bit 1 runs before the list is freed, so it still has the certificates to write.
    /// base.Dispose runs in the finally block even if Save throws. The list itself is freed only on
    /// the Disposing path, under the write lock.
    /// </summary>
    protected override void Dispose(bool Disposing) {
        if (!FDisposed) {
            try {
                if (((1 & FSaveOptions) == 1))
                    Save();
                if (Disposing) {
                FSharedResource.WaitToWrite();
                try {
                    // A ref parameter of type object cannot take the typed field directly, so the
                    // field goes through an object variable and is assigned back from it
                    // afterwards.
                    object TempObj = FCertificateList;
                    SBUtils.__Global.FreeAndNil(ref TempObj);
                    FCertificateList = TempObj as TSBDisposableObjectList;
                } finally {
                    FSharedResource.Done();
                }
                }
            }
            finally {
                base.Dispose(Disposing);
            }
        }
    }

    public TElFileCertStorage(System.ComponentModel.Component Owner):base(Owner) {
    }
    public TElFileCertStorage():this(null) {
    }

    /// <summary>
    /// Validates a certificate.
    /// </summary>
    public override TSBCertificateValidity Validate(TElX509Certificate Certificate, ref int Reason, DateTime ValidityMoment) {
        // Starts from cvInvalid with Reason 1, which is returned as is when nothing could be
        // loaded (for example, with no file name). Otherwise the base class decides.
        SBUtils.__Global.CheckLicenseKey();
        TSBCertificateValidity Result = TSBCertificateValidity.cvInvalid;
        Reason = 1;
        if (!FLoaded)
            LoadFromFile();
        if (!FLoaded)
            return Result;

        Result = base.Validate(Certificate, ref Reason, ValidityMoment);
        return Result;
    }

    /// <summary>
    /// Adds new certificate and optionally its private key to the storage.
    /// </summary>
/// <param name="X509Certificate">The certificate to add.</param>
/// <param name="CopyPrivateKey">Specify <b>true</b> to add the key associated with the certificate.</param>
    public override void Add(TElX509Certificate X509Certificate, bool CopyPrivateKey = true) {
        SBUtils.__Global.CheckLicenseKey();
        // The base class gets the caller's certificate, while the file list gets its own clone
        // taken with its private key only when CopyPrivateKey is set, so later changes to the
        // caller's object are not written out.
        base.Add(X509Certificate, CopyPrivateKey);
        TElX509Certificate Cert = new TElX509Certificate(null);
        X509Certificate.Clone(Cert, CopyPrivateKey);
        FSharedResource.WaitToWrite();
        try {
            ((System.Collections.ArrayList)FCertificateList).Add(Cert);
        } finally {
            FSharedResource.Done();
        }

        // Bit 4 writes the file after every addition. Save loads the file first if it has not been
        // read yet.
        if ((4 & FSaveOptions) == 4)
            Save();
    }

    /// <summary>
    /// Removes a certificate and its private key from the storage.
    /// </summary>
/// <param name="Index">The index of a certificate to remove</param>
    public override void Remove(int Index) {
        // An index that is negative or past the end is ignored silently. The bounds check runs
        // under the read lock, which is released before the write lock is taken for the removal.
        if (!FLoaded)
            LoadFromFile();
        FSharedResource.WaitToRead();
        if ((Index >= ((System.Collections.ArrayList)FCertificateList).Count) || (Index < 0)) {
            FSharedResource.Done();
            return ;
        }

        FSharedResource.Done();
        FSharedResource.WaitToWrite();
        try {
            TElX509Certificate Cert = ((System.Collections.ArrayList)FCertificateList)[Index] as TElX509Certificate;
            FCertificateList.RemoveAt(Index);
            FRebuildChains = true;
        } finally {
            FSharedResource.Done();
        }

        if ((4 & FSaveOptions) == 4)
            Save();
    }

    /// <summary>
    /// Empties only the file list, through InternalClear. With bit 4 set, the now-empty list is
    /// written out.
    /// </summary>
    public override void Clear() {
        InternalClear();
        if ((4 & FSaveOptions) == 4)
            Save();
    }

    /// <summary>
    /// Saves certificate storage to a PKCS#7-formatted file.
    /// </summary>
/// <param name="FileName">The file to save certificate storage.</param>
    public void SaveToFile(string FileName) {
        // SaveToBufferPKCS7 is called twice. The first call, with an empty buffer, is used only
        // for the BufferSize it reports; the buffer is then resized to that value, and the second
        // call's result decides whether anything is written.
        if ((FileName == null) || (FileName.Length == 0))
            return ;
        int BufferSize = 0;
        byte[] Buffer = null;
        SBUtils.__Global.SetLength(ref Buffer, BufferSize);
        SaveToBufferPKCS7(ref Buffer, ref BufferSize);
        SBUtils.__Global.SetLength(ref Buffer, BufferSize);
        if (SaveToBufferPKCS7(ref Buffer, ref BufferSize)) {
            System.IO.Stream Stream = null;
            try {
                // FileMode.Create replaces any existing file, and FileShare.None keeps other
                // openers out while writing. If the second serialization returns false, the file
                // on disk is left untouched.
                Stream = new System.IO.FileStream(FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                Stream.Write(Buffer, 0, (Buffer != null)?((System.Array)Buffer).Length:0);
            }
            finally {
                if (Stream != null)
                    Stream.Close();
            }
        }
    }

    /// <summary>
    /// Reloads the storage from disk.
    /// </summary>
    public void Reload() {
        // Clears only when something was loaded, then reads again. With an empty file name the
        // list ends up empty and FLoaded stays false.
        SBUtils.__Global.CheckLicenseKey();
        if (FLoaded) {
            InternalClear();
            FLoaded = false;
        }

        LoadFromFile();
    }

    /// <summary>
    /// Saves certificate storage to disk.
    /// </summary>
    public void Save() {
        // If the file cannot be read (for example, it was deleted), FLoaded is forced true so that
        // the in-memory list still overwrites the file. With an empty name FLoaded stays false,
        // and nothing is written.
        try {
            if (!FLoaded)
                LoadFromFile();
        }
        catch {
            FLoaded = true;
        }

        if (FLoaded)
            SaveToFile(FFileName);
    }

    public override TElCustomCertStorage.MetaClass GetMetaClass() {
        return MetaClass.instance;
    }

    /// <summary>
    /// The location of the certificate store.
    /// </summary>
    public string FileName {
        get { return FFileName ; }
        set { SetFileName(value); }
    }

    /// <summary>
    /// Defines loading mode for certificates.
    /// </summary>
    public TSBFileCertStorageAccessType AccessType {
        get { return FAccessType ; }
        set { SetAccessType(value); }
    }

    /// <summary>
    /// Stored without checks; a new value affects only later saves.
    /// </summary>
    public short SaveOptions {
        get { return FSaveOptions ; }
        set { FSaveOptions = value; }
    }
    public class MetaClass : TElCustomCertStorage.MetaClass {
        internal static readonly MetaClass instance = new MetaClass();
        protected internal MetaClass() {
        }
        public new static MetaClass Instance {
            get { return instance ; }
        }
        public override Type ActualType {
            get { return typeof(TElFileCertStorage) ; }
        }
        public new object @new() {
            return new TElFileCertStorage() ;
        }
        public new object @new(System.ComponentModel.Component Owner) {
            return new TElFileCertStorage(Owner) ;
        }
    }
}
}
