/*
 * Round-trips text through Base64, using UTF-8 for the bytes in both directions, so the two
 * methods invert each other.
 */
using System;
using System.Text;

namespace BelroVan.Util
{
    /// <summary>
    /// UTF-8 text to and from Base64.
    /// </summary>
    public static class Base64Converter
    {
        public static string ToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string FromBase64(string base64)
        {
            // Malformed Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
