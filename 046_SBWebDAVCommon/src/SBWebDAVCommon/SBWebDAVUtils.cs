/*
 * Defines int-backed enumerations for WebDAV principal kinds, ACL error kinds, request depth,
 * filter tests, text-match collation and type, and lock scope, each with explicit numeric values
 * and no logic.
 */
namespace SBWebDAVCommon {
	#region Unit Declaration

	public enum TSBPrincipalType : int {
		/// <summary>
		/// Zero is the default for an unassigned field of this type, so it reads as no principal.
		/// </summary>
		wptNone = 0,
		wptAll = 1,
		wptAuthenticated = 2,
		wptUnauthenticated = 3,
		wptSelf = 4,
		wptHref = 5,
		wptProperty = 6,
		wptPropertyOwner = 7,
		wptPropertyGroup = 8
	}

	public enum TSBWebDAVACLError : int {
		waeNone = 0,
		waeNoACEConflict = 1,
		waeNoProtectedACEConflict = 2,
		waeNoInheritedACEConflict = 3,
		waeLimitedNumberOfACEs = 4,
		waeDenyBeforeGrant = 5,
		waeGrantOnly = 6,
		waeNoInvert = 7,
		waeNoAbstract = 8,
		waeNoSupportedPrivilege = 9,
		waeMissingRequiredPrincipal = 10,
		waeRecognizedPrincipal = 11,
		wasAllowedPrincipal = 12
	}

	public enum TSBWebDAVDepth : int {
		wddZero = 0,
		wddOne = 1,
		/// <summary>
		/// Infinity is stored as 2, so the value is an ordinal rather than a literal depth.
		/// </summary>
		wddInfinity = 2
	}

	public enum TSBWebDAVFilterTest : int {
		wdftAnyOf = 0,
		wdftAllOf = 1
	}

	public enum TSBWebDAVFilterTextMatchCollation : int {
		wdfcAscii = 0,
		wdfcUnicode = 1,
		wdfcOctet = 2
	}

	public enum TSBWebDAVFilterTextMatchType : int {
		wdfmEquals = 0,
		wdfmContains = 1,
		wdfmStartsWith = 2,
		wdfmEndsWith = 3
	}

	public enum TSBWebDAVLockScope : int {
		wlsExclusive = 0,
		wlsShared = 1
	}

	#endregion
}
