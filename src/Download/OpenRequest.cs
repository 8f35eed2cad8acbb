/*
 * Sends one file to the client and runs the host's hooks around the send. Run first applies
 * request validation from krv: a user-agent prefix in the agent runtime, an expiry time, or a
 * setting that forces krv to be present. It then lets ExecuteDownloadEvent supply a stream, length
 * and extra headers. Without a supplied stream it checks the k26 path, chooses a text charset and
 * sends from disk; with one it sends the stream. Afterwards it runs AfterDownloadEvent, stores
 * "ok" in application state under the k12 guid and writes a response element only when a custom
 * error must be reported.
 */
using System;
using System.IO;
using System.Collections;

using System.Web;

using Ionic.Zip;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Common;


namespace Com.Obtarix.KUpload.Download
{
    public class OpenRequest : CommonUtils
    {
        private HttpContext hcContext;
        private ExecuteDownloadEventDelegate eExecuteDownloadEvent;
        private AfterDownloadEventDelegate eAfterDownloadEvent;
        private LoggerEventDelegate eLoggerEvent;
        private SettingVo settingVo;
        private Hashtable htParameter;


        #region OpenRequest
        /// <summary>
        /// Open Request
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        /// <param name="pExecuteDownloadEvent">ExecuteDownloadEventDelegate</param>
        /// <param name="pAfterDownloadEvent">AfterDownloadEventDelegate</param>
        /// <param name="pLoggerEvent">LoggerEventDelegate</param>
        /// <param name="pSettingVo">SettingVo</param>
        /// <param name="pParameter">Hashtable</param>
        public OpenRequest(HttpContext pContext,
                           ExecuteDownloadEventDelegate pExecuteDownloadEvent,
                           AfterDownloadEventDelegate pAfterDownloadEvent,
                           LoggerEventDelegate pLoggerEvent,
                           SettingVo pSettingVo,
                           Hashtable pParameter)
        {
            hcContext = pContext;
            eExecuteDownloadEvent = pExecuteDownloadEvent;
            eAfterDownloadEvent = pAfterDownloadEvent;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }
        #endregion


        #region Run
        /// <summary>
        /// Run
        /// </summary>
        public void Run()
        {
            try
            {
                string strRequestValidation = (string)htParameter["krv"];
                // A present krv must pass the checks below. An absent krv is accepted unless the
                // forced-validation setting is on, which answers 405.
                if (!VeltetecUtils.GetNullOrEmpty(strRequestValidation))
                {
                    string strUserAgent = hcContext.Request.UserAgent;

                    // In the "agent" runtime the user agent must begin with a fixed prefix,
                    // compared upper-cased, so the match ignores case. A missing agent, or the
                    // prefix found anywhere but position 0, answers 403.
                    if (settingVo.GetRuntimes() == "agent")
                    {
                        if (VeltetecUtils.GetNullOrEmpty(strUserAgent) || strUserAgent.ToUpper().IndexOf("RAONKDEXT5") != 0)
                        {
                            LogExec(eLoggerEvent, settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation);

                            string tmpErrorCode403 = "[FAIL]" + GetEncryptStringCommon("403|Download request validation failed", (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                            hcContext.Response.Clear();
                            hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + tmpErrorCode403 + "</SELRITIX>"));
                            return;
                        }
                    }

                    // UTC time in yyyyMMddHHmmss form, whose digits order like the time itself, so
                    // both sides compare as 14-digit integers. For example, a krv ending ...115900
                    // against a current value ending ...120000 on the same day is smaller and
                    // rejected with 404, while an equal value passes.
                    string strNowDate = DateTime.UtcNow.ToString("yyyyMMddHHmmss");

                    // A non-numeric krv makes Int64.Parse throw, and the outer catch answers that
                    // with 500 rather than 404.
                    if (Int64.Parse(strRequestValidation) < Int64.Parse(strNowDate))
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate);

                        string tmpErrorCode404 = "[FAIL]" + GetEncryptStringCommon("404|Download request validation failed", (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                        hcContext.Response.Clear();
                        hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + tmpErrorCode404 + "</SELRITIX>"));
                        return;

                    }
                }
                else
                {
                    if (settingVo.GetUseForceRequestValidation())
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation);

