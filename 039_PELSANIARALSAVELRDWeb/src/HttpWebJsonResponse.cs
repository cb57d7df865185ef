using System;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

namespace PELSANIA.RALSAVEL.RD.Web
{
    /// <summary>
    /// Metoda deserializacji danych. W klasie HttpWebJsonResponse, metoda Advanced da wyższy narzut komputerowy
    /// w porównaniu od metody Simple
    /// </summary>
    public enum JsonDeserializeMethod
    {
        /// <summary>
        /// Prosta metoda deserializacji. W klasie HttpWebJsonResponse, metoda Advanced da wyższy narzut komputerowy
        /// w porównaniu od metody Simple
        /// </summary>
        Simple,
        /// <summary>
        /// Zaawansowana metoda deserializacji. W klasie HttpWebJsonResponse, metoda Advanced da wyższy narzut komputerowy
        /// w porównaniu od metody Simple.
        /// </summary>
        Advanced
    }

    /// <summary>
    /// Implementacja obiektu HttpWebResponse, z możliwością odczytywania i deserializacji danych w formacie JSON
    /// </summary>
    public class HttpWebJsonResponse<JsonClass> where JsonClass : class
    {
        /// <summary>
        /// Cache for the deserialized object; it is filled the first time Response is read.
        /// </summary>
        private JsonClass response;

        /// <summary>
        /// Wejściowy obiekt typu HttpWebResponse
        /// </summary>
        public HttpWebResponse Source { get; private set; }


        /// <summary>
        /// Surowe dane pobrane z HttpWebResponse
        /// </summary>
        public string RawData { get; private set; }

        /// <summary>
        /// Metoda deserializacji, standardowo ustawiona jako Simple
        /// </summary> 
        public JsonDeserializeMethod DeserializeMethod { get; private set; }

        /// <summary>
        /// Zdeserializowany obiekt zwrócony w postaci obiektu JsonClass
        /// </summary>
        public JsonClass Response { get { return ProcessResponse(); } }


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="httpWebResponse">Odpowiedź zwrócona przez serwer</param>
        /// <param name="deserializeMethod">Metoda deserializacji. Do wyboru są dwie przekazywane jako wartość 
        /// w typie wyliczeniowym JsonDeserializeMethod: Simple lub Advanced. Metoda Advanced
        /// daje wyższy narzut komputerowy niż metoda Simple, natomiast Simple może nie zadziałać
        /// w sytuacji, kiedy wartości będą mianowane przy użyciu wielkich lub małych liter
        /// </param> 
        public HttpWebJsonResponse(WebResponse httpWebResponse, JsonDeserializeMethod deserializeMethod = JsonDeserializeMethod.Simple)
        {
            // A null argument is rejected with NullReferenceException, not ArgumentNullException;
            // callers that catch exceptions must expect that type.
            if(httpWebResponse == null)
            {
                throw new NullReferenceException();
            }

            DeserializeMethod = deserializeMethod;
            // This overload takes any WebResponse but only works with an HttpWebResponse. Any
            // other subtype is turned into null by the cast and rejected below.
            Source = httpWebResponse as HttpWebResponse;

            if(Source == null)
            {
                throw new NullReferenceException();
            }            
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="httpWebResponse">Odpowiedź zwrócona przez serwer</param>
        /// <param name="deserializeMethod">Metoda deserializacji. Do wyboru są dwie przekazywane jako wartość 
        /// w typie wyliczeniowym JsonDeserializeMethod: Simple lub Advanced. Metoda Advanced
        /// daje wyższy narzut komputerowy niż metoda Simple, natomiast Simple może nie zadziałać
        /// w sytuacji, kiedy wartości będą mianowane przy użyciu wielkich lub małych liter
        /// </param> 
        public HttpWebJsonResponse(HttpWebResponse httpWebResponse, JsonDeserializeMethod deserializeMethod = JsonDeserializeMethod.Simple)
        {           
            DeserializeMethod = deserializeMethod;
            // The caller's response object becomes the source. Reading Response closes it, so the
            // caller should not read its stream afterwards.
            Source = httpWebResponse ?? throw new NullReferenceException();          
        }

        /// <summary>
        /// Deserializes on first call and caches the result in the response field; later calls
        /// return the cached object without touching the stream again. A null result is not cached,
        /// so the next call reads the stream again after Source has already been closed.
        /// </summary>
        private JsonClass ProcessResponse()
        {
            if (response != null) { return response; }

            using (Stream stream = Source.GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // RawData stays null until Response is first read. The body is read with
                    // StreamReader's default UTF-8 decoding (with BOM detection), not with the
                    // charset from Content-Type.
                    RawData = reader.ReadToEnd();
                    // Closing here releases the connection once the body is in RawData. From this
                    // point on, the body can only be reached through RawData or the cached object.
                    Source.Close();
                }
            }


            // An enum value outside Simple and Advanced matches no case, so response stays null
            // and null is returned.
            switch (DeserializeMethod)
            {
                case JsonDeserializeMethod.Simple:
                    // JavaScriptSerializer applies its default MaxJsonLength limit, and a body
                    // longer than that makes this call throw.
                    response = new JavaScriptSerializer().Deserialize<JsonClass>(RawData);
                    break;
                case JsonDeserializeMethod.Advanced:
                    // DataContractJsonSerializer reads from a stream, so the text already decoded
                    // into RawData is encoded back into UTF-8 bytes for it.
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(RawData)))
                    {
                        // If the object read is not a JsonClass, the "as" cast turns it into null
                        // instead of throwing.
                        response = new DataContractJsonSerializer(typeof(JsonClass)).ReadObject(ms) as JsonClass;
                    }
                    break;
            }

