using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.Entity;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Classes
{
    /// <summary>
    /// Informacje o podmiocie, którego dokument podpisano.
    /// </summary>
    public class SubjectId
    {
        /// <summary>
        /// Rodzaj podmiotu.
        /// </summary>
        [Display(Name = "Rodzaj")]
        public SubjectIdType Type { get; private set; }

        /// <summary>
        /// Kod państwa.
        /// </summary>
        [Display(Name = "Kraj")]
        public String CountryCode { get; private set; }

        /// <summary>
        /// Identyfikator podmiotu.
        /// </summary>
        [Display(Name = "Identyfikator")]
        public String Id { get; private set; }

        /// <summary>
        /// Tworzy nowy obiekt z informacją o podmiocie.
        /// </summary>
        /// <param name="type">Typ podmiotu.</param>
        /// <param name="countryCode">Kod kraju.</param>
        /// <param name="id">ID podmiotu.</param>
        public SubjectId(SubjectIdType type, String countryCode, String id)
        {
            Type = type;
            // Empty or whitespace country codes are stored as null, so GetIdFull prints no
            // separator for them.
            CountryCode = countryCode != null && !String.IsNullOrWhiteSpace(countryCode) ? countryCode : null;
            Id = id ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Tworzy nowy obiekt z informacją o podmiocie.
        /// </summary>
        /// <param name="id">Identyfikator podmiotu, z ustawianymi krajem i typem.</param>
        public SubjectId(String id)
        {
            Type = SubjectIdType.Brak;
            CountryCode = null;
            // The identifier must not be null; type and country are then inferred from its format.
            Id = id ?? throw new ArgumentNullException();

            {
                // A certificate serial number's form ("PNOPL-85030912343") gives its type, country and identifier.
                List<SubjectId> decoded = SignatureInfo.DecodeSerialNumber(id);
                if (decoded.Count > 0)
                {
                    Type = decoded[0].Type;
                    CountryCode = decoded[0].CountryCode;
                    Id = decoded[0].Id;
                    return;
                }
            }

            {
                // PESEL is tried before NIP; a value valid as PESEL is never treated as NIP.
                PESEL pesel = new PESEL(id);
                if (pesel.Valid)
                {
                    Type = SubjectIdType.PESEL;
                    CountryCode = "PL";
                    return;
                }
            }
            {
                NIP nip = new NIP(id);
                if (nip.Valid)
                {
                    Type = SubjectIdType.NIP;
                    CountryCode = nip.CountryCode;
                }
            }
        }

        /// <summary>
        /// Zwraca pełny format id (tj. razem z krajem).
        /// </summary>
        /// <returns>Identyfikator wraz z kodem kraju.</returns>
        public String GetIdFull()
        {
            // The colon appears only with a country code, e.g. "PL" and "123" give "PL:123", while
            // no code gives just "123".
            return CountryCode + (!String.IsNullOrWhiteSpace(CountryCode) && Id != null ? ":" : "") + Id;
        }

        /// <summary>
        ///  Zwraca opis tekstowy Podmiotu.
        /// </summary>
        /// <returns>Opis podmiotu.</returns>
        public override String ToString()
        {
            return Type.Description() + ", " + GetIdFull();
        }
    }
}
