/*
 * Declares callback signatures and two enums shared across units. The progress delegates pass a
 * total and a current count, and a handler can ask the raiser to stop by setting the by-reference
 * Cancel flag. The text delegate hands over one line as raw bytes. TSBLicenseType gives each kind
 * a fixed integer.
 */
using System;

namespace SBUtils
{
    public delegate void TSBProgressEvent(Object Sender, long /* Int64 */ Total, long /* Int64 */ Current, ref System.Boolean Cancel);
    public delegate void TSBTextDataEvent(Object Sender, System.Byte[] TextLine);
    public delegate void TSBProgressFunc(long /* Int64 */ Total, long /* Int64 */ Current, Object Data, ref bool Cancel);
    public enum TSBTraceDestination
    {
        tdDefault,
        tdDebug,
        tdTrace,
        tdStdErr,
        tdStdOut,
        tdFile,
        tdNone
    }
    public enum TSBLicenseType
    {
        ltPKI = 0,
        ltSSLC = 1,
        ltSSLS = 2,
        ltSSHC = 3,
        ltSSHS = 4,
        ltSFTP = 5,
        ltPGP = 6,
        ltMIME = 7,
        ltTrial = 8,
        ltSFTPS = 9,
        ltPDF = 10,
        ltXML = 11,
        ltFTPSC = 12,
        ltHTTPC = 13,
        ltBizTalk = 14,
        ltMSSQL = 15,
        ltWWF = 16,
        ltTransports = 17,
        ltDataSecurity = 18,
        ltBusinessServersOnly = 19,
        ltZIP = 20,
        ltEDI = 21,
        ltOffice = 22,
        ltEmpty = 23,
        ltDummy1 = 24,
        ltDummy2 = 25,
        ltCloud = 26,
        ltXMPP = 27,
        ltFTPSS = 28,
        ltHTTPS = 29,
        ltWebDAVCli = 30,
        ltDC = 31,
        ltMail = 32,
        ltWebDAVSrv = 33,
        ltLDAP = 34,
        ltSAML = 35,
        // names other generations of the PKI units check for the PKI kind
        lkOK = ltPKI,
        sbltPersonal = ltPKI,
        sbSDK = ltPKI
    }
}
