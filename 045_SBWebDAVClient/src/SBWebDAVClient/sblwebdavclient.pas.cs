/*
 * Reads WebDAV error entries out of an XML DOM node and keeps them as read-only strings, and
 * provides two owning lists, one for storage objects and one for such error entries. Each list
 * keeps its items in an ArrayList. Items are added through the internal Add method and read back
 * through the indexer and Count. Clear frees every item before emptying the list, and Destroy
 * frees the items and then the ArrayList itself, so an item taken from a list must not be used
 * once that list is cleared or destroyed.
 */
using System;
using System.Collections;
using SBUtils;
namespace SBWebDAVClient
{
	
	
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElWebDavErrorResponse : TSBDisposableBase
	{
		
		
		
		protected internal string FHref;
		
		
		
		
		
		
		
		protected internal string FStatus;
		
		
		
		
		
		
		
		protected internal string FError;
		
		
		
		
		
		
		
		protected internal string FDescription;
		
		
		
		
		
		
		
		/// <summary>
		/// Looks for the DAV-namespace children by local name. href and status are required, and a
		/// missing one raises EElWebDAVClientError before any later field is read. error and
		/// responsedescription are optional and stay null when absent.
		/// </summary>
		public TElWebDavErrorResponse(SBXMLCore.TElXMLDOMNode Node) : 
				base()
		{
	
			SBXMLCore.TElXMLDOMNode N = SBXMLUtils.__Global.FindChildElement(Node as SBXMLCore.TElXMLDOMElement, "href", "DAV:", "");
			if (N == null)
			{
				throw new SBWebDAVCommon.EElWebDAVClientError("Invalid response XML structure", 0, 0);
			}
			
			// Only the href is URL-decoded. The status, error and description text is stored as it
			// appears in the XML.
			FHref = SBEncoding.__Global.URLDecode((N as SBXMLCore.TElXMLDOMElement).TextContent, false);
			
			N = SBXMLUtils.__Global.FindChildElement(Node as SBXMLCore.TElXMLDOMElement, "status", "DAV:", "");
			if (N == null)
			{
				throw new SBWebDAVCommon.EElWebDAVClientError("Invalid response XML structure", 0, 0);
			}
			
			FStatus = (N as SBXMLCore.TElXMLDOMElement).TextContent;
			
			N = SBXMLUtils.__Global.FindChildElement(Node as SBXMLCore.TElXMLDOMElement, "error", "DAV:", "");
			
			if (N != null)
			{
				FError = (N as SBXMLCore.TElXMLDOMElement).TextContent;
			}
			
			N = SBXMLUtils.__Global.FindChildElement(Node as SBXMLCore.TElXMLDOMElement, "responsedescription", "DAV:", "");
			if (N != null)
			{
				FDescription = (N as SBXMLCore.TElXMLDOMElement).TextContent;
			}
		}
		
		public override void  Destroy()
		{
			// Resets the strings to empty before base.Destroy, so the properties return "" and not
			// null after destruction, even for the optional fields.
			FHref = "";
			FStatus = "";
			FError = "";
			FDescription = "";
			
			base.Destroy();
		}
		
		public string URL
		{
			get
			{
				return FHref;
			}
			
		}
		
		public string Status
		{
			get
			{
				return FStatus;
			}
			
		}
		
		public string Error
		{
			get
			{
				return FError;
			}
			
		}
		
		public string Description
		{
			get
			{
				return FDescription;
			}
			
		}
	} // !TElWebDavErrorResponse
	
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElWebDavObjectList : TSBDisposableBase
	{
		
		/// <summary>
		/// Holds the objects, which this list owns and frees in Clear and Destroy.
		/// </summary>
		protected internal ArrayList FList;
		
		protected internal void  Add(TElWebDAVStorageObject O)
		{
			FList.Add(O);
		}
		
		protected internal TElWebDAVStorageObject GetObject(int Index)
		{
			// The "as" cast gives null for an entry of another type. An index outside 0..Count-1
			// throws from the ArrayList indexer.
			TElWebDAVStorageObject Result = FList[Index] as TElWebDAVStorageObject;
			return Result;
		}
		
		protected internal int GetCount()
		{
			int Result = FList.Count;
			return Result;
		}
		
		public TElWebDavObjectList() : 
				base()
		{
			FList = new ArrayList();
		}
		
		public override void  Destroy()
		{
			// Clear frees every stored object first. The ArrayList is then freed on its own, so no
			// item outlives the list.
			Clear();
			object tempObject;
			tempObject =  FList;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FList = (ArrayList) tempObject;
			base.Destroy();
		}
		
		public void  Clear()
		{
			int i = 0;
			TElWebDAVStorageObject O = null;
			// With an empty list stop is -1, so the loop body is skipped. With 3 items stop is 2
			// and indices 0, 1 and 2 are freed.
			Int32 stop = FList.Count - 1;
			if (i <= stop)
			{
				do 
				{
					O = FList[i] as TElWebDAVStorageObject;
					object tempObject;
					tempObject =  O;
					// FreeAndNil clears only the local copy, so the slot still points at the freed
					// object until FList.Clear below drops every slot.
					SBUtils.__Global.FreeAndNil(ref tempObject);
					i++;
				}
				while (i <= stop);
			}
			FList.Clear();
		}
		
		[System.Runtime.CompilerServices.IndexerName("Objects")]
		public TElWebDAVStorageObject this[int Index]
		{
			get
			{
				TElWebDAVStorageObject Result = GetObject(Index);
				return Result;
			}
		}
		
		public int Count
		{
			get
			{
				int Result = GetCount();
				return Result;
			}
		}
	} // !TElWebDavObjectList
	
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElWebDavErrorList : TSBDisposableBase
	{
		
		protected internal ArrayList FList;
		
		protected internal void  Add(TElWebDavErrorResponse O)
		{
			FList.Add(O);
		}
		
		protected internal TElWebDavErrorResponse GetObject(int Index)
		{
			TElWebDavErrorResponse Result = FList[Index] as TElWebDavErrorResponse;
			return Result;
		}
		
		protected internal int GetCount()
		{
			int Result = FList.Count;
			return Result;
		}
		
		public TElWebDavErrorList() : 
				base()
		{
			FList = new ArrayList();
		}
		
		/// <summary>
		/// Repeats the item-freeing loop of Clear but leaves out FList.Clear, because the ArrayList
		/// itself is freed right after.
		/// </summary>
		public override void  Destroy()
		{
			int i = 0;
			TElWebDavErrorResponse O = null;
			Int32 stop = FList.Count - 1;
			if (i <= stop)
			{
				do 
				{
					O = FList[i] as TElWebDavErrorResponse;
					object tempObject;
					tempObject =  O;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					i++;
				}
				while (i <= stop);
			}
			object tempObject2;
			tempObject2 =  FList;
			SBUtils.__Global.FreeAndNil(ref tempObject2);
			FList = (ArrayList) tempObject2;
			
			base.Destroy();
		}
		
		public void  Clear()
		{
			int i = 0;
			TElWebDavErrorResponse O = null;
			Int32 stop = FList.Count - 1;
			if (i <= stop)
			{
				do 
				{
					O = FList[i] as TElWebDavErrorResponse;
					object tempObject;
					tempObject =  O;
					// Frees each error response. Any reference obtained earlier through the
					// indexer then points at a destroyed object.
					SBUtils.__Global.FreeAndNil(ref tempObject);
					i++;
				}
				while (i <= stop);
			}
			FList.Clear();
		}
		
		[System.Runtime.CompilerServices.IndexerName("Objects")]
		public TElWebDavErrorResponse this[int Index]
		{
			get
			{
				TElWebDavErrorResponse Result = GetObject(Index);
				return Result;
			}
		}
		
		public int Count
		{
			get
			{
				int Result = GetCount();
				return Result;
			}
		}
	} // !TElWebDavErrorList
	
	
	internal static class TSBWebDavClasses
	{
		public static short Tag;
	} // !TSBWebDavClasses
} // !File
