/*
 * Typed list of TElXMLGenericTimestamp entries kept in the base class's FTimestamps, with
 * bounds-checked reads.
 */
namespace SBXMLAdES;
using System;
using SBXMLDefs;

public class TElXMLGenericTimestampList : TElXMLCustomTimestampList {
    protected TElXMLGenericTimestamp GetTimestamp(Int32 Index) {
    if ((Index >= 0) && (Index < (Int32)this.Count))
      return (FTimestamps[Index] as TElXMLGenericTimestamp);
    else
      throw new EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
  }

  /// <summary>
  /// A null timestamp is not stored and gives -1; otherwise the new index is returned.
  /// </summary>
  public Int32 Add(TElXMLGenericTimestamp ATimestamp) {
    var Result = (ATimestamp != null) ? FTimestamps.Add(ATimestamp) : -1;
    return Result;
  }

  /// <summary>
  /// Index and value go straight to the underlying list.
  /// </summary>
  public void Insert(Int32 Index, TElXMLGenericTimestamp ATimestamp) {
    FTimestamps.Insert(Index, ATimestamp);
  }

  [System.Runtime.CompilerServices.IndexerName("Timestamp")]
  public TElXMLGenericTimestamp this[Int32 Index] {
    get {
      return GetTimestamp(Index);
    }
  }
}
