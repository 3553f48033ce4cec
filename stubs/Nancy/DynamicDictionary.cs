// Stand-in for Nancy 1.x written for this project (Dradetix): the members its code uses, not Nancy's source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;

namespace Nancy
{
    /// <summary>
    /// Query, form and route values, read as `dict.name` or `dict["name"]` (keys ignore case).
    /// A missing key gives a value without content, which equals null and converts to null/0/false.
    /// </summary>
    public class DynamicDictionary : DynamicObject, IEnumerable<string>
    {
        private readonly Dictionary<string, DynamicDictionaryValue> values =
            new Dictionary<string, DynamicDictionaryValue>(StringComparer.OrdinalIgnoreCase);

        public dynamic this[string name]
        {
            get
            {
                DynamicDictionaryValue v;
                return values.TryGetValue(name ?? "", out v) ? v : new DynamicDictionaryValue(null);
            }
            set { values[name] = value as DynamicDictionaryValue ?? new DynamicDictionaryValue((object)value); }
        }

        public int Count { get { return values.Count; } }
        public IEnumerable<string> Keys { get { return values.Keys; } }
        public bool ContainsKey(string name) { return values.ContainsKey(name); }

        /// <summary>Plain copy: key to the raw value (usually a string).</summary>
        public IDictionary<string, object> ToDictionary()
        {
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in values) d[kv.Key] = kv.Value.Value;
            return d;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            this[binder.Name] = value;
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = this[Convert.ToString(indexes[0], CultureInfo.InvariantCulture)];
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() { return values.Keys; }
        public IEnumerator<string> GetEnumerator() { return values.Keys.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// One value of a DynamicDictionary. Converts implicitly to string, int, long, double, decimal, bool
    /// and DateTime, so that `int id = x.id` and `Apagar(x.id)` (a method taking int) work through the
    /// runtime binder. Empty values convert to null/0/false; a value that cannot be parsed throws
    /// FormatException.
    /// </summary>
    public sealed class DynamicDictionaryValue
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly object value;

        public DynamicDictionaryValue(object value) { this.value = value; }

        public object Value { get { return value; } }
        public bool HasValue { get { return value != null; } }

        public override string ToString() { return value == null ? "" : Convert.ToString(value, Inv); }

        // Text to parse, or null when there is nothing (missing key, empty or blank string).
        private string Text
        {
            get
            {
                var s = value == null ? null : Convert.ToString(value, Inv);
                return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
            }
        }

        // "1,5" and "1.5" both read as 1.5.
        private static string Decimals(string s) { return s.IndexOf('.') < 0 ? s.Replace(',', '.') : s; }

        public static implicit operator string(DynamicDictionaryValue d)
        {
            return d == null || d.value == null ? null : Convert.ToString(d.value, Inv);
        }

        public static implicit operator int(DynamicDictionaryValue d)
        {
            if (d == null || d.Text == null) return 0;
            if (!(d.value is string)) return Convert.ToInt32(d.value, Inv);
            return int.Parse(d.Text, NumberStyles.Integer, Inv);
        }

        public static implicit operator long(DynamicDictionaryValue d)
        {
            if (d == null || d.Text == null) return 0;
            if (!(d.value is string)) return Convert.ToInt64(d.value, Inv);
            return long.Parse(d.Text, NumberStyles.Integer, Inv);
        }

        public static implicit operator double(DynamicDictionaryValue d)
        {
            if (d == null || d.Text == null) return 0;
            if (!(d.value is string)) return Convert.ToDouble(d.value, Inv);
            return double.Parse(Decimals(d.Text), NumberStyles.Float, Inv);
        }

        public static implicit operator decimal(DynamicDictionaryValue d)
        {
            if (d == null || d.Text == null) return 0;
            if (!(d.value is string)) return Convert.ToDecimal(d.value, Inv);
            return decimal.Parse(Decimals(d.Text), NumberStyles.Float, Inv);
        }

        public static implicit operator bool(DynamicDictionaryValue d)
        {
            if (d == null || d.Text == null) return false;
            if (!(d.value is string)) return Convert.ToBoolean(d.value, Inv);
            switch (d.Text.ToLowerInvariant())
            {
                case "true": case "1": case "on": case "yes": return true;
                case "false": case "0": case "off": case "no": return false;
            }
            throw new FormatException("'" + d.Text + "' is not a boolean value.");
        }

        public static implicit operator DateTime(DynamicDictionaryValue d)
        {
            if (d == null || d.Text == null) return default(DateTime);
            if (d.value is DateTime) return (DateTime)d.value;
            DateTime dt;
            if (DateTime.TryParse(d.Text, Inv, DateTimeStyles.None, out dt)) return dt;
            return DateTime.Parse(d.Text, CultureInfo.CurrentCulture);
        }

        // Comparison: a value without content equals null; otherwise compare as the other side's type.
        public static bool operator ==(DynamicDictionaryValue d, object other) { return Same(d, other); }
        public static bool operator !=(DynamicDictionaryValue d, object other) { return !Same(d, other); }
        public static bool operator ==(DynamicDictionaryValue d, string other) { return Same(d, other); }
        public static bool operator !=(DynamicDictionaryValue d, string other) { return !Same(d, other); }

        private static bool Same(DynamicDictionaryValue d, object other)
        {
            var mine = ReferenceEquals(d, null) ? null : d.value;
            var dv = other as DynamicDictionaryValue;
            if (!ReferenceEquals(dv, null)) other = dv.value;
            if (mine == null || other == null) return mine == null && other == null;
            if (other is string || mine.GetType() == other.GetType())
                return string.Equals(Convert.ToString(mine, Inv), Convert.ToString(other, Inv)) || mine.Equals(other);
            try { return Convert.ChangeType(mine, other.GetType(), Inv).Equals(other); }
            catch (Exception) { return false; }
        }

        public override bool Equals(object obj) { return Same(this, obj); }
        public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
    }
}
