/*
 * Implements a U2F HID client over raw HID reports: it narrows enumerated devices to the
 * authenticator usage, splits a command into one initialization frame and numbered continuation
 * frames, and reassembles the reply for the same channel. U2FHIDSendCmd is the single transport
 * path. U2FHIDInit, U2FHIDMessage, U2FHIDPing, U2FHIDWink, U2FHIDLock and U2FHIDSync each pick a
 * command byte and payload, call it, and then check the shape of the reply. U2FHIDInit sends on
 * the broadcast channel ID, while the other helpers take the channel ID from the caller.
 * Device-reported error frames become exceptions through U2FHIDErrorCodeToMessage, and failed
 * local checks raise EElU2FHIDError.
 */
using SBHID;
using SBUtils;
using SBRandom;
using SBStrUtils;

namespace SBU2FHID
{
	/// <summary>
	/// Holds the protocol constants and the static functions; Unit in the companion file inherits
	/// it.
	/// </summary>
	public class __Global
	{
/// <summary>
/// Library error codes are built as facility + flag + index. For example,
/// SB_U2FHID_ERROR_DEVICE_NOT_OPEN = 155648 + 2048 + 1 = 157697, and
/// SB_U2FHID_ERROR_DEVICE_REPORTED_ERROR = 155648 + 2048 + 20 = 157716.
/// </summary>
public const int
	ERROR_FACILITY_U2FHID = 155648,
	ERROR_U2FHID_ERROR_FLAG = 2048,
	
	SB_U2FHID_ERROR_DEVICE_NOT_OPEN = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 1,
	SB_U2FHID_ERROR_TRANSACTION_ABORTED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 2,
	SB_U2FHID_ERROR_INVALID_INPUT_REPORT_SIZE = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 3,
	SB_U2FHID_ERROR_INVALID_OUTPUT_REPORT_SIZE = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 4,
	SB_U2FHID_ERROR_INVALID_DATA = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 5,
	SB_U2FHID_ERROR_INPUT_DATA_TOO_LARGE = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 6,
	SB_U2FHID_ERROR_OUTPUT_DATA_TOO_LARGE = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 7,
	SB_U2FHID_ERROR_READ_FAILED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 8,
	SB_U2FHID_ERROR_WRITE_FAILED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 9,
	SB_U2FHID_ERROR_INVALID_CHANNEL_ID = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 10,
	SB_U2FHID_ERROR_INVALID_SEQUENCE_NUMBER = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 11,
	SB_U2FHID_ERROR_INVALID_COMMAND_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 12,
	SB_U2FHID_ERROR_ERROR_COMMAND_INVALID_DATA_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 13,
	SB_U2FHID_ERROR_INIT_COMMAND_INVALID_DATA_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 14,
	SB_U2FHID_ERROR_INIT_COMMAND_INVALID_NONCE_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 15,
	SB_U2FHID_ERROR_PING_COMMAND_INVALID_DATA_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 16,
	SB_U2FHID_ERROR_SYNC_COMMAND_INVALID_NONCE_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 17,
	SB_U2FHID_ERROR_WINK_COMMAND_UNEXPECTED_DATA_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 18,
	SB_U2FHID_ERROR_LOCK_COMMAND_UNEXPECTED_DATA_RECEIVED = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 19,
	SB_U2FHID_ERROR_DEVICE_REPORTED_ERROR = ERROR_FACILITY_U2FHID + ERROR_U2FHID_ERROR_FLAG + 20;
	
/// <summary>
/// U2FHIDEnumerateDevices keeps a device only when both its usage page and its usage match the
/// first two of these values.
/// </summary>
public const ushort
	/// <summary>Device value: usage page (vendor-defined)</summary>
	FIDO_USAGE_PAGE = 0xF1D0,
	/// <summary>Device value: usage (U2F HID Authenticator Device)</summary>
	FIDO_USAGE_U2FHID = 0x01,
	/// <summary>Report id: FIDO_USAGE_DATA_IN for Raw IN reports</summary>
	FIDO_USAGE_DATA_IN = 0x20,
	/// <summary>Report id: FIDO_USAGE_DATA_OUT for Raw OUT reports</summary>
	FIDO_USAGE_DATA_OUT = 0x21;
	
/// <summary>
/// The U2FHID_ERROR_* values are the single status byte a device sends in an ERROR frame;
/// U2FHIDErrorCodeToMessage maps them to text, and U2FHID_ERROR_NONE has no case there, so it falls
/// through to the numeric default.
/// </summary>
public const int
	U2FHID_CAPFLAG_WINK = 0x01,
	U2FHID_IF_VERSION = 2,
	U2FHID_TRANS_TIMEOUT = 3000,
	
