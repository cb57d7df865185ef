/*
 * Wraps System.IO.Stream calls so that a short write, or a read that hits the end, becomes an
 * exception. The file also declares serializable records that only hold data. A table keeps its
 * page records in Pages, and the table's last two fields are skipped by serialization.
 */
using Base = SBChSConvBase.Unit;
using SBUtils;
using System.Runtime.InteropServices;
using System;

namespace SBChSConvBase
{

/// <summary>
/// Empty class with no members; the Base alias at the top of the file names it.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class Unit
{
}

} // namespace SBChSConvBase

namespace SBChSConvBase
{
using System;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class TElNativeStreamHelper
{
  protected static Int64 GetSize(System.IO.Stream Stream)
  {
    return Stream.Length;
  }

  protected static void SetSize(System.IO.Stream Stream, Int64 NewSize)
  {
    Stream.SetLength(NewSize);
  }

  /// <summary>
  /// Returns how far the position moved during Write rather than assuming Count, so a stream that
  /// advances less shows up as a smaller result.
  /// </summary>
  public static int WriteEx(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
  {
    long PrevPos = Stream.Position;
    Stream.Write(Buffer, Offset, Count);
    return (int)(Stream.Position - PrevPos);
  }

  public static void WriteBuffer(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
  {
    // A zero or negative Count writes nothing and never throws.
    if (Count > 0)
      if (WriteEx(Stream, Buffer, Offset, Count) != Count)
        throw new Exception("Stream write error");
  }

  /// <summary>
  /// Keeps reading until Count bytes arrive, and treats the stream ending before that as an
  /// error.
  /// </summary>
  public static void ReadBuffer(System.IO.Stream Stream, byte[] Buffer, int Offset, int Count)
  {
    while (Count > 0)
    {
      int Read = Stream.Read(Buffer, Offset, Count);
      if (Read <= 0)
        throw new Exception("Stream read error");
      Offset += Read;
      Count -= Read;
    }
  }

  /// <summary>
  /// Fills Buffer from index 0.
  /// </summary>
  public static void ReadBuffer(System.IO.Stream Stream, byte[] Buffer, int Count)
  {
    ReadBuffer(Stream, Buffer, 0, Count);
  }


}

} // namespace SBChSConvBase

namespace SBChSConvBase
{
using System.Collections;
using System;

[Serializable]
public struct TPlConversionPage
{
  public UInt16[] Chars;
  public byte[] HiBytes;
  public BitArray Prefixes;
  public byte CharsLoIndex;
  public byte CharsHiIndex;
  public byte PriorPageIndex;
  public byte PriorPageChar;

  public  TPlConversionPage(UInt16[] aChars, byte[] aHiBytes, BitArray aPrefixes, byte aCharsLoIndex, byte aCharsHiIndex, byte aPriorPageIndex, byte aPriorPageChar)
  {
    this.Chars = aChars;
    this.HiBytes = aHiBytes;
    this.Prefixes = aPrefixes;
    this.CharsLoIndex = aCharsLoIndex;
    this.CharsHiIndex = aCharsHiIndex;
    this.PriorPageIndex = aPriorPageIndex;
    this.PriorPageChar = aPriorPageChar;
  }

}

} // namespace SBChSConvBase

namespace SBChSConvBase
{
using System.Runtime.InteropServices;
using System;

/// <summary>
/// Sequential layout with Pack=1 keeps the two bytes adjacent with no padding, so each item takes
/// exactly two bytes.
/// </summary>
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct TPlUCSToMultiByteItem
{
  public byte Page;
  public byte Char;
}

} // namespace SBChSConvBase

namespace SBChSConvBase
{
using System.Collections;

[Serializable]
public struct TPlConversionTable
{
  public int MaxDirectMapped;
  public int PagesCount;
  public TPlConversionPage[] Pages;
  /// <summary>
  /// Fields marked NonSerialized are left out when the table is serialized, so after
  /// deserialization BackItemsCount is 0 and ToSingleByte is null until set again.
  /// </summary>
  [NonSerialized]
  public uint BackItemsCount;
  [NonSerialized]
  public byte[] ToSingleByte;

  public  TPlConversionTable(int aMaxDirectMapped, int aPagesCount, TPlConversionPage[] aPages, uint aBackItemsCount, byte[] aToSingleByte)
  {
    this.MaxDirectMapped = aMaxDirectMapped;
    this.PagesCount = aPagesCount;
    this.Pages = aPages;
    this.BackItemsCount = aBackItemsCount;
    this.ToSingleByte = aToSingleByte;
  }

}

} // namespace SBChSConvBase
