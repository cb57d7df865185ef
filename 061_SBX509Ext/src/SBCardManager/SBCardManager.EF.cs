/*
 * Tracks smart cards inserted into PC/SC readers and exposes each one as a reader object that can
 * hand out PIV key and certificate storage. Refresh holds the manager's write lock while it runs.
 * It marks every known reader obsolete, walks the system's reader list, and reuses an entry whose
 * card ID and reader name match. Otherwise it creates a new entry, and at the end it drops every
 * entry still marked obsolete. A dropped reader whose crypto provider exists is parked in a second
 * list until DiscardReader or Destroy frees it, while other dropped readers are freed at once.
 * Count and the indexer read the current list under the read lock.
 */
using System;
using SBUniversalCertStorage;

namespace SBCardManager
{

public class __Global
{
}

public class Unit : __Global
{
}

[System.ComponentModel.ToolboxItem(true)]
[SBTypes.PopulateAsyncMethods(true)]
public class TElCryptoCardManager : SBUtils.TSBComponentBase
{
    /// <summary>
    /// Readers dropped by Refresh while their crypto provider existed; they stay here until
    /// DiscardReader or Destroy frees them.
    /// </summary>
    protected internal System.Collections.ArrayList FObsoleteReaders;
    protected internal System.Collections.ArrayList FCardReaders;
    /// <summary>
    /// Read/write lock guarding FCardReaders; Refresh and ClearInfo take it for writing, GetCount
    /// and GetReaders for reading.
    /// </summary>
    protected internal SBSharedResource.TElSharedResource FSharedResource;

    /// <summary>
    /// Deallocates the list.
    /// </summary>
    protected internal void ClearInfo(System.Collections.ArrayList List)
    {
        FSharedResource.WaitToWrite();
        try
        {
            int i;
            TElCryptoCardReader v;

            // The loop runs from 0 to Count-1; with an empty list stop is -1 and the body is
            // skipped. Entries are freed but left in the list, so the caller must drop the list
            // itself.
            int stop = List.Count - 1;
            i = 0;
            if (i <= stop)
            {
                stop++;
                do
                {
                    v = List[i] as TElCryptoCardReader;
                    if ((Object)v != null)
                    {
                        Object o = v;
                        SBUtils.__Global.FreeAndNil(ref o);
                        v = (TElCryptoCardReader)o;
                    }

                    i++;
                } while (i != stop);
            }
        }
        finally
        {
            FSharedResource.Done();
        }
    }

    /// <summary> 
    /// Returns the number of readers.
    /// </summary>
    protected internal int GetCount()
    {
        FSharedResource.WaitToRead();
        try
        {
            return FCardReaders.Count;
        }
        finally
        {
            FSharedResource.Done();
        }
    }

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public SBCardManager.TElCryptoCardReader GetReaders(int Index)
    {
        FSharedResource.WaitToRead();
        try
        {
            // An out-of-range Index throws from the ArrayList, and the finally block still
            // releases the lock.
            return FCardReaders[Index] as TElCryptoCardReader;
        }
        finally
        {
            FSharedResource.Done();
        }
    }

    public TElCryptoCardManager()
    {
        FSharedResource = new SBSharedResource.TElSharedResource();
        FCardReaders = new System.Collections.ArrayList();
        FObsoleteReaders = new System.Collections.ArrayList();
    }

    public override void Destroy()
    {
        // Both lists are emptied of their readers first, while FSharedResource still exists,
        // because ClearInfo takes its write lock.
        this.ClearInfo(FCardReaders);
        this.ClearInfo(FObsoleteReaders);
        object o = FCardReaders;
        SBUtils.__Global.FreeAndNil(ref o);
        FCardReaders = (System.Collections.ArrayList)o;
        o = FObsoleteReaders;
        SBUtils.__Global.FreeAndNil(ref o);
        FObsoleteReaders = (System.Collections.ArrayList)o;
        o = FSharedResource;
        SBUtils.__Global.FreeAndNil(ref o);
        FSharedResource = (SBSharedResource.TElSharedResource)o;
        base.Destroy();
    }

