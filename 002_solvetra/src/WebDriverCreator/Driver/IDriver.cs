/*
 * Four string getters: local path, download path, file name and extractor.
 */
namespace solvetra.WebDriverCreator.Driver
{
    public interface IDriver
    {
        string getLocalPath();

        string getDownloadPath();

        string getFileName();

        string getSourceExtractor();
    }
}
