using System;

namespace Com.Obtarix.KUpload.Common
{
    /// <summary>
    /// CustomError 클래스는 사용자 에러 처리할 경우 사용
    /// </summary>
    [Serializable]
    public class CustomError
    {
        /// <summary>
        /// 사용자 에러 코드 얻기
        /// </summary>
        /// <returns>사용자 에러 코드</returns>
        public String GetErrorCode()
        {
            return strCode;
        }

        /// <summary>
        /// 사용자 에러 메시지 얻기
        /// </summary>
        /// <returns>사용자 에러 메시지</returns>
        public String GetErrorMessage()
        {
            return strMessage;
        }

        /// <summary>
        /// 사용자 에러 코드
        /// </summary>
        private String strCode = String.Empty;

        /// <summary>
        /// 사용자 에러 메시지
        /// </summary>
        private String strMessage = String.Empty;

        /// <summary>
        /// CustomError 기본 생성자
        /// </summary>
        public CustomError()
        {
            // Default code and message for the case where no detail is supplied.
            strCode = "-1";
            strMessage = "사용자 에러입니다.";
        }

        /// <summary>
        /// CustomError 생성자
        /// </summary>
        /// <param name="message">사용자 에러 메시지</param>
        public CustomError(string message)
        {
            // The message-only constructor uses code "999", while the default one uses "-1", so
            // callers can tell the two cases apart by code.
            strCode = "999";
            strMessage = message;
        }

        /// <summary>
        /// CustomError 생성자
        /// </summary>
        /// <param name="code">사용자 에러 코드</param>
        /// <param name="message">사용자 에러 메시지</param>
        public CustomError(String code, String message)
        {
            // Both values are stored as given; a null argument is kept, so the getters can return
            // null.
            strCode = code;
            strMessage = message;
        }
    }
}
