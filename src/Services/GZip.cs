using JALRATO.Services.UI;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace JALRATO.Services
{
    /// <summary>
    /// Object Compressor
    /// </summary>
    public class GZip
    {
        /// <summary>
        ///  Compresses a string and returns a GZip compressed, Base64 encoded string.
        /// </summary>
        /// <param name="SourceString">String to compress. </param>
        /// <returns></returns>
        public static string Compress(string SourceString)
        {
            // Null or empty text gives an empty string, not compressed output; DeCompress maps
            // empty back to empty.
            if (string.IsNullOrEmpty(SourceString)) return string.Empty;
            byte[] data3 = Encoding.UTF8.GetBytes(SourceString);
            byte[] data4 = GZipCompress(data3);
            return Convert.ToBase64String(data4);
        }

        public static string Compress(byte[] bytes)
        {
            return Convert.ToBase64String(GZipCompress(bytes));
        }

        /// <summary>
        /// Decompresses a string that has been compressed using the <see cref="Compress(string)"/>
        /// method and returns the original, uncompressed string. 
        /// </summary>
        /// <param name="Base64String"></param>
        /// <returns></returns>
        public static string DeCompress(string Base64String)
        {
            if (string.IsNullOrEmpty(Base64String)) return string.Empty;
            string retstr = Base64String;
            // Text without the GZip prefix is taken as not compressed and is returned as it is.
            if (Base64String.IsCompressedString())
            {
                // Bad Base64 or bad GZip data ends here: the error is shown and the input text is
                // returned unchanged.
                try
                {
                    byte[] newData = GZipDecompress(Convert.FromBase64String(Base64String.Trim()));
                    retstr = Encoding.UTF8.GetString(newData);
                }
                catch (Exception e)
                {
                    AlertService.ShowError(e);
                }
            }
            return retstr;
        }

        public static byte[] DeCompress2Bytes(string Base64String)
        {
            byte[] Data = null;
            // Null or empty input, and text without the prefix, give null rather than an empty
            // array.
            if (string.IsNullOrEmpty(Base64String)) return Data;
            try
            {
                if (Base64String.IsCompressedString())
                {
                    byte[] newData = GZipDecompress(Convert.FromBase64String(Base64String.Trim()));
                    return newData;
                }
            }
            catch (Exception e)
            {
                AlertService.ShowError(e);
            }
            return Data;
        }

        internal static byte[] GZipCompress(byte[] data)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (GZipStream stream2 = new GZipStream(stream, CompressionMode.Compress, true))
                    {
                        stream2.Write(data, 0, data.Length);
                        // Closing writes the remaining compressed data and the GZip footer. The
                        // leaveOpen flag keeps the MemoryStream usable for the read below.
                        stream2.Close();
                        stream.Position = 0L;
                        byte[] buffer = new byte[(stream.Length - 1L) + 1L];
                        // A MemoryStream returns all remaining bytes in one Read, so a single call
                        // fills the buffer.
                        stream.Read(buffer, 0, (int)stream.Length);
                        return buffer;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        private static byte[] GZipDecompress(byte[] data)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (GZipStream stream2 = new GZipStream(stream, CompressionMode.Decompress))
                {
                    return Stream2ByteArray(stream2, data.Length);
                }
            }
            catch (Exception)
            {
                // Bad GZip data goes on to the caller, which shows the error.
                throw;
            }
        }

        /// <summary>
        /// Reads until Read returns 0, growing the buffer by dataBlock + 1 on each pass, then trims
        /// it to the bytes read. With dataBlock 100 the buffer is 101 bytes, then 201 holding the
        /// first 101, and so on. A dataBlock of 0 gives an empty array, and an exception, such as
        /// one for bad GZip data, goes on to the caller.
        /// </summary>
        public static byte[] Stream2ByteArray(Stream stream, int dataBlock)
        {
            byte[] Bytes = null;
            int Pos = 0;
            try
            {
                while (true)
                {
                    byte[] Temp = Bytes;
                    Bytes = new byte[(Pos + dataBlock) + 1];
                    if (Temp != null) Array.Copy(Temp, Bytes, Math.Min(Pos + dataBlock + 1, Temp.Length));
                    int c = stream.Read(Bytes, Pos, dataBlock);
                    if (c == 0) break;
                    Pos += c;
                }
                byte[] T = Bytes;
                Bytes = new byte[(Pos - 1) + 1];
                if (T != null) Array.Copy(T, Bytes, Math.Min((Pos - 1) + 1, T.Length));
                return Bytes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string Stream2String(Stream stream)
        {
            // The stream must be seekable. Disposing the StreamReader also disposes the stream.
            stream.Position = 0;
            using (var sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
