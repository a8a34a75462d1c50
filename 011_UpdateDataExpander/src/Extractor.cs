/*
 * Unpacks an update in two stages. ExtractUpdateInfo decrypts a metadata package with the caller's
 * RSA key XML and stores the resulting UpdateInfo in Info. The data methods then decrypt the
 * payload with the key XML carried inside that Info, so ExtractUpdateInfo must succeed first. Each
 * call builds its own DataDecryptor, so no key state carries over between calls.
 */
using System;
using System.Security.Cryptography;

namespace UpdateDataExpander
{
    public class Extractor
    {
        public UpdateInfo Info;

        private String updateInfoDecryptKeyXml;
        private String updateInfoSignKeyXml;
        
        public Extractor()
        {
        }

        public Extractor(String keyXml, String signKeyXml)
        {
            updateInfoDecryptKeyXml = keyXml;
            updateInfoSignKeyXml = signKeyXml;
        }

        public void SetKeyXml(String keyXml)
        {
            updateInfoDecryptKeyXml = keyXml;
        }
        public void SetSignKeyXml(String keyXml)
        {
            updateInfoSignKeyXml = keyXml;
        }

        // 从原始数据中解密出组件元数据
        public Boolean ExtractUpdateInfo(byte[] rawData)
        {
            // Only the decrypt key is checked here, because a null sign key makes SetRsaWithKeyXml
            // return false. Exceptions raised during decryption are not caught.
            if (rawData == null || updateInfoDecryptKeyXml == null)
                return false;
            DataDecryptor decryptor = new DataDecryptor();
            if (!decryptor.SetRsaWithKeyXml(updateInfoDecryptKeyXml, updateInfoSignKeyXml))
                return false;
            byte[] decryptedData = decryptor.DecryptoToData(rawData);
            if (decryptedData == null)
                return false;
            // Info is overwritten even with null, which blocks the data methods until a later call
            // succeeds.
            Info = UpdateInfo.Desirealize(decryptedData);
            if (Info == null)
                return false;
            return true;
        }

        // 解密组件文件
        public byte[] ExtractUpdateData(byte[] rawData)
        {
            if (Info == null)
                return null;
            DataDecryptor decryptor = new DataDecryptor();
            // The key pair comes from the decrypted metadata, not from the keys given to the
            // constructor.
            if (!decryptor.SetRsaWithKeyXml(Info.DataCryptoKeyXml, Info.DataSignKeyXml))
                return null;
            byte[] decryptedData = decryptor.DecryptoToData(rawData);
            return decryptedData;
        }

        public Boolean ExtractUpdatedDataToFile(byte[] rawData, String path)
        {
            if (Info == null)
                return false;
            DataDecryptor decryptor = new DataDecryptor();
            if (!decryptor.SetRsaWithKeyXml(Info.DataCryptoKeyXml, Info.DataSignKeyXml))
                return false;
            return decryptor.DecryptoToFile(rawData, path);
        }

        public Boolean ExtractUpdatedDataToFile(String dataPath, String outPath)
        {
            if (Info == null)
                return false;
            DataDecryptor decryptor = new DataDecryptor();
            if (!decryptor.SetRsaWithKeyXml(Info.DataCryptoKeyXml, Info.DataSignKeyXml))
                return false;
            return decryptor.DecryptoToFile(dataPath, outPath);
        }
    }
}
