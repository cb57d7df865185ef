using System;
using System.Security.Cryptography;
using PELSANIA.RALSAVEL.RD.Base;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Exceptions
{
    /// <summary>
    /// Wyjątek reprezentujący błąd podczas podpisywania
    /// </summary>
    [Serializable()]
    public class SigningException : SignerException
    {
        /// <summary>
        /// Powody niepowodzenia podpisywania
        /// </summary>
        public static string GetPossibleReason() =>
            "Prawdopodobnie przyczyny:\n" +
            "- nośnik z podpisem nie jest prawidłowo podpięty do komputera,\n" +
            "- oprogramowanie* nie jest uruchomione,\n" +
            "- oprogramowanie* nie jest prawidłowo zainstalowane,\n" +
            "- oprogramowanie* wymaga dodatkowych czynności przed podpisaniem,\n" +
            "- oprogramowanie* wymaga połączenia ze swoim systemem.\n\n" +
            "* dotyczy oprogramowania producenta/wydawcy certyfikatu/podpisu (może być konieczne skorzystanie z jego wsparcia technicznego).";

        /// <summary>
        /// Utworzenie komunikatu pobranego ze skompilowanego wyjątku
        /// </summary>
        public static string MakeMessage(Exception e)
        {
            // Fallback detail text, kept when the exception type matches none of the branches
            // below.
            string reasonMsg = "Bliżej nieznany powód wystąpienia błędu";

            // These HRESULTs, and the PDF handler error, are reported as missing access to the
            // signing keys.
            if (e is CryptographicException && (
                    e.HResult == -2146893802 || e.HResult == -2146893799) ||
                    e is SBPDFSecurity.EElPDFPublicKeySecurityHandlerError)
            {
                
                reasonMsg = "Nie ma dostępu do kluczy wymaganych do wykonania podpisu";
            }
            else if (e is CryptographicException && e.HResult == -2146434962)
            {
                // For this HRESULT the raw message is returned alone, without the header, hints or
                // technical section.
                return e.Message;
            }
            else if (e is CryptographicException)
            {
                reasonMsg = e.Message;
            }
            else if (e is SBUtils.ESecureBlackboxError se)
            {
                // Includes HRESULT, library error code and type in hex, for example
                // "HR:0x80131500".
                reasonMsg = $"{se.Message}, HR:0x{se.HResult:X}, EC:0x{se.ErrorCode:X}, ET:{se.GetType()}.";
            }

            // The full message has four parts: header, detail, possible causes and technical
            // information.
            return
                $"Próba podpisania zakończyła się niepowodzeniem!\n\n" +
                $"Szczegóły:\n" +
                $"{reasonMsg}\n\n\n" +
                $"{GetPossibleReason()}\n\n" +
                $"Informacja techniczna:\n" +
                $"{e.GetType().Name} {ExceptionExtensions.MessageExpanded(e)}";
        }

        /// <summary>
        /// Wygenerowanie wyjątku na podstawie innego.
        /// </summary>
        public SigningException(Exception innerException) :
            base(MakeMessage(innerException), innerException)
        {

        }
    }
}
