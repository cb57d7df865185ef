/*
 * Defines an exception for XML path errors that adds no state or behavior of its own. Each of its
 * four constructors passes its arguments unchanged to the EElXMLError constructor with the same
 * parameters.
 */
using System.Runtime.InteropServices;
using SBXMLDefs;

namespace SBXMLDefs
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class EElXMLPathError: EElXMLError
	{
		public EElXMLPathError(string Message): base(Message)
		{
		}
		public EElXMLPathError(int Code, string Message): base(Code, Message)
		{
		}
		public EElXMLPathError(string Message, int Code, int Fake = 0): base(Message, Code, Fake)
		{
		}
		public EElXMLPathError(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0): base(Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}
}
