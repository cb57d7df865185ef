using System;
using SBUtils;

namespace SBSSLServer
{
	/// <summary>
	/// The SBSSLServer unit's routines; the suite tables come from SBSSLConstants.
	/// </summary>
	public class __Global : SBSSLConstants.__Global
	{
		static TElSecureServerEnvironment FEnvironment;
		static readonly object FEnvironmentLock = new object();

		/// <summary>Makes the shared server environment (the DH group) if there is none yet.</summary>
		public static void PrepareSSLServerEnvironment()
		{
			lock (FEnvironmentLock)
				if (FEnvironment == null)
					FEnvironment = new TElSecureServerEnvironment();
		}

		public static TElSecureServerEnvironment SSLServerEnvironment()
		{
			PrepareSSLServerEnvironment();
			return FEnvironment;
		}
	}
}