            return response;
        }

        /// <summary>
        /// Zwraca wartość informacji dotyczących nagłówka odpowiedzi Internetowej Żądania lub jej elementu.
        /// </summary>
        /// <param name="headerName">Nazwa nagłówka zwracany jako odpowiedzi żądania</param>
        public string GetResponseHeader(string headerName)
        {
            // Each call goes straight to Source; the header list stays readable after
            // ProcessResponse has closed the response.
            return Source.GetResponseHeader(headerName);
        }


        /// <summary>
        /// Zwraca zestaw znaków odpowiedzi pobrany z naglówka "Content-Type"
        /// </summary>
        public string CharacterSet => Source.CharacterSet;

        /// <summary>
        /// Zwraca zawartość pola nagłówka „Content-Encoding”.
        /// </summary>
        public string ContentEncoding => Source.ContentEncoding;

        /// <summary>
        /// Zwraca dlugość odpowiedzi zawartej w polu nagłówka „Content-Length”.
        /// </summary>
        public long ContentLength => Source.ContentLength;

        /// <summary>
        /// Zwraca zawartość pola nagłówka „Content-Type”.
        /// </summary>

        public string ContentType => Source.ContentType;

        /// <summary>
        /// Zwraca pliki cookie, powiązanych z tą odpowiedzią.
        /// </summary>
        public CookieCollection Cookies => Source.Cookies;

        /// <summary>
        /// Zwraca nagłówki żądaniami odpowiedzi internetowej
        /// </summary>
        public WebHeaderCollection Headers => Source.Headers;

        /// <summary>
        /// Zwraca wartość wskazującą, czy klient i serwer zostały wzajemnie uwierzytelnione.
        /// </summary>
        public bool IsMutuallyAuthenticated => Source.IsMutuallyAuthenticated;

        /// <summary>
        /// Zwraca zawartość pola nagłówka „Last-Modified”.
        /// </summary>
        public DateTime LastModified => Source.LastModified;

        /// <summary>
        /// Zwraca metodę użytą do zwrócenia odpowiedzi.
        /// </summary>
        public string Method => Source.Method;

        /// <summary>
        /// Zwraca protokół używanej w tej odpowiedzi.
        /// </summary>
        public Version ProtocolVersion => Source.ProtocolVersion;

        /// <summary>
        /// Pobiera identyfikator URI odpowiedzi
        /// </summary>
        public Uri ResponseUri => Source.ResponseUri;

        /// <summary>
        /// Zwraca zawartość pola nagłówka „Server”.
        /// </summary>
        public string Server => Source.Server;

        /// <summary>
        /// Zwraca stan protokołu HTTP odpowiedzi.
        /// </summary>
        public HttpStatusCode StatusCode => Source.StatusCode;

        /// <summary>
        /// Zwraca opis stanu protokołu HTTP odpowiedzi.
        /// </summary>
        public string StatusDescription => Source.StatusDescription;
    }
}
