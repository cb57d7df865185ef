/*
 * Scans KeyStorage in order, comparing each key's blob with the given one. It returns the first
 * matching index, or -1 when storage is null or nothing matches.
 */
using System;
namespace SBSSHServer
{
  public partial class TElSSHServer
  {
	/// <summary>
	/// Finds user key by specified blob
	/// </summary>
	protected internal int FindKeyByBlob(byte[] blob)
	{
	    int result;
	    int ret = -1;

	    if (KeyStorage == null)
	    	return ret;

	    result = 0;
	    while (result < KeyStorage.Count)
	    {
	    	if (SBUtils.__Global.CompareContent(GetKeyBlob(KeyStorage.get_Keys(result)),blob))
	    	{
	    		ret = result;
	    		break;
	    	}
	    	
		    result++;
    	}
    	
    	return ret;
	}
  }
}
