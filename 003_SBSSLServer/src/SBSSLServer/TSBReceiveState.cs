/*
 * States a receiver moves through: awaiting a record header, record, or byte.
 */
namespace SBSSLServer
{
	// * Receive states
	public enum TSBReceiveState {
		rsRecordHeaderWanted = 0,
		rsRecordWanted = 1,
		rsOneByteWanted = 2
	}
}
