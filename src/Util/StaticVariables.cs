using System;
using System.IO;

namespace Com.Obtarix.KUpload.Util
{
    /// <summary>
    /// 업로드/다운로드 처리에 공통으로 쓰이는 상수와 실행 중 바뀌는 공용 값
    /// </summary>
    public class StaticVariables
    {
        /// <summary>
        /// 서버 버전 (응답 배너와 기본 암호 키의 원천, 15자 이상)
        /// </summary>
        public static readonly string strServerVersion = "4.7.1031.2209.01";

        /// <summary>
        /// GetEncryptString / GetDecryptString 키의 원천 (14자 이상)
        /// </summary>
        public static readonly string strUploadServerString = "KUploadSrvNode7731";

        /// <summary>
        /// 파라미터 구분자: 항목 사이, 키와 값 사이, 헤더 이름과 값 사이
        /// </summary>
        public const char strVertical = '\v';
        public const char strFormfeed = '\f';
        public const char strBackspace = '\b';

        public static readonly char cPathChar = Path.DirectorySeparatorChar;

        /// <summary>
        /// 암호 키와 블록 크기 (byte)
        /// </summary>
        public const int iCipherKeySize128 = 16;
        public const int iCipherKeySize256 = 32;
        public const int iCipherBlockSize = 16;

        /// <summary>
        /// 파일 읽기/쓰기 버퍼, 압축률 측정 표본, 메모리에서 처리하는 Base64 본문의 최대 크기 (byte)
        /// </summary>
        public const int iBufferSize = 65536;
        public const int iBufferSizeCompressRate = 262144;
        public const long iMaxBufferCheckSize = 10485760;

        /// <summary>
        /// guid 임시 폴더의 링크 파일, 공용 증명값 파일, 재전송 청크 파일의 접미사
        /// </summary>
        public const string strTempSuffix = ".klnk";
        public const string strSVTempSuffix = ".kshv";
        public const string strReWriteTempSuffix = ".krwc";

        /// <summary>
        /// 응답 문자열 인코딩에 끼워 넣는 위치와 문자
        /// </summary>
        public static readonly int[] aryEdsk1 = new int[] { 3, 9, 5, 11 };
        public static readonly String[] aryEdsk2 = new String[] { "Q", "7", "m", "T", "2", "x", "K" };

        /// <summary>
        /// VeltetecCipher 문자 테이블의 나머지 부분
        /// </summary>
        public const string charSetBody = "QWERTYUIOPLKJHGFDSAZXCVBNM5820364179";
        public const string charSetTail = "+/=";

        /// <summary>
        /// 다른 도메인의 페이지로 응답을 돌려 줄 때 감싸는 스크립트
        /// </summary>
        public const string strPostMessageText1 = "<html><body><script type='text/javascript'>window.parent.postMessage('";
        public const string strPostMessageText2 = "', '*');</script></body></html>";

        /// <summary>
        /// 마지막으로 임시 폴더를 정리한 날짜 (yyyy-MM-dd)
        /// </summary>
        public static string strGarbageCleanDate = "";

        /// <summary>
        /// 같은 guid의 임시 폴더가 이미 있을 때 덧붙이는 일련 번호
        /// </summary>
        public static long lGuidAdditionNumber = 0;
    }
}
