namespace PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI.Enumerators
{
	/// <summary>
	/// Dostępnie kody błędów wysyłane do Edycjo.
	/// </summary>
	public enum KodyBledow
    {
        /// <summary>
        /// Błąd parsowania otrzymanej wiadomości w JSON.
        /// </summary>
        BladHTTP = -2,

        /// <summary>
        /// Błąd parsowania otrzymanej zawartości w XML.
        /// </summary>
        BladXML = -3,

        /// <summary>
        /// Błąd wywołania WebView2 - brak komponentu runtime w systemie Użytkownika.
        /// </summary>
        BladWebView2 = -4,

        /// <summary>
        /// Błąd w komunikacji z podpisem w środowisku Delphi.
        /// </summary>
        BladPodpisywania = -5,

        /// <summary>
        /// Brak zestawu danych autoryzujących.
        /// </summary>
        BladBrakZestawu = -6,

        /// <summary>
        /// Błąd - inny.
        /// </summary>
        BladInny = -10
    }
}