	[System.Security.SecuritySafeCritical]
	public void Refresh()
	{
		int i;
		TElCryptoCardReader v;
		SBStringList.TElStringList r;
		System.IntPtr ctx;
		System.IntPtr h;
		bool newContext;
		byte[] cardId;
		byte[] aid;
		byte[] cardData;
		byte[] mod;
		byte[] exp;
		string s;

		SBSCWin.SCARD_READERSTATE state = new SBSCWin.SCARD_READERSTATE();

		h = new IntPtr();
		ctx = new IntPtr();
		cardId = null;
		aid = null;
		mod = null;
		exp = null;
		cardData = null;

		FSharedResource.WaitToWrite();
		r = null;
		try
		{
			int stop;

			stop = FCardReaders.Count - 1;
			i = 0;
			if (i <= stop)
			{
				stop++;
				do
				{
					v = FCardReaders[i] as TElCryptoCardReader;
					// Every known entry starts out obsolete; only those matched to a card seen in
					// this pass are unmarked below.
					v.FObsolete = true;
					i++;
				} while (i != stop);
			}

			newContext = false;
			// If the context cannot be established, no entry is unmarked, so the pruning loop
			// below drops every reader.
			if (SBSCWin.__Global.SCSuccess(SBSCWin.__Global.SCEstablishContext(ref ctx)))
			{
				if (SBSCWin.__Global.SCSuccess(SBSCWin.__Global.SCListReaders(ctx, ref r)))
				{
					stop = r.Count - 1;
					i = 0;
					if (i <= stop)
					{
						stop++;
						do
						{
							s = r.get_Strings(i);
							bool connected = false;
							// The chain short-circuits, so the card is connected only when the
							// reader reports one inserted; connected records that, so the handle
							// is closed if PIV selection or reading the CHUID fails.
							if (SBSCWin.__Global.SCSuccess(SBSCWin.__Global.SCGetReaderStatus(ctx, r.get_Strings(i), ref state)) &&
								SBSCWin.__Global.SCIsCardInserted(ref state) &&
								(connected = SBSCWin.__Global.SCSuccess(SBSCWin.__Global.SCCardConnect(ctx, ref state, ref h))) &&
								SBSCWin.__Global.SCSuccess((uint)SBPIVKey.__Global.PivSelectDefaultApplication(h)) &&
								SBSCWin.__Global.SCSuccess(SBPIVKey.__Global.PivGetCHUID(h, ref cardId)))
							{
								int j;

								v = null;
								// Looks for an entry still marked obsolete with the same card ID
								// and reader name; v is reset after each miss so it is null when
								// nothing matches. Because a match is unmarked, one entry cannot
								// be matched twice in a pass.
								for (j = 0; j < FCardReaders.Count; j++)
								{
									v = FCardReaders[j] as TElCryptoCardReader;
									if (v.FObsolete && SBUtils.__Global.CompareMem(v.FCardID, cardId) && (v.FReaderName == s))
									{
										v.FObsolete = false;
										break;
									}
									v = null;
								}

								if (v == null)
								{
									// The new entry takes ownership of this pass's context, its
									// card handle and the fetched byte arrays.
									v = new TElCryptoCardReader();
									v.FCardID = cardId;
									v.FCardData = cardData;
									v.FAID = aid;
									v.FCardCtx = ctx;
									v.FCardHandle = h;
									v.FReaderName = s;
									v.FModulus = mod;
									v.FExponent = exp;
									v.FObsolete = false;
									FCardReaders.Add(v);
								}
								else
									SBUtils.__Global.ReleaseArrays(ref cardId, ref cardData, ref aid, ref mod, ref exp);

								// A matched entry keeps its earlier handle, so the handle opened
								// in this pass differs and is closed, and its fetched arrays were
								// released above; for a new entry the two are equal and the handle
								// stays open.
								if (v.FCardHandle != h)
									SBSCWin.__Global.SCCardDisconnect(h);

								// The context is released after the loop only when no entry holds
								// it; if a new reader took it, that reader releases it in
								// its own Destroy.
								if (v.FCardCtx == ctx)
									newContext = true;
							}
							else if (connected)
								SBSCWin.__Global.SCCardDisconnect(h);

							i++;
						} while (i != stop);
					}
				}
				r.Clear();
				Object tmpStrList = r;
				SBUtils.__Global.FreeAndNil(ref tmpStrList);
				r = (SBStringList.TElStringList)tmpStrList;
				if (!newContext)
					SBSCWin.__Global.SCReleaseContext(ctx);
			}

			i = 0;
			// The index advances only when an entry is kept, since RemoveAt shifts later entries
			// down. Example: with A (obsolete) then B (kept), A is removed at 0, B moves to 0 and
			// is checked next, then i becomes 1 and the loop ends.
			while (i < FCardReaders.Count)
			{
				v = FCardReaders[i] as TElCryptoCardReader;
				if (v == null)
				{
					FCardReaders.RemoveAt(i);
				}
				else if ((v != null) && v.FObsolete)
				{
					FCardReaders.RemoveAt(i);

					// With no crypto provider created, the reader is freed at once, which
					// disconnects its card and releases its context.
					if (v.FCryptoProv == null)
					{
						Object tmpReader = v;
						SBUtils.__Global.FreeAndNil(ref tmpReader);
						v = (SBCardManager.TElCryptoCardReader)tmpReader;
					}
					else
					{
						// we need to delay freeing the reader until all of its objects are freed
						FObsoleteReaders.Add(v);
						v.FCryptoProv.IsObsolete = true;
					}
				}
				else
					i++;
			}
		}
		finally
		{
			Object tmpStrList1 = r;
			SBUtils.__Global.FreeAndNil(ref tmpStrList1);
			r = (SBStringList.TElStringList)tmpStrList1;

			FSharedResource.Done();
		}
	}

