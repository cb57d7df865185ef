namespace SBPDF {
	
	/// <summary>
	///  This function performs conversion of a string to a byte array containing encoded ANSI characters. It is
	///  useful for some non-US locales (e.g. Greek).
	/// </summary>
	public delegate byte[] TSBPDFConvertStringToAnsiEvent(System.Object Sender, string Str);
}
