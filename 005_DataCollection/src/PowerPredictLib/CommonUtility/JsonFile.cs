using Newtonsoft.Json;
using System.IO;

namespace PowerPredictLib.CommonUtility
{
    public static class JsonFile
    {
        /// <summary>
        /// Writes through a temporary file, so a reader never sees half a file.
        /// </summary>
        public static void Write(string path, object value)
        {
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }
    }
}
