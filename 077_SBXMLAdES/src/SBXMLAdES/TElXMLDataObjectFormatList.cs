using System.Runtime.CompilerServices;

using SBUtils;
namespace SBXMLAdES {
using System;

using SBUtils;
using SBXMLCore;
using SBXMLDefs;

#if SBX_PUBLIC_DOCS
/// <summary>Implements the list of <c><![CDATA[DataObjectFormat]]></c> elements.</summary>
/// <remarks>
/// <para>The <see cref="TElXMLDataObjectFormatList"/> class implements the list of &lt;<c><![CDATA[DataObjectFormat]]></c>&gt; 
///  XML elements.</para>
/// </remarks>
/// <seealso cref="Add(TElXMLDataObjectFormat)" />
/// <seealso cref="Insert(int,TElXMLDataObjectFormat)" />
/// <seealso cref="Delete(int)" />
/// <seealso cref="Clear" />
/// <seealso cref="Count" />
/// <seealso cref="DataObjectFormat" />
#endif
public class TElXMLDataObjectFormatList : SBUtils.TSBDisposableBase {
	protected System.Collections.ArrayList FDataObjectFormats;
	/// <summary>Implements retrieving the <see cref="Count"/> property value.</summary>
	/// <returns>The <see cref="Count"/> property value.</returns>
	/// <remarks>
	/// <para>Call the <see cref="GetCount"/> method to directly retrieve the <see cref="Count"/> property value.</para>
	/// </remarks>
	/// <seealso cref="Count"/>
	protected int GetCount() {
		return FDataObjectFormats.Count;
	}
	/// <summary>Implements retrieving the <see cref="DataObjectFormat"/> property value.</summary>
	/// <param name="Index">The index of the element in the list.</param>
	/// <returns>The <see cref="DataObjectFormat"/> property value.</returns>
	/// <remarks>
	/// <para>Call the <see cref="GetDataObjectFormat"/> method to directly retrieve the <see cref="DataObjectFormat"/>
	///  property value.</para>
	/// </remarks>
	/// <seealso cref="DataObjectFormat"/>
	protected TElXMLDataObjectFormat GetDataObjectFormat(int Index) {
        TElXMLDataObjectFormat result;
		if (((Index) >= (0)) && Index < this.Count) {
			result = FDataObjectFormats[Index] as TElXMLDataObjectFormat;
		} else {
			throw new SBXMLDefs.EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
		}
		return result;
	}

#if SBX_PUBLIC_DOCS
/// <summary>Creates an instance of the <see cref="TElXMLDataObjectFormatList" />.</summary>
/// <remarks>
/// <para>The constructor creates an instance of the <c><![CDATA[TElXMLDataObjectFormatList]]></c>.</para>
/// </remarks>
#endif
	public TElXMLDataObjectFormatList() {
		FDataObjectFormats = new System.Collections.ArrayList();
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Implements the <c><![CDATA[Destroy]]></c> method.</summary>
  /// <remarks>
  /// <para>Call the <see cref="Destroy"/> method to destroy an instance of the <c><![CDATA[TElXMLDataObjectFormatList]]></c> class.</para>
  /// </remarks>
#endif
  public override void Destroy() {
		Clear();
    object v = FDataObjectFormats;
    SBUtils.__Global.FreeAndNil(ref v);
    FDataObjectFormats = (System.Collections.ArrayList)v;
    base.Destroy();
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Adds an element to the list.</summary>
  /// <param name="ADataObjectFormat">The element to be added.</param>
  /// <returns>The position in the list where the element has been added.</returns>
  /// <remarks>
  /// <para>The <see cref="Add"/> method adds an element to the end of the collection and returns the position in the collection
  ///  where the new element has been added.</para>
  /// </remarks>
#endif
public int Add(TElXMLDataObjectFormat ADataObjectFormat) {
        int result;
		if (ADataObjectFormat != null) {
			result = FDataObjectFormats.Add(ADataObjectFormat);
		} else {
			result = -1;
		}
		return result;
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Inserts an element into the collection.</summary>
  /// <param name="Index">The position of the new element in the collection.</param>
  /// <param name="ADataObjectFormat">The new element to be added.</param>
  /// <remarks>
  /// <para>The <see cref="Insert"/> method inserts the specified element into the collection at the specified position.</para>
  /// </remarks>
#endif
public void Insert(int Index, TElXMLDataObjectFormat ADataObjectFormat) {
		FDataObjectFormats.Insert(Index, ADataObjectFormat);
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Deletes the specified element from the list.</summary>
  /// <param name="Index">The element position.</param>
  /// <remarks>
  /// <para>The <see cref="Delete"/> method deletes the element at the specified position from the collection. If the
  ///  specified position is out of bounds, the method generates an exception. </para>
  /// </remarks>
  /// <exception cref="SBXMLDefs.EElXMLAdESError">Thrown if the index is out of bounds.</exception>
#endif
public void Delete(int Index) {
		if (((Index) >= (0)) && Index < this.Count) {
			var qq = (FDataObjectFormats[Index] as TElXMLDataObjectFormat);
			qq.Free();
			FDataObjectFormats.RemoveAt(Index);
			
		} else {
			throw new SBXMLDefs.EElXMLAdESError(724995, "Index out of bounds ({0}).", Index);
		}
		
	}
#if SBX_PUBLIC_DOCS
  /// <summary>Removes all elements from the collection.</summary>
  /// <remarks>
  /// <para>The <see cref="Clear"/> method removes all elements from the collection.</para>
  /// </remarks>
#endif
public void Clear() {
		for (int i = 0; i <= FDataObjectFormats.Count - 1; ++i)
		{
			var qq = (FDataObjectFormats[i] as TElXMLDataObjectFormat);
			qq.Free();
			FDataObjectFormats[i] = null;
		}
		FDataObjectFormats.Clear();
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves the number of elements in the current collection.</summary>
	/// <returns>
	/// <para>The number of elements in the current collection.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="Count"/> property retrieves the number of elements in the collection.</para>
	/// <para>This is a read-only property.</para>
	/// </remarks>
#endif
	public int Count {
		get {
			return GetCount();
		}
	}
#if SBX_PUBLIC_DOCS
	/// <summary>Retrieves an element by position.</summary>
	/// <param name="Index">The specified element position.</param>
	/// <returns>
	/// <para>The element at the specified position.</para>
	/// </returns>
	/// <remarks>
	/// <para>The <see cref="DataObjectFormat"/> property retrieves an element at the specified position. Elements are located
	///  sequentially, starting with zero, so the first element has a zero index, and the last element has an index, which is one less than the
	///  number of elements in the collection.</para>
	/// <para>This is a read-only property.</para>
	/// </remarks>
	/// <exception cref="SBXMLDefs.EElXMLAdESError">Thrown if the index is out of bounds.</exception>
#endif
	[System.Runtime.CompilerServices.IndexerName("DataObjectFormat")]
	public TElXMLDataObjectFormat this[int Index] {
		get {
			return GetDataObjectFormat(Index);
		}
	}
}
}
