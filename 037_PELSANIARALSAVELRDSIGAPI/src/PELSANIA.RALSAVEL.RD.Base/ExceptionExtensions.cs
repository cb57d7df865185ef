using System;
using System.Text;

namespace PELSANIA.RALSAVEL.RD.Base
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each inner exception, one per line, outermost first.
        /// </summary>
        public static string MessageExpanded(this Exception exception)
        {
            var text = new StringBuilder();
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (text.Length > 0)
                    text.AppendLine();
                text.Append(e.Message);
            }
            return text.ToString();
        }
    }
}
