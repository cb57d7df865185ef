namespace solvetra.ParamsParser {
    /// <summary>
    /// Params of the letter workflow: the addressee (name to search and its box uri), the attachments folder
    /// and the letter's kind, title and text.
    /// </summary>
    public class GeneralScriptureParser : BaseParser {
        public string departmentName = "";
        public string departmentUri = "";
        public string attachmentsPath = "";
        public string signatureKind = "";
        public string signatureKindOther = "";
        public string sgnatureTitle = "";
        public string sgnatureDescription = "";
    }
}
