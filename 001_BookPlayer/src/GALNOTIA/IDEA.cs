/*
 * Implements the IDEA block cipher on 16-bit words held in uint arrays. KeyManager expands a
 * 128-bit key into 52 encryption subkeys and derives 52 decryption subkeys from them. IDEA.Encrypt
 * runs a four-word block through eight rounds and an output stage with whichever key set it is
 * given. Logic supplies the three operations every stage mixes: multiplication modulo 65537,
 * addition modulo 65536 and XOR.
 */
using System;
using System.Collections.Generic;

namespace GALNOTIA
{
	// encoding/decoding algorithm
    internal class IDEA
    {
        public IDEA()
        {
        }

        /// <summary>
        /// Needs at least four words and 52 keys. Round i takes keys i*6 to i*6+5, and the output
        /// stage takes keys 48 to 51. plainData itself is left unchanged.
        /// </summary>
        public uint[] Encrypt(uint[] plainData, uint[] keys)
        {
            uint[] curRes = new uint[plainData.Length];
            plainData.CopyTo(curRes, 0);

            for (int i = 0; i < 8; i++)
            {
                uint[] curKeys = new uint[6];
                int jj = 0;
                for (int j = i * 6; j < (i + 1) * 6; j++)
                {
                    curKeys[jj] = keys[j];
                    jj++;
                }
                uint[] temp = NormalTransformation(curRes, curKeys);
                temp.CopyTo(curRes, 0);
            }
            uint[] lastKeys = new uint[4];
            int jjj = 0;
            for (int i = 48; i < 52; i++)
            {
                lastKeys[jjj] = keys[i];
                jjj++;
            }
            uint[] resT = LastTransformation(curRes, lastKeys);

            return resT;
        }

        /// <summary>
        /// With a = f1*z5, the second output is (a + f2)*z6, and the first is a plus that second
        /// output.
        /// </summary>
        public uint[] MATransformation(uint f1, uint f2, uint z5, uint z6)
        {
            uint[] resC = new uint[4];
            uint[] resM = new uint[2];

            resC[0] = Logic.Mul(f1, z5);
            resC[1] = Logic.Sum(resC[0], f2);
            resC[3] = Logic.Mul(resC[1], z6);
            resC[2] = Logic.Sum(resC[0], resC[3]);

            resM[0] = resC[2];
            resM[1] = resC[3];

            return resM;
        }

        /// <summary>
        /// The four words are multiplied, added, added and multiplied with their keys. The XORs of
        /// words 0 and 2 and of words 1 and 3 feed the MA structure, whose outputs are XORed back
        /// in. The middle words leave exchanged.
        /// </summary>
        public uint[] NormalTransformation(uint[] X, uint[] Z)
        {
            uint[] res = new uint[4];
            uint[] resD = new uint[4];
            uint[] resMA = new uint[2];

            resD[0] = Logic.Mul(Z[0], X[0]);
            resD[1] = Logic.Sum(Z[1], X[1]);
            resD[2] = Logic.Sum(Z[2], X[2]);
            resD[3] = Logic.Mul(Z[3], X[3]);
            resMA[0] = Logic.Xor(resD[0], resD[2]);
            resMA[1] = Logic.Xor(resD[1], resD[3]);

            resMA = MATransformation(resMA[0], resMA[1], Z[4], Z[5]);

            res[0] = Logic.Xor(resD[0], resMA[1]);
            res[1] = Logic.Xor(resD[2], resMA[1]);
            res[2] = Logic.Xor(resD[1], resMA[0]);
            res[3] = Logic.Xor(resD[3], resMA[0]);

            return res;
        }

        /// <summary>
        /// Reads W[2] before W[1] to undo the exchange left by the eighth round.
        /// </summary>
        public uint[] LastTransformation(uint[] W, uint[] Z)
        {
            uint[] res = new uint[4];

            res[0] = Logic.Mul(Z[0], W[0]);
            res[1] = Logic.Sum(Z[1], W[2]);
            res[2] = Logic.Sum(Z[2], W[1]);
            res[3] = Logic.Mul(Z[3], W[3]);

            return res;
        }
    }

	// creates iterative encoding/decoding keys
    internal class KeyManager
    {
        public KeyManager()
        {
            EncryptIterativeKeys = new uint[52];
            DecryptIterativeKeys = new uint[52];

            this.key = new System.Collections.BitArray(128);
            this.key.SetAll(false);

            CalculateEncryptIterativeKey();
            CalculateDecryptIterativeKey();
        }

        public KeyManager(byte[] key)
        {
            EncryptIterativeKeys = new uint[52];
            DecryptIterativeKeys = new uint[52];

            this.key = new System.Collections.BitArray(key);

            CalculateEncryptIterativeKey();
            CalculateDecryptIterativeKey();
        }

