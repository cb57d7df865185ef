/*
 * Unit derives from __Global and adds no members of its own.
 */
namespace SBPIVKey
{
  public class Unit : __Global
  {
  }
}
