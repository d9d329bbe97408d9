using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace FENLEREN.Utils
{
	/// <summary>
	/// Stores and loads data in a binary file
	/// </summary>
	public class SecureStorage
	{
		private const int kVersionNumber = 1;

        /// <summary>
        /// Load matches these exact byte values, so changing them makes existing files unreadable.
        /// </summary>
        private const byte kHeaderRecord = 0;
        private const byte kStringRecord = 6;
        private const byte kNullRecord = 10;
        private const byte kEndRecord = 11;

        /// <summary>
        /// Save the specified JSON data to the specified file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="jsonData"></param>
        public static void Save(string filename, string jsonData)
        {
            // get the file path
            string fullPath = GetFullPath(filename);

            // write the header, the string record and the end record
            using (BinaryWriter writer = new BinaryWriter(File.Create(fullPath), Encoding.UTF8))
            {
                // Header is one type byte then four Int32 values, 17 bytes in all; Load skips the
                // 16 bytes after the type byte.
                writer.Write(kHeaderRecord);
                writer.Write(1);
                writer.Write(-1);
                writer.Write(1);
                writer.Write(0);

                // null is stored as its own record so Load can return null rather than an empty
                // string.
                if (jsonData != null)
                {
                    writer.Write(kStringRecord);
                    // Int32 before the string; Load reads and discards it.
                    writer.Write(1);
                    // Write(string) prefixes the UTF-8 byte length as a 7-bit encoded integer, the
                    // form ReadString expects.
                    writer.Write(jsonData);
                }
                else
                    writer.Write(kNullRecord);

                writer.Write(kEndRecord);
            }
        }

        /// <summary>
        /// Loads the specified file, returns an empty string if file is not found
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string Load(string filename)
        {
            string path = GetFullPath(filename);
            // Open the file
            if (File.Exists(path))
            {
                using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open), Encoding.UTF8))
                {
                    // skip the header record
                    if (reader.ReadByte() != kHeaderRecord)
                        return "";
                    // The four Int32 header values written by Save.
                    reader.ReadBytes(16);

                    byte recordType = reader.ReadByte();
                    // Load returns null, "" or the JSON; a caller comparing only with "" passes
                    // null on as data.
                    if (recordType == kNullRecord)
                        return null;
                    if (recordType != kStringRecord)
                        return "";

                    reader.ReadInt32();
                    string json = reader.ReadString();

                    return json;
                }
            }
            // A missing file reads as an empty string, the same as a malformed header.
            return "";
        }

        /// <summary>
        /// Gets the path to save data.
        /// Changeable later
        /// </summary>
        /// <returns>The path.</returns>
        /// <param name="filename">Filename.</param>
        private static string GetFullPath(string filename)
        {
            // persistentDataPath keeps files between runs of the application.
            return Application.persistentDataPath + "/" + filename;
        }

        /// <summary>
        /// Encrypt the specified string toEncrypt.
        /// </summary>
        /// <param name="toEncrypt">To encrypt.</param>
        public static string Encrypt(string toEncrypt)
        {
            byte[] key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = key;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            // Base64 so the encrypted bytes can be kept as text and fed to Decrypt.
            return System.Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Decrypt the specified string toDecrypt.
        /// </summary>
        /// <param name="toDecrypt">To decrypt.</param>
        public static string Decrypt(string toDecrypt)
        {
            // Must use the same key, mode and padding as Encrypt; input that is not valid Base64
            // throws FormatException.
            byte[] key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");
            byte[] toEncryptArray = System.Convert.FromBase64String(toDecrypt);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = key;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);
        }
    }
}
