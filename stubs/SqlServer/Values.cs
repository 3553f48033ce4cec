// Part of the SQL Server stand-in: turns a value read from PostgreSQL into the .NET type a caller
// asks for (smallint bit columns into bool, bigint counts into int, numeric into double…).
// Shared by the SubSonic and InovarMais.Core stand-ins.
using System;
using System.Globalization;

namespace SqlServer
{
    internal static class Values
    {
        /// <summary>v as T; def when v is null, DBNull or cannot be converted.</summary>
        public static T To<T>(object v, T def)
        {
            object r;
            return TryConvert(v, typeof(T), out r) ? (T)r : def;
        }

        public static bool TryConvert(object v, Type type, out object result)
        {
            result = null;
            if (v == null || v is DBNull) return false;
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(v)) { result = v; return true; }
            try
            {
                string s = v as string;
                if (t.IsEnum)
                    result = s != null ? Enum.Parse(t, s, true) : Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
                else if (t == typeof(bool))
                {
                    if (s == null) result = Convert.ToDecimal(v, CultureInfo.InvariantCulture) != 0;
                    else if (s.Trim() == "1" || s.Trim() == "0") result = s.Trim() == "1";
                    else result = bool.Parse(s.Trim());
                }
                else if (t == typeof(string))
                    result = Convert.ToString(v, CultureInfo.InvariantCulture);
                else if (t == typeof(Guid))
                    result = s != null ? Guid.Parse(s) : new Guid((byte[])v);
                else if (s != null && IsNumber(t))
                {
                    // A number kept as text: invariant form first, then the current culture's ("1,5").
                    try { result = Convert.ChangeType(s.Trim(), t, CultureInfo.InvariantCulture); }
                    catch (FormatException) { result = Convert.ChangeType(s.Trim(), t, CultureInfo.CurrentCulture); }
                }
                else
                    result = Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                result = null;
                return false;
            }
        }

        private static bool IsNumber(Type t)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
