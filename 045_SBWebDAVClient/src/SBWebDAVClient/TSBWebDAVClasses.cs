/*
 * Keeps one shared short value that starts at zero.
 */
using System.ComponentModel.Design;
using SecureBlackbox;

namespace SBWebDAVClient
{
internal static class TSBWebDAVClasses
{
  /// <summary>
  /// Static, so all code reads and writes one copy.
  /// </summary>
  public static short Value;
}
}
