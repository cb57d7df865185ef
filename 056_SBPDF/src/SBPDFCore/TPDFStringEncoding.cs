namespace SBPDFCore {
	
	/// <summary>
	/// Defines the string encoding mode.
	/// </summary>
	public enum TPDFStringEncoding : int {
		
		/// <summary>
		/// Binary encoding.
		/// </summary>
		seBinary,
		
		/// <summary>
		/// String is encoded as an hexadecimal sequence of bytes.
		/// </summary>
		seHexadecimal,
		
		/// <summary>
		/// String is encoded as a sequence of octal-encoded codes.
		/// </summary>
		seOctal,

		/// <summary>
		/// The names the newer object classes use for the hexadecimal and octal forms.
		/// </summary>
		seHex = seHexadecimal,
		sePlain = seOctal
	}
}
