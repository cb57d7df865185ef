/*
 * Keeps two OID-keyed registries of handler prototypes, one for security handlers and one for
 * encoding handlers, and builds new handler instances from them. Each factory owns an ArrayList of
 * prototypes made from metaclasses; registration compares the new prototype's OID by content with
 * each registered one and rejects a match, and lookup scans the list in order and asks the first
 * prototype with an equal OID to create an instance. The security factory can also parse a PKCS#7
 * blob, take its OID from the signed-data content type or the custom content type, and load the
 * blob into the new handler. Five exception types only forward their constructors to
 * ESecureBlackboxError, and two small holder types carry read parameters and an offset paired with
 * a hash.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections;

using SBUtils;
using SBStrUtils;
using SBPKCS7;

namespace SBDataStorage
{
	/// <summary>
	/// Registry of security handler prototypes keyed by OID; a new factory already holds the
	/// default handler, and the factory frees every prototype it holds when destroyed or
	/// unregistered.
	/// </summary>
	public class TElDataStorageSecurityHandlersFactory : TSBDisposableBase {

		/// <summary>
		/// Prototype handlers owned by this factory; entries enter only through RegisterHandler and
		/// leave only through UnregisterHandler or Destroy, both of which Free them.
		/// </summary>
		protected ArrayList FList;

		/// <summary>
		/// Called from the constructor, so each factory starts with the default handler at index 0;
		/// registering that same metaclass again later fails as a duplicate OID.
		/// </summary>
		protected void RegisterDefaultHandlers()
		{
			RegisterHandler(TElDefaultDataStorageSecurityHandler.MetaClass.Instance);
		}

		/// <summary>
		/// Index is not range-checked here; an index outside 0..Count-1 makes ArrayList throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		protected TElCustomDataStorageSecurityHandler GetRegisteredHandler(int Index)
		{
			return FList[Index] as TElCustomDataStorageSecurityHandler;
		}

		protected int GetRegisteredHandlerCount()
		{
			return FList.Count;
		}

		/// <summary>
		/// The list must exist before RegisterDefaultHandlers runs, because RegisterHandler reads
		/// the count and appends to FList.
		/// </summary>
		public TElDataStorageSecurityHandlersFactory()
		{
			FList = new ArrayList();
			RegisterDefaultHandlers();
		}

		/// <summary>
		/// Frees each prototype and then the list. With an empty list stop is -1, the i &lt;= stop
		/// test fails and the do-while is skipped; with 3 handlers stop is 2 and the loop visits 0,
		/// 1, 2, ending when i reaches 3.
		/// </summary>
		public override void Destroy()
		{
            int i;
            int stop;

			stop = FList.Count - 1;
			i = 0;
			if (i <= stop)            
            do 
            {
				(FList[i] as TElCustomDataStorageSecurityHandler).Free();
                i++;
            } while (i != stop + 1);
            // FreeAndNil takes a ref object, so the list goes through a temporary and the field is
            // assigned back from it afterwards, taking whatever FreeAndNil left there.
            object ListObj = FList;
            SBUtils.__Global.FreeAndNil(ref ListObj);
            FList = ListObj as ArrayList;
			// The base destructor runs last, after all owned handlers and the list are released.
			base.Destroy();
		}

		/// <summary>
		/// Creates a prototype from the metaclass first, since its OID comes from an instance
		/// method, then checks it against every registered OID. On a duplicate, or any other
		/// exception inside the try, the catch frees the new prototype and rethrows, so a failed
		/// call adds nothing to the list.
		/// </summary>
		public void RegisterHandler(TElCustomDataStorageSecurityHandler.MetaClass Cls)
		{
			TElCustomDataStorageSecurityHandler Tmp = Cls.@new() as TElCustomDataStorageSecurityHandler;
			try
			{
                int i;
                int stop;

                stop = RegisteredHandlerCount - 1;
                i = 0;
                if (i <= stop)                
				do 
				{
					// CompareContent compares the OID byte arrays by value; registering the same
					// metaclass twice makes this match at that prototype's index, and the message
					// shows the OID through OIDToStr.
					if (SBUtils.__Global.CompareContent(this[i].GetOID(), Tmp.GetOID()))
						throw new EElDataStorageSecurityHandlerError(String.Format("The handler ({0}) already registered", SBStrUtils.__Global.OIDToStr(Tmp.GetOID())));
                    i++;
                } while (i != stop + 1);
				// Reached only after the scan found no equal OID, so the list never holds two
				// prototypes with the same OID through this method; from here the factory owns
				// Tmp.
				FList.Add(Tmp);
			}
			catch (Exception /* E */)
			{
				// The duplicate-OID exception is thrown inside this same try, so it also passes
				// through here and the unused prototype is released before it propagates.
				object TmpObj = Tmp;
				SBUtils.__Global.FreeAndNil(ref TmpObj);
				throw;
			}
		}

		/// <summary>
		/// Frees the prototype and then removes its slot; an out-of-range index throws on the first
		/// access, before anything is freed or removed.
		/// </summary>
		public void UnregisterHandler(int Index)
		{
			(FList[Index] as TElCustomDataStorageSecurityHandler).Free();
			FList.RemoveAt(Index);
		}

		/// <summary>
		/// Scans prototypes in registration order and returns what the first prototype with an
		/// equal OID yields from its own CreateInstance, without returning the stored prototype
		/// itself. An empty registry gives stop = -1, skips the loop and throws the not-found
		/// error, as does an OID that matches nothing.
		/// </summary>
		public TElCustomDataStorageSecurityHandler CreateInstance(byte[] @OID)
		{
            int i;
            int stop;

			stop = RegisteredHandlerCount - 1;
			i = 0;
			if (i <= stop)            
            do 
            {
				if (SBUtils.__Global.CompareContent(this[i].GetOID(), @OID))
					return this[i].CreateInstance();
                i++;
            } while (i != stop + 1);
			throw new EElDataStorageSecurityHandlerError(String.Format("The handler ({0}) not found", SBStrUtils.__Global.OIDToStr(@OID)));
		}

		/// <summary>
		/// Builds a handler from serialized security metadata: parses it as PKCS#7, picks the type
		/// OID, creates the matching handler and has it load the same full buffer. Parse errors,
		/// unsupported content types and unknown OIDs throw; a failing Load either rethrows or
		/// gives back a cleared result, depending on DefaultExceptionHandler.
		/// </summary>
		public TElCustomDataStorageSecurityHandler CreateInstanceFromMetadata(byte[] @SecMetadata)
		{
			SBPKCS7.TElPKCS7Message Message = new SBPKCS7.TElPKCS7Message();
			TElCustomDataStorageSecurityHandler result;
			byte[] Type = null;
			Int32 Result;
			
			result = null;
			try
			{
				// LoadFromBuffer reports failure through its return code rather than an exception,
				// so any nonzero value is turned into an EElDataStorageError whose message
				// contains that number.
				Result = Message.LoadFromBuffer(@SecMetadata);
				if (Result != 0)
					throw new EElDataStorageError(String.Format("Bad security info, error {0}", Result));
				// For signed data the OID is the content type of the signed content; for a custom
				// message it is the custom content type; every other PKCS#7 content type is
				// rejected with Bad content type.
				if (Message.ContentType == TSBPKCS7ContentType.ctSignedData)
					Type = Message.SignedData.ContentType;
				else
				{
					if (Message.ContentType == TSBPKCS7ContentType.ctCustom)
						Type = Message.CustomContentType;
					else
						throw new EElDataStorageError("Bad content type");
				}
				// May throw the not-found error from CreateInstance; the finally below still frees
				// Message in that case.
				result = CreateInstance(Type);
				// The OID array is only needed for the lookup, so it is released before the
				// handler loads the metadata.
				SBUtils.__Global.ReleaseArray(ref Type);
				try
				{
					// The handler receives the whole original metadata buffer, not only the inner
					// content, and parses it itself.
					result.Load(@SecMetadata);
				}
				catch (Exception E)
				{
                    // DefaultExceptionHandler decides the outcome: when it returns true the
                    // exception is rethrown; otherwise the half-loaded handler is freed and the
                    // method returns instead of throwing.
                    if (SBUtils.__Global.DefaultExceptionHandler(E))
                        throw;
					// The handler goes through an object temporary because FreeAndNil takes a ref
					// object; result is then assigned back from that temporary.
					object ResultObj = result;
					SBUtils.__Global.FreeAndNil(ref ResultObj);
					result = ResultObj as TElCustomDataStorageSecurityHandler;
				}
			}
			finally
			{
				// Runs on every path, success or exception, so the parsed PKCS#7 message never
				// outlives this call.
				object MessageObj = Message;
				SBUtils.__Global.FreeAndNil(ref MessageObj);
			}
			// After a swallowed Load failure this returns what FreeAndNil left in the temporary,
			// cast back to the handler type, not a loaded handler.
			return result;
		}

		/// <summary>
		/// IndexerName publishes the indexer as RegisteredHandlers to other .NET languages; C#
		/// code, including this class, still uses this[i].
		/// </summary>
		[IndexerName("RegisteredHandlers")]
		public TElCustomDataStorageSecurityHandler this[Int32 Index] { get { return GetRegisteredHandler(Index); } }

		/// <summary>
		/// Count of registered prototypes, used as the upper bound by the scan loops in this class.
		/// </summary>
		public Int32 RegisteredHandlerCount { get { return GetRegisteredHandlerCount(); } }
	}

	/// <summary>
	/// Registry of encoding handler prototypes keyed by OID, built like the security factory but
	/// starting empty, and with a CreateInstance overload that also loads parameters into the new
	/// instance.
	/// </summary>
	public class TElDataStorageEncodingHandlersFactory : TSBDisposableBase {

		/// <summary>
		/// Prototype encoding handlers owned by this factory and freed in Destroy or
		/// UnregisterHandler.
		/// </summary>
		protected ArrayList FList;

		protected TElCustomDataStorageEncodingHandler GetRegisteredHandler(int Index)
		{
			return FList[Index] as TElCustomDataStorageEncodingHandler;
		}

		protected int GetRegisteredHandlerCount()
		{
			return FList.Count;
		}

		/// <summary>
		/// Registers no defaults, so every CreateInstance call throws the not-found error until
		/// RegisterHandler has been called.
		/// </summary>
		public TElDataStorageEncodingHandlersFactory()
		{
			FList = new ArrayList();
		}

		/// <summary>
		/// Same release order as the security factory: each prototype, then the list, then the
		/// base; an empty list skips the loop because stop is -1.
		/// </summary>
		public override void Destroy()
		{
            int i;
            int stop;

			stop = FList.Count - 1;
            i = 0;
            if (i <= stop)            
                do 
                {
				(FList[i] as TElCustomDataStorageEncodingHandler).Free();
                i++;
                } while (i != stop + 1);
            object ListObj = FList;
            SBUtils.__Global.FreeAndNil(ref ListObj);
            FList = ListObj as ArrayList;
			base.Destroy();
		}

		/// <summary>
		/// Same pattern as the security factory: build a prototype, reject an OID already present,
		/// otherwise append; any exception frees the new prototype and is rethrown, leaving the
		/// list unchanged.
		/// </summary>
		public void RegisterHandler(TElCustomDataStorageEncodingHandler.MetaClass Cls)
		{
			TElCustomDataStorageEncodingHandler Tmp = (Cls.@new() as TElCustomDataStorageEncodingHandler);
			try
			{
                int i;
                int stop;

                stop = RegisteredHandlerCount - 1;
                i = 0;
                if (i <= stop)                
				do 
				{
					// Byte-wise OID comparison against each registered prototype; a match aborts
					// registration with the OID shown as text.
					if (SBUtils.__Global.CompareContent(this[i].GetOID(), Tmp.GetOID()))
						throw new EElDataStorageEncodingHandlerError(String.Format("The encoding handler ({0}) already registered", SBStrUtils.__Global.OIDToStr(Tmp.GetOID())));
                    i++;
                } while (i != stop + 1);
				FList.Add(Tmp);
			}
			catch (Exception /* E */)
			{
				object TmpObj = Tmp;
				SBUtils.__Global.FreeAndNil(ref TmpObj);
				throw;
			}
		}

		/// <summary>
		/// Frees the prototype before removing its slot; an invalid index throws before either step
		/// runs.
		/// </summary>
		public void UnregisterHandler(int Index)
		{
			(FList[Index] as TElCustomDataStorageEncodingHandler).Free();
			FList.RemoveAt(Index);
		}

		/// <summary>
		/// Linear scan returning a fresh instance from the first prototype with an equal OID; no
		/// match, including an empty registry, raises EElDataStorageEncodingHandlerError.
		/// </summary>
		public TElCustomDataStorageEncodingHandler CreateInstance(byte[] @OID)
		{
            int i;
            int stop;

			stop = RegisteredHandlerCount - 1;
			i = 0;
			if (i <= stop)            
            do 
            {
				if (SBUtils.__Global.CompareContent(this[i].GetOID(), @OID))
					return this[i].CreateInstance();
                i++;
            } while (i != stop + 1);
			throw new EElDataStorageEncodingHandlerError(String.Format("The encoding handler ({0}) not found", SBStrUtils.__Global.OIDToStr(@OID)));
		}

		/// <summary>
		/// Resolves the handler by OID through the overload above, then passes Params to the new
		/// instance's InternalLoad. A not-found error is raised before InternalLoad runs, and an
		/// exception from InternalLoad reaches the caller unchanged.
		/// </summary>
		public TElCustomDataStorageEncodingHandler CreateInstance(byte[] @OID, byte[] @Params)
		{
			TElCustomDataStorageEncodingHandler result = CreateInstance(@OID);
			result.InternalLoad(@Params);
			return result;
		}

		[IndexerName("RegisteredHandlers")]
		public TElCustomDataStorageEncodingHandler this[Int32 Index] { get { return GetRegisteredHandler(Index); } }

		public Int32 RegisteredHandlerCount { get { return GetRegisteredHandlerCount(); } }
	}

	/// <summary>
	/// Adds no state or behaviour; every constructor passes its arguments unchanged to the matching
	/// ESecureBlackboxError overload, so a catch clause can select this type.
	/// </summary>
	public class EElKeyProtectionHandlerError : ESecureBlackboxError {

		public EElKeyProtectionHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessage, Boolean AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessage, Exception InnerException)
			: base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElKeyProtectionHandlerError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage)
		{
		}

		public EElKeyProtectionHandlerError(string AMessage)
			: base(AMessage)
		{
		}
	}

	/// <summary>
	/// Pure forwarding type over ESecureBlackboxError, with the same constructor set as the other
	/// error types here.
	/// </summary>
	public class EElAuthInfoError : ESecureBlackboxError {

		public EElAuthInfoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElAuthInfoError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessage, Boolean AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessage, Exception InnerException)
			: base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElAuthInfoError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElAuthInfoError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage)
		{
		}

		public EElAuthInfoError(string AMessage)
			: base(AMessage)
		{
		}
	}

	/// <summary>
	/// Raised by CreateInstanceFromMetadata when PKCS#7 parsing returns a nonzero code or the
	/// content type is neither signed data nor custom; every constructor forwards to
	/// ESecureBlackboxError.
	/// </summary>
	public class EElDataStorageError : ESecureBlackboxError {

		public EElDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessage, Boolean AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessage, Exception InnerException)
			: base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElDataStorageError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElDataStorageError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage)
		{
		}

		public EElDataStorageError(string AMessage)
			: base(AMessage)
		{
		}
	}

	/// <summary>
	/// Raised by the security handler factory for a duplicate OID at registration or an OID with no
	/// registered handler; the constructors only forward to ESecureBlackboxError.
	/// </summary>
	public class EElDataStorageSecurityHandlerError : ESecureBlackboxError {

		public EElDataStorageSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessage, Boolean AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessage, Exception InnerException)
			: base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElDataStorageSecurityHandlerError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage)
		{
		}

		public EElDataStorageSecurityHandlerError(string AMessage)
			: base(AMessage)
		{
		}
	}

	/// <summary>
	/// Raised by the encoding handler factory for a duplicate or unknown OID; the constructors only
	/// forward to ESecureBlackboxError.
	/// </summary>
	public class EElDataStorageEncodingHandlerError : ESecureBlackboxError {

		public EElDataStorageEncodingHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, int ASupplErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3, int Param4)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3, Param4)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2, int Param3)
			: base(AErrorCode, AMessageFormat, Param1, Param2, Param3)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, string Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, int Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, int Param1, string Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, string Param1, int Param2)
			: base(AErrorCode, AMessageFormat, Param1, Param2)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, int Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessageFormat, string Param1)
			: base(AErrorCode, AMessageFormat, Param1)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessage, Boolean AInsertErrorCodeToMessage)
			: base(AErrorCode, AMessage, AInsertErrorCodeToMessage)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessage, Exception InnerException)
			: base(AErrorCode, AMessage, InnerException)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, int ASupplErrorCode, string AMessage)
			: base(AErrorCode, ASupplErrorCode, AMessage)
		{
		}

		public EElDataStorageEncodingHandlerError(int AErrorCode, string AMessage)
			: base(AErrorCode, AMessage)
		{
		}

		public EElDataStorageEncodingHandlerError(string AMessage)
			: base(AMessage)
		{
		}
	}

    /// <summary>
    /// Holds four values for a read: a destination stream, a storage object, an untyped data value
    /// and a security handler. They are set only in the constructor and exposed through getter-only
    /// properties, and no Destroy override frees any of them.
    /// </summary>
    class TElDSReadObjectProps : TSBDisposableBase 
    {
        /// <summary>
        /// The fields are protected internal, so code in this assembly or in subclasses can still
        /// change them after construction even though the properties have no setters.
        /// </summary>
        protected internal Stream FDestStream = null;
        protected internal TElCustomDataStorageObject FObj = null;
        /// <summary>
        /// Untyped value passed through as given; nothing here reads or checks it.
        /// </summary>
        protected internal object FData = null;
        protected internal TElCustomDataStorageSecurityHandler FHandler = null;

        public TElDSReadObjectProps(Stream DestStream, TElCustomDataStorageObject Obj, object Data, TElCustomDataStorageSecurityHandler Handler)
        {
            FDestStream = DestStream;
            FObj = Obj;
            FData = Data;
            FHandler = Handler;
        }

        #region Properties Implementation 

        public Stream DestStream
        {
            get
            { 
                return FDestStream;
            }
        }

        public TElCustomDataStorageObject Obj
        {
            get
            { 
                return FObj;
            }
        }

        public object Data
        {
            get
            { 
                return FData;
            }
        }

        public TElCustomDataStorageSecurityHandler Handler
        {
            get
            { 
                return FHandler;
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a stream offset with a hash byte array; the array is released in Destroy.
    /// </summary>
    class TElDSDataBlockHash : TSBDisposableBase 
    {
        /// <summary>
        /// Offset is a long, so positions beyond the int range are kept as given.
        /// </summary>
        protected long FOffset = 0;
        protected byte[] FHash = null;

        public TElDSDataBlockHash(long Offset, byte[] Hash)
        {
            FOffset = Offset;
            // Stores the array returned by CloneArray rather than the Hash argument itself.
            FHash = SBUtils.__Global.CloneArray(Hash);
        }

        #region Destructors

        /// <summary>
        /// Releases the stored hash array before the base destructor runs.
        /// </summary>
        public override void Destroy()
        {
            SBUtils.__Global.ReleaseArray(ref FHash);
            base.Destroy();
        }
        #endregion

        #region Properties Implementation 

        public long Offset
        {
            get
            { 
                return FOffset;
            }
        }

        /// <summary>
        /// Returns the stored array reference itself, so a caller that writes into it changes the
        /// hash held by this object.
        /// </summary>
        public byte[] Hash
        {
            get
            { 
                return FHash;
            }
        }

        #endregion
    }
}