                        string tmpErrorCode405 = "[FAIL]" + GetEncryptStringCommon("405|Download request validation failed", (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                        hcContext.Response.Clear();
                        hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + tmpErrorCode405 + "</SELRITIX>"));
                        return;

                    }
                }

                string strResult = string.Empty;

                string strDownloadPath = (string)htParameter["k26"];
                string strCustomValue = (string)htParameter["k21"];

                Stream stDownloadFileStream = null;
                string strLength = null;

                // The hook may replace the disk file with a stream. Its results count only when it
                // returns exactly one stream or exactly one length; arrays of any other size are
                // ignored, and the file at k26 is sent as usual.
                if (eExecuteDownloadEvent != null)
                {
                    try
                    {
                        EventVo eventVo = new EventVo();
                        eventVo.SetContext(hcContext);
                        eventVo.SetDownloadFilePath(new String[] { strDownloadPath });
                        eventVo.SetDownloadCustomValue(new String[] { strCustomValue });
                        eventVo.SetCustomObject(settingVo.GetCustomObject());

                        eExecuteDownloadEvent(eventVo);

                        Stream[] tmpStreamArr = eventVo.GetDownloadFileStream();
                        if (tmpStreamArr != null && tmpStreamArr.Length == 1)
                        {
                            stDownloadFileStream = tmpStreamArr[0];
                        }

                        long[] tmpLongArr = eventVo.GetDownloadFileStreamLength();
                        if (tmpLongArr != null && tmpLongArr.Length == 1)
                        {
                            strLength = tmpLongArr[0].ToString();
                        }

                        // Extra headers from the hook are stored on settingVo, which is the same
                        // object passed to SendFileToClient below.
                        Hashtable htParam = eventVo.GetAddHttpHeader();
                        if (htParam != null)
                        {
                            settingVo.SetAddHttpHeader(htParam);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A hook exception ends the request with error 100 before any file is
                        // sent.
                        LogExec(eLoggerEvent, settingVo, "ERROR", "ExecuteDownloadEvent Exception : " + ex.ToString());

                        string strErrorCode100 = "100|ExecuteDownloadEvent Exception : " + ex.Message;
                        strErrorCode100 = "[FAIL]" + GetEncryptStringCommon(strErrorCode100, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                        hcContext.Response.Clear();
                        hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + strErrorCode100 + "</SELRITIX>"));
                        return;
                    }
                }


                // 사용자에게 보여지는 실제 파일명(확장자포함)
                string strFileOriginalName = (string)htParameter["k31"];
                // Without a display name, a unique key followed by what GetFileExtensionEx takes
                // from the download path becomes the name. A given name is passed through
                // GetHeaderFileName with the context.
                if (VeltetecUtils.GetNullOrEmpty(strFileOriginalName))
                {
                    string strFileName = VeltetecUtils.GetFileExtensionEx(strDownloadPath);
                    strFileOriginalName = VeltetecUtils.GenerateUniqueKey(false, true) + strFileName;
                }
                else
                {
                    strFileOriginalName = GetHeaderFileName(hcContext, strFileOriginalName);
                }

                LogExec(eLoggerEvent, settingVo, "INFO", "strFileOriginalName : " + strFileOriginalName);

                //요구명세
                string strDownloadStatusUseYN = (string)htParameter["k43"];
                //제외패스
                ArrayList tmpAl = new ArrayList();
                // k44 may hold a single string or a string array, and both are normalized into
                // exceptionPath. Any other type makes the cast throw into the outer catch, and a
                // missing k44 gives an empty array.
                if (htParameter["k44"] != null)
                {
                    if (htParameter["k44"].GetType() == typeof(String))
                    {
                        tmpAl.Add((string)htParameter["k44"]);
                    }
                    else
                    {
                        string[] tmpStrArr = (string[])htParameter["k44"];
                        foreach (string tmpStr in tmpStrArr)
                        {
                            tmpAl.Add(tmpStr);
                        }
                    }
                }

                string[] exceptionPath = (string[])tmpAl.ToArray(typeof(string));

                if (stDownloadFileStream == null)
                {
                    #region 기존로직
                    // The path checks run only when k43 is empty and the path does not start with
                    // "http". CheckFilePath, CheckDownloadFileExtension and
                    // AllowDirectoryPathCheck in mode "D" run in that order, each returning an
                    // empty string on success. The first non-empty message ends the request as
                    // [FAIL].
                    if (VeltetecUtils.GetNullOrEmpty(strDownloadStatusUseYN) && !strDownloadPath.StartsWith("http"))
                    {
                        string strCheckFilePathResult = CheckFilePath(eLoggerEvent, settingVo, strDownloadPath);

                        if (!VeltetecUtils.GetNullOrEmpty(strCheckFilePathResult))
                        {
                            hcContext.Response.Clear();
                            hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon(strCheckFilePathResult, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
                            return;
                        }

                        string strCheckDownloadFileExtension = CheckDownloadFileExtension(eLoggerEvent, settingVo, strDownloadPath);

                        if (!VeltetecUtils.GetNullOrEmpty(strCheckDownloadFileExtension))
                        {
                            hcContext.Response.Clear();
                            hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon(strCheckDownloadFileExtension, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
                            return;
                        }

                        string strAllowDirectoryPathCheck = AllowDirectoryPathCheck(eLoggerEvent, settingVo, strDownloadPath, "D");

                        if (!VeltetecUtils.GetNullOrEmpty(strAllowDirectoryPathCheck))
                        {
                            hcContext.Response.Clear();
                            hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon(strAllowDirectoryPathCheck, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
                            return;
                        }

                    }
                    //텍스트 MIME-TYPE 이면 파일 인코딩을 Charset 으로 지정
                    string strContentType = Mime.GetMimeType(strFileOriginalName);
                    // The MIME type comes from the display name, not the disk path. Only
                    // text/plain and text/html get a charset: GetTextFileEncoding receives the
                    // disk path and exceptionPath, and the WebName of its result becomes
                    // Response.Charset.
                    if (strContentType == "text/plain" || strContentType == "text/html")
                    {
                        System.Text.Encoding encoding = GetTextFileEncoding(hcContext, settingVo, strDownloadPath, exceptionPath);
                        hcContext.Response.Charset = encoding.WebName;
                    }
                    // Disk send: the path is given, the stream and length are null, and
                    // exceptionPath is passed along.
                    SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, strDownloadPath, null, strFileOriginalName, true, null, false, exceptionPath);
                    #endregion
                }
                else
                {
                    // Stream send: there is no path and no exclusion list, and the length string
                    // stays null unless the hook returned exactly one length.
                    SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, null, stDownloadFileStream, strFileOriginalName, true, strLength, false, null);
                }

                CustomError tmpCustomError = null;

                // The after-send hook sees the same single path and custom value. An exception
                // here answers 100 even though SendFileToClient has already run.
                if (eAfterDownloadEvent != null)
                {
                    try
                    {
                        EventVo eventVo = new EventVo();
                        eventVo.SetContext(hcContext);
                        eventVo.SetDownloadFilePath(new String[] { strDownloadPath });
                        eventVo.SetDownloadCustomValue(new String[] { strCustomValue });
                        eventVo.SetCustomObject(settingVo.GetCustomObject());
                        eAfterDownloadEvent(eventVo);

                        tmpCustomError = eventVo.GetCustomError();
                    }
                    catch (Exception ex)
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "AfterDownloadEvent Exception : " + ex.ToString());

                        string strErrorCode100 = "100|AfterDownloadEvent Exception : " + ex.Message;
                        strErrorCode100 = "[FAIL]" + GetEncryptStringCommon(strErrorCode100, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                        hcContext.Response.Clear();
                        hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + strErrorCode100 + "</SELRITIX>"));
                        return;
                    }
                }


                // A custom error fills strResult, which is the only way the success path writes a
                // response element.
                if (tmpCustomError != null)
                {
                    strResult = tmpCustomError.GetErrorCode() + "|" + tmpCustomError.GetErrorMessage();
                    strResult = "[FAIL]" + GetEncryptStringCommon(strResult, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                    LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strResult);
                }

                // The "ok" marker under the guid is what the viewer status poll looks for and
                // removes. It is stored even when a custom error was reported, and nothing is
                // stored for an empty guid.
                string strGuid = (string)htParameter["k12"];
                if (!string.IsNullOrEmpty(strGuid))
                {
                    hcContext.Application.Add(strGuid, "ok");
                }

                LogExec(eLoggerEvent, settingVo, "INFO", "File Open OK");

                // Without a custom error nothing more is written, so the response holds only what
                // SendFileToClient produced.
                if (!string.IsNullOrEmpty(strResult))
                {
                    hcContext.Response.Clear();
                    hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + strResult + "</SELRITIX>"));
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad krv format or a bad k44 cast, is logged with
                // its stack trace and answered with error 500.
                LogExec(eLoggerEvent, settingVo, "ERROR", "Open Request Error - " + ex.StackTrace + " - " + ex.ToString());

                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Open Request Error Exception : " + ex.Message, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
            }
        }
        #endregion
    }
}
