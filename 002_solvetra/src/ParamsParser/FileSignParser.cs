namespace solvetra.ParamsParser {
    /// <summary>
    /// Params of the signing workflow: the file to sign; the signed file replaces it.
    /// </summary>
    public class FileSignParser : BaseParser {
        public string filePath = "";
    }
}
