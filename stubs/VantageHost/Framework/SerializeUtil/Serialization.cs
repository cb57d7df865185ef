// Stand-in for the host's serialization base (Evritra.VantageService.Utilities.SerializeUtil):
// a payload type derives from Serialization<T> to get FromXml/FromJson and ToXml/ToJson.
// XML goes through XmlSerializer, JSON through Newtonsoft.Json.
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.SerializeUtil
{
	public class Serialization<T>
	{
		public static T FromXml(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}

		public static T FromJson(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public string ToXml()
		{
			return XmlStringSerializer.Serialize(this);
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Indented JSON, as written to the cache files.
		/// </summary>
		public string ToIntentedJson()
		{
			return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
		}
	}

	public static class XmlStringSerializer
	{
		/// <summary>
		/// Serializes by the value's runtime type; null gives null.
		/// </summary>
		public static string Serialize<T>(T value)
		{
			if (value == null)
			{
				return null;
			}
			var sb = new StringBuilder();
			using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = false }))
			{
				new XmlSerializer(value.GetType()).Serialize(writer, value);
			}
			return sb.ToString();
		}
	}
}
