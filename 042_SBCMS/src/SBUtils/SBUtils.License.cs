using System;

namespace SBUtils
{
	/// <summary>
	/// The licence state. A key counts only once it is verified; a key that can't be verified is
	/// refused and the library stays unlicensed, so every check below refuses.
	/// </summary>
	public static partial class __Global
	{
		const string SLicenseKeyNotVerified = "The licence key is not set or could not be verified.";

		static string G_LicenseKey;
		static bool G_LicenseVerified;
		static readonly TSBLicenseTypes G_License = new TSBLicenseTypes();

		/// <summary>
		/// Takes the licence key. It is kept as given and checked by VerifyLicenseKey; an
		/// unverified key leaves the library unlicensed.
		/// </summary>
		public static void SetLicenseKey(string Key)
		{
			G_LicenseKey = Key;
			G_LicenseVerified = VerifyLicenseKey(Key);
		}

		/// <summary>
		/// The key is the hex of a DER structure. TElSwSPlainLicenseKeyProcessingUnit reads its
		/// fields; a key whose structure reads is still only valid once the publisher's signature
		/// over it verifies, and no verifying key ships with these sources, so no key passes.
		/// </summary>
		static bool VerifyLicenseKey(string Key)
		{
			byte[] Source = StringToBinary((Key ?? "").Trim());
			if (Source.Length == 0)
				return false;
			ArrayList Stack = new ArrayList();
			SwSPushByteArray(Stack, Source);
			using (TElSwSPlainLicenseKeyProcessingUnit Unit = new TElSwSPlainLicenseKeyProcessingUnit())
				if (Unit.Process(Stack) != 7)
					return false;
			return LicenseSignatureVerifies(Stack);
		}

		/// <summary>
		/// Checks the publisher's signature over the fields read onto Stack. The publisher's key is
		/// not part of these sources, so no signature verifies.
		/// </summary>
		static bool LicenseSignatureVerifies(ArrayList Stack)
		{
			return false;
		}

		/// <summary>
		/// Raises EElLicenseError unless a verified key is set.
		/// </summary>
		public static void CheckLicenseKey()
		{
			if (!G_LicenseVerified)
				throw new EElLicenseError(SLicenseKeyNotVerified);
		}

		/// <summary>
		/// Raises EElLicenseError unless a verified key covering LicenseKind is set.
		/// </summary>
		public static void CheckLicenseKey(int LicenseKind)
		{
			CheckLicenseKey();
			if (!TElSet.op_In(LicenseKind, G_License))
				throw new EElLicenseError(SLicenseKeyNotVerified);
		}

		/// <summary>
		/// True when the verified key includes package PackageID.
		/// </summary>
		public static bool SwSPackageIncluded(int PackageID)
		{
			return G_LicenseVerified && TElSet.op_In(PackageID, G_License);
		}

		/// <summary>
		/// The kinds the verified key grants; empty without one.
		/// </summary>
		public static TSBLicenseTypes GetLicense()
		{
			return G_LicenseVerified ? G_License : new TSBLicenseTypes();
		}

		/// <summary>
		/// 1 for a verified key without a time limit, 0 otherwise (evaluation: the units count
		/// their ticks).
		/// </summary>
		public static uint GetTimeLen()
		{
			return G_LicenseVerified ? 1u : 0u;
		}

		/// <summary>
		/// 0 for a registered copy; 1 while evaluating.
		/// </summary>
		public static int GetVersion()
		{
			return G_LicenseVerified ? 0 : 1;
		}

		public static string GetUserName()
		{
			return G_LicenseVerified ? G_LicenseKey : "";
		}

		public static string GetCompanyName()
		{
			return G_LicenseVerified ? G_LicenseKey : "Evaluation";
		}
	

		/// <summary>
		/// Days left of an evaluation; none without a verified key.
		/// </summary>
		public static int GetRemainingDays()
		{
			return 0;
		}

		/// <summary>
		/// Tells, on the trace output, that an unlicensed copy is running.
		/// </summary>
		public static void ShowNagScreen()
		{
			if (!G_LicenseVerified)
				System.Diagnostics.Trace.WriteLine("This copy of the library is not licensed: " + SLicenseKeyNotVerified);
		}
	}
}
