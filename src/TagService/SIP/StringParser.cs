/*
 * Extracts one SIP field value from a reply by its two-letter id. The value runs either for a
 * given fixed length or up to the next '|'.
 */
using System;

namespace TagService.SIP
{
    internal static class StringParser
    {
        /// <summary>
        /// Parse a string
        /// </summary>
        /// <param name="data">string</param>
        /// <param name="fieldId">field</param>
        /// <param name="fieldLen"></param>
        /// <returns></returns>
        public static string GetField(string data, string fieldId, int fieldLen = 0)
        {
            // The id is searched after a '|' first, so the same two letters inside another field's
            // value are not taken. The bare id is the fallback, for a field with no '|' before it.
            fieldId = '|' + fieldId;

            var fieldIdIndex = data.IndexOf(fieldId, StringComparison.Ordinal);
            if (fieldIdIndex < 0)
            {
                fieldId = fieldId.Remove(0, 1);
                fieldIdIndex = data.IndexOf(fieldId, StringComparison.Ordinal);
            }

            if (fieldIdIndex < 0)
            {
                return "";
            }

            fieldIdIndex += fieldId.Length;
            int terminatorIndex = 0;

            string dataCut = data.Substring(fieldIdIndex);

            // adjust length
            if (fieldLen > 0)
            {
                terminatorIndex = fieldIdIndex + fieldLen;
            }
            else
            {
                // Полна длина если не указана
                terminatorIndex = dataCut.IndexOf('|');
            }

            // Забираем строку
            if (terminatorIndex >= 0)
            {
                // Example: in 64...|AEIvan|BF..., GetField(data, "AE") cuts to Ivan|BF... and
                // returns Ivan. A variable-length field at the very end with no closing '|'
                // returns an empty string.
                return dataCut.Substring(0, (fieldLen == 0) ? terminatorIndex : fieldLen);
            }

            return "";
        }
    }
}
