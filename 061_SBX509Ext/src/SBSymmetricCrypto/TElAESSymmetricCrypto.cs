/*
 * AES specialization of TElSymmetricCrypto that only supplies constructors and a metaclass.
 * Constructors without an algorithm argument fix the algorithm ID to 28677, while the others pass
 * the caller's ID or OID to the base. The nested MetaClass is a singleton factory. Code that holds
 * only a TElSymmetricCrypto.MetaClass can create AES instances through @new overloads that forward
 * to the matching constructors.
 */
namespace SBSymmetricCrypto
{
  using System;
  using System.Runtime.InteropServices;
  using SBUtils;
  using SBSymmetricCrypto;
  using SBCryptoProv;
  using SBConstants;

  #pragma warning disable 1591
  #region Classes
  [StructLayout(LayoutKind.Auto)]
  public partial class TElAESSymmetricCrypto : TElSymmetricCrypto
  {
    public TElAESSymmetricCrypto()
      : base(28677, TSBSymmetricCryptoMode.cmDefault, null) {
    }
    
    public TElAESSymmetricCrypto(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
      : base(AlgID, Mode, CryptoProvider) {
    }
    
    public TElAESSymmetricCrypto(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
      : base(AlgOID, Mode, CryptoProvider) {
    }
    
    /// <summary>
    /// The base constructor taking only mode and provider receives no ID. FAlgID is therefore set
    /// afterwards to the same value the parameterless constructor passes.
    /// </summary>
    public TElAESSymmetricCrypto([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
      : base(Mode, CryptoProvider) {
      FAlgID = 28677;
    }
    
    public override TElSymmetricCrypto.MetaClass GetMetaClass() {
      return TElAESSymmetricCrypto.MetaClass.Instance;
    }

    /// <summary>
    /// Declared new to hide the base MetaClass, so TElAESSymmetricCrypto.MetaClass.Instance yields
    /// this type's factory.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    public new class MetaClass : TElSymmetricCrypto.MetaClass
    {
      /// <summary>
      /// Created once during type initialization and shared by Instance and GetMetaClass.
      /// </summary>
      internal static readonly TElAESSymmetricCrypto.MetaClass instance = new TElAESSymmetricCrypto.MetaClass();
      
      protected internal MetaClass() : base() {
      }
      
      public static TElAESSymmetricCrypto.MetaClass Instance
      {
        get
        {
          return instance;
        }
      }

      #region External
      public override System.Type ActualType
      {
        get
        {
          return typeof(TElAESSymmetricCrypto);
        }
      }
      
      public override object @new([DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
      {
        return new TElAESSymmetricCrypto(Mode, CryptoProvider);
      }
      
      public override object @new(byte[] AlgOID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
      {
        return new TElAESSymmetricCrypto(AlgOID, Mode, CryptoProvider);
      }
      
      public override object @new(int AlgID, [DefaultParameterValue(TSBSymmetricCryptoMode.cmDefault)] TSBSymmetricCryptoMode Mode, [DefaultParameterValue(null)] TElCustomCryptoProvider CryptoProvider)
      {
        return new TElAESSymmetricCrypto(AlgID, Mode, CryptoProvider);
      }
      
      public override object @new()
      {
        return new TElAESSymmetricCrypto();
      }
      #endregion
      
    }
  }

  #endregion

}
