/*
 * Declares a parameterless void delegate type for a connection callback.
 */
namespace DataCollection.Rpc
{
    public delegate void OnRpcConnectedDelegate();
}
