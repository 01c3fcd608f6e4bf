using System;
using System.Security.Cryptography;
using System.Text;

namespace JALRATO.Services
{
    public static class Crypto
    {
        /// <summary>
        /// Base64 text of the MD5 hash (HashMethod.MD5, the first algorithm) of the UTF-8 text.
        /// </summary>
        public static string Hash(string pText)
        {
            return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(pText)));
        }
    }
}
