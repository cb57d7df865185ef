namespace SBSymmetricCrypto
{
  using SBCryptoProv;

  /// <summary>
  /// The constructor of TElAESSymmetricCrypto that the PDF security handlers call: the provider
  /// given wins, else the manager's provider for the algorithm.
  /// </summary>
  public partial class TElAESSymmetricCrypto
  {
    public TElAESSymmetricCrypto(int AlgID, TSBSymmetricCryptoMode Mode, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider CryptoProvider)
      : this(AlgID, Mode, (CryptoProvider == null && Manager != null) ? Manager.GetSuitableProvider(AlgID, 0) : CryptoProvider) {
    }
  }
}
