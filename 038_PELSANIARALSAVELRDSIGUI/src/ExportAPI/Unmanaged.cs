using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.UI.Classes;
using PELSANIA.RALSAVEL.RD.SIG.UI.ExportAPI.Classes;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.ExportAPI;

/// <summary>
/// <para>Biblioteka obudowuje funkcjonalność biblioteki PELSANIA.RALSAVEL.RD.SIG.API [mLIb] [<seealso cref="T:PELSANIA.RALSAVEL.RD.SIG.API.ExportAPI.Unmanaged" />] oraz wzbogaca ją o obsługę okienek logowania i autoryzacji do usługi podpisu P24 (PPPMS, TPSMS).<br />
/// Co za tym idzie ta biblioteka zawiera wszystkie obiekty wyeksportowane i dostępne w [mLIb].<br />
/// Poniżej znajdują się komentarza do tylko tych obiektów, które zostały zmienione w stosunku do [mLIb].</para>
/// </summary>
/// <include file="documentation.xml" path="/Documents/eIntro/*" />
public static class Unmanaged
{
	/// <summary>
	/// Resolved from the process main window, which may be zero when the host has no main window.
	/// </summary>
	private static IWin32Window CallerWindow => Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);

	/// <summary>
	/// Adds plugin-specific codes before falling back to the API mapping: a missing WebView2
	/// runtime gives -4, and an AggregateException is mapped by its inner exception.
	/// </summary>
	public static int ExceptionToReturnCode(Exception exception)
	{
		if (exception is WebView2RuntimeNotFoundException)
		{
			return -4;
		}
		if (exception is AggregateException)
		{
			return ExceptionToReturnCode(exception.InnerException);
		}
		return API.ExportAPI.Unmanaged.ExceptionToReturnCode(exception);
	}

	/// <summary>
	/// Runs once before the first use of any exported function, so dependent assemblies are found
	/// next to this DLL even when the host loads it from another folder.
	/// </summary>
	static Unmanaged()
	{
		string PathOfMine = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
		{
			try
			{
				// Satellite resource lookups are left unresolved so a failed lookup falls back to
				// the neutral resources instead of loading a missing file.
				if (args.Name.Contains(".resources"))
				{
					return null;
				}
				// An assembly already loaded with the same full name is reused first; otherwise
				// the simple name taken from before the first comma is loaded from this DLL's
				// folder. Any failure returns null so the runtime reports its usual load error.
				return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault((Assembly a) => a.FullName.Equals(args.Name, StringComparison.InvariantCultureIgnoreCase)) ?? Assembly.LoadFrom(Path.Combine(PathOfMine, args.Name.Split(',').First() + ".dll"));
			}
			catch (Exception)
			{
				return null;
			}
		};
		// Exceptions raised on UI threads propagate instead of opening the WinForms error dialog,
		// so the catch blocks below can turn them into return codes.
		Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
	}

	/// <summary>
	/// <para>Składa podpis na dostarczonym pliku. Lista dostępnych typów podpisów znajduje się w wyliczeniu <see cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.SignType" />.<br />
	/// Dla podpisu Standard albo te z mLIb nie przewidziano żadnego okna dialogowego, bo nie ma dalszej komunikacji. Jednorazowy, maksymalny czas oczekiwania to 3 sekundy, przy czym oczekiwanie następuje dopiero po pierwszym żądaniu. Używa certyfikatu z pozycji 1 w programie.<br />
	/// W przypadku, gdy używamy któregoś ze statusów certyfikatów(1), a nie ma żadnego skonfigurowanego, nastąpi błąd.<br />
	/// W przypadku, gdy program nie jest skonfigurowany nastąpi też błąd.</para>
	/// <para>Podsumowując:<br />
	/// - dla podpisu Standard albo te z mLIb - program jest konieczny oraz certyfikaty z podpisem także,<br />
	/// - dla podpisu kwalifikowanego - program i certyfikat nie są konieczne,<br />
	/// - dla PPPMS - program nie jest konieczny oraz nie są konieczne certyfikaty z podpisem<br />
	/// - oraz dla TPSMS - program nie jest konieczny oraz nie są konieczne certyfikaty z podpisem.</para>
	/// <para><b>Jeżeli konfiguracja zawiera nieobsługiwany znak lub struktura pliku wejściowego jest błędna to biblioteka zamknie się i wyrzuci wyjątek a tym samym pojawi się komunikat o błędzie. Aby opcja nie obowiązkowa stała się obowiązkowa należy skonfigurować okno podpisu.<br />
	/// ---</b></para>
	/// <para><b>Jeżeli chodzi o pewne informacje specjalne:</b><br />
	/// - gdy identyfikator dokumentu (<seealso cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Schemes.Documents.DefaultValue" />) był użyty by mapa kontrolek została wypełniona, to musi zostać też użyty gdy dokument jest podpisywany bez nakładki.<br />
	/// - żeby mapa kontrolek działała identyfikatory kontrolek muszą składać się z liter, cyfr i/lub podkreślenia (<c>_</c>) i mogą zaczynać się od podkreślenia, liczby, ale nie pojedynczej cyfry.</para>
	/// </summary>
	/// <param name="TypPodpisu">Typ podpisu - w tym wariancie odpowiednik <see cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.SignType.Standard" />.</param>
	/// <param name="NazwaPlikuDoPodpisania">Plik do podpisania.</param>
	/// <param name="NazwaPlikuPodpisanego">Plik podpisany. Jeżeli nie podano to wynik zostanie umieszczony w <paramref name="NazwaPlikuDoPodpisania" />.</param>
	/// <param name="TypZawartosci">Typ zawartosci dokumentu</param>
	/// <returns>0 - metoda zakończyła się niepowodzeniem, 1 - metoda zakończyła się powodzeniem, inna wartość - oznacza kod błędu zwrócony przez [mLIb], oraz błędy zwrócone przez ten plugin:<br />
	/// -4 - Brakuje WebView2 Runtime na komputerze, należy pobrać je ze strony https://developer.microsoft.com/en-us/microsoft-edge/webview2/<br />
	/// -5 - Timeout przy uzyskiwaniu certyfikatu z usługi podpisu<br />
	/// </returns>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.ConfigurationException"><c>Parametry</c> lub <c>ParametrySS</c> są niepoprawne. Nie został skonfigurowany program. Lub inne błędy nakładki.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.FileException">Plik do podpisu nie istnieje, lub struktura pliku do podpisu nie jest poprawna lub inny błąd przetwarzania pliku do podpisania lub składania podpisu.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.P24Exception">Błąd podpisu dokumentu przez P24 lub usługę POWIADOMIENIA24 lub TRUSTED.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.FormatException"><c>Parametry</c> lub <c>ParametrySS</c> nie są w poprawnym formacie Json.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.NetworkException">Nie dostępny lub zablokowany zasób lub usługa TRUSTED.</exception>
	/// <exception cref="T:System.Exception">Inny błąd. Zobacz wyjątek wewnętrzny.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.TimeException">Nie dostępny lub zablokowany serwer czasu (TSP) lub usługi TRUSTED.</exception>
	/// <exception cref="T:System.Exception">Wyjątek z mLIb.</exception>
	/// <remarks> <include file="documentation.xml" path="/Documents/eRemarks/*" />
	/// <para>Formaty obsługiwanych wiadomości danych o zawartości:<br />
	/// - wiadomość typu Data (<seealso cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.ContentType.Standard" />)<br />
	/// ("2.16.840.1.113735.1.2")<br />
	/// - tzw. komentarza ZUS (<seealso cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.ContentType.ZUSSignature" />)<br />
	/// ("1.2.840.113549.1.9.15")<br />
	/// </para>
	/// <para>Struktura wiadomości typu Data (MsgData)<br />
	/// MsgData ::= SEQUENCE {<br />
	///   type ContentType,<br />
	///   content OCTET STRING OPTIONAL }</para>
	/// <para>Struktura komentarza ZUS (Data-With-Comment-Attribute)<br />
	/// Data-With-Comment-Attribute ::= SEQUENCE {<br />
	///   type ContentType,<br />
	///   content OCTET STRING,<br />
	///   comment UTF8String }</para>
	/// <para>Symbole w schemacie:<br />
	/// ( ... ) -> elementy grupy<br />
	/// { ... } -> jeden z elementów wymieniony w klamrach</para>
	/// </remarks>
	public static int PodpiszPlik(int UchwytOkna, int TypPodpisu, string NazwaPlikuDoPodpisania, string NazwaPlikuPodpisanego, int TypZawartosci)
	{
		try
		{
			// Clears the previous error so OstatniWyjatek only ever describes this call.
			API.ExportAPI.Unmanaged.OstatniWyjatek = null;
			if (SignerHub.Sign(new NativeHandle(UchwytOkna), (SignType)TypPodpisu, API.ExportAPI.Unmanaged.Parametry, NazwaPlikuDoPodpisania, NazwaPlikuPodpisanego, (ContentType)TypZawartosci))
			{
				return 1;
			}
			return 0;
		}
		catch (Exception exception)
		{
			// Kept for OstatniKomunikatBledu and OstatniOpisStosuBledu, which the host can call
			// after a failed call.
			API.ExportAPI.Unmanaged.OstatniWyjatek = exception;
			return ExceptionToReturnCode(exception);
		}
	}

	/// <summary>
	/// <para>Składa podpis na dostarczonym buforze. Lista dostępnych typów podpisów znajduje się w wyliczeniu <see cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.SignType" />.<br />
	/// Dla podpisu Standard albo te z mLIb nie przewidziano żadnego okna dialogowego, bo nie ma dalszej komunikacji. Jednorazowy, maksymalny czas oczekiwania to 3 sekundy, przy czym oczekiwanie następuje dopiero po pierwszym żądaniu. Używa certyfikatu z pozycji 1 w programie.<br />
	/// W przypadku, gdy używamy któregoś ze statusów certyfikatów(1), a nie ma żadnego skonfigurowanego, nastąpi błąd.<br />
	/// W przypadku, gdy program nie jest skonfigurowany nastąpi też błąd.</para>
	/// <para>Podsumowując:<br />
	/// - dla podpisu Standard albo te z mLIb - program jest konieczny oraz certyfikaty z podpisem także,<br />
	/// - dla podpisu kwalifikowanego - program i certyfikat nie są konieczne,<br />
	/// - dla PPPMS - program nie jest konieczny oraz nie są konieczne certyfikaty z podpisem<br />
	/// - oraz dla TPSMS - program nie jest konieczny oraz nie są konieczne certyfikaty z podpisem.</para>
	/// <para><b>Jeżeli konfiguracja zawiera nieobsługiwany znak lub struktura pliku wejściowego jest błędna to biblioteka zamknie się i wyrzuci wyjątek a tym samym pojawi się komunikat o błędzie. Aby opcja nie obowiązkowa stała się obowiązkowa należy skonfigurować okno podpisu.<br />
	/// ---</b></para>
	/// <para><b>Jeżeli chodzi o pewne informacje specjalne:</b><br />
	/// - gdy identyfikator dokumentu (<seealso cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Schemes.Documents.DefaultValue" />) był użyty by mapa kontrolek została wypełniona, to musi zostać też użyty gdy dokument jest podpisywany bez nakładki.<br />
	/// - żeby mapa kontrolek działała identyfikatory kontrolek muszą składać się z liter, cyfr i/lub podkreślenia (<c>_</c>) i mogą zaczynać się od podkreślenia, liczby, ale nie pojedynczej cyfry.</para>
	/// </summary>
	/// <param name="TypPodpisu">Typ podpisu - w tym wariancie odpowiednik <see cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.SignType.Standard" />.</param>
	/// <param name="TypZawartosci">Typ zawartosci dokumentu</param>
	/// <returns>0 - metoda zakończyła się niepowodzeniem, 1 - metoda zakończyła się powodzeniem, inna wartość - oznacza kod błędu zwrócony przez [mLIb], oraz błędy zwrócone przez ten plugin:<br />
	/// -4 - Brakuje WebView2 Runtime na komputerze, należy pobrać je ze strony https://developer.microsoft.com/en-us/microsoft-edge/webview2/<br />
	/// -5 - Timeout przy uzyskiwaniu certyfikatu z usługi podpisu<br />
	/// </returns>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.ConfigurationException"><c>Parametry</c> lub <c>ParametrySS</c> są niepoprawne. Nie został skonfigurowany program. Lub inne błędy nakładki.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.FileException">Bufor do podpisania ma długość 0, lub struktura bufora do podpisania nie jest poprawna lub inny błąd przetwarzania bufora do podpisania lub składania podpisu.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.P24Exception">Błąd podpisu dokumentu przez P24 lub usługę POWIADOMIENIA24 lub TRUSTED.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.FormatException"><c>Parametry</c> lub <c>ParametrySS</c> nie są w poprawnym formacie Json.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.NetworkException">Nie dostępny lub zablokowany zasób lub usługa TRUSTED.</exception>
	/// <exception cref="T:System.Exception">Inny błąd. Zobacz wyjątek wewnętrzny.</exception>
	/// <exception cref="T:PELSANIA.RALSAVEL.RD.SIG.API.Exceptions.TimeException">Nie dostępny lub zablokowany serwer czasu (TSP) lub usługi TRUSTED.</exception>
	/// <exception cref="T:System.Exception">Wyjątek z mLIb.</exception>
	/// <remarks>
	/// <para>Formaty obsługiwanych wiadomości danych o zawartości:<br />
	/// - wiadomość typu Data (<seealso cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.ContentType.Standard" />)<br />
	/// ("2.16.840.1.113735.1.2")<br />
	/// - tzw. komentarza ZUS (<seealso cref="F:PELSANIA.RALSAVEL.RD.SIG.API.Enumerators.ContentType.ZUSSignature" />)<br />
	/// ("1.2.840.113549.1.9.15")<br />
	/// </para>
	/// <para>Struktura wiadomości typu Data (MsgData)<br />
	/// MsgData ::= SEQUENCE {<br />
	///   type ContentType,<br />
	///   content OCTET STRING OPTIONAL }</para>
	/// <para>Struktura komentarza ZUS (Data-With-Comment-Attribute)<br />
	/// Data-With-Comment-Attribute ::= SEQUENCE {<br />
	///   type ContentType,<br />
	///   content OCTET STRING,<br />
	///   comment UTF8String }</para>
	/// <para>Symbole w schemacie:<br />
	/// ( ... ) -> elementy grupy<br />
	/// { ... } -> jeden z elementów wymieniony w klamrach</para>
	/// </remarks>
	public static int PodpiszBufor(int UchwytOkna, int TypPodpisu, nint BuforDoPodpisania, int RozmiarDoPodpisania, ref nint BuforPodpisany, ref int RozmiarPodpisany, string NazwaPlikuZalacznika, int TypZawartosci)
	{
		try
		{
			API.ExportAPI.Unmanaged.OstatniWyjatek = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using MemoryStream memoryStream2 = new MemoryStream();
				// RozmiarDoPodpisania must be a non-negative byte count the caller's buffer
				// actually holds; a negative value throws and is mapped to an error code.
				byte[] array = new byte[RozmiarDoPodpisania];
				Marshal.Copy(BuforDoPodpisania, array, 0, RozmiarDoPodpisania);
				memoryStream.Write(array, 0, RozmiarDoPodpisania);
				// Rewinds so the signer reads the input from the start.
				memoryStream.Position = 0L;
				if (SignerHub.Sign(new NativeHandle(UchwytOkna), (SignType)TypPodpisu, API.ExportAPI.Unmanaged.Parametry, memoryStream, memoryStream2, NazwaPlikuZalacznika, (ContentType)TypZawartosci))
				{
					RozmiarPodpisany = (int)memoryStream2.Length;
					// The host receives this unmanaged block; only a successful call allocates it.
					BuforPodpisany = Marshal.AllocHGlobal(RozmiarPodpisany * Marshal.SizeOf(typeof(byte)));
					// GetBuffer can be longer than the written data, so only RozmiarPodpisany
					// bytes are copied.
					Marshal.Copy(memoryStream2.GetBuffer(), 0, BuforPodpisany, RozmiarPodpisany);
					return 1;
				}
				// On failure the outputs are always zero, so the host can test the pointer before
				// using it.
				BuforPodpisany = IntPtr.Zero;
				RozmiarPodpisany = 0;
				return 0;
			}
		}
		catch (Exception exception)
		{
			API.ExportAPI.Unmanaged.OstatniWyjatek = exception;
			BuforPodpisany = IntPtr.Zero;
			RozmiarPodpisany = 0;
			return ExceptionToReturnCode(exception);
		}
	}

	public static int UstawParametry(string ParametryXml)
	{
		return API.ExportAPI.Unmanaged.UstawParametry(ParametryXml);
	}

	public static string PodajParametry()
	{
		return API.ExportAPI.Unmanaged.PodajParametry();
	}

	public static string PodajNazwyZestawowParametrow(string Separator)
	{
		return API.ExportAPI.Unmanaged.PodajNazwyZestawowParametrow(Separator);
	}

	public static string PodajParametryZZestawu(string NazwaZestawu)
	{
		return API.ExportAPI.Unmanaged.PodajParametryZZestawu(NazwaZestawu);
	}

	public static int UstawParametryZZestawu(string NazwaZestawu)
	{
		return API.ExportAPI.Unmanaged.UstawParametryZZestawu(NazwaZestawu);
	}

	public static int UstawParametrString(string Sciezka, string Wartosc)
	{
		return API.ExportAPI.Unmanaged.UstawParametrString(Sciezka, Wartosc);
	}

	public static int UstawParametrInt(string Sciezka, int Wartosc)
	{
		return API.ExportAPI.Unmanaged.UstawParametrInt(Sciezka, Wartosc);
	}

	public static int UstawParametrBool(string Sciezka, bool Wartosc)
	{
		return API.ExportAPI.Unmanaged.UstawParametrBool(Sciezka, Wartosc);
	}

	public static string PodajParametrString(string Sciezka)
	{
		return API.ExportAPI.Unmanaged.PodajParametrString(Sciezka);
	}

	public static int PodajParametrInt(string Sciezka)
	{
		return API.ExportAPI.Unmanaged.PodajParametrInt(Sciezka);
	}

	public static bool PodajParametrBool(string Sciezka)
	{
		return API.ExportAPI.Unmanaged.PodajParametrBool(Sciezka);
	}

	public static int DodajObiektDoParametrow(int TypObiektu, string Wartosc)
	{
		return API.ExportAPI.Unmanaged.DodajObiektDoParametrow(TypObiektu, Wartosc);
	}

	public static string OstatniKomunikatBledu()
	{
		return API.ExportAPI.Unmanaged.OstatniKomunikatBledu();
	}

	public static string OstatniOpisStosuBledu()
	{
		return API.ExportAPI.Unmanaged.OstatniOpisStosuBledu();
	}
}
