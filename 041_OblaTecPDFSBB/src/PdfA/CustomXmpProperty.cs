/*
 * Fixed XMP property that holds a namespace, path and value set once in the constructor and
 * returns them through the iText XMPPropertyInfo getters.
 */
using iText.Kernel.XMP.Options;
using iText.Kernel.XMP.Properties;

namespace OblaTec.PDF.SBB.PdfA
{
    public class CustomXmpProperty : XMPPropertyInfo
    {
        private readonly string @namespace;
        private readonly string path;
        private readonly string value;

        public CustomXmpProperty(string @namespace, string path, string value)
        {
            this.@namespace = @namespace;
            this.path = path;
            this.value = value;
        }

        /// <summary>
        /// The property carries no language qualifier and no property options, so callers get null
        /// from both getters and must handle it.
        /// </summary>
        public string GetLanguage()
        {
            return null;
        }

        public string GetNamespace()
        {
            return @namespace;
        }

        public PropertyOptions GetOptions()
        {
            return null;
        }

        public string GetPath()
        {
            return path;
        }

        public string GetValue()
        {
            return value;
        }
    }
}
