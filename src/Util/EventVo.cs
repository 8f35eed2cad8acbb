/*
 * Carries values both ways between upload, download and cloud processing and the site's event
 * handlers. Processing fills fields such as context, guid, file names and log text before a
 * handler runs, then reads back what the handler changed: the custom error, response values,
 * download paths or streams, and range positions. Each field has a Get and Set pair that stores or
 * returns the value as given, with no checks, copies or conversions. Array and Hashtable getters
 * return the stored reference, so changing an element after Get also changes this object. String,
 * array and object fields start null, except the response custom value.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using Com.Obtarix.KUpload.Common;

namespace Com.Obtarix.KUpload.Util
{
    /// <summary>
    /// 이벤트 핸들러에 전달되고, 핸들러가 설정한 값을 처리에 돌려 주는 Value Object
    /// </summary>
    public class EventVo
    {
        /// <summary>
        /// 요청 HttpContext
        /// </summary>
        private HttpContext hcContext;
        /// <summary>
        /// Null until SetContext is called; the getter hands back the very object that was set.
        /// </summary>
        public HttpContext GetContext()
        {
            return hcContext;
        }
        public void SetContext(HttpContext pContext)
        {
            this.hcContext = pContext;
        }

        /// <summary>
        /// SettingVo에 등록한 사용자 객체
        /// </summary>
        private Hashtable htCustomObject;
        /// <summary>
        /// Returns the table itself, not a copy, so keys a handler adds or removes are seen by
        /// everyone holding this object.
        /// </summary>
        public Hashtable GetCustomObject()
        {
            return htCustomObject;
        }
        public void SetCustomObject(Hashtable pCustomObject)
        {
            this.htCustomObject = pCustomObject;
        }

        /// <summary>
        /// 클라이언트가 보낸 사용자 값 (k21)
        /// </summary>
        private String strCustomValue;
        /// <summary>
        /// Null until set; unlike the response custom value, a missing value is not turned into an
        /// empty string.
        /// </summary>
        public String GetCustomValue()
        {
            return strCustomValue;
        }
        public void SetCustomValue(String pCustomValue)
        {
            this.strCustomValue = pCustomValue;
        }

        /// <summary>
        /// 설정하면 요청을 이 에러로 실패 처리
        /// </summary>
        private CustomError oCustomError;
        /// <summary>
        /// Null until a handler sets one; the object is stored as given, so its code and message
        /// are exactly what the handler built.
        /// </summary>
        public CustomError GetCustomError()
        {
            return oCustomError;
        }
        public void SetCustomError(CustomError pCustomError)
        {
            this.oCustomError = pCustomError;
        }

        /// <summary>
        /// 업로드 guid (k12)
        /// </summary>
        private String strGuid;
        /// <summary>
        /// The raw text sent in k12 is kept here unchecked; UploadRequest.Run does its own
        /// path-character check on the parameter.
        /// </summary>
        public String GetGuid()
        {
            return strGuid;
        }
        public void SetGuid(String pGuid)
        {
            this.strGuid = pGuid;
        }

        /// <summary>
        /// 원본 파일명
        /// </summary>
        private String strOriginalFileName;
        /// <summary>
        /// Null until set; stored exactly as given, with no trimming of path parts.
        /// </summary>
        public String GetOriginalFileName()
        {
            return strOriginalFileName;
        }
        public void SetOriginalFileName(String pOriginalFileName)
        {
            this.strOriginalFileName = pOriginalFileName;
        }

        /// <summary>
        /// 파일 순번 (k20)
        /// </summary>
        private String strFileIndex;
        /// <summary>
        /// Kept as a string although it holds a number, so readers parse it themselves, and null or
        /// non-numeric text passes through unchanged.
        /// </summary>
        public String GetFileIndex()
        {
            return strFileIndex;
        }
        public void SetFileIndex(String pFileIndex)
        {
            this.strFileIndex = pFileIndex;
        }

        /// <summary>
        /// 업로드 요청 사이에 공유하는 값
        /// </summary>
        private String strShareValue;
        /// <summary>
        /// Stored as given and null until set; this object only holds the string.
        /// </summary>
        public String GetShareValue()
        {
            return strShareValue;
        }
        public void SetShareValue(String pShareValue)
        {
            this.strShareValue = pShareValue;
        }

        /// <summary>
        /// 로그 모드 (INFO, ERROR ...)
        /// </summary>
        private String strLogMode;
        /// <summary>
        /// Mode, text, date-time and path describe one log entry; all four are plain strings, so
        /// the date-time keeps whatever format the setter used.
        /// </summary>
        public String GetLogMode()
        {
            return strLogMode;
        }
        public void SetLogMode(String pLogMode)
        {
            this.strLogMode = pLogMode;
        }

        /// <summary>
        /// 로그 내용
        /// </summary>
        private String strLogText;
        public String GetLogText()
        {
            return strLogText;
        }
        public void SetLogText(String pLogText)
        {
            this.strLogText = pLogText;
        }

        /// <summary>
        /// 로그 일시
        /// </summary>
        private String strDatetime;
        public String GetDatetime()
        {
            return strDatetime;
        }
        public void SetDatetime(String pDatetime)
        {
            this.strDatetime = pDatetime;
        }

        /// <summary>
        /// 로그를 남긴 위치
        /// </summary>
        private String strPathInfo;
        public String GetPathInfo()
        {
            return strPathInfo;
        }
        public void SetPathInfo(String pPathInfo)
        {
            this.strPathInfo = pPathInfo;
        }

        /// <summary>
        /// false이면 로그를 쓰지 않음
        /// </summary>
        private bool bLogWriteFlag = true;
        /// <summary>
        /// Starts true and changes only on an explicit SetLogWriteFlag call.
        /// </summary>
        public bool GetLogWriteFlag()
        {
            return bLogWriteFlag;
        }
        public void SetLogWriteFlag(bool pLogWriteFlag)
        {
            this.bLogWriteFlag = pLogWriteFlag;
        }

        /// <summary>
        /// 업로드 파일이 저장될 서버 경로
        /// </summary>
        private String strNewFileLocation;
        /// <summary>
        /// Null until set; a handler may replace the path, and the object keeps whatever string it
        /// is given.
        /// </summary>
        public String GetNewFileLocation()
        {
            return strNewFileLocation;
        }
        public void SetNewFileLocation(String pNewFileLocation)
        {
            this.strNewFileLocation = pNewFileLocation;
        }

        /// <summary>
        /// 클라이언트에 돌려 줄 파일 경로
        /// </summary>
        private String strResponseFileServerPath;
        public String GetResponseFileServerPath()
        {
            return strResponseFileServerPath;
        }
        public void SetResponseFileServerPath(String pResponseFileServerPath)
        {
            this.strResponseFileServerPath = pResponseFileServerPath;
        }

        /// <summary>
        /// 클라이언트에 돌려 줄 사용자 값
        /// </summary>
        private String strResponseCustomValue = "";
        /// <summary>
        /// The only string field initialised to "", so reading it before any set gives an empty
        /// string rather than null.
        /// </summary>
        public String GetResponseCustomValue()
        {
            return strResponseCustomValue;
        }
        public void SetResponseCustomValue(String pResponseCustomValue)
        {
            this.strResponseCustomValue = pResponseCustomValue;
        }

        /// <summary>
        /// 업로드 파일의 해시 값
        /// </summary>
        private String strHashValue;
        public String GetHashValue()
        {
            return strHashValue;
        }
        public void SetHashValue(String pHashValue)
        {
            this.strHashValue = pHashValue;
        }

        /// <summary>
        /// true이면 응답 경로를 암호화
        /// </summary>
        private bool bPathEncrypt = false;
        /// <summary>
        /// Starts false, as does the download-side decrypt flag.
        /// </summary>
        public bool GetPathEncrypt()
        {
            return bPathEncrypt;
        }
        public void SetPathEncrypt(bool pPathEncrypt)
        {
            this.bPathEncrypt = pPathEncrypt;
        }

        /// <summary>
        /// true이면 같은 이름의 기존 파일을 그대로 둠
        /// </summary>
        private bool bSkipFlag = false;
        /// <summary>
        /// Starts false.
        /// </summary>
        public bool GetSkipFlag()
        {
            return bSkipFlag;
        }
        public void SetSkipFlag(bool pSkipFlag)
        {
            this.bSkipFlag = pSkipFlag;
        }

        /// <summary>
        /// false이면 이어올리기 대신 처음부터 업로드
        /// </summary>
        private bool bResumeFlag = true;
        /// <summary>
        /// Starts true, like the log-write and stream-skip flags; every other flag starts false.
        /// </summary>
        public bool GetResumeFlag()
        {
            return bResumeFlag;
        }
        public void SetResumeFlag(bool pResumeFlag)
        {
            this.bResumeFlag = pResumeFlag;
        }

        /// <summary>
        /// 다운로드 파일 경로 목록
        /// </summary>
        private String[] aryDownloadFilePath;
        /// <summary>
        /// The path, name and custom-value arrays are separate fields, and nothing here keeps their
        /// lengths equal, so code that pairs them by index has to check the lengths itself.
        /// </summary>
        public String[] GetDownloadFilePath()
        {
            return aryDownloadFilePath;
        }
        public void SetDownloadFilePath(String[] pDownloadFilePath)
        {
            this.aryDownloadFilePath = pDownloadFilePath;
        }

        /// <summary>
        /// 다운로드 파일명 목록
        /// </summary>
        private String[] aryDownloadFileName;
        /// <summary>
        /// Returns the stored array, so editing an element after Get renames that entry for later
        /// readers.
        /// </summary>
        public String[] GetDownloadFileName()
        {
            return aryDownloadFileName;
        }
        public void SetDownloadFileName(String[] pDownloadFileName)
        {
            this.aryDownloadFileName = pDownloadFileName;
        }

        /// <summary>
        /// 다운로드 사용자 값 목록
        /// </summary>
        private String[] aryDownloadCustomValue;
        /// <summary>
        /// Null until set; it may have a different length from the path array.
        /// </summary>
        public String[] GetDownloadCustomValue()
        {
            return aryDownloadCustomValue;
        }
        public void SetDownloadCustomValue(String[] pDownloadCustomValue)
        {
            this.aryDownloadCustomValue = pDownloadCustomValue;
        }

        /// <summary>
        /// true이면 다운로드 경로를 복호화
        /// </summary>
        private bool bPathDecrypt = false;
        public bool GetPathDecrypt()
        {
            return bPathDecrypt;
        }
        public void SetPathDecrypt(bool pPathDecrypt)
        {
            this.bPathDecrypt = pPathDecrypt;
        }

        /// <summary>
        /// 압축 파일 암호
        /// </summary>
        private String strZipFilePassword;
        /// <summary>
        /// Null until set; this class does not tell null apart from an empty password.
        /// </summary>
        public String GetZipFilePassword()
        {
            return strZipFilePassword;
        }
        public void SetZipFilePassword(String pZipFilePassword)
        {
            this.strZipFilePassword = pZipFilePassword;
        }

        /// <summary>
        /// 외부 파일 요청에 더할 HTTP 헤더
        /// </summary>
        private Hashtable htAddHttpHeader;
        /// <summary>
        /// Returns the stored table, so headers added to it after Get are seen by later readers of
        /// this object.
        /// </summary>
        public Hashtable GetAddHttpHeader()
        {
            return htAddHttpHeader;
        }
        public void SetAddHttpHeader(Hashtable pAddHttpHeader)
        {
            this.htAddHttpHeader = pAddHttpHeader;
        }

        /// <summary>
        /// 파일 대신 보낼 스트림 목록
        /// </summary>
        private Stream[] aryDownloadFileStream;
        /// <summary>
        /// The streams are only referenced; this class never opens, reads, seeks or closes them, so
        /// disposing them is left to whoever set them.
        /// </summary>
        public Stream[] GetDownloadFileStream()
        {
            return aryDownloadFileStream;
        }
        public void SetDownloadFileStream(Stream[] pDownloadFileStream)
        {
            this.aryDownloadFileStream = pDownloadFileStream;
        }

        /// <summary>
        /// 보낼 스트림의 길이 목록
        /// </summary>
        private long[] aryDownloadFileStreamLength;
        /// <summary>
        /// Matched to the streams by position: streams {s0, s1} with lengths {5, 9} mean s1 is
        /// taken as 9 bytes. Nothing here checks that the two arrays agree.
        /// </summary>
        public long[] GetDownloadFileStreamLength()
        {
            return aryDownloadFileStreamLength;
        }
        public void SetDownloadFileStreamLength(long[] pDownloadFileStreamLength)
        {
            this.aryDownloadFileStreamLength = pDownloadFileStreamLength;
        }

        /// <summary>
        /// false이면 스트림을 요청 위치로 옮기지 않음
        /// </summary>
        private bool bDownloadFileStreamSkip = true;
        /// <summary>
        /// Starts true.
        /// </summary>
        public bool GetDownloadFileStreamSkip()
        {
            return bDownloadFileStreamSkip;
        }
        public void SetDownloadFileStreamSkip(bool pDownloadFileStreamSkip)
        {
            this.bDownloadFileStreamSkip = pDownloadFileStreamSkip;
        }

        /// <summary>
        /// Range 헤더의 시작 위치
        /// </summary>
        private long lStartPositionByHeader = 0;
        /// <summary>
        /// The start defaults to 0, which is itself a valid offset.
        /// </summary>
        public long GetStartPositionByHeader()
        {
            return lStartPositionByHeader;
        }
        public void SetStartPositionByHeader(long pStartPositionByHeader)
        {
            this.lStartPositionByHeader = pStartPositionByHeader;
        }

        /// <summary>
        /// Range 헤더의 끝 위치
        /// </summary>
        private long lEndPositionByHeader = -1;
        /// <summary>
        /// The end defaults to -1, which no byte offset can be, so an end that was never set cannot
        /// be mistaken for a real position.
        /// </summary>
        public long GetEndPositionByHeader()
        {
            return lEndPositionByHeader;
        }
        public void SetEndPositionByHeader(long pEndPositionByHeader)
        {
            this.lEndPositionByHeader = pEndPositionByHeader;
        }

        /// <summary>
        /// 클라우드 인증 방식 (kg00)
        /// </summary>
        private String strAuthMethod;
        /// <summary>
        /// From here on the cloud fields are plain strings that this class only stores.
        /// </summary>
        public String GetAuthMethod()
        {
            return strAuthMethod;
        }
        public void SetAuthMethod(String pAuthMethod)
        {
            this.strAuthMethod = pAuthMethod;
        }

        /// <summary>
        /// 클라우드 객체 키
        /// </summary>
        private String strObjectKey;
        /// <summary>
        /// Null until set; changing the key does not update the title, folder or extension fields.
        /// </summary>
        public String GetObjectKey()
        {
            return strObjectKey;
        }
        public void SetObjectKey(String pObjectKey)
        {
            this.strObjectKey = pObjectKey;
        }

        /// <summary>
        /// 확장자를 뺀 객체 이름
        /// </summary>
        private String strObjectKeyTitleOnly;
        /// <summary>
        /// Stored apart from the object key and never derived from it here, so a setter that
        /// changes the key must set this as well.
        /// </summary>
        public String GetObjectKeyTitleOnly()
        {
            return strObjectKeyTitleOnly;
        }
        public void SetObjectKeyTitleOnly(String pObjectKeyTitleOnly)
        {
            this.strObjectKeyTitleOnly = pObjectKeyTitleOnly;
        }

        /// <summary>
        /// 객체 키의 폴더 부분
        /// </summary>
        private String strObjectKeyFolderPath;
        /// <summary>
        /// Like the title, this is set on its own and is never split out of the object key here.
        /// </summary>
        public String GetObjectKeyFolderPath()
        {
            return strObjectKeyFolderPath;
        }
        public void SetObjectKeyFolderPath(String pObjectKeyFolderPath)
        {
            this.strObjectKeyFolderPath = pObjectKeyFolderPath;
        }

        /// <summary>
        /// 파일 확장자
        /// </summary>
        private String strFileExtension;
        /// <summary>
        /// Null until set; whether it keeps a leading dot depends only on the setter.
        /// </summary>
        public String GetFileExtension()
        {
            return strFileExtension;
        }
        public void SetFileExtension(String pFileExtension)
        {
            this.strFileExtension = pFileExtension;
        }

        /// <summary>
        /// 파일 크기
        /// </summary>
        private String strFileSize;
        /// <summary>
        /// Sizes are kept as text such as "1048576", so readers have to parse them before
        /// comparing; compared as text, "9" sorts after "10".
        /// </summary>
        public String GetFileSize()
        {
            return strFileSize;
        }
        public void SetFileSize(String pFileSize)
        {
            this.strFileSize = pFileSize;
        }

        /// <summary>
        /// 전송된 크기
        /// </summary>
        private String strSentFileSize;
        /// <summary>
        /// Also text, independent of the total size; nothing here keeps it at or below the file
        /// size.
        /// </summary>
        public String GetSentFileSize()
        {
            return strSentFileSize;
        }
        public void SetSentFileSize(String pSentFileSize)
        {
            this.strSentFileSize = pSentFileSize;
        }

        /// <summary>
        /// 미리 서명된 주소
        /// </summary>
        private String strPresignedUrl;
        /// <summary>
        /// Stored as given, with no expiry or format check in this class.
        /// </summary>
        public String GetPresignedUrl()
        {
            return strPresignedUrl;
        }
        public void SetPresignedUrl(String pPresignedUrl)
        {
            this.strPresignedUrl = pPresignedUrl;
        }

        /// <summary>
        /// 임시 접근 키
        /// </summary>
        private String strTempAccessKeyId;
        /// <summary>
        /// The key id, secret key and session token below are three independent strings, and
        /// setting one leaves the others as they were.
        /// </summary>
        public String GetTempAccessKeyId()
        {
            return strTempAccessKeyId;
        }
        public void SetTempAccessKeyId(String pTempAccessKeyId)
        {
            this.strTempAccessKeyId = pTempAccessKeyId;
        }

        /// <summary>
        /// 임시 비밀 키
        /// </summary>
        private String strTempSecretKey;
        /// <summary>
        /// Null until set and returned exactly as stored.
        /// </summary>
        public String GetTempSecretKey()
        {
            return strTempSecretKey;
        }
        public void SetTempSecretKey(String pTempSecretKey)
        {
            this.strTempSecretKey = pTempSecretKey;
        }

        /// <summary>
        /// 임시 세션 토큰
        /// </summary>
        private String strSessionToken;
        /// <summary>
        /// Null until set; may be left null while the key pair is set.
        /// </summary>
        public String GetSessionToken()
        {
            return strSessionToken;
        }
        public void SetSessionToken(String pSessionToken)
        {
            this.strSessionToken = pSessionToken;
        }

        /// <summary>
        /// 클라우드 전송 결과 상태
        /// </summary>
        private String strStatus;
        /// <summary>
        /// Status and fail message are independent, so setting a new status does not clear an
        /// earlier fail message.
        /// </summary>
        public String GetStatus()
        {
            return strStatus;
        }
        public void SetStatus(String pStatus)
        {
            this.strStatus = pStatus;
        }

        /// <summary>
        /// 클라우드 전송 실패 메시지
        /// </summary>
        private String strFailMessage;
        /// <summary>
        /// Null until set; stored exactly as given.
        /// </summary>
        public String GetFailMessage()
        {
            return strFailMessage;
        }
        public void SetFailMessage(String pFailMessage)
        {
            this.strFailMessage = pFailMessage;
        }
    }
}
