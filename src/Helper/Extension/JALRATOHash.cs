/*
 * Extension helpers that turn text into short codes built from Services.Crypto.Hash, and plain
 * UTF-8 Base64 conversion.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JALRATO.Helper.Extension
{
    public static class JALRATOHash
    {
        public static string CRCToBase36(this string theText)
        {
            // Crypto.Hash returns a string, so the string overload of CRC32.ComputeChecksum runs
            // over that hash's UTF-8 bytes.
            return Helper.Transform.Base36.NumberToBase36(JALRATO.Services.CRC32.ComputeChecksum(Services.Crypto.Hash(theText)));
        }

        public static string HashTextToBase36(this string theText)
        {
            // Convert.ToInt64 makes the addition run in long so it cannot overflow int; a hash
            // code of -5 becomes 2147483642 before the Base36 step.
            return Helper.Transform.Base36.NumberToBase36(Services.Crypto.Hash(theText).GetHashCode() + Convert.ToInt64(int.MaxValue));
        }

        public static string HashTextToCode15(this string theText)
        {
            return Str.FitLeft(Services.Crypto.Hash(theText), 15, 'X').Replace("=", "X");
        }

        public static string Hash(string txt) { return Services.Crypto.Hash(txt); }

        /// <summary>
        /// 基本的 Base64 編碼，只做轉碼，適用於 ASCII ⇔ Unicode
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Base64Encode(this string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// 基本的 Base64 解碼，只做轉碼，適用於 Unicode ⇔ ASCII
        /// </summary>
        /// <param name="base64EncodedData"></param>
        /// <returns></returns>
        public static string Base64Decode(string base64EncodedData)
        {
            // Throws FormatException on text that is not valid Base64; unlike Base64Encode, this
            // is not an extension method.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
