/*
 * Converts objects to and from Base64 text by writing them with DataContractSerializer and
 * Base64-encoding the resulting bytes. SerializeObject and DeserializeObject are only inverses
 * when both use the same T, since each builds its serializer from typeof(T). DeserializeString
 * decodes Base64 straight to UTF-8 text without a serializer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace JALRATO.Services
{
    public static class Base64Serializer
    {
        #region Serialization
        public static string SerializeObject<T>(T oObject)
        {
            // A null object becomes an empty string, which DeserializeObject turns back into
            // default(T), so null round-trips.
            if (oObject == null)
            {
                return string.Empty;
            }

            DataContractSerializer objSerializer = new DataContractSerializer(typeof(T));
            MemoryStream objMemoryStream = new MemoryStream();

            try
            {
                objSerializer.WriteObject(objMemoryStream, oObject);
                return Convert.ToBase64String(objMemoryStream.ToArray());
            }
            catch (Exception)
            {
                // Write failures are swallowed, so an empty result can mean either null input or a
                // failed write.
                return string.Empty;
            }
            finally
            {
                objMemoryStream.Close();
            }
        }
        #endregion

        #region Deserialize
        public static T DeserializeObject<T>(string Base64Str)
        {
            if (string.IsNullOrEmpty(Base64Str))
            {
                return default(T);
            }

            DataContractSerializer objSerializer = new DataContractSerializer(typeof(T));
            // Malformed Base64 throws a FormatException here, before the try block.
            MemoryStream objMemoryStream = new MemoryStream(Convert.FromBase64String(Base64Str));

            try
            {
                // Read errors are not caught; the finally block only closes the stream.
                return (T)objSerializer.ReadObject(objMemoryStream);
            }
            finally
            {
                if (objMemoryStream != null)
                {
                    objMemoryStream.Close();
                }
            }
        }

        public static string DeserializeString(string Base64Str)
        {
            if (string.IsNullOrEmpty(Base64Str))
            {
                // Empty input gives null, not an empty string.
                return null;
            }

            byte[] bytes = Convert.FromBase64String(Base64Str);
            return Encoding.UTF8.GetString(bytes);
        }
        #endregion
    }
}
