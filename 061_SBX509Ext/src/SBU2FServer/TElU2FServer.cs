/*
 * Runs the server side of U2F registration and authentication. It makes random challenges, builds
 * the request JSON for the client, and checks the client's responses against the state kept on
 * each user. GenerateChallenge stores the new challenge in User.Challenge, and both Verify paths
 * compare the response against it, so a Generate call must come before each Verify. A newer
 * Generate call replaces the older challenge. A successful registration adds a key to User.Keys,
 * and authentication finds that key by its handle and then raises its stored counter. Attestation
 * certificates are accepted only when an OnCertificateValidate handler reports them valid.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

using SBUtils;
using SBConstants;
using SBTypes;
using SBRandom;
using SBX509;
using SBU2FCommon;
using SBSHA;

using static SBUtils.__Global;
using static SBU2FCommon.__Global;

namespace SBU2FServer
{
	[System.ComponentModel.ToolboxItem(true)]
	public class TElU2FServer : TSBComponentBase
	{
		protected internal string FApplicationID;

		protected internal TElU2FUsers FUsers;

		protected internal TSBCertificateValidateEvent FOnCertificateValidate;

		/// <summary>
		/// Builds 16 random bytes, encodes them base64url, and stores the text on the user,
		/// replacing any earlier challenge. As a result, only the most recently issued challenge
		/// can pass verification.
		/// </summary>
		protected internal string GenerateChallenge(TElU2FUser User)
		{
			string result = null;
			byte[] challenge = null;

			SetLength(ref challenge, 16);
			SBRandom.__Global.SBRndGenerate(ref challenge, challenge == null ? 0 : challenge.Length);
			string enc_challenge = U2FBase64UrlEncodeBytes(challenge);
			User.Challenge = enc_challenge;
			ReleaseArray(ref challenge);
			result = enc_challenge;
			return result;
		}

		/// <summary>
		/// Starts with false, so the answer is a rejection when no handler is attached. Only cvOk
		/// counts as valid, and the VReason a handler sets is ignored.
		/// </summary>
		protected internal virtual void DoCertificateValidate(TElX509Certificate Certificate, ref bool Validate)
		{
			Validate = false;
			if (FOnCertificateValidate != null)
			{
				TSBCertificateValidity Result = TSBCertificateValidity.cvInvalid;
				int VReason = 0;
				FOnCertificateValidate(this, Certificate, ref Result, ref VReason);
				Validate = Result == TSBCertificateValidity.cvOk;
			}
		}

		public TElU2FServer(TSBComponentBase AOwner) : base()
		{
			// The server owns this collection and frees it in Destroy.
			FUsers = new TElU2FUsers(null);
		}

		public TElU2FServer()
			: this((TSBComponentBase)null)
		{
		}

		public override void Destroy()
		{
			// The collection goes through an object-typed local because FreeAndNil takes its
			// argument by ref. After this step FUsers is null.
			object users = FUsers;
			FreeAndNil(ref users);
			FUsers = (TElU2FUsers)users;
			base.Destroy();
		}

		/// <summary>
		/// A null user gives an empty string. Otherwise a new challenge is issued and wrapped with
		/// ApplicationID and the "U2F_V2" version.
		/// </summary>
		public string GenerateRegistrationChallenge(TElU2FUser User)
		{
			string result = null;
			if (User == null)
			{
				result = "";
				return result;
			}
			result = U2FJSONFormatRegistrationChallenge(GenerateChallenge(User), ApplicationID, "U2F_V2");
			return result;
		}

		public string GenerateRegisterRequest(TElU2FUser User)
		{
			string result = null;
			// When no version is given, JS API version 2 is used.
			result = GenerateRegisterRequest(User, 2);
			return result;
		}

		public string GenerateRegisterRequest(TElU2FUser User, short JSAPIVersion)
		{
			string result = null;
			if (User == null)
			{
				result = "";
				return result;
			}
			// The request list is freed in the finally block, even if serializing throws. The
			// user's existing keys are serialized together with the single new request.
			TElU2FJSRegisterRequests Requests = new TElU2FJSRegisterRequests();
			try
			{
				TElU2FJSRegisterRequest Request = new TElU2FJSRegisterRequest();
				Requests.Add(Request);
				Request.ApplicationID = ApplicationID;
				Request.Challenge = GenerateChallenge(User);
				Request.Version = "U2F_V2";
				result = U2FJSONSaveU2FRegisterRequest(ApplicationID, Requests, User.Keys, 0, 0, JSAPIVersion); // no timeout, no request id
			}
			finally
			{
				object requests = Requests;
				FreeAndNil(ref requests);
				Requests = (TElU2FJSRegisterRequests)requests;
			}
			return result;
		}

		/// <summary>
		/// Checks run in a fixed order: license, user, client data, type, challenge, origin,
		/// registration message, duplicates, certificate load, certificate validation, and
		/// signature. Each failure returns its own nonzero code and leaves User.Keys unchanged. A
		/// return of 0 means the key was added.
		/// </summary>
		public int VerifyRegistrationResponse(TElU2FUser User, string Version, string ClientData,
			byte[] RegistrationData)
		{
			int result = 0;
			CheckLicenseKey(5);
			if (!SwSPackageIncluded(1))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			if (User == null)
			{
				result = 141569;
				return result;
			}

			string typ = "";
			string challenge = "";
			string origin = "";
			string cidpubkey = "";
			try
			{
				U2FJSONParseClientData(ClientData, ref typ, ref challenge, ref origin, ref cidpubkey);
			}
			catch (Exception)
			{
				result = 141580;
				return result;
			}

			if (typ != "navigator.id.finishEnrollment")
			{
				result = 141570;
				return result;
			}

			// The challenge must equal the exact string that the last GenerateChallenge call
			// stored on this user.
			if (User.Challenge != challenge)
			{
				result = 141571;
				return result;
			}

			// The origin must match ApplicationID character for character.
			if (origin != ApplicationID)
			{
				result = 141572;
				return result;
			}

			byte[] pubKey = null;
			byte[] keyHandle = null;
			byte[] cert = null;
			byte[] signature = null;
			try
			{
				U2FParseRegistrationResponseMessage(RegistrationData, RegistrationData == null ? 0 : RegistrationData.Length, ref pubKey, ref keyHandle, ref cert, ref signature);
			}
			catch (Exception)
			{
				result = 141582;
				return result;
			}

			try
			{
				/* check if this key has already been registered */
				TElU2FUserKey key = User.Keys.Lookup(EmptyArray(), pubKey);
				if (key != null)
				{
					result = 141576;
					return result;
				}
				key = User.Keys.Lookup(keyHandle, EmptyArray());
				if (key != null)
				{
					result = 141576;
					return result;
				}

				TElX509Certificate Certificate = new TElX509Certificate(null);
				try
				{
					int err = 0;

					err = Certificate.LoadFromBufferAuto(cert, 0, cert == null ? 0 : cert.Length, "");
					if (err != 0)
					{
						result = 141574;
						return result;
					}

					/* Certificate checking */
					bool Decoded = false;
					// Decoded stays false unless a handler returns cvOk.
					DoCertificateValidate(Certificate, ref Decoded);
					if (!Decoded)
					{
						result = 141575;
						return result;
					}

					/* Signature checking */
					try
					{
						// ClientData and origin are converted to UTF-8 bytes before the check. A
						// nonzero result (bad signature) and an exception return different codes.
						if (U2FVerifyRegistrationSignature(SBStrUtils.__Global.StrToUTF8(ClientData), SBStrUtils.__Global.StrToUTF8(origin),
							keyHandle, pubKey, signature, Certificate) != 0)
						{
							result = 141573;
							return result;
						}
					}
					catch (Exception)
					{
						result = 141581;
						return result;
					}

					/* save record */
					if (Version != null && Version.Length > 0)
						User.Keys.Add(keyHandle, pubKey, 0, Version);
					else
						User.Keys.Add(keyHandle, pubKey, 0);
					result = 0;
				}
				finally
				{
					object certificate = Certificate;
					FreeAndNil(ref certificate);
					Certificate = (TElX509Certificate)certificate;
				}
			}
			finally
			{
				// The parsed arrays are released on every path, including the early returns above.
				ReleaseArrays(ref pubKey, ref keyHandle, ref cert, ref signature);
			}

			return result;
		}

		public int VerifyRegistrationResponse(TElU2FUser User, string U2FRegisterResponse)
		{
			int result = 0;
			string Version = "";
			string ClientData = "";
			string JSClientData = "";
			byte[] RegistrationData = EmptyArray();
			int ErrorCode = 0;
			int FormatVersion = 0;
			try
			{
				// If the JSON cannot be parsed, the parse error code is returned. A nonzero client
				// ErrorCode is mapped to a server code, and in that case no verification runs.
				U2FJSONLoadU2FRegisterResponse(U2FRegisterResponse, ref Version, ref ClientData, ref RegistrationData, ref ErrorCode,
					ref JSClientData, ref FormatVersion);
			}
			catch (Exception)
			{
				result = 141579;
				return result;
			}

			if (ErrorCode == 0)
				result = VerifyRegistrationResponse(User, Version, ClientData, RegistrationData);
			else
				result = U2FJSAPIErrorToServerError(ErrorCode);
			return result;
		}

		public string GenerateAuthChallenge(TElU2FUser User)
		{
			string result = null;
			if (User == null)
			{
				result = "";
				return result;
			}
			// This works like GenerateRegistrationChallenge but produces an authentication
			// challenge, and it also replaces User.Challenge.
			result = U2FJSONFormatAuthenticationChallenge(GenerateChallenge(User), ApplicationID, "U2F_V2");
			return result;
		}

		public string GenerateAuthRequest(TElU2FUser User)
		{
			string result = null;
			result = GenerateAuthRequest(User, 2);
			return result;
		}

		public string GenerateAuthRequest(TElU2FUser User, short JSAPIVersion)
		{
			string result = null;
			if (User == null)
			{
				result = "";
				return result;
			}

			// The sign request lists every key the user has, so the client may answer with any of
			// them.
			result = U2FJSONSaveU2FSignRequest(GenerateChallenge(User), ApplicationID, User.Keys, 0, 0, JSAPIVersion); // no timeout, no request id
			return result;
		}

		public int VerifyAuthResponse(TElU2FUser User, string ClientData, byte[] AuthData,
			byte[] KeyHandle)
		{
			int result = 0;
			if (User == null)
			{
				result = 141569;
				return result;
			}

			// The key is looked up by handle alone, before the client data is parsed. An unknown
			// handle therefore fails before any other check runs.
			TElU2FUserKey key = User.Keys.Lookup(KeyHandle, EmptyArray());
			if (key == null) /* no matching key */
			{
				result = 141577;
				return result;
			}

			string typ = "";
			string challenge = "";
			string origin = "";
			string cid_pubkey = "";
			try
			{
				U2FJSONParseClientData(ClientData, ref typ, ref challenge, ref origin, ref cid_pubkey);
			}
			catch (Exception)
			{
				result = 141580;
				return result;
			}

			// Registration data is rejected at this step, because authentication requires the
			// getAssertion type.
			if (typ != "navigator.id.getAssertion")
			{
				result = 141570;
				return result;
			}

			if (User.Challenge != challenge)
			{
				result = 141571;
				return result;
			}

			if (origin != ApplicationID)
			{
				result = 141572;
				return result;
			}

			byte[] sign = null;
			byte Flags = 0;
			uint Counter = 0;
			try
			{
				U2FParseAuthResponseMessage(AuthData, AuthData == null ? 0 : AuthData.Length, ref Flags, ref Counter, ref sign);
			}
			catch (Exception)
			{
				result = 141583;
				return result;
			}

			try
			{
				/* counter check */
				if (Counter <= key.Counter)
				{
					result = 141578;
					return result;
				}

				try
				{
					// The signature is checked against the public key that was saved at
					// registration.
					if (U2FVerifyAuthenticationSignature(SBStrUtils.__Global.StrToUTF8(ClientData),
						SBStrUtils.__Global.StrToUTF8(origin), key.PublicKey, sign, Flags, Counter) != 0)
					{
						result = 141573;
						return result;
					}
				}
				catch (Exception)
				{
					result = 141581;
					return result;
				}

				// The counter is saved only after the signature verifies, so a failed attempt does
				// not advance it.
				key.Counter = Counter;
				result = 0;
			}
			finally
			{
				ReleaseArray(ref sign);
			}

			return result;
		}

		public int VerifyAuthResponse(TElU2FUser User, string U2FSignResponse)
		{
			int result = 0;
			string ClientData = null;
			string JSClientData = null;
			byte[] AuthData = null;
			byte[] KeyHandle = null;
			int ErrorCode = 0;
			int FormatVersion = 0;
			try
			{
				// This unpacks the sign response JSON into the handle, the auth data and the
				// client data, which are then passed to the byte-level overload.
				U2FJSONLoadU2FSignResponse(U2FSignResponse, ref KeyHandle, ref AuthData, ref ClientData, ref ErrorCode,
					ref JSClientData, ref FormatVersion);
			}
			catch (Exception)
			{
				result = 141579;
				return result;
			}

			if (ErrorCode == 0)
				result = VerifyAuthResponse(User, ClientData, AuthData, KeyHandle);
			else
				result = U2FJSAPIErrorToServerError(ErrorCode);
			return result;
		}

		public string ApplicationID
		{
			get
			{
				return FApplicationID;
			}
			set
			{
				FApplicationID = value;
			}
		}

		public SBU2FCommon.TElU2FUsers Users
		{
			get
			{
				return FUsers;
			}
		}

		/// <summary>
		/// Handlers are combined into one multicast delegate. Result is passed by ref, so each
		/// handler sees the value the previous one left, and the value from the last handler
		/// decides.
		/// </summary>
		public event TSBCertificateValidateEvent OnCertificateValidate
		{
			add
			{
				FOnCertificateValidate = (TSBCertificateValidateEvent)Delegate.Combine(FOnCertificateValidate, value);
			}
			remove
			{
				FOnCertificateValidate = (TSBCertificateValidateEvent)Delegate.Remove(FOnCertificateValidate, value);
			}
		}
	}
}
