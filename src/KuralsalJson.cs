/*
 * Turns a value tree into one compact JSON string by recursion: Yaz owns the buffer, Ekle picks a
 * form from the runtime type, and Metin quotes every string, keys included. Because keys are
 * sorted and nothing else varies, equal content gives equal text whatever order a dictionary holds
 * it in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// İmzalanan alanların kuralsal JSON biçimi: anahtarlar sıralı (sıra numarasına göre),
    /// boşluksuz, yalnız JSON'un gerektirdiği kaçışlar.
    /// </summary>
    public static class KuralsalJson
    {
        public static string Yaz(object o)
        {
            StringBuilder sb = new StringBuilder();
            Ekle(sb, o);
            return sb.ToString();
        }

        private static void Ekle(StringBuilder sb, object o)
        {
            // null is accepted at any depth, including dictionary values and list items.
            if (o == null) { sb.Append("null"); return; }
            // Strings are tested before IEnumerable, which they implement; otherwise they would
            // come out as arrays of characters.
            if (o is string) { Metin(sb, (string)o); return; }
            // bool needs its own branch because Convert.ToString would give "True" with a capital.
            if (o is bool) { sb.Append((bool)o ? "true" : "false"); return; }
            // Dictionaries are tested before IEnumerable too, since they are enumerable and would
            // otherwise be written as a list of their entries.
            IDictionary d = o as IDictionary;
            if (d != null)
            {
                // Ordinal order compares UTF-16 code units, so "B" comes before "a" whatever the
                // current culture says.
                List<string> anahtarlar = new List<string>();
                foreach (object k in d.Keys) anahtarlar.Add(Convert.ToString(k, CultureInfo.InvariantCulture));
                anahtarlar.Sort(StringComparer.Ordinal);
                sb.Append('{');
                for (int i = 0; i < anahtarlar.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    Metin(sb, anahtarlar[i]);
                    sb.Append(':');
                    Ekle(sb, d[anahtarlar[i]]);
                }
                sb.Append('}');
                return;
            }
            IEnumerable e = o as IEnumerable;
            if (e != null)
            {
                sb.Append('[');
                bool ilk = true;
                foreach (object x in e)
                {
                    if (!ilk) sb.Append(',');
                    ilk = false;
                    Ekle(sb, x);
                }
                sb.Append(']');
                return;
            }
            // Numbers (int, long, decimal, double) in the invariant culture: 1.5 stays "1.5".
            sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
        }

        private static void Metin(StringBuilder sb, string s)
        {
            sb.Append('"');
            // Characters are UTF-16 units, so a surrogate pair passes through as its two halves,
            // unchanged.
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        // Other control characters become \u00xx; everything else, non-ASCII
                        // included, is written as it is.
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
