namespace Evritra.Vantage.ServiceSetup.Service
{
    /// <summary>
    /// Texts of the setup steps by key. The localized tables are not in the tree, so each key
    /// stands as its own text.
    /// </summary>
    public static class StringLoader
    {
        public static string GetString(string key)
        {
            return key;
        }
    }
}
