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
            return Convert.ToBase64String(GZipCompress(Encoding.UTF8.GetBytes(SourceString)));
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
            // Null or empty input, and text without the prefix, give null rather than an empty
            // array.
            if (string.IsNullOrEmpty(Base64String)) return null;
            try
            {
                if (Base64String.IsCompressedString())
                {
                    return GZipDecompress(Convert.FromBase64String(Base64String.Trim()));
                }
            }
            catch (Exception e)
            {
                AlertService.ShowError(e);
            }
            return null;
        }

        internal static byte[] GZipCompress(byte[] data)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress, true))
                    {
                        zipStream.Write(data, 0, data.Length);
                        // Closing writes the remaining compressed data and the GZip footer. The
                        // leaveOpen flag keeps the MemoryStream usable for the read below.
                        zipStream.Close();
                        stream.Position = 0L;
                        byte[] buffer = new byte[stream.Length];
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
            // Bad GZip data goes on to the caller, which shows the error.
            using (MemoryStream stream = new MemoryStream(data))
            using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Decompress))
            {
                return Stream2ByteArray(zipStream, data.Length);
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
            while (true)
            {
                byte[] previous = Bytes;
                Bytes = new byte[Pos + dataBlock + 1];
                if (previous != null) Array.Copy(previous, Bytes, Math.Min(Pos + dataBlock + 1, previous.Length));
                int read = stream.Read(Bytes, Pos, dataBlock);
                if (read == 0) break;
                Pos += read;
            }
            byte[] filled = Bytes;
            Bytes = new byte[Pos];
            if (filled != null) Array.Copy(filled, Bytes, Math.Min(Pos, filled.Length));
            return Bytes;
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
