namespace solvetra.classes.Models {
    /// <summary>
    /// A portal session as the session probes read it.
    /// </summary>
    public class SessionModel {
        public string AccessToken { get; set; }
        public bool IsLogged { get; set; }
    }
}
