using System;
using SBUtils;

namespace SBPKCS11Base
{
	/// <summary>
	/// Settings for loading the NSS softoken as a PKCS#11 module: they go to C_Initialize as its
	/// library parameter string.
	/// </summary>
	public class TElPKCS11NSSParams : TSBDisposableBase
	{
		public bool UseNSSMode;
		/// <summary>
		/// The NSS database folder, e.g. "sql:/home/user/.pki/nssdb".
		/// </summary>
		public string ConfigDir = "";
		public string CertPrefix = "";
		public string KeyPrefix = "";
		public string SecmodName = "secmod.db";
		public bool ReadOnly;

		/// <summary>
		/// The parameter string, e.g. configdir='sql:/db' certPrefix='' keyPrefix='' secmod='secmod.db' flags=readOnly.
		/// </summary>
		public byte[] Save()
		{
			string s = "configdir='" + ConfigDir + "' certPrefix='" + CertPrefix + "' keyPrefix='" + KeyPrefix +
				"' secmod='" + SecmodName + "'" + (ReadOnly ? " flags=readOnly" : "");
			return SBStrUtils.__Global.StrToUTF8(s);
		}
	}
}
