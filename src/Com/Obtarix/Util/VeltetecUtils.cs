/*
 * Small static helpers: an emptiness test for null, empty strings and empty string arrays,
 * standard Base64 conversion of UTF-8 text, file name and extension extraction from paths, and
 * GUID-based key generation. The three path helpers cut the input after whichever of '/' or '\'
 * comes last, so mixed separators are handled the same on any platform, and then split on the last
 * dot. Errors in the emptiness and Base64 helpers are rethrown as a plain Exception that carries
 * only the original message.
 */
using System;
using System.IO;
using System.Text;

namespace Com.Obtarix.Util
{

    /// <summary> 유틸 타입 </summary>
    public class VeltetecUtils
    {

        /// <summary>
        /// 널 또는 빈값 검사 
        /// </summary>
        /// <param name="pObj">Object</param>
        /// <returns>Boolean</returns>
        public static bool GetNullOrEmpty(object pObj)
        {
            try
            {
                // Only null, "" and a zero-length string[] count as empty: " " or an empty list
                // returns false, because any other type falls through these exact type checks.
                if (pObj == null || (pObj.GetType() == typeof(string) && ((string)pObj).Equals("")) || (pObj.GetType() == typeof(string[]) && ((string[])pObj).Length == 0))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                throw new Exception("Error in getNullOrEmpty : " + e.Message);
            }
        }


        /// <summary>
        /// Base64 인코딩 
        /// </summary>
        public static string Base64Encoding(string data)
        {
            try
            {
                // The allocated array is replaced by the GetBytes result, so the encoded length
                // follows the UTF-8 byte count, not data.Length.
                byte[] encData_byte = new byte[data.Length];
                encData_byte = Encoding.UTF8.GetBytes(data);
                // Standard Base64 alphabet, not the table used by VeltetecCipher. A null argument
                // ends up as a wrapped Exception.
                string encodedData = Convert.ToBase64String(encData_byte);

                return encodedData;
            }
            catch (Exception e)
            {
                throw new Exception("Error in base64Encode : " + e.Message);
            }
        }

        /// <summary>
        /// Base64 디코딩
        /// </summary>
        public static string Base64Decoding(string data)
        {
            try
            {
                // A UTF8Encoding built this way does not throw on invalid bytes, so malformed
                // UTF-8 turns into U+FFFD characters, while malformed Base64 makes
                // FromBase64String throw FormatException, which is rewrapped below.
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();

                byte[] todecode_byte = Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];

                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);

                return new String(decoded_char);

            }
            catch (Exception e)
            {
                // The wrapper keeps only the message, so callers cannot tell a Base64 format error
                // apart by exception type.
                throw new Exception("Error in base64Decode : " + e.Message);
            }
        }

        /// <summary>
        /// 파일명이나 전체 경로중 파일명을 추출해 점을 제외한 파일의 확장자만 리턴
        /// </summary>
        public static string GetFileExtension(string pFilePathOrName)
        {
            // 파일명만 뽑아낸다.
            if(pFilePathOrName.IndexOf("/") > -1 || pFilePathOrName.IndexOf("\\") > -1)
            {
                // dotIndex and dotIndex2 hold the last '/' and the last '\' positions, and the
                // later one marks where the file name starts; "C:\in/a.tar.gz" is cut after '/' to
                // "a.tar.gz".
                int dotIndex	= pFilePathOrName.LastIndexOf("/");
                int dotIndex2	= pFilePathOrName.LastIndexOf("\\");
                if(dotIndex > dotIndex2)
                {
                    pFilePathOrName = pFilePathOrName.Substring(dotIndex + 1);
                }
                else
                {
                    pFilePathOrName = pFilePathOrName.Substring(dotIndex2 + 1);
                }
            }

            string extension    = string.Empty;
            // Only the last dot splits: "a.tar.gz" gives "gz", ".bashrc" gives "bashrc", and a
            // name without a dot, or a path ending in a separator, gives an empty string.
            int lastDotIndex    = pFilePathOrName.LastIndexOf(".");
            if(lastDotIndex > -1)
            {
                extension       = pFilePathOrName.Substring(lastDotIndex + 1);
            }

            return extension;
        }

        /// <summary>
        /// 파일명이나 전체 경로중 파일명을 추출해 점을 포함한 파일의 확장자만 리턴
        /// </summary>
        public static string GetFileExtensionEx(string pFilePathOrName)
        {
            // 파일명만 뽑아낸다.
            if (pFilePathOrName.IndexOf("/") > -1 || pFilePathOrName.IndexOf("\\") > -1)
            {
                int dotIndex	= pFilePathOrName.LastIndexOf("/");
                int dotIndex2	= pFilePathOrName.LastIndexOf("\\");

                if(dotIndex > dotIndex2)
                {
                    pFilePathOrName = pFilePathOrName.Substring(dotIndex + 1);
                }
                else
                {
                    pFilePathOrName = pFilePathOrName.Substring(dotIndex2 + 1);
                }
            }
            string extension = string.Empty;
            int lastDotIndex = pFilePathOrName.LastIndexOf(".");

            if (lastDotIndex > -1)
            {
                // Keeps the dot: "a.tar.gz" gives ".gz", so appending this to GetFileNameOnly's
                // result rebuilds the name "a.tar.gz".
                extension = pFilePathOrName.Substring(lastDotIndex);
            }

            return extension;
        }

        /// <summary>
        /// 파일명이나 전체 경로 중에 파일명을 추출해 파일의 확장자를 제외한 파일명만 리턴
        /// </summary>
        public static string GetFileNameOnly(string pFileName)
        {
            if(pFileName.IndexOf("/") > -1 || pFileName.IndexOf("\\") > -1)
            {
                int dotIndex	= pFileName.LastIndexOf("/");
                int dotIndex2	= pFileName.LastIndexOf("\\");
                if(dotIndex > dotIndex2)
                {
                    pFileName = pFileName.Substring(dotIndex + 1);
                }
                else
                {
                    pFileName = pFileName.Substring(dotIndex2 + 1);
                }
            }
            
            string extOnly = string.Empty;
            // Everything before the last dot is kept: "/x/report.final.pdf" gives "report.final",
            // a name with no dot is returned whole, and ".env" gives an empty string.
            int extIndex = pFileName.LastIndexOf(".");

            if(extIndex > -1)
            {
                extOnly = pFileName.Substring(0, extIndex);
            }
            else
            {
                extOnly = pFileName;
            }

            return extOnly;
        }

        /// <summary>
        /// Guid.ToString() gives 36 lowercase characters of hex digits and hyphens; pRemoveDash
        /// drops the four hyphens, leaving 32 characters, and pLower false upper-cases the result.
        /// </summary>
        public static string GenerateUniqueKey(bool pLower, bool pRemoveDash)
        {
            Guid unique = Guid.NewGuid();
            string uniqueStr = unique.ToString();

            if(pRemoveDash)
            {
                uniqueStr = uniqueStr.Replace("-", "");
            }

            if(!pLower)
            {
                uniqueStr = uniqueStr.ToUpper();
            }

            return uniqueStr;
        }

        /// <summary>
        /// Unlike the helpers above, Path.GetFileName follows the running platform's separators, so
        /// on non-Windows systems a backslash stays part of the name.
        /// </summary>
        public static string GetFileNameByPath(string pFilePath)
        {
            return Path.GetFileName(pFilePath);
        }
    }
}
