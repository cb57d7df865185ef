/*
 * Stores, loads and wraps the keys and security metadata of a data storage. Two key protection
 * handlers keep key bytes either encrypted in a PKCS#7 encryptedData container or as plain bytes.
 * A factory keeps one prototype handler per OID and makes new handlers from it. A base security
 * handler puts its own saved bytes in a PKCS#7 message tagged with its OID and reads them back. A
 * storage object owns its security handler, and an object list keeps visible and hidden objects
 * and frees both.
 */
using SBPKCS7;
using SBPKCS12;

namespace SBDataStorage
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Collections;
  using System.Runtime.CompilerServices;

  using SBUtils;
  using static SBUtils.__Global;
  using SBConstants;
  using SBASN1;
  using SBASN1Tree;
  using SBX509;
  using SBCustomCertStorage;
  using SBStrUtils;
  using static SBStrUtils.__Global;
  using static SBPKCS7.__Global;
  using SBMessages;

  /* TElDSEncryptedDataKeyProtectionHandler */
  public class TElDSEncryptedDataKeyProtectionHandler : TElDSCustomKeyProtectionHandler
  {
      /// <summary>
      /// Algorithm id passed to the message encryptor and decryptor; Reset sets it to a default and
      /// Load replaces it with the value read from the container.
      /// </summary>
      protected int FAlgorithm;

	  protected int FBitsInKey;

	  /// <summary>
	  /// Decrypted key kept after the first successful decryption; an empty array means GetKey must
	  /// decrypt again.
	  /// </summary>
	  protected byte[] FCachedKey;

	  /// <summary>
	  /// Encrypted container bytes as loaded or as produced by SetKey; Save returns this array
	  /// itself, not a copy.
	  /// </summary>
	  protected byte[] FEncryptedData;

	  /// <summary>
	  /// Key material used only by SetKey to encrypt; decryption uses FGenericKeys instead.
	  /// </summary>
	  protected byte[] FEncryptionKey;

	  /// <summary>
	  /// Candidate key materials that DecryptKey tries in list order.
	  /// </summary>
	  protected TElByteArrayList FGenericKeys;

	  /// <summary>
	  /// Null-tolerant length, so empty and null arrays both count as 0.
	  /// </summary>
	  private static int Length(byte[] Data)
	  {
		  return Data != null ? Data.Length : 0;
	  }

	  /// <summary>
	  /// Tries each generic key in order and keeps the output of the first one that decrypts with
	  /// result 0. If the list is empty, R stays 0 and the error reads "Decryption error (0)";
	  /// otherwise the error shows the last failing result.
	  /// </summary>
	  protected void DecryptKey()
	  {
		  TElMessageDecryptor Msg;
		  byte[] Buf = null;
		  int I, R, N;

		  byte[] Key = null;
		  R = 0;
		  Msg = new TElMessageDecryptor();
		  try
		  {
			  Msg.DecryptionOptions = 1;
			  I = Length(FEncryptedData);
			  SetLength(ref Buf, I);
			  for (N = 0; N < FGenericKeys.Count; N++)
			  {
				  // The raw key is derived from the generic key material and the current
				  // algorithm, so Load must have set FAlgorithm before this runs.
				  Key = GenerateRawEncryptionKey(FGenericKeys[N], FAlgorithm);
				  R = Msg.Decrypt(FEncryptedData, 0, Length(FEncryptedData), Buf, 0, ref I, Key);
				  if (R == 0)
				  {
					  FCachedKey = CloneArray(Buf, 0, I);
					  return;
				  }
			  }
			  throw new EElKeyProtectionHandlerError(String.Format("Decryption error ({0})", R));
		  }
		  finally
		  {
			  object tempMsg = Msg;
			  FreeAndNil(ref tempMsg);
			  Msg = tempMsg as TElMessageDecryptor;
			  ReleaseArray(ref Buf);
			  ReleaseArray(ref Key);
		  }
	  }
	  
	  public TElDSEncryptedDataKeyProtectionHandler() : base ()
	  {
	  	FCachedKey = EmptyArray();
		FEncryptedData = EmptyArray();
		FEncryptionKey = EmptyArray();
		FGenericKeys = new TElByteArrayList();
		// Reset needs FGenericKeys to exist because it clears that list, so the list is created
		// before this call.
		Reset();
	  }

	  public override void Destroy()
	  {
		  Reset();
		  object tempKeys = FGenericKeys;
		  FreeAndNil(ref tempKeys);
		  FGenericKeys = tempKeys as TElByteArrayList;
		  ReleaseArray(ref FCachedKey);
		  ReleaseArray(ref FEncryptedData);
		  ReleaseArray(ref FEncryptionKey);
		  base.Destroy();
	  }

	  public override byte[] GetOID()
	  {
	  	  return (byte[])SB_OID_PKCS7_ENCRYPTED_DATA;
	  }

	  public override string GetDescription()
	  {
	  	  return "PKCS7-compliant encryptedData key container handler";
	  }

	  public override TElDSCustomKeyProtectionHandler CreateInstance()
	  {
	  	  return new TElDSEncryptedDataKeyProtectionHandler();
	  }

	  /// <summary>
	  /// Parses the container with an empty key only to learn its algorithm. Other non-zero
	  /// results, such as a failure from having no key, are accepted here; only two specific result
	  /// codes count as a malformed container.
	  /// </summary>
	  public override void Load(byte[] Buffer)
	  {
		  TElMessageDecryptor Msg;
		  byte[] Buf = null;

		  Reset();
		  FEncryptedData = CloneArray(Buffer);
		  Msg = new TElMessageDecryptor();
		  try
		  {
			  Msg.DecryptionOptions = 1;
			  int tempBufLen;

			  tempBufLen = Length(Buffer);
			  SetLength(ref Buf, tempBufLen);
			  int result = Msg.Decrypt(Buffer, 0, Length(Buffer), Buf, 0, ref tempBufLen, EmptyArray());
			  if ((result == 8193) || (result == 8198))
					  throw new EElKeyProtectionHandlerError("Bad enveloped data");
			  // FAlgorithm is taken from the decryptor so that DecryptKey and SetKey later use the
			  // container's algorithm instead of the default.
			  FAlgorithm = Msg.Algorithm;
		  }
		  finally
		  {
			  ReleaseArray(ref Buf);
			  object tempMsg = Msg;
			  FreeAndNil(ref tempMsg);
			  Msg = tempMsg as TElMessageDecryptor;
		  }
	  }

	  public override byte[] Save()
	  {
		  return FEncryptedData;
	  }

	  /// <summary>
	  /// Decrypts lazily: the first call, or the first call after ClearCache or Load, runs
	  /// DecryptKey and may throw if no generic key works.
	  /// </summary>
	  public override byte[] GetKey()
	  {
		  if (Length(FCachedKey) == 0)
			  DecryptKey();
		  return FCachedKey;
	  }

	  /// <summary>
	  /// Encrypts Key under FEncryptionKey with the current algorithm and key size and replaces the
	  /// stored container. If encryption fails, the old container and cache stay unchanged and an
	  /// error is thrown.
	  /// </summary>
	  public override void SetKey(byte[] Key)
	  {
		  TElMessageEncryptor Msg;
		  byte[] Buf = null;
		  int R;
		  int len = 0;
		  byte[] EncryptionKey = null;

		  Msg = new TElMessageEncryptor();
		  try
		  {
			  EncryptionKey = GenerateRawEncryptionKey(FEncryptionKey, FAlgorithm);
			  Msg.EncryptionOptions = 2;
			  Msg.Algorithm = FAlgorithm;
			  Msg.BitsInKey = FBitsInKey;
			  Msg.UseUndefSize = false;
			  len = 0;
			  // The first call passes a null buffer and len 0 so the encryptor reports the needed
			  // output size. The second call below writes into a buffer of that size.
			  Msg.Encrypt(Key, 0, Length(Key), Buf, 0, ref len, EncryptionKey);
			  SetLength(ref Buf, len);
			  R = Msg.Encrypt(Key, 0, Length(Key), Buf, 0, ref len, EncryptionKey);
			  if (R == 0)
				  FEncryptedData = CloneArray(Buf, 0, len);
			  else
				  throw new EElKeyProtectionHandlerError(String.Format("Encryption error ({0})", R));
			  // The caller's array is cached by reference, so GetKey returns the same array
			  // without decrypting.
			  FCachedKey = Key;
		  }
		  finally
		  {
			  object tempMsg = Msg;
			  FreeAndNil(ref tempMsg);
			  Msg = tempMsg as TElMessageEncryptor;
			  ReleaseArray(ref Buf);
			  ReleaseArray(ref EncryptionKey);
		  }
	  }

	  /// <summary>
	  /// Reset drops the cached key with the container it came from; FEncryptionKey stays.
	  /// </summary>
	  public override void Reset()
	  {
		  SetLength(ref FEncryptedData, 0);
		  SetLength(ref FCachedKey, 0);
		  // Defaults applied on every Reset and in the constructor; a later Load replaces the
		  // algorithm.
		  FAlgorithm = 28679;
		  FBitsInKey = 256;
		  FGenericKeys.Clear();
	  }

	  /// <summary>
	  /// Returns true at once when a key is cached. Otherwise it tries a decryption and turns its
	  /// failure into false, unless DefaultExceptionHandler asks for the exception to be rethrown.
	  /// </summary>
	  public override bool KeyAvailable()
	  {
		  if (Length(FCachedKey) > 0)
			  return true;
		  try
		  {
			  DecryptKey();
			  return Length(FCachedKey) > 0;
		  }
		  catch (Exception E)
		  {
			  if (DefaultExceptionHandler(E))
				  throw;
			  return false;
		  }
	  }

	  /// <summary>
	  /// Drops only the decrypted key; the container and generic keys stay, so a later GetKey can
	  /// decrypt again.
	  /// </summary>
	  public override void ClearCache()
	  {
		  SetLength(ref FCachedKey, 0);
	  }

	  public int Algorithm
	  {
		  get { return FAlgorithm; }
		  set { FAlgorithm = value; }
	  }


	  public int BitsInKey
	  {
		  get { return FBitsInKey; }
		  set { FBitsInKey = value; }
	  }


      public byte[] EncryptionKey
      {
          get { return FEncryptionKey; }
          set { FEncryptionKey = value; }
      }


	  /// <summary>
	  /// Read-only reference; callers add candidate keys to this list directly before GetKey or
	  /// KeyAvailable.
	  /// </summary>
	  public TElByteArrayList GenericKeys
	  {
		  get { return FGenericKeys; }
	  }

      /// <summary>
      /// Singleton meta object that the factory uses to create a prototype of this handler type.
      /// </summary>
      public new class MetaClass : TElDSCustomKeyProtectionHandler.MetaClass
      {
          internal static readonly MetaClass fInstance = new MetaClass();

          public MetaClass()
              : base()
          {
          }

          new public static MetaClass Instance { get { return TElDSEncryptedDataKeyProtectionHandler.MetaClass.fInstance; } }

          public override Type ActualType
          {
              get 
              { 
                  return typeof(TElDSEncryptedDataKeyProtectionHandler); 
              }
          }

          public override Object @new()
          {
              return new TElDSEncryptedDataKeyProtectionHandler();
          }
      }

      public override SBDataStorage.TElDSCustomKeyProtectionHandler.MetaClass GetMetaClass()
      {
          return TElDSEncryptedDataKeyProtectionHandler.MetaClass.fInstance;
      }
  }

  /* TElDSPlainKeyProtectionHandler */
  public class TElDSPlainKeyProtectionHandler : TElDSCustomKeyProtectionHandler
  {
      /// <summary>
      /// Raw key bytes; this handler's container content and key are the same bytes.
      /// </summary>
      protected byte[] FData;

	  public TElDSPlainKeyProtectionHandler() : base ()
	  {
	  	FData = EmptyArray();
	  }

	  public override void Destroy()
	  {
		  ReleaseArray(ref FData);
		  base.Destroy();
	  }

	  public override byte[] GetOID()
	  {
	  	  return (byte[])SB_OID_PKCS7_DATA;
	  }

	  public override string GetDescription()
	  {
	  	  return "Plain key container handler";
	  }

	  public override TElDSCustomKeyProtectionHandler CreateInstance()
	  {
	  	  return new TElDSPlainKeyProtectionHandler();
	  }

	  public override void Load(byte[] Buffer)
	  {
		  Reset();
		  FData = CloneArray(Buffer);
	  }

	  public override byte[] Save()
	  {
		  return FData;
	  }

	  public override byte[] GetKey()
	  {
		  // Returns the stored array itself, the same one Save returns.
		  return FData;
	  }

	  public override void SetKey(byte[] Key)
	  {
		  FData = CloneArray(Key);
	  }

	  public override void Reset()
	  {
		  SetLength(ref FData, 0);
	  }

	  /// <summary>
	  /// Always true, even when no key has been loaded or set.
	  /// </summary>
	  public override bool KeyAvailable()
	  {
		  return true;
	  }

      public override void ClearCache()
      {
      }

      public new class MetaClass : TElDSCustomKeyProtectionHandler.MetaClass
      {
          internal static readonly MetaClass fInstance = new MetaClass();

          public MetaClass()
              : base()
          {
          }

          new public static MetaClass Instance { get { return TElDSPlainKeyProtectionHandler.MetaClass.fInstance; } }
          
          public override Type ActualType
          {
              get 
              { 
                  return typeof(TElDSPlainKeyProtectionHandler);  
              }
          }

          public override Object @new()
          {
              return new TElDSPlainKeyProtectionHandler();
          }
      }

      public override SBDataStorage.TElDSCustomKeyProtectionHandler.MetaClass GetMetaClass()
      {
          return TElDSPlainKeyProtectionHandler.MetaClass.fInstance;
      }
  }

  /* TElDSKeyProtectionHandlersFactory */
  public class TElDSKeyProtectionHandlersFactory : TSBDisposableBase
  {
      /// <summary>
      /// Prototype handler instances, at most one per OID, owned and freed by the factory.
      /// </summary>
      protected ArrayList FList;

	  protected int GetRegisteredHandlerCount()
	  {
	  	  return FList.Count;
	  }

	  /// <summary>
	  /// Registration order fixes lookup order; because duplicate OIDs are rejected, each OID has
	  /// one match.
	  /// </summary>
	  protected void RegisterDefaultHandlers()
	  {
	  	  RegisterHandler(TElDSEnvelopedDataKeyProtectionHandler.MetaClass.Instance);
	  	  RegisterHandler(TElDSEncryptedDataKeyProtectionHandler.MetaClass.Instance);
        RegisterHandler(TElDSPlainKeyProtectionHandler.MetaClass.Instance);
	  }

	  protected TElDSCustomKeyProtectionHandler GetRegisteredHandler(int Index)
	  {
	  	  return FList[Index] as TElDSCustomKeyProtectionHandler;
	  }

      /// <summary>
      /// The factory starts with the three default handlers already registered.
      /// </summary>
      public TElDSKeyProtectionHandlersFactory()
	  {
	  	FList = new ArrayList();
	  	RegisterDefaultHandlers();
	  }

	  /// <summary>
	  /// Frees every prototype before freeing the list that holds them.
	  /// </summary>
	  public override void Destroy()
	  {
		  int I;
		  for (I = 0; I <= FList.Count - 1; I++)
			  (FList[I] as TElDSCustomKeyProtectionHandler).Free();
		  object tempList = FList;
		  FreeAndNil(ref tempList);
		  FList = tempList as ArrayList;
		  base.Destroy();
	  }

	  /// <summary>
	  /// Creates a prototype through the meta class and rejects it if a registered handler has the
	  /// same OID. On any failure the new instance is freed before the exception is rethrown, so
	  /// nothing leaks and the list is unchanged.
	  /// </summary>
	  public void RegisterHandler(TElDSCustomKeyProtectionHandler.MetaClass Cls)
	  {
	  	  TElDSCustomKeyProtectionHandler H = Cls.@new() as TElDSCustomKeyProtectionHandler;
	  	  try
	  	  {
	  	  	  int I;
	  	  	  
	  	  	  for (I = 0; I <= RegisteredHandlerCount - 1; I++)
	  	  	  {
	  	  	  	  if (CompareContent(this[I].GetOID(), H.GetOID()))
	  	  	  	  	  throw new EElKeyProtectionHandlerError(String.Format("The handler ({0}) already registered", OIDToStr(H.GetOID())));
	  	  	  }
	  	  	  FList.Add(H);
	  	  }
	  	  catch (Exception)
	  	  {
	  	  	  object tempH = H;
	  	  	  FreeAndNil(ref tempH);
	  	  	  H = tempH as TElDSCustomKeyProtectionHandler;
	  	  	  throw;
	  	  }
	  }

	  /// <summary>
	  /// Frees the prototype at Index and removes it; handler indexes after it move down by one.
	  /// </summary>
	  public void UnregisterHandler(int Index)
	  {
		  (FList[Index] as TElDSCustomKeyProtectionHandler).Free();
		  FList.RemoveAt(Index);
	  }

	  /// <summary>
	  /// Finds the prototype with a matching OID and returns a fresh instance from it, never the
	  /// prototype itself. The caller owns the returned instance.
	  /// </summary>
	  public TElDSCustomKeyProtectionHandler CreateInstance(byte[] OID)
	  {
	  	  int I;

		  for (I = 0; I <= RegisteredHandlerCount - 1; I++)
			  if (CompareContent(this[I].GetOID(), OID))
			  {
				  TElDSCustomKeyProtectionHandler tempThis_is = this[I].CreateInstance();
				  return tempThis_is;
			  }
		  throw new EElKeyProtectionHandlerError(String.Format("The handler ({0}) not found", OIDToStr(OID)));
	  }

	  [IndexerName("RegisteredHandlers")]
	  public TElDSCustomKeyProtectionHandler this[int Index]
	  {
	  	  get { return GetRegisteredHandler(Index); }
	  }
	  
	  public int RegisteredHandlerCount
	  {
	  	  get { return GetRegisteredHandlerCount(); }
	  }
  }

  /* TElCustomDataStorageSecurityHandler */
  [ToolboxItem(false)]
  public class TElCustomDataStorageSecurityHandler : TSBComponentBase
  {
      public new class MetaClass
      {
          internal static readonly MetaClass fInstance = new MetaClass();

          public MetaClass()
              : base()
          {
          }

          public static MetaClass Instance { get { return TElCustomDataStorageSecurityHandler.MetaClass.fInstance; } }
  
          public virtual Type ActualType
          {
              get 
              { 
                  return typeof(TElCustomDataStorageSecurityHandler); 
              }
          }

          public virtual Object @new()
          {
              return new TElCustomDataStorageSecurityHandler();
          }
      }

	  /// <summary>
	  /// The base type cannot make copies of itself, so any handler that must be copied has to
	  /// override this.
	  /// </summary>
	  protected virtual internal TElCustomDataStorageSecurityHandler CreateInstance()
	  {
	  	  throw new EElDataStorageSecurityHandlerError("Failed to create security handler of the needed type");
	  }

	  /// <summary>
	  /// The read, write, copy and stream hooks below do nothing or return null in the base type;
	  /// handlers that secure data override them.
	  /// </summary>
	  protected virtual internal void WriteBlock(TElCustomDataStorage Storage, Stream Stream, long Count, long Offset, ref long Written, TElCustomDataStorageObject Obj, object Data)
	  {
	  }

	  protected virtual internal void WriteObject(TElCustomDataStorage Storage, Stream Stream, long Count, TElCustomDataStorageObject Obj, object Data)
	  {
	  }

	  protected virtual internal void ReadBlock(TElCustomDataStorage Storage, long Offset, long Size, Stream Dest, ref long Read, TElCustomDataStorageObject Obj, object Data)
	  {
	  }

	  protected virtual internal void ReadObject(TElCustomDataStorage Storage, Stream Dest, TElCustomDataStorageObject Obj, object Data)
	  {
	  }

	  protected virtual internal Stream GetProcessingStream(TElCustomDataStorage Storage, Stream Dest, TElCustomDataStorageObject Obj, object Data)
	  {
	  	  return null;
	  }

	  protected virtual internal void ReleaseProcessingStream(Stream Stream)
	  {
	  }

	  protected virtual internal TElCustomDataStorageObject CopyObject(TElCustomDataStorage Storage, TElCustomDataStorageObject Obj, object Data)
	  {
	  	  return null;
	  }

	  protected virtual internal void InternalLoad(byte[] Data)
	  {
	  }

	  protected virtual internal byte[] InternalSave()
	  {
	  	  return EmptyArray();
	  }

	  protected virtual internal void InternalLoadTrailer(byte[] Data)
	  {
	  }

	  protected virtual internal byte[] InternalSaveTrailer()
	  {
	  	  return EmptyArray();
	  }

	  protected virtual internal int GetMaxTrailerSize()
	  {
	  	  return 0;
	  }

	  /// <summary>
	  /// Resets the handler, then parses Data as PKCS#7. For signedData the signed content is used,
	  /// and for custom content the custom type and data are used. Either way the inner content
	  /// type must equal this handler's OID before InternalLoad receives the bytes.
	  /// </summary>
	  protected internal void Load(byte[] Data)
	  {
	  	  Reset();
	  	  SBPKCS7.TElPKCS7Message Msg = new TElPKCS7Message();
	  	  try
	  	  {
	  	  	  int R = Msg.LoadFromBuffer(Data);
		    if (R != 0)
		  	throw new EElDataStorageError(String.Format("Bad security info, error {0}", R));
	  	  	  if (Msg.ContentType == TSBPKCS7ContentType.ctSignedData)
	  	  	  	  ProcessSignedData(Msg.SignedData);
	 	  else if (Msg.ContentType == TSBPKCS7ContentType.ctCustom)
			  ProcessSecContent(Msg.CustomContentType, Msg.Data);
	  	  	  else
	  	  	  	  throw new EElDataStorageError("Bad content type");
	  	  }
	  	  finally
	  	  {
	  	  	  object tempMsg = Msg;
	  	  	  FreeAndNil(ref tempMsg);
	  	  	  Msg = tempMsg as TElPKCS7Message;
	  	  }
	  }

	  /// <summary>
	  /// Wraps InternalSave output in a custom-content PKCS#7 message tagged with GetOID, so Load
	  /// on a handler of the same type can read it back.
	  /// </summary>
	  protected internal byte[] Save()
	  {
	  	  TElPKCS7Message Msg = new TElPKCS7Message();
	  	  byte[] result = null;
	  	  try
	  	  {
	  	  	  byte[] Buf = null;
	  	  	  int Len;
	  	  	  try
	  	  	  {
	  	  	  	  Buf = InternalSave();
	  	  	  	  Msg.ContentType = TSBPKCS7ContentType.ctCustom;
	  	  	  	  Msg.CustomContentType = GetOID();
	  	  	  	  Msg.Data = Buf;
	  	  	  	  Len = 0;
	  	  	  	  // First pass with len 0 gets the needed size, the second pass fills the buffer,
	  	  	  	  // and the final SetLength trims the result to the written length.
	  	  	  	  Msg.SaveToBuffer(ref result, ref Len);
	  	  	  	  SetLength(ref result, Len);
	  	  	  	  Msg.SaveToBuffer(ref result, ref Len);
	  	  	  	  SetLength(ref result, Len);
	  	  	  }
	  	  	  finally
	  	  	  {
	  	  	  	  ReleaseArray(ref Buf);
	  	  	  }
	  	  }
	  	  finally
	  	  {
	  	  	  object tempMsg = Msg;
	  	  	  FreeAndNil(ref tempMsg);
	  	  	  Msg = tempMsg as TElPKCS7Message;
	  	  }
	  	  return result;
	  }

	  protected internal void ProcessSignedData(TElPKCS7SignedData Data)
	  {
	  	  ProcessSecContent(Data.ContentType, Data.Content);
	  }

	  /// <summary>
	  /// Rejects content whose type OID differs from GetOID, so a handler only loads data saved by
	  /// a handler with the same OID.
	  /// </summary>
	  protected internal void ProcessSecContent(byte[] ContentType, byte[] Data)
	  {
	  	  if (!CompareContent(ContentType, GetOID()))
	  	  	  throw new EElDataStorageSecurityHandlerError("Bad content type");
	  	  InternalLoad(Data);
	  }

	  protected virtual internal byte[] GetDataEncryptionKey()
	  {
	  	  return EmptyArray();
	  }

	  protected virtual internal void SetDataEncryptionKey(byte[] Value)
	  {
	  }

	  protected virtual internal void AssignAuthSettings(TElCustomDataStorageSecurityHandler Source)
	  {
	  }

	  /// <summary>
	  /// The base accepts any handler for copying; subclasses may narrow this.
	  /// </summary>
	  protected virtual internal bool CanCopyWith(TElCustomDataStorageSecurityHandler Handler)
	  {
	  	  return true;
	  }
	  
	  public TElCustomDataStorageSecurityHandler() : base ()
	  {
	  }

	  public virtual void  Reset()
	  {
	  }

	  /// <summary>
	  /// Base OID is empty, so only subclasses produce content that matches a real type.
	  /// </summary>
	  public virtual byte[] GetOID()
	  {
	  	  return EmptyArray();
	  }

	  public virtual string GetDescription()
	  {
	  	  return EmptyString;
	  }

	  public virtual bool CanEncrypt()
	  {
	  	  return false;
	  }

	  public virtual bool CanDecrypt()
	  {
	  	  return false;
	  }

	  public virtual void ClearCache()
	  {
	  }

      public virtual SBDataStorage.TElCustomDataStorageSecurityHandler.MetaClass GetMetaClass()
      {
          return TElCustomDataStorageSecurityHandler.MetaClass.fInstance;
      }
  }

  public class TElDataStorageObjectList : TSBDisposableBase
  {
      /// <summary>
      /// Visible objects, reached through the indexer and Count.
      /// </summary>
      protected internal ArrayList FList;

	  /// <summary>
	  /// Objects removed from view by Hide; the list still owns them and frees them in Clear.
	  /// </summary>
	  protected internal ArrayList FHiddenList;

	  protected internal void  Add(TElCustomDataStorageObject O)
	  {
		  FList.Add(O);
	  }

	  /// <summary>
	  /// Moves the object from the visible list to the hidden list, so indexes after it move down
	  /// by one.
	  /// </summary>
	  protected internal void Hide(int Index)
	  {
		  FHiddenList.Add(FList[Index]);
		  FList.RemoveAt(Index);
	  }

	  protected internal TElCustomDataStorageObject GetObject(int Index)
	  {
	  	  return FList[Index] as TElCustomDataStorageObject;
	  }

	  protected internal int GetCount()
	  {
	  	  return FList.Count;
	  }

	  public TElDataStorageObjectList() : base ()
	  {
	  	FList = new ArrayList();
	  	FHiddenList = new ArrayList();
	  }

	  public override void Destroy()
	  {
	  	  Clear();
	  	  object tempList = FList;
	  	  FreeAndNil(ref tempList);
	  	  FList = tempList as ArrayList;
	  	  tempList = FHiddenList;
	  	  FreeAndNil(ref tempList);
	  	  FHiddenList = tempList as ArrayList;
	  	  base.Destroy();
	  }

	  /// <summary>
	  /// Frees all visible and hidden objects, each of which also frees its security handler.
	  /// </summary>
	  public void Clear()
	  {
		  int I;

		  for (I = 0; I <= FList.Count - 1; I++)
			  (FList[I] as TElCustomDataStorageObject).Free();
		  FList.Clear();
		  for (I = 0; I <= FHiddenList.Count - 1; I++)
			  (FHiddenList[I] as TElCustomDataStorageObject).Free();
		  FHiddenList.Clear();
	  }

	  [IndexerName("Objects")]
	  public TElCustomDataStorageObject this[int Index]
	  {
	  	  get { return GetObject(Index); }
	  }
	  
	  public int Count
	  {
	  	  get { return GetCount(); }
	  }
  }

  public class TElCustomDataStorageObject : TSBDisposableBase
  {
      protected internal TElCustomDataStorageSecurityHandler FHandler;

	  protected internal string FName;

	  protected internal bool FSecured;

	  /// <summary>
	  /// Set to -1 by the constructor; Assign and Clone copy it unchanged.
	  /// </summary>
	  protected internal long FRawSize;

	  protected internal object FTagObj;

	  protected internal void AddToList(TElDataStorageObjectList List)
	  {
		  List.Add(this);
	  }

	  /// <summary>
	  /// Does nothing when the object is not in the visible list.
	  /// </summary>
	  protected internal void HideInList(TElDataStorageObjectList List)
	  {
	  	  int I = List.FList.IndexOf(this);
	  	  if (I >= 0)
		  	  List.Hide(I);
	  }
	  
      public TElCustomDataStorageObject() : base ()
      {
        FHandler = null;
        FName = "";
        FSecured = false;
        FRawSize = - 1;
      }

      /// <summary>
      /// The object owns its handler and frees it along with itself.
      /// </summary>
      public override void Destroy()
      {
          object tempHandler = FHandler;
          FreeAndNil(ref tempHandler);
          FHandler = tempHandler as TElCustomDataStorageSecurityHandler;
          base.Destroy();
      }

      /// <summary>
      /// Copies name, secured flag and raw size only; the handler and tag are not copied.
      /// </summary>
      public virtual void Assign(TElCustomDataStorageObject Source)
      {
        FName = Source.Name;
        FSecured = Source.FSecured;
        FRawSize = Source.FRawSize;
      }

      /// <summary>
      /// Always builds a base-type object with the same three fields, with no handler or tag.
      /// </summary>
      public virtual TElCustomDataStorageObject Clone()
      {
        TElCustomDataStorageObject result = new TElCustomDataStorageObject();
        result.FName = FName;
        result.FSecured = FSecured;
        result.FRawSize = FRawSize;
        return result;
      }

      public TElCustomDataStorageSecurityHandler Handler
      {
          get { return FHandler; }
      }


      public string Name
      {
          get { return FName; }
      }


      public bool Secured
      {
          get { return FSecured; }
      }


      public long RawSize
      {
          get { return FRawSize; }
      }


      public object Tag
      {
        set { FTagObj = value; }
        get { return FTagObj; }
      }

  }
}
