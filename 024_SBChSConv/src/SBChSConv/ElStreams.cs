/*
 * Puts a growable byte buffer behind the System.IO.Stream interface, with reads, writes and seeks
 * sharing one position and a logical size. The base class only tracks size and position. The
 * byte-array and string-backed subclasses override internalSetSize to resize the buffer first and
 * then call the base version. Writing or seeking past the end grows the stream, and assigning Data
 * replaces the buffer and rewinds to zero.
 */
using System;
using SBUtils;
using System.Runtime.InteropServices;

namespace SBChSConv
{
/* TPlCustomStringStream */
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public class TPlCustomStringStream :
  System.IO.Stream
{
  internal byte[] fData;
  internal Int32 fPosition;
  internal Int32 fSize;

  /// <summary>
  /// Clamps negative sizes to zero and pulls the position back if the stream shrinks below it. This
  /// version never touches fData, so the room that writes need comes from the overrides.
  /// </summary>
  protected virtual void internalSetSize(long NewSize)
  {
    if (NewSize < 0)
      NewSize = 0;
    fSize = (int)(NewSize);
    if (fPosition > fSize)
      fPosition = fSize;
  }

  public  TPlCustomStringStream() : base()
  {
    // Clear leaves fData null with size and position zero, so Read returns 0 until data is written
    // or assigned.
    TPlCustomStringStream _ = this;
    _.Clear();
  }
  
  public override  int Read(byte[] Buffer, int Offset, int Count)
  {
    if (Count <= 0 || (Buffer == null) || (((System.Array)Buffer).Length == 0) ||
     (fData == null) || (((System.Array)fData).Length == 0))
      return 0;
    {
      int Result = 0;
      long RealPosition = fPosition;
      // Bytes available are fSize minus the position; with size 10, position 7 and Count 5, three
      // bytes are copied and the position ends at 10.
      Result = (int)(fSize - RealPosition);
      if (Result == 0)
        return Result;
      if (Result > Count)
        Result = Count;
      Array.Copy(fData, RealPosition, Buffer, (long)Offset, Result);
      fPosition = fPosition + Result;
      return Result;
    }
  }

  public override  void Write(byte[] Buffer, int Offset, int Count)
  {
    if (Count <= 0)
      return;
    {
      // The size grows before the copy so an override can enlarge fData; writing 4 bytes at
      // position 8 in a 10-byte stream raises the size to 12.
      long NewPosition = fPosition + Count;
      if (NewPosition > fSize)
        internalSetSize(NewPosition);
      Array.Copy(Buffer, Offset, fData, fPosition, Count);
      fPosition = (int)(NewPosition);
    }
  }

  public  void Clear()
  {
    fData = null;
    fSize = 0;
    fPosition = 0;
  }

  /// <summary>
  /// Close and Flush do nothing, so the buffer stays readable after closing.
  /// </summary>
  public override  void Close()
  {
  }

  public override  void Flush()
  {
  }

  public override  bool CanRead { get {
    return true;
  } }

  public override  bool CanSeek { get {
    return true;
  } }

  public override  bool CanWrite { get {
    return true;
  } }

  public override  long Length { get {
    return fSize;
  } }

  public override  long Position { get {
    return fPosition;
  }
    set {
    Seek(value, System.IO.SeekOrigin.Begin);
  } }

  public override  long Seek(long Offset, System.IO.SeekOrigin Origin)
  {
    switch (Origin)
    {
      case System.IO.SeekOrigin.Begin:
        fPosition = (int)(Offset);
      break;
      case System.IO.SeekOrigin.Current:
        fPosition = (int)(fPosition + Offset);
      break;
      default:
        fPosition = (int)(fSize + Offset);
      break;
    }
    // Seeking past the end extends the stream to the new position instead of failing.
    if (fPosition > fSize)
      internalSetSize(fPosition);
    return fPosition;
  }

  public override  void SetLength(long Value)
  {
    internalSetSize(Value);
  }


}

} // namespace SBChSConv

namespace SBChSConv
{
using System;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class TPlAnsiStringStream :
  SBChSConv.TPlCustomStringStream
{
  protected byte[] GetData()
  {
    return fData;
  }

  /// <summary>
  /// Uses the given array itself as the buffer, takes the size from its full length and rewinds.
  /// </summary>
  protected void SetData(byte[] Value)
  {
    this.fData = Value;
    this.fPosition = 0;
    this.fSize = (Value == null) ? 0 : ((System.Array)Value).Length;
  }

  protected override void internalSetSize(long NewSize)
  {
    if (NewSize < 0)
      NewSize = 0;
    // Resizes the array before the base records the size, so the Array.Copy in Write has room.
    SBUtils.__Global.SetLength(ref fData, (int)(NewSize));
    base.internalSetSize(NewSize);
  }

  public  TPlAnsiStringStream() : base()
  {
  }

  public byte[] Data { get {
    return GetData();
  }
    set {
    SetData(value);
  } }


}

} // namespace SBChSConv

namespace SBChSConv
{
using SBUtils;
using System;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
public class TPlWideStringStream :
  SBChSConv.TPlCustomStringStream
{
  protected string GetData()
  {
    return SBUtils.__Global.WideStringOf(this.fData);
  }

  protected void SetData(string Value)
  {
    this.fData = SBUtils.__Global.WideBytesOf(Value);
    this.fPosition = 0;
    this.fSize = (this.fData == null) ? 0 : ((System.Array)this.fData).Length;
  }

  protected override void internalSetSize(long NewSize)
  {
    if (NewSize < 0)
      NewSize = 0;
    // Rounds the byte size up to an even count, so 5 becomes 6 and 4 stays 4.
    NewSize = (NewSize + 1) / 2 * 2;
    SBUtils.__Global.SetLength(ref fData, (int)(NewSize));
    base.internalSetSize(NewSize);
  }

  public  TPlWideStringStream() : base()
  {
  }

  public string Data { get {
    return GetData();
  }
    set {
    SetData(value);
  } }


}

} // namespace SBChSConv
