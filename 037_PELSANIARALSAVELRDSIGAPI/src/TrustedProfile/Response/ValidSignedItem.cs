/*
 * Carries one signature verification result, with signer identity, date, type flags and result
 * text, and renders it as a multi-line Polish summary.
 */
namespace PELSANIA.RALSAVEL.RD.SIG.API.TrustedProfile.Response
{
    internal class ValidSignedItem
    {
        public string PESEL { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string SignatureDate { get; set; }

        public bool InvalidSignatureType { get; set; }

        public string SignatureType { get; set; }

        public string VeryficationResult { get; set; }

        public bool Valid { get; set; }

        public bool PZ { get; set; }

        public bool NotRecognized { get; set; }

        public bool SignerDocumentType { get; set; }

        public bool PadesSign { get; set; }

        /// <summary>
        /// A null or empty PESEL or name prints as BRAK. PadesSign chooses PAdES or XAdES as the
        /// subtype, and PZ and NotRecognized add a clause only when true. For example, a null PESEL
        /// with InvalidSignatureType false and PadesSign true gives text starting "PESEL:BRAK" with
        /// "(prawidłowy,podtyp PAdES,". Valid and SignerDocumentType are not printed.
        /// </summary>
        public override string ToString()
        {
            return "PESEL:" + (string.IsNullOrEmpty(PESEL) ? "BRAK" : PESEL) + 
                ", Imię:" + (string.IsNullOrEmpty(FirstName) ? "BRAK" : FirstName) +
                ", Nazwisko:" + (string.IsNullOrEmpty(LastName) ? "BRAK" : LastName) +
                ",\nTyp:" + SignatureType + "(" + (InvalidSignatureType ? "nieprawidłowy" : "prawidłowy") + ",podtyp " + (PadesSign ? "PAdES" : "XAdES") + "," +
                (PZ ? ", profil zaufany" : "") +
                (NotRecognized ? ", podpis nie rozpoznany" : "") + ")" +
                "\nPodpisano dnia " + SignatureDate +
                ",\nRezultat weryfikacji:" + VeryficationResult + ".";
        }
    }
}
