using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.API.Exceptions;
using PELSANIA.RALSAVEL.RD.SIG.API.Extensions;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml;
using PELSANIA.RALSAVEL.RD.SIG.API.Accessory;

namespace PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI
{
    /// <summary>
    /// Unmanaged API
    /// </summary>
    public static class Unmanaged
    {
        /// <summary>
        /// Ostatni wystąpiony wyjątek.
        /// Zerowany przed każdą operacją.
        /// </summary>
        public static Exception OstatniWyjatek = null;

        /// <summary>
        /// Parametry działania podpisu.
        /// </summary>
        public static Parameters Parametry = new Parameters();

        /// <summary>
        /// Zwraca poprawny kod zwrotny dla podanego wyjątku
        /// </summary>
        public static int ExceptionToReturnCode(Exception exception)
        {
            // Return codes for the flat API: 1 means success, and negative values are error
            // classes.
            if (exception is HttpException || exception is WebException)
            {
                return -2; // Błąd połączenia internetowego
            }
            if (exception is XmlException)
            {
                return -3; // Błąd przetwarzania XML
            }
            if (exception is SignerException || exception is System.Security.Cryptography.CryptographicException)
            {
                return -5; // Błąd podpisu
            }
            if (exception is AggregateException)
            {
                // Unwraps only the first inner exception of the aggregate. A null inner exception
                // falls through to -10.
                return ExceptionToReturnCode(exception.InnerException); // W zadaniu asynchronicznym szukanie właściwego wyjątku
            }

            return -10; // Nieznany błąd komponentu SIG.API
        }

