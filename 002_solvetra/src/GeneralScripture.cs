/*
 * Drives a web form for a general letter: it picks a browser, creates a WebDriver, opens the form
 * page, logs in, and then fills the form. The filling does not go through the page; it uses direct
 * HTTP calls that carry the page's NF_WID session value, and after that it opens the signing page
 * for the user and waits for the thank-you page. AppStatus is shared by all steps of Start. Once
 * it is false, every later step is skipped and only the failure branches log. The order matters:
 * login must come before runCalvitroMethod, because the session value is read from the logged-in
 * page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Edge.SeleniumTools;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using Parser = solvetra.ParamsParser.GeneralScriptureParser;
using Creator = solvetra.WebDriverCreator.Creator;
using Browser = solvetra.BrowserDetect.Detector;
using Browsers = solvetra.BrowserDetect.Browsers;
using Newtonsoft.Json;
using SeleniumExtras.WaitHelpers;

using solvetra.WebActivity;
using solvetra.WebActivity.LoginService;
using solvetra.WebActivity.AlertService;
using solvetra.CalvitroClasses;


namespace solvetra
{
	/// <summary>
	/// Start runs the whole flow. The driver and the parsed parameters are kept on the instance, so
	/// runCalvitroMethod can use both.
	/// </summary>
	public class GeneralScripture : Project, IProject
	{
		public IWebDriver driver;
		private String siteUrl = url("https://moj.gov.pl/pismo-ogolne/usluga-online/engine/ng/index?xFormsAppName=PismoOgolneDoPodmiotuPublicznego&xFormsFormName=Wniosek&xFormsOrigin=EXTERNAL");
		/// <summary>
		/// The department name from the parameters is appended after the trailing term= to search
		/// the office dictionary.
		/// </summary>
		private String departmentsUrl = url("https://moj.gov.pl/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/dictionary/departments?term=");
		/// <summary>
		/// Opened right after the form data is posted; waitForEndPage then tracks URL changes
		/// starting from this page.
		/// </summary>
		private String endPageUrl = url("https://moj.gov.pl/nforms/engine/ng/document/sign");

		public Parser ParamsParser;
		public GeneralScripture(Parser ParamsParser)
		{
			this.ParamsParser = ParamsParser;
		}

		public void Start()
		{
			new LogWriter("START - GeneralScripture", true);

			//wyswietl informacje o wersji bazej i wersji browsera, jezeli jest zainstalowany Deweloper
			SystemVersion.Show();

			progress(0, false);

			//detekcja przegladarek
			Browser browserDetector = new Browser();
			List<Browsers.IBrowser> browsers = browserDetector.getBrowsers();

			//ustalenie przegladarki do uruchomienia, bez parametru -browser na początek zostanie uruchomiona przeglądarka domyślna
			String defaultBrowser = "";
			// The detected default browser is used unless the browser parameter holds anything
			// other than the literal "default". In that case the parameter wins.
			if (!String.IsNullOrEmpty(browserDetector.defaultBrowserName))
			{
				defaultBrowser = browserDetector.defaultBrowserName;
				new LogWriter("Detected defaultBrowserName: " + defaultBrowser, false);
			}

			if (ParamsParser.browser != "default")
			{
				defaultBrowser = ParamsParser.browser;
			}

			progress(10, false);

			//utworzenie WebDrivera na wykrytej przegladarce oraz ewentualnie podanych parametrach
			Creator wdc = new Creator(browsers, "", defaultBrowser, ParamsParser.browserParams);
			driver = wdc.getWebDriver();

			progress(20, false);

			// A null driver clears AppStatus, so navigation, login and every later step are
			// skipped, and the failure branches each log their message.
			if (driver == null) {
				AppStatus = false;
				new LogWriter("Wrong WebDriver type specified", false);
			}

			//otwarcie strony docelowej
			if (AppStatus) driver.Navigate().GoToUrl(siteUrl);

			//uruchomienie komunikacji z uslugami logowania
			if (AppStatus && Login.Start(driver, ParamsParser, "standard", "RodzajPisma"))
			{
				WebOperations.waitForElement(driver, By.Id("RodzajPisma"), "visible");
				new LogWriter("Logged in successfully", false);
			}
			else
			{
				AppStatus = false;
				new LogWriter("Can't login", false);
			}

			progress(40, false);

			// This runs only after a successful login, because runCalvitroMethod reads the session
			// value from the browser's sessionStorage.
			if (AppStatus && runCalvitroMethod())
			{
				new LogWriter("Form filled and uploaded", false);
				// The user is sent to the signing page only after the form-data POST succeeded.
				driver.Navigate().GoToUrl(endPageUrl);
			}
			else
			{
				AppStatus = false;
				new LogWriter("Can't fiil and upload form", false);
			}
			
			progress(60, false);

			if (AppStatus)
			{
				// From here the user finishes the signing by hand. The overlay and message tell
				// them what to do, and the browser is brought forward.
				OverlayExternal.Show(driver);
				Alert.Show(driver, "Przejrzyj dokument i kliknij Podpisz profilem zaufanym", "text");
				WebOperations.showBrowser(driver);
				WebOperations.checkInactivityThreadStatus = false;
			}

			progress(80, false);

			//oczekiwanie na stronę z podziękowaniem
			if (AppStatus && waitForEndPage(driver))
			{
				new LogWriter("Sms typed", false);
				WebOperations.checkInactivityThreadStatus = false;
			}
			else {
				AppStatus = false;
				new LogWriter("Error while typing sms", false);
			}

			progress(100, false);
			
			// The two helper threads are deleted and OK is written only on success. Otherwise
			// AppErrorMessage goes to the result file.
			if (AppStatus)
			{
				wdc.deleteWorkingThread("checkBrowserThread");
				wdc.deleteWorkingThread("checkInactivityThread");
				LogWriter.ResultFile("OK", false);
				new LogWriter("END - Scraping finished without errors", false);
			} else {
				new LogWriter("ERRORS occured while scraping AppStatus", false);
				LogWriter.ResultFile(AppErrorMessage, true);
			}
			
			new LogWriter("END - GeneralScripture", true);
		}
		
		//uruchomienie metody typowej dla tej klasy
		private bool runCalvitroMethod()
		{
			// Builds the JSON body from the template in several passes: office address, personal
			// data, attachments and letter fields. It then posts the body and returns true only
			// when that POST gets a non-null reply.
			bool result = false;
			Alert.Show(driver, "Poczekaj, trwa wypełnianie pisma", "text");

			//pobranie sessionID do nagłówków
			GeneralFunctions genFunc = new GeneralFunctions();
			// The NF_WID value read from sessionStorage is sent as a header on every request
			// below, which ties them to the logged-in browser session.
			string sessionID = genFunc.ExecuteScript(driver, "return window.sessionStorage.getItem('NF_WID');");
			
			//pobranie informacji o wybranym departamencie
			string return_data = genFunc.readRequest(departmentsUrl + ParamsParser.departmentName, "application/json", "GET", null, driver, new string[] { "NF_WID: " + sessionID });
			// Collects every ss3 value inspected, so the failure message can list what the
			// dictionary returned.
			string searched_part = "";
			// Template for the form-data POST. Each bracketed token is replaced by plain string
			// substitution, so any token that is never matched, for example when the
			// personal-data read throws, is sent as literal bracket text.
			string postData = @"{""Dokument"":{""DaneDokumentu"":{""idWybranegoBankuDlaPlatnosciKIR"":null,""Adresat"":{""Instytucja"":{""Id"":""[Id]"",""NazwaInstytucji"":""[NazwaInstytucji]"",""Adres"":{""KodPocztowy"":""[KodPocztowy]"",""Poczta"":""[Poczta]"",""Miejscowosc"":""[Miejscowosc]"",""Ulica"":""[Ulica]"",""Budynek"":""[Budynek]"",""Lokal"":""[Lokal]"",""Kraj"":""[Kraj]"",""Wojewodztwo"":""[Wojewodztwo]"",""Powiat"":""[Powiat]"",""Gmina"":""[Gmina]""},""Kontakt"":{""Email"":"""",""Telefon"":""""}},""platnoscOnlineDostepna"":false},""Adresaci"":[{""name"":null,""value"":null}],""Nadawca"":{""Osoba"":{""PESEL"":""[PESEL]"",""Imie"":""[Imie]"",""ImieDrugie"":""[DrugieImie]"",""Nazwisko"":""[Nazwisko]"",""Adres"":{""KodPocztowy"":"""",""Poczta"":"""",""Miejscowosc"":"""",""Ulica"":"""",""Budynek"":"""",""Lokal"":"""",""SkrytkaPocztowa"":"""",""Kraj"":"""",""Wojewodztwo"":"""",""Powiat"":"""",""Gmina"":""""},""Kontakt"":{""Email"":""[Email]"",""Telefon"":""[Telefon]""}}}},""TrescDokumentu"":{""PowodZlozeniaWniosku"":1,""K1"":{""Imie"":""[Imie]"",""Nazwisko"":""[Nazwisko]"",""NazwiskoCzlonPierwszy"":""[Nazwisko]"",""PESEL"":""[PESEL]"",""ZalacznikiDoPisma"":[[ZalacznikiDoPisma]],""RodzajPisma"":""[RodzajPisma]"",""NazwaInnegoRodzajuPisma"":""[NazwaInnegoRodzajuPisma]"",""TytulPisma"":""[TytulPisma]"",""TrescPisma"":""[TrescPisma]"",""RezygnacjaEpuap"":false,""RezygnacjaEpuapTekst"":null,""AdresDoKorespondencji"":{""wojewodztwo"":"""",""powiat"":"""",""gmina"":"""",""miejscowosc"":"""",""kodPocztowy"":"""",""ulica"":"""",""numerDomu"":"""",""numerLokalu"":""""}}},""Zalaczniki"":[[Zalaczniki]]}}";
			// A failed office lookup makes this method report failure at once. The personal-data
			// catch below does not; otherwise only a null reply from the final POST does.
			try
			{
				// Deserialize JSON with C#
				dynamic dyn = JsonConvert.DeserializeObject(return_data);
				
				//petla konczy sie po znalezieniu urzedu albo wyjatkiem po wyjsciu poza liste
				for (int i = 0; ; i++)
				{
					// Indexing past the end of items throws, so a search with no match ends in the
					// catch and returns false. For example, with three items and none matching, i
					// reaches 3, it throws, and searched_part is "a, b, c, ".
					string valueTextDepartament = (string)dyn.items[i].text;
					string valueSS3 = (string)dyn.items[i].ss3;
					searched_part = searched_part + valueSS3 + ", ";

					//jezeli uri departamentuz otrzymanych jest takie samo jak uri zdefiniowany w params.json, to wypelnij pole Adresat
					if (valueTextDepartament != null && valueSS3 != null && valueSS3 == ParamsParser.departmentUri)
					{
						// The first item whose ss3 equals departmentUri wins, and the loop stops
						// at the break. Text values pass through str so that quotes inside them do
						// not break the JSON. Kraj is always emptied.
						postData = postData.Replace("[Id]", (string)dyn.items[i].id);
						postData = postData.Replace("[NazwaInstytucji]", str(valueTextDepartament));
						postData = postData.Replace("[KodPocztowy]", str((string)dyn.items[i].ss11));
						postData = postData.Replace("[Poczta]", str((string)dyn.items[i].ss12));
						postData = postData.Replace("[Miejscowosc]", str((string)dyn.items[i].ss0));
						postData = postData.Replace("[Ulica]", str((string)dyn.items[i].ss8));
						postData = postData.Replace("[Budynek]", str((string)dyn.items[i].ss9));
						postData = postData.Replace("[Lokal]", str((string)dyn.items[i].ss10));
						postData = postData.Replace("[Wojewodztwo]", str((string)dyn.items[i].ss1));
						postData = postData.Replace("[Powiat]", str((string)dyn.items[i].ss2));
						postData = postData.Replace("[Gmina]", str((string)dyn.items[i].ss4));
						postData = postData.Replace("[Kraj]", "");
						break;
					}
				}
			}
			catch (Exception e)
			{
				LogWriter.ResultFile("Błąd wczytywania danych. Nie udało się wczytać danych urzędu: " + ParamsParser.departmentName+ ". Prosimy zgłosić ten błąd w firmie calvitro (" + searched_part + ")", true);
				return false;
			}
			
			//wczytanie danych zalacznikow
			string ZalacznikiDoPisma = "";
			// Both attachment lists are built side by side, one entry per file, with entries
			// joined by ", ".
			string ZalacznikiDaneZalacznika = "";
			string[] files_to_send = null;
			// If the folder is missing, files_to_send stays null. No files are uploaded, both
			// attachment tokens become empty, and the template's [[...]] wrapping leaves two empty
			// JSON arrays.
			if (Directory.Exists(ParamsParser.attachmentsPath))
			{
				files_to_send = Directory.GetFiles(ParamsParser.attachmentsPath);
			}
			
			//wczytanie danych personalnych
			string data_page = genFunc.readRequest(url("https://moj.gov.pl/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/init-data"), null, "GET", null, driver, new string[] { "NF_WID: " + sessionID });
			try
			{
				// Deserialize JSON with C#
				dynamic dyn = JsonConvert.DeserializeObject(data_page);
				
				// If this read throws, tokens already replaced stay replaced and the rest remain
				// as literal bracket text. The method logs and carries on.
				var userData = dyn.userDataFromMLZP;
				postData = postData.Replace("[Imie]", (string)userData.firstName);
				postData = postData.Replace("[DrugieImie]", (string)userData.secondName);
				postData = postData.Replace("[Nazwisko]", (string)userData.lastName);
				postData = postData.Replace("[PESEL]", (string)userData.pesel);
				postData = postData.Replace("[Telefon]", (string)userData.phoneNumber);
				postData = postData.Replace("[Email]", (string)userData.email);
			}
			catch (Exception e)
			{
				LogWriter.ResultFile("Błąd wczytywania danych. Nie udało się wczytać danych personalnych. Prosimy zgłosić ten błąd w firmie calvitro", true);
			}
			
			//wysłanie zalączników do bazy
			if (files_to_send != null)
			{
				for (int fileID=0; fileID<files_to_send.Length; fileID++)
				{
					// Each file is uploaded to a URL ending in its index. The same index appears
					// in both JSON entries, so the uploaded file and the form entry refer to each
					// other. For example, the second file uses ZalacznikiDoPismaPlik_id_1.
					HttpWebRequest request = genFunc.webRequest(url("https://moj.gov.pl/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/attachments/file/ZalacznikiDoPismaPlik_id_")+fileID, driver, new string[] { "NF_WID: " + sessionID });

					string filePath = files_to_send[fileID];

					// The separator goes only before the second and later entries. With two files
					// this gives "{...}, {...}".
					if (ZalacznikiDoPisma != "")
					{
						ZalacznikiDoPisma += ", ";
						ZalacznikiDaneZalacznika += ", ";
					}

					int currentfileID = fileID;
					FileInfo fi = new FileInfo(filePath);
					long fileSize = fi.Length;
					string fileName = fi.Name;
					ZalacznikiDoPisma += "{\"ZalacznikiDoPismaPlik_id_" + currentfileID + "\":\"" + fileName+"\",\"ZalacznikiDoPismaOpis_id_"+ currentfileID + "\":\"\"}";
					ZalacznikiDaneZalacznika += "{\"rodzajZalacznika\":\"rodzajZalacznika\",\"format\":\"format\",\"kodowanie\":\"URI\",\"nazwaPliku\":\"" + fileName + "\",\"DaneZalacznika\":\"/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/attachments/file/ZalacznikiDoPismaPlik_id_" + currentfileID + "\",\"OpisZalacznika\":\"\",\"id\":\"ZalacznikiDoPismaPlik_id_" + currentfileID + "\",\"RozmiarZalacznika\":"+fileSize+"}";
					// A failed upload is written to the result file, but the loop continues with
					// the next file and the method's result is not affected.
					bool uploaded = genFunc.HttpUploadFile(request, filePath, "upfile", "application/octet-stream");
					if (!uploaded)
					{
						LogWriter.ResultFile("Błąd zapisu pliku. Nie udało się zapisać pliku na serwer ("+filePath+"). Prosimy ponowić operację", true);
					}
				}
			}
			
			//uzupełnienie treści pisma danymi
			postData = postData.Replace("[ZalacznikiDoPisma]", ZalacznikiDoPisma);
			// The template holds [[Zalaczniki]]. The inner bracket pair is the token being
			// replaced, and the outer pair stays as the JSON array. Two entries therefore become
			// [{...}, {...}].
			postData = postData.Replace("[Zalaczniki]", ZalacznikiDaneZalacznika);
			postData = postData.Replace("[TytulPisma]", str(ParamsParser.sgnatureTitle));
			postData = postData.Replace("[TrescPisma]", str(ParamsParser.sgnatureDescription));
			postData = postData.Replace("[RodzajPisma]", ParamsParser.signatureKind);
			postData = postData.Replace("[NazwaInnegoRodzajuPisma]", ParamsParser.signatureKindOther);

			//wyślij dane
			string form_return = genFunc.readRequest(url("https://moj.gov.pl/nforms/api/PismoOgolneDoPodmiotuPublicznego/4.0.32/form-data"), "application/json", "POST", postData, driver, new string[] { "NF_WID: " + sessionID });
			// A null reply from this POST is the only failure reported from this point on. Earlier
			// upload or personal-data errors have already been logged without changing the result.
			if (form_return == null)
			{
				LogWriter.ResultFile("Błąd zapisu do ePUAP. Nie udało się zapisać pisma w ePUAP. Prosimy ponowić operację", true);
			} else {
				result = true;
			}
			return result;
		}
		
		//sprawdza czy uruchomiono strone z podziekowaniem za przeslanie pisma
		private bool waitForEndPage(IWebDriver driver)
		{
			// Polls every 500 ms for up to 120 rounds, about 60 seconds, waiting for the URL to
			// move on from the signing page.
			try {
				int loadCount = 0;
				string oldUrl = driver.Url;
				do
				{
					Thread.Sleep(500);

					// A change counts only when IsNewPageLoadedByUrl reports a new page and the
					// URL is not a documentPreview page. A URL containing error= ends the wait
					// with false.
					if (WebOperations.IsNewPageLoadedByUrl(driver, oldUrl) && !driver.Url.Contains("documentPreview"))
					{
						if (driver.Url.Contains("error="))
						{
							LogWriter.ResultFile("Błędnie wpisane hasło sms", true);
							return false;
						}
						break;
					}
					else {
						// oldUrl is refreshed on every round without a match, so the next round
						// compares against the latest URL rather than the starting one.
						oldUrl = driver.Url;
					}
					loadCount++;
				} while (loadCount < 120);
				
				// This point is reached both after the break and after the 120 rounds run out. The
				// wait for the thank-you header decides the outcome, and any exception in this
				// method returns false.
				By by = By.XPath("//h1[contains(text(), 'Dziękujemy!')]");
				string source = driver.PageSource;
				WebOperations.waitForElement(driver, by, "located");

				// The final message tells the user the letter was sent and to close the browser.
				OverlayExternal.Show(driver);
				Alert.Show(driver, "Twoje pismo zostało wysłane, zamknij przeglądarkę i wróć do programu", "text");
				WebOperations.showBrowser(driver);
			} catch (Exception e) { return false; }

			return true;
		}
		
		/// <summary>
		/// This escapes double quotes, backslashes and control characters for use inside a
		/// JSON string, and null becomes an empty string.
		/// </summary>
		private String str(String s)
		{
			if (s != null) {
				// JsonConvert.ToString returns a quoted JSON literal, and Substring removes the
				// outer quotes. For example, a"b becomes "a\"b" and then a\"b.
				string quoted = JsonConvert.ToString(s);
				return quoted.Substring(1, quoted.Length - 2);
			} else {
				return "";
			}
		}
	}
}
