/*
 * Implements an abstract crypto provider whose operations run on a smart card, leaving the
 * card-specific work to subclasses through abstract Internal* hooks. Public overrides check that
 * the algorithm or operation is supported. They then build contexts, keys and objects through
 * abstract factory methods and register them in lists guarded by one shared-resource lock when the
 * StoreKeys option is set. Symmetric contexts forward each update and final call to the hooks. PKI
 * contexts buffer input in the context's spool, or feed it to a separate hash context, and do a
 * single card operation at the final step: a size probe first, then the real call. Card attributes
 * such as application ID, modulus, exponent, reader name and card handle are exchanged as
 * byte-buffer provider properties, and Init must run first because it creates the lock and lists
 * that Deinit tears down.
 */
using System;
using SBUtils;
using SBConstants;
using SBStrUtils;
using System.Security;
using SBCryptoProvUtils;
using SBCryptoProv;
using SBCryptoProvManager;
using SBSharedResource;
using SBStringList;
using SBRandom;

namespace
  SBCryptoProvCard
{
  /// <summary>
  /// Represents the CryptoProvider object using SmartCard device as the source of cryptographic functions.
  /// </summary>
  public abstract class TElSmartCardCryptoProvider : TElExternalCryptoProvider
  {
    /// <summary>
    /// Metaclass for this abstract type; it reports the type through ActualType and refuses to
    /// construct instances, since TElSmartCardCryptoProvider itself is abstract.
    /// </summary>
    public class MetaClass : TElExternalCryptoProvider.MetaClass
    {
      public MetaClass() : base()
      {
      }

      /// <summary>
      /// The static constructor creates the single shared metaclass instance that Instance and
      /// GetMetaClass return.
      /// </summary>
      static MetaClass()
      {
        fInstance = new TElSmartCardCryptoProvider.MetaClass();
      }

      internal static readonly TElSmartCardCryptoProvider.MetaClass fInstance;

      public static TElSmartCardCryptoProvider.MetaClass Instance
      {
        get
        {
          return fInstance;
        }
      }

      public override System.Type ActualType
      {
        get
        {
          return typeof(TElSmartCardCryptoProvider);
        }
      }

      /// <summary>
      /// Both construction overloads throw because the class is abstract; only a derived metaclass
      /// can build a working provider.
      /// </summary>
      public override object @new()
      {
        throw (new System.Exception("abstract method"));
      }

      public override object @new(TElCustomCryptoProviderOptions Options)
      {
        throw (new System.Exception("abstract method"));
      }
    }

    /// <summary>
    /// Set to false by both constructors and exposed through IsObsolete; no logic in this class
    /// reads it.
    /// </summary>
    protected internal bool FIsObsolete;
    /// <summary>
    /// Registries of the keys, contexts and objects this provider created. Entries are added only
    /// when Options.StoreKeys is true, always under FLock, and removed by the matching Release or
    /// Delete methods; clearing a list drops the references without freeing the items.
    /// </summary>
    protected internal System.Collections.ArrayList FKeys;
    protected internal System.Collections.ArrayList FContexts;
    protected internal System.Collections.ArrayList FObjects;
    /// <summary>
    /// Shared-resource lock guarding the three registries and FContainer; created in Init and freed
    /// last in Deinit.
    /// </summary>
    protected internal TElSharedResource FLock;

    /// <summary>
    /// The one key container opened through OpenKeyContainer, or null; ReleaseKeyContainer acts
    /// only on this instance.
    /// </summary>
    protected internal TElSmartCardCryptoKeyContainer FContainer;
    /// <summary>
    /// Card attributes exchanged through GetProviderProp and SetProviderProp. The byte arrays are
    /// stored and handed out as copies; after Init the reader name is an empty string and the card
    /// handle is zero.
    /// </summary>
    protected internal string FReaderName;
    protected internal byte[] FCardData;
    protected internal byte[] FAppID;
    protected internal byte[] FModulus;
    protected internal byte[] FExponent;
    protected internal IntPtr FCardHandle;

    /// <summary>
    /// Backing delegate for the OnAttributesPrepared event; handlers are combined here and nothing
    /// in this class invokes it.
    /// </summary>
    protected internal TSBSmartCardCryptoProviderAttributesPreparedEvent FOnAttributesPrepared;

    /// <summary>
    /// Factory hooks a concrete card provider implements; CreateObject, CreateKey, OpenKeyContainer
    /// and the init methods call them before registering what they return.
    /// </summary>
    protected internal abstract TElSmartCardCryptoObject InternalCreateCryptoObject(TElSmartCardCryptoProvider CryptoProvider);
    protected internal abstract TElSmartCardCryptoKeyContainer InternalCreateKeyContainer(TElSmartCardCryptoProvider CryptoProvider);
    protected internal abstract TElSmartCardCryptoKey InternalCreateCryptoKey(TElSmartCardCryptoProvider CryptoProvider);
    /// <summary>
    /// Builds a context tagged with the requested operation. The numeric overload serves
    /// EncryptInitInt, DecryptInitInt, HashInitInt and the numeric Sign and Verify inits; the OID
    /// overload serves the OID forms of DecryptInit, SignInit and VerifyInit.
    /// </summary>
    protected internal abstract TElSmartCardCryptoContext InternalCreateCryptoContext(int Algorithm, int Mode, TElCustomCryptoKey Key, TSBSmartCardCryptoContextOperation Operation, TElCustomCryptoProvider Prov, SBRDN.TElRelativeDistinguishedName Params);
    protected internal abstract TElSmartCardCryptoContext InternalCreateCryptoContext(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TSBSmartCardCryptoContextOperation Operation, TElCustomCryptoProvider Prov, SBRDN.TElRelativeDistinguishedName Params);
    /// <summary>
    /// Operation hooks reached through the *Int dispatchers below after the context is known to be
    /// a TElSmartCardCryptoContext; the Sym and PKI final variants are picked by the context's
    /// FContextType.
    /// </summary>
    protected internal abstract void InternalHashInit(TElSmartCardCryptoContext Context, int Algorithm, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract void InternalHashUpdate(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract TElCustomCryptoContext InternalEncryptInit(TElSmartCardCryptoContext Context, int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract TElCustomCryptoContext InternalDecryptInit(TElSmartCardCryptoContext Context, int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract TElCustomCryptoContext InternalVerifyInit(TElSmartCardCryptoContext Context, int Algorithm, TElCustomCryptoKey Key, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null,
      TSBProgressFunc ProgressFunc = null, object ProgressData = null);
    protected internal abstract TElCustomCryptoContext InternalVerifyInit(TElSmartCardCryptoContext Context, byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null,
      TSBProgressFunc ProgressFunc = null, object ProgressData = null);
    protected internal abstract void InternalEncryptUpdate(TElSmartCardCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
    protected internal abstract void InternalDecryptUpdate(TElSmartCardCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
    protected internal abstract void InternalSignUpdate(TElSmartCardCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);
    protected internal abstract void InternalEncryptFinalSym(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract void InternalEncryptFinalPKI(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract void InternalDecryptFinalSym(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract int InternalVerifyFinal(TElSmartCardCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    protected internal abstract byte[] InternalHashFinal(TElSmartCardCryptoContext Context, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null);
    /// <summary>
    /// Called by DeleteKey and DeleteObject after the item leaves its registry and before it is
    /// freed.
    /// </summary>
    protected internal abstract void InternalDeleteKey(TElCustomCryptoKey Key);
    protected internal abstract void InternalDeleteObject(TElCustomCryptoObject Obj);

    /// <summary>
    /// Runs the raw card operation on a whole input. Callers use it twice: first with a null output
    /// buffer to learn the needed size in OutSize, then with a real buffer; a false return is
    /// turned into a failure exception.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal abstract bool InternalDecryptPKI(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize);

    /// <summary>
    /// Same two-pass contract as InternalDecryptPKI; SignFinal feeds it the prepared sign source
    /// and raises 'Signing failed' when it returns false.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal abstract bool InternalSignPKI(TElSmartCardCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize);

    /// <summary>
    /// Empties the key registry under the write lock without freeing the keys. Deinit calls this
    /// before freeing FLock, so the lock must still exist here.
    /// </summary>
    protected internal void ClearKeys()
    {
      FLock.WaitToWrite();
      try
      {
        FKeys.Clear();
      }
      finally
      {
        FLock.Done();
      }
    }

    /// <summary>
    /// Empties the context registry under the write lock; the contexts themselves stay alive.
    /// </summary>
    protected internal void ClearContexts()
    {
      FLock.WaitToWrite();
      try
      {
        FContexts.Clear();
      }
      finally
      {
        FLock.Done();
      }
    }

    /// <summary>
    /// Empties the object registry under the write lock; the objects themselves stay alive.
    /// </summary>
    protected internal void ClearObjects()
    {
      FLock.WaitToWrite();
      try
      {
        FObjects.Clear();
      }
      finally
      {
        FLock.Done();
      }
    }

    /// <summary>
    /// Wraps a hash in a DER DigestInfo: SEQUENCE { SEQUENCE { OBJECT IDENTIFIER (tag 6), NULL (05
    /// 00) }, OCTET STRING (tag 4) hash }, with 48 (0x30) as the SEQUENCE tag. Each length is
    /// written as a single byte, so every content length must fit the one-byte short form.
    /// </summary>
    protected internal byte[] AddAlgorithmPrefix(byte[] OID, byte[] Hash)
    {
      byte[] Result = SBUtils.__Global.SBConcatArrays((byte)6, (byte)((OID != null) ? OID.Length : 0), OID);
      Result = SBUtils.__Global.SBConcatArrays(Result, SBUtils.__Global.BytesOfString("\u0005\0"));
      Result = SBUtils.__Global.SBConcatArrays((byte)48, (byte)((Result != null) ? Result.Length : 0), Result);
      Result = SBUtils.__Global.SBConcatArrays(Result, SBUtils.__Global.SBConcatArrays((byte)4, (byte)((Hash != null) ? Hash.Length : 0), Hash));
      // Example with a 9-byte OID and a 32-byte hash: the OID element is 11 bytes, plus 2 for NULL
      // gives 13, wrapped to 15. The OCTET STRING adds 34 for 49, and the outer SEQUENCE header
      // brings the total to 51 bytes.
      return SBUtils.__Global.SBConcatArrays((byte)48, (byte)((Result != null) ? Result.Length : 0), Result);
    }

    /// <summary>
    /// Uses the manager assigned to this provider, falling back to the global default. The
    /// GetAlgorithmProperty and GetAlgorithmClass overloads and DecryptKey rely on it for
    /// algorithms this provider does not handle.
    /// </summary>
    protected internal TElCustomCryptoProviderManager ReturnCryptoProviderManager()
    {
      return (this.FCryptoProviderManager != null) ? this.FCryptoProviderManager : SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
    }

    /// <summary>
    /// Builds an identifier from 8 fresh random bytes, converted to a string and then encoded as
    /// UTF-8; the raw random buffer is released in the finally block even when generation or
    /// conversion throws.
    /// </summary>
    protected internal virtual byte[] GenerateKeyID()
    {
      string Random = "";
      byte[] Data = null;
      SBUtils.__Global.SetLength(ref Data, 8);
      try
      {
        SBRandom.__Global.SBRndGenerate(Data, 0, (Data != null) ? Data.Length : 0);
        Random = SBUtils.__Global.BinaryToString(Data);
        return SBStrUtils.__Global.StrToUTF8(Random);
      }
      finally
      {
        SBUtils.__Global.ReleaseArray(ref Data);
      }
    }

    /// <summary>
    /// Supplies smart-card specific options in place of the base options type.
    /// </summary>
    protected override TElCustomCryptoProviderOptions CreateOptions()
    {
      return new TElSmartCardCryptoProviderOptions();
    }

    /// <summary>
    /// Checks the context class before handing it to InternalDecryptPKI, raising 'Invalid context'
    /// for any other context type.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal bool DecryptPKI(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      return this.InternalDecryptPKI((TElSmartCardCryptoContext)Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);
    }

    /// <summary>
    /// Same type check before InternalSignPKI; SignFinal reaches the card signature only through
    /// this wrapper.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal bool SignPKI(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      return this.InternalSignPKI((TElSmartCardCryptoContext)Context, Buffer, StartIndex, Size, ref OutBuffer, OutStartIndex, ref OutSize);
    }

    /// <summary>
    /// Creates and initializes an encryption context after the support check with operation code 1.
    /// Registration and InternalEncryptInit both run while the write lock is held; if the hook
    /// throws, the context is released and the exception rethrown, so no half-initialized context
    /// is returned.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal TElCustomCryptoContext EncryptInitInt(int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElCustomCryptoContext Result = null;
      if (this.IsOperationSupported(1, Algorithm, Mode, Key, Params))
      {
        Result = this.InternalCreateCryptoContext(Algorithm, Mode, Key, TSBSmartCardCryptoContextOperation.sccoEncrypt, this, Params);
        this.FLock.WaitToWrite();
        try
        {
          // Registration comes before the init hook, so on failure ReleaseCryptoContext finds the
          // context in FContexts and removes it.
          if (this.FOptions.StoreKeys)
            this.FContexts.Add(Result);
          try
          {
            this.InternalEncryptInit((TElSmartCardCryptoContext)Result, Algorithm, Mode, Key, Params, ProgressFunc, ProgressData);
          }
          catch (System.Exception)
          {
            this.ReleaseCryptoContext(ref Result);
            throw;
          }
        }
        finally
        {
          this.FLock.Done();
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// Creates a decryption context under the write lock. Only symmetric algorithms get
    /// InternalDecryptInit here; PKI decryption needs no setup because DecryptUpdateInt just spools
    /// the input and DecryptFinalInt runs the card operation on it.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal TElCustomCryptoContext DecryptInitInt(int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElCustomCryptoContext Result = null;
      if (this.IsOperationSupported(2, Algorithm, Mode, Key, Params))
      {
        Result = this.InternalCreateCryptoContext(Algorithm, Mode, Key, TSBSmartCardCryptoContextOperation.sccoDecrypt, this, Params);
        this.FLock.WaitToWrite();
        try
        {
          if (this.FOptions.StoreKeys)
            this.FContexts.Add(Result);
          if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm))
            this.InternalDecryptInit((TElSmartCardCryptoContext)Result, Algorithm, Mode, Key, Params, ProgressFunc, ProgressData);
        }
        finally
        {
          this.FLock.Done();
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// Routes an encryption update by context type: symmetric contexts go to InternalEncryptUpdate,
    /// PKI contexts only collect input, and any other type returns without touching OutSize.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal void EncryptUpdateInt(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (Context is TElSmartCardCryptoContext)
      {
        int OldSize;
        TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
        switch (CrContext.FContextType)
        {
          case TSBSmartCardCryptoContextType.scctSymCrypto:
            {
              this.InternalEncryptUpdate(CrContext, InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize, Params, ProgressFunc, ProgressData);
            }
            break;
          case TSBSmartCardCryptoContextType.scctPKICrypto:
            {
              // A null OutBuffer is a size probe answered with 1; otherwise the input is appended
              // to FSpool and nothing is output yet. Example: a 10-byte spool plus InSize 6 grows
              // to 16 bytes, with the new data at offset 10.
              if (OutBuffer != null)
              {
                OldSize = (CrContext.FSpool != null) ? CrContext.FSpool.Length : 0;
                SBUtils.__Global.SetLength(ref CrContext.FSpool, OldSize + InSize);
                SBUtils.__Global.SBMove(InBuffer, InStartIndex, CrContext.FSpool, OldSize, InSize);
                OutSize = 0;
              }
              else
                OutSize = 1;
            }
            break;
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
    }

    /// <summary>
    /// Same spooling rule as EncryptUpdateInt for PKI contexts, but any context type other than PKI
    /// or symmetric raises 'Unsupported operation'.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal void DecryptUpdateInt(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      int OldSize;
      TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
      switch (CrContext.FContextType)
      {
        case TSBSmartCardCryptoContextType.scctPKICrypto:
          {
            if (OutBuffer != null)
            {
              OldSize = (CrContext.FSpool != null) ? CrContext.FSpool.Length : 0;
              SBUtils.__Global.SetLength(ref CrContext.FSpool, OldSize + InSize);
              SBUtils.__Global.SBMove(InBuffer, InStartIndex, CrContext.FSpool, OldSize, InSize);
              OutSize = 0;
            }
            else
              OutSize = 1;
          }
          break;
        case TSBSmartCardCryptoContextType.scctSymCrypto:
          {
            this.InternalDecryptUpdate(CrContext, InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize, Params, ProgressFunc, ProgressData);
          }
          break;
        default:
          {
            throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
          }
      }
    }

    /// <summary>
    /// Dispatches the final encryption step to the symmetric or PKI hook by FContextType; a context
    /// of any other type is left as is.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal void EncryptFinalInt(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      if (Context is TElSmartCardCryptoContext)
      {
        TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
        switch (CrContext.FContextType)
        {
          case TSBSmartCardCryptoContextType.scctSymCrypto:
            {
              this.InternalEncryptFinalSym(CrContext, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
            }
            break;
          case TSBSmartCardCryptoContextType.scctPKICrypto:
            {
              this.InternalEncryptFinalPKI(CrContext, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
            }
            break;
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
    }

    /// <summary>
    /// Finishes decryption. PKI contexts decrypt the whole spool on the card in two passes,
    /// symmetric contexts go to InternalDecryptFinalSym, and any other type reports Size 0.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal void DecryptFinalInt(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
      switch (CrContext.FContextType)
      {
        case TSBSmartCardCryptoContextType.scctPKICrypto:
          {
            int PlainSize = 0;
            byte[] Plain = null;
            // The first pass, with a null output, only learns the plaintext size in PlainSize.
            this.DecryptPKI(CrContext, CrContext.FSpool, 0, (CrContext.FSpool != null) ? CrContext.FSpool.Length : 0, ref Plain, 0, ref PlainSize);
            if (Buffer == null)
            {
              // Size probe: the needed length is reported, and a reported 0 becomes 1, so a probe
              // never answers 0.
              Size = PlainSize;
              if (Size == 0)
                Size = 1;
            }
            else
            {
              // The second pass writes into the caller's buffer at StartIndex. A buffer smaller
              // than the probed size raises before the card is used again, and a false result
              // raises 'Decryption failed'.
              if (Size < PlainSize)
                throw new EElSmartCardCryptoProviderError(88080, "Buffer too small");
              if (!this.DecryptPKI(CrContext, CrContext.FSpool, 0, (CrContext.FSpool != null) ? CrContext.FSpool.Length : 0, ref Buffer, StartIndex, ref Size))
                throw new EElSmartCardCryptoProviderError(88094, "Decryption failed");
            }
          }
          break;
        case TSBSmartCardCryptoContextType.scctSymCrypto:
          {
            this.InternalDecryptFinalSym(CrContext, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
          }
          break;
        default:
          {
            Size = 0;
          }
          break;
      }
    }

    /// <summary>
    /// Type-checks the context and returns InternalVerifyFinal's integer result unchanged.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal int VerifyFinalInt(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      if (!(Context is TElSmartCardCryptoContext))
      {
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      }
      return this.InternalVerifyFinal((TElSmartCardCryptoContext)Context, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Creates a hash context with mode 0 after the support check with operation code 7. It
    /// registers the context and runs InternalHashInit while holding the write lock.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal TElCustomCryptoContext HashInitInt(int Algorithm, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElCustomCryptoContext Result = null;
      if (this.IsOperationSupported(7, Algorithm, 0, Key, Params))
      {
        Result = this.InternalCreateCryptoContext(Algorithm, 0, Key, TSBSmartCardCryptoContextOperation.sccoHash, this, Params);
        this.FLock.WaitToWrite();
        try
        {
          if (this.FOptions.StoreKeys)
            this.FContexts.Add(Result);
          this.InternalHashInit((TElSmartCardCryptoContext)Result, Algorithm, Key, Params, ProgressFunc, ProgressData);
        }
        finally
        {
          this.FLock.Done();
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// Maps the OID to a hash algorithm; 32767 is treated as not found and raises with the OID in
    /// text form. It then goes through the virtual HashInit rather than straight to HashInitInt, so
    /// an override of HashInit takes part.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal TElCustomCryptoContext HashInitInt(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      int Algorithm = SBConstants.__Global.GetHashAlgorithmByOID(AlgOID);
      if (Algorithm == 32767)
        throw new EElSmartCardCryptoProviderError(88081, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID));
      return this.HashInit(Algorithm, Key, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Passes the update straight to InternalHashUpdate after casting the context.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal void HashUpdateInt(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      {
        this.InternalHashUpdate((TElSmartCardCryptoContext)Context, Buffer, StartIndex, Size, Params, ProgressFunc, ProgressData);
      }
    }

    /// <summary>
    /// Returns the digest from InternalHashFinal for smart-card contexts and raises 'Invalid
    /// context' for any other.
    /// </summary>
    [SecurityCriticalAttribute]
    protected internal byte[] HashFinalInt(TElCustomCryptoContext Context, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (Context is TElSmartCardCryptoContext)
      {
        return this.InternalHashFinal((TElSmartCardCryptoContext)Context, Params, ProgressFunc, ProgressData);
      }
      else
      {
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      }
    }

    /// <summary>
    /// Both constructors start with the provider not marked obsolete; the lists and the lock come
    /// from Init.
    /// </summary>
    public TElSmartCardCryptoProvider() : base()
    {
      this.FIsObsolete = false;
    }

    public TElSmartCardCryptoProvider(TElCustomCryptoProviderOptions Options) : base(Options)
    {
      this.FIsObsolete = false;
    }

    /// <summary>
    /// Releases all four card attribute arrays before the base destruction runs.
    /// </summary>
    override public void Destroy()
    {
      SBUtils.__Global.ReleaseArrays(ref FCardData, ref FAppID, ref FModulus, ref FExponent);
      base.Destroy();
    }

    /// <summary>
    /// Creates the lock and the three registries, clears the container and resets the reader name
    /// and card handle; every method that takes FLock depends on this having run.
    /// </summary>
    [SecuritySafeCritical]
    override public void Init()
    {
      this.FLock = new TElSharedResource();
      this.FKeys = new System.Collections.ArrayList();
      this.FContexts = new System.Collections.ArrayList();
      this.FObjects = new System.Collections.ArrayList();

      this.FContainer = null;

      this.FReaderName = SBStrUtils.__Global.EmptyString;
      this.FCardHandle = new IntPtr(0);
    }

    /// <summary>
    /// Clears the registries first, because the Clear methods take FLock, then frees the container,
    /// the lists and finally the lock. FreeAndNil sets each field to null through the temporary.
    /// Only FCardData and FAppID are released here, while Destroy also releases the modulus and
    /// exponent.
    /// </summary>
    [SecuritySafeCritical]
    override public void Deinit()
    {
      this.ClearKeys();
      this.ClearContexts();
      this.ClearObjects();

      object TempObject = FContainer;
      SBUtils.__Global.FreeAndNil(ref TempObject);
      FContainer = (TElSmartCardCryptoKeyContainer)TempObject;
      TempObject = FKeys;
      SBUtils.__Global.FreeAndNil(ref TempObject);
      FKeys = (System.Collections.ArrayList)TempObject;
      TempObject = FContexts;
      SBUtils.__Global.FreeAndNil(ref TempObject);
      FContexts = (System.Collections.ArrayList)TempObject;
      TempObject = FObjects;
      SBUtils.__Global.FreeAndNil(ref TempObject);
      FObjects = (System.Collections.ArrayList)TempObject;
      TempObject = FLock;
      SBUtils.__Global.FreeAndNil(ref TempObject);
      FLock = (TElSharedResource)TempObject;

      SBUtils.__Global.ReleaseArrays(ref FCardData, ref FAppID);
    }

    /// <summary>
    /// Converts the OID to an algorithm constant and checks support with the given mode; AlgParams
    /// is not consulted.
    /// </summary>
    [SecuritySafeCritical]
    override public bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
    {
      return this.IsAlgorithmSupported(SBConstants.__Global.GetAlgorithmByOID(AlgOID, true), Mode);
    }

    /// <summary>
    /// Converts the OID and delegates to the numeric check, passing 0 as the mode; AlgParams is not
    /// consulted.
    /// </summary>
    [SecuritySafeCritical]
    override public bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params)
    {
      return this.IsOperationSupported(Operation, SBConstants.__Global.GetAlgorithmByOID(AlgOID, true), 0, Key, Params);
    }

    /// <summary>
    /// For supported symmetric algorithms, answers the default key size and block size properties
    /// from fixed tables. Unknown property IDs and supported non-symmetric algorithms yield an
    /// empty array, and unsupported algorithms are answered by the provider manager.
    /// </summary>
    [SecuritySafeCritical]
    override public byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
    {
      byte[] Result;
      int Size = 0;
      if (this.IsAlgorithmSupported(Algorithm, Mode))
      {
        Result = SBUtils.__Global.EmptyArray();
        if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm))
        {
          // Example: algorithm 28678 gives a default key size of 24 here and a block size of 16
          // below; an algorithm missing from a table leaves Size at 0.
          if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
          {
            switch (Algorithm)
            {
              case 28677:
                Size = 16;
                break;
              case 28678:
                Size = 24;
                break;
              case 28679:
                Size = 32;
                break;
              case 28674:
                Size = 8;
                break;
              case 28675:
                Size = 24;
                break;
              case 28688:
                Size = 16;
                break;
              case 28673:
                Size = 16;
                break;
            }
            Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(Size);
          }
          else
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
            {
              switch (Algorithm)
              {
                case 28677:
                case 28678:
                case 28679:
                  Size = 16;
                  break;
                case 28674:
                case 28675:
                case 28688:
                  Size = 8;
                  break;
                case 28673:
                  Size = 0;
                  break;
              }
              Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(Size);
            }
        }
      }
      else
        Result = this.ReturnCryptoProviderManager().GetAlgorithmProperty(Algorithm, Mode, PropID);
      return Result;
    }

    /// <summary>
    /// OID twin of the numeric overload with the same tables, except that a supported non-symmetric
    /// algorithm raises 'Unsupported algorithm' instead of returning an empty array.
    /// </summary>
    [SecuritySafeCritical]
    override public byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
    {
      byte[] Result;
      int Size = 0;
      int Alg;
      if (this.IsAlgorithmSupported(AlgOID, AlgParams, Mode))
      {
        Result = SBUtils.__Global.EmptyArray();
        Alg = SBConstants.__Global.GetAlgorithmByOID(AlgOID, true);
        if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Alg))
        {
          if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_DEFAULT_KEY_SIZE))
          {
            {
              switch (Alg)
              {
                case 28677:
                  Size = 16;
                  break;
                case 28678:
                  Size = 24;
                  break;
                case 28679:
                  Size = 32;
                  break;
                case 28674:
                  Size = 8;
                  break;
                case 28675:
                  Size = 24;
                  break;
                case 28688:
                  Size = 16;
                  break;
                case 28673:
                  Size = 16;
                  break;
              }
              Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(Size);
            }
          }
          else
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_ALGPROP_BLOCK_SIZE))
            {
              switch (Alg)
              {
                case 28677:
                case 28678:
                case 28679:
                  Size = 16;
                  break;
                case 28674:
                case 28675:
                case 28688:
                  Size = 8;
                  break;
                case 28673:
                  Size = 0;
                  break;
              }
              Result = SBCryptoProvUtils.__Global.GetBufferFromInteger(Size);
            }
        }
        else
          throw new EElSmartCardCryptoProviderError(88081, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID));
      }
      else
        Result = this.ReturnCryptoProviderManager().GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
      return Result;
    }

    /// <summary>
    /// Any algorithm supported with mode 0 is classed as 3 without further checks; others are
    /// classed by the provider manager.
    /// </summary>
    [SecuritySafeCritical]
    override public int GetAlgorithmClass(int Algorithm)
    {
      int Result;
      if (this.IsAlgorithmSupported(Algorithm, 0))
        Result = 3;
      else
        Result = this.ReturnCryptoProviderManager().GetAlgorithmClass(Algorithm);
      return Result;
    }

    /// <summary>
    /// OID form of the same rule, using the OID support check with mode 0.
    /// </summary>
    [SecuritySafeCritical]
    override public int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
    {
      int Result;
      if (this.IsAlgorithmSupported(AlgOID, AlgParams, 0))
        Result = 3;
      else
        Result = this.ReturnCryptoProviderManager().GetAlgorithmClass(AlgOID, AlgParams);
      return Result;
    }

    /// <summary>
    /// Returns the requested card attribute: arrays come back as copies, the reader name as UTF-8
    /// and the handle as a 64-bit integer buffer. Unknown property IDs raise 'Unsupported property'
    /// with the ID converted to a string.
    /// </summary>
    [SecuritySafeCritical]
    override public byte[] GetProviderProp(byte[] PropID, byte[] Default = null)
    {
      byte[] result;
      if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_AID))
        result = SBUtils.__Global.CloneArray(this.FAppID);
      else
        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_DATA))
          result = SBUtils.__Global.CloneArray(this.FCardData);
        else
          if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_MODULUS))
            result = SBUtils.__Global.CloneArray(this.FModulus);
          else
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_EXP))
              result = SBUtils.__Global.CloneArray(this.FExponent);
            else
              if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_READER_NAME))
                result = SBStrUtils.__Global.StrToUTF8(this.FReaderName);
              else
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_HANDLE))
                  result = SBCryptoProvUtils.__Global.GetBufferFromInt64(this.FCardHandle.ToInt64());
                else
                  throw new EElSmartCardCryptoProviderError(88082, "Unsupported property ({0})", SBUtils.__Global.BinaryToString(PropID));
      return result;
    }

    /// <summary>
    /// Stores copies of the supplied arrays, decodes the reader name from UTF-8 and reads the
    /// handle as a 64-bit integer from offset 0. Unknown IDs raise as in GetProviderProp.
    /// </summary>
    [SecuritySafeCritical]
    override public void SetProviderProp(byte[] PropID, byte[] Value)
    {
      string NewName;
      if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_AID))
        this.FAppID = SBUtils.__Global.CloneArray(Value);
      else
        if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_MODULUS))
          this.FModulus = SBUtils.__Global.CloneArray(Value);
        else
          if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_EXP))
            this.FExponent = SBUtils.__Global.CloneArray(Value);
          else
            if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_DATA))
              this.FCardData = SBUtils.__Global.CloneArray(Value);
            else
              if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_READER_NAME))
              {
                NewName = SBStrUtils.__Global.UTF8ToStr(Value);
                // The name is replaced only when it differs ignoring case. With 'Reader A' stored,
                // setting 'READER A' keeps the old spelling, while 'Reader B' replaces it.
                if (String.Compare(this.FReaderName, NewName, true) != 0)
                {
                  this.FReaderName = NewName;
                }
              }
              else
                if (SBUtils.__Global.CompareContent(PropID, SBCryptoProv.__Global.SB_PROVPROP_SC_HANDLE))
                  this.FCardHandle = new IntPtr(SBCryptoProvUtils.__Global.GetInt64PropFromBuffer(Value, 0));
                else
                  throw new EElSmartCardCryptoProviderError(88082, "Unsupported property ({0})", SBUtils.__Global.BinaryToString(PropID));
    }

    /// <summary>
    /// Normalizes the algorithm constant first, so the support check, the key's FAlgorithm and the
    /// error message all use the same value. The new key goes into FKeys only when StoreKeys is
    /// set.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoKey CreateKey(int Algorithm, int Mode, SBRDN.TElRelativeDistinguishedName Params = null)
    {
      Algorithm = SBConstants.__Global.NormalizeAlgorithmConstant(Algorithm);
      TElCustomCryptoKey Result;
      if (this.IsAlgorithmSupported(Algorithm, Mode))
      {
        Result = this.InternalCreateCryptoKey(this);
        (Result as TElSmartCardCryptoKey).FAlgorithm = Algorithm;
        if (this.FOptions.StoreKeys)
        {
          this.FLock.WaitToWrite();
          try
          {
            this.FKeys.Add(Result);
          }
          finally
          {
            this.FLock.Done();
          }
        }

      }
      else
        throw new EElSmartCardCryptoProviderError(88081, Algorithm, "Unsupported algorithm ({0})", Algorithm);
      return Result;
    }

    /// <summary>
    /// The support check resolves the OID with the second argument true, while FAlgorithm is
    /// stamped using false; registration follows the numeric overload.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, SBRDN.TElRelativeDistinguishedName Params = null)
    {
      TElCustomCryptoKey Result;
      if (this.IsAlgorithmSupported(AlgOID, AlgParams, 0))
      {
        Result = this.InternalCreateCryptoKey(this);
        (Result as TElSmartCardCryptoKey).FAlgorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, false);
        if (this.FOptions.StoreKeys)
        {
          this.FLock.WaitToWrite();
          try
          {
            this.FKeys.Add(Result);
          }
          finally
          {
            this.FLock.Done();
          }
        }

      }
      else
        throw new EElSmartCardCryptoProviderError(88081, "Unsupported algorithm ({0})", SBStrUtils.__Global.OIDToStr(AlgOID));
      return Result;
    }

    /// <summary>
    /// Only keys owned by this provider may be cloned. The IndexOf test adds the clone to FKeys
    /// only once, even if Clone returns an instance already listed.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key)
    {
      if (!this.OwnsObject(Key))
        throw new EElSmartCardCryptoProviderError(88070, "Invalid key material");
      TElCustomCryptoKey Result = Key.Clone(null);
      if (this.FOptions.StoreKeys)
      {
        this.FLock.WaitToWrite();
        try
        {
          if (this.FKeys.IndexOf(Result) < 0)
            this.FKeys.Add(Result);
        }
        finally
        {
          this.FLock.Done();
        }
      }
      return Result;
    }

    /// <summary>
    /// Keys owned elsewhere are ignored. An owned key leaves the registry under the lock, is
    /// detached through DropObject and freed, leaving the caller's reference null.
    /// </summary>
    [SecuritySafeCritical]
    override public void ReleaseKey(ref TElCustomCryptoKey Key)
    {
      if (this.OwnsObject(Key))
      {
        this.FLock.WaitToWrite();
        try
        {
          int i = this.FKeys.IndexOf(Key);
          if (i >= 0)
            this.FKeys.RemoveAt(i);
        }
        finally
        {
          this.FLock.Done();
        }
        (Key as TElSmartCardCryptoKey).DropObject();
        object TempObject = Key;
        SBUtils.__Global.FreeAndNil(ref TempObject);
        Key = (TElCustomCryptoKey)TempObject;

      }
    }

    /// <summary>
    /// Mirrors ReleaseKey, but calls InternalDeleteKey instead of DropObject before freeing the key
    /// and nulling the caller's reference.
    /// </summary>
    [SecuritySafeCritical]
    override public void DeleteKey(ref TElCustomCryptoKey Key)
    {
      if (this.OwnsObject(Key))
      {

        this.FLock.WaitToWrite();
        try
        {
          int i = this.FKeys.IndexOf(Key);
          if (i >= 0)
            this.FKeys.RemoveAt(i);
        }
        finally
        {
          this.FLock.Done();
        }
        this.InternalDeleteKey(Key);
        object TempObject = Key;
        SBUtils.__Global.FreeAndNil(ref TempObject);
        Key = (TElCustomCryptoKey)TempObject;

      }
    }

    /// <summary>
    /// Unwraps a key with a smart-card key. Decrypt runs twice: first with a null buffer to get the
    /// size, then into a buffer of that size, trimmed to the length produced. The value goes into a
    /// new key from whichever provider the manager picks for the wrapped key's algorithm, so the
    /// result is not owned by this provider.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID, byte[] EncKeyAlgParams, TElCustomCryptoKey Key, byte[] KeyAlgOID,
      byte[] KeyAlgParams, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Key is TElSmartCardCryptoKey))
        throw new EElSmartCardCryptoProviderError(88085, "Unsupported key material");
      int TempSize = 0;
      byte[] Temp = null;
      this.Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref Temp, 0, ref TempSize);
      SBUtils.__Global.SetLength(ref Temp, TempSize);
      this.Decrypt(KeyAlgOID, KeyAlgParams, 0, Key, EncKey, EncKeyStartIndex, EncKeySize, ref Temp, 0, ref TempSize, Params, ProgressFunc, ProgressData);
      SBUtils.__Global.SetLength(ref Temp, TempSize);
      TElCustomCryptoProvider Prov = this.ReturnCryptoProviderManager().GetSuitableProvider(EncKeyAlgOID, EncKeyAlgParams, 0);
      TElCustomCryptoKey ClearKey = Prov.CreateKey(EncKeyAlgOID, EncKeyAlgParams, Params);
      ClearKey.Value = Temp;
      return ClearKey;
    }

    /// <summary>
    /// Builds an object through the factory hook and registers it in FObjects when StoreKeys is
    /// set.
    /// </summary>
    public override TElCustomCryptoObject CreateObject(SBRDN.TElRelativeDistinguishedName Params = null)
    {
      TElCustomCryptoObject Result = this.InternalCreateCryptoObject(this);
      if (this.FOptions.StoreKeys)
      {
        this.FLock.WaitToWrite();
        try
        {
          this.FObjects.Add(Result);
        }
        finally
        {
          this.FLock.Done();
        }
      }
      return Result;
    }

    /// <summary>
    /// Mirrors CloneKey for objects: ownership is required and the clone is listed at most once.
    /// </summary>
    public override TElCustomCryptoObject CloneObject(TElCustomCryptoObject Obj)
    {
      if (!this.OwnsObject(Obj))
        throw (new EElSmartCardCryptoProviderError(88070, "Invalid key material"));
      TElCustomCryptoObject o = Obj.Clone(null);
      if (this.FOptions.StoreKeys)
      {
        this.FLock.WaitToWrite();
        try
        {
          if (this.FObjects.IndexOf(o) < 0)
            this.FObjects.Add(o);
        }
        finally
        {
          this.FLock.Done();
        }
      }
      return o;
    }

    /// <summary>
    /// Mirrors ReleaseKey for objects: unowned objects are ignored, owned ones are unlisted,
    /// detached through DropObject, freed and nulled.
    /// </summary>
    public override void ReleaseObject(ref TElCustomCryptoObject Obj)
    {
      if (this.OwnsObject(Obj))
      {
        this.FLock.WaitToWrite();
        try
        {
          int i = this.FObjects.IndexOf(Obj);
          if (i >= 0)
            this.FObjects.RemoveAt(i);
        }
        finally
        {
          this.FLock.Done();
        }
        (Obj as TElSmartCardCryptoObject).DropObject();
        object TempObject = Obj;
        SBUtils.__Global.FreeAndNil(ref TempObject);
        Obj = (TElCustomCryptoObject)TempObject;
      }
    }

    /// <summary>
    /// Mirrors DeleteKey for objects, calling InternalDeleteObject before freeing.
    /// </summary>
    public override void DeleteObject(ref TElCustomCryptoObject Obj)
    {
      if (this.OwnsObject(Obj))
      {
        this.FLock.WaitToWrite();
        try
        {
          int i = this.FObjects.IndexOf(Obj);
          if (i >= 0)
            this.FObjects.RemoveAt(i);
        }
        finally
        {
          this.FLock.Done();
        }
        this.InternalDeleteObject(Obj);
        object TempObject = Obj;
        SBUtils.__Global.FreeAndNil(ref TempObject);
        Obj = (TElCustomCryptoObject)TempObject;
      }
    }

    /// <summary>
    /// The numeric form goes straight to EncryptInitInt.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      return this.EncryptInitInt(Algorithm, Mode, Key, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Resolves the OID with the second argument false and goes through the virtual numeric
    /// EncryptInit.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      return this.EncryptInit(SBConstants.__Global.GetAlgorithmByOID(AlgOID, false), Mode, Key, Params, ProgressFunc, ProgressData);
    }

    [SecuritySafeCritical]
    override public TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      return this.DecryptInitInt(Algorithm, Mode, Key, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// OID form of DecryptInitInt that builds the context through the OID factory; here the lock
    /// covers only registration, not InternalDecryptInit.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      TElCustomCryptoContext Result;
      // Like the numeric overload, this one calls InternalDecryptInit only for symmetric
      // algorithms.
      if (this.IsOperationSupported(2, AlgOID, AlgParams, Mode, Key, Params))
      {
        Result = this.InternalCreateCryptoContext(AlgOID, AlgParams, Mode, Key, TSBSmartCardCryptoContextOperation.sccoDecrypt, this, Params);
        if (this.FOptions.StoreKeys)
        {
          this.FLock.WaitToWrite();
          try
          {
            this.FContexts.Add(Result);
          }
          finally
          {
            this.FLock.Done();
          }
        }
        // The algorithm is resolved with the second argument false only to decide whether the
        // symmetric init hook runs.
        int Algorithm = SBConstants.__Global.GetAlgorithmByOID(AlgOID, false);
        if (SBConstants.__Global.IsSymmetricKeyAlgorithm(Algorithm))
          this.InternalDecryptInit((TElSmartCardCryptoContext)Result, Algorithm, Mode, Key, Params, ProgressFunc, ProgressData);
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// Only detached signing is available: a non-detached request raises 'Feature not available'
    /// after the support check with operation code 4. The context is created and registered without
    /// any init hook; the work happens in SignUpdate and SignFinal.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      TElCustomCryptoContext Result;
      if (this.IsOperationSupported(4, Algorithm, 0, Key, Params))
      {
        if (!Detached)
          throw new EElSmartCardCryptoProviderError(88066, "Feature not available");
        Result = this.InternalCreateCryptoContext(Algorithm, 0, Key, TSBSmartCardCryptoContextOperation.sccoSignDetached, this, Params);
        if (this.FOptions.StoreKeys)
        {
          this.FLock.WaitToWrite();
          try
          {
            this.FContexts.Add(Result);
          }
          finally
          {
            this.FLock.Done();
          }
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// OID form with the same detached-only rule, built through the OID factory overload.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      TElCustomCryptoContext Result;
      if (this.IsOperationSupported(4, AlgOID, AlgParams, 0, Key, Params))
      {
        if (!Detached)
          throw new EElSmartCardCryptoProviderError(88066, "Feature not available");
        Result = this.InternalCreateCryptoContext(AlgOID, AlgParams, 0, Key, TSBSmartCardCryptoContextOperation.sccoSignDetached, this, Params);
        if (this.FOptions.StoreKeys)
        {
          this.FLock.WaitToWrite();
          try
          {
            this.FContexts.Add(Result);
          }
          finally
          {
            this.FLock.Done();
          }
        }
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// Sets up a detached verification context after the support check with operation code 6. The
    /// signature range is copied into FSignature, so the caller's buffer may change afterwards.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, SBRDN.TElRelativeDistinguishedName Params = null,
      TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElCustomCryptoContext Result = null;
      if (this.IsOperationSupported(6, Algorithm, 0, Key, Params))
      {
        // A null from GetPublic means the key itself is used for verification.
        TElCustomCryptoKey PubKey = (Key as TElSmartCardCryptoKey).GetPublic();
        if (PubKey == null)
        {
          PubKey = Key;
        }
        try
        {
          Result = this.InternalCreateCryptoContext(Algorithm, 0, PubKey, TSBSmartCardCryptoContextOperation.sccoVerifyDetached, this, Params);
          (Result as TElSmartCardCryptoContext).FSignature = SBUtils.__Global.CloneArray(SigBuffer, SigStartIndex, SigSize);
          // FReleaseKeyObject is set only when GetPublic returned a separate key, never for the
          // caller's own Key.
          if (PubKey != Key)
          {
            (Result as TElSmartCardCryptoContext).FReleaseKeyObject = true;
          }
          if (this.FOptions.StoreKeys)
            {
              this.FLock.WaitToWrite();
              try
              {
                this.FContexts.Add(Result);
              }
              finally
              {
                this.FLock.Done();
              }
            }
        }
        catch (System.Exception E)
        {
          // Exceptions the default handler claims are rethrown; otherwise a separately obtained
          // public key is released through its own provider.
          if (SBUtils.__Global.DefaultExceptionHandler(E))
            {
              throw;
            }
          if (PubKey != Key)
          {
            PubKey.CryptoProvider.ReleaseKey(ref PubKey);
          }
        }
        // The verify hook receives the same key the context was built with, along with the
        // original signature range.
        this.InternalVerifyInit((TElSmartCardCryptoContext)Result, Algorithm, PubKey, SigBuffer, SigStartIndex, SigSize, Params, ProgressFunc, ProgressData);
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// OID form of the same setup, using the OID factory and the OID verify hook.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] SigBuffer, int SigStartIndex, int SigSize, SBRDN.TElRelativeDistinguishedName Params = null,
      TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      TElCustomCryptoContext Result = null;
      if (this.IsOperationSupported(6, AlgOID, AlgParams, 0, Key, Params))
      {
        TElCustomCryptoKey pubKey = (Key as TElSmartCardCryptoKey).GetPublic();
        if (pubKey == null)
        {
          pubKey = Key;
        }
        try
        {
          // This overload builds the context with pubKey, the same key InternalVerifyInit below
          // receives.
          Result = this.InternalCreateCryptoContext(AlgOID, AlgParams, 0, pubKey, TSBSmartCardCryptoContextOperation.sccoVerifyDetached, this, Params);
          (Result as TElSmartCardCryptoContext).FSignature = SBUtils.__Global.CloneArray(SigBuffer, SigStartIndex, SigSize);
          if (pubKey != Key)
          {
            (Result as TElSmartCardCryptoContext).FReleaseKeyObject = true;
          }
          if (this.FOptions.StoreKeys)
            {
              this.FLock.WaitToWrite();
              try
              {
                this.FContexts.Add(Result);
              }
              finally
              {
                this.FLock.Done();
              }
            }
        }
        catch (System.Exception E)
        {
          if (SBUtils.__Global.DefaultExceptionHandler(E))
            {
              throw;
            }
          if (pubKey != Key)
          {
            pubKey.CryptoProvider.ReleaseKey(ref pubKey);
          }
        }
        this.InternalVerifyInit((TElSmartCardCryptoContext)Result, AlgOID, AlgParams, pubKey, SigBuffer, SigStartIndex, SigSize, Params, ProgressFunc, ProgressData);
      }
      else
        throw new EElSmartCardCryptoProviderError(88067, "Unsupported operation");
      return Result;
    }

    /// <summary>
    /// Thin public entry point over EncryptUpdateInt.
    /// </summary>
    [SecuritySafeCritical]
    override public void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      this.EncryptUpdateInt(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize,
          Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Thin public entry point over DecryptUpdateInt.
    /// </summary>
    [SecuritySafeCritical]
    override public void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      this.DecryptUpdateInt(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize,
          Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// For PKI contexts a null OutBuffer is a size probe answered with 1. Otherwise pre-hashed
    /// input is spooled, and raw data goes to the card through InternalSignUpdate when
    /// FSpecSignMechanism is not -1, or else into FHashContext on that context's own provider.
    /// Nothing is output before SignFinal, and non-PKI contexts are left untouched.
    /// </summary>
    [SecuritySafeCritical]
    override public void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw (new EElSmartCardCryptoProviderError(88074, "Invalid context"));
      if ((Context as TElSmartCardCryptoContext).FContextType == TSBSmartCardCryptoContextType.scctPKICrypto)
      {
        if (OutBuffer != null)
        {
          TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
          if (CrContext.FInputIsHash)
          {
            int OldSize = CrContext.FSpool != null ? CrContext.FSpool.Length : 0;
            SBUtils.__Global.SetLength(ref CrContext.FSpool, OldSize + InSize);
            SBUtils.__Global.SBMove(InBuffer, InStartIndex, CrContext.FSpool, OldSize, InSize);
            OutSize = 0;
          }
          else
          {
            if (CrContext.FSpecSignMechanism != -1)
            {
              this.InternalSignUpdate(CrContext, InBuffer, InStartIndex, InSize, ref OutBuffer, OutStartIndex, ref OutSize, Params, ProgressFunc, ProgressData);
                    }
            else
            {
              CrContext.FHashContext.CryptoProvider.HashUpdate(CrContext.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
            }
            OutSize = 0;
          }
        }
        else
        {
          OutSize = 1;
        }
      }
    }

    /// <summary>
    /// Same input handling as SignUpdate without the card-side mechanism branch: pre-hashed input
    /// is spooled and raw data feeds FHashContext.
    /// </summary>
    [SecuritySafeCritical]
    override public void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize,
      SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw (new EElSmartCardCryptoProviderError(88074, "Invalid context"));
      if ((Context as TElSmartCardCryptoContext).FContextType == TSBSmartCardCryptoContextType.scctPKICrypto)
      {
        if (OutBuffer != null)
        {
          TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
          if (CrContext.FInputIsHash)
          {
            int OldSize = CrContext.FSpool != null ? CrContext.FSpool.Length : 0;
            SBUtils.__Global.SetLength(ref CrContext.FSpool, OldSize + InSize);
            SBUtils.__Global.SBMove(InBuffer, InStartIndex, CrContext.FSpool, OldSize, InSize);
            OutSize = 0;
          }
          else
          {
            CrContext.FHashContext.CryptoProvider.HashUpdate(CrContext.FHashContext, InBuffer, InStartIndex, InSize, Params, null, null);
            OutSize = 0;
          }
        }
        else
        {
          OutSize = 1;
        }
      }
    }

    /// <summary>
    /// Thin public entry point over EncryptFinalInt.
    /// </summary>
    [SecuritySafeCritical]
    override public void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      this.EncryptFinalInt(Context, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Thin public entry point over DecryptFinalInt.
    /// </summary>
    [SecuritySafeCritical]
    override public void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      this.DecryptFinalInt(Context, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Signs on the card in two passes. The sign source is built once and kept in FSignSource, so
    /// the size probe and the real call sign the same bytes.
    /// </summary>
    [SecuritySafeCritical]
    override public void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      if (!(Context is TElSmartCardCryptoContext))
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      if ((Context as TElSmartCardCryptoContext).FContextType == TSBSmartCardCryptoContextType.scctPKICrypto)
      {
        TElSmartCardCryptoContext CrContext = Context as TElSmartCardCryptoContext;
        // Pre-hashed input is taken from the spool. Otherwise the running hash is finished and its
        // context released through its provider; a missing hash context leaves an empty source.
        if ((CrContext.FSignSource != null ? CrContext.FSignSource.Length : 0) == 0)
        {
          if (CrContext.FInputIsHash)
            CrContext.FSignSource = SBUtils.__Global.CloneArray(CrContext.FSpool);
          else
          {
            byte[] Hash;
            if (CrContext.FHashContext != null)
            {
              Hash = SBUtils.__Global.CloneArray(CrContext.FHashContext.CryptoProvider.HashFinal(CrContext.FHashContext, null, null, null));
              if (CrContext.FHashContext.CryptoProvider != null)
                CrContext.FHashContext.CryptoProvider.ReleaseCryptoContext(ref CrContext.FHashContext);
            }
            else
              Hash = SBUtils.__Global.EmptyArray();
            CrContext.FSignSource = SBUtils.__Global.CloneArray(Hash);
          }
          // Unless the algorithm is 29698, 29701 or 29702, a context with FUseAlgorithmPrefix
          // wraps the digest in the DigestInfo built by AddAlgorithmPrefix, using the OID of the
          // hash function in use.
          if (CrContext.FUseAlgorithmPrefix && CrContext.Algorithm != 29698 && CrContext.Algorithm != 29701 &&
            CrContext.Algorithm != 29702)
          {
            CrContext.FSignSource = AddAlgorithmPrefix(CrContext.GetUsedHashFunctionOID(), CrContext.FSignSource);
          }
        }
        int Temp = 0;
        byte[] Signature = null;
        // Size probe: Temp receives the signature length, reported as at least 1 when Buffer is
        // null.
        this.SignPKI(CrContext, CrContext.FSignSource, 0, (CrContext.FSignSource != null ? CrContext.FSignSource.Length : 0), ref Signature, 0, ref Temp);
        if (Buffer == null)
        {
          Size = Temp;
          if (Size == 0)
            Size = 1;
        }
        else
        {
          // A caller buffer smaller than the probed size raises 'Buffer too small'; otherwise the
          // signature is written at StartIndex, and a false result raises 'Signing failed'.
          if (Size < Temp)
            throw new EElSmartCardCryptoProviderError(88080, "Buffer too small");
          bool Res = this.SignPKI(CrContext, CrContext.FSignSource, 0, (CrContext.FSignSource != null ? CrContext.FSignSource.Length : 0),
            ref Buffer, StartIndex, ref Size);
          if (!Res)
            throw new EElSmartCardCryptoProviderError(88094, "Signing failed");
        }
      }
    }

    /// <summary>
    /// Thin public entry point over VerifyFinalInt.
    /// </summary>
    [SecuritySafeCritical]
    override public int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex, ref int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      return this.VerifyFinalInt(Context, ref Buffer, StartIndex, ref Size, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Thin public entry point over the numeric HashInitInt.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      return this.HashInitInt(Algorithm, Key, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Thin public entry point over the OID HashInitInt, which loops back through the numeric
    /// HashInit.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      return this.HashInitInt(AlgOID, AlgParams, Key, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Thin public entry point over HashUpdateInt.
    /// </summary>
    [SecuritySafeCritical]
    override public void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null,
      object ProgressData = null)
    {
      this.HashUpdateInt(Context, Buffer, StartIndex, Size, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Goes through HashFinalInt, which returns the digest from InternalHashFinal.
    /// </summary>
    [SecuritySafeCritical]
    override public byte[] HashFinal(TElCustomCryptoContext Context, SBRDN.TElRelativeDistinguishedName Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
    {
      return this.HashFinalInt((TElSmartCardCryptoContext)Context, Params, ProgressFunc, ProgressData);
    }

    /// <summary>
    /// Accepts only smart-card contexts created by this provider. The context is removed from
    /// FContexts if listed, then freed, leaving the caller's reference null.
    /// </summary>
    [SecuritySafeCritical]
    override public void ReleaseCryptoContext(ref TElCustomCryptoContext Context)
    {
      if (!(Context is TElSmartCardCryptoContext) || (Context.CryptoProvider != this))
        throw new EElSmartCardCryptoProviderError(88074, "Invalid context");
      this.FLock.WaitToWrite();
      try
      {
        int i = this.FContexts.IndexOf(Context);
        if (i >= 0)
          this.FContexts.RemoveAt(i);
      }
      finally
      {
        this.FLock.Done();
      }
      object TempObject = Context;
      SBUtils.__Global.FreeAndNil(ref TempObject);
      Context = (TElCustomCryptoContext)TempObject;

    }

    /// <summary>
    /// Creating containers is not available on this provider.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoKeyContainer CreateKeyContainer(bool Persistent, string ID, TSBKeyContainerAccessMode AccessMode, SBRDN.TElRelativeDistinguishedName Params = null)
    {
      throw new EElSmartCardCryptoProviderError(88066, "Feature not available");
    }

    /// <summary>
    /// Only the single unnamed container is available: a non-empty ID raises 'Key container not
    /// found', and modes other than open-existing or open-or-create raise 'Unsupported key
    /// container access mode'.
    /// </summary>
    [SecuritySafeCritical]
    override public TElCustomCryptoKeyContainer OpenKeyContainer(string ID, TSBKeyContainerAccessMode AccessMode, bool ReadOnly, SBRDN.TElRelativeDistinguishedName Params = null)
    {
      if (((ID != null) ? ID.Length : 0) != 0)
        throw new EElSmartCardCryptoProviderError(88114, "Key container not found");

      if ((AccessMode != TSBKeyContainerAccessMode.acOpenExisting) && (AccessMode != TSBKeyContainerAccessMode.acOpenOrCreate))
      {
        throw new EElSmartCardCryptoProviderError(88115, "Unsupported key container access mode");
      }

      // The container is opened before it is stored, so a failing Open leaves FContainer
      // unchanged; a successful one replaces it under the lock.
      TElCustomCryptoKeyContainer Result = this.InternalCreateKeyContainer(this);
      try
      {
        (Result as TElSmartCardCryptoKeyContainer).Open(ID, AccessMode, ReadOnly, Params as TElCPParameters);
      }
      catch (System.Exception)
      {
        throw;
      }
      this.FLock.WaitToWrite();
      try
      {
        this.FContainer = Result as TElSmartCardCryptoKeyContainer;
      }
      finally
      {
        this.FLock.Done();
      }
      return Result;
    }

    /// <summary>
    /// Containers other than FContainer are ignored. The current one is closed, freed and cleared
    /// under the write lock, so the provider has no open container afterwards.
    /// </summary>
    [SecuritySafeCritical]
    override public void ReleaseKeyContainer(ref TElCustomCryptoKeyContainer KeyContainer)
    {
      if (KeyContainer == this.FContainer)
      {
        this.FLock.WaitToWrite();
        try
        {
          (KeyContainer as TElSmartCardCryptoKeyContainer).Close(null);
          object TempObject = KeyContainer;
          SBUtils.__Global.FreeAndNil(ref TempObject);
          KeyContainer = (TElCustomCryptoKeyContainer)TempObject;

          this.FContainer = null;
        }
        finally
        {
          this.FLock.Done();
        }
      }
    }

    /// <summary>
    /// Deleting containers is not available on this provider.
    /// </summary>
    [SecuritySafeCritical]
    override public void DeleteKeyContainer(ref TElCustomCryptoKeyContainer KeyContainer)
    {
      throw new EElSmartCardCryptoProviderError(88066, "Feature not available");
    }

    /// <summary>
    /// Always reports exactly one container, whose ID is the empty string, adding it to IDList when
    /// one is given.
    /// </summary>
    public override int ListKeyContainers(TElStringList IDList, SBRDN.TElRelativeDistinguishedName Params = null)
    {
      int Result = 1;
      if (IDList != null)
      {
        IDList.Add("");
      }
      return Result;
    }

    /// <summary>
    /// Paged form: only a page starting at 0 with room for at least one entry returns the single
    /// empty ID; StartIndex 1 or MaxCount 0 returns 0.
    /// </summary>
    public override int ListKeyContainers(TElStringList IDList, int StartIndex, int MaxCount, SBRDN.TElRelativeDistinguishedName Params = null)
    {
      int Result;
      if ((StartIndex == 0) && (MaxCount > 0))
      {
        Result = 1;
        if (IDList != null)
        {
          IDList.Add("");
        }
      }
      else
      {
        Result = 0;
      }
      return Result;
    }

    /// <summary>
    /// Returns the shared metaclass singleton.
    /// </summary>
    public override TElCustomCryptoProvider.MetaClass GetMetaClass()
    {
      return TElSmartCardCryptoProvider.MetaClass.Instance;
    }

    public bool IsObsolete
    {
      get
      {
        return FIsObsolete;
      }

      set
      {
        FIsObsolete = value;
      }
    }

    /// <summary>
    /// Handlers are combined into and removed from FOnAttributesPrepared with the standard delegate
    /// combine and remove.
    /// </summary>
    public event TSBSmartCardCryptoProviderAttributesPreparedEvent OnAttributesPrepared
    {
      add
      {
        FOnAttributesPrepared = (TSBSmartCardCryptoProviderAttributesPreparedEvent)System.Delegate.Combine(FOnAttributesPrepared, value);
      }
      remove
      {
        FOnAttributesPrepared = (TSBSmartCardCryptoProviderAttributesPreparedEvent)System.Delegate.Remove(FOnAttributesPrepared, value);
      }
    }

    /// <summary>
    /// Read-only here; the reader name and card handle change through SetProviderProp.
    /// </summary>
    public string ReaderName
    {
      get
      {
        return FReaderName;
      }
    }

    public IntPtr CardHandle
    {
      get
      {
        return FCardHandle;
      }
    }
  }


}
