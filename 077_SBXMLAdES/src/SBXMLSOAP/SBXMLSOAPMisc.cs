/*
 * Keeps a process-wide list of signature handler classes, shared by all callers and guarded by a
 * reader/writer shared resource. Handlers are added and removed by name, and a second add under a
 * name already present is rejected. Name lookups and signature lookups take the read lock and walk
 * the list in the order classes were added. To handle a signature element, the first class whose
 * IsSignatureSupported accepts it is chosen, and a fresh instance of that class is created outside
 * the lock.
 */
using System;

using SBUtils;
using SBXMLDefs;
using SBXMLSec;
using SBXMLCore;
using SBXMLSOAPCore;
using SBSharedResource;

namespace SBXMLSOAP
{
	public class __Global
	{
		public const string SSOAPMessageNotLoaded = "SOAP message is not loaded";
		
		public const string SSOAPSecurityHandlerAlreadyRegistered = "Security handler already registered";
		
		public const string SSOAPNoCertificate = "No certificate";
		
		public const string SSOAPNoKeyData = "No key data";
		
		public const string SSOAPCannotValidateSignatureNotCalculated = "Cannot validate (signature is not calculated)";
		
		public const string SSOAPCannotSignSignatureCalculated = "Cannot sign (signature already calculated)";
		
		public const string SSOAPSignatureHandlerNotAttached = "The signature handler is not attached to the envelope";
		
		public const string SSOAPNothingToSign = "Nothing to sign";
		
		public const string SSOAPUnsupportedCertificatePublicKeyAlg = "Unsupported certificate public key algorithm";
		
		public const string SSOAPCannotCompleteAsyncSignNoSignature = "Cannot complete async sign (no signature)";
		
		public const string SSOAPNotImplemented = "Not implemented";
		
		public const string SSOAPTargetElementHasNoId = "The target element doesn't have an Id";
		
		/// <summary>
		/// Guards KnownSecurityHandlers: readers call WaitToRead and writers call WaitToWrite, and
		/// each is paired with Done in a finally block so the lock is released even when the body
		/// throws.
		/// </summary>
		internal static TElSharedResource KnownSecurityHandlersSynchronizer = new TElSharedResource();
		
		/// <summary>
		/// Holds MetaClass entries in the order they were added; lookups return the first match, so
		/// this order decides which handler wins when several support the same signature.
		/// </summary>
		internal static ArrayList KnownSecurityHandlers = new ArrayList();
		
		public static void RegisterSecurityHandler(TElXMLSOAPCustomSignatureHandler.MetaClass HandlerClass)
		{
			
			// The duplicate check runs through FindSecurityHandlerClassByName, which takes and
			// releases its own read lock, so it happens before the write lock below is taken.
			if (__Global.FindSecurityHandlerClassByName(HandlerClass.GetName()) != null)
			{
				throw new EElXMLSOAPSecurityError(729601, SSOAPSecurityHandlerAlreadyRegistered);
			}
			KnownSecurityHandlersSynchronizer.WaitToWrite();
			try
			{
				KnownSecurityHandlers.Add(HandlerClass);
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
		}
		
		public static void UnregisterSecurityHandler(TElXMLSOAPCustomSignatureHandler.MetaClass HandlerClass)
		{
			
			// Returns without error when the shared list or its synchronizer is not set.
			if ((object)KnownSecurityHandlers == null || (object)KnownSecurityHandlersSynchronizer == null)
			{
				return ;
			}
			// The name is read once outside the lock and released in the finally block after Done.
			string t = HandlerClass.GetName();
			KnownSecurityHandlersSynchronizer.WaitToWrite();
			try
			{
				int i = 0;
				if (0 <= KnownSecurityHandlers.Count - 1)
				{
					for (i = 0; i <= KnownSecurityHandlers.Count - 1; i++)
					{
						// Names match when CompareStr returns 0; the break stops after the first
						// removal, so at most one entry goes and the loop never runs on indexes
						// shifted by RemoveAt.
						if (SBUtils.__Global.CompareStr(t, (KnownSecurityHandlers[i] as TElXMLSOAPCustomSignatureHandler.MetaClass).GetName()) == 0)
						{
							KnownSecurityHandlers.RemoveAt(i);
							break;
						}
					}
				}
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
				SBUtils.__Global.ReleaseString(ref t);
			}
		}
		
		internal static TElXMLSOAPCustomSignatureHandler.MetaClass FindSecurityHandlerClassByName(string Name)
		{
			
			int i;
			TElXMLSOAPCustomSignatureHandler.MetaClass Result = null;
			KnownSecurityHandlersSynchronizer.WaitToRead();
			try
			{
				// With an empty list Count - 1 is -1, so the loop is skipped and null is returned.
				if (0 <= KnownSecurityHandlers.Count - 1)
				{
					for (i = 0; i <= KnownSecurityHandlers.Count - 1; i++)
					{
						if (SBUtils.__Global.CompareStr(Name, (KnownSecurityHandlers[i] as TElXMLSOAPCustomSignatureHandler.MetaClass).GetName()) == 0)
						{
							Result = KnownSecurityHandlers[i] as TElXMLSOAPCustomSignatureHandler.MetaClass;
							break;
						}
					}
				}
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
			return Result;
		}
		
		internal static TElXMLSOAPCustomSignatureHandler GetSOAPSignatureHandler(TElXMLDOMElement SignatureElement)
		{
			
			TElXMLSOAPCustomSignatureHandler.MetaClass HandlerClass = null;
			KnownSecurityHandlersSynchronizer.WaitToRead();
			TElXMLSOAPCustomSignatureHandler Result;
			try
			{
				if (0 <= KnownSecurityHandlers.Count - 1)
				{
					for (int i = 0; i <= KnownSecurityHandlers.Count - 1; i++)
					{
						if ((KnownSecurityHandlers[i] as TElXMLSOAPCustomSignatureHandler.MetaClass).IsSignatureSupported(SignatureElement))
						{
							HandlerClass = KnownSecurityHandlers[i] as TElXMLSOAPCustomSignatureHandler.MetaClass;
							break;
						}
					}
				}
			}
			finally
			{
				KnownSecurityHandlersSynchronizer.Done();
			}
			// Null means no registered class accepted the element.
			if (HandlerClass == null)
			{
				Result = null;
				return Result;
			}
			
			// Each call creates a new handler instance, which the caller then holds.
			TElXMLSOAPCustomSignatureHandler t = HandlerClass.@new() as TElXMLSOAPCustomSignatureHandler;
			try
			{
				Result = t;
			}
			catch (Exception __unused)
			{
				object tempObject = t;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				t = (TElXMLSOAPCustomSignatureHandler)tempObject;
				throw;
			}
			return Result;
		}
		
	}

	public class Unit : __Global
	{
	}
}