	U2FHID_ERROR_NONE = 0x00,
	U2FHID_ERROR_INVALID_CMD = 0x01,
	U2FHID_ERROR_INVALID_PAR = 0x02,
	U2FHID_ERROR_INVALID_LEN = 0x03,
	U2FHID_ERROR_INVALID_SEQ = 0x04,
	U2FHID_ERROR_MSG_TIMEOUT = 0x05,
	U2FHID_ERROR_CHANNEL_BUSY = 0x06,
	U2FHID_ERROR_LOCK_REQUIRED = 0x0a,
	U2FHID_ERROR_SYNC_FAIL = 0x0b,
	U2FHID_ERROR_OTHER = 0x7f;
	
		
        /// <summary>
        /// Message texts paired with the codes above; SU2FHIDErrorCode is a prefix that
        /// U2FHIDErrorCodeToMessage completes with the code value for bytes it has no case for.
        /// </summary>
        internal const string
        SU2FHIDDeviceNotOpened = "Device not opened",
        SU2FHIDTransactionAborted = "Transaction aborted",
        SU2FHIDInvalidInputReportSize = "Invalid input report size",
        SU2FHIDInvalidOutputReportSize = "Invalid output report size",
        SU2FHIDInvalidData = "Invalid data",
        SU2FHIDInputDataTooLarge = "Input data too large",
        SU2FHIDOutputDataTooLarge = "Output data too large",
        SU2FHIDReadFailed = "Failed to read data from a device",
        SU2FHIDWriteFailed = "Failed to write data to a device",
        SU2FHIDInvalidChannelId = "Invalid channel Id",
        SU2FHIDInvalidSequenceNumber = "Invalid sequence number",
        SU2FHIDInvalidCommandReceived = "Invalid command received",
        SU2FHIDErrorCommandInvalidDataReceived = "Invalid data received for error command",
        SU2FHIDInitCommandInvalidDataReceived = "Invalid data received for init command",
        SU2FHIDInitCommandInvalidNonceReceived = "Invalid nonce received for init command",
        SU2FHIDPingCommandInvalidDataReceived = "Invalid data received for ping command",
        SU2FHIDSyncCommandInvalidNonceReceived = "Invalid nonce received for sync command",
        SU2FHIDWinkCommandUnexpectedDataReceived = "Unexpected data received for wink command",
        SU2FHIDLockCommandUnexpectedDataReceived = "Unexpected data received for lock command",
        SU2FHIDErrorInvalidCommand = "The command in the request is invalid",
        SU2FHIDErrorInvalidParameters = "The parameter(s) in the request is invalid",
        SU2FHIDErrorInvalidLength = "The length field (BCNT) is invalid for the request",
        SU2FHIDErrorInvalidSequence = "The sequence does not match expected value",
        SU2FHIDErrorMessageTimeout = "The message has timed out",
        SU2FHIDErrorChannelBusy = "The device is busy for the requesting channel",
        SU2FHIDErrorLockRequired = "Command requires channel lock",
        SU2FHIDErrorSyncFailed = "SYNC command failed",
        SU2FHIDErrorOther = "Unspecified U2FHID error",
        SU2FHIDErrorCode = "U2FHID error, code: ";
	/// <summary>
	/// U2FHIDInit sends on this all-ones channel ID, which is written big-endian into bytes 1 to 4
	/// of each frame like any other CID.
	/// </summary>
	internal const uint // uint prevents implicit int64 conversion
		U2FHID_CID_BROADCAST = 0xffffffff;
					
