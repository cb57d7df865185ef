namespace SBPDF {
	
	/// <summary>
	///  Describes the type of an image.
	/// </summary>
	public enum TSBPDFImageType {
		
		/// <summary>
		///  JPEG 2000 compressed image.
		/// </summary>
		pitJPEG2000,
		
		/// <summary>
		///  JPEG compressed image.
		/// </summary>
		pitJPEG,
		
		/// <summary>
		///  Monochrome image.
		/// </summary>
		pitMask,
		
		/// <summary>
		///  Monochrome inverted image.
		/// </summary>
		pitMaskInverted,
		
		/// <summary>
		///  Any other image.
		/// </summary>
		pitCustom
	}
}
