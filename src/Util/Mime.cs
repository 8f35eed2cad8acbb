using System;
using System.Web;

namespace Com.Obtarix.KUpload.Util
{
    /// <summary>
    /// 파일명으로 MIME 타입 구하기
    /// </summary>
    public class Mime
    {
        public static String GetMimeType(String fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }
    }
}
