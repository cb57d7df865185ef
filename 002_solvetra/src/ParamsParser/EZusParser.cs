namespace solvetra.ParamsParser {
    /// <summary>
    /// Params of the social-insurance workflows: the document file to import and a folder of attachments.
    /// </summary>
    public class EZusParser : BaseParser {
        public string filePath = "";
        public string attachmentsPath = "";
    }
}
