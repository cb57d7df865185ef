namespace PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI.Enumerators
{
    /// <summary>
    /// Określa funkcjonalność danego obiektu (ze względu na Unmanaged API).
    /// </summary>
    public enum TypyObiektow
	{
        /// <summary>
        /// Parametry <see cref="Schemes.PDFWidget"/>.
        /// </summary>
        PDFWidgetTlo = 1,

        /// <summary>
        /// Parametry <see cref="Schemes.PDFWidgetImage"/>.
        /// </summary>
        PDFWidgetObraz = 2,

        /// <summary>
        /// Parametry <see cref="Schemes.PDFWidgetFont"/>.
        /// </summary>
        PDFWidgetCzcionka = 3,

        /// <summary>
        /// Parametry <see cref="Schemes.PDFWidgetText"/>.
        /// </summary>
        PDFWidgetTekst = 4,

        /// <summary>
        /// Parametry <see cref="string"/>.
        /// </summary>
        TypString = 1,

        /// <summary>
        /// Parametry <see cref="int"/>.
        /// </summary>
        TypInt = 2,

        /// <summary>
        /// Parametry <see cref="bool"/>.
        /// </summary>
        TypBool = 3
    }
}
