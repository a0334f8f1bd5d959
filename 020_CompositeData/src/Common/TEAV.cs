/*
 * Encrypts and decrypts bytes with the TEA block cipher under a 16-byte key, and converts the
 * resulting ints to and from hex text. encode zero-pads the bytes to a multiple of 8, packs them
 * big-endian into pairs of ints and runs encipher on each pair. decode runs decipher on each pair,
 * unpacks the bytes big-endian and trims trailing zeros. binToHex and hexToBin carry the int array
 * to and from text at 16 hex characters per pair. A round trip is therefore encode, binToHex,
 * hexToBin, then decode.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Composite.Data;

namespace Composite.Data.Common
{
	internal class TEAV
	{
		private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

		/// <summary>
		/// Uppercase digits used by getHex, so all hex output is uppercase; hexToBin also accepts
		/// lowercase.
		/// </summary>
		protected internal static readonly Char[] hex = new Char[]
		{
		   '0', '1', '2', '3', '4', '5', '6', '7',
		   '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
		};

		/// <summary>
		/// The key as four big-endian ints after each byte is XORed with a fixed value for its
		/// position; the cipher rounds pick a word by sum.
		/// </summary>
		private readonly int[] _key;
		/// <summary>
		/// The caller's array is kept by reference and is used only by ToString.
		/// </summary>
		private readonly sbyte[] _keyBytes;
		/// <summary>
		/// Number of zero bytes added by the last encode call, 0 to 7.
		/// </summary>
		private int _padding;

		/// <summary>
		/// Throws IndexOutOfRangeException unless the key is exactly 16 bytes; each 4-byte group i
		/// then becomes _key[i / 4].
		/// </summary>
		public TEAV(sbyte[] key)
		{
			int keyLength = key.Length;
			_key = new int[4];
			if (keyLength != 16)
			{
				throw new IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.BadKeyLength, this.GetType().FullName));
			}
			int i;
			int j;
			for (i = 0, j = 0; i < keyLength; i += 4, j++)
			{
				// Only the top byte is left unmasked, because << 24 shifts its sign-extended upper
				// bits out.
				_key[j] = (((key[i] ^ 10) << 24) | (((key[i + 1] ^ 1) & 0xFF) << 16) | (((key[i + 2] ^ 15) & 0xFF) << 8) | ((key[i + 3] ^ 7) & 0xFF));
			}

			_keyBytes = key;
		}


		public override string ToString()
		{
			return this.GetType().FullName + ": Tiny Encryption Algorithm (TEA)  key: " + getHex(_keyBytes);
		}

		/// <summary>
		/// Runs 32 rounds on v[0] and v[1] and returns a new array, leaving v unchanged. Each round
		/// mixes v1 into v0 with key word sum &amp; 3, adds DELTA to sum, then mixes v0 into v1
		/// with key word (sum &gt;&gt;&gt; 11) &amp; 3. Int additions must wrap, not throw.
		/// </summary>
		public virtual int[] encipher(int[] v)
		{
			int v0 = v[0];
			int v1 = v[1];
			int sum = 0;
			int DELTA = -1640531527;
			int n = 32;

			while (n-- > 0)
			{
				v0 = (int)(v0 + ((((v1 << 4) ^ (SupportClass.URShift(v1, 5))) + v1) ^ (sum + _key[sum & 3])));
				sum = (int)(sum + DELTA);
				v1 = (int)(v1 + ((((v0 << 4) ^ (SupportClass.URShift(v0, 5))) + v0) ^ (sum + _key[SupportClass.URShift(sum, 11) & 3])));


			}
			return new int[] { v0, v1 };
		}

		/// <summary>
		/// Inverse of encipher: the rounds run backwards, undoing v1 before v0 as sum falls by
		/// DELTA, so DELTA, the round count and the key indexing must match encipher.
		/// </summary>
		public virtual int[] decipher(int[] v)
		{
			int v0 = v[0];
			int v1 = v[1];
			int sum = unchecked((int)0xc6ef3720);
			int DELTA = -1640531527;
			int n = 32;

			/* start cycle */
			while (n-- > 0)
			{
				v1 = (int)(v1 - (((((v0 << 4) ^ (SupportClass.URShift(v0, 5)))) + v0) ^ ((sum + _key[SupportClass.URShift(sum, 11) & 3]))));
				sum = (int)(sum - DELTA);

				v0 = (int)(v0 - ((((v1 << 4) ^ (SupportClass.URShift(v1, 5))) + v1) ^ (sum + _key[sum & 3])));


			}
			/* end cycle */
			return new int[] { v0, v1 };
		}

		/// <summary>
		/// Only the first count bytes of b are used. Count 13 gives _padding 3 and a zero-filled
		/// 16-byte copy, and so 4 ints. When count is a multiple of 8, b is read directly.
		/// </summary>
		public virtual int[] encode(sbyte[] b, int count)
		{
			int j, i;

			/*convert to ints */
			int rem = count;
			sbyte[] paddedBytes = b;
			_padding = (rem % 8);
			if (_padding != 0)
			{
				_padding = 8 - (rem % 8);
				paddedBytes = new sbyte[(rem + _padding)];
				Array.Copy(b, 0, paddedBytes, 0, rem);
				rem = paddedBytes.Length;
			}

			int wordCount = rem >> 2;

			int[] tmp = new int[2];
			int[] int_buffer = new int[wordCount];
			for (j = 0, i = 0; i < rem; i += 8, j += 2)
			{
				// The lower three bytes are masked with 0xFF so sbyte sign extension cannot
				// overwrite the higher bits.
				tmp[0] = paddedBytes[i] << 24 | (paddedBytes[i + 1] & 0xFF) << 16 | (paddedBytes[i + 2] & 0xFF) << 8 | paddedBytes[i + 3] & 0xFF;
				tmp[1] = paddedBytes[i + 4] << 24 | (paddedBytes[i + 5] & 0xFF) << 16 | (paddedBytes[i + 6] & 0xFF) << 8 | paddedBytes[i + 7] & 0xFF;

				tmp = encipher(tmp);
				int_buffer[j] = tmp[0];
				int_buffer[j + 1] = tmp[1];
			}

			return int_buffer;

		}

		/// <summary>
		/// Expects an even number of ints, as encode produces; each pair becomes 8 bytes, most
		/// significant first.
		/// </summary>
		public virtual sbyte[] decode(int[] b)
		{
			int i, j;
			int count = b.Length; /* count input buffer length*/
			sbyte[] buffer = new sbyte[count * 4];
			int[] tmp = new int[2];
			for (i = 0, j = 0; i < count; i += 2, j += 8)
			{
				tmp[0] = b[i];
				tmp[1] = b[i + 1];
				/* 32-bit integer input with BIG-ENDIAN ordering */
				tmp = decipher(tmp);
				buffer[j] = (sbyte)((SupportClass.URShift(tmp[0], 24)));
				buffer[j + 1] = (sbyte)(SupportClass.URShift(tmp[0], 16));
				buffer[j + 2] = (sbyte)(SupportClass.URShift(tmp[0], 8));
				buffer[j + 3] = (sbyte)(tmp[0]);
				buffer[j + 4] = (sbyte)((SupportClass.URShift(tmp[1], 24)));
				buffer[j + 5] = (sbyte)((SupportClass.URShift(tmp[1], 16)));
				buffer[j + 6] = (sbyte)((SupportClass.URShift(tmp[1], 8)));
				buffer[j + 7] = (sbyte)(tmp[1]);
			}
			/*rtrim any padded bytes*/

			return rtrimBytes(buffer);
		}

		/// <summary>
		/// Drops every trailing zero byte, whether it came from padding or from the data.
		/// </summary>
		private sbyte[] rtrimBytes(sbyte[] input)
		{
			int i = input.Length;
			int ii;
			while ((ii = i--) > 0 && input[i] == 0) ;
			sbyte[] output = new sbyte[i + 1];
			Array.Copy(input, output, i + 1);
			return output;
		}

		/// <summary>
		/// Turns each 8 hex characters into one big-endian int, so "0000000A0000000B" gives {10,
		/// 11}. A length that is not a multiple of 8 throws IndexOutOfRangeException.
		/// </summary>
		public virtual int[] hexToBin(string hexStr)
		{
			int i, j, k;
			int hexLength = hexStr.Length;
			if ((hexLength % 8) != 0)
			{
				throw new IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.BadHexLength, hexLength.ToString()));
			}
			int n = hexLength / 8;
			int[] binBuffer = new int[n];
			sbyte[] nibbles = new sbyte[2];
			sbyte[] wordBytes = new sbyte[4];
			int index = 0;
			for (i = 0; i < n; i++)
			{
				for (j = 0; j < 4; j++)
				{

					for (k = 0; k < 2; k++)
					{
						// ':' to '@' and any other non-hex character assign nothing, so that
						// nibble keeps the value last stored in its slot, starting from 0.
						switch (hexStr[index++])
						{
							case ':':
							case ';':
							case '<':
							case '=':
							case '>':
							case '?':
							case '@':
								break;
							case '0':
								nibbles[k] = 0;
								break;
							case '1':
								nibbles[k] = 1;
								break;
							case '2':
								nibbles[k] = 2;
								break;
							case '3':
								nibbles[k] = 3;
								break;
							case '4':
								nibbles[k] = 4;
								break;
							case '5':
								nibbles[k] = 5;
								break;
							case '6':
								nibbles[k] = 6;
								break;
							case '7':
								nibbles[k] = 7;
								break;
							case '8':
								nibbles[k] = 8;
								break;
							case '9':
								nibbles[k] = 9;
								break;
							case 'A':
							case 'a':
								nibbles[k] = 10;
								break;
							case 'B':
							case 'b':
								nibbles[k] = 11;
								break;
							case 'C':
							case 'c':
								nibbles[k] = 12;
								break;
							case 'D':
							case 'd':
								nibbles[k] = 13;
								break;
							case 'E':
							case 'e':
								nibbles[k] = 14;
								break;
							case 'F':
							case 'f':
								nibbles[k] = 15;
								break;
							default:
								break;
						}
					}
					// High nibble first: "3F" becomes 0x3F.
					wordBytes[j] = (sbyte)((nibbles[0] << 4) | (nibbles[1]));
				}
				binBuffer[i] = ((wordBytes[0] << 24) | ((wordBytes[1] & 0xFF) << 16) | ((wordBytes[2] & 0xFF) << 8) | (wordBytes[3] & 0xFF));
			}
			return binBuffer;
		}

		/// <summary>
		/// Throws on an odd-length array; each pair becomes 8 big-endian bytes and then 16 hex
		/// characters.
		/// </summary>
		public virtual string binToHex(int[] enc)
		{
			int K;
			sbyte[] b = new sbyte[8];

			if ((enc.Length % 2) == 1)
			{
				throw new IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.BadEncLength, enc.Length.ToString()));
			}


			StringBuilder buf = new StringBuilder();
			for (K = 0; K < enc.Length; K += 2)
			{
				b[0] = (sbyte)(SupportClass.URShift(enc[K], 24));
				b[1] = (sbyte)(SupportClass.URShift(enc[K], 16));
				b[2] = (sbyte)(SupportClass.URShift(enc[K], 8));
				b[3] = (sbyte)(enc[K]);
				b[4] = (sbyte)(SupportClass.URShift(enc[K + 1], 24));
				b[5] = (sbyte)(SupportClass.URShift(enc[K + 1], 16));
				b[6] = (sbyte)(SupportClass.URShift(enc[K + 1], 8));
				b[7] = (sbyte)(enc[K + 1]);

				buf.Append(getHex(b));
			}
			return buf.ToString();
		}

		/// <summary>
		/// Two characters per byte, high nibble first; URShift and the 0x0F mask keep negative
		/// sbytes in range, so -1 gives "FF".
		/// </summary>
		public virtual string getHex(sbyte[] b)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < b.Length; i++)
			{
				int tmp = (SupportClass.URShift(b[i], 4) & 0x0F);
				sb.Append(hex[tmp]);
				tmp = (b[i] & 0x0F);
				sb.Append(hex[tmp]);
			}
			return sb.ToString();

		}
	}
}
