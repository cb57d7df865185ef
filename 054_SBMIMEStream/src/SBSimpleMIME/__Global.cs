/*
 * Holds error message templates with printf-style %d and %s placeholders for an error code or a
 * field name.
 */
using SBMIME;
using SBMIMEStream;

namespace SBSimpleMIME
{
	public static class __Global
	{
		internal const
			string SDomainKeysSigningFailed = "DomainKeys signing failed due to error %d";

		internal const
			string SMessageAssemblyFailed = "Message could not be assembled due to error %d";

		internal const
			string SMandatoryFieldEmpty = "Mandatory field %s is empty";
	}
}
