namespace solvetra.BrowserDetect.Browsers {
    /// <summary>
    /// A browser installed on this computer: its name ("chrome", "edge") and program path.
    /// </summary>
    public interface IBrowser {
        string getName();

        string getPath();
    }
}
