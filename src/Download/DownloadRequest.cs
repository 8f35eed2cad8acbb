/*
 * Handles one file download request. It first checks the krv request-validation stamp, then either
 * sends a zip already prepared in the temp folder (k05 = "2") or serves the paths listed in k26.
 * On the path branch, an optional start handler may supply streams, lengths, a skip flag, a zip
 * password, extra headers and a custom object, which are copied into the shared settings; paths
 * without a handler stream are first checked as local files or external URLs. One path is sent as
 * a single file and several as a zip, after which an optional end handler runs.
 */
using System;
using System.Collections;
using System.IO;

using Com.Obtarix.KUpload.Util;
using Com.Obtarix.Util;

namespace Com.Obtarix.KUpload.Download
{
    /// <summary>
    /// 파일 다운로드 관련된 요청 처리 클래스
    /// </summary>
    public class DownloadRequest : CommonUtils
    {
        // 변수: HTTP Context 클래스
        private System.Web.HttpContext hcContext;

        // 변수: 파일 다운로드 실행 핸들러(대리자)
        /// <summary>
        /// 파일 다운로드 실행 핸들러(대리자)
        /// </summary>
        ///
        // 업데이트일 : 2018/02/12
        private ExecuteDownloadEventDelegate eExecuteDownloadEvent;

        // 변수: 파일 다운로드 이후 실행 핸들러(대리자)
        /// <summary>
        /// 파일 다운로드 이후 실행 핸들러(대리자)
        /// </summary>
        // 업데이트일 : 2018/02/12
        private ExecuteDownloadEndEventDelegate eExecuteDownloadEndEvent;

        // 변수: 로그 실행 핸들러(대리자)
        /// <summary>
        /// 로그 실행 핸들러(대리자)
        /// </summary>
        // 업데이트일 : 2018/02/12
        private LoggerEventDelegate eLoggerEvent;

        // 변수: 파일 다운로드를 위한 환경설정 멤버 변수
        private SettingVo settingVo;

        // 변수: 파라매터 해시테이블
        /// <summary>
        /// 파라매터 해시테이블
        /// </summary>
        private Hashtable htParameter;

        /// <summary>
        /// DownloadRequest 생성자
        /// </summary>
        /// <param name="pContext">HTTP Context 클래스</param>
        /// <param name="pExecuteDownloadEvent">파일 다운로드 실행 핸들러(대리자)</param>
        /// <param name="pExecuteDownloadEndEvent">파일 다운로드 이후 실행 핸들러(대리자)</param>
        /// <param name="pLoggerEvent">로그 실행 핸들러(대리자)</param>
        /// <param name="pSettingVo">파일 다운로드를 위한 환경설정 객체</param>
        /// <param name="pParameter">파라매터 해시테이블</param>
        // 업데이트일 : 2018/02/12
        public DownloadRequest(System.Web.HttpContext pContext, ExecuteDownloadEventDelegate pExecuteDownloadEvent, ExecuteDownloadEndEventDelegate pExecuteDownloadEndEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            // Stores the references as given; either download handler may be null, in which case
            // Run skips that hook.
            this.hcContext = pContext;
            this.eExecuteDownloadEvent = pExecuteDownloadEvent;
            this.eExecuteDownloadEndEvent = pExecuteDownloadEndEvent;
            this.eLoggerEvent = pLoggerEvent;
            this.settingVo = pSettingVo;
            this.htParameter = pParameter;
        }

