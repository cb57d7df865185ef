/*
 * Converts .NET property values to and from the value kinds the Windows registry accepts.
 * ConvertToRegistry reduces a value to a string, string array, byte array, uint or ulong.
 * DetermineRegistryValueType then picks the matching RegistryValueKind for RegistryKey.SetValue.
 * ConvertFromRegistry reverses the mapping for a given target property type. Both conversion
 * methods must keep the same storage form for each type, or a value written by one cannot be read
 * back by the other.
 */
using PELSANIA.RALSAVEL.RD.Base;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;

namespace PELSANIA.RALSAVEL.RD.Collections
{
    public static class RegistryCore
    {
        /// <summary>
        /// Metoda sprawdza jaki jest typ konwertowanego rekordu dla gałęzi rejestru.
        /// </summary>
        /// <param name="value">Wartość proponowana do konwersji.</param>
        /// <exception cref="InvalidCastException"></exception>
        /// <returns>Obiekt typu określonego przez tablicę rejestru.</returns>
        public static RegistryValueKind DetermineRegistryValueType(object value) {
            if (value == null) throw new ArgumentNullException();
            Type t = value.GetType();
            // Only the five shapes that ConvertToRegistry produces are accepted, so a raw int or
            // bool that was not converted first ends in the InvalidCastException below.
            if (t == typeof(string)) return RegistryValueKind.String;
            if (t == typeof(string[])) return RegistryValueKind.MultiString;
            if (t == typeof(byte[])) return RegistryValueKind.Binary;
            if (t == typeof(uint)) return RegistryValueKind.DWord;
            if (t == typeof(ulong)) return RegistryValueKind.QWord;
            throw new InvalidCastException($"Typ {value.GetType()} nie jest konwertowany do żadnego z typów akceptowanych przez rejestr!");
        }
        /// <summary>
        /// Metoda konwertuje obiekt na obiekt tablicy rejestru.
        /// </summary>
        /// <param name="value">Wartość proponowana do konwersji.</param>
        /// <exception cref="InvalidCastException"></exception>
        /// <returns>Obiekt typu określonego przez tablicę rejestru.</returns>
        public static object ConvertToRegistry(object value) {
            if (value == null) throw new ArgumentNullException();
            Type t = value.GetType();
            if (t == typeof(string)) return value;
            if (t == typeof(string[])) return value;
            if (t == typeof(byte[])) return value;
            // byte, ushort and bool are widened to uint so they are stored as DWord numbers; for
            // example, true becomes 1u.
            if (t == typeof(byte)) return Convert.ToUInt32(value);
            if (t == typeof(ushort)) return Convert.ToUInt32(value);
            if (t == typeof(uint)) return Convert.ToUInt32(value);
            if (t == typeof(ulong)) return Convert.ToUInt64(value);
            if (t == typeof(bool)) return Convert.ToUInt32(value);
            if (t == typeof(sbyte)) return BitConverter.GetBytes((short)(sbyte)value);
            if (t == typeof(short)) return BitConverter.GetBytes((short)value);
            // Signed and floating-point types go through BitConverter as byte arrays, so they are
            // stored as Binary values in machine byte order.
            if (t == typeof(int)) return BitConverter.GetBytes((int)value);
            if (t == typeof(long)) return BitConverter.GetBytes((long)value);
            if (t == typeof(float)) return BitConverter.GetBytes((float)value);
            if (t == typeof(double)) return BitConverter.GetBytes((double)value);
            if (t == typeof(decimal)) return DecimalExtensions.GetBytes((decimal)value);
            if (t == typeof(char)) return BitConverter.GetBytes((char)value);
            if (t == typeof(DateTime)) return BitConverter.GetBytes(((DateTime)value).ToBinary());
            // An enum is changed to the type returned by GetTypeFromTypeCode and converted again,
            // so it is stored under that type's branch above.
            if (t.BaseType == typeof(Enum)) return ConvertToRegistry(Convert.ChangeType(value, ((Enum)value).GetTypeFromTypeCode())); 
            throw new InvalidCastException($"Typ {t} nie jest konwertowany do żadnego z typów akceptowanych przez rejestr!");
        }
        
        /// <summary>
        /// Metoda konwertuje obiekt z wartości tablicy rejestru na obiekt dow stępnych typów właściwości.
        /// </summary>
        /// <param name="value">Wartość proponowana do konwersji.</param>
        /// <param name="type">Typ obiektu na jaki chcemy skonwertować wartość.</param>
        /// <exception cref="InvalidCastException"></exception>
        /// <returns>Obiekt typu określonego przez właściwość danych.</returns>
        public static object ConvertFromRegistry(object value, Type type) {
            if (value == null || type == null) throw new ArgumentNullException();
            // A value that already has the target type is returned unchanged, as are strings and
            // arrays, which the registry returns in their stored form.
            if (value.GetType() == type) return value;
            if (type == typeof(string)) return value;
            if (type == typeof(string[])) return value;
            if (type == typeof(byte[])) return value;
            // RegistryKey.GetValue returns DWord data as int and QWord data as long, so Convert
            // brings them back to the property's type.
            if (type == typeof(byte)) return Convert.ToByte(value);
            if (type == typeof(ushort)) return Convert.ToUInt16(value);
            if (type == typeof(uint)) return Convert.ToUInt32(value);
            if (type == typeof(ulong)) return Convert.ToUInt64(value);
            if (type == typeof(bool)) return Convert.ToBoolean(value);
            // Each type from here down expects the byte array written by ConvertToRegistry; any
            // other stored kind fails the cast.
            if (type == typeof(sbyte)) return Convert.ToSByte(BitConverter.ToInt16((byte[])value, 0));
            if (type == typeof(short)) return BitConverter.ToInt16((byte[])value, 0);
            if (type == typeof(int)) return BitConverter.ToInt32((byte[])value, 0);
            if (type == typeof(long)) return BitConverter.ToInt64((byte[])value, 0);
            if (type == typeof(float)) return BitConverter.ToSingle((byte[])value, 0);
            if (type == typeof(double)) return BitConverter.ToDouble((byte[])value, 0);
            if (type == typeof(decimal)) return DecimalExtensions.ToDecimal((byte[])value);
            if (type == typeof(char)) return BitConverter.ToChar((byte[])value, 0);
            if (type == typeof(DateTime)) return DateTime.FromBinary(BitConverter.ToInt64((byte[])value, 0));
            // Takes the field type of the enum's first declared field, converts the stored value
            // to that type, then wraps the result with Enum.ToObject.
            if (type.BaseType == typeof(Enum)) return Enum.ToObject(type, ConvertFromRegistry(value, type.GetTypeInfo().DeclaredFields.FirstOrDefault().FieldType));
            throw new InvalidCastException($"Typ {type} nie jest konwertowany do żadnego z typów ogólnych!");
        }
    }
}
