namespace solvetra.WebActivity {
    /// <summary>
    /// One choice of the radio dialog: its id (returned) and its name (shown).
    /// </summary>
    public class RadioItem {
        public string id;
        public string name;
    }
}
