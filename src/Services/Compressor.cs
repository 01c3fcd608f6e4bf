/*
 * Extension-method wrappers that forward strings and bytes to GZip, which does the compression and
 * the Base64 conversion.
 */
namespace JALRATO.Services
{
    public static class Compressor
    {
        public static string Decrypt(this string Str)
        {
            return GZip.Compress(Str);
        }

        public static bool IsCompressedString(this string Base64Str)
        {
            if (string.IsNullOrEmpty(Base64Str)) { return false; }
            // Only the prefix is checked, so any string that starts this way counts;
            // GZip.DeCompress uses this test and returns other input unchanged.
            return Base64Str.StartsWith("H4sIA"); //Base64 form of the GZip header.
        }

        public static string Compress(this string Str)
        {
            return GZip.Compress(Str);
        }

        public static string Decompress(this string Base64Str)
        {
            return GZip.DeCompress(Base64Str);
        }

        public static string Compress(this byte[] bytes)
        {
            return GZip.Compress(bytes);
        }

        public static byte[] Decompress2Bytes(this string Base64Str)
        {
            return GZip.DeCompress2Bytes(Base64Str);
        }

    }
}
