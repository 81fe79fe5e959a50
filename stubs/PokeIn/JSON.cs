// Stand-in for the comet library's script writer (PokeIn.JSON, PokeIn.IVISUALJSON): the
// library can't be had, so this writes the script values its callers ask for.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Web;

namespace PokeIn
{
    /// <summary>
    /// A value that is written into a script as its raw text.
    /// </summary>
    public interface IVISUALJSON
    {
        string AsJsonText();
    }

    /// <summary>
    /// Writes script calls and values.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// The script text of the call name(arg1,arg2,...).
        /// </summary>
        public static string Method(string name, params object[] args)
        {
            StringBuilder s = new StringBuilder(name).Append('(');
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (i > 0) s.Append(',');
                    s.Append(Value(args[i]));
                }
            }
            return s.Append(')').ToString();
        }

        /// <summary>
        /// Escapes text for a quoted script string.
        /// </summary>
        public static string Tidy(string text)
        {
            return HttpUtility.JavaScriptStringEncode(text);
        }

        public static string ArrayTo(string[] items)
        {
            return Value(items);
        }

        internal static string Value(object value)
        {
            if (value == null) return "null";
            if (value is IVISUALJSON) return ((IVISUALJSON)value).AsJsonText();
            if (value is string || value is char) return "\"" + Tidy(value.ToString()) + "\"";
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is IFormattable && !(value is Enum) && !(value is DateTime))
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            if (value is IDictionary)
            {
                StringBuilder s = new StringBuilder("{");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (s.Length > 1) s.Append(',');
                    s.Append(Value(entry.Key.ToString())).Append(':').Append(Value(entry.Value));
                }
                return s.Append('}').ToString();
            }
            if (value is IEnumerable)
            {
                StringBuilder s = new StringBuilder("[");
                foreach (object item in (IEnumerable)value)
                {
                    if (s.Length > 1) s.Append(',');
                    s.Append(Value(item));
                }
                return s.Append(']').ToString();
            }
            return "\"" + Tidy(value.ToString()) + "\"";
        }
    }
}
