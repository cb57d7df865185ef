namespace SBPDF {
	
	/// <summary>
	///  This type represents the background rendering style for the widget's field.
	/// </summary>
	public enum TSBPDFWidgetBackgroundStyle {
		
		/// <summary>
		///  The background will be rendered as a rect with "light gray" color.
		/// </summary>
		pbsDefault,
		
		/// <summary>
		///  No background will be rendered.
		/// </summary>
		pbsNoBackground,
		
		/// <summary>
		/// The background will be rendered by means of an appearance that 
		/// has been specified manually.
		/// </summary>
		pbsCustom,

		/// <summary>
		/// The name the appearance code uses for the custom (image) background.
		/// </summary>
		sisImage = pbsCustom
	}
}
