/*
 * Declares an empty public class deriving from __Global, with a parameterless constructor only.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBCustomCertStorage
{
  [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
  public class Unit:__Global
  {

    public Unit()
    {
    }
  }
}
