/*
 * Encrypts and decrypts strings and files with a 16-byte key held in a static field. Each 8-byte
 * block goes to an IDEA object as four big-endian 16-bit words built from byte pairs. The string
 * methods Base64-encode the ciphertext and give every input byte a block of its own. The file
 * methods stream a file in 8-byte blocks, adding count-valued padding that decryption strips.
 * Every call builds a KeyManager from Key, and decryption calls the same Encrypt method with the
 * KeyManager's DecryptIterativeKeys.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;


namespace GALNOTIA
{
	public class Cryptography 
	{
		/// <summary>
		/// Static, so one key is shared by every instance and by the static file methods. It starts
		/// as all zeros, which readAllKeys treats as unset.
		/// </summary>
		private static byte[] Key = new byte[16];
		
		public Cryptography()
		{
		}
		
		/// <summary>
		/// Copies at most the first 16 UTF-8 bytes of k into Key. A shorter key overwrites only its
		/// own length and leaves later bytes from any earlier key in place.
		/// </summary>
		public void SetKey(string k = "CRYPTO_KEY_HERE_")
		{
			byte[] temp = Encoding.UTF8.GetBytes(k);
			Buffer.BlockCopy(temp, 0, Key, 0, (temp.Length > 16 ? 16 : temp.Length));
		}
		
		public string ConvertToString(byte[] bytes)
		{
			return Convert.ToBase64String(bytes);
		}
		
		public byte[] ConvertFromString(string str)
		{
			return Convert.FromBase64String(str);
		}
		
		public string EncryptStringData(string toEncrypt)
		{
			byte[] _toEncrypt = Encoding.UTF8.GetBytes(toEncrypt);
			
			int resLength = _toEncrypt.Length;
			int resLengthOfBits = resLength*8;
			byte[] result = new byte[resLengthOfBits];
			byte[] encResult = new byte[resLengthOfBits];

			// Repeats each UTF-8 byte eight times so that it fills a whole block, making the
			// output eight times the byte count; "ab" gives 16 encrypted bytes and 24 Base64
			// characters.
			for(int i = 0; i < resLength; i++)
			{
				for(int j = 0; j < 8; j++)
				{
					result[i*8+j] = _toEncrypt[i];
				}
			}

			KeyManager km = new KeyManager(Key);
			IDEA idea = new IDEA();

			// resLengthOfBits / 8 equals resLength, so there is one block per input byte.
			for (int i = 0; i < resLengthOfBits / 8; i++)
			{
				uint[] plainTextBlock = new uint[4];

				for (int j = 0; j < 4; j++)
				{
					byte[] temp = new byte[2];
					// Two bytes pack into one word high byte first, so 0x12 and 0x34 become
					// 0x1234.
					temp[0] = result[i * 8 + j * 2 + 0];
					temp[1] = result[i * 8 + j * 2 + 1];
					plainTextBlock[j] = temp[0];
					plainTextBlock[j] = plainTextBlock[j] << 8;
					plainTextBlock[j] = plainTextBlock[j] | temp[1];
				}

				uint[] encryptedTextBlock = idea.Encrypt(plainTextBlock, km.EncryptIterativeKeys);

				for (int j = 0; j < 4; j++)
				{
					byte[] temp = new byte[2];
					// Each word is written back high byte first, and the cast to byte keeps only
					// the low 8 bits.
					temp[0] = (byte)(encryptedTextBlock[j] >> 8);
					temp[1] = (byte)(encryptedTextBlock[j]);
					encResult[i * 8 + j * 2 + 0] = temp[0];
					encResult[i * 8 + j * 2 + 1] = temp[1];
				}
			}
			
			return ConvertToString(encResult);
		}
		
		public string DecryptStringData(string toDecrypt)
		{
			byte[] _toDecrypt = ConvertFromString(toDecrypt);
			
			int srcBytesCount = _toDecrypt.Length;
			// Rounds the decoded length up to a multiple of 8, so 20 bytes become 24 and the
			// zero-filled tail still forms a full block. Output from EncryptStringData is already
			// a multiple of 8.
			int resLengthOfBits = (srcBytesCount/8 + (srcBytesCount%8>0?1:0))*8; 
			byte[] srcBytes = new byte[resLengthOfBits];
			byte[] decResult = new byte[resLengthOfBits];

			Buffer.BlockCopy(_toDecrypt, 0, srcBytes, 0, srcBytesCount);
			
			KeyManager km = new KeyManager(Key);
			
			IDEA idea = new IDEA();
			
			for (int i = 0; i < resLengthOfBits / 8; i++)
			{
				uint[] encryptedTextBlock = new uint[4];

				for (int j = 0; j < 4; j++)
				{
					byte[] temp = new byte[2];
					temp[0] = srcBytes[i * 8 + j * 2 + 0];
					temp[1] = srcBytes[i * 8 + j * 2 + 1];
					encryptedTextBlock[j] = temp[0];
					encryptedTextBlock[j] = encryptedTextBlock[j] << 8;
					encryptedTextBlock[j] = encryptedTextBlock[j] | temp[1];
				}

				// Runs the same Encrypt method, only with the KeyManager's decryption key
				// schedule.
				uint[] decryptedTextBlock = idea.Encrypt(encryptedTextBlock, km.DecryptIterativeKeys);

				for (int j = 0; j < 4; j++)
				{
					byte[] temp = new byte[2];
					temp[1] = (byte)(decryptedTextBlock[j] >> 8);
					temp[0] = (byte)(decryptedTextBlock[j]);
					decResult[i * 8 + j * 2 + 0] = temp[1];
					decResult[i * 8 + j * 2 + 1] = temp[0];
				}
			}
			
			// Every block carried eight copies of one input byte, so only the first byte of each
			// block is kept.
			byte[] temp_ = new byte[resLengthOfBits/8];
			for(int i = 0; i < temp_.Length; i++)
			{
				temp_[i] = decResult[i*8];
			}
			
			return Encoding.UTF8.GetString(temp_);
		}
		
		private static void readAllKeys()
		{
			string key = "CRYPTO_KEY_HERE_";
			
			// A nonzero first byte means a key is already set, for example by SetKey, and it is
			// kept.
			if (Key[0] > 0)
				return;
			else
			{
				byte[] temp = Encoding.UTF8.GetBytes(key);
				Buffer.BlockCopy(temp, 0, Key, 0, (temp.Length > 16 ? 16 : temp.Length));
			}
		}
		
		public static void EncryptString(string OpenFilePath, string SaveFilePath)
		{
			readAllKeys();
			KeyManager km = new KeyManager(Key);
			IDEA idea = new IDEA();

			using (FileStream fin = new FileStream(OpenFilePath, FileMode.Open, FileAccess.Read))
			{
				using (FileStream fout = new FileStream(SaveFilePath, FileMode.Create, FileAccess.Write))
				{
					// The last block is padded with 1 to 8 bytes, each holding their count, so the
					// decryption can drop them.
					byte pad = (byte)(8 - fin.Length % 8);
					// Runs one block past the whole blocks in the file: 13 bytes give pad 3 and
					// two blocks, while 16 bytes give pad 8 and a third block made only of
					// padding.
					for (int i = 0; i < fin.Length / 8 + 1; i++)
					{
						uint[] plainTextBlock = new uint[4];

						for (int j = 0; j < 4; j++)
						{
							// Both bytes start as pad, so a Read past the end of the file leaves
							// pad in the unread slots.
							byte[] temp = new byte[] { pad, pad };
							fin.Read(temp, 0, 2);
							plainTextBlock[j] = temp[0];
							plainTextBlock[j] = plainTextBlock[j] << 8;
							plainTextBlock[j] = plainTextBlock[j] | temp[1];
						}

						uint[] encryptedTextBlock = idea.Encrypt(plainTextBlock, km.EncryptIterativeKeys);

						// write to file
						for (int j = 0; j < 4; j++)
						{
							byte[] temp = new byte[2];
							temp[0] = (byte)(encryptedTextBlock[j] >> 8);
							temp[1] = (byte)(encryptedTextBlock[j]);
							fout.WriteByte(temp[0]);
							fout.WriteByte(temp[1]);
						}
					}
				}
			}
		}

		public static void DecryptString(string OpenFilePath, string SaveFilePath)
		{
			readAllKeys();

			KeyManager km = new KeyManager(Key);
			IDEA idea = new IDEA();

			using (FileStream fin = new FileStream(OpenFilePath, FileMode.Open, FileAccess.Read))
			{
				using (FileStream fout = new FileStream(SaveFilePath, FileMode.Create, FileAccess.Write))
				{
					byte pad = 0;
					// Reads only whole 8-byte blocks, so a shorter tail at the end of the file is
					// not decrypted.
					for (int i = 0; i < fin.Length / 8; i++)
					{
						uint[] encryptedTextBlock = new uint[4];

						for (int j = 0; j < 4; j++)
						{
							byte[] temp = new byte[2];
							fin.Read(temp, 0, 2);
							encryptedTextBlock[j] = temp[0];
							encryptedTextBlock[j] = encryptedTextBlock[j] << 8;
							encryptedTextBlock[j] = encryptedTextBlock[j] | temp[1];
						}

						uint[] decryptedTextBlock = idea.Encrypt(encryptedTextBlock, km.DecryptIterativeKeys);

						// write to file
						for (int j = 0; j < 4; j++)
						{
							byte[] temp = new byte[2];
							temp[1] = (byte)(decryptedTextBlock[j] >> 8);
							temp[0] = (byte)(decryptedTextBlock[j]);
							fout.WriteByte(temp[1]);
							fout.WriteByte(temp[0]);
							// After the loop, pad holds the last byte written; a final byte of 3
							// trims three bytes from the output.
							pad = temp[0];
						}
					}
					// The last byte counts the padding; a file padded with zeros ends in 0 and keeps
					// its length.
					if (pad <= 8)
						fout.SetLength(fout.Length - pad);
				}
			}
		}
	}
}