	/// <summary>
	/// Frame layout used by U2FHIDSendCmd, counting the leading report ID byte: byte 0 is the
	/// report ID, bytes 1-4 the CID, and byte 5 the command (top bit set) or the sequence number
	/// (top bit clear). An initialization frame then has a 2-byte big-endian length at bytes 6-7
	/// and payload from byte 8; a continuation frame has payload from byte 6. That leaves 57
	/// payload bytes in the first frame and 59 in each later one, and every command ORs in
	/// U2FHID_TYPE_INIT, for example PING = 0x81 and ERROR = 0xBF.
	/// </summary>
	internal const int 
	//  U2FHID-defined constants
	    U2FHID_RPT_SIZE = 64,
	    U2FHID_TYPE_MASK = 0x80,	// Frame type mask
	    U2FHID_TYPE_INIT = 0x80,	// Initial frame identifier
	    U2FHID_TYPE_CONT = 0x00,	// Continuation frame identifier
	
	    //  U2FHID native commands
	    U2FHID_CMD_PING = U2FHID_TYPE_INIT | 0x01,
	    U2FHID_CMD_MSG = U2FHID_TYPE_INIT | 0x03,
	    U2FHID_CMD_LOCK = U2FHID_TYPE_INIT | 0x04,
	    U2FHID_CMD_INIT = U2FHID_TYPE_INIT | 0x06,
	    U2FHID_CMD_WINK = U2FHID_TYPE_INIT | 0x08,
	    U2FHID_CMD_SYNC = U2FHID_TYPE_INIT | 0x3c,
	    U2FHID_CMD_ERROR = U2FHID_TYPE_INIT | 0x3f,
	    U2FHID_CMD_VENDOR_FIRST = U2FHID_TYPE_INIT | 0x40,
	    U2FHID_CMD_VENDOR_LAST = U2FHID_TYPE_INIT | 0x7f,
	    
	    U2FHID_INIT_NONCE_SIZE = 8;

        /// <summary>
        /// Starts from every HID device found and deletes each one whose usage page or usage
        /// differs, so an empty result means no matching authenticator was seen.
        /// </summary>
        public static TElHIDDeviceInfoList U2FHIDEnumerateDevices()
        {
            var res = SBHID.__Global.HIDEnumerateDevices();

            // Walks backwards so that Delete(i) shifts only entries already visited; a forward
            // loop would skip the element after each deletion.
            for (int i = res.Count - 1; i >= 0; i--)
            {
                TElHIDDeviceInfo info = (res[i] as TElHIDDeviceInfo);
				if ((info.UsagePage != FIDO_USAGE_PAGE) || (info.Usage != FIDO_USAGE_U2FHID))
				{
					res.Delete(i);
				}
            }
            return res;

        }

        /// <summary>
        /// Sends a fresh 8-byte random nonce on the broadcast channel and parses the reply. Bytes
        /// 0-7 echo the nonce, bytes 8-11 form the big-endian value returned, byte 12 is the
        /// interface version, bytes 13-15 are major, minor and build, and byte 16 holds the
        /// capability flags. The ref outputs are written only after both checks pass, so on an
        /// exception they keep their incoming values.
        /// </summary>
        public static uint U2FHIDInit(TElHIDDevice Device, ref byte VersionInterface, ref byte VersionMajor, ref byte VersionMinor, ref byte VersionBuild, ref byte CapFlags)
	{
		byte[] Request = null;
		uint Result;

		//  Prepare the nonce
		SBUtils.__Global.SetLength(ref Request, U2FHID_INIT_NONCE_SIZE);


		// Generate the nonce
		SBRandom.__Global.SBRndGenerate(ref Request, (Request != null) ? Request.Length : 0);

		//  Send the command
		byte[] Response = U2FHIDSendCmd(Device, U2FHID_CID_BROADCAST, U2FHID_CMD_INIT, Request, 0, (Request != null) ? Request.Length : 0);
		
		//  Check response
		if ((Response != null ? Response.Length : 0) < (8 + 1 + 8))
			throw new EElU2FHIDError(SB_U2FHID_ERROR_INIT_COMMAND_INVALID_DATA_RECEIVED, SU2FHIDInitCommandInvalidDataReceived);
		// The length test just above guarantees 17 bytes, enough for the last index read,
		// Response[16]; a reply whose first 8 bytes differ from the nonce sent is rejected as not
		// answering this request.
		if (!SBUtils.__Global.CompareMem(Request, 0, Response, 0, 8))
			throw new EElU2FHIDError(SB_U2FHID_ERROR_INIT_COMMAND_INVALID_NONCE_RECEIVED, SU2FHIDInitCommandInvalidNonceReceived);

		//  Retrieve the parameters
		Result = SBUtils.__Global.GetDWordBEFromByteArray(Response, 8);
		// Offsets run 8 past the nonce: 8 + 4 = 12 for the interface version up to 8 + 8 = 16 for
		// the capability flags.
		VersionInterface = Response[8 + 4];
		VersionMajor = Response[8 + 5];
		VersionMinor = Response[8 + 6];
		VersionBuild = Response[8 + 7];
		CapFlags = Response[8 + 8];

		//  Done
		return Result;
	}

