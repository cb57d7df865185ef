namespace SBPDF {
	
	/// <summary>
	///  Describes the color space used in an image.
	/// </summary>
	public enum TSBPDFColorSpaceType {
		
		/// <summary>
		///  The image has no color space info.
		/// </summary>
		pcstNone,
		
		/// <summary>
		///  The image is in a grayscale color space.
		/// </summary>
		pcstGray,
		
		/// <summary>
		///  The image is in a RGB (red green blue) color space.
		/// </summary>
		pcstRGB,
		
		/// <summary>
		///  The image is in a CMYK color space.
		/// </summary>
		pcstCMYK
	}
}
