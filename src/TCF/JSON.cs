/*
 * Turns a buffer of zero-terminated JSON texts into plain objects using System.Text.Json.
 * ParseSequence cuts the buffer at each zero byte and hands every slice to ToObject, which maps
 * the parsed tree recursively onto dictionaries, lists, strings, long or double, bool and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Teltarex.VsIde.AvrStudio.Services.TargetService.TCF.Protocol
{
    public static class JSON
    {
        /// <summary>
        /// Parses a sequence of JSON values, each ended by a zero byte. Objects come back as
        /// Dictionary&lt;string, object&gt;, arrays as lists, integral numbers as long; malformed
        /// input throws.
        /// </summary>
        public static object[] ParseSequence(byte[] data)
        {
            var values = new List<object>();
            // start marks the first byte of the value being collected; the slice passed to the
            // parser excludes its zero terminator.
            var start = 0;
            for (var i = 0; i < data.Length; i++)
            {
                if (data[i] != 0)
                    continue;
                // For "42\0", i is 2 when the zero is found, so bytes 0..1 are parsed. Two zeros
                // in a row give an empty slice, and the parse throws.
                using (var doc = JsonDocument.Parse(new ReadOnlyMemory<byte>(data, start, i - start)))
                    values.Add(ToObject(doc.RootElement));
                start = i + 1;
            }
            // Bytes after the last zero are never parsed and are rejected here. An empty buffer
            // returns an empty array.
            if (start != data.Length)
                throw new FormatException("JSON value not ended by a zero byte");
            return values.ToArray();
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return e.GetString();
                // 1 becomes a long; 2.5, or an integer beyond the long range, fails TryGetInt64
                // and becomes a double.
                case JsonValueKind.Number: return e.TryGetInt64(out var l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                // JSON null, and any other kind, maps to null.
                default: return null;
            }
        }
    }
}