        public System.Collections.BitArray key { get; set; }

        public uint[] EncryptIterativeKeys { get; set; }

        public uint[] DecryptIterativeKeys { get; set; }

        /// <summary>
        /// Rotates the key by 25 bits before each group of eight 16-bit words, including the first
        /// group. This builds 56 words, of which only the first 52 are kept.
        /// </summary>
        public void CalculateEncryptIterativeKey()
        {
            int currentIndex = 0;

            for (int i = 0; i < 7; i++)
            {
                KeyLeftShift(25);
                for (int j = 0; j < 8; j++)
                {
                    uint temp = 0;
                    for (int k = 0; k < 16; k++)
                    {
                        temp = temp << 1;
                        if (key[j * 8 + k] == true)
                        {
                            temp++;
                        }
                    }

                    if (currentIndex < 52)
                    {
                        EncryptIterativeKeys[currentIndex] = temp;
                    }
                    currentIndex++;
                }
            }
        }

        public void CalculateDecryptIterativeKey()
        {
            for (int i = 0; i < 8; i++)
            {
                // The MA keys of decryption round i are the MA keys of the mirrored encryption
                // round, in reverse order.
                DecryptIterativeKeys[i * 6 + 4] = EncryptIterativeKeys[51 - (i * 6 + 5)];
                DecryptIterativeKeys[i * 6 + 5] = EncryptIterativeKeys[51 - (i * 6 + 4)];
            }

            for (int i = 0; i < 9; i++)
            {
                // Additive keys become their negatives modulo 65536, and multiplicative keys their
                // inverses modulo 65537, in reverse stage order.
                DecryptIterativeKeys[i * 6 + 2] = 65536 - EncryptIterativeKeys[51 - (i * 6 + 2)];
                DecryptIterativeKeys[i * 6 + 1] = 65536 - EncryptIterativeKeys[51 - (i * 6 + 1)];

                uint z1 = EncryptIterativeKeys[51 - (i * 6 + 3)];
                uint z4 = EncryptIterativeKeys[51 - (i * 6 + 0)];

                // Searches all 65536 candidates twice per stage over nine stages, about 1.2
                // million Mul calls per KeyManager. Zero stands for 65536 and is its own inverse,
                // since Mul(0, 0) is 1.
                for (int j = 0; j <= 65535; j++)
                {
                    if (Logic.Mul(z1, (uint)j) == 1)
                    {
                        DecryptIterativeKeys[i * 6 + 0] = (uint)j;
                    }
                    if (Logic.Mul(z4, (uint)j) == 1)
                    {
                        DecryptIterativeKeys[i * 6 + 3] = (uint)j;
                    }
                }
            }

            // The first decryption round and the output stage don't exchange the middle words, so
            // their two additive keys are swapped back.
            uint temp = DecryptIterativeKeys[49];
            DecryptIterativeKeys[49] = DecryptIterativeKeys[50];
            DecryptIterativeKeys[50] = temp;
            temp = DecryptIterativeKeys[1];
            DecryptIterativeKeys[1] = DecryptIterativeKeys[2];
            DecryptIterativeKeys[2] = temp;
        }

        /// <summary>
        /// Sixteen random bytes fill the 128 bits that the key BitArray expects.
        /// </summary>
        public static byte[] GenerateKey()
        {
            byte[] key = new byte[16];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(key);
            }
            return key;
        }

        /// <summary>
        /// Each pass moves every bit up one index and wraps bit 127 round to index 0.
        /// </summary>
        private void KeyLeftShift(int ShiftsNumber)
        {
            for (int j = 0; j < ShiftsNumber; j++)
            {
                bool lastValue = key[127];

                for (int i = 127; i >= 1; i--)
                {
                    key.Set(i, key[i - 1]);
                }

                key.Set(0, lastValue);
            }
        }
	}

    internal class Logic
    {
        public Logic()
        {}

        /// <summary>
        /// Multiplies modulo 65537 with 0 standing for 65536. Mul(2, 3) is 6, Mul(0, 2) is 65536*2
        /// mod 65537 = 65535, and a result of 65536 is returned as 0. With inputs below 65536,
        /// every product fits in a uint.
        /// </summary>
        public static uint Mul (uint first, uint second)
        {
			uint _temp;
            if (first == 0)
            {
                _temp = (uint)((65536UL * (second == 0 ? 65536UL : second)) % 65537);
            }
			else if (second == 0)
            {
                _temp = (first * 65536) % 65537;
            }
			else
			{
				_temp = (first * second) % 65537;
			}

			return _temp == 65536 ? 0 : _temp;
        }

        public static uint Sum(uint first, uint second)
        {
            return (first + second) % 65536;
        }

        public static uint Xor(uint first, uint second)
        {
            return first ^ second;
        }
    }
}
