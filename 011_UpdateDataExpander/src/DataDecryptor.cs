/*
 * Verifies and decrypts update packages, read from a file or a byte array, whose RSA-encrypted
 * info block carries the AES key and IV. A caller first installs two RSA keys with SetRsa or
 * SetRsaWithKeyXml: Rsa decrypts the info block and SignRsa checks its signature. ReadHeader
 * parses the length header, checks the signature and a SHA-512 hash over the encrypted payload,
 * then loads the AES key and IV into the shared Rijndael object and records the payload length.
 * The Decrypto overloads call ReadHeader first and then pass dataLength payload bytes through that
 * object's decryptor.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

namespace UpdateDataExpander
{
    public class DataDecryptor
    {
        private RNGCryptoServiceProvider rng;
        private SHA512 sha;
        private Rijndael aes;

        /// <summary>
        /// Minimum RSA key size in bits. It is a mutable static, so changing it changes the check
        /// in every instance.
        /// </summary>
        public static int DefaultRSAKeySize = 2048;

        public RSACryptoServiceProvider Rsa { get; private set; }
        /// <summary>
        /// The constructor leaves this null, so one of the two setters must succeed before
        /// ReadHeader calls SignRsa.VerifyData.
        /// </summary>
        public RSACryptoServiceProvider SignRsa { get; private set; }

        /// <summary>
        /// Both lengths are set by the latest ReadHeader. The Decrypto overloads then send exactly
        /// dataLength bytes to the decryptor.
        /// </summary>
        private UInt16 infoLength;
        private Int32 dataLength;

        public DataDecryptor()
        {
            rng = new RNGCryptoServiceProvider();
            sha = new SHA512Managed();
            aes = new RijndaelManaged();
            // With a 256-bit block the IV read from the header must be 32 bytes, because the IV
            // setter rejects any other length.
            aes.BlockSize = 256;
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // This is a new random key pair that matches no package, so a setter must replace it
            // before any decryption can succeed.
            Rsa = new RSACryptoServiceProvider(DefaultRSAKeySize);
        }

        // 获取包含暗号学强度的随机数序列。
        public void GetRand(ref byte[] buf)
        {
            rng.GetBytes(buf);
        }

        // 返回指定大小的，包含暗号学强度的随机数序列。
        public byte[] GetRand(int len)
        {
            byte[] data = new byte[len];
            GetRand(ref data);
            return data;
        }

        // 使用给定的Rsa解密器和签名解密器。
        public Boolean SetRsa(RSACryptoServiceProvider rsa, RSACryptoServiceProvider signRsa)
        {
            // Nothing is assigned until both checks pass, so a false return leaves Rsa and SignRsa
            // unchanged.
            if (rsa == null || rsa.KeySize < DefaultRSAKeySize)
                return false;
            if (signRsa == null || signRsa.KeySize < DefaultRSAKeySize)
                return false;
            Rsa = rsa;
            SignRsa = signRsa;
            return true;
        }

        // 使用包含密钥的XML文件配置Rsa、签名Rsa解密器。
        public Boolean SetRsaWithKeyXml(String keyXml, String signKeyXml)
        {
            if (keyXml == null || signKeyXml == null)
                return false;
            RSACryptoServiceProvider rsa, signRsa;
            rsa = new RSACryptoServiceProvider(DefaultRSAKeySize);
            // FromXmlString replaces the key requested above, so KeySize reports the imported key.
            // A 1024-bit key returns false, while malformed XML throws.
            rsa.FromXmlString(keyXml);
            if (rsa.KeySize < DefaultRSAKeySize)
                return false;
            signRsa = new RSACryptoServiceProvider(DefaultRSAKeySize);
            signRsa.FromXmlString(signKeyXml);
            if (signRsa.KeySize < DefaultRSAKeySize)
                return false;
            Rsa = rsa;
            SignRsa = signRsa;
            return true;
        }

        // 读取文件头并且解密AES和文件签名密钥，设置这些信息，读取指针停留在文件数据块起始位置。
        public Boolean ReadHeader(ref FileStream fs)
        {
            // Layout: a UInt16 signature length, a UInt16 info length and an Int32 payload length
            // (8 bytes in BitConverter byte order). Then come the signature, the encrypted info
            // block and the encrypted payload.
            if (fs == null || !fs.CanRead)
                return false;
            // 最小可能的头部，是两个UInt16与一个Int32长，就是文件数据那么长。
            if (fs.Length < sizeof(UInt16) * 2 + sizeof(Int32))
                return false;

            // 支持的最大块大小
            byte[] buf = new byte[65536];

            // 先读经过数字签名阶段后的签名密钥长度
            fs.Read(buf, 0, sizeof(UInt16));
            UInt16 signDataLen = BitConverter.ToUInt16(buf, 0);
            // 再读加密且签名后的信息块长度
            fs.Read(buf, 0, sizeof(UInt16));
            infoLength = BitConverter.ToUInt16(buf, 0);
            // 最后读加密后的数据长度
            fs.Read(buf, 0, sizeof(Int32));
            dataLength = BitConverter.ToInt32(buf, 0);

            if (signDataLen <= 0 || infoLength <= 0 || dataLength <= 0)
                return false;

            // The whole package must fit after the header. Example: a 256-byte signature, 256-byte
            // info block and 1000-byte payload need at least 8 + 256 + 256 + 1000 = 1520 bytes.
            if (fs.Length < fs.Position + signDataLen + infoLength + dataLength)
                return false;

            // 再读签名数据
            byte[] signature = new byte[signDataLen];
            fs.Read(signature, 0, signDataLen);

            // 随后这部分的信息就可以被验证用户的数字签名，然后验证完成后，这部分信息再加密。
            Int64 encrpyteInfoBlockStartPos = fs.Position;
            // 读加密且签名的文件信息数据块
            byte[] encInfoData = new byte[infoLength];
            fs.Read(encInfoData, 0, infoLength);
            // 解密出来的结果
            byte[] result = Rsa.Decrypt(encInfoData, false);
            // The decrypted block begins with six UInt16 fields (12 bytes): the verify data offset
            // and length, then the lengths of the hash, the file sign key, the IV and the AES key.
            if (result.Length < sizeof(UInt16) * 6)
                return false;

            int pos = 0;
            UInt16 verifyDataOffset = BitConverter.ToUInt16(result, pos);
            pos += sizeof(UInt16);
            UInt16 verifyDataLen = BitConverter.ToUInt16(result, pos);
            pos += sizeof(UInt16);
            UInt16 signDataHashLen = BitConverter.ToUInt16(result, pos);
            pos += sizeof(UInt16);
            UInt16 fileSignKeyLen = BitConverter.ToUInt16(result, pos);
            pos += sizeof(UInt16);
            UInt16 ivLen = BitConverter.ToUInt16(result, pos);
            pos += sizeof(UInt16);
            UInt16 aesKeyLen = BitConverter.ToUInt16(result, pos);
            pos += sizeof(UInt16);

            // The variable fields are read one after another starting at verifyDataOffset: verify
            // data, hash, file sign key, IV, then AES key.
            pos = verifyDataOffset;
            // 验证数据块的格式: verifyData = signData + encryptedFileInfoData
            byte[] verifyData = new byte[verifyDataLen + infoLength];
            Array.Copy(result, pos, verifyData, 0, verifyDataLen);
            Array.Copy(encInfoData, 0, verifyData, verifyDataLen, infoLength);
            // The SHA-1 signature covers the verify data followed by the still-encrypted info
            // block, so a change to either one fails here.
            if (!SignRsa.VerifyData(verifyData, new SHA1CryptoServiceProvider(), signature))
                return false;
            verifyData = null;

            pos += verifyDataLen;
            byte[] signDataHash = new byte[signDataHashLen];
            Array.Copy(result, pos, signDataHash, 0, signDataHashLen);
            pos += signDataHashLen;
            // 签名密钥与加密的文件数据一起写入临时文件，再验证其散列值
            String tempPath = Path.GetTempFileName();
            FileStream tempFs = new FileStream(tempPath, FileMode.Create);
            tempFs.Write(result, pos, fileSignKeyLen);
            fs.Seek(encrpyteInfoBlockStartPos + infoLength, SeekOrigin.Begin);
            int readTotal = 0;
            // The loop copies exactly dataLength bytes by clipping the last read. Example: with a
            // dataLength of 70000 it copies 65536 bytes and then 4464.
            while (readTotal < dataLength)
            {
                int readLen = fs.Read(buf, 0, buf.Length);
                if (readLen < 1)
                    break;
                if (readTotal + readLen > dataLength)
                    readLen = dataLength - readTotal;
                tempFs.Write(buf, 0, readLen);
                readTotal += readLen;
            }
            tempFs.Seek(0, SeekOrigin.Begin);
            Boolean hashMatched = sha.ComputeHash(tempFs).SequenceEqual(signDataHash);
            tempFs.Close();
            // The file is deleted before the result is checked, so it is removed on a mismatch
            // too.
            File.Delete(tempPath);
            if (!hashMatched)
                return false;
            pos += fileSignKeyLen;
            byte[] iv = new byte[ivLen]; // AES解密初始化向量
            Array.Copy(result, pos, iv, 0, ivLen);
            pos += ivLen;
            aes.IV = iv;
            byte[] aesKey = new byte[aesKeyLen]; // AES解密密钥
            Array.Copy(result, pos, aesKey, 0, aesKeyLen);
            pos += aesKeyLen;
            // The Key setter takes 16, 24 or 32 bytes and sets KeySize to match. The Key and IV
            // stay on the shared aes object for the next CreateDecryptor.
            aes.Key = aesKey;

            // 回到加密的文件数据起始位置
            fs.Seek(encrpyteInfoBlockStartPos + infoLength, SeekOrigin.Begin);

            return true;
        }

        /// <summary>
        /// This overload works on an array, and pos is both input and output: parsing starts at
        /// pos, and on success pos ends at the payload start. This class's callers pass 0.
        /// </summary>
        public Boolean ReadHeader(byte[] inData, ref int pos)
        {
            if (inData.Length < sizeof(UInt16) * 2 + sizeof(Int32)) // 最小可能的头部
                return false;

            // 先读经过数字签名阶段后的签名密钥长度
            UInt16 signDataLen = BitConverter.ToUInt16(inData, pos);
            pos += sizeof(UInt16);
            // 再读加密且签名后的信息块长度
            infoLength = BitConverter.ToUInt16(inData, pos);
            pos += sizeof(UInt16);
            // 最后读加密后的数据长度
            dataLength = BitConverter.ToInt32(inData, pos);
            pos += sizeof(Int32);

            if (signDataLen <= 0 || infoLength <= 0 || dataLength <= 0)
                return false;

            if (inData.Length < pos + signDataLen + infoLength + dataLength)
                return false;

            // 再读签名数据
            byte[] signature = new byte[signDataLen];
            Array.Copy(inData, pos, signature, 0, signDataLen);
            pos += signDataLen;

            // 随后这部分的信息就可以被验证用户的数字签名，然后验证完成后，这部分信息再加密。
            // 读加密且签名的文件信息数据块
            byte[] encInfoData = new byte[infoLength];
            Array.Copy(inData, pos, encInfoData, 0, infoLength);
            // 解密出来的结果
            byte[] result = Rsa.Decrypt(encInfoData, false);
            if (result.Length < sizeof(UInt16) * 6)
                return false;

            int j = 0;
            UInt16 verifyDataOffset = BitConverter.ToUInt16(result, j);
            j += sizeof(UInt16);
            UInt16 verifyDataLen = BitConverter.ToUInt16(result, j);
            j += sizeof(UInt16);
            UInt16 signDataHashLen = BitConverter.ToUInt16(result, j);
            j += sizeof(UInt16);
            UInt16 fileSignKeyLen = BitConverter.ToUInt16(result, j);
            j += sizeof(UInt16);
            UInt16 ivLen = BitConverter.ToUInt16(result, j);
            j += sizeof(UInt16);
            UInt16 aesKeyLen = BitConverter.ToUInt16(result, j);
            j += sizeof(UInt16);

            j = verifyDataOffset;
            // 验证数据块的格式: verifyData = signData + encryptedFileInfoData
            byte[] verifyData = new byte[verifyDataLen + infoLength];
            Array.Copy(result, j, verifyData, 0, verifyDataLen);
            Array.Copy(encInfoData, 0, verifyData, verifyDataLen, infoLength);
            if (!SignRsa.VerifyData(verifyData, new SHA1CryptoServiceProvider(), signature))
                return false;

            j += verifyDataLen;
            byte[] signDataHash = new byte[signDataHashLen];
            Array.Copy(result, j, signDataHash, 0, signDataHashLen);
            j += signDataHashLen;
            // 签名密钥与加密的文件数据一起验证散列值
            byte[] signedData = new byte[fileSignKeyLen + dataLength];
            Array.Copy(result, j, signedData, 0, fileSignKeyLen);
            // pos still points at the info block here, so pos + infoLength is where the payload
            // starts.
            Array.Copy(inData, pos + infoLength, signedData, fileSignKeyLen, dataLength);
            if (!sha.ComputeHash(signedData).SequenceEqual(signDataHash))
                return false;
            j += fileSignKeyLen;
            byte[] iv = new byte[ivLen]; // AES解密初始化向量
            Array.Copy(result, j, iv, 0, ivLen);
            j += ivLen;
            aes.IV = iv;
            byte[] aesKey = new byte[aesKeyLen]; // AES解密密钥
            Array.Copy(result, j, aesKey, 0, aesKeyLen);
            j += aesKeyLen;
            aes.Key = aesKey;

            // 回到加密的文件数据起始位置
            pos += infoLength;
            return true;
        }

        // 从dataPath获取原始数据，解密到path。
        public FileStream Decrypto(String dataPath, String path)
        {
            // On success the output stream is returned still open, and the caller must close it.
            // Any exception, including one from ReadHeader, is caught and returns null.
            FileStream outFs = null;
            FileStream inFs = null;
            try
            {
                inFs = new FileStream(dataPath, FileMode.Open);
                if (inFs == null)
                    return null;
                if (!ReadHeader(ref inFs)) // 读取文件头
                {
                    if (inFs != null)
                        inFs.Close();
                    inFs = null;
                    return null;
                }

                // 支持的最大块大小
                byte[] data = new byte[65536];

                outFs = new FileStream(path, FileMode.Create);
                CryptoStream cs = new CryptoStream(outFs, aes.CreateDecryptor(), CryptoStreamMode.Write);
                int p = 0;
                while (p < dataLength)
                {
                    int l = Math.Min(data.Length, dataLength - p);
                    l = inFs.Read(data, 0, l);
                    if (l < 1)
                        break;
                    cs.Write(data, 0, l);
                    p += l;
                }

                // The final block removes the PKCS7 padding. A bad padding check throws here and
                // lands in the catch.
                cs.FlushFinalBlock();

                inFs.Close();
                inFs = null;
                data = null;
            }
            catch (Exception)
            {
                if (inFs != null)
                    inFs.Close();
                if (outFs != null)
                    outFs.Close();
                outFs = null;
            }

            return outFs;
        }
        
        // 从inData中的原始数据，解密到path。
        public FileStream Decrypto(byte[] inData, String path)
        {
            // ReadHeader runs outside the try, so its exceptions (such as a failed RSA decrypt)
            // reach the caller instead of becoming null.
            int pos = 0;
            if (!ReadHeader(inData, ref pos))
                return null;

            FileStream outFs = null;
            try
            {
                outFs = new FileStream(path, FileMode.Create);
                CryptoStream cs = new CryptoStream(outFs, aes.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inData, pos, dataLength);
                cs.FlushFinalBlock();
            }
            catch (Exception)
            {
                if (outFs != null)
                    outFs.Close();
                outFs = null;
            }

            return outFs;
        }
        
        // 从inData中的原始数据，解密出有效数据，存储到内存流中并返回。
        public MemoryStream Decrypto(byte[] inData)
        {
            int pos = 0;
            if (!ReadHeader(inData, ref pos))
                return null;
            
            // The stream is returned without being closed, so DecryptoToData can still call
            // ToArray on it.
            MemoryStream outStm = new MemoryStream();
            CryptoStream cs = new CryptoStream(outStm, aes.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inData, pos, dataLength);
            cs.FlushFinalBlock();

            return outStm;
        }

        // 从dataPath获取原始数据，解密到outPath，返回解密结果。
        public Boolean DecryptoToFile(String dataPath, String outPath)
        {
            if (dataPath == null || !File.Exists(dataPath))
                return false;
            // Decrypto returns null on failure and an open stream on success, and closing that
            // stream here releases the output file.
            FileStream stm = Decrypto(dataPath, outPath);
            if (stm != null)
            {
                stm.Flush();
                stm.Close();
                return true;
            }
            return false;
        }

        // 从inData中的原始数据，解密到outPath，返回解密结果。
        public Boolean DecryptoToFile(byte[] inData, String path)
        {
            if (inData == null)
                return false;
            FileStream stm = Decrypto(inData, path);
            if (stm != null)
            {
                stm.Flush();
                stm.Close();
                return true;
            }
            return false;
        }

        // 从inData中获取原始数据，解密并返回解密后的数据。
        public byte[] DecryptoToData(byte[] inData)
        {
            MemoryStream stm = Decrypto(inData);
            if (stm == null)
                return null;
            return stm.ToArray();
        }
    }
}
