namespace solvetra.BrowserDetect.Browsers {
    public class InstalledBrowser : IBrowser {
        private readonly string name;
        private readonly string path;

        public InstalledBrowser(string name, string path) {
            this.name = name;
            this.path = path;
        }

        public string getName() {
            return name;
        }

        public string getPath() {
            return path;
        }
    }
}
