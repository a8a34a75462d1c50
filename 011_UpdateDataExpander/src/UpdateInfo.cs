/*
 * Holds the metadata for one update (versions, payload key XML, download URL and a SHA-512 payload
 * hash) and converts it to and from a flat byte record. Serialize writes five UInt16 byte lengths,
 * then the five strings as UTF-16LE in the same order, then the hash. Desirealize reads that
 * record back and returns null if the lengths run past the array. All instances share one static
 * SHA-512 object, which hashes data and also sizes DataHash.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace UpdateDataExpander
{
    public class UpdateInfo
    {
        /// <summary>
        /// Static initializers run in textual order, so Sha exists before HashLength reads it.
        /// HashLength is 512 / 8 = 64, so a new instance starts with 64 zero bytes.
        /// </summary>
        public byte[] DataHash = new byte[HashLength];
        public String DataCryptoKeyXml;
        public String DataSignKeyXml;
        public String RequireVersion;
        public String Version;
        public String UpdateDataURL;

        public static SHA512 Sha = new SHA512Managed();
        public static int HashLength = Sha.HashSize / 8;

        public UpdateInfo()
        {
        }

        /// <summary>
        /// Each ComputeDataHash overload replaces DataHash with a new 64-byte result from the
        /// shared Sha object.
        /// </summary>
        public void ComputeDataHash(byte[] data)
        {
            DataHash = Sha.ComputeHash(data);
        }

        public void ComputeDataHash(byte[] data, int offset, int count)
        {
            DataHash = Sha.ComputeHash(data, offset, count);
        }

        public void ComputeDataHash(Stream inputStream)
        {
            DataHash = Sha.ComputeHash(inputStream);
        }

        // VOffset(2) + VLen(2) + DXKLen(2) + SXKLen(2) + URLLen(2) + RequireVersion(variable)
        // + Version(variable) + DataCryptoKeyXml(variable) + DataSignKeyXml(variable) + UpdateDataURL(variable)
        // + DataHash(DataHash.Length)
        public byte[] Serialize()
        {
            // RequireVersion is the only optional string and is written with length 0 when null.
            // The other four must be non-null, because Encoding.GetBytes throws on a null string.
            byte[] requireVersionData = new byte[0];
            if (RequireVersion != null)
                requireVersionData = Encoding.Unicode.GetBytes(RequireVersion);
            // UTF-16LE uses two bytes per character here, so a Version of "1.0" becomes 6 bytes
            // and a length field of 6.
            byte[] verData = Encoding.Unicode.GetBytes(Version);
            byte[] crpKeyData = Encoding.Unicode.GetBytes(DataCryptoKeyXml);
            byte[] signCrpKeyData = Encoding.Unicode.GetBytes(DataSignKeyXml);
            byte[] updateDataUrlData = Encoding.Unicode.GetBytes(UpdateDataURL);
            // The buffer holds 10 header bytes, the strings, the hash and 2 more bytes that are
            // never written, so it ends in two zeros. Example: strings of 0, 6, 400, 400 and 40
            // bytes give 10 + 846 + 2 + 64 = 922 bytes.
            int vLen = requireVersionData.Length + updateDataUrlData.Length + verData.Length + crpKeyData.Length + signCrpKeyData.Length + sizeof(UInt16) + DataHash.Length;
            byte[] data = new byte[sizeof(UInt16) * 5 + vLen]; // 五个信息长度信息

            int pos = 0;
            // The cast to UInt16 means each encoded string must stay under 65536 bytes to read
            // back correctly.
            BitConverter.GetBytes((UInt16)requireVersionData.Length).CopyTo(data, pos); // offset 0, length 2
            pos += sizeof(UInt16);
            BitConverter.GetBytes((UInt16)verData.Length).CopyTo(data, pos); // offset 2, length 2
            pos += sizeof(UInt16);
            BitConverter.GetBytes((UInt16)crpKeyData.Length).CopyTo(data, pos); // offset 4, length 2
            pos += sizeof(UInt16);
            BitConverter.GetBytes((UInt16)signCrpKeyData.Length).CopyTo(data, pos); // offset 6, length 2
            pos += sizeof(UInt16);
            BitConverter.GetBytes((UInt16)updateDataUrlData.Length).CopyTo(data, pos); // offset 8, length 2
            pos += sizeof(UInt16);
            if (requireVersionData.Length > 0)
            {
                requireVersionData.CopyTo(data, pos);
                pos += requireVersionData.Length;
            }
            verData.CopyTo(data, pos); // offset n, Version.Length
            pos += verData.Length;
            crpKeyData.CopyTo(data, pos); // offset CryptoKeyXml.Length, DataCryptoKeyXml.Length
            pos += crpKeyData.Length;
            signCrpKeyData.CopyTo(data, pos); // offset CryptoKeyXml.Length, DataSignKeyXml.Length
            pos += signCrpKeyData.Length;
            updateDataUrlData.CopyTo(data, pos); // offset DataSignKeyXml.Length, UpdateDataURL.Length
            pos += updateDataUrlData.Length;
            DataHash.CopyTo(data, pos);
            pos += DataHash.Length;

            return data;
        }

        // VOffset(2) + VLen(2) + DXKLen(2) + SXKLen(2) + URLLen(2) + RequireVersion(variable)
        // + Version(variable) + DataCryptoKeyXml(variable) + DataSignKeyXml(variable) + UpdateDataURL(variable)
        // + DataHash(DataHash.Length)
        public static UpdateInfo Desirealize(byte[] infoData)
        {
            // This checks only the 10-byte length header. The strings and the hash are checked
            // further down.
            if (infoData == null || infoData.Length < sizeof(UInt16) * 5) // 所有数据的长度，只是为了防止读取越界
                return null;
            UpdateInfo info = new UpdateInfo();

            int pos = 0;
            int requireVersionLen = BitConverter.ToUInt16(infoData, pos);
            pos += sizeof(UInt16); // offset 0, length 2
            int verLen = BitConverter.ToUInt16(infoData, pos);
            pos += sizeof(UInt16); // offset 2, length 2
            int dxkLen = BitConverter.ToUInt16(infoData, pos);
            pos += sizeof(UInt16); // offset 4, length 2
            int sxkLen = BitConverter.ToUInt16(infoData, pos);
            pos += sizeof(UInt16); // offset 6, length 2
            int urlLen = BitConverter.ToUInt16(infoData, pos);
            pos += sizeof(UInt16); // offset 8, length 2

            // A record is rejected when its five strings would run past the end of the array.
            if (infoData.Length < pos + requireVersionLen + verLen + dxkLen + sxkLen + urlLen)
                return null;

            byte[] buf;
            // A zero length leaves RequireVersion null, so both null and an empty string come back
            // as null. The other strings come back empty instead.
            if (requireVersionLen > 0)
            {
                buf = new byte[requireVersionLen];
                Array.Copy(infoData, pos, buf, 0, requireVersionLen);
                pos += requireVersionLen;
                info.RequireVersion = Encoding.Unicode.GetString(buf);
            }

            buf = new byte[verLen];
            Array.Copy(infoData, pos, buf, 0, verLen);
            pos += verLen;
            info.Version = Encoding.Unicode.GetString(buf); // offset n, versionLen
            buf = new byte[dxkLen];
            Array.Copy(infoData, pos, buf, 0, dxkLen);
            pos += dxkLen;
            info.DataCryptoKeyXml = Encoding.Unicode.GetString(buf); // offset versionLen, cryptoKeyXmLen
            buf = new byte[sxkLen];
            Array.Copy(infoData, pos, buf, 0, sxkLen);
            pos += sxkLen;
            info.DataSignKeyXml = Encoding.Unicode.GetString(buf); // offset cryptoKeyXmLen, signCryptoKeyXmLen
            buf = new byte[urlLen];
            Array.Copy(infoData, pos, buf, 0, urlLen);
            pos += urlLen;
            info.UpdateDataURL = Encoding.Unicode.GetString(buf); // offset signCryptoKeyXmLen, urlLen

            // The hash is copied only when more than HashLength bytes remain. Example: for the
            // 922-byte record above the strings end at 856, and 922 > 920, so it is copied.
            // Otherwise DataHash is null.
            if (infoData.Length > pos + HashLength)
            {
                Array.Copy(infoData, pos, info.DataHash, 0, HashLength);
                pos += HashLength;
            }
            else
            {
                info.DataHash = null;
            }

            return info;
        }
    }
}
