/*
 * Two-value state enum: headers (0) and body (1).
 */
using System.Text;

namespace TalteNia
{
	#region Import
	using Encoding = System.Text.Encoding; 
	#endregion

	#region TTalteNiaSignerState
	public enum TTalteNiaSignerState
	{
		dksHeaders = 0,
		dksBody = 1
	}
	#endregion
}
