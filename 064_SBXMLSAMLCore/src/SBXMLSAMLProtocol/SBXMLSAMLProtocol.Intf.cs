/*
 * Exposes the protocol constants through an empty Unit subclass.
 */
namespace SBXMLSAMLProtocol
{
    public class Unit : __Global
    {
    }
}
