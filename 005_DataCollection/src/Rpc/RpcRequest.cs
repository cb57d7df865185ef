using System.Runtime.Serialization;

namespace DataCollection.Rpc
{
    /// <summary>
    /// Request body exchanged with the client. The member names are fixed by DataMember, so
    /// renaming a property does not change the JSON.
    /// </summary>
    [DataContract]
    public sealed class RpcRequest
    {
        /// <summary>
        /// Fields start as empty strings, not null, so a request built but not filled in still
        /// serializes every field.
        /// </summary>
        public RpcRequest()
        {
            contract = "";
            command = "";
            payload = "";
        }
        /// <summary>
        /// Contract category
        /// </summary>
        [DataMember(Name = "contract")]
        public string contract { get; set; }

        /// <summary>
        /// Command defined in client and server
        /// </summary>
        [DataMember(Name = "command")]
        public string command { get; set; }

        /// <summary>
        /// Parameters
        /// </summary>
        [DataMember(Name = "payload")]
        public string payload { get; set; }
    }
}
