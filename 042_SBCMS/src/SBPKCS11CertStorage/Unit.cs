/*
 * Declares an empty Unit class that only inherits from __Global.
 */
namespace SBPKCS11CertStorage {
public class Unit : __Global
{
    public Unit()
    {
    }
}
}
