namespace solvetra {
    /// <summary>
    /// Result of a run sent as JSON: type "value" or "err", a status code and the message.
    /// </summary>
    public class GeneralScriptureStatus {
        public string type;
        public int status;
        public string value;
    }
}