        /// <summary>
        /// Sends Count bytes of Data from StartIndex as command Cmd on channel CID, then reads
        /// frames until the whole reply for that channel has arrived, and returns the reply
        /// payload. Device must be non-null, with input and output reports of at least 65 bytes,
        /// that is, 64 frame bytes plus the report ID byte.
        /// </summary>
        public static byte[] U2FHIDSendCmd(TElHIDDevice Device, uint CID, byte Cmd, byte[] Data, int StartIndex, int Count)
        {
            byte[] Request = null, Response = null;
            int DataLength, DataSent, SeqSent;

            SBUtils.__Global.SetLength(ref Response, 0);

            //  Sanity check
            if (Device == null)
                throw new EElU2FHIDError(SB_U2FHID_ERROR_DEVICE_NOT_OPEN, SU2FHIDDeviceNotOpened);

            if (Device.Info.InputReportByteLength < (U2FHID_RPT_SIZE + 1))
                throw new EElU2FHIDError(SB_U2FHID_ERROR_INVALID_INPUT_REPORT_SIZE, SU2FHIDInvalidInputReportSize);
            if (Device.Info.OutputReportByteLength < (U2FHID_RPT_SIZE + 1))
                throw new EElU2FHIDError(SB_U2FHID_ERROR_INVALID_OUTPUT_REPORT_SIZE, SU2FHIDInvalidOutputReportSize);

            // Rejects a range that runs past the end of Data; a null Data counts as length 0, so
            // with StartIndex 0 only Count 0 passes.
            if (Count > ((Data != null) ? Data.Length : 0) - StartIndex)
                throw new EElU2FHIDError(SB_U2FHID_ERROR_INVALID_DATA, SU2FHIDInvalidData);
            // Upper bound on the outgoing payload; the same limit is applied to the reply length
            // further down.
            if (Count > 7609)
                throw new EElU2FHIDError(SB_U2FHID_ERROR_INPUT_DATA_TOO_LARGE, SU2FHIDInputDataTooLarge);

            // One buffer is reused for every outgoing frame, which is why each branch zeroes the
            // bytes after its payload; without that, a short last frame would still carry bytes
            // left over from the frame before it.
            SBUtils.__Global.SetLength(ref Request, (int)Device.Info.InputReportByteLength);
            //  Compose the first request message
            DataSent = 0;
            SeqSent = 0;
            // A do-while loop, so at least one frame goes out: Count 0 still sends an
            // initialization frame with length 0. For Count 100, the first frame carries 57 bytes,
            // then one continuation frame with sequence 0 carries the remaining 43, and DataSent
            // reaches 100.
            do
            {
                Request[0] = 0x00;   // Report ID
                SBUtils.__Global.GetByteArrayFromDWordBE(CID, Request, 1);
                // DataSent is 0 only before the first frame, so the initialization layout is
                // chosen exactly once per call.
                if (DataSent == 0)
                {
                    //  Compose initialization frame
                    Request[5] = Cmd;

                    // The length field carries the whole Count, not this frame's share, so the
                    // device knows how many continuation bytes to expect.
                    SBUtils.__Global.GetByteArrayFromWordBE((ushort)Count, Request, 5 + 1);
                    DataLength = (int)((Count - DataSent < U2FHID_RPT_SIZE - 5 - 2) ? Count - DataSent : U2FHID_RPT_SIZE - 5 - 2);

                    //  Payload
                    SBUtils.__Global.SBMove(Data, StartIndex + DataSent, Request, 5 + 1 + 2, DataLength);
                    if (5 + 1 + 2 + DataLength < Request.Length)
                    {
                        //  Zero the rest
                        byte[] memBlock = Request;
                        int startIdx = 5 + 1 + 2 + DataLength;
                        int rIdx = ((Request != null) ? Request.Length : 0) - (5 + 1 + 2) - DataLength;
                        SBUtils.__Global.ZeroMemory(memBlock, startIdx, rIdx);
                    }
                }
                else
                {
                    //  Compose data frame
                    Request[5] = (byte)SeqSent;
                    // Sequence numbers start at 0 for the first continuation frame and rise by one
                    // per frame.
                    ++SeqSent;

                    DataLength = (int)((Count - DataSent < U2FHID_RPT_SIZE - 5) ? Count - DataSent : U2FHID_RPT_SIZE - 5);

                    //  Payload
                    SBUtils.__Global.SBMove(Data, StartIndex + DataSent, Request, 5 + 1, DataLength);

                    if (5 + 1 + DataLength < Request.Length)
                    {
                        //  Zero the rest
                        byte[] memBlock = Request;
                        int startIdx = 5 + 1 + DataLength;
                        int rIdx = Request.Length - (5 + 1) - DataLength;
                        SBUtils.__Global.ZeroMemory(memBlock, startIdx, rIdx);
                    }
                }
                DataSent += DataLength;




                // Send the report
                DataLength = Device.Write(Request, 0, Request.Length);

                // A short write aborts the whole command, and the number of bytes actually written
                // is appended to the message.
                if (DataLength != Request.Length)
                    throw new EElU2FHIDError(SB_U2FHID_ERROR_WRITE_FAILED, SU2FHIDWriteFailed + " " + SBStrUtils.__Global.IntToStr(DataLength));
            }
            while (Count > DataSent);

            //  Response composition must start after receiving an initialization frame. 
            //  If intervening continuation frames with a different CID are encountered 
            //  they must be ignored
            SBUtils.__Global.SetLength(ref Request, (int)Device.Info.OutputReportByteLength);
            // Frames for other channels are dropped here; the first frame on CID is taken as the
            // initialization frame of the reply, and a short read throws.
            while (true)
            {
                DataLength = Device.Read(Request, 0, Request.Length);

                if (DataLength != Request.Length)
                    throw new EElU2FHIDError(SB_U2FHID_ERROR_READ_FAILED, SU2FHIDReadFailed);

                if (SBUtils.__Global.GetDWordBEFromByteArray(Request, 1) == CID)
                    break;
            }

            //  Check response
            if (Request[5] != Cmd)
            {
                // A command byte different from the one sent means no normal reply. An ERROR frame
                // must declare exactly one payload byte, found at offset 8, which becomes the
                // supplementary code and selects the message. SYNC means the transaction was
                // aborted, and anything else is rejected as unexpected.
                if (Request[5] == U2FHID_CMD_ERROR)
                {
                    DataLength = SBUtils.__Global.GetWordBEFromByteArray(Request, 5 + 1);
                    if (DataLength != 1)
                        throw new EElU2FHIDError(SB_U2FHID_ERROR_ERROR_COMMAND_INVALID_DATA_RECEIVED, SU2FHIDErrorCommandInvalidDataReceived);

                    throw new EElU2FHIDProtocolError(SB_U2FHID_ERROR_DEVICE_REPORTED_ERROR, Request[8], U2FHIDErrorCodeToMessage(Request[8]));
                }
                if (Request[5] == U2FHID_CMD_SYNC)
                    throw new EElU2FHIDTransactionAbortedError(SB_U2FHID_ERROR_TRANSACTION_ABORTED, SU2FHIDTransactionAborted);
                throw new EElU2FHIDError(SB_U2FHID_ERROR_INVALID_COMMAND_RECEIVED, SU2FHIDInvalidCommandReceived);
            }


            //  Get expected response length
            DataLength = SBUtils.__Global.GetWordBEFromByteArray(Request, 5 + 1);
            // Checked before allocating, so an oversized length field never leads to a larger
            // buffer than this cap allows.
            if (DataLength > 7609)
                throw new EElU2FHIDError(SB_U2FHID_ERROR_OUTPUT_DATA_TOO_LARGE, SU2FHIDOutputDataTooLarge);

            //  Allocate the response
            SBUtils.__Global.SetLength(ref Response, DataLength);

            //  Retrieve the first chunk
            DataLength = (int)((((Response != null) ? Response.Length : 0) < (U2FHID_RPT_SIZE + 1 - (5 + 1 + 2))) ? ((Response != null) ? Response.Length : 0) : (U2FHID_RPT_SIZE + 1 - (5 + 1 + 2)));
            // The first chunk is the smaller of the reply length and 64 + 1 - 8 = 57 bytes, copied
            // from offset 8, just after the length field.
            SBUtils.__Global.SBMove(Request, 5 + 1 + 2, Response, 0, DataLength);

            //  Go over all the remaining packets in the response
            DataSent = DataLength;
            // Continuation frames of the reply must arrive in order with sequence numbers 0, 1, 2
            // and so on; a gap or a repeat throws. For a 100-byte reply, 57 bytes come from the
            // initialization frame and 43 from sequence 0.
            SeqSent = 0;
            while (((Response != null) ? Response.Length : 0) > DataSent)
            {
                DataLength = Device.Read(Request, 0, Request.Length);

                if (DataLength != ((Request != null) ? Request.Length : 0))
                    throw new EElU2FHIDError(SB_U2FHID_ERROR_READ_FAILED, SU2FHIDReadFailed);

                // Frames for other channels are skipped without advancing the expected sequence
                // number.
                if (SBUtils.__Global.GetDWordBEFromByteArray(Request, 1) != CID)
                    continue;

                if (Request[5] != SeqSent)
                    throw new EElU2FHIDError(SB_U2FHID_ERROR_INVALID_SEQUENCE_NUMBER, SU2FHIDInvalidSequenceNumber);

                ++SeqSent;

                //  Retrieve payload
                DataLength = (int)((((Response != null) ? Response.Length : 0) - DataSent < (U2FHID_RPT_SIZE - 5)) ? ((Response != null) ? Response.Length : 0) - DataSent : (U2FHID_RPT_SIZE - 5));
                // Each continuation frame adds at most 59 bytes, taken from offset 6; DataSent
                // counts the bytes of Response already filled and ends the loop once it reaches
                // the reply length.
                SBUtils.__Global.SBMove(Request, 5 + 1, Response, DataSent, DataLength);
                DataSent += DataLength;

            }

            //  Done
            return Response;
        }