    /// <summary>
    /// Frees a reader only if Refresh parked it in FObsoleteReaders; readers in the active list or
    /// unknown ones are left untouched. It takes no lock.
    /// </summary>
    public void DiscardReader(SBCardManager.TElCryptoCardReader Reader)
    {
        int i;

        i = FObsoleteReaders.IndexOf(Reader);
        if (i >= 0)
        {
            FObsoleteReaders.RemoveAt(i);
            Object tmpReader = Reader;
            SBUtils.__Global.FreeAndNil(ref tmpReader);
            Reader = (SBCardManager.TElCryptoCardReader)tmpReader;
        }
    }

    public int Count { get { return this.GetCount();}}
    
    [System.Runtime.CompilerServices.IndexerName("CardReaders")]
    public SBCardManager.TElCryptoCardReader this[int Index] { get { return this.GetReaders(Index);}}
    public virtual TElCryptoCardManager.MetaClass GetMetaClass()
    {
        return TElCryptoCardManager.MetaClass.fInstance;
    }

    public class MetaClass
    {
        public MetaClass()
        {
        }

        static MetaClass()
        {
            fInstance = new TElCryptoCardManager.MetaClass();
        }

        internal static readonly TElCryptoCardManager.MetaClass fInstance;
        public static TElCryptoCardManager.MetaClass Instance { get { return fInstance;}}
        public virtual System.Type ActualType { get { return typeof(TElCryptoCardManager);}}
        public virtual object @new()
        {
            return new TElCryptoCardManager();
        }
    }
}

[System.ComponentModel.ToolboxItem(false)]
public class TElCryptoCardReader : SBUtils.TSBDisposableBase
{
    /// <summary>
    /// CHUID bytes read in Refresh; together with FReaderName they identify the card across
    /// refreshes.
    /// </summary>
    protected internal byte[] FCardID;
    protected internal byte[] FAID;
    protected internal byte[] FCardData;
    protected internal byte[] FModulus;
    protected internal byte[] FExponent;
    /// <summary>
    /// Context and card handle adopted from Refresh; Destroy disconnects and releases them.
    /// </summary>
    protected internal IntPtr FCardCtx;
    protected internal IntPtr FCardHandle;
    protected internal string FReaderName;
    protected internal bool FObsolete;
    /// <summary>
    /// Storage cached by GetCertStorage; Destroy frees it along with FCryptoProv.
    /// </summary>
    protected internal SBUniversalKeyStorage.TElUniversalKeyStorage FStorage;
    protected internal SBCryptoProvCard.TElSmartCardCryptoProvider FCryptoProv;

    /// <summary>
    /// Gets the smart card type.
    /// </summary>
    protected internal SBCardCommon.TSBCryptoCardType GetCardType()
    {
        byte[] data = null;
        SBCardCommon.TSBCryptoCardType ret;

        // Sends the PIV select command to the card each time CardType is read; any failing status
        // gives ctUnknown.
        if (SBSCWin.__Global.SCSuccess(
                (uint)SBPIVKey.__Global.PivSelectDefaultApplication(FCardHandle)))
        {
            ret = SBCardCommon.TSBCryptoCardType.ctPIV;
        }
        else
            ret = SBCardCommon.TSBCryptoCardType.ctUnknown;

        SBUtils.__Global.ReleaseArray(ref data);

        return ret;
    }

    /// <summary> 
    /// Returns the universal card ID.
    /// </summary>
    protected internal string GetCardID()
    {
        // The CardID string is rebuilt from the raw CHUID bytes on every read.
        return SBUtils.__Global.BinaryToString(FCardID);
    }

    public TElCryptoCardReader()
    {
        FCardID = SBUtils.__Global.EmptyArray();
        FAID = SBUtils.__Global.EmptyArray();
        FReaderName = SBStrUtils.__Global.EmptyString;
        FCardData = SBUtils.__Global.EmptyArray();
        FModulus = SBUtils.__Global.EmptyArray();
        FExponent = SBUtils.__Global.EmptyArray();
    }