        /// <summary>
        /// Resolves dependencies from this library's own folder, since the host process usually
        /// looks elsewhere.
        /// </summary>
        static Unmanaged()
        {
            string PathOfMine = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                try
                {
                    // Satellite resource lookups are declined so that ResourceManager falls back
                    // to neutral resources instead of this loader.
                    if (args.Name.Contains(".resources"))
                        return null;

                    // Próba pozyskania właściwego assemblacja o zadanej nazwie
                    var loadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
                        a.FullName.Equals(args.Name, StringComparison.InvariantCultureIgnoreCase));

                    // An assembly already loaded under the same full name is returned, so no
                    // second copy is loaded.
                    if (loadedAssembly != null)
                        return loadedAssembly;

                    // Jeżeli jeszcze nie załadowano, to załaduj z folderu tej biblioteki
                    return
                        Assembly.LoadFrom(Path.Combine(PathOfMine, args.Name.Split(',').First() + ".dll"));
                }
                catch (Exception)
                {
                    // An exception thrown from a resolve handler would replace the original load
                    // failure, so null is returned instead.
                    return null;
                }
            };
        }

        #region Podpisywanie plików

            /// <summary>
            /// Pobranie nazwy pliku podpisanego dla wszystki danego pliku.
            /// </summary>
            /// <param name="NazwaPlikuDoPodpisania">Nazwa pliku do podpisania.</param>
            /// <returns>Nazwa pliku podpisanego lub string pusty, jeżeli wystąpił błąd.</returns>
            public static string NazwaPlikuPodpisanego(string NazwaPlikuDoPodpisania)
            {
                try
                {
                    // Every entry point clears the last error first, so OstatniKomunikatBledu
                    // describes only the most recent call.
                    OstatniWyjatek = null;

                    return Classes.SignerCoreBase.BuildSignedFileName(NazwaPlikuDoPodpisania);
                }
                catch (Exception e)
                {
                    OstatniWyjatek = e;
                    return "";
                }
            }

            /// <summary>
            /// Pobranie typu zawartości pliku. <see cref="ContentType"/>
            /// </summary>
            /// <param name="NazwaPliku">Nazwa pliku.</param>
            public static int TypZawartosciPliku(string NazwaPliku)
            {
                try
                {
                    OstatniWyjatek = null;

                    return (int)Classes.SignerCoreBase.DetectContentType(NazwaPliku);
                }
                catch (Exception e)
                {
                    OstatniWyjatek = e;
                    // 0 on error. Callers must check OstatniWyjatek to tell a failure apart from a
                    // genuine 0 content type.
                    return 0;
                }
            }

            #region Parametry

                /// <summary>
                /// Podmienia aktualnie ustawione parametry na dostarczone z wywołania funkcji.
                /// </summary>
                /// <param name="ParametryXml">Parametry jako string XML.</param>
                /// <returns><see cref="SIG.API.ExportAPI.Unmanaged.ExceptionToReturnCode"/></returns>
                public static int UstawParametry(string ParametryXml)
                {
                    try
                    {
                        OstatniWyjatek = null;
                        // Parametry is replaced only after deserialization succeeds, so bad XML
                        // leaves the previous parameters in place.
                        Parametry = Parameters.Deserialize(ParametryXml);

                        return 1;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return ExceptionToReturnCode(e);
                    }
                }

                /// <summary>
                /// Pobranie aktualnie ustawionych parametrów.
                /// </summary>
                /// <returns>String XML aktualnych parametrów.</returns>
                public static string PodajParametry()
                {
                    try
                    {
                        OstatniWyjatek = null;

                        return Parametry.Serialize();
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return "";
                    }
                }

                /// <summary>
                /// Pobranie listy nazw zestawów parametrów.
                /// Zestawy służą do natychmiastowego ustawienia parametrów obsługujących platformy programów kadrowo-płacowych, bez potrzeby tworzenia i serializowania obiektu <see cref="Schemes.Parameters"/>.
                /// </summary>
                /// <param name="Separator">Cięg znaków rozdzielający zwracane nazwy.</param>
                /// <returns>Nazwy rozdzielona znakiem separatora.</returns>
                public static string PodajNazwyZestawowParametrow(string Separator)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        // Preset names are the non-public static string properties of the
                        // generated resource class, so each resource entry added there appears
                        // here.
                        return string.Join(Separator, typeof(PELSANIA.RALSAVEL.RD.SIG.API.Defaults.Parameters)
                            .GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                            .Where(p => p.PropertyType == typeof(string))
                            .Select(p => p.Name).ToArray());
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return "";
                    }
                }

                /// <summary>
                /// Pobranie parametrów z zestawu. Zestawy służą do natychmiastowego ustawienia parametrów obsługujących platformy programów kadrowo-płacowych, bez potrzeby tworzenia i serializowania obiektu <see cref="Schemes.Parameters"/>.
                /// </summary>
                /// <param name="NazwaZestawu">Nazwa zestawu</param>
                /// <returns><see cref="Schemes.Parameters"/>, lub string pusty, jeżeli wystąpił błąd.</returns>
                public static string PodajParametryZZestawu(string NazwaZestawu)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        var resourceStrings = PELSANIA.RALSAVEL.RD.SIG.API.Defaults.Parameters.ResourceManager.GetString(NazwaZestawu);

                        // GetString returns null for an unknown name, which is turned into an
                        // error so that "" means failure.
                        if (resourceStrings == null)
                            throw new Exception($"Zestaw parametrów o nazwie \"{NazwaZestawu}\" nie istnieje!");

                        return resourceStrings;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return "";
                    }
                }

                /// <summary>
                /// Ustawienie parametrów z zestawu. Zestawy służą do natychmiastowego ustawienia parametrów obsługujących platformy programów kadrowo-płacowych, bez potrzeby tworzenia i serializowania obiektu <see cref="Schemes.Parameters"/>.
                /// </summary>
                /// <param name="NazwaZestawu">Nazwa zestawu</param>
                /// <returns><see cref="SIG.API.ExportAPI.Unmanaged.ExceptionToReturnCode"/> oraz kod -6, jeżeli podany zestaw nie istnieje.</returns>
                public static int UstawParametryZZestawu(string NazwaZestawu)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        var resourceStrings = PELSANIA.RALSAVEL.RD.SIG.API.Defaults.Parameters.ResourceManager.GetString(NazwaZestawu);

                        // An unknown preset returns -6 and leaves OstatniWyjatek null.
                        if (resourceStrings == null)
                            return -6;

                        Parametry = Parameters.Deserialize(resourceStrings);

                        return 1;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return ExceptionToReturnCode(e);
                    }
                }

                /// <summary>
                /// Ustawienie wartości string.
                /// </summary>
                /// <param name="Sciezka">Ścieżka właściwości np. "XAdES.Signature.AuthorName", gdzie XAdES; Signature oraz AuthorName są właściwościami. Ścieżkę do właściwości można uzyskać używając metody <see cref="SIG.API.ExportAPI.Unmanaged.PodajSciezkiParametrow"/>.</param>
                /// <param name="Wartosc">Wartość do ustawienia.</param>
                /// <returns><see cref="SIG.API.ExportAPI.Unmanaged.ExceptionToReturnCode"/> oraz 0, jeżeli takiej ścieżki nie ma.</returns>
                public static int UstawParametrString(string Sciezka, string Wartosc)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        // 1 when the path was set, 0 when it does not exist. A value that cannot
                        // be converted throws and is mapped to a negative code.
                        return Parametry.SetPropertyValueByPath(Sciezka, Wartosc) ? 1 : 0;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return ExceptionToReturnCode(e);
                    }
                }

                /// <summary>
                /// Ustawienie wartości int.
                /// </summary>
                /// <param name="Sciezka">Ścieżka właściwości np. "XAdES.Signature.AuthorName", gdzie XAdES; Signature oraz AuthorName są właściwościami. Ścieżkę do właściwości można uzyskać używając metody <see cref="SIG.API.ExportAPI.Unmanaged.PodajSciezkiParametrow"/>.</param>
                /// <param name="Wartosc">Wartość do ustawienia.</param>
                /// <returns><see cref="SIG.API.ExportAPI.Unmanaged.ExceptionToReturnCode"/> oraz 0, jeżeli takiej ścieżki nie ma.</returns>
                public static int UstawParametrInt(string Sciezka, int Wartosc)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        return Parametry.SetPropertyValueByPath(Sciezka, Wartosc) ? 1 : 0;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return ExceptionToReturnCode(e);
                    }
                }

                /// <summary>
                /// Ustawienie wartości bool.
                /// </summary>
                /// <param name="Sciezka">Ścieżka właściwości np. "XAdES.Signature.AuthorName", gdzie XAdES; Signature oraz AuthorName są właściwościami. Ścieżkę do właściwości można uzyskać używając metody <see cref="SIG.API.ExportAPI.Unmanaged.PodajSciezkiParametrow"/>.</param>
                /// <param name="Wartosc">Wartość do ustawienia.</param>
                /// <returns><see cref="SIG.API.ExportAPI.Unmanaged.ExceptionToReturnCode"/> oraz 0, jeżeli takiej ścieżki nie ma.</returns>
                public static int UstawParametrBool(string Sciezka, bool Wartosc)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        return Parametry.SetPropertyValueByPath(Sciezka, Wartosc) ? 1 : 0;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return ExceptionToReturnCode(e);
                    }
                }

                /// <summary>
                /// Pobranie wartości string.
                /// </summary>
                /// <param name="Sciezka">Ścieżka właściwości np. "XAdES.Signature.AuthorName", gdzie XAdES; Signature oraz AuthorName są właściwościami. Ścieżkę do właściwości można uzyskać używając metody <see cref="SIG.API.ExportAPI.Unmanaged.PodajSciezkiParametrow"/>.</param>
                /// <returns>Wartość pobrana z podanej ścieżki.</returns>
                public static string PodajParametrString(string Sciezka)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        return Parametry.GetPropertyValueByPath<string>(Sciezka);
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return "";
                    }
                }

                /// <summary>
                /// Pobranie wartości int.
                /// </summary>
                /// <param name="Sciezka">Ścieżka właściwości np. "XAdES.Signature.AuthorName", gdzie XAdES; Signature oraz AuthorName są właściwościami. Ścieżkę do właściwości można uzyskać używając metody <see cref="SIG.API.ExportAPI.Unmanaged.PodajSciezkiParametrow"/>.</param>
                /// <returns>Wartość pobrana z podanej ścieżki.</returns>
                public static int PodajParametrInt(string Sciezka)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        return Parametry.GetPropertyValueByPath<int>(Sciezka);
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        // 0 on error is indistinguishable from a stored 0 without checking
                        // OstatniWyjatek.
                        return 0;
                    }
                }

                /// <summary>
                /// Pobranie wartości bool.
                /// </summary>
                /// <param name="Sciezka">Ścieżka właściwości np. "XAdES.Signature.AuthorName", gdzie XAdES; Signature oraz AuthorName są właściwościami. Ścieżkę do właściwości można uzyskać używając metody <see cref="SIG.API.ExportAPI.Unmanaged.PodajSciezkiParametrow"/>.</param>
                /// <returns>Wartość pobrana z podanej ścieżki.</returns>
                public static bool PodajParametrBool(string Sciezka)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        return Parametry.GetPropertyValueByPath<bool>(Sciezka);
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        // false on error is indistinguishable from a stored false without checking
                        // OstatniWyjatek.
                        return false;
                    }
                }

                /// <summary>
                /// Pobranie listy ścieżek parametrów. <see cref="SIG.API.ExportAPI.Unmanaged.PodajParametrString"/> oraz <see cref="SIG.API.ExportAPI.Unmanaged.UstawParametrString"/>.
                /// </summary>
                /// <param name="Separator">Ciąg znaków rozdzielający zwracane nazwy.</param>
                /// <param name="TypParametru"><see cref="Enumerators.TypyObiektow"/></param>
                /// <returns>Lista ścieżek właściwości SIG.API.</returns>
                public static string PodajSciezkiParametrow(string Separator, int TypParametru)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        Type paramType;
                        // TypString, TypInt and TypBool share the values 1–3 with the widget
                        // object types, so these numbers mean different things in
                        // DodajObiektDoParametrow.
                        switch (TypParametru)
                        {
                            case (int)Enumerators.TypyObiektow.TypString:
                                paramType = typeof(string);
                                break;
                            case (int)Enumerators.TypyObiektow.TypInt:
                                paramType = typeof(int);
                                break;
                            case (int)Enumerators.TypyObiektow.TypBool:
                                paramType = typeof(bool);
                                break;
                            default:
                                // Any other number passes null, which GetPropertiesPath receives
                                // unchanged.
                                paramType = null;
                                break;
                        }

                        return string.Join(Separator, Parametry.GetPropertiesPath(paramType));
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return "";
                    }
                }

                /// <summary>
                /// Dodaje obiekt SIG.API do parametrów.
                /// </summary>
                /// <param name="TypObiektu"><see cref="Enumerators.TypyObiektow"/></param>
                /// <param name="Wartosc">Wartość jako XML.</param>
                /// <returns>1, jeżeli operacja zakończyła się powodzeniem, lub kod błędu <see cref="SIG.API.ExportAPI.Unmanaged.ExceptionToReturnCode"/></returns>
                public static int DodajObiektDoParametrow(int TypObiektu, string Wartosc)
                {
                    try
                    {
                        OstatniWyjatek = null;

                        // Unknown object types are ignored and still return 1.
                        switch ((Enumerators.TypyObiektow)TypObiektu)
                        {
                            case Enumerators.TypyObiektow.PDFWidgetTlo:
                                Parametry.PAdES.Widget.AddBackground(Wartosc);
                                break;
                            case Enumerators.TypyObiektow.PDFWidgetObraz:
                                Parametry.PAdES.Widget.AddImage(Wartosc);
                                break;
                            case Enumerators.TypyObiektow.PDFWidgetCzcionka:
                                Parametry.PAdES.Widget.AddFont(Wartosc);
                                break;
                            case Enumerators.TypyObiektow.PDFWidgetTekst:
                                Parametry.PAdES.Widget.AddText(Wartosc);
                                break;
                            default:
                                break;
                        }

                        return 1;
                    }
                    catch (Exception e)
                    {
                        OstatniWyjatek = e;
                        return ExceptionToReturnCode(e);
                    }
                }

            #endregion

        #endregion

        #region Komunikaty błędów

            /// <summary>
            /// Ostatni komunikat błędu.
            /// </summary>
            public static string OstatniKomunikatBledu() =>
                OstatniWyjatek != null ?
                    ExceptionExtensions.MessageExpanded(OstatniWyjatek is AggregateException ?
                        OstatniWyjatek.InnerException : OstatniWyjatek) : "";

            /// <summary>
            /// Ostatni komunikat stosu błędu.
            /// </summary>
            public static string OstatniOpisStosuBledu() =>
                OstatniWyjatek != null ? OstatniWyjatek.StackTrace : "";

        #endregion
    }
}
