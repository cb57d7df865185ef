using System;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Exceptions
{
    /// <summary>
    /// Błąd w SIG.API
    /// </summary>
    [Serializable()]
    public class SignerException : Exception
	{
		/// <summary>
		/// Base exception of the library. ExceptionToReturnCode maps it and its subclasses to -5.
		/// </summary>
		public SignerException() : base()
		{
		}

		public SignerException(string message) : base(message)
		{
		}

		public SignerException(string message, Exception innerException) : base(message, innerException)
		{
		}
    }
}
