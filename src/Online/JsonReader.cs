using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BellaRia
{
    /// <summary>
    /// A small JSON reader for the answers of the online services. Objects become
    /// Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, numbers double, and true/false/null
    /// bool and null.
    /// </summary>
    public static class JsonReader
    {
        /// <summary>
        /// Parses one JSON value; throws FormatException on malformed text.
        /// </summary>
        public static object Parse(string json)
        {
            int pos = 0;
            object value = ReadValue(json, ref pos);
            SkipWhite(json, ref pos);
            if (pos != json.Length)
            {
                throw new FormatException("Unexpected text at " + pos);
            }
            return value;
        }

        /// <summary>
        /// Member of an object as a string; numbers are given in invariant form, a missing member
        /// or null gives null.
        /// </summary>
        public static string GetString(Dictionary<string, object> obj, string name)
        {
            object value;
            if (obj == null || !obj.TryGetValue(name, out value) || value == null)
            {
                return null;
            }
            return AsString(value);
        }

        /// <summary>
        /// A value as a string; numbers in invariant form, null stays null.
        /// </summary>
        public static string AsString(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is double)
            {
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        /// <summary>
        /// A value as a number: numbers, numeric strings and booleans (1/0); otherwise the default.
        /// </summary>
        public static double AsDouble(object value, double defaultValue)
        {
            double result;
            if (value is double)
            {
                return (double)value;
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is string && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Member of an object as a number, or the default when missing or not numeric.
        /// </summary>
        public static double GetDouble(Dictionary<string, object> obj, string name, double defaultValue)
        {
            object value;
            if (obj == null || !obj.TryGetValue(name, out value))
            {
                return defaultValue;
            }
            return AsDouble(value, defaultValue);
        }

        private static void SkipWhite(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
        }

        private static object ReadValue(string s, ref int pos)
        {
            SkipWhite(s, ref pos);
            if (pos >= s.Length)
            {
                throw new FormatException("Unexpected end of JSON");
            }
            char c = s[pos];
            if (c == '{')
            {
                var obj = new Dictionary<string, object>();
                pos++;
                SkipWhite(s, ref pos);
                if (pos < s.Length && s[pos] == '}')
                {
                    pos++;
                    return obj;
                }
                while (true)
                {
                    SkipWhite(s, ref pos);
                    string key = ReadString(s, ref pos);
                    SkipWhite(s, ref pos);
                    Expect(s, ref pos, ':');
                    obj[key] = ReadValue(s, ref pos);
                    SkipWhite(s, ref pos);
                    if (pos < s.Length && s[pos] == ',')
                    {
                        pos++;
                        continue;
                    }
                    Expect(s, ref pos, '}');
                    return obj;
                }
            }
            if (c == '[')
            {
                var list = new List<object>();
                pos++;
                SkipWhite(s, ref pos);
                if (pos < s.Length && s[pos] == ']')
                {
                    pos++;
                    return list;
                }
                while (true)
                {
                    list.Add(ReadValue(s, ref pos));
                    SkipWhite(s, ref pos);
                    if (pos < s.Length && s[pos] == ',')
                    {
                        pos++;
                        continue;
                    }
                    Expect(s, ref pos, ']');
                    return list;
                }
            }
            if (c == '"')
            {
                return ReadString(s, ref pos);
            }
            if (string.CompareOrdinal(s, pos, "true", 0, 4) == 0)
            {
                pos += 4;
                return true;
            }
            if (string.CompareOrdinal(s, pos, "false", 0, 5) == 0)
            {
                pos += 5;
                return false;
            }
            if (string.CompareOrdinal(s, pos, "null", 0, 4) == 0)
            {
                pos += 4;
                return null;
            }
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0)
            {
                pos++;
            }
            double number;
            if (pos == start || !double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("Bad JSON value at " + start);
            }
            return number;
        }

        private static void Expect(string s, ref int pos, char c)
        {
            if (pos >= s.Length || s[pos] != c)
            {
                throw new FormatException("Expected '" + c + "' at " + pos);
            }
            pos++;
        }

        private static string ReadString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            var sb = new StringBuilder();
            while (pos < s.Length && s[pos] != '"')
            {
                char c = s[pos++];
                if (c == '\\' && pos < s.Length)
                {
                    char e = s[pos++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'r': sb.Append('\r'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            sb.Append((char)Convert.ToInt32(s.Substring(pos, 4), 16));
                            pos += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            Expect(s, ref pos, '"');
            return sb.ToString();
        }
    }
}
