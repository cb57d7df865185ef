namespace PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI.Enumerators
{
    /// <summary>
    /// Dostępne typy obiektów widżetu PDF.
    /// </summary>
    public enum TypyObiektow
    {
        /// <summary>
        /// Tło.
        /// </summary>
        PDFWidgetTlo = 1,

        /// <summary>
        /// Obraz.
        /// </summary>
        PDFWidgetObraz = 2,

        /// <summary>
        /// Czcionka.
        /// </summary>
        PDFWidgetCzcionka = 3,

        /// <summary>
        /// Tekst.
        /// </summary>
        PDFWidgetTekst = 4,
    }
}
