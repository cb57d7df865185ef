namespace SBPDF {
	
	/// <summary>
	///  Specifies a standard Type 1 font installed in all PDF viewers.
	/// </summary>
	public enum TSBPDFStandardType1Font : int {
		
		/// <summary>
		///  Unknown font.
		/// </summary>
		psfUnknown,
		
		/// <summary>
		///  The "Helvetica" font.
		/// </summary>
		psfHelvetica,
		
		/// <summary>
		///  The "Times-Roman" font.
		/// </summary>
		psfTimesRoman,
		
		/// <summary>
		///  The "Courier" font.
		/// </summary>
		psfCourier,
		
		/// <summary>
		///  The "Helvetica-Bold" font.
		/// </summary>
		psfHelveticaBold,
		
		/// <summary>
		///  The "Times-Bold" font.
		/// </summary>
		psfTimesBold,
		
		/// <summary>
		///  The "Courier-Bold" font.
		/// </summary>
		psfCourierBold,
		
		/// <summary>
		///  The "Helvetica-Oblique" font.
		/// </summary>
		psfHelveticaOblique,
		
		/// <summary>
		///  The "Times-Italic" font.
		/// </summary>
		psfTimesItalic,
		
		/// <summary>
		///  The "Courier-Oblique" font.
		/// </summary>
		psfCourierOblique,
		
		/// <summary>
		///  The "Helvetica-BoldOblique" font.
		/// </summary>
		psfHelveticaBoldOblique,
		
		/// <summary>
		///  The "Times-BoldItalic" font.
		/// </summary>
		psfTimesBoldItalic,
		
		/// <summary>
		///  The "Courier-BoldOblique" font.
		/// </summary>
		psfCourierBoldOblique,
		
		/// <summary>
		///  The "Symbol" font.
		/// </summary>
		psfSymbol,
		
		/// <summary>
		///  The "ZapfDingbats" font.
		/// </summary>
		psfZapfDingbats
	}
}
