namespace SBCustomCertStorage {

using System;
using System.Collections;
using SBUtils;
using SBX509;

/// <summary>
/// Certificate storage kept in memory. Add stores a copy of the certificate (with its private key
/// when CopyPrivateKey is set), so later changes to the caller's object do not reach the storage.
/// </summary>
[System.ComponentModel.ToolboxItem(true)]
public partial class TElMemoryCertStorage : TElCustomCertStorage {
    private ArrayList FCertificateList = new ArrayList();

    protected override int GetCount() {
        FSharedResource.WaitToRead();
        try {
            return FCertificateList.Count;
        } finally {
            FSharedResource.Done();
        }
    }

    protected override TElX509Certificate GetCertificates(int Index) {
        FSharedResource.WaitToRead();
        try {
            if ((Index >= 0) && (Index < FCertificateList.Count))
                return FCertificateList[Index] as TElX509Certificate;
            return null;
        } finally {
            FSharedResource.Done();
        }
    }

    protected override void Dispose(bool Disposing) {
        if (!FDisposed && Disposing) {
            FSharedResource.WaitToWrite();
            try {
                foreach (object Cert in FCertificateList)
                    ((TElX509Certificate)Cert).Dispose();
                FCertificateList.Clear();
            } finally {
                FSharedResource.Done();
            }
        }
        base.Dispose(Disposing);
    }

    public TElMemoryCertStorage(System.ComponentModel.Component Owner) : base(Owner) {
    }

    public TElMemoryCertStorage() : this(null) {
    }

    public override void Add(TElX509Certificate Certificate, bool CopyPrivateKey = true) {
        SBUtils.__Global.CheckLicenseKey();
        AddChecked(Certificate, CopyPrivateKey);
    }

    /// <summary>What Add does once the licence is checked (Clone's check).</summary>
    internal override void AddChecked(TElX509Certificate Certificate, bool CopyPrivateKey) {
        base.Add(Certificate, CopyPrivateKey);
        TElX509Certificate Cert = new TElX509Certificate(null);
        Certificate.CloneChecked(Cert, CopyPrivateKey);
        FSharedResource.WaitToWrite();
        try {
            FCertificateList.Add(Cert);
        } finally {
            FSharedResource.Done();
        }
    }

    public override void Remove(int Index) {
        FSharedResource.WaitToWrite();
        try {
            if ((Index < 0) || (Index >= FCertificateList.Count))
                return;
            TElX509Certificate Cert = FCertificateList[Index] as TElX509Certificate;
            FCertificateList.RemoveAt(Index);
            Cert.Dispose();
            FRebuildChains = true;
        } finally {
            FSharedResource.Done();
        }
    }

    public override TElCustomCertStorage.MetaClass GetMetaClass() {
        return MetaClass.instance;
    }

    public new class MetaClass : TElCustomCertStorage.MetaClass {
        internal static new readonly MetaClass instance = new MetaClass();
        protected internal MetaClass() {
        }
        public new static MetaClass Instance {
            get { return instance; }
        }
        public override Type ActualType {
            get { return typeof(TElMemoryCertStorage); }
        }
    }
}
}
