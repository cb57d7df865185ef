/*
 * Holds a list of policy mapping pairs and parses them from an encoded extension value. SetValue
 * keeps the raw bytes through the base class, then walks one outer SEQUENCE of inner SEQUENCEs,
 * each holding two OBJECT IDENTIFIERs. For each pair it grows Count by one and fills the new
 * entry. The Count setter truncates or pads the list, and GetOID returns fixed bytes that SetOID
 * does not change.
 */
using System;
using System.Collections;
using SBUtils;
using SBASN1;
using SBASN1Tree;
using SBStrUtils;
using SBConstants;
using SBX509;
using SBRSA;
using SBRandom;
using SBHashFunction;
using SBRDN;

namespace SBX509Ext
{
	public partial class TElPolicyMappingsExtension : TElCustomExtension
    {
	    protected internal ArrayList FList;

        protected internal TElPolicyMapping GetPolicies(int Index)
        {
        	return FList[Index] as TElPolicyMapping;
        }

	    protected internal int GetCount()
	    {
	      return FList.Count;
	    }

	    /// <summary>
	    /// Shrinking removes trailing entries, and growing appends new empty mappings until the
	    /// sizes match; going from 1 to 3, for example, adds two. An equal value changes nothing.
	    /// </summary>
	    protected internal void SetCount(int Value)
	    {
	    	if (Value < FList.Count)
	    		FList.RemoveRange(Value, FList.Count - Value);
	    	
	    	else
	    	{
	    		while (FList.Count < Value)
					FList.Add(new TElPolicyMapping());                                     
	    	}
	    }

  		protected internal void ClearList()
  		{
  			FList.Clear();
  		}
        
        protected internal override byte[] GetOID()
        {
            return new byte[] { 0x55, 0x1D, 0x21 };
        }
    
    	protected internal override void Clear()
        {
        	ClearList();
        }
        
        /// <summary>
        /// The value is ignored; GetOID keeps returning the same bytes.
        /// </summary>
        protected internal override void SetOID(byte[] Value)
        {
        }
        
        
        protected internal override void SetValue(byte[] Value)
		{	
			base.SetValue(Value);

			TElASN1ConstrainedTag Temp = new TElASN1ConstrainedTag();
			try
			{
                // RaiseInvalidExtensionError is called on a load failure, on anything other than
                // one top-level SEQUENCE (tag 0x30), or on an inner item that is not a SEQUENCE of
                // exactly two OBJECT IDENTIFIERs (tag 0x06). New pairs are appended after existing
                // entries, because the list is not cleared first.
                if (Temp.LoadFromBuffer(Value))
                {
	                if ((Temp.Count == 1) && Temp.GetField(0).CheckType(0x30, true))
	                {
	                	for (int i = 0; i <= (Temp.GetField(0) as TElASN1ConstrainedTag).Count - 1; i++)
	                	{
	                		if ((Temp.GetField(0) as TElASN1ConstrainedTag).GetField(i).CheckType(0x30, true))
	                		{
								TElASN1ConstrainedTag Tag = (Temp.GetField(0) as TElASN1ConstrainedTag).GetField(i) as TElASN1ConstrainedTag;
								if ((Tag.Count == 2) && Tag.GetField(0).CheckType(0x06, false) &&
									Tag.GetField(1).CheckType(0x06, false))
								{
									// Raising Count by one appends an empty mapping, which is then
									// filled through the indexer. With two pairs and an empty
									// list, for example, Count goes from 0 to 1 to 2.
									int index = Count;
									Count++;
									this[index].IssuerDomainPolicy = (Tag.GetField(0) as TElASN1SimpleTag).Content;
									this[index].SubjectDomainPolicy = (Tag.GetField(1) as TElASN1SimpleTag).Content;
								}
								else
									RaiseInvalidExtensionError();
							}
							else
								RaiseInvalidExtensionError();
						}
	                }
	                else
	                	RaiseInvalidExtensionError();
				}
                else
                	RaiseInvalidExtensionError();
			}
			finally
			{
				object tmp1 = Temp; SBUtils.__Global.FreeAndNil(ref tmp1); Temp = tmp1 as TElASN1ConstrainedTag; 
			}
		}
        
        public TElPolicyMappingsExtension()
        {
            FList = new ArrayList();
  		}
  	
	  	public void Remove(int Index)
	  	{
	  		FList.RemoveAt(Index);
	  	}


		public int Count 
		{
			get { return GetCount(); }
			set { SetCount(value); }
		}

		[System.Runtime.CompilerServices.IndexerName("Policies")]
		public TElPolicyMapping this[int Index] 
		{
			get { return GetPolicies(Index); }
		}

	}
}
