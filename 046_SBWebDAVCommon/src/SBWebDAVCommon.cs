/*
 * Defines the WebDAV error types, the depth and lock-scope enumerations, and small containers for
 * property descriptions and namespace prefixes. A TElWebDavPropertyInfo holds one property's
 * namespace, name, value and status. TElWebDavPropertyInfoList collects these objects and frees
 * every item still in it when it is destroyed. TElWebDavNamespacePrefixMap keeps a list of
 * distinct namespace strings, can seed it with "DAV:", and derives a one- or two-letter prefix
 * from each entry's current position in that list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel; using System.Runtime.InteropServices;

namespace
SBWebDAVCommon
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElWebDavError  : SBUtils.ESecureBlackboxError {
		public EElWebDavError(string AMessage) : base(AMessage) { }
		public EElWebDavError(int AErrorCode,string AMessage) : base(AErrorCode,AMessage) { }
		public EElWebDavError(int AErrorCode,int ASupplErrorCode,string AMessage) : base(AErrorCode,ASupplErrorCode,AMessage) { }
		public EElWebDavError(int AErrorCode,string AMessage,bool AInsertErrorCodeToMessage) : base(AErrorCode,AMessage, AInsertErrorCodeToMessage) { }
		public EElWebDavError(int AErrorCode,string AMessageFormat,string Param1) : base(AErrorCode,AMessageFormat, Param1) { }
		public EElWebDavError(int AErrorCode,string AMessageFormat,int Param1) : base(AErrorCode,AMessageFormat, Param1) { }
		public EElWebDavError(int AErrorCode,string AMessageFormat,string Param1,int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavError(int AErrorCode,string AMessageFormat,int Param1,string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavError(int AErrorCode,string AMessageFormat,int Param1,int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavError(int AErrorCode,string AMessageFormat,string Param1,string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public EElWebDavError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public EElWebDavError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,int Param1,int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavError(string Message, int Code, int Fake = 0) : base(Message,Code,Fake) { }
		public EElWebDavError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message,Code,InsertCodeToErrorMessage,Fake) { }
		
	}
		
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElWebDavClientError  : EElWebDavError {
		public EElWebDavClientError(string AMessage) : base(AMessage) { }
		public EElWebDavClientError(int AErrorCode,string AMessage) : base(AErrorCode,AMessage) { }
		public EElWebDavClientError(int AErrorCode,int ASupplErrorCode,string AMessage) : base(AErrorCode,ASupplErrorCode,AMessage) { }
		public EElWebDavClientError(int AErrorCode,string AMessage,bool AInsertErrorCodeToMessage) : base(AErrorCode,AMessage, AInsertErrorCodeToMessage) { }
		public EElWebDavClientError(int AErrorCode,string AMessageFormat,string Param1) : base(AErrorCode,AMessageFormat, Param1) { }
		public EElWebDavClientError(int AErrorCode,string AMessageFormat,int Param1) : base(AErrorCode,AMessageFormat, Param1) { }
		public EElWebDavClientError(int AErrorCode,string AMessageFormat,string Param1,int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavClientError(int AErrorCode,string AMessageFormat,int Param1,string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavClientError(int AErrorCode,string AMessageFormat,int Param1,int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavClientError(int AErrorCode,string AMessageFormat,string Param1,string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavClientError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public EElWebDavClientError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public EElWebDavClientError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,int Param1,int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavClientError(string Message, int Code, int Fake = 0) : base(Message,Code,Fake) { }
		public EElWebDavClientError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message,Code,InsertCodeToErrorMessage,Fake) { }
		
	}
		
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class EElWebDavServerError  : EElWebDavError {
		public EElWebDavServerError(string AMessage) : base(AMessage) { }
		public EElWebDavServerError(int AErrorCode,string AMessage) : base(AErrorCode,AMessage) { }
		public EElWebDavServerError(int AErrorCode,int ASupplErrorCode,string AMessage) : base(AErrorCode,ASupplErrorCode,AMessage) { }
		public EElWebDavServerError(int AErrorCode,string AMessage,bool AInsertErrorCodeToMessage) : base(AErrorCode,AMessage, AInsertErrorCodeToMessage) { }
		public EElWebDavServerError(int AErrorCode,string AMessageFormat,string Param1) : base(AErrorCode,AMessageFormat, Param1) { }
		public EElWebDavServerError(int AErrorCode,string AMessageFormat,int Param1) : base(AErrorCode,AMessageFormat, Param1) { }
		public EElWebDavServerError(int AErrorCode,string AMessageFormat,string Param1,int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavServerError(int AErrorCode,string AMessageFormat,int Param1,string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavServerError(int AErrorCode,string AMessageFormat,int Param1,int Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavServerError(int AErrorCode,string AMessageFormat,string Param1,string Param2) : base(AErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavServerError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,string Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public EElWebDavServerError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,int Param1) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1) { }
		public EElWebDavServerError(int AErrorCode,int ASupplErrorCode,string AMessageFormat,int Param1,int Param2) : base(AErrorCode, ASupplErrorCode, AMessageFormat, Param1, Param2) { }
		public EElWebDavServerError(string Message, int Code, int Fake = 0) : base(Message,Code,Fake) { }
		public EElWebDavServerError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message,Code,InsertCodeToErrorMessage,Fake) { }
		
	}
		/// <summary>
		/// Infinity is stored as the ordinal 2, so the numeric value of this enum must not be read
		/// as a literal depth count.
		/// </summary>
		public enum
		TSBWebDavDepth  : int {
			wddZero = 0,
			wddOne = 1,
			wddInfinity = 2
		}
		/// <summary>
		/// Exclusive is the zero value, so a default or uninitialized field of this type reads as
		/// exclusive.
		/// </summary>
		public enum
		TSBWebDavLockScope  : int {
			wlsExclusive = 0,
			wlsShared = 1
		}
		
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class 
	TElWebDavPropertyInfo :  SBUtils.TSBDisposableBase {
		/// <summary>
		/// FStatus is never taken from a constructor argument; it changes only through Status or
		/// through the copy made in Clone.
		/// </summary>
		protected string FNS;
		protected string FName;
		protected string FValue;
		protected string FStatus;
		
		/// <summary>
		/// Value defaults to an empty string, and Status always starts empty whatever arguments are
		/// passed.
		/// </summary>
		public TElWebDavPropertyInfo(string NS, string Name, string Value = "") {
			FNS = NS;
			FName = Name;
			FValue = Value;
			FStatus = "";
		}
		
		/// <summary>
		/// Fields are reset to empty strings rather than null, so a getter called after Destroy
		/// returns "" instead of null.
		/// </summary>
		public override void Destroy() {
			FNS = "";
			FName = "";
			FValue = "";
			FStatus = "";
			base.Destroy();
		}
		
		/// <summary>
		/// Builds a separate instance through the constructor, then copies FStatus directly,
		/// because the constructor always clears it. Strings are immutable, so the clone shares no
		/// mutable state with this object. The caller owns the clone and must free it.
		/// </summary>
		public TElWebDavPropertyInfo Clone() {
			TElWebDavPropertyInfo result = default(TElWebDavPropertyInfo);
			result = new TElWebDavPropertyInfo(this.NS, this.Name, this.Value);
			result.FStatus = FStatus;
			return result;
		}
		
		public string NS {
			get { return FNS; }
			set { FNS = value; }
		}
		
		public string Name {
			get { return FName; }
			set { FName = value; }
		}
		
		public string Value {
			get { return FValue; }
			set { FValue = value; }
		}
		
		public string Status {
			get { return FStatus; }
			set { FStatus = value; }
		}
		
	}
	
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class 
	TElWebDavPropertyInfoList :  SBUtils.TSBDisposableBase {
		/// <summary>
		/// Items are stored untyped; Destroy frees every entry still present, so the list owns what
		/// is added to it.
		/// </summary>
		protected internal System.Collections.ArrayList FList;
		protected internal int GetCount() {
			int result = default(int);
			result = FList.Count;
			return result;
		}
		
		protected internal TElWebDavPropertyInfo GetItem(int index) {
			TElWebDavPropertyInfo result = default(TElWebDavPropertyInfo);
			// The "as" cast gives null for an entry of another type, and an index outside
			// 0..Count-1 makes ArrayList throw.
			result = FList[index] as TElWebDavPropertyInfo;
			return result;
		}
		
		public TElWebDavPropertyInfoList() {
			FList = new System.Collections.ArrayList();
		}
		
		public override void Destroy() {
			int i = 0;
			{
				// With an empty list stop is -1, so 0 <= -1 fails and nothing runs. Otherwise stop
				// becomes Count, and the do-while visits i = 0..Count-1. For Count 3 it frees
				// items 0, 1 and 2.
				int stop = FList.Count - 1;
				if (i <= stop) {
				    stop++;
				    do {
						(FList[i] as TElWebDavPropertyInfo).Free();
						i++;
				    } while (i != stop);
				}
			}
			// FreeAndNil takes an object by ref, so the field is copied to a local, freed, and the
			// nulled local is written back, leaving FList null.
			object listObj = FList;
			SBUtils.__Global.FreeAndNil(ref listObj);
			FList = listObj as System.Collections.ArrayList;
			base.Destroy();
		}
		
		public void Add(TElWebDavPropertyInfo PropInfo) {
			FList.Add( PropInfo);
		}
		
		/// <summary>
		/// Only detaches the entry and does not free it, so ownership returns to the caller. If the
		/// item is absent, nothing happens.
		/// </summary>
		public void Remove(TElWebDavPropertyInfo PropInfo) {
			FList.Remove( PropInfo);
		}
		
		/// <summary>
		/// Scans in index order and compares both strings with ==, which is an ordinal,
		/// case-sensitive match. It returns the first entry matching both NS and Name, and null
		/// when there is no match or the list is empty. For example, entries ("DAV:","getetag") and
		/// ("DAV:","displayname") searched with ("DAV:","displayname") return the second entry.
		/// </summary>
		public TElWebDavPropertyInfo Find(string NS, string Name) {
			TElWebDavPropertyInfoList __self = this;
			TElWebDavPropertyInfo result = default(TElWebDavPropertyInfo);
			int i = 0;
			TElWebDavPropertyInfo Temp = null;
			result = null;
			{
				int stop = __self.Count - 1;
				if (i <= stop) {
				    stop++;
				    do {
						Temp = __self[i];
						if ((Temp.NS == NS) && (Temp.Name == Name)) {
						    result = Temp;
						    
						    return result;
						}
						i++;
				    } while (i != stop);
				}
			}
			
			return result;
		}
		
		public int Count {
			get {
				TElWebDavPropertyInfoList __self = this;
				int result = default(int);
				result = __self.GetCount();
				return result;
			}
		}
		
		
		/// <summary>
		/// Read-only indexer; items can be added or removed only through Add and Remove.
		/// </summary>
		public TElWebDavPropertyInfo this[int index] {
			get {
				TElWebDavPropertyInfoList __self = this;
				TElWebDavPropertyInfo result = default(TElWebDavPropertyInfo);
				result = __self.GetItem(index);
				return result;
			}
		}
	}
	
	
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class 
	TElWebDavNamespacePrefixMap :  SBUtils.TSBDisposableBase {
		/// <summary>
		/// Each namespace appears at most once, and its position in this list determines its
		/// prefix.
		/// </summary>
		protected  SBStringList.TElStringList FList;
		
		/// <summary>
		/// When WithDAV is true, "DAV:" is added to the new empty list, where it is the only entry
		/// at index 0 and so gets prefix "A".
		/// </summary>
		public TElWebDavNamespacePrefixMap(bool WithDAV) {
			TElWebDavNamespacePrefixMap __self = this;
			FList = new SBStringList.TElStringList();
			if (WithDAV) {
				__self.AddNS("DAV:");
			}
		}
		
		public override void Destroy() {
			object listObj = FList;
			SBUtils.__Global.FreeAndNil(ref listObj);
			FList = listObj as SBStringList.TElStringList;
			base.Destroy();
		}
		
		public void Clear() {
			FList.Clear();
		}
		
		/// <summary>
		/// A namespace that is already present is ignored, so repeated calls never create a second
		/// index for it.
		/// </summary>
		public void AddNS(string NS) {
			int ind = 0;
			if (!FList.Find(NS, ref ind)) {
				FList.Add( NS);
			}
		}
		
		/// <summary>
		/// Removing a namespace that is not present has no effect.
		/// </summary>
		public void RemoveNS(string NS) {
			int ind = 0;
			if (FList.Find(NS, ref ind)) {
				FList.RemoveAt(ind);
			}
		}
		
		public string GetPrefix(string NS) {
			
			// we'll use the indexes in the NS list as prefix indexes
			// thus the i-th entry will always have the same prefix, which is quite convenient
			
			int resInd = 0;
			string result = "";
			int prefixIndex = 0;
			// A namespace missing from the list leaves result empty, and that empty string is
			// returned.
			if (FList.Find(NS, ref resInd)) {
				prefixIndex = resInd;
				if (((prefixIndex >= 0) && (prefixIndex <= 25))) {
				    // Indexes 0..25 map to one letter, for example index 2 gives "C".
				    result += new string(("ABCDEFGHIJKLMNOPQRSTUVWXYZ")[resInd + 0], 1);
				}
				else if ((resInd >= 26) && (resInd <= 676)) {
				    // The first letter is index / 26 and the second is index % 26. For example, 26
				    // gives "BA", 27 gives "BB" and 51 gives "BZ". Because the first letter is at
				    // least "B", two-letter prefixes begin at "BA".
				    result += (new string(("ABCDEFGHIJKLMNOPQRSTUVWXYZ")[(resInd + 0) / 26], 1)) + (new string(("ABCDEFGHIJKLMNOPQRSTUVWXYZ")[(resInd + 0) % 26], 1));
				}
				else {
				    // Past the supported range this raises a plain Exception, not an
				    // EElWebDavError, so handlers catching only the WebDAV error types will not
				    // catch it.
				    throw new Exception("TElWebDavNamespacePrefixMap supports only 2-character prefixes");
				}
			}
			
			return result;
		}
	}
	
}
