namespace Evritra.VantageService.ContractHandler.DeviceFilter.Upe.Model
{
    /// <summary>
    /// What a device registration hands the UPE agent: the tags that config filters can read.
    /// </summary>
    public class UpeEssential
    {
        public string[] Tags { get; set; }
    }
}
