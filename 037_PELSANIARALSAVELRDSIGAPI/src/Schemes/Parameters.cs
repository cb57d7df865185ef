using System.IO;
using System.Xml.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Schemes
{
    /// <summary>
    /// Root of the signing parameters scheme: one part for each kind of signature and the session; read from and written to its XML form (the presets in Defaults are such XML).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "https://svn.vendor.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "https://svn.vendor.example/svn/RALSAVEL/Tools/e-Podpis/PELSANIA.RALSAVEL.RD.SIG.API/Schemes", IsNullable = false)]
    public class Parameters
    {
        public XAdESParameters XAdES { get; set; } = new XAdESParameters();

        public PAdESParameters PAdES { get; set; } = new PAdESParameters();

        public CAdESParameters CAdES { get; set; } = new CAdESParameters();

        public SessionParameters Session { get; set; } = new SessionParameters();

        public string Serialize()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(Parameters)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public static Parameters Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
                return (Parameters)new XmlSerializer(typeof(Parameters)).Deserialize(reader);
        }
    }
}
