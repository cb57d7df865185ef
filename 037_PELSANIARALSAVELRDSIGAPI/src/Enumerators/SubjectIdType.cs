using System.ComponentModel;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Enumerators
{
    /// <summary>
    /// Dostępne typy selektorów, określających typ i wartość posiadaczy identyfikatorów akceptowanych przez system Crypto ID
    /// </summary>
    public enum SubjectIdType
    {
        /// <summary>
        /// Brak wskazania
        /// </summary>
        [Description("")]
        Brak,

        /// <summary>
        /// Numer dowodu osobistego
        /// </summary>
        [Description("Dowód osobisty")]
        DowodOsobisty,

        /// <summary>
        /// Numer PESEL
        /// </summary>
        [Description("PESEL")]
        PESEL,

        /// <summary>
        /// Numer paszportu
        /// </summary>
        [Description("Paszport")]
        Paszport,

        /// <summary>
        /// Numer kontrahenta w systemie RALSAVEL (NIP lub PESEL)
        /// </summary>
        [Description("NIP")]
        NIP
    }
}
