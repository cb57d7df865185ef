/*
 * Declares an empty public class deriving from __Global that has only a parameterless constructor.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;
using SBCryptoProv;

namespace SBCryptoProvBuiltInSym
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class Unit:__Global
  {
    public Unit()
    {
    }
  }
}
