/*
 * Shared PKI constants: validation option flags, status codes and failure-info values.
 */
namespace SBPKICommon
{
  using System.Runtime.InteropServices;
  using SBUtils;
  using SBConstants;

  #pragma warning disable 1591
  [StructLayout(LayoutKind.Auto)]
  public class __Global
  {
    #pragma warning disable 0414
    
    /// <summary>
    /// Validation options are successive left shifts from 1, giving 1, 2, 4 up to 64, so they
    /// combine into one mask with bitwise OR.
    /// </summary>
    public const short cvoRecursiveValidation = 1;
    
    public const short cvoValidateChains = cvoRecursiveValidation << 1;
    
    public const short cvoValidateTimes = cvoValidateChains << 1;
    
    public const short cvoCheckRevocationStatus = cvoValidateTimes << 1;
    
    public const short cvoRequireTimestamps = cvoCheckRevocationStatus << 1;
    
    public const short cvoIgnoreLocalTimestamps = cvoRequireTimestamps << 1;
    
    public const short cvoValidateTrusts = cvoIgnoreLocalTimestamps << 1;
    #region Protected types
    
    /// <summary>
    /// Status values run from 0 to 6 and failure-info values from 0 to 9. As plain ordinals that
    /// include 0, they are compared for equality, not combined as bits.
    /// </summary>
    public const short psGranted = 0;
    
    public const short psGrantedWithMods = 1;
    
    public const short psRejection = 2;
    
    public const short psWaiting = 3;
    
    public const short psRevocationWarning = 4;
    
    public const short psRevocationNotification = 5;
    
    public const short psKeyUpdateWarning = 6;
    
    public const short pfiBadAlg = 0;
    
    public const short pfiBadMessageCheck = 1;
    
    public const short pfiBadRequest = 2;
    
    public const short pfiBadTime = 3;
    
    public const short pfiBadCertId = 4;
    
    public const short pfiBadDataFormat = 5;
    
    public const short pfiWrongAuthority = 6;
    
    public const short pfiIncorrectData = 7;
    
    public const short pfiMissingTimeStamp = 8;
    
    public const short pfiBadPOP = 9;
    #endregion
  }

}