        /// <summary>
        /// Wraps an arbitrary payload in a MSG command and returns the reply payload without
        /// inspecting it.
        /// </summary>
        public static byte[] U2FHIDMessage(TElHIDDevice Device, uint CID, byte[] Data, int StartIndex, int Count)
        {

            byte[] temp = U2FHIDSendCmd(Device, CID, U2FHID_CMD_MSG, Data, StartIndex, Count);
            return temp;
        }

        /// <summary>
        /// Sends Data as a PING and requires the reply to match it byte for byte; a null Data is
        /// sent as zero bytes.
        /// </summary>
        public static void U2FHIDPing(TElHIDDevice Device, uint CID, byte[] Data)
        {
            byte[] temp = U2FHIDSendCmd(Device, CID, U2FHID_CMD_PING, Data, 0,
                ((Data != null) ? Data.Length : 0));
            if (!SBUtils.__Global.CompareMem(Data, temp))
                throw new EElU2FHIDError(SB_U2FHID_ERROR_PING_COMMAND_INVALID_DATA_RECEIVED, SU2FHIDPingCommandInvalidDataReceived);
        }

	/// <summary>
	/// Sends a WINK with an empty payload; a reply carrying any bytes raises an error.
	/// </summary>
	public static void U2FHIDWink(TElHIDDevice Device, uint CID)
		{
			byte[] temp = U2FHIDSendCmd(Device, CID, U2FHID_CMD_WINK, SBUtils.__Global.EmptyArray(), 0, 0);
			if (temp !=null && temp.Length != 0)
				throw new EElU2FHIDError(SB_U2FHID_ERROR_WINK_COMMAND_UNEXPECTED_DATA_RECEIVED, SU2FHIDWinkCommandUnexpectedDataReceived);
		}

