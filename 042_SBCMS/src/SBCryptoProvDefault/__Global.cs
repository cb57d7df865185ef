/*
 * Forwards default-provider reads and provider-type changes to the manager returned by
 * DefaultCryptoProviderManager().
 */
namespace SBCryptoProvDefault
{
public static class __Global
{
public static SBCryptoProv.TElCustomCryptoProvider DefaultCryptoProvider()
{
return SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
}
/// <summary>
/// Each call fetches the manager anew, then delegates to it.
/// </summary>
public static void SetDefaultCryptoProviderType(SBCryptoProv.TElCustomCryptoProvider.MetaClass Value)
{
SBCryptoProvManager.__Global.DefaultCryptoProviderManager().SetDefaultCryptoProviderType(Value);
}
}
}
