using System;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Attributes
{
	/// <summary>
	/// Atrybut opisujący dodatkowe zapytanie do adresu Url.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    internal sealed class AddUrlQueryAttribute : Attribute
    {
        #region Właściwości

        /// <summary>
        /// Ciąg znaków dodawanych do Url.
        /// </summary>
        public string Query { get; private set; }

        #endregion

        #region Konstruktory

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="query">Ciąg znaków</param>
        public AddUrlQueryAttribute(string query)
        {
            // Multiple instances may sit on one field, each holding its own query string.
            this.Query = query;
        }

        #endregion
    }
}