		/// <summary>
		/// LockTime is divided by 1000 with truncation and sent as a one-byte payload, so 5000
		/// gives 5 and 999 gives 0; any bytes in the reply raise an error.
		/// </summary>
		public static void U2FHIDLock(TElHIDDevice Device, uint CID, int LockTime)
		{
			byte[] temp, Request;
			
			Request = SBUtils.__Global.GetByteArrayFromByte((byte)(LockTime/1000));
			temp = U2FHIDSendCmd(Device, CID, U2FHID_CMD_LOCK, Request, 0, ((Request != null) ? Request.Length : 0));

		if (temp != null && temp.Length != 0)
				throw new EElU2FHIDError(SB_U2FHID_ERROR_LOCK_COMMAND_UNEXPECTED_DATA_RECEIVED, SU2FHIDLockCommandUnexpectedDataReceived);
		}
		
		/// <summary>
		/// Sends a one-byte random nonce as SYNC and requires the reply payload to equal it
		/// exactly.
		/// </summary>
		public static void U2FHIDSync(TElHIDDevice Device, uint CID)
		{
			byte[] Nonce = null, temp;

			//  Prepare data
			SBUtils.__Global.SetLength(ref Nonce, 1);

			//  Generate the nonce
			SBRandom.__Global.SBRndGenerate(ref Nonce, (Nonce != null) ? Nonce.Length : 0);

			//  Send the command
			temp = U2FHIDSendCmd(Device, CID, U2FHID_CMD_SYNC, Nonce, 0, (Nonce != null) ? Nonce.Length : 0);
			if (!SBUtils.__Global.CompareMem(Nonce, temp))
				throw new EElU2FHIDError(SB_U2FHID_ERROR_SYNC_COMMAND_INVALID_NONCE_RECEIVED, SU2FHIDSyncCommandInvalidNonceReceived);
		}
		
		
		/// <summary>
		/// Maps a device status byte to text; values without a case, U2FHID_ERROR_NONE among them,
		/// yield the SU2FHIDErrorCode prefix followed by IntToStr of the value.
		/// </summary>
		internal static string U2FHIDErrorCodeToMessage(byte Code)
		{
			string Result;
			switch (Code)
			{
				case U2FHID_ERROR_INVALID_CMD: Result = SU2FHIDErrorInvalidCommand; break;
				case U2FHID_ERROR_INVALID_PAR: Result = SU2FHIDErrorInvalidParameters; break;
				case U2FHID_ERROR_INVALID_LEN: Result = SU2FHIDErrorInvalidLength; break;
				case U2FHID_ERROR_INVALID_SEQ: Result = SU2FHIDErrorInvalidSequence; break;
				case U2FHID_ERROR_MSG_TIMEOUT: Result = SU2FHIDErrorMessageTimeout; break;
				case U2FHID_ERROR_CHANNEL_BUSY: Result = SU2FHIDErrorChannelBusy; break;
				case U2FHID_ERROR_LOCK_REQUIRED: Result = SU2FHIDErrorLockRequired; break;
				case U2FHID_ERROR_SYNC_FAIL: Result = SU2FHIDErrorSyncFailed; break;
				case U2FHID_ERROR_OTHER: Result = SU2FHIDErrorOther; break;
				default: Result = SU2FHIDErrorCode + SBStrUtils.__Global.IntToStr(Code); break;
			}
			return Result;
		}
		
	}
}
