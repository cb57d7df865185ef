using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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

        /// <summary>Starts a request's session output afresh: each dialog writes what it did (certificate chosen, used) in its own part.</summary>
        public void ClearSessionOutput()
        {
            Session = Session ?? new SessionParameters();
            Session.Output = new SessionParametersOutput { AuthorizingData = new SessionParametersOutputAuthorizingData(), QualifiedSignature = new SessionParametersOutputQualifiedSignature(), TrustedProfile = new SessionParametersOutputTrustedProfile() };
        }

        /// <summary>Sets the property at a dotted path (e.g. "XAdES.Signature.Format"), creating the parts on the way; false when the path names no writable property.</summary>
        public bool SetPropertyValueByPath(string path, object value)
        {
            object target = this;
            string[] names = path.Split('.');
            for (int i = 0; i < names.Length - 1; i++)
            {
                PropertyInfo part = target.GetType().GetProperty(names[i]);
                if (part == null)
                    return false;
                object next = part.GetValue(target) ?? Activator.CreateInstance(part.PropertyType);
                part.SetValue(target, next);
                target = next;
            }
            PropertyInfo property = target.GetType().GetProperty(names[names.Length - 1]);
            if (property == null || !property.CanWrite)
                return false;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(target, value == null ? null : type.IsEnum ? (value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value)) : Convert.ChangeType(value, type));
            return true;
        }

        /// <summary>The value at a dotted path, as T; an unknown path or an empty part throws.</summary>
        public T GetPropertyValueByPath<T>(string path)
        {
            object value = this;
            foreach (string name in path.Split('.'))
            {
                PropertyInfo property = value?.GetType().GetProperty(name) ?? throw new ArgumentException($"{path}: no such parameter");
                value = property.GetValue(value);
            }
            return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>The dotted paths of the settings of the given type (of every setting for null); a part that holds its own type (an image's mask) is walked once.</summary>
        public IEnumerable<string> GetPropertiesPath(Type type) => GetPropertiesPath(typeof(Parameters), "", type, new List<Type> { typeof(Parameters) });

        private static IEnumerable<string> GetPropertiesPath(Type owner, string prefix, Type type, List<Type> chain)
        {
            foreach (PropertyInfo property in owner.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Type propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (propertyType.IsClass && !propertyType.IsArray && propertyType != typeof(string) && propertyType.Namespace == owner.Namespace)
                {
                    if (!chain.Contains(propertyType))
                        foreach (string path in GetPropertiesPath(propertyType, prefix + property.Name + ".", type, new List<Type>(chain) { propertyType }))
                            yield return path;
                }
                else if (property.CanWrite && (type == null || propertyType == type))
                    yield return prefix + property.Name;
            }
        }

        public static Parameters Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
                return (Parameters)new XmlSerializer(typeof(Parameters)).Deserialize(reader);
        }
    }
}
