/*
 * Holds a URL, serialized under the data-contract member name "random".
 */
using System.Runtime.Serialization;

namespace PELSANIA.RALSAVEL.RD.SIG.API.TrustedProfile.Response
{
    [DataContract]
    internal class FileAddress
    {
        [DataMember(Name = "random")]
        public string Url { get; set; }
    }
}
