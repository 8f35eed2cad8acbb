/*
 * Serves one file-download request: it checks the request, lets optional host callbacks rewrite or
 * supply the files, resolves each requested path to a local file or an external URL, and sends
 * either one file or a zip of several to the response. Run follows a fixed order: request checks,
 * BeforeDownload callback, path resolution and optional pre-compression, ExecuteDownload callback,
 * per-path checks, sending, ExecuteDownloadEnd callback, temp-zip cleanup, then AfterDownload
 * callback. It stops at the first failure and reports it. For the html5 runtime the report is a
 * stored status record; for other runtimes it is a response header. The settings object is shared
 * state: callbacks write a zip password, extra headers and a custom object into it, and later
 * stages read them back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Collections;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.Util;
using Ionic.Zip;
using System.Security.Cryptography;

namespace Com.Obtarix.KUpload.Download
{
    /// <summary>
    /// IntegratedDownload 요청을 처리하는 클래스
    /// Class for handling the IntegratedDownload requests
    /// </summary>
    public class IntegratedDownloadRequest : CommonUtils
    {
        /// <summary>
        /// Context of the current request. Every failure branch sets its status code and headers
        /// here, and html5 status records in "session" mode go into its Application state.
        /// </summary>
        private HttpContext hcContext;
        /// <summary>
        /// All four stage callbacks are optional. Run tests each one for null and skips that stage
        /// when it is unset.
        /// </summary>
        private BeforeDownloadEventDelegate eBeforeDownloadEvent;
        private ExecuteDownloadEventDelegate eExecuteDownloadEvent;
        private ExecuteDownloadEndEventDelegate eExecuteDownloadEndEvent;
        private AfterDownloadEventDelegate eAfterDownloadEvent;
        /// <summary>
        /// Passed to every LogExec call made by the base class's logging helper.
        /// </summary>
        private LoggerEventDelegate eLoggerEvent;
        /// <summary>
        /// Settings for this request. Run reads paths and flags from it, and also writes back
        /// values returned by callbacks (zip password, extra HTTP headers, custom object), so later
        /// stages and the send helpers see what a callback set.
        /// </summary>
        private SettingVo settingVo;
        /// <summary>
        /// Request parameters keyed by short codes. A value may be a single string or a string
        /// array, which is why multi-value keys are read through GetParameterValue and k44 is
        /// type-tested.
        /// </summary>
        private Hashtable htParameter;

        /// <summary>
        /// IntegratedDownloadRequest class의 생성자.<br />
        /// Constructor of IntegratedDownloadRequest class.
        /// </summary>
        /// <param name="pContext">HttpContext(서버 처리 Context / Server working Context)</param>
        /// <param name="pBeforeDownloadEvent">BeforeDownload Event</param>
        /// <param name="pExecuteDownloadEvent">ExecuteDownload Event</param>
        /// <param name="pExecuteDownloadEndEvent">ExecuteDownloadEnd Event</param>
        /// <param name="pAfterDownloadEvent">AfterDownload Event</param>
        /// <param name="pLoggerEvent">Logger Event</param>
        /// <param name="pSettingVo">설정 Vo(Setting Vo)</param>
        /// <param name="pParameter">파라메터 Hashtable(Parameter Hashtable)</param>
        /// <returns>해당없음(None)</returns>
        public IntegratedDownloadRequest(HttpContext pContext, BeforeDownloadEventDelegate pBeforeDownloadEvent, ExecuteDownloadEventDelegate pExecuteDownloadEvent
            , ExecuteDownloadEndEventDelegate pExecuteDownloadEndEvent, AfterDownloadEventDelegate pAfterDownloadEvent, LoggerEventDelegate pLoggerEvent
            , SettingVo pSettingVo, Hashtable pParameter)
        {
            // Nothing is checked here. Run dereferences the settings and the parameter table right
            // away, so those two must be non-null; the delegates may be null.
            hcContext = pContext;
            eBeforeDownloadEvent = pBeforeDownloadEvent;
            eExecuteDownloadEvent = pExecuteDownloadEvent;
            eExecuteDownloadEndEvent = pExecuteDownloadEndEvent;
            eAfterDownloadEvent = pAfterDownloadEvent;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }

        /// <summary>
        /// IntegratedDownloadRequest 실행.<br />
        /// IntegratedDownloadRequest Execute.
        /// </summary>
        /// <returns>해당없음(None)</returns>
        public void Run()
        {
            // runTimes comes from the same getter the agent check calls. The value "html5"
            // switches error reporting from a response header to a stored status record.
            string tempPath = settingVo.GetTempPath();
            string runTimes = settingVo.GetRuntimes();

            // k12 is the key under which html5 status records are stored. When it is empty, html5
            // failures store nothing and only the status code records the failure.
            string strId = (string)htParameter["k12"];
            // A k39 value of exactly "0" suppresses the stored status record. A missing value, or
            // any other value, still lets it be written.
            string strUniqueId = (string)htParameter["k39"];
            // "session" stores status records in Application state and "file" stores them through
            // DownloadStatusInfoReadWrite under the temp path. Any other value stores no record.
            string strDownloadStatusSave = settingVo.GetDownloadStatusSave();

            // The outer catch turns any exception that escapes, such as a parse failure on krv or
            // a bad cast on a parameter, into a 500 with error code 500.
            try
            {
                // A krv value starts the validated path: an optional user-agent check, then an
                // expiry check against the current UTC time.
                string strRequestValidation = (string)htParameter["krv"];
                if (!VeltetecUtils.GetNullOrEmpty(strRequestValidation))
                {
                    // Read only when krv is present. Used only in the agent runtime below.
                    string strUserAgent = hcContext.Request.UserAgent;
                    // Only the agent runtime checks the user agent. It upper-cases the agent and
                    // requires the expected client marker at position 0. A null or empty agent
                    // fails, and so does an agent that contains the marker later in the string.
                    // Either case gives error code 403.
                    if (settingVo.GetRuntimes() == "agent")
                    {
                        if (VeltetecUtils.GetNullOrEmpty(strUserAgent) || strUserAgent.ToUpper().IndexOf("RAONKDEXT5") != 0)
                        {
                            LogExec(eLoggerEvent, settingVo, "ERROR", "UserAgent Check - strUserAgent : " + strUserAgent + " , strRequestValidation : " + strRequestValidation);

                            hcContext.Response.StatusCode = 500;
                            // This is the reporting pattern repeated at every failure below.
                            // Non-html5 clients get "code|message" in the error header. html5
                            // clients instead get an "F|0|code|message" status record under the
                            // request id, written only when the id is present and k39 is not "0".
                            if (runTimes != "html5")
                            {
                                hcContext.Response.AddHeader("X-veltetec-err", "403|Download request validation failed");
                            }
                            else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                            {
                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                {
                                    if (strDownloadStatusSave == "session")
                                    {
                                        // Application state is shared by all sessions, so the
                                        // record is found by the request id alone.
                                        hcContext.Application.Set(strId, "F|0|403|Download request validation failed");
                                    }
                                    else if (strDownloadStatusSave == "file")
                                    {
                                        DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|403|Download request validation failed");
                                    }
                                }
                            }
                            // Returning leaves the response body empty. Only the status code and
                            // the header or status record carry the failure.
                            return;
                        }
                    }

                    // Both values are fixed-width 14-digit numbers ordered from year down to
                    // second, so comparing them as longs matches comparing the times. A krv
                    // strictly below the current time counts as expired and gives code 404; an
                    // equal value passes. Non-numeric krv makes long.Parse throw, which reaches
                    // the outer catch.
                    string strNowDate = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                    if (long.Parse(strRequestValidation) < long.Parse(strNowDate))
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Check - strRequestValidation : " + strRequestValidation + " , strNowDate : " + strNowDate);

                        hcContext.Response.StatusCode = 500;
                        if (runTimes != "html5")
                        {
                            hcContext.Response.AddHeader("X-veltetec-err", "404|Download request validation failed");
                        }
                        else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                        {
                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                            {
                                if (strDownloadStatusSave == "session")
                                {
                                    hcContext.Application.Set(strId, "F|0|404|Download request validation failed");
                                }
                                else if (strDownloadStatusSave == "file")
                                {
                                    DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|404|Download request validation failed");
                                }
                            }
                        }
                        return;
                    }
                }
                else
                {
                    // With no krv, the request continues unless the forced-validation setting is
                    // on, which rejects it with code 405.
                    if (settingVo.GetUseForceRequestValidation())
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Request Validation Server Force - strRequestValidation : " + strRequestValidation);

                        hcContext.Response.StatusCode = 500;
                        if (runTimes != "html5")
                        {
                            hcContext.Response.AddHeader("X-veltetec-err", "405|Download request validation failed");
                        }
                        else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                        {
                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                            {
                                if (strDownloadStatusSave == "session")
                                {
                                    hcContext.Application.Set(strId, "F|0|405|Download request validation failed");
                                }
                                else if (strDownloadStatusSave == "file")
                                {
                                    DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|405|Download request validation failed");
                                }
                            }
                        }
                        return;
                    }
                }

                // The path count fixed here drives every later loop and array size, even after
                // BeforeDownload replaces the path array with one of another length.
                string[] strDownloadFilePath = GetParameterValue(htParameter, "k30");
                string[] strDownloadFileName = GetParameterValue(htParameter, "k31");
                string[] strDownloadCustomValue = GetParameterValue(htParameter, "k21");
                // k05 "1" packs several files into a temp zip before sending. "2" sends a zip
                // already built at temp/id/id.zip. Any other value sends one file directly, or
                // several through SendZipFileToClient.
                string strCompressionYN = (string)htParameter["k05"];
                int iDownloadFilePathLength = strDownloadFilePath.Length;

                // bExecuteFileStreamExist means BeforeDownload returned one length per path.
                // bExecuteFilesExist means it returned streams without matching lengths. Either
                // flag skips the path-resolution loop below.
                bool bExecuteFilesExist = false;
                bool bExecuteFileStreamExist = false;
                CustomError ceError = null;
                // When k43 is set, the physical and virtual lookups and the local path checks are
                // all skipped. Such paths only go through the external-URL branches.
                string strDownloadFolder = (string)htParameter["k43"];

                // k44 is normalised to a string array: one string becomes one element, and a
                // string array is copied element by element. Any other type fails the cast and
                // ends in the outer catch.
                ArrayList arlExternalAccessUrlChecker = new ArrayList();
                if (htParameter["k44"] != null)
                {
                    if (htParameter["k44"].GetType() == typeof(string))
                    {
                        arlExternalAccessUrlChecker.Add((string)htParameter["k44"]);
                    }
                    else
                    {
                        string[] strTempValues = (string[])htParameter["k44"];
                        for (int i = 0, iMaxi = strTempValues.Length; i < iMaxi; i++)
                        {
                            arlExternalAccessUrlChecker.Add(strTempValues[i]);
                        }
                    }
                }
                string[] strExternalAccessUrlChecker = (string[])arlExternalAccessUrlChecker.ToArray(typeof(string));

                if (eBeforeDownloadEvent != null)
                {
                    try
                    {
                        // The callback sees the original paths, names and custom values plus the
                        // settings' custom object. It may replace the paths, set an error, a zip
                        // password, extra headers, stream lengths or streams.
                        EventVo volEvent = new EventVo();
                        volEvent.SetContext(hcContext);
                        volEvent.SetDownloadFilePath(strDownloadFilePath);
                        volEvent.SetDownloadFileName(strDownloadFileName);
                        volEvent.SetDownloadCustomValue(strDownloadCustomValue);
                        volEvent.SetCustomObject(settingVo.GetCustomObject());

                        eBeforeDownloadEvent.Invoke(volEvent);

                        // The returned paths replace the request's paths. When the callback sets
                        // the decrypt flag, each one is decrypted in place by
                        // SELRITIXHandler.GetDecryptString.
                        strDownloadFilePath = volEvent.GetDownloadFilePath();
                        if (volEvent.GetPathDecrypt())
                        {
                            for (int i = 0, iMaxi = strDownloadFilePath.Length; i < iMaxi; i++)
                            {
                                strDownloadFilePath[i] = SELRITIXHandler.GetDecryptString(strDownloadFilePath[i]);
                            }
                        }
                        // The custom error is acted on only after this try block, at the ceError
                        // check below, so the rest of the callback's output is still applied
                        // first.
                        ceError = volEvent.GetCustomError();
                        string strZipFilePassword = volEvent.GetZipFilePassword();
                        if (!VeltetecUtils.GetNullOrEmpty(strZipFilePassword))
                        {
                            settingVo.SetZipFilePassword(strZipFilePassword);
                        }

                        Hashtable htAddHttpHeader = volEvent.GetAddHttpHeader();
                        if (htAddHttpHeader != null)
                        {
                            settingVo.SetAddHttpHeader(htAddHttpHeader);
                        }

                        long[] lDownloadFileStreamLength = volEvent.GetDownloadFileStreamLength();
                        // Lengths count only when there is exactly one per original path. For
                        // example, 3 paths with 3 lengths sets the flag; 3 paths with 2 lengths
                        // does not.
                        if (lDownloadFileStreamLength != null && iDownloadFilePathLength == lDownloadFileStreamLength.Length)
                        {
                            bExecuteFileStreamExist = true;
                        }

                        Stream[] isDownloadFileStream = volEvent.GetDownloadFileStream();
                        // Streams returned here are used at once rather than kept for sending. A
                        // single path closes its stream. Several paths with k05 "1" are packed
                        // into the temp zip by CompressionFiles, using names from k31. Otherwise
                        // every stream is closed. The close loop runs over the path count, so it
                        // needs at least one stream per path.
                        if (!bExecuteFileStreamExist && isDownloadFileStream != null && isDownloadFileStream.Length > 0)
                        {
                            bExecuteFilesExist = true;
                            if (iDownloadFilePathLength == 1)
                            {
                                isDownloadFileStream[0].Close();
                            }
                            else
                            {
                                if (strCompressionYN == "1")
                                {
                                    string[] strTemp = GetParameterValue(htParameter, "k31");
                                    CompressionFiles(hcContext, settingVo, htParameter, null, isDownloadFileStream, strTemp, null);
                                }
                                else
                                {
                                    for (int i = 0; i < iDownloadFilePathLength; i++)
                                    {
                                        isDownloadFileStream[i].Close();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from the callback or the steps above is reported with code
                        // 100 and the exception message.
                        LogExec(eLoggerEvent, settingVo, "ERROR", "BeforeDownloadEvent Exception : " + e.ToString());

                        string strErrorMessage = "100|BeforeDownloadEvent Exception : " + e.Message;
                        hcContext.Response.StatusCode = 500;
                        if (runTimes != "html5")
                        {
                            hcContext.Response.AddHeader("X-veltetec-err", strErrorMessage);
                        }
                        else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                        {
                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                            {
                                if (strDownloadStatusSave == "session")
                                {
                                    hcContext.Application.Set(strId, "F|0|" + strErrorMessage);
                                }
                                else if (strDownloadStatusSave == "file")
                                {
                                    DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strErrorMessage);
                                }
                            }
                        }
                        return;
                    }
                }

                // A custom error set by BeforeDownload stops the request, reported as the error
                // object's "code|message".
                if (ceError != null)
                {
                    string strCustomErrorMessage = ceError.GetErrorCode() + "|" + ceError.GetErrorMessage();
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strCustomErrorMessage);

                    hcContext.Response.StatusCode = 500;
                    if (runTimes != "html5")
                    {
                        hcContext.Response.AddHeader("X-veltetec-err", strCustomErrorMessage);
                    }
                    else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                    {
                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                        {
                            if (strDownloadStatusSave == "session")
                            {
                                hcContext.Application.Set(strId, "F|0|" + strCustomErrorMessage);
                            }
                            else if (strDownloadStatusSave == "file")
                            {
                                DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strCustomErrorMessage);
                            }
                        }
                    }
                    return;
                }

                string strDownLoadFile = string.Empty;
                // Each path is tried in turn: as a physical file under the download root, then as
                // a virtual path through MapPath, then as an external URL. The result is written
                // back into the path array.
                if (!bExecuteFileStreamExist && !bExecuteFilesExist)
                {
                    for (int i = 0; i < iDownloadFilePathLength; i++)
                    {
                        string strDownloadPath = strDownloadFilePath[i];

                        string strDomain = hcContext.Request.Url.Scheme + "://" + hcContext.Request.Url.Authority;
                        LogExec(eLoggerEvent, settingVo, "INFO", "strDomain : " + strDomain);

                        string strDownloadRootPath = settingVo.GetDownloadRootPath();
                        LogExec(eLoggerEvent, settingVo, "INFO", "strFilePath : " + strDownloadPath);

                        bool bExistsFile = false;
                        string strFilePathOrg = string.Empty;
                        // The physical lookup joins root and path with no separator added, for
                        // example root "C:\data" plus "\docs\a.txt" gives "C:\data\docs\a.txt". It
                        // requires an empty k43 and a non-empty path that does not start with
                        // "http".
                        if (VeltetecUtils.GetNullOrEmpty(strDownloadFolder) && !strDownloadPath.StartsWith("http") && strDownloadPath != "")
                        {
                            LogExec(eLoggerEvent, settingVo, "INFO", "physicalpath Check start");

                            strFilePathOrg = strDownloadRootPath + strDownloadPath;
                            LogExec(eLoggerEvent, settingVo, "INFO", "strFilePath(After) : " + strFilePathOrg);

                            if (File.Exists(strFilePathOrg))
                            {
                                bExistsFile = true;
                                strDownloadPath = strFilePathOrg;
                            }

                            if (!bExistsFile)
                            {
                                LogExec(eLoggerEvent, settingVo, "INFO", "Not found file of physicalpath on server");
                            }
                        }

                        if (!bExistsFile)
                        {
                            int iIndex = -1;
                            if (VeltetecUtils.GetNullOrEmpty(strDownloadFolder) && strDownloadPath != "")
                            {
                                LogExec(eLoggerEvent, settingVo, "INFO", "virtualpath Check start");

                                strFilePathOrg = strDownloadPath.Replace("http://", "");
                                strFilePathOrg = strFilePathOrg.Replace("https://", "");
                                iIndex = (strFilePathOrg).IndexOf("/");
                                if (iIndex > -1) { strFilePathOrg = (strFilePathOrg).Substring(iIndex); }

                                try
                                {
                                    strFilePathOrg = hcContext.Request.MapPath(strDownloadRootPath + strFilePathOrg);
                                }
                                catch
                                {
                                    // A MapPath failure leaves an empty path, which the next check
                                    // treats as not found instead of ending the request.
                                    strFilePathOrg = "";
                                }
                                LogExec(eLoggerEvent, settingVo, "INFO", "strFilePath(Final) : " + strFilePathOrg);

                                if (!VeltetecUtils.GetNullOrEmpty(strFilePathOrg) && File.Exists(strFilePathOrg))
                                {
                                    bExistsFile = true;
                                    strDownloadPath = strFilePathOrg;
                                }

                                if (!bExistsFile)
                                {
                                    LogExec(eLoggerEvent, settingVo, "INFO", "Not found file of virtualpath on server");
                                }
                            }

                            if (!bExistsFile)
                            {
                                string strDownLoadFileP = "";
                                // This branch runs only when external download is enabled. A
                                // relative path is rebased on the current host from its first
                                // slash: "docs/a.txt" becomes domain + "/a.txt", and "a.txt"
                                // becomes domain + "/a.txt".
                                if (settingVo.GetUseExternalDownload() && strDownloadPath != "")
                                {
                                    LogExec(eLoggerEvent, settingVo, "INFO", "outsidepath Check start");

                                    if (!strDownloadPath.StartsWith("http"))
                                    {
                                        iIndex = (strDownloadPath).IndexOf("/");
                                        if (iIndex > -1)
                                            strDownloadPath = strDomain + (strDownloadPath).Substring(iIndex);
                                        else
                                            strDownloadPath = strDomain + "/" + strDownloadPath;
                                    }

                                    if (strDownloadPath.StartsWith("http"))
                                    {
                                        // AllowExternalDownloadUrlCheck returns empty when the URL
                                        // is allowed. Otherwise it returns a "code|message" that
                                        // is reported, and the request ends.
                                        string strCheckDownAllowURL = AllowExternalDownloadUrlCheck(eLoggerEvent, settingVo, strDownloadPath, strDomain, strDownloadFolder);
                                        if (!VeltetecUtils.GetNullOrEmpty(strCheckDownAllowURL))
                                        {
                                            hcContext.Response.StatusCode = 500;
                                            if (runTimes != "html5")
                                            {
                                                hcContext.Response.AddHeader("X-veltetec-err", strCheckDownAllowURL);
                                            }
                                            else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                            {
                                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                                {
                                                    if (strDownloadStatusSave == "session")
                                                    {
                                                        hcContext.Application.Set(strId, "F|0|" + strCheckDownAllowURL);
                                                    }
                                                    else if (strDownloadStatusSave == "file")
                                                    {
                                                        DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strCheckDownAllowURL);
                                                    }
                                                }
                                            }
                                            return;
                                        }

                                        // An empty result from CheckExternalWebFile counts as not
                                        // found. Otherwise the first field before the vertical bar
                                        // becomes the download path, at the else branch below.
                                        strDownLoadFileP = CheckExternalWebFile(eLoggerEvent, strDownloadPath, hcContext, settingVo, strExternalAccessUrlChecker);
                                    }
                                    LogExec(eLoggerEvent, settingVo, "INFO", "strFilePath(After) : " + strDownloadPath);
                                }

                                if (VeltetecUtils.GetNullOrEmpty(strDownLoadFileP))
                                {
                                    // With several paths and the zip-fail-allow setting on, a
                                    // missing file becomes an empty path entry and the request
                                    // goes on. A single path, or the setting off, gives 404 with
                                    // code 017.
                                    bool bAllowLeakZip = settingVo.GetZipFailFileAllow();
                                    if (iDownloadFilePathLength > 1 & bAllowLeakZip)
                                    {
                                        strDownloadPath = "";
                                    }
                                    else
                                    {
                                        LogExec(eLoggerEvent, settingVo, "ERROR", "File to download does not exist - FilePath : " + strDownloadPath);

                                        hcContext.Response.StatusCode = 404;
                                        if (runTimes != "html5")
                                        {
                                            hcContext.Response.AddHeader("X-veltetec-err", "017|File to download does not exist");
                                        }
                                        else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                        {
                                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                            {
                                                if (strDownloadStatusSave == "session")
                                                {
                                                    hcContext.Application.Set(strId, "F|0|017|File to download does not exist");
                                                }
                                                else if(strDownloadStatusSave == "file")
                                                {
                                                    DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|017|File to download does not exist");
                                                }
                                            }
                                        }
                                        return;
                                    }
                                }
                                else
                                {
                                    // Only the first vertical-bar field of the external check's
                                    // result is kept as the path.
                                    strDownloadPath = strDownLoadFileP.Split(new char[] { StaticVariables.strVertical })[0];
                                }
                            }
                        }

                        // Writing back means the later checks, callbacks and send helpers all use
                        // the resolved path, not the requested one.
                        strDownloadFilePath[i] = strDownloadPath;
                        if (i != 0) 
                            strDownLoadFile += StaticVariables.strFormfeed.ToString();
                        strDownLoadFile += strDownloadPath;
                    }

                    // With k05 "1" and several paths, the temp zip is built from the resolved
                    // paths here. The cleanup step after sending deletes it.
                    if (iDownloadFilePathLength > 1 && strCompressionYN == "1")
                    {
                        string[] strTemp = GetParameterValue(htParameter, "k31");
                        CompressionFiles(hcContext, settingVo, htParameter, strDownloadFilePath, null, strTemp, strExternalAccessUrlChecker);
                    }
                }

                LogExec(eLoggerEvent, settingVo, "INFO", "File Prepare OK");

                // k05 "2" skips the ExecuteDownload and ExecuteDownloadEnd callbacks and the
                // per-path checks, and sends the prebuilt zip.
                if (strCompressionYN == "2")
                {
                    // The client file name is k32 passed through GetHeaderFileName, or
                    // "download.zip" when k32 is absent.
                    string strFileOriginalName = (string)htParameter["k32"];
                    if (VeltetecUtils.GetNullOrEmpty(strFileOriginalName))
                    {
                        strFileOriginalName = "download.zip";
                    }
                    else
                    {
                        strFileOriginalName = GetHeaderFileName(hcContext, strFileOriginalName);
                    }

                    // The id becomes a folder and a file name in the temp path, so it must pass
                    // IsSingleFolderName. If it fails, the ArgumentException reaches the outer
                    // catch as a 500.
                    if (!VeltetecUtils.GetNullOrEmpty(strId) && !IsSingleFolderName(strId))
                    {
                        throw new ArgumentException("Invalid receive user id");
                    }

                    // The layout is temp/id/id.zip, the same path the cleanup step deletes for k05
                    // "1".
                    string strZip = tempPath + StaticVariables.cPathChar.ToString() + strId + StaticVariables.cPathChar.ToString() + strId + ".zip";
                    SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, strZip, null, strFileOriginalName, false, null, true, null);
                }
                else
                {
                    // Both arrays are sized by the original path count. They stay null unless
                    // ExecuteDownload fills them. A null first slot later means "send from paths".
                    Stream[] isDownloadFileStreams = new Stream[iDownloadFilePathLength];
                    string[] strDownloadFileLength = new string[iDownloadFilePathLength];

                    // Stays true when there is no ExecuteDownload callback; the callback's skip
                    // flag overrides it. It is passed to SendFileToClient for single-file sends.
                    bool bSkipped = true;
                    if (eExecuteDownloadEvent != null)
                    {
                        try
                        {
                            EventVo volEvent = new EventVo();
                            volEvent.SetContext(hcContext);
                            volEvent.SetDownloadFilePath(strDownloadFilePath);
                            volEvent.SetDownloadCustomValue(strDownloadCustomValue);
                            volEvent.SetCustomObject(settingVo.GetCustomObject());

                            // A k77 parameter overrides the Range header. It is given the "bytes="
                            // prefix so both sources parse the same way.
                            string strRangeHeader = hcContext.Request.Headers["Range"];
                            string strRangeHeaderGet = (string)htParameter["k77"];
                            if (!VeltetecUtils.GetNullOrEmpty(strRangeHeaderGet))
                            {
                                strRangeHeader = "bytes=" + strRangeHeaderGet;
                            }

                            string[] strRangeHeaderValues = null;
                            long lStartPosition = 0;
                            long lEndPosition = -1;
                            if (!VeltetecUtils.GetNullOrEmpty(strRangeHeader))
                            {
                                LogExec(eLoggerEvent, settingVo, "INFO", "Range : " + strRangeHeader);
                                // Splitting on '=' and '-': "bytes=100-199" gives
                                // ["bytes","100","199"], so start is 100 and end is 199.
                                // "bytes=100-" leaves the third element empty, so end stays -1.
                                // "bytes=-500" leaves the start field empty, so Convert.ToInt64
                                // throws and the callback's error branch reports code 100.
                                strRangeHeaderValues = strRangeHeader.Split(new char[] { '=', '-' });
                                lStartPosition = Convert.ToInt64(strRangeHeaderValues[1]);
                                if (lStartPosition < 0)
                                {
                                    lStartPosition = 0;
                                }
                                LogExec(eLoggerEvent, settingVo, "INFO", "startPosition : " + lStartPosition.ToString());
                                // Exactly three parts are needed to read an end. A multi-range
                                // value such as "bytes=0-99,200-299" splits into four parts, so
                                // end stays -1.
                                if (strRangeHeaderValues.Length == 3 && !string.IsNullOrEmpty(strRangeHeaderValues[2]))
                                {
                                    lEndPosition = Convert.ToInt64(strRangeHeaderValues[2]);
                                    LogExec(eLoggerEvent, settingVo, "INFO", "endPosition : " + lEndPosition.ToString());
                                }
                            }
                            // The parsed positions are handed to the callback through the event
                            // object. This method applies no range itself.
                            volEvent.SetStartPositionByHeader(lStartPosition);
                            volEvent.SetEndPositionByHeader(lEndPosition);

                            eExecuteDownloadEvent.Invoke(volEvent);

                            // The callback's streams are copied by index up to the path count, so
                            // a non-empty stream array must hold one stream per path.
                            Stream[] eDownloadFileStream = volEvent.GetDownloadFileStream();
                            if (eDownloadFileStream != null && eDownloadFileStream.Length > 0)
                            {
                                for (int i = 0; i < iDownloadFilePathLength; i++)
                                {
                                    isDownloadFileStreams[i] = eDownloadFileStream[i];
                                }
                            }

                            long[] lDownloadFileStreamLength = volEvent.GetDownloadFileStreamLength();
                            // Lengths are kept as strings because the send helpers take them in
                            // that form, one per path in the same order as the streams.
                            if (lDownloadFileStreamLength != null && lDownloadFileStreamLength.Length > 0)
                            {
                                for (int i = 0; i < iDownloadFilePathLength; i++)
                                {
                                    strDownloadFileLength[i] = lDownloadFileStreamLength[i].ToString();
                                }
                            }

                            bSkipped = volEvent.GetDownloadFileStreamSkip();

                            string strZipFilePassword = volEvent.GetZipFilePassword();
                            if (!VeltetecUtils.GetNullOrEmpty(strZipFilePassword))
                            {
                                settingVo.SetZipFilePassword(strZipFilePassword);
                            }

                            Hashtable htAddHttpHeader = volEvent.GetAddHttpHeader();
                            if (htAddHttpHeader != null)
                            {
                                settingVo.SetAddHttpHeader(htAddHttpHeader);
                            }

                            // The custom object is copied back unconditionally, so the callback
                            // can replace or clear what the end and after callbacks receive.
                            settingVo.SetCustomObject(volEvent.GetCustomObject());
                        }
                        catch (Exception e)
                        {
                            LogExec(eLoggerEvent, settingVo, "ERROR", "ExecuteDownloadEvent Exception : " + e.ToString());

                            string strErrorMessage = "100|ExecuteDownloadEvent Exception : " + e.Message;
                            hcContext.Response.StatusCode = 500;
                            if (runTimes != "html5")
                            {
                                hcContext.Response.AddHeader("X-veltetec-err", strErrorMessage);
                            }
                            else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                            {
                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                {
                                    if (strDownloadStatusSave == "session")
                                    {
                                        hcContext.Application.Set(strId, "F|0|" + strErrorMessage);
                                    }
                                    else if (strDownloadStatusSave == "file")
                                    {
                                        DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strErrorMessage);
                                    }
                                }
                            }
                            return;
                        }
                    }

                    // Only the first slot is tested, and it decides for all paths. When it is
                    // null, every path is checked before being sent from disk or URL.
                    if (isDownloadFileStreams[0] == null)
                    {
                        for (int i = 0; i < iDownloadFilePathLength; i++)
                        {
                            // A local path (k43 empty, not starting with "http") must pass
                            // CheckFilePath, then the extension check, then the allowed-directory
                            // check in "D" mode. Each helper returns empty on success or a
                            // "code|message" that ends the request.
                            if (VeltetecUtils.GetNullOrEmpty(strDownloadFolder) && !strDownloadFilePath[i].StartsWith("http"))
                            {
                                string strCheckResult = CheckFilePath(eLoggerEvent, settingVo, strDownloadFilePath[i]);
                                if (!VeltetecUtils.GetNullOrEmpty(strCheckResult))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (runTimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strCheckResult);
                                    }
                                    else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSave == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strCheckResult);
                                            }
                                            else if (strDownloadStatusSave == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strCheckResult);
                                            }
                                        }
                                    }
                                    return;
                                }

                                string strCheckCheckFileExt = CheckDownloadFileExtension(eLoggerEvent, settingVo, strDownloadFilePath[i]);
                                if (!VeltetecUtils.GetNullOrEmpty(strCheckCheckFileExt))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (runTimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strCheckCheckFileExt);
                                    }
                                    else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSave == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strCheckCheckFileExt);
                                            }
                                            else if (strDownloadStatusSave == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strCheckCheckFileExt);
                                            }
                                        }
                                    }
                                    return;
                                }

                                string strCheckAllowFolder = AllowDirectoryPathCheck(eLoggerEvent, settingVo, strDownloadFilePath[i], "D");
                                if (!VeltetecUtils.GetNullOrEmpty(strCheckAllowFolder))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (runTimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strCheckAllowFolder);
                                    }
                                    else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSave == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strCheckAllowFolder);
                                            }
                                            else if (strDownloadStatusSave == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strCheckAllowFolder);
                                            }
                                        }
                                    }
                                    return;
                                }
                            }
                            else if (!settingVo.GetUseExternalDownload())
                            {
                                LogExec(eLoggerEvent, settingVo, "ERROR", "File to download does not exist - FilePath : " + strDownloadFilePath[i]);

                                hcContext.Response.StatusCode = 404;
                                if (runTimes != "html5")
                                {
                                    hcContext.Response.AddHeader("X-veltetec-err", "017|File to download does not exist");
                                }
                                else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                {
                                    if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                    {
                                        if (strDownloadStatusSave == "session")
                                        {
                                            hcContext.Application.Set(strId, "F|0|017|File to download does not exist");
                                        }
                                        else if (strDownloadStatusSave == "file")
                                        {
                                            DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|017|File to download does not exist");
                                        }
                                    }
                                }
                                return;
                            }
                            else
                            {
                                // With external download enabled, each such path must pass the
                                // allowed-URL check against the current host before anything is
                                // sent.
                                string strDomain = hcContext.Request.Url.Scheme + "://" + hcContext.Request.Url.Authority;
                                LogExec(eLoggerEvent, settingVo, "INFO", "strDomain : " + strDomain);

                                string strCheckDownAllowURL = AllowExternalDownloadUrlCheck(eLoggerEvent, settingVo, strDownloadFilePath[i], strDomain, strDownloadFolder);
                                if (!VeltetecUtils.GetNullOrEmpty(strCheckDownAllowURL))
                                {
                                    hcContext.Response.StatusCode = 500;
                                    if (runTimes != "html5")
                                    {
                                        hcContext.Response.AddHeader("X-veltetec-err", strCheckDownAllowURL);
                                    }
                                    else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                                    {
                                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                        {
                                            if (strDownloadStatusSave == "session")
                                            {
                                                hcContext.Application.Set(strId, "F|0|" + strCheckDownAllowURL);
                                            }
                                            else if (strDownloadStatusSave == "file")
                                            {
                                                DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strCheckDownAllowURL);
                                            }
                                        }
                                    }
                                    return;
                                }
                            }
                        }
                    }

                    if (iDownloadFilePathLength == 1)
                    {
                        // With one path, k31 is cast as a single string. If it is missing, the
                        // name is a generated unique key plus the path's extension, so a ".pdf"
                        // path gives "<key>.pdf".
                        string strFileOriginalNameHeader = (string)htParameter["k31"];
                        if (VeltetecUtils.GetNullOrEmpty(strFileOriginalNameHeader))
                        {
                            string strOrgExt = VeltetecUtils.GetFileExtensionEx(strDownloadFilePath[0]);
                            strFileOriginalNameHeader = VeltetecUtils.GenerateUniqueKey(false, true) + strOrgExt;
                        }
                        else
                        {
                            strFileOriginalNameHeader = GetHeaderFileName(hcContext, strFileOriginalNameHeader);
                        }

                        LogExec(eLoggerEvent, settingVo, "INFO", "strFileOriginalName : " + strFileOriginalNameHeader);

                        if (isDownloadFileStreams[0] == null)
                        {
                            // A path-based send passes the k44 list for external URLs. A
                            // stream-based send passes the callback's length string instead.
                            SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, strDownloadFilePath[0], null, strFileOriginalNameHeader, false, null, bSkipped, strExternalAccessUrlChecker);
                        }
                        else
                        {
                            SendFileToClient(eLoggerEvent, hcContext, settingVo, htParameter, null, isDownloadFileStreams[0], strFileOriginalNameHeader, false, strDownloadFileLength[0], bSkipped, null);
                        }
                    }
                    else
                    {
                        // For several files the zip name is k32, or "download.zip" when absent,
                        // and the entry names come from the k31 array.
                        string strFileOriginalName = (string)htParameter["k32"];
                        if (VeltetecUtils.GetNullOrEmpty(strFileOriginalName))
                        {
                            strFileOriginalName = "download.zip";
                        }
                        else
                        {
                            strFileOriginalName = GetHeaderFileName(hcContext, strFileOriginalName);
                        }

                        string[] strFileOriginalNameHeaderArray = GetParameterValue(htParameter, "k31");
                        if (isDownloadFileStreams[0] == null)
                        {
                            // Sends from the resolved paths, including any empty entries left by
                            // the zip-fail-allow setting.
                            SendZipFileToClient(hcContext, settingVo, htParameter, strDownloadFilePath, null, strFileOriginalNameHeaderArray, strFileOriginalName, null, strExternalAccessUrlChecker);
                        }
                        else
                        {
                            SendZipFileToClient(hcContext, settingVo, htParameter, null, isDownloadFileStreams, strFileOriginalNameHeaderArray, strFileOriginalName, strDownloadFileLength, null);
                        }
                    }

                    // The end callback runs after the send helpers return, with the final paths.
                    // Its failure still sets status 500 with code 100.
                    if (eExecuteDownloadEndEvent != null)
                    {
                        try
                        {
                            EventVo volEvent = new EventVo();
                            volEvent.SetContext(hcContext);
                            volEvent.SetDownloadFilePath(strDownloadFilePath);
                            volEvent.SetDownloadCustomValue(strDownloadCustomValue);
                            volEvent.SetCustomObject(settingVo.GetCustomObject());

                            eExecuteDownloadEndEvent.Invoke(volEvent);
                        }
                        catch (Exception e)
                        {
                            LogExec(eLoggerEvent, settingVo, "ERROR", "ExecuteDownloadEndEvent Exception : " + e.ToString());

                            string strErrorMessage = "100|ExecuteDownloadEndEvent Exception : " + e.Message;
                            hcContext.Response.StatusCode = 500;
                            if (runTimes != "html5")
                            {
                                hcContext.Response.AddHeader("X-veltetec-err", strErrorMessage);
                            }
                            else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                            {
                                if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                                {
                                    if (strDownloadStatusSave == "session")
                                    {
                                        hcContext.Application.Set(strId, "F|0|" + strErrorMessage);
                                    }
                                    else if (strDownloadStatusSave == "file")
                                    {
                                        DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strErrorMessage);
                                    }
                                }
                            }
                            return;
                        }
                    }
                }

                LogExec(eLoggerEvent, settingVo, "INFO", "File download OK");

                string strSuccessMessage = string.Empty;
                // Cleanup runs only for k05 "1" with more than one path and an id that passes
                // IsSingleFolderName. It deletes temp/id/id.zip, then the id folder.
                // Directory.Delete without recursion throws if the folder still holds anything,
                // and that reaches the outer catch.
                if (strDownloadFilePath.Length > 1 && !VeltetecUtils.GetNullOrEmpty(strCompressionYN) && strCompressionYN == "1" && !VeltetecUtils.GetNullOrEmpty(strId) && IsSingleFolderName(strId))
                {
                    string strZipFileDir = tempPath + StaticVariables.cPathChar.ToString() + strId;
                    File.Delete(tempPath + StaticVariables.cPathChar.ToString() + strId + StaticVariables.cPathChar.ToString() + strId + ".zip");
                    Directory.Delete(strZipFileDir);
                }

                // Reset so that only an error set by AfterDownload is acted on below; a
                // BeforeDownload error has already ended the request.
                ceError = null;
                // AfterDownload receives the final resolved paths with the original names and
                // custom values.
                if (eAfterDownloadEvent != null)
                {
                    try
                    {
                        EventVo volEvent = new EventVo();
                        volEvent.SetContext(hcContext);
                        volEvent.SetDownloadFilePath(strDownloadFilePath);
                        volEvent.SetDownloadFileName(strDownloadFileName);
                        volEvent.SetDownloadCustomValue(strDownloadCustomValue);
                        volEvent.SetCustomObject(settingVo.GetCustomObject());
                        eAfterDownloadEvent.Invoke(volEvent);

                        ceError = volEvent.GetCustomError();
                    }
                    catch (Exception e)
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "AfterDownloadEvent Exception : " + e.ToString());

                        string strErrorMessage = "100|AfterDownloadEvent Exception : " + e.Message;
                        hcContext.Response.StatusCode = 500;
                        if (runTimes != "html5")
                        {
                            hcContext.Response.AddHeader("X-veltetec-err", strErrorMessage);
                        }
                        else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                        {
                            if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                            {
                                if (strDownloadStatusSave == "session")
                                {
                                    hcContext.Application.Set(strId, "F|0|" + strErrorMessage);
                                }
                                else if (strDownloadStatusSave == "file")
                                {
                                    DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strErrorMessage);
                                }
                            }
                        }
                        return;
                    }
                }

                // A custom error from AfterDownload is reported through the usual header or status
                // record with status 500, but without a log entry.
                if (ceError != null)
                {
                    strSuccessMessage = ceError.GetErrorCode() + "|" + ceError.GetErrorMessage();

                    hcContext.Response.StatusCode = 500;
                    if (runTimes != "html5")
                    {
                        hcContext.Response.AddHeader("X-veltetec-err", strSuccessMessage);
                    }
                    else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                    {
                        if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                        {
                            if (strDownloadStatusSave == "session")
                            {
                                hcContext.Application.Set(strId, "F|0|" + strSuccessMessage);
                            }
                            else if (strDownloadStatusSave == "file")
                            {
                                DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|" + strSuccessMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Both the stack trace and the full exception text are logged; the client only
                // gets the exception message.
                LogExec(eLoggerEvent, settingVo, "ERROR", "Integrated Download Request Error - " + e.StackTrace + " - " + e.ToString());

                hcContext.Response.StatusCode = 500;
                if (runTimes != "html5")
                {
                    hcContext.Response.AddHeader("X-veltetec-err", "500|Integrated Download Request Error Exception: " + e.Message);
                }
                else if (runTimes == "html5" && !VeltetecUtils.GetNullOrEmpty(strId))
                {
                    if (VeltetecUtils.GetNullOrEmpty(strUniqueId) || strUniqueId != "0")
                    {
                        if (strDownloadStatusSave == "session")
                        {
                            hcContext.Application.Set(strId, "F|0|500|Integrated Download Request Error Exception : " + e.Message);
                        }
                        else if (strDownloadStatusSave == "file")
                        {
                            DownloadStatusInfoReadWrite(settingVo, tempPath, "W", strId, "F|0|500|Integrated Download Request Error Exception : " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts the id only if it is usable as one folder name: non-empty, free of the
        /// platform's invalid file-name characters (which always include '/'), and not "." or "..".
        /// For example, "abc123" passes, while "a/b" and ".." fail.
        /// </summary>
        private static bool IsSingleFolderName(string value)
        {
            return !string.IsNullOrEmpty(value)
                && value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && value != "."
                && value != "..";
        }
    }
}
