/*
 * Answers a request for the sizes of one or more files, whose paths come from the "k30" parameter.
 * An optional before-download handler may first replace the paths, ask for them to be decrypted
 * and supply extra HTTP headers, which are kept on settingVo for later outgoing requests. Each
 * entry is then sized as a physical file, as a virtual path mapped under this site, or, when
 * external download is enabled, as a URL whose response Content-Length is used. Sizes are joined
 * in input order with strFormfeed, and an entry that cannot be sized leaves an empty slot so
 * positions still match. The joined text is encrypted with the request's secureMode and secureKey
 * and written inside an [OK] reply. A path outside the allowed directories, or a URL that is not
 * allowed, ends the request with a [FAIL] reply, and the sizes already gathered are dropped.
 */
using System;
using System.Collections;
using System.Web;
using System.IO;
using System.Net;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload.Common
{
    /// <summary>
    /// GetFileSize은(는) 파일 크기를 가져오기 위한 클래스입니다.
    /// </summary>
    public class GetFileSize : CommonUtils
    {
        private HttpContext hcContext;
        private BeforeDownloadEventDelegate eBeforeDownloadEvent;
        private LoggerEventDelegate eLoggerEvent;
        private SettingVo settingVo;
        /// <summary>
        /// Request parameters. Besides "k30", it supplies secureMode and secureKey, which every
        /// reply uses for encryption.
        /// </summary>
        private Hashtable htParameter;

        /// <summary>
        /// GetFileSize 생성자
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        /// <param name="pBeforeDownloadEvent">BeforeDownloadEventDelegate</param>
        /// <param name="pLoggerEvent">LoggerEventDelegate</param>
        /// <param name="pSettingVo">SettingVo</param>
        /// <param name="pParameter">Hashtable</param>
        public GetFileSize(HttpContext pContext, BeforeDownloadEventDelegate pBeforeDownloadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            this.hcContext = pContext;
            this.eBeforeDownloadEvent = pBeforeDownloadEvent;
            this.eLoggerEvent = pLoggerEvent;
            this.settingVo = pSettingVo;
            this.htParameter = pParameter;
        }

        /// <summary>
        /// 파트너사에서 파일 사이즈를 구할 때 실행하는 메서드 입니다. 
        /// 파일 전체 크기를 반환합니다.
        /// </summary>
        public void Run()
        {            
            string[] strFilePath = GetParameterValue(htParameter, "k30"); //다운로드할 경로를 배열로 전달 (url배열이 올 수 있음)
            int iPos;
            string strFileSize = string.Empty;
            if (eBeforeDownloadEvent != null)
            {
                try
                {
                    EventVo evtVo = new EventVo();
                    evtVo.SetContext(this.hcContext);
                    evtVo.SetDownloadFilePath(strFilePath);
                    evtVo.SetCustomObject(this.settingVo.GetCustomObject());
                    // The handler works through evtVo, so the paths, the decrypt flag and the
                    // headers are read back from it only after Invoke returns.
                    this.eBeforeDownloadEvent.Invoke(evtVo);

                    strFilePath = evtVo.GetDownloadFilePath();
                    // When the handler asks for it, every path is decrypted in place, one by one,
                    // before any lookup.
                    if (evtVo.GetPathDecrypt())
                    {
                        int iPathLength = strFilePath.Length;
                        for (int iPathLen = 0; iPathLen < iPathLength; iPathLen++)
                        {
                            strFilePath[iPathLen] = SELRITIXHandler.GetDecryptString(strFilePath[iPathLen]);
                        }                        
                    }
                    Hashtable AddHttpHeader = evtVo.GetAddHttpHeader();
                    if (AddHttpHeader != null)
                    {
                        // Stored on settingVo so that the external HTTP request further down adds
                        // these headers to its own.
                        this.settingVo.SetAddHttpHeader(AddHttpHeader);
                    }
                }
                catch (Exception ex)
                {
                    // A handler exception is only logged, and processing goes on with strFilePath
                    // as last assigned. A failure after the handler ran therefore keeps its paths,
                    // which may be only partly decrypted.
                    LogExec(this.eLoggerEvent, this.settingVo, "ERROR", "beforeDownloadEvent Exception : " + ex.ToString());
                }
            }

            iPos = 0;
            strFileSize = string.Empty;            
            if (strFilePath != null && strFilePath.Length > 0)
            {
                int iPathLength = strFilePath.Length;
                for (int iPathLen = 0; iPathLen < iPathLength; iPathLen++)
                {//strFilePath가 array일 경우 다중 파일의 경로
                    LogExec(this.eLoggerEvent, this.settingVo, "INFO", "FilePath - " + strFilePath[iPathLen]);
                    if (!VeltetecUtils.GetNullOrEmpty(strFilePath[iPathLen]))
                    {
                        if (File.Exists(strFilePath[iPathLen]))
                        {//물리적 경로 일 경우
                            LogExec(this.eLoggerEvent, this.settingVo, "INFO", "Physical Path - " + strFilePath[iPathLen]);
                            // Returns right after a [FAIL] reply has been written, so sizes
                            // collected for earlier entries are never sent.
                            if (WriteNotAllowedDirectory(strFilePath[iPathLen]))
                            {
                                return;
                            }
                            FileInfo oFi = new FileInfo(strFilePath[iPathLen]);
                            strFileSize += oFi.Length.ToString();
                            // A separator follows every entry except the last. For three entries
                            // sized 10, none and 20, the result is "10", then "10<FF>", then
                            // "10<FF><FF>", then "10<FF><FF>20".
                            if (iPathLen != iPathLength - 1)
                            {
                                strFileSize += StaticVariables.strFormfeed;
                            }
                        }
                        else
                        {
                            //가상 경로일 경우 다중 파일
                            //local 가상경로를 물리적 경로로 변환
                            LogExec(this.eLoggerEvent, this.settingVo, "INFO", "Virtual Path Before - " + strFilePath[iPathLen]);
                            string strPath = strFilePath[iPathLen].Replace("http://", "");
                            strPath = strPath.Replace("https://", "");
                            iPos = strPath.IndexOf("/");
                            if (iPos > -1)
                            {
                                strPath = strPath.Substring(iPos);
                            }
                            try
                            {
                                // If MapPath throws, strPath becomes empty, File.Exists is then
                                // false, and the entry falls through to the external or empty-slot
                                // branch.
                                strPath = hcContext.Request.MapPath(strPath);
                            }
                            catch
                            {
                                strPath = "";
                            }
                            LogExec(this.eLoggerEvent, this.settingVo, "INFO", "Virtual Path After : " + strPath);
                            if (File.Exists(strPath))
                            {
                                if (WriteNotAllowedDirectory(strPath))
                                {
                                    return;
                                }
                                FileInfo oFi = new FileInfo(strPath);
                                strFileSize += oFi.Length.ToString();
                                if (iPathLen != iPathLength - 1)
                                {
                                    strFileSize += StaticVariables.strFormfeed;
                                }
                            }
                            else if (this.settingVo.GetUseExternalDownload())
                            {
                                //다른 서버일 경우
                                LogExec(this.eLoggerEvent, this.settingVo, "INFO", "Outside Path Before : " + strFilePath[iPathLen]);
                                // Scheme and authority of the current request, used to turn
                                // scheme-less entries into URLs on this same server.
                                string strCheckPath = hcContext.Request.Url.Scheme + "://" + hcContext.Request.Url.Authority;
                                // An entry without a scheme keeps everything from its first slash,
                                // so "x/files/a.txt" becomes strCheckPath + "/files/a.txt", and
                                // "a.txt" becomes strCheckPath + "/a.txt". The array element
                                // itself is overwritten.
                                if (strFilePath[iPathLen].IndexOf("http://") == -1 && strFilePath[iPathLen].IndexOf("https://") == -1)
                                {//외부 서버 중 매직처리
                                    iPos = strFilePath[iPathLen].IndexOf("/");
                                    if (iPos > -1)
                                    {
                                        strFilePath[iPathLen] = strCheckPath + strFilePath[iPathLen].Substring(iPos);
                                    }
                                    else
                                    {
                                        strFilePath[iPathLen] = strCheckPath + "/" + strFilePath[iPathLen];
                                    }                                    
                                }
                                LogExec(this.eLoggerEvent, this.settingVo, "INFO", "strFilePath(After) : " + strFilePath[iPathLen]);
                                //2018.1.17 setAllowExternalDownloadUrl 설정 체크 로직 추가
                                string strDownloadUrlReturn = AllowExternalDownloadUrlCheck(this.eLoggerEvent, this.settingVo, strFilePath[iPathLen], strCheckPath, "1");
                                // A non-empty return is the refusal message, which is sent
                                // encrypted in a [FAIL] reply that ends the whole request.
                                if (!VeltetecUtils.GetNullOrEmpty(strDownloadUrlReturn))
                                {
                                    hcContext.Response.Clear();
                                    hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon(strDownloadUrlReturn, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
                                    return;
                                }
                                //2018.1.17 setAllowExternalDownloadUrl 설정 체크 로직 추가 끝
                                HttpWebRequest oWcWebRequest = null;
                                HttpWebResponse oWrWebResponse = null;
                                try
                                {
                                    oWcWebRequest = (HttpWebRequest)HttpWebRequest.Create(strFilePath[iPathLen]);
                                    if (settingVo.GetExternalFileBasicCookieSetting())
                                    {
                                        string strCookieValue = GetCookieValue(hcContext);
                                        // Forwards the incoming request's cookies, as built by
                                        // GetCookieValue, to the remote server.
                                        oWcWebRequest.Headers.Add("Cookie", strCookieValue);
                                    }
                                    Hashtable AddHttpHeader = this.settingVo.GetAddHttpHeader();
                                    if (AddHttpHeader != null)
                                    {
                                        foreach (string key in AddHttpHeader.Keys)
                                        {
                                            string strKey = key;
                                            string strValue = (string)AddHttpHeader[key];
                                            oWcWebRequest.Headers.Add(strKey, strValue);
                                        }                                        
                                    }
                                    // A new GUID is appended, so each outgoing request has its own
                                    // User-Agent.
                                    oWcWebRequest.UserAgent = "RAONKDEXT5" + Guid.NewGuid().ToString();
                                    // 60000 ms, which is a 60-second limit on GetResponse.
                                    oWcWebRequest.Timeout = 60000;
                                    oWrWebResponse = (HttpWebResponse)oWcWebRequest.GetResponse();
                                    // HttpWebResponse.ContentLength is -1 when the server sends no
                                    // Content-Length, so "-1" can appear as a size.
                                    strFileSize += oWrWebResponse.ContentLength.ToString();
                                    if (iPathLen != iPathLength - 1)
                                    {
                                        strFileSize += StaticVariables.strFormfeed;                                        
                                    }
                                }
                                catch
                                {
                                    // When the request fails, including on error status codes,
                                    // which GetResponse throws for, the slot stays empty but keeps
                                    // its separator so the positions stay aligned.
                                    if (iPathLen != iPathLength - 1)
                                    {
                                        strFileSize += StaticVariables.strFormfeed;
                                    }
                                }
                                // Runs whether or not the size was appended, so the response is
                                // closed on both paths. It is still null if GetResponse threw.
                                if (oWrWebResponse != null)
                                {
                                    oWrWebResponse.Close();
                                }
                            } //다른서버 확인 끝
                            else if (iPathLen != iPathLength - 1)
                            {
                                strFileSize += StaticVariables.strFormfeed;
                            }
                        }
                    } //Not Null
                    else if (iPathLen != iPathLength - 1)
                    {
                        strFileSize += StaticVariables.strFormfeed;
                    }
                } //for 문
            } //파일 패스가 있는 경우
            // Empty only when there were no paths or a single entry could not be sized. With
            // several entries, separators alone make the text non-empty.
            if (!VeltetecUtils.GetNullOrEmpty(strFileSize)) //구하여진 걸 돌려주기
            {
                LogExec(this.eLoggerEvent, this.settingVo, "INFO", "FileSize : " + strFileSize);
                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[OK]" + GetEncryptStringCommon(strFileSize, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
            }
            else
            {
                hcContext.Response.Clear();
                // An [OK] reply with no payload means that no size was found.
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[OK]</SELRITIX>"));
            }            
        }

        /// <summary>
        /// 다운로드 허용 디렉토리 밖의 파일이면 폴더 조회(GetFileInfoInFolder)처럼 실패를 응답하고 true 를 돌려줍니다.
        /// </summary>
        private bool WriteNotAllowedDirectory(string pFilePath)
        {
            // An empty result means the path is allowed. Any other text is the reason it is not,
            // and that reason is sent back encrypted.
            string strAllowResult = AllowDirectoryPathCheck(this.eLoggerEvent, this.settingVo, pFilePath, "D");
            if (VeltetecUtils.GetNullOrEmpty(strAllowResult))
            {
                return false;
            }
            hcContext.Response.Clear();
            hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon(strAllowResult, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
            return true;
        }
    }

}
