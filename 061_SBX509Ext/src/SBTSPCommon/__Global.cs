/*
 * Timestamp-protocol constants: error codes, two object identifiers, failure-info values and a
 * message string.
 */
namespace SBTSPCommon
{
  using System;
  using System.Runtime.InteropServices;
  using SBUtils;
  using SBASN1;
  using SBHashFunction;
  using SBSymmetricCrypto;
  using SBPKCS8;
  using SBConstants;

  #pragma warning disable 1591
  
  [StructLayout(LayoutKind.Auto)]
  public class __Global
  {
    #pragma warning disable 0414
    
    public const int ERROR_FACILITY_TSP = 81920;
    
    public const int ERROR_TSP_PROTOCOL_ERROR_FLAG = 2048;
    
    /// <summary>
    /// Error codes are the facility plus the protocol-error flag plus a small index. Since 81920 +
    /// 2048 = 83968, SB_TSP_ERROR_ABORTED is 83968 + 1, and the list runs up to 83976.
    /// </summary>
    public const int SB_TSP_ERROR_ABORTED = 83969;
    
    public const int SB_TSP_ERROR_NO_REPLY = 83970;
    
    public const int SB_TSP_ERROR_NO_PARAMETERS = 83971;
    
    public const int SB_TSP_ERROR_NO_CERTIFICATES = 83972;
    
    public const int SB_TSP_ERROR_WRONG_DATA = 83973;
    
    public const int SB_TSP_ERROR_WRONG_IMPRINT = 83974;
    
    public const int SB_TSP_ERROR_WRONG_NONCE = 83975;
    
    public const int SB_TSP_ERROR_UNEXPECTED_CERTIFICATES = 83976;

    #region Object identifiers
    public static readonly SBUtils.TBufferTypeConst SB_TSP_OID_AUTHENTICODE_TIMESTAMP = (SBUtils.TBufferTypeConst)"1.3.6.1.4.1.311.3.2.1";
    
    public static readonly SBUtils.TBufferTypeConst SB_TSP_OID_PKCS7_DATA = (SBUtils.TBufferTypeConst)"1.2.840.113549.1.7.1";
    #endregion
    #region Protected types
    
    /// <summary>
    /// Failure-info values are sparse (0, 2, 5, 14 through 17, 25), and only these are named here.
    /// </summary>
    public const short tfiBadAlg = 0;
    
    public const short tfiBadRequest = 2;
    
    public const short tfiBadDataFormat = 5;
    
    public const short tfiTimeNotAvailable = 14;
    
    public const short tfiUnacceptedPolicy = 15;
    
    public const short tfiUnacceptedExtension = 16;
    
    public const short tfiAddInfoNotAvailable = 17;
    
    public const short tfiSystemFailure = 25;
    #endregion
    #region Internal constants
    internal const string SInvalidObjectType = "Invalid object type";
    #endregion
    #pragma warning restore 0414
  }

}
