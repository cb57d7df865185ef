/*
 * Carries one XMP property for iText's XMPPropertyInfo interface as a namespace, path and value
 * fixed at construction; language and options are always reported as null.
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

        /// <summary>
        /// No argument is checked, so a null passed in is returned as is by the matching getter.
        /// </summary>
        public CustomXmpProperty(string @namespace, string path, string value)
        {
            this.@namespace = @namespace;
            this.path = path;
            this.value = value;
        }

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
