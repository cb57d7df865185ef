using System;

namespace SBMath
{
	public class EElMathException : Exception
	{
		public EElMathException(string Message) : base(Message)
		{
		}
	}
}
