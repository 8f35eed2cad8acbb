/*
 * Converts bytes to a Base64-style text and back, using the same 6-bit grouping as standard Base64
 * but taking digits from base64Key instead of the standard alphabet. The string Encode overload
 * turns text into UTF-8 bytes, and both byte-array overloads end in Encode(src, start, length),
 * which does the packing. Decode and DecodeByte run identical unpacking steps; Decode then reads
 * the resulting bytes as UTF-8 text. All methods read the one static table, built from a fixed
 * 26-letter prefix and two StaticVariables parts.
 */
using System;
using System.Text;
using Com.Obtarix.KUpload.Util;
namespace Com.Obtarix.Util
{
    /// <summary>
    /// 고유 문자 테이블을 사용하는 Encode(인코딩)와 Decode(디코딩) 기능
    /// </summary>
    internal class VeltetecCipher
    {
        /// <summary>
        /// Digit table: a 6-bit value n is written as the n-th character. Encode casts each
        /// character to a byte, so only characters below U+0100 keep their value.
        /// </summary>
        private static string base64Key = "hituvabcdejklmnopqrxyzsfgw" + StaticVariables.charSetBody + StaticVariables.charSetTail;

        /// <summary>
        /// 엔코딩 함수
        /// </summary>
        public static string Encode(string s)
        {
            return Encode(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// 엔코딩 함수
        /// </summary>
        public static string Encode(byte[] src)
        {
            return Encode(src, 0, src.Length);
        }

        /// <summary>
        /// 엔코딩 함수
        /// </summary>
        public static string Encode(byte[] src, int start, int length)
        {
            int i;

            // Every '=' is dropped from the table before it is copied into bytes, so the padding
            // character cannot be emitted as a data digit; Decode looks characters up in the
            // unmodified key.
            string keyStr = base64Key.Replace("=", "");
            int strLen = keyStr.Length;
            byte[] b64 = new byte[strLen];
            for (int iCnt = 0; iCnt < strLen; iCnt++)
            {
                Byte bKey = (byte)keyStr[iCnt];
                b64[iCnt] = bKey;
            }
            
            // Four output digits per started 3-byte group, plus length/72 extra bytes that no step
            // writes, so they stay zero; for length 72 that is 96 + 1 = 97 bytes, with the last
            // one zero.
            byte[] dest = new byte[((length + 2) / 3) * 4 + length / 72];
            // bits holds the current input byte and t the previous one; cnt counts bytes within
            // the current 3-byte group and k is the next write position in dest.
            int bits = 0x00000000;
            int cnt = 0;
            int t = 0; 
            int k = 0;

            for (i = start; i < length + start; i++)
            {
                bits = src[i];
                // The third byte completes the group: the low 4 bits of the previous byte and the
                // top 2 of this one form digit three, and the low 6 bits of this byte form digit
                // four. Example: bytes 0x4D 0x61 0x6E give digit indexes 19, 22, 5, 46.
                if (++cnt == 3)
                {
                    dest[k++] = b64[t << 2 & 0x3C | bits >> 6 & 0x03];
                    dest[k++] = b64[bits & 0x3F];
                    cnt = 0;
                }
                else
                {
                    // The first byte contributes its top 6 bits; the second contributes the low 2
                    // bits of the first followed by its own top 4.
                    if (cnt == 1)
                        dest[k++] = b64[bits >> 2 & 0x3F];
                    if (cnt == 2)
                        dest[k++] = b64[t << 4 & 0x30 | bits >> 4 & 0x0F];
                }

                // Kept so the next byte or the padding step below can use the leftover low bits.
                t = bits;
            }
            // A final group of 1 byte yields 2 digits plus "==", and a group of 2 bytes yields 3
            // digits plus "=", with the missing low bits zero-filled; a complete group gets no
            // padding.
            switch (cnt)
            {
                case 1:
                    dest[k++] = b64[t << 4 & 0x30];
                    dest[k++] = (byte)'=';
                    dest[k++] = (byte)'=';
                    break;
                case 2:
                    dest[k++] = b64[t << 2 & 0x3C];
                    dest[k++] = (byte)'=';
                    break;
            }

            // Bytes become text through Encoding.Default; the check below removes one trailing NUL
            // character, as left by an unwritten zero byte at the end of dest.
            string encodeText = Encoding.Default.GetString(dest);
            if(encodeText.Substring(encodeText.Length - 1) == "\0"){
                encodeText = encodeText.Substring(0,encodeText.Length - 1);
            }
            return encodeText;
        }

        /// <summary>
        /// 디코딩 함수
        /// </summary>
        public static string Decode(string s)
        {
            string key = base64Key;
            int strLen = key.Length;
            byte[] b64 = new byte[strLen];
            for (int iCnt = 0; iCnt < strLen; iCnt++)
            {
                Byte bKey = (byte)key[iCnt];
                b64[iCnt] = bKey;
            }

            // One or two trailing '=' shrink the output: "abc=" has length 4, so the buffer holds
            // ((4 + 3) / 4) * 3 - 1 = 2 bytes.
            int equalCount = 0;
            if (s.EndsWith("="))
                equalCount++;

            if (s.EndsWith("=="))
                equalCount++;

            // 인코딩 된 데이터 자리수 계산 
            byte[] buffer = new byte[((s.Length + 3) / 4) * 3 - equalCount];
            int tmp = 0x00;

            // With padded input the last partial-byte store lands one past the end: for "abc=", i
            // = 2 completes buffer[1] and then writes buffer[2] of a 2-byte buffer, which throws;
            // the catch prints the exception and the bytes already filled are returned.
            try
            {
                // Each character's position in key is its 6-bit value; the loop stops at the first
                // character IndexOf cannot find, leaving any remaining buffer bytes zero.
                for (int i = 0; i < s.Length; i++)
                {
                    int bits = key.IndexOf(s[i]);
                    if (bits == -1)
                    {
                        break;
                    }
                    // i % 4 decides the split: digit 0 fills the top 6 bits of a byte, digits 1
                    // and 2 finish the current byte and start the next with their low bits, and
                    // digit 3 finishes the group's third byte.
                    switch (i % 4)
                    {
                        case 0:
                            buffer[tmp] = (byte)((bits) << 2);
                            break;
                        case 1:
                            buffer[tmp++] |= (byte)((bits >> 4) & 3);
                            buffer[tmp] = (byte)((bits) << 4);
                            break;
                        case 2:
                            buffer[tmp++] |= (byte)((bits >> 2) & 15);
                            buffer[tmp] = (byte)((bits) << 6);
                            break;
                        case 3:
                            buffer[tmp++] |= (byte)((bits) & 63);
                            break;
                    }
                }
            }
            catch (IndexOutOfRangeException aoix)
            {
                Console.WriteLine(aoix.ToString());
            }

            // The decoded bytes are read as UTF-8 text.
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Runs the same sizing, unpacking, early stop and exception handling as Decode, but
        /// returns the raw bytes instead of UTF-8 text.
        /// </summary>
        public static byte[] DecodeByte(string s)
        {
            string key = base64Key;

            int strLen = key.Length;
            byte[] b64 = new byte[strLen];
            for (int iCnt = 0; iCnt < strLen; iCnt++)
            {
                Byte bKey = (byte)key[iCnt];
                b64[iCnt] = bKey;
            }

            int equalCount = 0;
            if (s.EndsWith("="))
                equalCount++;

            if (s.EndsWith("=="))
                equalCount++;

            // 인코딩 된 데이터 자리수 계산 
            byte[] buffer = new byte[((s.Length + 3) / 4) * 3 - equalCount];
            int tmp = 0x00;

            try
            {
                for (int i = 0; i < s.Length; i++)
                {
                    int bits = key.IndexOf(s[i]);
                    if (bits == -1)
                    {
                        break;
                    }
                    switch (i % 4)
                    {
                        case 0:
                            buffer[tmp] = (byte)((bits) << 2);
                            break;
                        case 1:
                            buffer[tmp++] |= (byte)((bits >> 4) & 3);
                            buffer[tmp] = (byte)((bits) << 4);
                            break;
                        case 2:
                            buffer[tmp++] |= (byte)((bits >> 2) & 15);
                            buffer[tmp] = (byte)((bits) << 6);
                            break;
                        case 3:
                            buffer[tmp++] |= (byte)((bits) & 63);
                            break;
                    }
                }
            }
            catch (IndexOutOfRangeException aoix)
            {
                Console.WriteLine(aoix.ToString());
            }

            return buffer;
        }
    }

}
