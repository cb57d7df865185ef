namespace Canlender.Model
{
    /// <summary>
    /// The payload of a token-folder request to the elevated peer.
    /// </summary>
    public class CalenderInfoModel
    {
        public string path;
    }
}
