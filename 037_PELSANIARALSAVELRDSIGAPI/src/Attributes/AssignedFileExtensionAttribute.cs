using System;

namespace PELSANIA.RALSAVEL.RD.SIG.API.Attributes
{
    /// <summary>
    /// Atrybut określa, jakie rozszerzenie pliku cyfrowego jest obsługiwanie przez dany <see cref="PELSANIA.RALSAVEL.RD.SIG.API.Schemes.Enumerators.QSFormaty"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    sealed class AssignedFileExtensionAttribute : Attribute
    {
        /// <summary>
        /// Rozszerzenie .xml/.pdf.
        /// </summary>
        public string Extension { get; private set; }

        /// <summary>
        /// Konstruktor atrybutu <see cref="AssignedFileExtensionAttribute"/>.
        /// </summary>
        public AssignedFileExtensionAttribute(string extension) : base()
        {
            // One attribute is applied per supported extension, since AllowMultiple permits
            // several on a single field.
            Extension = extension;
        }
    }
}
