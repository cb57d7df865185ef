using System.IO;
using System.Reflection;

namespace solvetra.classes.Helpers {
    public static class EmbeddedResourceReader {
        /// <summary>
        /// Text of a resource built into the program, by its full name.
        /// </summary>
        public static string ReadEmbeddedResource(string name) {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            using (StreamReader reader = new StreamReader(stream)) {
                return reader.ReadToEnd();
            }
        }
    }
}