        /// <summary>
        /// 파일 다운로드 실행
        /// </summary>
        // 업데이트일 : 2018/02/12
        public void Run()
        {
            // Temp path, runtime name and status save type are read once up front because every
            // failure branch, including the final catch, needs them to report the error.
            String strTempPath = settingVo.GetTempPath();
            String strRuntimes = settingVo.GetRuntimes();

            // Without an id, html5 runtimes get no failure status recorded anywhere; only the HTTP
            // status code is set.
            String strId = (String) htParameter["k12"];     // 다운로드 상태 체크용 아이디

            // Only the exact value "0" turns off status recording; a missing value or any other
            // value keeps it on.
            String strUniqueId = (String) htParameter["k39"];           // 다운로드 아이디 고유값 생성 여부
            String strDownloadStatusSaveType = settingVo.GetDownloadStatusSave();       // 다운로드 상태 체크 저장방식

            try
            {
                String strRequestValidation = (String) htParameter["krv"];

                // A non-empty krv is enforced; an absent one passes unless forced validation is
                // switched on in the settings.
                if (!VeltetecUtils.GetNullOrEmpty(strRequestValidation))
                {
                    String strUserAgent = hcContext.Request.UserAgent;
                    // For the agent runtime, the User-Agent must start with the fixed marker in
                    // the code, ignoring case; a missing header, or the marker found anywhere but
                    // position 0, fails with code 403.
                    if (strRuntimes == "agent")
                    {
                        if (VeltetecUtils.GetNullOrEmpty(strUserAgent) || strUserAgent.ToUpper().IndexOf("RAONKDEXT5") != 0)
                        {
                            LogExec(eLoggerEvent, settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation);
                            // Failure reporting used throughout: the HTTP status is set, then
                            // non-html5 runtimes get code|message in the X-veltetec-err header.
                            // Html5 runtimes with an id instead record "F|0|code|message" under
                            // that id, in application state when the save type is "session" or
                            // through DownloadStatusInfoReadWrite in the temp folder when it is
                            // "file"; any other save type records nothing. Application state is
                            // shared by all requests, so the id alone keeps downloads apart.
                            hcContext.Response.StatusCode = 500;
                            if (strRuntimes != "html5")
                            {
                                hcContext.Response.AddHeader("X-veltetec-err", "403|Download request validation failed");
                            }
                            else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                            {
                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                {
                                    if (strDownloadStatusSaveType == "session")
                                    {
                                        hcContext.Application.Set(strId, "F|0|403|Download request validation failed");
                                    }
                                    else if (strDownloadStatusSaveType == "file")
                                    {
                                        DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|403|Download request validation failed");
                                    }
                                }
                            }

                            return;
                        }
                    }

                    // krv is read as a UTC yyyyMMddHHmmss stamp and compared as a 14-digit number
                    // with the current time. A stamp earlier than now has expired and fails with
                    // code 404, while one equal to or later than now passes. A non-numeric krv
                    // makes Int64.Parse throw, which the outer catch reports as code 500.
                    String strNowDate = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                    if (Int64.Parse(strRequestValidation) < Int64.Parse(strNowDate))
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate);
                        hcContext.Response.StatusCode = 500;
                        if (strRuntimes != "html5")
                        {
                            hcContext.Response.AddHeader("X-veltetec-err", "404|Download request validation failed");
                        }
                        else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                        {
                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                            {
                                if (strDownloadStatusSaveType == "session")
                                {
                                    hcContext.Application.Set(strId, "F|0|404|Download request validation failed");
                                }
                                else if (strDownloadStatusSaveType == "file")
                                {
                                    DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|404|Download request validation failed");
                                }
                            }
                        }

                        return;
                    }
                }
                else
                {
                    // With no krv at all and forced validation on, the request is refused with
                    // code 405.
                    if (settingVo.GetUseForceRequestValidation())
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation);
                        hcContext.Response.StatusCode = 500;
                        if (strRuntimes != "html5")
                        {
                            hcContext.Response.AddHeader("X-veltetec-err", "405|Download request validation failed");
                        }
                        else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                        {
                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                            {
                                if (strDownloadStatusSaveType == "session")
                                {
                                    hcContext.Application.Set(strId, "F|0|405|Download request validation failed");
                                }
                                else if (strDownloadStatusSaveType == "file")
                                {
                                    DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|405|Download request validation failed");
                                }
                            }
                        }

