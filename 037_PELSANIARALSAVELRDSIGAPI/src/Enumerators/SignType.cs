using System.ComponentModel;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Enumerators
{
    /// <summary>
    /// Rodziaj uwierzytelnienia.
    /// </summary>
    public enum SignType
    {
        /// <summary>
        /// Rodzaj nieznany.
        /// </summary>
        [Description("Podpis nieznanego typu")]
        Nieznany = 0,
        /// <summary>
        /// Brak podpisu (typ nieustawiony).
        /// </summary>
        Brak = Nieznany,

        /// <summary>
        /// Podpis kwalifikowany.
        /// </summary>
        [Description("Podpis kwalifikowany")]
        PodpisKwalifikowany,

        /// <summary>
        /// Profil zaufany.
        /// </summary>
        [Description("Profil zaufany")]
        ProfilZaufany,

        /// <summary>
        /// Dane autoryzujące.
        /// </summary>
        [Description("Dane autoryzujące")]
        DaneAutoryzujace
    }
}
