using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace solvetra.ParamsParser {
    /// <summary>
    /// Settings every workflow reads from its params file (JSON): the browser to use ("default" takes the
    /// detected one), the browser's start arguments, the portal login and the optional portal address that
    /// replaces the real portals' scheme and host (empty: the real portals).
    /// </summary>
    public class BaseParser {
        public string browser = "default";
        public Dictionary<string, string> browserParams = new Dictionary<string, string>();
        public string login = "";
        public string password = "";
        public string portalUrl = "";

        public static T Parse<T>(string path) where T : BaseParser {
            T parser = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
            if (parser == null) {
                throw new InvalidDataException("Params file is empty: " + path);
            }
            return parser;
        }
    }
}