                        return;
                    }
                }

                // Mode "2" sends the prepared zip; any other value, including none, takes the
                // per-path branch below.
                String strDownloadMode = (String)htParameter["k05"];

                if (strDownloadMode == "2")
                {
                    // k32 gives the name shown to the client; without it the name is
                    // "download.zip", and otherwise the value is passed through GetHeaderFileName
                    // with the context.
                    String strDownloadFileName = (String) htParameter["k32"];
                    if (VeltetecUtils.GetNullOrEmpty(strDownloadFileName))
                    {
                        strDownloadFileName = "download.zip";
                    }
                    else
                    {
                        strDownloadFileName = GetHeaderFileName(hcContext, strDownloadFileName);
                    }

                    // The id becomes both a folder name and a file name, so an id with invalid
                    // file-name characters or ".." is refused. The ArgumentException lands in the
                    // outer catch and is reported as code 500.
                    if (!VeltetecUtils.GetNullOrEmpty(strId) && (strId.IndexOfAny(Path.GetInvalidFileNameChars()) > -1 || strId.Contains("..")))
                    {
                        throw new ArgumentException("Invalid download id");
                    }

                    // ZIP 파일을 디렉토리로 생성
                    String strZipFilePath = strTempPath + StaticVariables.cPathChar.ToString() + strId + StaticVariables.cPathChar.ToString() + strId + ".zip";

                    // 클라이언트로 파일 전송
                    SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, strZipFilePath, null, strDownloadFileName, false, null, true, null);
                }
                else
                {
                    // k26 holds the paths to send and k21 a custom value per path; both come back
                    // as arrays from GetParameterValue, and the path count sizes every per-file
                    // array below.
                    String[] strDownloadFilePaths = GetParameterValue(htParameter, "k26");
                    String[] strDownloadFilePathsCustomValue = GetParameterValue(htParameter, "k21");

                    int iDownloadFilePathsCount = strDownloadFilePaths.Length;

                    // One stream slot and one length slot per path, all null until the start
                    // handler fills them; if slot 0 is still null later, the files are read from
                    // their paths.
                    Stream[] fsDownloadFile = new Stream[iDownloadFilePathsCount];
                    String[] fsDownloadFileLength = new String[iDownloadFilePathsCount];

                    // The skip flag stays true when there is no start handler and otherwise takes
                    // the handler's value.
                    Boolean bDownloadFileSkip = true;
                    if (eExecuteDownloadEvent != null)
                    {
                        try
                        {
                            // The handler receives the context, the paths, their custom values,
                            // the custom object from the settings and the requested byte range.
                            EventVo eventVo = new EventVo();
                            eventVo.SetContext(hcContext);
                            eventVo.SetDownloadFilePath(strDownloadFilePaths);
                            eventVo.SetDownloadCustomValue(strDownloadFilePathsCustomValue);

                            eventVo.SetCustomObject(settingVo.GetCustomObject());

                            // The client's Range header is used unless k77 is given; then k77
                            // replaces it with "bytes=" in front, so k77 "0-1000" reads as
                            // "bytes=0-1000".
                            String strRangeClient = hcContext.Request.Headers["Range"];
                            // 업데이트일 : 2018/02/12, Range 기능(이어받기 서비스) 구현
                            String strRange = (String) htParameter["k77"];     // "0-1000", "0-"
                            if (!VeltetecUtils.GetNullOrEmpty(strRange))
                            {
                                strRangeClient = "bytes=" + strRange;
                            }

                            String[] strRanges = null;
                            Int64 iStartPosition = 0;
                            Int64 iEndPosition = -1;

                            if (!VeltetecUtils.GetNullOrEmpty(strRangeClient))
                            {
                                LogExec(eLoggerEvent, settingVo, "INFO", "Range : " + strRangeClient);

                                // Range: bytes = 0-1000
                                // Range: bytes = 0-
                                strRanges = strRangeClient.Split(new char[] { '=', '-' });

                                iStartPosition = Convert.ToInt64(strRanges[1]);
                                if (iStartPosition < 0)
                                {
                                    iStartPosition = 0;
                                }

                                LogExec(eLoggerEvent, settingVo, "INFO", "startPosition : " + iStartPosition.ToString());

                                // The end is read only when the split gives exactly three parts
                                // and the third is non-empty; otherwise it stays -1.
                                if (strRanges.Length == 3 && !String.IsNullOrEmpty(strRanges[2]))
                                {
                                    iEndPosition = Convert.ToInt64(strRanges[2]);
                                    LogExec(eLoggerEvent, settingVo, "INFO", "endPosition : " + iEndPosition.ToString());
                                }
                            }

                            // 업데이트일 : 2018/02/12, 파일 다운로드 팝업 창에서 [이어받기(전체)] 버튼을 누른 경우, 해당 파일 크기보다 사이즈가 크지 않도록 제한
                            String strBatchReceiveDownload = (String) htParameter["k03"];     // "1"
                            // When k03 is "1", the start position is capped at the local file size
                            // sent in k19x: start 5000 with k19x "3000" becomes 3000, while start
                            // 2000 stays 2000. A non-numeric k19x throws and is reported as code
                            // 100.
                            if (!VeltetecUtils.GetNullOrEmpty(strBatchReceiveDownload) && strBatchReceiveDownload == "1")
                            {
                                if (!VeltetecUtils.GetNullOrEmpty(htParameter["k19x"]))
                                {
                                    Int64 iBatchReceiveLocalFileSize = Int64.Parse((String) htParameter["k19x"]);
                                    if (iStartPosition > iBatchReceiveLocalFileSize)
                                    {
                                        iStartPosition = iBatchReceiveLocalFileSize;
                                    }
                                }
                            }

                            // The handler receives the start and end positions as plain numbers;
                            // an end of -1 means no end was given.
                            eventVo.SetStartPositionByHeader(iStartPosition);
                            eventVo.SetEndPositionByHeader(iEndPosition);

                            // The handler runs synchronously and may fill the event object;
                            // everything read back below comes from it.
                            eExecuteDownloadEvent(eventVo);

                            // Handler streams are copied slot by slot for as many paths as were
                            // requested, so a non-empty array must hold at least that many
                            // entries; a shorter one throws and is reported as code 100. A null or
                            // empty array leaves every slot null.
                            Stream[] fsOutDownloadFile = eventVo.GetDownloadFileStream();
                            if (fsOutDownloadFile != null && fsOutDownloadFile.Length > 0)
                            {
                                for (int i = 0; i < iDownloadFilePathsCount; i++)
                                {
                                    fsDownloadFile[i] = fsOutDownloadFile[i];
                                }
                            }

                            // Lengths are kept as strings, one per path, and are later passed with
                            // the matching streams to the send methods.
                            Int64[] fsOutDownloadFileLength = eventVo.GetDownloadFileStreamLength();
                            if (fsOutDownloadFileLength != null && fsOutDownloadFileLength.Length > 0)
                            {
                                for (int i = 0; i < iDownloadFilePathsCount; i++)
                                {
                                    fsDownloadFileLength[i] = fsOutDownloadFileLength[i].ToString();
                                }
                            }

                            bDownloadFileSkip = eventVo.GetDownloadFileStreamSkip();

                            // Handler outputs are stored on the shared settings object, which the
                            // send calls below receive. A password or a header table is applied
                            // only when the handler supplied one, but the custom object is always
                            // replaced by the handler's value.
                            String strZipFilePassword = eventVo.GetZipFilePassword();
                            if (!VeltetecUtils.GetNullOrEmpty(strZipFilePassword))
                            {
                                settingVo.SetZipFilePassword(strZipFilePassword);
                            }

                            Hashtable htAddHttpHeader = eventVo.GetAddHttpHeader();
                            if (htAddHttpHeader != null)
                            {
                                settingVo.SetAddHttpHeader(htAddHttpHeader);
                            }

                            settingVo.SetCustomObject(eventVo.GetCustomObject());
                        }
                        catch (Exception exc)
                        {
                            // Any exception from the handler, or from the range and size parsing
                            // above, ends the request as code 100 with the exception message,
                            // before anything is sent.
                            LogExec(eLoggerEvent, settingVo, "ERROR", "ExecuteDownloadEvent Exception : " + exc.ToString());
                            String strErrString = "100|ExecuteDownloadEvent Exception : " + exc.Message;

                            hcContext.Response.StatusCode = 500;
                            if (strRuntimes != "html5")
                            {
                                hcContext.Response.AddHeader("X-veltetec-err", strErrString);
                            }
                            else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                            {
                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                {
                                    if (strDownloadStatusSaveType == "session")
                                    {
                                        hcContext.Application.Set(strId, "F|0|" + strErrString);
                                    }
                                    else if (strDownloadStatusSaveType == "file")
                                    {
                                        DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|" + strErrString);
                                    }
                                }
                            }

                            return;
                        }

                    }

                    // A set k43 sends every path through the external-URL branch below. k44 lists
                    // search paths and may arrive as one string or a string array; both become a
                    // string array, which is empty when k44 is missing.
                    String strDownloadChange = (String) htParameter["k43"];
                    ArrayList alDownloadfilesSearchPath = new ArrayList();
                    if (htParameter["k44"] != null)
                    {
                        if (htParameter["k44"].GetType() == typeof(String))
                        {
                            alDownloadfilesSearchPath.Add((String)htParameter["k44"]);
                        }
                        else
                        {
                            String[] strDownloadfilesSearchPath = (String[])htParameter["k44"];
                            int iDownloadfilesSearchPathCount = strDownloadfilesSearchPath.Length;
                            for (int i = 0; i < iDownloadfilesSearchPathCount; i++)
                            {
                                alDownloadfilesSearchPath.Add(strDownloadfilesSearchPath[i]);
                            }
                        }
                    }

                    String[] strDownloadfilesSearchPathFinal = (String[]) alDownloadfilesSearchPath.ToArray(typeof(String));

                    // Slot 0 alone decides whether paths are checked: when the handler gave a
                    // first stream, no path in the list is validated.
                    if (fsDownloadFile[0] == null)
                    {
                        // 다운로드 파일의 유효성 체크 - 다운로드 파일 이벤트 처리 후, 파일 재 체크 필요
                        for (int i = 0; i < iDownloadFilePathsCount; i++)
                        {
                            // Local paths (k43 empty and not starting with "http") go through
                            // three checks in order: CheckFilePath, CheckDownloadFileExtension and
                            // AllowDirectoryPathCheck in mode "D". Each returns a non-empty
                            // message on failure; that message is reported as it stands, and the
                            // request stops at the first failing path.
                            if (VeltetecUtils.GetNullOrEmpty(strDownloadChange) && !strDownloadFilePaths[i].StartsWith("http"))
                            {
                                // 파일 경로 체크
                                String strResult = CheckFilePath(eLoggerEvent, settingVo, strDownloadFilePaths[i]);

                                if (!VeltetecUtils.GetNullOrEmpty(strResult))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (strRuntimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strResult);
                                    }
                                    else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSaveType == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strResult);
                                            }
                                            else if (strDownloadStatusSaveType == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|" + strResult);
                                            }
                                        }
                                    }

                                    return;
                                }

                                // 다운로드 가능 확장자 체크
                                strResult = CheckDownloadFileExtension(eLoggerEvent, settingVo, strDownloadFilePaths[i]);

                                if (!VeltetecUtils.GetNullOrEmpty(strResult))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (strRuntimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strResult);
                                    }
                                    else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSaveType == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strResult);
                                            }
                                            else if (strDownloadStatusSaveType == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|" + strResult);
                                            }
                                        }
                                    }

                                    return;
                                }

                                // 다운로드 허용 디렉토리 체크
                                strResult = AllowDirectoryPathCheck(eLoggerEvent, settingVo, strDownloadFilePaths[i], "D");
                                if (!VeltetecUtils.GetNullOrEmpty(strResult))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (strRuntimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strResult);
                                    }
                                    else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSaveType == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strResult);
                                            }
                                            else if (strDownloadStatusSaveType == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|" + strResult);
                                            }
                                        }
                                    }

                                    return;
                                }
                            }
                            else
                            {
                                // URL paths require external download to be enabled in the
                                // settings; otherwise the request fails with status 404 and code
                                // 017.
                                if (!settingVo.GetUseExternalDownload())
                                {
                                    LogExec(eLoggerEvent, settingVo, "ERROR", "File to download does not exist - FilePath : " + strDownloadFilePaths[i]);
                                    hcContext.Response.StatusCode = 404;
                                    if (strRuntimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", "017|File to download does not exist");
                                    }
                                    else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSaveType == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|017|File to download does not exist");
                                            }
                                            else if (strDownloadStatusSaveType == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|017|File to download does not exist");
                                            }
                                        }
                                    }

                                    return;
                                }

                                String strDomain = hcContext.Request.Url.Scheme + "://" + hcContext.Request.Url.Authority;
                                LogExec(eLoggerEvent, settingVo, "INFO", "strDomain : " + strDomain);

                                String strResult = AllowExternalDownloadUrlCheck(eLoggerEvent, settingVo, strDownloadFilePaths[i], strDomain, strDownloadChange);
                                if (!VeltetecUtils.GetNullOrEmpty(strResult))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (strRuntimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strResult);
                                    }
                                    else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSaveType == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strResult);
                                            }
                                            else if (strDownloadStatusSaveType == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|" + strResult);
                                            }
                                        }
                                    }

                                    return;
                                }
                            }
                        }
                    }

                    // Exactly one path is sent as a single file, and more than one is zipped. If
                    // k26 yields no paths at all, the slot-0 check above throws, and the outer
                    // catch answers with code 500.
                    if (iDownloadFilePathsCount == 1)
                    {
                        // The client-facing name comes from k31. Without it, the name is a
                        // GenerateUniqueKey value plus the extension GetFileExtensionEx finds in
                        // the path, so the path's own base name is not used.
                        String strDownloadFileName = (String) htParameter["k31"];
                        if (VeltetecUtils.GetNullOrEmpty(strDownloadFileName))
                        {
                            // 파일 경로 중, 파일 이름 추출
                            String strDownloadFileExt = VeltetecUtils.GetFileExtensionEx(strDownloadFilePaths[0]);
                            strDownloadFileName = VeltetecUtils.GenerateUniqueKey(false, true) + strDownloadFileExt;
                        }
                        else
                        {
                            strDownloadFileName = GetHeaderFileName(hcContext, strDownloadFileName);
                        }

                        LogExec(eLoggerEvent, settingVo, "INFO", "strFileOriginalName : " + strDownloadFileName);

                        // A file read from its path also gets the search paths; a handler stream
                        // is sent with its length string and no search paths.
                        if (fsDownloadFile[0] == null)
                        {
                            SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, strDownloadFilePaths[0], null, strDownloadFileName, false, null, bDownloadFileSkip, strDownloadfilesSearchPathFinal);
                        }
                        else
                        {
                            SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, null, fsDownloadFile[0], strDownloadFileName, false, fsDownloadFileLength[0], bDownloadFileSkip, null);
                        }

                    }
                    else
                    {
                        // The zip takes the k32 name or "download.zip", and k31 is read here as an
                        // array of per-file names for SendZipFileToClient.
                        String strDownloadFileName = (String) htParameter["k32"];
                        if (VeltetecUtils.GetNullOrEmpty(strDownloadFileName))
                        {
                            strDownloadFileName = "download.zip";
                        }
                        else
                        {
                            strDownloadFileName = GetHeaderFileName(hcContext, strDownloadFileName);
                        }

                        // 다운로드 파일 이름들 - 업데이트일 : 2018/02/12
                        String[] strOutDownloadFileNames = GetParameterValue(htParameter, "k31");

                        // Slot 0 decides again: either all paths are sent with the search paths,
                        // or all handler streams with their lengths.
                        if (fsDownloadFile[0] == null)
                        {
                            SendZipFileToClient(hcContext, settingVo, htParameter, strDownloadFilePaths, null, strOutDownloadFileNames, strDownloadFileName, null, strDownloadfilesSearchPathFinal);
                        }
                        else
                        {
                            SendZipFileToClient(hcContext, settingVo, htParameter, null, fsDownloadFile, strOutDownloadFileNames, strDownloadFileName, fsDownloadFileLength, null);
                        }
                    }

                    // The end handler runs only after the send call has returned. It gets a fresh
                    // event object with the same paths and custom values and the current custom
                    // object from the settings, which the start handler may have replaced.
                    if (eExecuteDownloadEndEvent != null)
                    {
                        try
                        {
                            EventVo eventVo = new EventVo();
                            eventVo.SetContext(hcContext);
                            eventVo.SetDownloadFilePath(strDownloadFilePaths);
                            eventVo.SetDownloadCustomValue(strDownloadFilePathsCustomValue);

                            eventVo.SetCustomObject(settingVo.GetCustomObject());

                            eExecuteDownloadEndEvent(eventVo);
                        }
                        catch (Exception exc)
                        {
                            // A failing end handler is reported with code 100, the same way as the
                            // start handler.
                            LogExec(eLoggerEvent, settingVo, "ERROR", "ExecuteDownloadEndEvent Exception : " + exc.ToString());
                            String strErrString = "100|ExecuteDownloadEndEvent Exception : " + exc.Message;

                            hcContext.Response.StatusCode = 500;
                            if (strRuntimes != "html5")
                            {
                                hcContext.Response.AddHeader("X-veltetec-err", strErrString);
                            }
                            else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                            {
                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                {
                                    if (strDownloadStatusSaveType == "session")
                                    {
                                        hcContext.Application.Set(strId, "F|0|" + strErrString);
                                    }
                                    else if (strDownloadStatusSaveType == "file")
                                    {
                                        DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|" + strErrString);
                                    }
                                }
                            }

                            return;
                        }
                    }
                }

                // Reached on every successful path, including the prepared-zip mode.
                LogExec(eLoggerEvent, settingVo, "INFO", "File download OK");
            }
            catch (Exception exc)
            {
                // Catches everything not handled above, such as a malformed krv, an invalid id or
                // a k44 of another type, and reports code 500 with the exception message.
                LogExec(eLoggerEvent, settingVo, "ERROR", "Download Request Error - " + exc.StackTrace + " - " + exc.ToString());
                hcContext.Response.StatusCode = 500;
                if (strRuntimes != "html5")
                {
                    hcContext.Response.AddHeader("X-veltetec-err", "500|Download Request Error Exception : " + exc.Message);
                }
                else if (strRuntimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                {
                    if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                    {
                        if (strDownloadStatusSaveType == "session")
                        {
                            hcContext.Application.Set(strId, "F|0|500|Download Request Error Exception: " + exc.Message);
                        }
                        else if (strDownloadStatusSaveType == "file")
                        {
                            DownloadStatusInfoReadWrite(settingVo, strTempPath, "W", strId, "F|0|500|Download Request Error Exception: " + exc.Message);
                        }
                    }
                }
            }
        }
    }
}
