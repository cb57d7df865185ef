using Newtonsoft.Json;

namespace DataCollection.Rpc
{
    /// <summary>
    /// A message pushed to the core: serialized it reads as a request (contract, command, payload).
    /// </summary>
    public class DataMessage<TContract, TCommand, TPayload>
    {
        public DataMessage(TContract contract, TCommand command, TPayload payload)
        {
            Contract = contract;
            Command = command;
            Payload = payload;
        }

        [JsonProperty("contract")]
        public TContract Contract { get; set; }
        [JsonProperty("command")]
        public TCommand Command { get; set; }
        [JsonProperty("payload")]
        public TPayload Payload { get; set; }
    }

    /// <summary>
    /// A reply value wrapped as {"payload": value}.
    /// </summary>
    public class PayloadCargo<T>
    {
        public PayloadCargo(T payload)
        {
            Payload = payload;
        }

        [JsonProperty("payload")]
        public T Payload { get; set; }
    }

    /// <summary>
    /// A state change wrapped as {"newState": value}, the shape the core's change handlers read.
    /// </summary>
    public class StateCargo<T>
    {
        public StateCargo(T newState)
        {
            NewState = newState;
        }

        [JsonProperty("newState")]
        public T NewState { get; set; }
    }
}
