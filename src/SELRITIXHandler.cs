/*
 * Serves as the entry point of an upload/download web handler. Process reads the request into a
 * shared parameter table, sets up per-request checks in settingVo, and then runs the one request
 * class that the "kc" command code selects, passing on the caller's event delegates. InitParameter
 * may be called first so that subscribers can read parameters early; if it is not, Process builds
 * the table itself, and the custom-error, parameter-lookup and request-mode helpers then read that
 * same table. Viewer builds an HTML preview page in two rounds. Static helpers encrypt or decrypt
 * files and strings with Rijndael in CBC mode with PKCS7 padding.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using Ionic.Zip;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Upload;
using Com.Obtarix.KUpload.Download;

namespace Com.Obtarix.KUpload
{
    /// <summary>
    /// SELRITIXHandler
    /// </summary>
    public class SELRITIXHandler : CommonUtils, IDisposable
    {
        #region FIELD

        /// <summary>
        /// 객체 삭제 체크 FLAG
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// SELRITIX Handler의 설정
        /// </summary>
        public SettingVo settingVo = new SettingVo();

        /// <summary>
        /// 파라미터 목록
        /// </summary>
        public Hashtable htParameter;

        #endregion

        #region EVENT

        /// <summary>
        /// Upload 수행 전 이벤트(업로드 요청 발생시 동작)
        /// </summary>
        public event BeforeUploadEventDelegate BeforeUploadEvent;

        /// <summary>
        /// Resume Upload 확인 이벤트(업로드 요청 발생시 동작)
        /// </summary>
        public event BeforeResumeUploadEventDelegate BeforeResumeUploadEvent;

        /// <summary>
        /// Upload 수행 후 이벤트(업로드 수행 후 동작)
        /// </summary>
        public event AfterUploadEventDelegate AfterUploadEvent;

        /// <summary>
        /// 다운로드 수행 전 이벤트(다운로드 요청 발생시 동작)
        /// </summary>
        public event BeforeDownloadEventDelegate BeforeDownloadEvent;

        /// <summary>
        /// 다운로드 수행 이벤트(원하는 실행문 처리)
        /// </summary>
        public event ExecuteDownloadEventDelegate ExecuteDownloadEvent;

        /// <summary>
        /// 다운로드 수행 후 이벤트(다운로드 수행 후 동작)
        /// </summary>
        public event ExecuteDownloadEndEventDelegate ExecuteDownloadEndEvent;

        /// <summary>
        /// 다운로드 수행 후 이벤트(다운로드 수행 후 동작)
        /// </summary>
        public event AfterDownloadEventDelegate AfterDownloadEvent;

        /// <summary>
        /// Logger 이벤트
        /// </summary>
        public event LoggerEventDelegate LoggerEvent;

        /// <summary>
        /// 사용자 Custom 요청 이벤트
        /// </summary>
        public event CustomRequestEventDelegate CustomRequestEvent;

        #endregion

        #region Public METHOD

        /// <summary>
        ///  SELRITIX handler의 초기 파라미터 값을 셋팅
        /// </summary>
        /// <param name="pContext"></param>
        public void InitParameter(HttpContext pContext)
        {
            // Builds a log prefix from the client IP and, once parameters are parsed, the
            // transaction code; the second SetLogAddText call passes the combined string, so a
            // request with both gets "IP : x GUID : y ".
            String logString = "";

            String clientIp = GetClientIpAddress(pContext);
            if (!VeltetecUtils.GetNullOrEmpty(clientIp))
            {
                logString += "IP : " + clientIp + " ";
                settingVo.SetLogAddText(logString);
            }

            // A Referer or an Origin header marks the caller as a browser runtime. The error paths
            // in Process read this to decide whether to add the X-veltetec-err header.
            Uri urlReferrer = pContext.Request.UrlReferrer;
            string[] originValues = pContext.Request.Headers.GetValues("Origin");

            if (urlReferrer != null || originValues != null)
            {
                settingVo.SetRuntimes("html5");
            }

            // The parsed table is stored in the field, so a later Process or Viewer call on the
            // same instance reuses it instead of parsing again.
            htParameter = new ParameterSetting(pContext, LoggerEvent, settingVo).Run();

            // "k12" is the value logged as GUID; it is appended to the prefix only when present.
            String transCode = (String)htParameter["k12"];
            if (!VeltetecUtils.GetNullOrEmpty(transCode))
            {
                logString += "GUID : " + transCode + " ";
                settingVo.SetLogAddText(logString);
            }
        }

        /// <summary>
        /// 업로드 다운로드 기능 수행
        /// </summary>
        /// <param name="pContext"></param>
        public void Process(HttpContext pContext)
        {
            // Both start empty before the try so the catch block can read them; a failure before
            // they are assigned makes the catch treat the request as neither html5 nor "c11".
            String requestedRuntime = "";
            String commandMode = "";

            try
            {
                string testReq = pContext.Request.Params["r"];
                string reqMethod = pContext.Request.HttpMethod;

                // A "r" parameter of "test" or "check", or any OPTIONS request, returns before
                // parsing or logging. Only "check" writes a body ("[OK]"); "test" and OPTIONS get
                // an empty response.
                if ((!VeltetecUtils.GetNullOrEmpty(testReq) && (testReq == "test" || testReq == "check")) || reqMethod.ToLower() == "options")
                {
                    if (testReq == "check")
                    {
                        pContext.Response.Clear();
                        pContext.Response.Write(GetResponseString(pContext, htParameter, "<SELRITIX>[OK]</SELRITIX>"));
                    }

                    return;
                }

                // Repeats the IP prefix and header-based runtime detection from InitParameter,
                // because Process can run without it.
                String logString = "";

                String clientIp = GetClientIpAddress(pContext);
                if (!VeltetecUtils.GetNullOrEmpty(clientIp))
                {
                    logString += "IP : " + clientIp + " ";
                    settingVo.SetLogAddText(logString);
                }

                Uri urlReferrer = pContext.Request.UrlReferrer;
                string[] originValues = pContext.Request.Headers.GetValues("Origin");

                if (urlReferrer != null || originValues != null)
                {
                    settingVo.SetRuntimes("html5");
                }

                // Read after the header check, so this holds either the configured runtime or the
                // "html5" just set.
                requestedRuntime = settingVo.GetRuntimes();

                // Parameters are parsed once per instance; when InitParameter already ran, its
                // table is reused here.
                if (htParameter == null)
                {
                    htParameter = new ParameterSetting(pContext, LoggerEvent, settingVo).Run();
                }

                // "kc" is the command code that picks the handler below; a missing value takes the
                // null branch at the end.
                commandMode = (String)htParameter["kc"];
                LogExec(LoggerEvent, settingVo, "INFO", "Runtimes : " + requestedRuntime);

                String transCode = (String)htParameter["k12"];
                if (!VeltetecUtils.GetNullOrEmpty(transCode))
                {
                    logString += "GUID : " + transCode + " ";
                    settingVo.SetLogAddText(logString);
                }

                // The temp folder is resolved before dispatch so that every request class can read
                // it from settingVo.
                string storagePath = GetTempPath(LoggerEvent, settingVo, pContext);
                settingVo.SetTempPath(storagePath);
                
                if (commandMode != null)
                {
                    // Commands that take file names or paths get a path-check regex. Of those, all
                    // but c10, c11 and c14 also get an extension-check regex.
                    if (commandMode == "c01"
                        || commandMode == "c02"
                        || commandMode == "c04"
                        || commandMode == "c05"
                        || commandMode == "c10"
                        || commandMode == "c11"
                        || commandMode == "c14"
                        || commandMode == "c70"
                    )
                    {
                        // The pattern is an alternation of three literal tokens. When semicolons
                        // are allowed in paths, the ";|" alternative is removed, which leaves
                        // "%00|%zz".
                        string sFilePathCheckString = ";|%00|%zz";
                        
                        if (this.settingVo.GetUseFilePathSemicolon())
                        {
                            sFilePathCheckString = sFilePathCheckString.Replace(";|", "");
                        }
                        this.settingVo.SetCheckFilePathRegex( new Regex(@sFilePathCheckString));
                        
                        if (commandMode == "c01"
                            || commandMode == "c02"
                            || commandMode == "c04"
                            || commandMode == "c05"
                            || commandMode == "c70"
                        )
                        {
                            // The extension pattern is a negated character class. With allowed
                            // symbols "_" and "-" it becomes "[^0-9a-zA-Z_-]", which matches any
                            // character other than letters, digits, underscore and hyphen. Symbols
                            // are appended without escaping, so each must already be valid inside
                            // a character class.
                            string[] limitAllowSpecialSymbol = this.settingVo.GetAllowExtensionSpecialSymbol();
                            string sFileExtensionCheckString = "[^0-9a-zA-Z";
                            
                            if (limitAllowSpecialSymbol != null)
                            {
                                for (int i = 0, limitCnt = limitAllowSpecialSymbol.Length; i < limitCnt; i++)
                                {
                                    sFileExtensionCheckString += limitAllowSpecialSymbol[i];
                                }
                            }
                            sFileExtensionCheckString += "]";

                            this.settingVo.SetCheckFileExtensionRegex( new Regex(@sFileExtensionCheckString));
                        }
                    }

                    // Used by c02 and c11 to choose between the plain request class and its
                    // Integrated counterpart.
                    string chunkFlagValue = "";

                    switch (commandMode)
                    {
                        // c20 and c24 are accepted but do nothing, so they end with no body and no
                        // error.
                        case "c20":
                        case "c24":
                            break;

                        case "c00":
                            //임시 폴더 정리
                            string today = DateTime.Now.ToString("yyyy-MM-dd");
                            // Garbage cleaning only runs when it is enabled in settings; the
                            // handler check at the end of this case runs for every c00 request
                            // either way.
                            if (settingVo.GetUseGarbageClean())
                            {
                                // The last-clean date is static, so all handler instances in the
                                // process share it. It is updated before cleaning starts: the
                                // first c00 request of a new day triggers the clean, and later
                                // requests that day skip it.
                                if (VeltetecUtils.GetNullOrEmpty(StaticVariables.strGarbageCleanDate) || Convert.ToDateTime(StaticVariables.strGarbageCleanDate) < Convert.ToDateTime(today))
                                {
                                    StaticVariables.strGarbageCleanDate = today;

                                    // A default list of directories that cleaning must not touch
                                    // is set only when settings supply none. Windows is detected
                                    // by "win" anywhere in the OS version string. The Windows
                                    // entries expand user-profile and system folders from
                                    // environment variables, and FileInfo.FullName turns them into
                                    // absolute paths.
                                    if (settingVo.GetNotAllowGarbageCleanDirectoryPath() == null)
                                    {
                                        if (Environment.OSVersion.ToString().ToLower().IndexOf("win") > -1)
                                        {
                                            settingVo.SetNotAllowGarbageCleanDirectoryPath
                                            (
                                                new string[]
                                                {
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%USERPROFILE%\\Application Data")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%USERPROFILE%\\AppData")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%USERPROFILE%\\Local Settings\\Application Data")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%USERPROFILE%\\Start Menu\\Programs")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%windir%")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%ProgramData%")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%ProgramFiles%")).FullName,
                                                    new FileInfo(Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%")).FullName
                                                }
                                            );
                                        }
                                        else
                                        {
                                            // On other systems the list is a fixed set of
                                            // root-level system directories.
                                            settingVo.SetNotAllowGarbageCleanDirectoryPath(
                                                new string[]
                                                {
                                                     "/bin",
                                                     "/boot",
                                                     "/etc",
                                                     "/sbin",
                                                     "/usr/bin",
                                                     "/usr/include",
                                                     "/usr/lib",
                                                     "/usr/sbin",
                                                     "/lib"
                                                }
                                            );
                                        }
                                    }
                                    // Runs with the protected-directory list already stored in
                                    // settingVo, which it shares with every other request class.
                                    new GarbageClean(pContext, LoggerEvent, settingVo).Run();
                                }
                            }
                            // Runs on every c00 request, whether or not cleaning ran.
                            new HandlerCheck(pContext, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c01":
                            // c01 prepares an upload and is the only command that receives the
                            // resume-check event.
                            new Upload.PrepareRequest(pContext, BeforeUploadEvent, BeforeResumeUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c02":
                            // A "k100" that is empty or "0" picks UploadRequest; any other value
                            // picks IntegratedUploadRequest.
                            chunkFlagValue = (String)htParameter["k100"];

                            if (VeltetecUtils.GetNullOrEmpty(chunkFlagValue) || chunkFlagValue == "0")
                            {
                                new UploadRequest(pContext, BeforeUploadEvent, AfterUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            }
                            else
                            {
                                new IntegratedUploadRequest(pContext, BeforeUploadEvent, AfterUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            }
                            break;

                        case "c03":
                            // c03 finishes an upload and receives only the after-upload event.
                            new Upload.EndRequest(pContext, AfterUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c04":
                        case "c05":
                            // c04 and c05 share one class and both received the path and extension
                            // regexes above.
                            new UploadEmptyRequest(pContext, BeforeUploadEvent, AfterUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c07":
                            // c07 runs with the logger only, without upload events, and without
                            // the path regex.
                            new DeleteRequest(pContext, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c10":
                            new Download.PrepareRequest(pContext, BeforeDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c11":

                            // The same "k100" rule as c02 chooses between DownloadRequest and
                            // IntegratedDownloadRequest. Only the Integrated class also receives
                            // the before- and after-download events.
                            chunkFlagValue = (String)htParameter["k100"];

                            if (VeltetecUtils.GetNullOrEmpty(chunkFlagValue) || chunkFlagValue == "0")
                            {
                                new DownloadRequest(pContext, ExecuteDownloadEvent, ExecuteDownloadEndEvent, LoggerEvent, settingVo, htParameter).Run();
                            }
                            else
                            {
                                new IntegratedDownloadRequest(pContext, BeforeDownloadEvent, ExecuteDownloadEvent, ExecuteDownloadEndEvent, AfterDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            }
                            break;

                        case "c12":
                            new Download.EndRequest(pContext, AfterDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c14":
                            // c14 receives the path regex but not the extension regex.
                            new OpenRequest(pContext, ExecuteDownloadEvent, AfterDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c15":
                            new DownloadStatus(pContext, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c16":
                            new ViewerStatus(pContext, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c21":
                            new ConfigXml(pContext, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c22":
                            new GetFileSize(pContext, BeforeDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c23":
                            // c23 needs only the context and the logger, not settings or
                            // parameters.
                            new EmptyIamgeOutput(pContext, LoggerEvent).Run();
                            break;

                        case "c25":
                            new GetFileInfoInFolder(pContext, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c70":
                            // The c70 to c73 commands go to classes in the Cloud namespace; only
                            // c70 gets the path and extension regexes.
                            new Cloud.UploadPrepareRequest(pContext, BeforeUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c71":
                            new Cloud.UploadEndRequest(pContext, AfterUploadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c72":
                            new Cloud.DownloadPrepareRequest(pContext, BeforeDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c73":
                            new Cloud.DownloadEndRequest(pContext, AfterDownloadEvent, LoggerEvent, settingVo, htParameter).Run();
                            break;

                        case "c900":
                            // c900 hands the subscriber only the context, wrapped in an EventVo.
                            // With no subscriber, or if the subscriber throws, the request ends
                            // with nothing written by this method.
                            if (CustomRequestEvent != null)
                            {
                                try
                                {
                                    EventVo eventVo = new EventVo();
                                    eventVo.SetContext(pContext);
                                    CustomRequestEvent(eventVo);
                                }
                                catch (Exception)
                                {
                                    //Exception가 발생해도 Pass
                                }
                            }
                            break;

                        default:
                            // For an unknown command, non-browser runtimes also get the error in
                            // an X-veltetec-err header. Every caller gets a cleared response
                            // containing "[FAIL]" and the code-message text, encrypted according
                            // to the request's "secureMode" and "secureKey".
                            if (requestedRuntime != "html5")
                            {
                                pContext.Response.AddHeader("X-veltetec-err", "002|Wrong command value");
                            }
                            LogExec(LoggerEvent, settingVo, "ERROR", "Wrong command value - Command " + commandMode);

                            pContext.Response.Clear();
                            pContext.Response.Write(GetResponseString(pContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("002|Wrong command value", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
                            return;
                    }
                }
                else
                {
                    // A null "kc" is handled the same way, with code 001.
                    if (requestedRuntime != "html5")
                    {
                        pContext.Response.AddHeader("X-veltetec-err", "001|Command value is null");
                    }

                    LogExec(LoggerEvent, settingVo, "ERROR", "Command value is null - Command : " + commandMode);
                    pContext.Response.Clear();
                    pContext.Response.Write(GetResponseString(pContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("001|Command value is null", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
                }
            }
            catch (Exception e)
            {
                // 파라미터를 읽기 전에 실패했으면 빈 파라미터로 오류를 응답한다
                if (htParameter == null)
                {
                    // An empty table makes the secureMode and secureKey lookups below return null,
                    // so a second exception is not thrown inside the catch.
                    htParameter = new Hashtable();
                }

                // For a non-browser c11 download, the failure is reported only through status 500
                // and the header; the response is not cleared and gets no FAIL body.
                if (requestedRuntime != "html5" && commandMode == "c11")
                {
                    pContext.Response.StatusCode = 500;
                    pContext.Response.AddHeader("X-veltetec-err", "000|Error occured on the server side");

                    LogExec(LoggerEvent, settingVo, "ERROR", "Error occured on the server side - " + e.StackTrace + " - " + e.ToString());
                    return;
                }
                else
                {
                    // Every other failure clears the response and writes the encrypted 000
                    // message. The header is added only for non-html5 runtimes, and the full stack
                    // trace goes to the log only.
                    if (requestedRuntime != "html5")
                    {
                        pContext.Response.AddHeader("X-veltetec-err", "000|Error occured on the server side");
                    }

                    LogExec(LoggerEvent, settingVo, "ERROR", "Error occured on the server side - " + e.StackTrace + " - " + e.ToString());
                    pContext.Response.Clear();
                    pContext.Response.Write(GetResponseString(pContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("000|Error occured on the server side", (String)htParameter["secureMode"], (String)htParameter["secureKey"]) + "</SELRITIX>"));
                }
            }
        }

        /// <summary>
        /// 사용자 custom 메세지를 출력 - 에러 발생시 호출
        /// </summary>
        /// <param name="pCustomErrorCode">사용자 에러 코드</param>
        /// <param name="pCustomErrorMessage">사용자 에러 메세지</param>
        /// <returns>[FAIL]사용자에러코드|사용자 에러 메세지</returns>
        public String GetCustomErrorMessage(String pCustomErrorCode, String pCustomErrorMessage)
        {
            // Needs htParameter to be filled by InitParameter or Process first; otherwise the
            // secureMode lookup throws. Code "E1" with message "denied" returns "[FAIL]" followed
            // by the encrypted text "E1|denied".
            LogExec(LoggerEvent, settingVo, "ERROR", "Custom Error : code - " + pCustomErrorCode + " message - " + pCustomErrorMessage);
            return "[FAIL]" + GetEncryptStringCommon(pCustomErrorCode + "|" + pCustomErrorMessage, (String)htParameter["secureMode"], (String)htParameter["secureKey"]);
        }

        /// <summary>
        /// 사용자 custom 메세지를 출력 - 에러 발생시 호출
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        /// <param name="pCustomErrorCode">사용자 에러 코드</param>
        /// <param name="pCustomErrorMessage">사용자 에러 메세지</param>
        /// <returns>[FAIL]사용자에러코드|사용자 에러 메세지</returns>
        public String GetCustomErrorMessage(HttpContext pContext, String pCustomErrorCode, String pCustomErrorMessage)
        {
            // Same as the two-argument form, but the result is also passed through
            // GetResponseString with the request context before it is returned.
            LogExec(LoggerEvent, settingVo, "ERROR", "Custom Error : code - " + pCustomErrorCode + " message - " + pCustomErrorMessage);
            return GetResponseString(pContext, htParameter, "[FAIL]" + GetEncryptStringCommon(pCustomErrorCode + "|" + pCustomErrorMessage, (String)htParameter["secureMode"], (String)htParameter["secureKey"]));
        }

        /// <summary>
        /// 넘어오는 파라미터의 값을 String[] 값으로 반환해주는 메소드
        /// </summary>
        /// <param name="pKeyName">파라미터 이름</param>
        /// <returns>파라미터의 value</returns>
        public String[] GetParameterValue(String pKeyName)
        {
            // Stored values are either one String or a String[]. A single value is wrapped in a
            // one-element array, so callers get an array, or null when the key is missing or
            // nothing has been parsed. Any other stored type would fail the cast.
            if (htParameter != null && htParameter[pKeyName] != null)
            {
                if (htParameter[pKeyName].GetType() == typeof(String))
                {
                    return new String[] { (String)htParameter[pKeyName] };
                }
                else
                {
                    return (String[])htParameter[pKeyName];
                }
            }
            return null;
        }

        /// <summary>
        /// BeforeUploadEvent에서 options.customValue 를 String[] 값으로 반환해주는 메소드
        /// </summary>
        /// <returns>option.customValue 의 value</returns>
        public String[] GetCustomValue()
        {
            // Reads "k21", the customValue the client sent, through the same array rule.
            return GetParameterValue("k21");
        }

        /// <summary>
        /// Uploader와 Downloader를 구분하는 메소드
        /// </summary>
        /// <returns>
        /// Upload : 업로더에서 요청한 기능
        /// Download : 다운로더에서 요청한 기능
        /// Check : Handler체크에서 요청한 기능
        /// Garbage : Garbage Cleaning 기능
        /// Config : Config 파일 Write 기능
        /// FileSize : A파일 용량을 구하는 기능
        /// </returns>
        public String GetRequestMode()
        {
            // Maps command codes to a category name. Codes not listed, such as c24, c25, c70 to
            // c73 and c900, return an empty string. Needs htParameter to be filled already, or the
            // lookup throws.
            String returnMode = "";
            String commandMode = (String)htParameter["kc"];

            if (commandMode != null)
            {
                switch (commandMode)
                {
                    case "c00":
                        returnMode = "Check";
                        break;

                    case "c01":
                    case "c02":
                    case "c03":
                    case "c04":
                    case "c05":
                    case "c07":
                        returnMode = "Upload";
                        break;

                    case "c10":
                    case "c11":
                    case "c12":
                    case "c14":
                    case "c15":
                    case "c16":
                        returnMode = "Download";
                        break;

                    case "c20":
                        returnMode = "Garbage";
                        break;

                    case "c21":
                        returnMode = "Config";
                        break;

                    case "c22":
                        returnMode = "FileSize";
                        break;

                    // c23 reports the same "Check" category as c00.
                    case "c23":
                        returnMode = "Check";
                        break;
                }
            }
            return returnMode;
        }

        /// <summary>
        /// 사용자가 Eventlog에 로그를 등록하는 메소드
        /// </summary>
        /// <param name="pLogMode">Log Mode:
        /// error : Error일 경우
        /// info : information을 위한 필요한 정보
        /// warn : Warning일 경우</param>
        /// <param name="pLogText">Log Text : 로그에 남길 text</param>
        public void LogAdd(String pLogMode, String pLogText)
        {
            // Sends user log entries through the same logger event and settings as the handler's
            // own entries.
            LogExec(LoggerEvent, settingVo, pLogMode, pLogText);
        }

        /// <summary>
        /// 해당 FilePath의 파일의 Hash Value를 추출하는 메소드
        /// </summary>
        /// <param name="pFilePath">파일경로</param>
        /// <param name="pHashMode">추출방식(MD5, SHA1, SHA256)</param>
        /// <returns>Hash Value</returns>
        public String HashValueExtract(String pFilePath, String pHashMode)
        {
            // Calls the inherited five-argument overload with an empty HMAC key, for the plain
            // digest modes.
            return HashValueExtract(LoggerEvent, settingVo, pFilePath, pHashMode, "");
        }

        /// <summary>
        /// 해당 FilePath의 파일의 Hash Value를 추출하는 메소드
        /// </summary>
        /// <param name="pFilePath">파일경로</param>
        /// <param name="pHashMode">추출방식(MD5, SHA1, SHA256, HMAC, HMACSHA1, HMACSHA256)</param>
        /// <param name="pHashKey">HMAC의 Key 값</param>
        /// <returns>Hash Value</returns>
        public String HashValueExtract(String pFilePath, String pHashMode, String pHashKey)
        {
            // Passes the caller's HMAC key through to the same inherited overload.
            return HashValueExtract(LoggerEvent, settingVo, pFilePath, pHashMode, pHashKey);
        }

        /// <summary>
        /// 해당 파일을 지정된 알고리즘을 이용하여 암호화하는 메소드
        /// 파일을 덮어쓰기로 저장됨
        /// </summary>
        /// <param name="pMode">알고리즘(aes128, aes256)</param>
        /// <param name="pKey">암호화에 사용될 키값</param>
        /// <param name="pFilePath">원본 파일 경로</param>
        /// <returns>[OK] 또는 [FAIL]Exception 메시지</returns>
        public static String EncryptFile(String pMode, String pKey, String pFilePath)
        {
            // Returns "" without touching the file when mode, key or path is empty. Otherwise it
            // returns "[OK]", or "[FAIL]" followed by the exception text.
            String returnValue = "";
            if (!(VeltetecUtils.GetNullOrEmpty(pMode) || VeltetecUtils.GetNullOrEmpty(pKey) || VeltetecUtils.GetNullOrEmpty(pFilePath)))
            {
                try
                {
                    string cipherMode = "";

                    // Mode matching ignores case, and a key longer than the chosen size is cut to
                    // that many characters. Any other mode leaves the key size at 0, which
                    // Rijndael rejects when KeySize is set, so the outer catch reports "[FAIL]".
                    pMode = pMode.ToLower();

                    if (pMode == "aes128")
                    {
                        if (pKey.Length > StaticVariables.iCipherKeySize128)
                        {
                            pKey = pKey.Substring(0, StaticVariables.iCipherKeySize128);
                        }

                        cipherMode = "1";
                    }
                    else if (pMode == "aes256")
                    {
                        if (pKey.Length > StaticVariables.iCipherKeySize256)
                        {
                            pKey = pKey.Substring(0, StaticVariables.iCipherKeySize256);
                        }

                        cipherMode = "2";
                    }

                    int cipherKeySize = 0;

                    if (cipherMode == "1")
                    {
                        cipherKeySize = StaticVariables.iCipherKeySize128;
                    }
                    else if (cipherMode == "2")
                    {
                        cipherKeySize = StaticVariables.iCipherKeySize256;
                    }

                    int cipherBlockSize = StaticVariables.iCipherBlockSize;

                    // The key's UTF-8 bytes fill Key from the start, and the first block-size
                    // bytes of the same key also become the IV. Shorter keys leave the remaining
                    // bytes zero, and Math.Min trims longer byte runs; for example, a 3-character
                    // ASCII key fills the first 3 bytes of both arrays. Multi-byte characters can
                    // make the byte run longer than the character count that was checked above.
                    byte[] Key = new byte[cipherKeySize];
                    byte[] IV = new byte[cipherBlockSize];

                    byte[] bytes = Encoding.UTF8.GetBytes(pKey);
                    Array.Copy(bytes, Key, Math.Min(Key.Length, bytes.Length));
                    Array.Copy(bytes, IV, Math.Min(IV.Length, bytes.Length));

                    // DecryptFile uses the same mode, padding and key/IV derivation, so a file
                    // encrypted here is restored only with the same mode and key string.
                    RijndaelManaged rj = new RijndaelManaged();
                    rj.KeySize = cipherKeySize * 8;
                    rj.BlockSize = cipherBlockSize * 8;
                    rj.Mode = CipherMode.CBC;
                    rj.Padding = PaddingMode.PKCS7;
                    rj.Key = Key;
                    rj.IV = IV;

                    FileStream fs = null;
                    CryptoStream cs = null;
                    FileStream fis = null;

                    // Streams the file in chunks of StaticVariables.iBufferSize bytes rather than
                    // loading it whole.
                    int readBufferSize = StaticVariables.iBufferSize;

                    byte[] buffer = new byte[readBufferSize];

                    int bytesRead = 0;

                    try
                    {
                        //원본 파일을 읽어서 암호화한다.
                        fs = new FileStream(pFilePath + ".encrypt", FileMode.Create, FileAccess.Write, FileShare.None);
                        // The ciphertext goes to a sibling ".encrypt" file opened with
                        // FileShare.None. The source is opened read-only but still lets other
                        // handles read and write it.
                        cs = new CryptoStream(fs, rj.CreateEncryptor(), CryptoStreamMode.Write);
                        fis = File.Open(pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                        while ((bytesRead = fis.Read(buffer, 0, readBufferSize)) > 0)
                        {
                            cs.Write(buffer, 0, bytesRead);
                        }

                        // FlushFinalBlock writes the padded last block; without it the encrypted
                        // output would be missing its tail.
                        cs.FlushFinalBlock();
                    }
                    catch (Exception e)
                    {
                        returnValue = "[FAIL]Exception - " + e.ToString();
                    }
                    finally
                    {
                        // All three streams are closed before the original is deleted or replaced,
                        // because open handles would block those file operations. Closing cs also
                        // closes fs, so the fs.Close that follows repeats the close.
                        if (cs != null)
                        {
                            cs.Close();
                        }

                        if (fs != null)
                        {
                            fs.Close();
                        }

                        if (fis != null)
                        {
                            fis.Close();
                        }

                        // Inside finally, "[OK]" is set only when nothing above has recorded a
                        // failure.
                        if (returnValue == "")
                        {
                            returnValue = "[OK]";
                        }
                    }
                    //원본 파일 삭제후 덮어씌우기
                    if (returnValue == "[OK]")
                    {
                        // Replaces the original in two steps: delete it, then rename the
                        // ".encrypt" file to the original name.
                        File.Delete(pFilePath);
                        File.Move(pFilePath + ".encrypt", pFilePath);
                    }
                    else
                    {
                        // On failure, the partial ".encrypt" file is removed so no half-written
                        // copy is left next to the original.
                        if (File.Exists(pFilePath + ".encrypt"))
                        {
                            File.Delete(pFilePath + ".encrypt");
                        }
                    }
                }
                catch (Exception e)
                {
                    returnValue = "[FAIL]Exception - " + e.ToString();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// 해당 파일을 지정된 알고리즘을 이용하여 복호화하는 메소드
        /// 파일은 덮어쓰기로 저장됨
        /// </summary>
        /// <param name="pMode">알고리즘(aes128, aes256)</param>
        /// <param name="pKey">복호화에 사용될 키값</param>
        /// <param name="pFilePath">원본 파일 경로</param>
        /// <returns>[OK] 또는 [FAIL]Exception 메시지</returns>
        public static String DecryptFile(String pMode, String pKey, String pFilePath)
        {
            // An empty save path means the file is decrypted in place through a ".decrypt"
            // temporary file.
            return DecryptFile(pMode, pKey, pFilePath, "");
        }

        /// <summary>
        /// 해당 파일을 지정된 알고리즘을 이용하여 복호화하는 메소드
        /// 파일은 pSaveFilePath로 저장됨
        /// </summary>
        /// <param name="pMode">알고리즘(aes128, aes256)</param>
        /// <param name="pKey">복호화에 사용될 키값</param>
        /// <param name="pFilePath">원본 파일 경로</param>
        /// <param name="pSaveFilePath">복호화된 파일이 저장될 파일 경로</param>
        /// <returns>[OK] 또는 [FAIL]Exception 메시지</returns>
        public static String DecryptFile(String pMode, String pKey, String pFilePath, String pSaveFilePath)
        {
            String returnValue = "";
            if (!(VeltetecUtils.GetNullOrEmpty(pMode) || VeltetecUtils.GetNullOrEmpty(pKey) || VeltetecUtils.GetNullOrEmpty(pFilePath)))
            {
                try
                {
                    string cipherMode = "";

                    // Mode, key truncation and key/IV derivation match EncryptFile exactly. A
                    // different mode or key string produces a different Key and IV, and the
                    // padding check at the final block then normally fails.
                    pMode = pMode.ToLower();

                    if (pMode == "aes128")
                    {
                        if (pKey.Length > StaticVariables.iCipherKeySize128)
                        {
                            pKey = pKey.Substring(0, StaticVariables.iCipherKeySize128);
                        }

                        cipherMode = "1";
                    }
                    else if (pMode == "aes256")
                    {
                        if (pKey.Length > StaticVariables.iCipherKeySize256)
                        {
                            pKey = pKey.Substring(0, StaticVariables.iCipherKeySize256);
                        }

                        cipherMode = "2";
                    }

                    int cipherKeySize = 0;

                    if (cipherMode == "1")
                    {
                        cipherKeySize = StaticVariables.iCipherKeySize128;
                    }
                    else if (cipherMode == "2")
                    {
                        cipherKeySize = StaticVariables.iCipherKeySize256;
                    }

                    int cipherBlockSize = StaticVariables.iCipherBlockSize;

                    byte[] Key = new byte[cipherKeySize];
                    byte[] IV = new byte[cipherBlockSize];

                    byte[] bytes = Encoding.UTF8.GetBytes(pKey);
                    Array.Copy(bytes, Key, Math.Min(Key.Length, bytes.Length));
                    Array.Copy(bytes, IV, Math.Min(IV.Length, bytes.Length));

                    RijndaelManaged rj = new RijndaelManaged();
                    rj.KeySize = cipherKeySize * 8;
                    rj.BlockSize = cipherBlockSize * 8;
                    rj.Mode = CipherMode.CBC;
                    rj.Padding = PaddingMode.PKCS7;
                    rj.Key = Key;
                    rj.IV = IV;

                    FileStream fs = null;
                    CryptoStream cs = null;
                    FileStream fis = null;

                    int readBufferSize = StaticVariables.iBufferSize;

                    byte[] buffer = new byte[readBufferSize];

                    int bytesRead = 0;

                    try
                    {
                        // With no save path, output goes to pFilePath + ".decrypt" and later
                        // replaces the original. With a save path, the original stays untouched
                        // and output goes straight there, overwriting any existing file because of
                        // FileMode.Create.
                        string saveDecryptFilePath = string.Empty;
                        if (VeltetecUtils.GetNullOrEmpty(pSaveFilePath))
                        {
                            saveDecryptFilePath = pFilePath + ".decrypt";
                        }
                        else
                        {
                            saveDecryptFilePath = pSaveFilePath;
                        }
                        //원본 파일을 읽어서 복호화한다.
                        fs = new FileStream(saveDecryptFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        cs = new CryptoStream(fs, rj.CreateDecryptor(), CryptoStreamMode.Write);
                        fis = File.Open(pFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                        while ((bytesRead = fis.Read(buffer, 0, readBufferSize)) > 0)
                        {
                            cs.Write(buffer, 0, bytesRead);
                        }
                        // A wrong key or damaged input normally throws here on the PKCS7 check,
                        // which records "[FAIL]".
                        cs.FlushFinalBlock();
                    }
                    catch (Exception e)
                    {
                        returnValue = "[FAIL]Exception - " + e.ToString();
                    }
                    finally
                    {
                        if (cs != null)
                        {
                            try
                            {
                                cs.Close();
                            }
                            catch (Exception)
                            {
                                // 복호화에 실패했으면 Close 가 마지막 블록을 다시 처리하다 실패하므로, 아래 스트림은 따로 닫는다
                            }
                        }

                        // fs and fis are closed outside the cs try, so both are released even when
                        // cs.Close throws.
                        if (fs != null)
                        {
                            fs.Close();
                        }

                        if (fis != null)
                        {
                            fis.Close();
                        }

                        if (returnValue == "")
                        {
                            returnValue = "[OK]";
                        }
                    }
                    //원본 파일 삭제후 덮어씌우기
                    if (returnValue == "[OK]")
                    {
                        // Only the in-place case swaps files; a caller-supplied save path is
                        // already the final destination.
                        if (VeltetecUtils.GetNullOrEmpty(pSaveFilePath))
                        {
                            File.Delete(pFilePath);
                            File.Move(pFilePath + ".decrypt", pFilePath);
                        }
                    }
                    else
                    {
                        // On failure, the partial output is deleted from whichever path it was
                        // written to, including a caller-supplied one.
                        String failFilePath = VeltetecUtils.GetNullOrEmpty(pSaveFilePath) ? pFilePath + ".decrypt" : pSaveFilePath;
                        if (File.Exists(failFilePath))
                        {
                            File.Delete(failFilePath);
                        }
                    }
                }
                catch (Exception e)
                {
                    returnValue = "[FAIL]Exception - " + e.ToString();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// 문자열을 암호화하는 메소드
        /// </summary>
        /// <param name="pString">인코딩할 data(Base64로 인코딩됨)</param>
        /// <returns>인코딩된 data</returns>
        public static String GetEncryptString(String pString)
        {
            // Any exception, including a null input, is swallowed and returns "".
            String returnValue = "";

            try
            {
                // Key material is the first 14 characters of
                // StaticVariables.strUploadServerString. Substring throws if that string is
                // shorter, and the empty catch then returns "".
                String ivString = StaticVariables.strUploadServerString.Substring(0, 14); //최대 16byte

                // Key and IV are both sized by iCipherKeySize128 and filled with the same bytes,
                // with unused trailing bytes left zero. GetDecryptString derives them the same
                // way, so strings round-trip only between these two methods.
                byte[] Key = new byte[StaticVariables.iCipherKeySize128];
                byte[] IV = new byte[StaticVariables.iCipherKeySize128];

                byte[] bytes = Encoding.UTF8.GetBytes(ivString);
                Array.Copy(bytes, Key, Math.Min(Key.Length, bytes.Length));
                Array.Copy(bytes, IV, Math.Min(IV.Length, bytes.Length));

                RijndaelManaged rj = new RijndaelManaged();
                rj.KeySize = 128;
                rj.BlockSize = 128;
                rj.Mode = CipherMode.CBC;
                rj.Padding = PaddingMode.PKCS7;
                rj.Key = Key;
                rj.IV = IV;

                ICryptoTransform encryptor = rj.CreateEncryptor();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] encoded = Encoding.UTF8.GetBytes(pString);
                        cryptoStream.Write(encoded, 0, encoded.Length);
                        cryptoStream.FlushFinalBlock();
                        cryptoStream.Close();
                        // The crypto stream is closed first so all output is in the memory stream.
                        // MemoryStream.ToArray still works after close, and the result is Base64
                        // text.
                        returnValue = Convert.ToBase64String(memoryStream.ToArray());

                        memoryStream.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
            return returnValue;
        }

        /// <summary>
        /// 문자열을 복호화하는 메소드
        /// </summary>
        /// <param name="pString">디코딩할 data(Base64로 인코딩된 값)</param>
        /// <returns>디코딩된 data</returns>
        public static String GetDecryptString(String pString)
        {
            // Expects Base64 produced by GetEncryptString. Invalid Base64, a different key or bad
            // padding throws and returns "".
            String returnValue = "";

            try
            {
                String ivString = StaticVariables.strUploadServerString.Substring(0, 14); //최대 16byte

                byte[] Key = new byte[StaticVariables.iCipherKeySize128];
                byte[] IV = new byte[StaticVariables.iCipherKeySize128];

                byte[] bytes = Encoding.UTF8.GetBytes(ivString);
                Array.Copy(bytes, Key, Math.Min(Key.Length, bytes.Length));
                Array.Copy(bytes, IV, Math.Min(IV.Length, bytes.Length));

                RijndaelManaged rj = new RijndaelManaged();
                rj.KeySize = 128;
                rj.BlockSize = 128;
                rj.Mode = CipherMode.CBC;
                rj.Padding = PaddingMode.PKCS7;
                rj.Key = Key;
                rj.IV = IV;

                // The explicit Key and IV passed here are the same ones already set on rj.
                ICryptoTransform decryptor = rj.CreateDecryptor(rj.Key, rj.IV);

                using (MemoryStream msDecrypt = new MemoryStream())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                    {
                        byte[] encoded = Convert.FromBase64String(pString);
                        csDecrypt.Write(encoded, 0, encoded.Length);
                        csDecrypt.FlushFinalBlock();
                        csDecrypt.Close();
                        // The decrypted bytes are read as UTF-8, matching the encoding used in
                        // GetEncryptString.
                        returnValue = Encoding.UTF8.GetString(msDecrypt.ToArray());

                        msDecrypt.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
            return returnValue;
        }

        /// <summary>
        /// SELRITIX Viewer 기능 수행
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        public void Viewer(HttpContext pContext)
        {
            // Uses the same IP prefix as Process. Runtime detection here instead checks the
            // User-Agent: any agent that does not contain "selritix", in any case, counts as
            // html5, and a missing agent leaves the setting unchanged.
            String logString = "";

            String clientIp = GetClientIpAddress(pContext);
            if (!VeltetecUtils.GetNullOrEmpty(clientIp))
            {
                logString += "IP : " + clientIp + " ";
                settingVo.SetLogAddText(logString);
            }

            String userAgent = pContext.Request.UserAgent;

            if (!VeltetecUtils.GetNullOrEmpty(userAgent) && userAgent.ToLower().IndexOf("selritix") == -1)
            {
                settingVo.SetRuntimes("html5");
            }
            
            HttpRequest request = pContext.Request;
            HttpResponse response = pContext.Response;
            
            // Parameters are parsed only if InitParameter or Process has not already done so on
            // this instance.
            if (htParameter == null)
            {
                htParameter = new ParameterSetting(pContext, LoggerEvent, settingVo).Run();
            }
            
            // These asset paths are used only when isUseBase64Js is true; otherwise the page
            // refers to fixed relative "_dev" paths.
            String viewerJsPath = settingVo.GetViewerJsPath();
            String photoViewerJsPath = settingVo.GetPhotoViewerJsPath();
            String photoViewerCssPath = settingVo.GetPhotoViewerCssPath();
            String viewerBase64JsPath = settingVo.GetViewerBase64JsPath();
            String viewerCssPath = settingVo.GetViewerCssPath();
            String viewerLoadingImagePath = settingVo.GetViewerLoadingImagePath();
            String viewerBrokenImagePath = settingVo.GetViewerBrokenImagePath();
            StringBuilder sbWriter = new StringBuilder();

            // "k01" (popupInit) picks the form variant and whether customValue travels with the
            // download link; "k31" is the file name whose extension picks the page layout.
            String popupInit = (String)htParameter["k01"];
            String fileName = (String)htParameter["k31"];
            String customValue = (String)htParameter["k21"];
            String viewerDomain = (String)htParameter["k33"];
            String urlFormat = "";
            if (!string.IsNullOrEmpty(viewerDomain))
            {
                // When "k33" holds a domain, both rounds emit this script to set document.domain.
                // The value is encoded for JavaScript because it sits inside a quoted literal.
                urlFormat = @"<script> document.domain = '" + HttpUtility.JavaScriptStringEncode(viewerDomain) + "'; </script>";
            }
            else
            {
                viewerDomain = "";
            }

            String viewerCloseImagePath = (String)htParameter["k34"];

            // A missing action URL, or one IsWebUrl rejects, falls back to this request's own
            // path, so the form posts back to the same handler.
            String viewerActionUrl = (String)htParameter["k35"];
            
            if (string.IsNullOrEmpty(viewerActionUrl) || !IsWebUrl(viewerActionUrl))
                viewerActionUrl = request.Path;

            String titleBarStyle = (String)htParameter["k36"];
            String btnCloseYn = (String)htParameter["k37"];
            String downloadHandlerUrl = (String)htParameter["k38"];
            // The first-round form posts "vc" as 1, and its presence sends the second request to
            // the viewer page instead of another form.
            String viewerCheck = request["vc"];

            // The first round runs only when "k34" is non-empty and "vc" is absent. It writes a
            // page that posts itself back with the transaction code and custom parameters.
            if (!string.IsNullOrEmpty(viewerCloseImagePath) && viewerCheck == null)
            {
                LogExec(LoggerEvent, settingVo, "INFO", "SELRITIX Viewer Process Start");
                LogExec(LoggerEvent, settingVo, "INFO", "PopUpInit : " + viewerCloseImagePath);

                string transCodeName = "";
                string transCodeValue = "";

                // The first non-empty value among k00, k01, k10 and k11 in the raw request is
                // carried forward under the same name. "+" becomes "%2B" so it is not read as a
                // space when the value is URL-decoded; if none is set, name and value stay empty.
                if (!VeltetecUtils.GetNullOrEmpty(request["k00"]))
                {
                    transCodeName = "k00";
                    transCodeValue = request["k00"].Replace("+", "%2B");
                }
                else if (!VeltetecUtils.GetNullOrEmpty(request["k01"]))
                {
                    transCodeName = "k01";
                    transCodeValue = request["k01"].Replace("+", "%2B");
                }
                else if (!VeltetecUtils.GetNullOrEmpty(request["k10"]))
                {
                    transCodeName = "k10";
                    transCodeValue = request["k10"].Replace("+", "%2B");
                }
                else if (!VeltetecUtils.GetNullOrEmpty(request["k11"]))
                {
                    transCodeName = "k11";
                    transCodeValue = request["k11"].Replace("+", "%2B");
                }

                string paramData = "";

                string queryString = "";

                // The query part of the action URL is kept so that custom parameters already in it
                // are not sent again as form fields.
                if (viewerActionUrl.IndexOf("?") > -1)
                {
                    queryString = viewerActionUrl.Substring(viewerActionUrl.IndexOf("?") + 1);
                }

                //Custom Parameter
                foreach (string key in htParameter.Keys)
                {
                    // Custom parameters are stored with a "[C]" prefix, which is stripped for the
                    // field name; a name already in the action URL is skipped. With action
                    // "view.aspx?a=1", "[C]a" is skipped and "[C]b" becomes a hidden input named
                    // "b".
                    if (key.StartsWith("[C]") && 
                        !queryString.StartsWith(key.Substring(3) + "=") && 
                        queryString.IndexOf("&" + key.Substring(3) + "=") == -1)
                    {
                        if(htParameter[key].GetType() == typeof(String))
                        {
                            paramData += "            <input type='hidden' name='" + HttpUtility.HtmlEncode(key.Substring(3)) + "' value='" + HttpUtility.HtmlEncode((String)htParameter[key]) + "' />";
                        }
                        else
                        {
                            // A multi-valued parameter produces one hidden input per value under
                            // the same name. Hashtable order is not fixed, so field order can vary
                            // between requests.
                            String[] valueArr = (String[])htParameter[key];

                            for (int i = 0, cnt = valueArr.Length; i < cnt; i++)
                            {
                                paramData += "            <input type='hidden' name='" + HttpUtility.HtmlEncode(key.Substring(3)) + "' value='" + HttpUtility.HtmlEncode(valueArr[i]) + "' />";
                            }
                        }
                    }
                }

                // Encoded only now, after the "?" search above has run on the raw URL, because
                // both values go into double-quoted HTML attributes.
                viewerActionUrl = HttpUtility.HtmlEncode(viewerActionUrl);
                transCodeValue = HttpUtility.HtmlEncode(transCodeValue);

                // "0" adds customValue as a URL-encoded k21 field, and any positive number leaves
                // it out. A null popupInit converts to 0, so neither page is written and the
                // cleared response stays empty. A non-numeric value throws, because this round has
                // no try block.
                if (popupInit == "0")
                {
                    sbWriter.AppendFormat(
@"<html>
    <head>
        <title>SELRITIX Viewer</title>
        <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>
        {0}
        <script>
            function formSubmit() {{
                var selritixForm = document.getElementById('selritixForm');
                selritixForm.submit();
            }}
        </script>
    </head>
    <body onload='formSubmit();'>
        <form id='selritixForm' method='post' target='_self' action=""{1}"">
            <input type='hidden' name='{2}' value=""{3}"" />
            <input type='hidden' name='k21' value=""{4}"" />
            <input type='hidden' name='vc' value=""1"" />
            {5}
        </form>
    </body>
</html>", urlFormat, viewerActionUrl, transCodeName, transCodeValue, HttpUtility.UrlEncode(customValue), paramData);
                }
                else if (Convert.ToInt32(popupInit) > 0)
                {
                    sbWriter.AppendFormat(
@"<html>
    <head>
        <title>SELRITIX Viewer</title>
        <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>
        {0}
        <script>
            function formSubmit() {{
                var selritixForm = document.getElementById('selritixForm');
                selritixForm.submit();
            }}
        </script>
    </head>
    <body onload='formSubmit();'>
        <form id='selritixForm' method='post' target='_self' action=""{1}"">
            <input type='hidden' name='{2}' value=""{3}"" />
            <input type='hidden' name='vc' value=""1"" />
            {4}
        </form>
    </body>
</html>", urlFormat, viewerActionUrl, transCodeName, transCodeValue, paramData);                    
                }

                // Clears buffered output so only the form page is sent.
                response.Clear();
                response.Write(sbWriter.ToString());
            }
            else
            {
                // isUseBase64Js defaults to true. "k37" must parse with Convert.ToBoolean ("true"
                // or "false" in any case); any other text throws before the try below, so no error
                // page is written for it.
                bool isUseBase64Js = true;

                if (!VeltetecUtils.GetNullOrEmpty(btnCloseYn))
                {
                    isUseBase64Js = Convert.ToBoolean(btnCloseYn);
                }
                
                // Failures from here on, including a rejected download handler URL, are caught and
                // shown as an HTML error page.
                try
                {
                    // The extension is lower-cased, so "JPG" and "jpg" take the same branch.
                    String extension = VeltetecUtils.GetFileExtension(fileName).ToLower();
                    String transCode = (String)htParameter["k12"];

                    LogExec(LoggerEvent, settingVo, "INFO", "extension : " + extension);

                    string transCodeName = "";
                    string transCodeValue = "";

                    // Repeats the first round's transaction-code selection, this time reading the
                    // second request.
                    if (!VeltetecUtils.GetNullOrEmpty(request["k00"]))
                    {
                        transCodeName = "k00";
                        transCodeValue = request["k00"].Replace("+", "%2B");
                    }
                    else if (!VeltetecUtils.GetNullOrEmpty(request["k01"]))
                    {
                        transCodeName = "k01";
                        transCodeValue = request["k01"].Replace("+", "%2B");
                    }
                    else if (!VeltetecUtils.GetNullOrEmpty(request["k10"]))
                    {
                        transCodeName = "k10";
                        transCodeValue = request["k10"].Replace("+", "%2B");
                    }
                    else if (!VeltetecUtils.GetNullOrEmpty(request["k11"]))
                    {
                        transCodeName = "k11";
                        transCodeValue = request["k11"].Replace("+", "%2B");
                    }

                    LogExec(LoggerEvent, settingVo, "INFO", "downloadHandlerUrl : " + downloadHandlerUrl);

                    // The download handler URL must pass IsWebUrl before it is written into script
                    // or markup; otherwise the error page is shown.
                    if (!IsWebUrl(downloadHandlerUrl))
                    {
                        throw new ArgumentException("Invalid download handler url");
                    }

                    string downloadPath = "";

                    // The code is appended with "?" or "&" depending on whether a query already
                    // exists: "down.aspx" becomes "down.aspx?k10=v", and "down.aspx?x=1" becomes
                    // "down.aspx?x=1&k10=v".
                    downloadPath = downloadHandlerUrl.IndexOf('?') < 0 ? downloadHandlerUrl + "?" : downloadHandlerUrl + "&";
                    downloadPath = downloadPath + transCodeName + "=" + transCodeValue;

                    // Only the "0" popup mode adds the URL-encoded customValue to the download
                    // link.
                    if (popupInit == "0")
                    {
                        downloadPath = downloadPath + "&k21=" + HttpUtility.UrlEncode(customValue);
                    }

                    // Each value gets the encoding for where it lands: HTML-encoded copies go into
                    // markup and attributes, and JavaScript-encoded copies go into quoted script
                    // literals.
                    String htmlFileName = HttpUtility.HtmlEncode(fileName);
                    String jsFileName = HttpUtility.JavaScriptStringEncode(fileName);
                    String htmlTitleBarStyle = HttpUtility.HtmlEncode(titleBarStyle);
                    String htmlDownloadPath = HttpUtility.HtmlEncode(downloadPath);
                    String jsDownloadPath = HttpUtility.JavaScriptStringEncode(downloadPath);

                    // Image extensions get a page that loads the image, resizes the window to fit
                    // it and then opens the photo viewer script. The hidden header and table are
                    // shown with the viewer CSS instead when the script's version check or the
                    // PhotoViewer lookup fails.
                    if (Array.IndexOf("bmp,gif,jpeg,jpg,png,tif,tiff".Split(','), extension) > -1)
                    {
                        // By default, clicking the image closes the window; with
                        // UseViewerImageClickEvent it calls a page function named
                        // ViewerImageClickEvent instead.
                        String popUpCloseEvent = "onclick='javascript:window.close();' alt='클릭하면 창이 닫힙니다.' title='클릭하면 창이 닫힙니다.'";
                        
                        if (settingVo.GetUseViewerImageClickEvent())
                        {
                            popUpCloseEvent = "onclick='javascript:ViewerImageClickEvent();'";
                        }

                        #region image

                        // Format slots: {0} is the broken-image path, {1} the title bar skin, {2}
                        // and {3} the script-encoded name and link, {4} the click handler, and {5}
                        // and {6} the HTML-encoded name and link. Literal braces are doubled so
                        // AppendFormat keeps them.
                        sbWriter.AppendFormat(@"<script type='text/javascript'>
    function ResizingImage(img, limit_width, limit_height) {{

        setTimeout( function() {{
    
            if (img.width > limit_width || img.height > limit_height) {{
				if ((img.width / img.height) > (limit_width / limit_height)) {{
					img.width = limit_width;
				}} else {{
					img.height = limit_height;
				}}
			}}

            var widthGap = 46;
            var heightGap = 150;

            if (raonkuploadBrowser.ie == true) {{ // ie
                heightGap = 130;//102;
            }} else if (raonkuploadBrowser.chrome == true) {{ // chrome
                //default
            }} else if (raonkuploadBrowser.gecko == true) {{ // firefox
                //default
            }}  else if (raonkuploadBrowser.opera == true) {{ // opera
                heightGap = 165;
            }} else if (raonkuploadBrowser.safari == true) {{ // safari
                heightGap = 125;
            }}

            windowResize(img.width + widthGap, img.height + heightGap);
             if(raonkuploadBrowser.ie && raonkuploadBrowser.ieVersion < 9){{
                document.getElementById('header').style.visibility='visible';
                document.getElementById('wrapper').style.visibility='visible';
                LoadViewerCss();
            }}else{{   
              LoadPhotoViewer();
            }}
        }}, 300);

    }}

    function ErrorImage(img) {{
        img.src = '{0}';
        LoadViewerCss();
    }}
    function viewer() {{
         var items = [
	      {{
		    src:'{3}',
		    title:'{2}'
	      }}],
         options = {{
            headerToolbar:[],
		    footerToolbar: ['zoomIn','zoomOut','actualSize','rotateRight'],
		    initMaximized : true,
		    fixedContent: false
          }};
        if(typeof PhotoViewer != 'undefined'){{
            new PhotoViewer(items, options);  
        }} else{{ 
            document.getElementById('header').style.visibility='visible';
            document.getElementById('wrapper').style.visibility='visible';
            LoadViewerCss();
        }}
    }}
</script>
<strong id='header' style='visibility:hidden;' class='skin_{1}'>{5}</strong>
<table id='wrapper' style='visibility:hidden;'>
    <tr>
        <td><img id='selritixObj' src=""{6}"" onerror='javascript:ErrorImage(this);' onload='javascript:ResizingImage(this, screen.availWidth-120, screen.availHeight-270);' {4} /></td>
    </tr>
</table>"
                        , viewerBrokenImagePath, htmlTitleBarStyle, jsFileName, jsDownloadPath, popUpCloseEvent, htmlFileName, htmlDownloadPath);
                        #endregion
                    }
                    else if (extension == "swf")
                    {
                        #region flash

                        // The link is HTML-encoded and then script-encoded, because the script
                        // writes it into object and embed markup with document.writeln.
                        sbWriter.AppendFormat(@"<strong id='header' class='skin_{0}'>{1}</strong>
<table id='wrapper'>
    <tr>        
        <td>
            <script type='text/javascript'>
                function Flash(id, url, w, h, bg, t) {{
                    document.writeln(""<object classid='clsid:d27cdb6e-ae6d-11cf-96b8-444553540000' codebase='http://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=8,0,0,0' width="" + w + "" height="" + h + "" id="" + id + "">"");
                    document.writeln(""<param name='movie' value='"" + url + ""' />"");
                    document.writeln(""<param name='wmode' value="" + t + "" />"");
                    document.writeln(""<param name='bgcolor' value="" + bg + "" />"");
                    document.writeln(""<param name='allowScriptAccess' value='always' />"");
                    document.writeln(""<param name='quality' value='high' />"");
                    document.writeln(""<param name='menu' value='false' />"");
                    document.writeln(""<embed src='"" + url + ""' wmode="" + t + "" width="" + w + "" height="" + h + "" name="" + id + "" bgcolor="" + bg + "" allowScriptAccess='always' quality='high' type='application/x-shockwave-flash' pluginspage='http://www.macromedia.com/go/getflashplayer' />"");
                    document.writeln(""</object>"");
                }}
                Flash(""selritixObj"", ""{2}"", ""400"", ""400"", ""#ffffff"", ""transparent"");
                windowResize(500, 500)
            </script>
        </td>
    </tr>
</table>", htmlTitleBarStyle, htmlFileName, HttpUtility.JavaScriptStringEncode(htmlDownloadPath));
                        #endregion
                    }
                    else if (extension == "pdf" || extension == "htm" || extension == "html")
                    {
                        #region iframe

                        // PDF and HTML files load directly in an iframe; scrolling is turned off
                        // only for PDF.
                        sbWriter.AppendFormat(@"<script type=""text/javascript"">
    LoadViewerCss();
</script>
<strong id=""header"" class=""skin_{0}"">{1}</strong>
<iframe src=""{2}"" width=""100%"" height=""97%"" scrolling=""{3}"" frameborder=""0""></iframe>", htmlTitleBarStyle, htmlFileName, htmlDownloadPath, (extension == "pdf" ? "no" : "yes"));
                        #endregion
                    }
                    else if (extension == "xml" || extension == "txt")
                    {
                        #region xml, txt

                        // Text and XML are fetched by script and placed in a read-only textarea
                        // inside an iframe. With a viewer domain, the iframe first runs a
                        // javascript: URL that sets its own document.domain to that value.
                        if (!string.IsNullOrEmpty(viewerDomain))
                        {
                            // The domain is script-encoded twice because it sits in a string
                            // literal that is itself inside another string literal.
                            sbWriter.AppendFormat(@"<script type='text/javascript'>
    function populateIframe(data) {{

        var iframe = document.getElementById('selritixIframe');
        
        var srcUrl = 'document.open();';
        srcUrl += ' document.domain=""{0}"";';
        srcUrl += ' document.close();';
        srcUrl = 'javascript:void(function(){{' + encodeURIComponent(srcUrl) + '}}())';
        iframe.src = srcUrl;

        var idoc = iframe.contentDocument || iframe.contentWindow.document;

        if (raonkuploadBrowser.gecko == true && extension == 'xml') // firefox
            idoc.open('text/html');
        else if (extension == 'xml')
            idoc.open('text/xml');

        idoc.write(""<style>body {{ text-align:center; }}</style>"");
        idoc.write(""<textarea name='data' style='padding:10px; width:99%; height:99%; margin:0 auto;' readonly></textarea>"");
        idoc.getElementsByTagName('textarea')[0].value = data;

        idoc.close();
    }}
    raonkuploadAjaxText(""{1}"",
        function (data) {{ populateIframe(data); }}
    );

    LoadViewerCss();        
</script>
<strong id='header' class='skin_{2}'>{3}</strong>        
<iframe id='selritixIframe' width='100%' height='97%' scrolling='no' frameborder='0'></iframe>", HttpUtility.JavaScriptStringEncode(HttpUtility.JavaScriptStringEncode(viewerDomain)), jsDownloadPath, htmlTitleBarStyle, htmlFileName);
                        }
                        else
                        {
                            // Without a viewer domain, the iframe document is written to directly.
                            sbWriter.AppendFormat(@"<script type='text/javascript'>
    function populateIframe(data) {{

        var iframe = document.getElementById('selritixIframe');
        var idoc = iframe.contentDocument || iframe.contentWindow.document;

        if (raonkuploadBrowser.gecko == true && extension == 'xml') // firefox
            idoc.open('text/html');
        else if (extension == 'xml')
            idoc.open('text/xml');

        idoc.write(""<style>body {{ text-align:center; }}</style>"");
        idoc.write(""<textarea name='data' style='padding:10px; width:99%; height:99%; margin:0 auto;' readonly></textarea>"");
        idoc.getElementsByTagName('textarea')[0].value = data;

        idoc.close();
    }}
    raonkuploadAjaxText(""{0}"",
        function (data) {{ populateIframe(data); }}
    );

    LoadViewerCss();        
</script>
<strong id='header' class='skin_{1}'>{2}</strong>        
<iframe id='selritixIframe' width='100%' height='97%' scrolling='no' frameborder='0'></iframe>", jsDownloadPath, htmlTitleBarStyle, htmlFileName);
                        }
                        #endregion
                    }
                    else
                    {
                        #region api
                                                
                        // Other types are opened by navigating to the download link while a
                        // loading image shows. raonkuploadCheckDownloadComplete then receives the
                        // transaction code, the handler URL and popupInit. The script path comes
                        // from settings or a fixed "_dev" path, depending on isUseBase64Js, with
                        // the server version appended as "ver".
                        sbWriter.AppendFormat(@"<script src='{5}' type='text/javascript'></script>
<script type='text/javascript'>
    LoadViewerCss();    
</script>
<strong id='header' class='skin_{0}'>{1}</strong>
<p class='loading_box'><span><img src='{2}' alt='로딩 이미지' /></span></p>
<script type='text/javascript'>
    location.href = ""{3}"";
    
    //setTimeout(function () {{
    //    window.close();
    //}}, 5000);    

    raonkuploadCheckDownloadComplete('{4}', '{6}', '{7}');
</script>", htmlTitleBarStyle, htmlFileName, viewerLoadingImagePath, jsDownloadPath, HttpUtility.JavaScriptStringEncode(transCode), (isUseBase64Js == true ? viewerBase64JsPath + "?ver=" + StaticVariables.strServerVersion : "../js_dev/raonkupload.base64.js?ver=" + StaticVariables.strServerVersion), HttpUtility.JavaScriptStringEncode(downloadHandlerUrl), HttpUtility.JavaScriptStringEncode(popupInit));

                        #endregion
                    }
                    
                    // Wraps the branch markup in the shared page. Slots: {0} the extension for
                    // script, {1} the viewer CSS, {2} the branch markup, {3} the document.domain
                    // script, {4} the viewer script, and {5} and {6} the photo viewer script and
                    // CSS.
                    response.Write(string.Format(        
@"<html>
<head>
    <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>
    <title>SELRITIX Viewer</title>
    {3}
    <script src='{4}' type='text/javascript'></script>
    <script type='text/javascript'>
        var extension = '{0}';

        function windowResize(width, height) {{
            if(raonkuploadBrowser.edge && width < 400) width = 400;
            window.resizeTo(width, height);
            window.moveTo(((screen.width - width) / 2), ((screen.height - height) / 2));      
        }}
        function LoadViewerCss() {{
            var header = document.getElementsByTagName('head')[0];

            var newCss = document.createElement('link');
            newCss.type = 'text/css';
            newCss.rel = 'stylesheet';
            newCss.href = ""{1}"";
            header.appendChild(newCss);
        }}
        function LoadPhotoViewer() {{
            var header = document.getElementsByTagName('head')[0];
            var newJs = document.createElement('script');
            newJs.type = 'text/javascript';
            newJs.src = ""{5}"";
            header.appendChild(newJs);
            var newCss = document.createElement('link');
            newCss.type = 'text/css';
            newCss.rel = 'stylesheet';
            newCss.href = ""{6}"";
            header.appendChild(newCss);
            setTimeout(function(){{
                viewer();
            }}, 200);
        }}
    </script>
</head>
<body>
{2}
</body>
</html>"
, HttpUtility.JavaScriptStringEncode(extension)
, (isUseBase64Js == true ? viewerCssPath + "?ver=" + StaticVariables.strServerVersion : "../css_dev/raonkupload.viewer.css?ver=" + StaticVariables.strServerVersion)
, sbWriter.ToString()
, urlFormat
, (isUseBase64Js == true ? viewerJsPath + "?ver=" + StaticVariables.strServerVersion : "../js_dev/raonkupload.viewer.js?ver=" + StaticVariables.strServerVersion)
, (isUseBase64Js == true ? photoViewerJsPath + "?ver=" + StaticVariables.strServerVersion : "../js_dev/raonkupload.photoviewer.min.js?ver=" + StaticVariables.strServerVersion)
, (isUseBase64Js == true ? photoViewerCssPath + "?ver=" + StaticVariables.strServerVersion : "../css_dev/raonkupload.photoviewer.css?ver=" + StaticVariables.strServerVersion)));

                    LogExec(LoggerEvent, settingVo, "INFO", "SELRITIX Viewer Process End");
                }
                catch (Exception e)
                {

                    // The error page shows only the HTML-encoded exception message; the stack
                    // trace goes to the log.
                    response.Write(string.Format(
@"<html>
<head>
    <title>SELRITIX Viewer</title>
    <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>
    <link href='{0}' rel='stylesheet' type='text/css'>
</head>
<body>
<strong id='header' class='skin_blue'>Error</strong>
{1}
</body>
</html>", (isUseBase64Js == true ? viewerCssPath + "?ver=" + StaticVariables.strServerVersion : "../css_dev/raonkupload.viewer.css?ver=" + StaticVariables.strServerVersion)
, HttpUtility.HtmlEncode(e.Message)));
                    LogExec(LoggerEvent, settingVo, "ERROR", "Viewer Error - " + e.StackTrace + " - " + e.Message);
                }
            }
        }

        /// <summary>
        /// 뷰어 페이지에 넣을 주소가 http(s) 또는 상대 주소인지 확인 (스크립트 주소 차단)
        /// </summary>
        private static bool IsWebUrl(String pUrl)
        {
            // Accepts an http or https scheme in any case, or any string with no colon before its
            // first "/", "?", "#" or its end, so relative paths pass. "/down.aspx" and
            // "down.aspx?a=b:c" pass; "javascript:x" and "mailto:x" fail, and null returns false.
            return pUrl != null && Regex.IsMatch(pUrl, @"^(https?:|[^:]*([/?#]|\z))", RegexOptions.IgnoreCase);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// IDisposable Interface 구현
        /// </summary>
        public void Dispose()
        {
            // Follows the standard dispose pattern; the class defines no finalizer for
            // SuppressFinalize to skip.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDisposable Interface 구현
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing. Nothing else is released here,
            // because the fields hold no streams or handles.
            if (disposed)
            {
                return;
            }
            disposed = true;
        }

        #endregion
    }
}
