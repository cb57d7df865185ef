/*
 * Keeps a list of U2F authenticator devices and runs registration and authentication against them.
 * Devices come from EnumerateDevices, which opens each HID authenticator found, or from AddDevice.
 * The public RegisterUser and AuthenticateUser overloads either parse a single U2F_V2 challenge
 * and call one device through protected layers, or take a full JSON request and try every device
 * against every listed key. The JSON overloads report the outcome as an integer code plus a JSON
 * response. Device calls get a retry count and interval, and the client closes and frees every
 * device it holds in Close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SBU2FClient
{
	[ToolboxItem(true)]
	public class TElU2FClient : SBUtils.TSBComponentBase
	{
		/// <summary>
		/// Every entry is closed and freed by Close, including devices passed to AddDevice, so the
		/// list owns its devices.
		/// </summary>
		protected internal ArrayList FDeviceList;
		/// <summary>
		/// Read lock taken only by GetU2FDevice; all other members read and change FDeviceList
		/// without it.
		/// </summary>
		protected internal SBSharedResource.TElSharedResource FAccess;
		/// <summary>
		/// Retry count passed to devices when a request gives no timeout; 16 after construction and
		/// read-only from outside.
		/// </summary>
		protected internal int FRetryIterations;
		/// <summary>
		/// Interval passed to devices between retries, 1000 after construction; it is also the
		/// divisor that turns a request Timeout into a retry count.
		/// </summary>
		protected internal int FRetryInterval;
		protected int GetU2FDeviceCount()
		{
			return FDeviceList.Count;
		}

		/// <summary>
		/// Reads under the FAccess read lock, and the finally block calls Done even when an
		/// out-of-range index throws; the as cast yields null for an entry that is not a
		/// TElU2FDevice.
		/// </summary>
		protected TElU2FDevice GetU2FDevice(int Index)
		{
			FAccess.WaitToRead();
			try
			{
				return (FDeviceList[Index] as TElU2FDevice);
			}
			finally
			{
				FAccess.Done();
			}
		}

		/// <summary>
		/// Linear scan that returns the first device whose RecognizesKey accepts the handle for
		/// this application ID, or null when none does or the list is empty.
		/// </summary>
		protected TElU2FDevice FindDeviceByKey(byte[] KeyHandle, string ApplicationID)
		{
			int i;
			TElU2FDevice result;
			result = null;
			long stop = FDeviceList.Count - 1;
			for (i = 0; i <= stop; i++)
				if ((FDeviceList[i] as TElU2FDevice).RecognizesKey(KeyHandle, ApplicationID))
				{
					result = (FDeviceList[i] as TElU2FDevice);
					return result;
				}
			return result;
		}

		/// <summary>
		/// Keys are tried in order, and every device is searched for each key, so key order beats
		/// device order. Example: keys K1, K2, where device D2 knows K1 and D1 knows K2, gives D2
		/// with FoundKey K1. FoundKey stays null when nothing matches.
		/// </summary>
		protected TElU2FDevice FindDeviceByKey(SBU2FCommon.TElU2FUserKeys Keys, string ApplicationID, ref SBU2FCommon.TElU2FUserKey FoundKey)
		{
			int i;
			TElU2FDevice result;
			result = null;
			FoundKey = null;
			long stop = Keys.Count - 1;

			for (i = 0; i <= stop; i++)
			{
				result = FindDeviceByKey(Keys[i].KeyHandle, ApplicationID);
				if (result != null)
				{
					FoundKey = Keys[i];
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// Innermost registration step: after the license check it requires a device and passes the
		/// client's retry settings; it returns the device's raw registration data.
		/// </summary>
		protected byte[] RegisterUser(TElU2FDevice Device, string JSONClientData, string ApplicationID)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			if (Device == null)
			{
				throw new SBU2FCommon.EElU2FProtocolError(141831, "U2F device not specified");
			}
			return Device.RegisterUser(JSONClientData, ApplicationID, FRetryIterations, FRetryInterval);
		}

		/// <summary>
		/// The client data string is built once and passed both to the device and back to the
		/// caller, so the returned JSON is exactly what the device processed.
		/// </summary>
		protected void RegisterUser(TElU2FDevice Device, string Challenge, string ApplicationID, ref string JSONClientData, ref byte[] RegistrationData)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			JSONClientData = SBU2FCommon.__Global.U2FJSONFormatClientData("navigator.id.finishEnrollment", Challenge, ApplicationID, "unused");
			RegistrationData = RegisterUser(Device, JSONClientData, ApplicationID);
		}

		/// <summary>
		/// Throws when no devices are listed. A null Device is accepted only when exactly one
		/// device exists, and that device is then used. Only challenges whose version is U2F_V2 are
		/// accepted.
		/// </summary>
		public void RegisterUser(TElU2FDevice Device, string JSONRegistrationChallenge, ref string JSONClientData, ref byte[] RegistrationData)
		{
			string Challenge = null;
			string ApplicationID = null;
			string Version = null;
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			if (FDeviceList.Count == 0)
			{
				throw new SBU2FCommon.EElU2FProtocolError(141830, "No U2F devices detected");
			}
			if ((Device == null) && (FDeviceList.Count > 1))
			{
				throw new SBU2FCommon.EElU2FProtocolError(141831, "U2F device not specified");
			}
			if (Device == null)
			{
				Device = (FDeviceList[0] as TElU2FDevice);
			}
			SBU2FCommon.__Global.U2FJSONParseRegistrationChallenge(JSONRegistrationChallenge, ref Challenge, ref ApplicationID, ref Version);
			if (Version != "U2F_V2")
			{
				throw new SBU2FCommon.EElU2FError(141832, "Unsupported U2F protocol version: {0}", Version);
			}

			RegisterUser(Device, Challenge, ApplicationID, ref JSONClientData, ref RegistrationData);
		}

		/// <summary>
		/// Returns 0 after a device registers, 2 when the request cannot be parsed or an
		/// application ID cannot be resolved, 5 when a device fails with supplementary code 27013,
		/// 4 when no device call failed with a message, and 1 otherwise. U2FRegisterResponse always
		/// receives the matching JSON unless an exception is rethrown.
		/// </summary>
		public int RegisterUser(string U2FRegisterRequest, ref string U2FRegisterResponse)
		{
			int result;
			string Challenge = null;
			SBU2FCommon.TElU2FJSRegisterRequests RegisterRequests;
			SBU2FCommon.TElU2FUserKeys ExcludedKeys;
			TElU2FDevice Device;
			SBStringList.TElStringList excludedChallenges;
			string RegisterChallenge, ApplicationID, JSONClientData;
			byte[] RegistrationData;
			int Timeout = 0;
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			string err;
			bool Found;
			int i, j, numIterations;
			short RequestType;
			int MessageType;
			result = 1;
			U2FRegisterResponse = "";
			MessageType = 0;

			RegisterRequests = new SBU2FCommon.TElU2FJSRegisterRequests();
			ExcludedKeys = new SBU2FCommon.TElU2FUserKeys(null);
			excludedChallenges = new SBStringList.TElStringList();
			try
			{
				try
				{
					// RequestType from the parser is echoed into every later response; a parse
					// failure has no RequestType yet, so that error response uses a fixed 2.
					RequestType = SBU2FCommon.__Global.U2FJSONLoadU2FRegisterRequest(U2FRegisterRequest, ref Challenge, RegisterRequests, ExcludedKeys, excludedChallenges, ref Timeout, ref MessageType);
				}
				catch (Exception E1)
				{
					// When the library's default handler returns true, the exception leaves this
					// method unchanged instead of becoming an error response.
					if (SBUtils.__Global.DefaultExceptionHandler(E1))
					{
						throw;
					}
					result = 2;
					U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, E1.Message, MessageType, 2);
					return result;
				}

				err = "";
				try
				{
					// Each device first checks the excluded keys, and a device that recognises any
					// of them gets no register request.
					long stop = FDeviceList.Count - 1;
					for (i = 0; i <= stop; i++)
					{
						Device = FDeviceList[i] as TElU2FDevice;
						Found = false;
						long stop1 = ExcludedKeys.Count - 1;
						for (j = 0; j <= stop1; j++)
							if (ExcludedKeys[j].Version == "U2F_V2")
							{
								bool action = false;
								// A key applies to a device when its Transports is 0, or when bit
								// 8 is set and the device is a HID device. With any other mask,
								// the key is ignored for every device.
								if (ExcludedKeys[j].Transports == 0)
								{
									action = true;
								}
								else if (((ExcludedKeys[j].Transports & 8) == 8) && (Device is TElU2FHIDDevice))
								{
									action = true;
								}
								if (action)
								{
									ApplicationID = "";
									// The application ID for excluded key j comes from
									// excludedChallenges at the same index and otherwise falls
									// back to Challenge. If both are empty, the whole call ends
									// with code 2, even if other devices remain.
									if (excludedChallenges.Count > j)
									{
										ApplicationID = excludedChallenges.get_Strings(j);
									}

									if (string.IsNullOrEmpty(ApplicationID))
									{
										ApplicationID = Challenge;
									}

									if (string.IsNullOrEmpty(ApplicationID))
									{
										result = 2;
										U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, "", MessageType, RequestType);
										return result;
									}
									Found = Device.RecognizesKey(ExcludedKeys[j].KeyHandle, ApplicationID);
									if (Found)
									{
										// The break leaves only the key loop; Found being true
										// then skips this device's register requests.
										break;
									}
								}
							}
						if (!Found)
						{
							long stop2 = RegisterRequests.Count - 1;
							// U2F_V2 register requests are tried in order, and the first
							// successful device call returns at once.
							for (j = 0; j <= stop2; j++)
								if (RegisterRequests[j].Version == "U2F_V2")
								{
									ApplicationID = RegisterRequests[j].ApplicationID;
									if (string.IsNullOrEmpty(ApplicationID))
									{
										ApplicationID = Challenge;
									}

									if (string.IsNullOrEmpty(ApplicationID))
									{
										result = 2;
										U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, "", MessageType, RequestType);
										return result;
									}
									RegisterChallenge = RegisterRequests[j].Challenge;
									JSONClientData = SBU2FCommon.__Global.U2FJSONFormatClientData("navigator.id.finishEnrollment", RegisterChallenge, ApplicationID, "unused");
									try
									{
										if (Timeout > 0)
										{
											// Timeout is scaled by 1000 and divided by
											// RetryInterval. With the default interval of 1000, a
											// Timeout of 30 gives 30000 / 1000 = 30 iterations. A
											// Timeout of 0 or less uses RetryIterations, 16 by
											// default. Integer division truncates, so Timeout 1
											// with an interval of 3000 gives 0.
											numIterations = (Timeout * 1000) / RetryInterval;
										}
										else
										{
											numIterations = RetryIterations;
										}
										RegistrationData = Device.RegisterUser(JSONClientData, ApplicationID, numIterations, RetryInterval);
										result = 0;
										U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponse("U2F_V2", JSONClientData, RegistrationData, MessageType, RequestType);
										return result;
									}
									catch (Exception E2)
									{
										if (SBUtils.__Global.DefaultExceptionHandler(E2))
										{
											throw;
										}
										// Supplementary code 27013 stops every remaining request
										// and device with code 5; any other failure is recorded
										// and the loops continue.
										if ((E2 is SBU2FCommon.EElU2FProtocolError) && ((E2 as SBU2FCommon.EElU2FProtocolError).SupplErrorCode == 27013))
										{
											result = 5;
											U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, "", MessageType, RequestType);
											return result;
										}
										// Each failure overwrites err, so only the last message
										// reaches the response.
										err = E2.Message;
									}
								}
						}
					}
				}
				catch (Exception E1)
				{
					// Catches exceptions raised outside the guarded device call, such as from
					// RecognizesKey or from building client data, and turns them into code 1 with
					// the message.
					if (SBUtils.__Global.DefaultExceptionHandler(E1))
					{
						throw;
					}
					result = 1;
					U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, E1.Message, MessageType, RequestType);
					return result;
				}
				// An empty err means no device call failed with a message. That happens with no
				// devices, all devices skipped, or no U2F_V2 requests, and it yields code 4.
				if (string.IsNullOrEmpty(err))
				{
					result = 4;
					U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, "", MessageType, RequestType);
				}
				else
				{
					result = 1;
					U2FRegisterResponse = SBU2FCommon.__Global.U2FJSONSaveU2FRegisterResponseError(result, err, MessageType, RequestType);
				}
			}
			finally
			{
				{
					// These three helpers are freed on every path, including early returns and
					// rethrown exceptions.
					object tempVar = RegisterRequests;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					RegisterRequests = (SBU2FCommon.TElU2FJSRegisterRequests)tempVar;
				}
				{
					object tempVar = ExcludedKeys;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					ExcludedKeys = (SBU2FCommon.TElU2FUserKeys)tempVar;
				}
				{
					object tempVar = excludedChallenges;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					excludedChallenges = (SBStringList.TElStringList)tempVar;
				}
			}

			return result;
		}


		/// <summary>
		/// Picks the device through the key-order search. FoundKey is set whenever a device is
		/// returned, so reading its KeyHandle is valid once the null check passes.
		/// </summary>
		protected byte[] AuthenticateUser(string JSONClientData, string ApplicationID, SBU2FCommon.TElU2FUserKeys UserKeys)
		{
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			TElU2FDevice Device;
			SBU2FCommon.TElU2FUserKey FoundKey = null;
			Device = FindDeviceByKey(UserKeys, ApplicationID, ref FoundKey);
			if (Device == null)
			{
				throw new SBU2FCommon.EElU2FProtocolError(141829, "No devices, registered on the server, have been found");
			}

			return Device.AuthenticateUser(JSONClientData, ApplicationID, FoundKey.KeyHandle, FRetryIterations, FRetryInterval);
		}

		/// <summary>
		/// Builds client data of type navigator.id.getAssertion and hands that same string to the
		/// device, returning both to the caller.
		/// </summary>
		protected void AuthenticateUser(string Challenge, string ApplicationID, SBU2FCommon.TElU2FUserKeys UserKeys, ref string JSONClientData, ref byte[] AuthData)
		{
			JSONClientData = SBU2FCommon.__Global.U2FJSONFormatClientData("navigator.id.getAssertion", Challenge, ApplicationID, "unused");
			AuthData = AuthenticateUser(JSONClientData, ApplicationID, UserKeys);
		}

		/// <summary>
		/// Parsing and the version check happen before any license check; the license is checked
		/// further down, in the protected AuthenticateUser.
		/// </summary>
		public void AuthenticateUser(string JSONAuthenticationChallenge, SBU2FCommon.TElU2FUserKeys UserKeys, ref string JSONClientData, ref byte[] AuthData)
		{
			string Challenge = "";
			string ApplicationID = "";
			string Version = "";
			SBU2FCommon.__Global.U2FJSONParseAuthenticationChallenge(JSONAuthenticationChallenge, ref Challenge, ref ApplicationID, ref Version);
			if (Version != "U2F_V2")
			{
				throw new SBU2FCommon.EElU2FError(141832, "Unsupported U2F protocol version: {0}", Version);
			}

			AuthenticateUser(Challenge, ApplicationID, UserKeys, ref JSONClientData, ref AuthData);
		}

		/// <summary>
		/// Uses the same result codes and error handling as the JSON RegisterUser. Here, both the
		/// application ID and the challenge for key j can come from per-index allow lists, falling
		/// back to the request-level values.
		/// </summary>
		public int AuthenticateUser(string U2FSignRequest, ref string U2FSignResponse)
		{
			int result;
			SBUtils.__Global.CheckLicenseKey(5);
			if (!SBUtils.__Global.SwSPackageIncluded(1))
			{
				throw new SBUtils.EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");
			}

			string Challenge, ApplicationID;
			SBU2FCommon.TElU2FUserKeys SignRequests;
			SBU2FCommon.TElU2FUserKey SignRequest;
			TElU2FDevice Device;
			SBStringList.TElStringList allowListChallenges, allowListApplications;
			string err, SignChallenge, SignApplicationID, JSONClientData;
			byte[] AuthData;
			int Timeout, MessageType, numIterations;
			short RequestType;
			int i, j;

			result = 1;
			U2FSignResponse = "";

			Challenge = "";
			ApplicationID = "";
			Timeout = 0;
			MessageType = 0;
			SignRequests = new SBU2FCommon.TElU2FUserKeys(null);
			allowListApplications = new SBStringList.TElStringList();
			allowListChallenges = new SBStringList.TElStringList();
			try
			{
				try
				{
					RequestType = SBU2FCommon.__Global.U2FJSONLoadU2FSignRequest(U2FSignRequest, ref Challenge, ref ApplicationID, SignRequests, allowListChallenges, allowListApplications, ref Timeout, ref MessageType);
				}
				catch (Exception E1)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E1))
					{
						throw;
					}
					result = 2;
					U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, E1.Message, MessageType, 2);
					return result;
				}

				err = "";
				try
				{
					// Devices form the outer loop, so the first listed device that recognises any
					// eligible key is asked to sign.
					long stop = FDeviceList.Count - 1;
					for (i = 0; i <= stop; i++)
					{
						Device = FDeviceList[i] as TElU2FDevice;
						long stop1 = SignRequests.Count - 1;

						for (j = 0; j <= stop1; j++)
						{
							SignRequest = SignRequests[j];
							if (SignRequest.Version == "U2F_V2")
							{
								bool action = false;
								if (SignRequest.Transports == 0)
								{
									action = true;
								}
								else if (((SignRequest.Transports & 8) == 8) && (Device is TElU2FHIDDevice))
								{
									action = true;
								}
								if (action)
								{
									SignApplicationID = "";
									if (allowListApplications.Count > j)
									{
										SignApplicationID = allowListApplications.get_Strings(j);
									}

									if (string.IsNullOrEmpty(SignApplicationID))
									{
										SignApplicationID = ApplicationID;
									}

									if (string.IsNullOrEmpty(SignApplicationID))
									{
										result = 2;
										U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, "", MessageType, RequestType);
										return result;
									}

									// The application ID is resolved before the recognition check,
									// but the challenge only after a device recognises the key. A
									// missing challenge therefore ends the call with code 2 only
									// once a matching key is found.
									if (Device.RecognizesKey(SignRequest.KeyHandle, SignApplicationID))
									{
										SignChallenge = "";
										if (allowListChallenges.Count > j)
										{
											SignChallenge = allowListChallenges.get_Strings(j);
										}

										if (string.IsNullOrEmpty(SignChallenge))
										{
											SignChallenge = Challenge;
										}

										if (string.IsNullOrEmpty(SignChallenge))
										{
											result = 2;
											U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, "", MessageType, RequestType);
											return result;
										}
										JSONClientData = SBU2FCommon.__Global.U2FJSONFormatClientData("navigator.id.getAssertion", SignChallenge, SignApplicationID, "unused");
										try
										{
											if (Timeout > 0)
											{
												numIterations = (Timeout * 1000) / RetryInterval;
											}
											else
											{
												numIterations = RetryIterations;
											}
											AuthData = Device.AuthenticateUser(JSONClientData, SignApplicationID, SignRequest.KeyHandle, numIterations, RetryInterval);
											result = 0;
											// The response carries the key handle of the request
											// that was signed, so the caller can tell which
											// registered key answered.
											U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponse(SignRequest.KeyHandle, AuthData, JSONClientData, MessageType, RequestType);
											return result;
										}
										catch (Exception E2)
										{
											if (SBUtils.__Global.DefaultExceptionHandler(E2))
											{
												throw;
											}
											if ((E2 is SBU2FCommon.EElU2FProtocolError) && ((E2 as SBU2FCommon.EElU2FProtocolError).SupplErrorCode == 27013))
											{
												result = 5;
												U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, "", MessageType, RequestType);
												return result;
											}
											err = E2.Message;
										}
									}
								}
							}
						}
					}
				}
				catch (Exception E1)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E1))
					{
						throw;
					}
					result = 1;
					U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, E1.Message, MessageType, RequestType);
					return result;
				}
				if (string.IsNullOrEmpty(err))
				{
					result = 4;
					U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, "", MessageType, RequestType);
				}
				else
				{
					result = 1;
					U2FSignResponse = SBU2FCommon.__Global.U2FJSONSaveU2FSignResponseError(result, err, MessageType, RequestType);
				}
			}
			finally
			{
				{
					object tempVar = SignRequests;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					SignRequests = (SBU2FCommon.TElU2FUserKeys)tempVar;
				}
				{
					object tempVar = allowListApplications;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					allowListApplications = (SBStringList.TElStringList)tempVar;
				}
				{
					object tempVar = allowListChallenges;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					allowListChallenges = (SBStringList.TElStringList)tempVar;
				}
			}
			return result;
		}

		/// <summary>
		/// Each device is closed and then freed before the list is emptied; callers must not use
		/// device references they obtained earlier.
		/// </summary>
		protected void Close()
		{
			int i;
			TElU2FDevice Device;
			long stop = FDeviceList.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				Device = FDeviceList[i] as TElU2FDevice;
				Device.Close();
				{
					object tempVar = Device;
					SBUtils.__Global.FreeAndNil(ref tempVar);
					Device = (TElU2FDevice)tempVar;
				}
			}

			FDeviceList.Clear();
		}

		/// <summary>
		/// Starts with an empty device list, a new lock, 16 retries and an interval of 1000.
		/// </summary>
		public TElU2FClient(SBUtils.TSBComponentBase AOwner)
		{
			FDeviceList = new ArrayList();
			FAccess = new SBSharedResource.TElSharedResource();
			FRetryIterations = 16;
			FRetryInterval = 1000;
		}

		public TElU2FClient()
			: this(null)
		{
		}

		/// <summary>
		/// Close runs first because it walks FDeviceList, which is freed right after, along with
		/// the lock.
		/// </summary>
		public override void Destroy()
		{
			Close();
			{
				object tempVar = FAccess;
				SBUtils.__Global.FreeAndNil(ref tempVar);
				FAccess = (SBSharedResource.TElSharedResource)tempVar;
			}
			{
				object tempVar = FDeviceList;
				SBUtils.__Global.FreeAndNil(ref tempVar);
				FDeviceList = (ArrayList)tempVar;
			}
			base.Destroy();
		}

		/// <summary>
		/// No lock and no duplicate check; the device is then owned by the client and is closed and
		/// freed by Close or EnumerateDevices.
		/// </summary>
		public void AddDevice(TElU2FDevice Device)
		{
			FDeviceList.Add(Device);
		}

		/// <summary>
		/// Calling Close first discards every current device, including those from AddDevice. HID
		/// devices that fail OpenHID are freed and left out, without raising an error.
		/// </summary>
		public void EnumerateDevices()
		{
			int i;
			SBHID.TElHIDDeviceInfoList Devices;
			SBHID.TElHIDDeviceInfo DeviceInfo;
			TElU2FHIDDevice HIDDev;

			Close();
			Devices = SBU2FHID.__Global.U2FHIDEnumerateDevices();
			long stop = Devices.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				DeviceInfo = Devices[i] as SBHID.TElHIDDeviceInfo;
				HIDDev = new TElU2FHIDDevice();
				try
				{
					HIDDev.OpenHID(DeviceInfo.DevicePath);
					FDeviceList.Add(HIDDev);
				}
				catch (Exception)
				{
					{
						object tempVar = HIDDev;
						SBUtils.__Global.FreeAndNil(ref tempVar);
						HIDDev = (TElU2FHIDDevice)tempVar;
					}
				}
			}
			{
				object tempVar = Devices;
				SBUtils.__Global.FreeAndNil(ref tempVar);
				Devices = (SBHID.TElHIDDeviceInfoList)tempVar;
			}
		}

		/// <summary>
		/// Read-only; no setter is shown, so it stays at the constructor value of 16.
		/// </summary>
		public int RetryIterations
		{
			get
			{
				return FRetryIterations;
			}
		}

		/// <summary>
		/// Read-only; it stays at 1000, which also keeps the Timeout division well defined.
		/// </summary>
		public int RetryInterval
		{
			get
			{
				return FRetryInterval;
			}
		}

		/// <summary>
		/// Count read without the FAccess lock.
		/// </summary>
		public int U2FDeviceCount
		{
			get
			{
				return GetU2FDeviceCount();
			}
		}

		/// <summary>
		/// IndexerName exposes this indexer as U2FDevices to other .NET languages; each read goes
		/// through the locked GetU2FDevice.
		/// </summary>
		[IndexerName("U2FDevices")]
		public TElU2FDevice this[int Index]
		{
			get
			{
				return GetU2FDevice(Index);
			}
		}
	}
}
