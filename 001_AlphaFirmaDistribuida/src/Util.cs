/*
 * Helpers that move whole files to and from memory streams, and that compute the Base64 SHA-1 text
 * used as the control hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alpha.Util.Log;
using System.Security.Cryptography;
using System.IO;

namespace Alpha.FirmaDistribuida
{
    public static class Util
    {
        /// <summary>
        /// After CopyTo, the returned stream's Position is at its end; callers must reset it to
        /// zero before reading.
        /// </summary>
        public static MemoryStream getMemoryStream(string fullpath)
        {
            MemoryStream ms = new MemoryStream();
            using (FileStream file = File.OpenRead(fullpath))
            {
                file.CopyTo(ms);
            }
            return ms;
        }
        /// <summary>
        /// Writes the whole buffer whatever the stream's Position is; FileMode.Create replaces any
        /// existing file.
        /// </summary>
        public static void saveMemoryStream(MemoryStream ms, string fullpaht)
        {
            using (FileStream file = new FileStream(fullpaht, FileMode.Create, System.IO.FileAccess.Write))
            {
                byte[] bytes = ms.ToArray();
                file.Write(bytes, 0, bytes.Length);
                file.Close();
            }
        }

        /// <summary>
        /// The UTF-16 bytes of the text are hashed. The 20 hash bytes become a string through the
        /// platform default encoding, then ASCII bytes, then Base64, so the result depends on that
        /// default encoding.
        /// </summary>
        public static string getHashSha1(string texto)
        {
            SHA1Managed sha1 = new SHA1Managed();
            UnicodeEncoding encoding = new UnicodeEncoding();

            byte[] constBuffer = encoding.GetBytes(texto);
            byte[] hashBuffer = sha1.ComputeHash(constBuffer);

            string hashText = Encoding.Default.GetString(hashBuffer);
            return encodeStringToBase64(hashText);
        }
        /// <summary>
        /// Returns null instead of throwing when encoding fails.
        /// </summary>
        public static string encodeStringToBase64(string toEncode)
        {
            try
            {
                var toEncodeAsBytes = System.Text.ASCIIEncoding.ASCII.GetBytes(toEncode);
                return System.Convert.ToBase64String(toEncodeAsBytes);
            }
            catch
            {
                return null;
            }
        }
    }

}
