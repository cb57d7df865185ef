/*
 * Holds the switches that decide which algorithm categories and operations the PIV provider
 * offers, sets their defaults and copies them between options objects. IsAlgorithmSupported and
 * IsOperationSupported read these fields directly.
 */
using System;
using SBCryptoProv;
using SBCryptoProvCard;

namespace SBCryptoProvCardPIV
{
  public class TElPIVCardCryptoProviderOptions : TElSmartCardCryptoProviderOptions
  {
    protected internal bool FIgnoreReportedSupportedAlgorithms;
    protected internal bool FUseForPublicKeyOperations;
    protected internal bool FUseForSymmetricKeyOperations;
    protected internal bool FUseForHashingOperations;
    protected internal bool FUseForNonPrivateOperations;
    protected internal IntPtr FCardHandle;
    
    /// <summary>
    /// Defaults after base.Init: public key and symmetric use on, hashing and operations without
    /// the private key off, and reported algorithms not ignored.
    /// </summary>
    protected internal override void Init()
    {
      base.Init();
      FIgnoreReportedSupportedAlgorithms = false;
      FUseForPublicKeyOperations = true;
      FUseForSymmetricKeyOperations = true;
      FUseForHashingOperations = false;
      FUseForNonPrivateOperations = false;
    }
    
    /// <summary>
    /// Base settings are copied from any options object, but the five PIV flags only when the
    /// source is also a PIV options object; FCardHandle is not copied.
    /// </summary>
    public override void Assign(TElCustomCryptoProviderOptions Options)
    {
      base.Assign(Options);
      if (Options is TElPIVCardCryptoProviderOptions) {
      	FUseForPublicKeyOperations = ((TElPIVCardCryptoProviderOptions) Options).FUseForPublicKeyOperations;
      	FUseForSymmetricKeyOperations = ((TElPIVCardCryptoProviderOptions) Options).FUseForSymmetricKeyOperations;
      	FUseForHashingOperations = ((TElPIVCardCryptoProviderOptions) Options).FUseForHashingOperations;
      	FUseForNonPrivateOperations = ((TElPIVCardCryptoProviderOptions) Options).FUseForNonPrivateOperations;
      	FIgnoreReportedSupportedAlgorithms = ((TElPIVCardCryptoProviderOptions) Options).FIgnoreReportedSupportedAlgorithms;
      }
    }
    
    
    public bool UseForPublicKeyOperations {
      get { return FUseForPublicKeyOperations; }
      set { FUseForPublicKeyOperations = value; }
    }
    
    
    public bool UseForSymmetricKeyOperations {
      get { return FUseForSymmetricKeyOperations; }
      set { FUseForSymmetricKeyOperations = value; }
    }
    
    
    public bool UseForHashingOperations {
      get { return FUseForHashingOperations; }
      set { FUseForHashingOperations = value; }
    }
    
    
    public bool UseForNonPrivateOperations {
      get { return FUseForNonPrivateOperations; }
      set { FUseForNonPrivateOperations = value; }
    }
  }
}
