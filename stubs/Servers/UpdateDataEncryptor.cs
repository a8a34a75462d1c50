// Stand-in for the update server that can't be had here: writes data in the update format that
// 011's DataDecryptor.ReadHeader reads:
//   [u16 signature length][u16 info block length][i32 data length][signature][RSA-encrypted info block][AES-encrypted data]
//   info block = 6 x u16 (verify data offset, verify data length, hash length, file sign key length, IV length, AES key length)
//                + verify data + SHA-512(file sign key + encrypted data) + file sign key + IV + AES key
//   signature  = SHA-1 RSA signature of (verify data + encrypted info block)
using System;
using System.IO;
using System.Security.Cryptography;

namespace StandInServers
{
	public static class UpdateDataEncryptor
	{
		// cryptKeyXml: the public half of the pair whose private half decrypts; signKeyXml: the private half that signs.
		public static byte[] Encrypt(byte[] data, string cryptKeyXml, string signKeyXml)
		{
			var rng = new RNGCryptoServiceProvider();
			var aes = new RijndaelManaged();
			aes.BlockSize = 256;
			aes.KeySize = 256;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.GenerateKey();
			aes.GenerateIV();
			byte[] encryptedData = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);

			byte[] verifyData = new byte[16];
			rng.GetBytes(verifyData);
			byte[] fileSignKey = new byte[32];
			rng.GetBytes(fileSignKey);
			byte[] signDataHash = new SHA512Managed().ComputeHash(Concat(fileSignKey, encryptedData));

			var info = new MemoryStream();
			const int headerLength = sizeof(UInt16) * 6;
			foreach (int length in new[] { headerLength, verifyData.Length, signDataHash.Length, fileSignKey.Length, aes.IV.Length, aes.Key.Length })
				info.Write(BitConverter.GetBytes((UInt16)length), 0, sizeof(UInt16));
			foreach (byte[] part in new[] { verifyData, signDataHash, fileSignKey, aes.IV, aes.Key })
				info.Write(part, 0, part.Length);

			var cryptRsa = new RSACryptoServiceProvider();
			cryptRsa.FromXmlString(cryptKeyXml);
			byte[] encryptedInfo = cryptRsa.Encrypt(info.ToArray(), false);

			var signRsa = new RSACryptoServiceProvider();
			signRsa.FromXmlString(signKeyXml);
			byte[] signature = signRsa.SignData(Concat(verifyData, encryptedInfo), new SHA1CryptoServiceProvider());

			var output = new MemoryStream();
			output.Write(BitConverter.GetBytes((UInt16)signature.Length), 0, sizeof(UInt16));
			output.Write(BitConverter.GetBytes((UInt16)encryptedInfo.Length), 0, sizeof(UInt16));
			output.Write(BitConverter.GetBytes(encryptedData.Length), 0, sizeof(Int32));
			foreach (byte[] part in new[] { signature, encryptedInfo, encryptedData })
				output.Write(part, 0, part.Length);
			return output.ToArray();
		}

		private static byte[] Concat(byte[] first, byte[] second)
		{
			byte[] result = new byte[first.Length + second.Length];
			first.CopyTo(result, 0);
			second.CopyTo(result, first.Length);
			return result;
		}
	}
}