	[System.Security.SecuritySafeCritical]
	public override void Destroy()
	{
        // The card is disconnected before the context it was opened in is released, and the
        // storage is freed before the provider it was given.
        SBSCWin.__Global.SCCardDisconnect(FCardHandle);
        SBSCWin.__Global.SCReleaseContext(FCardCtx);

        Object tmpStorage;
        if (FStorage != null)
        {
            tmpStorage = FStorage;
            SBUtils.__Global.FreeAndNil(ref tmpStorage);
            FStorage = (SBUniversalKeyStorage.TElUniversalKeyStorage)tmpStorage;
        }

        if (FCryptoProv != null)
        {
            tmpStorage = FCryptoProv;
            SBUtils.__Global.FreeAndNil(ref tmpStorage);
            FCryptoProv = (SBCryptoProvCard.TElSmartCardCryptoProvider)tmpStorage;
        }

        SBUtils.__Global.ReleaseArrays(ref FCardID, ref FAID, ref FCardData, ref FModulus, ref FExponent);
        SBUtils.__Global.SetLength(ref FReaderName, 0);

        base.Destroy();
	}

	[System.Security.SecuritySafeCritical]
	public SBUniversalKeyStorage.TElUniversalKeyStorage GetKeyStorage()
	{
		SBUniversalKeyStorage.TElUniversalKeyStorage result;
		result = null;

		// A cached FStorage wins. Otherwise a PIV card gets a new cert storage on each call while
		// the provider is created once and reused, and a non-PIV card yields null.
		if (FStorage != null)
			result = FStorage;
		else if (this.CardType == SBCardCommon.TSBCryptoCardType.ctPIV)
		{
			result = new SBUniversalCertStorage.TElUniversalCertStorage();
			if (FCryptoProv == null)
			{
				FCryptoProv = new SBCryptoProvCardPIV.TElPIVCardCryptoProvider();
				// The provider is tied to this reader by its UTF-8 name and to the open card
				// handle, passed as a 64-bit integer buffer.
				FCryptoProv.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_READER_NAME, 
                    SBStrUtils.__Global.StrToUTF8(FReaderName));
				FCryptoProv.SetProviderProp(SBCryptoProv.__Global.SB_PROVPROP_SC_HANDLE,
                    SBCryptoProvUtils.__Global.GetBufferFromInt64(unchecked((long)FCardHandle)));
			}
			result.CryptoProvider = FCryptoProv;
		}

		return result;
	}

	[System.Security.SecuritySafeCritical]
	public SBUniversalCertStorage.TElUniversalCertStorage GetCertStorage()
	{
		SBUniversalCertStorage.TElUniversalCertStorage result;
		result = null;

		// Caches the storage from GetKeyStorage, so later calls and Destroy use the same object; a
		// null result for a non-PIV card leaves it unset and is retried on the next call.
		if (FStorage == null)
			FStorage = this.GetKeyStorage();

		if ((FStorage != null) && ((FStorage as TElUniversalCertStorage) != null))
			result = FStorage as TElUniversalCertStorage;

		return result;
	}

    /// <summary>
    /// Requires FCryptoProv, which only GetKeyStorage or GetCertStorage creates, and stores the PIN
    /// in that provider's PIV options.
    /// </summary>
    public void Login(string PIN)
    {
        (((SBCryptoProv.TElCustomCryptoProvider)FCryptoProv).Options as SBCryptoProvCardPIV.TElPIVCardCryptoProviderOptions).OperationPIN = PIN;
    }

    public SBCardCommon.TSBCryptoCardType CardType { get { return this.GetCardType();}}
    public string Name { get { return this.FReaderName;}}
    public string CardID { get { return this.GetCardID();}}
}
}

namespace SBCardCommon
{

public class __Global
{
    /// <summary>
    /// Used to check for success status.
    /// </summary>
    internal static bool SCSuccess(uint status)
    {
        uint v;

        v = status;
        // Only zero counts as success. A status with the top bit set becomes negative as an int
        // and fails the first test, and any other nonzero value fails the second; for example, 0
        // gives true and 1 gives false.
        return (((int)(v)) >= 0) && ((int)(v) == (int)0);
    }
}

public class Unit : __Global
{
}

/// <summary>
/// Smart card object base type.
/// </summary>
public class TElSmartCardObject : SBUtils.TSBDisposableBase
{
    public TElSmartCardObject()
    {
    }
}
}
