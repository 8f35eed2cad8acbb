/*
 * Handles the request a client sends after a download ends, in one of two modes chosen by a custom
 * request header. With that header set to "1", Run hands back a stored hash value once and deletes
 * it, keyed by the k12 guid and the k27 name. Otherwise Run removes the temp zip folder left by a
 * compressed multi-file download and runs the host's AfterDownloadEvent callback with the paths,
 * names and custom values. It then reports [OK] or the callback's custom error. Both modes end in
 * one response element built by GetResponseString, with failure payloads passed through
 * GetEncryptStringCommon.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Web;

using Ionic.Zip;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Common;


namespace Com.Obtarix.KUpload.Download
{
    public class EndRequest : CommonUtils
    {
        private HttpContext hcContext;
        private AfterDownloadEventDelegate eAfterDownloadEvent;
        private LoggerEventDelegate eLoggerEvent;
        private SettingVo settingVo;
        private Hashtable htParameter;


        #region EndRequest
        /// <summary>
        /// End Request
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        /// <param name="pAfterDownloadEvent">AfterDownloadEventDelegate</param>
        /// <param name="pLoggerEvent">LoggerEventDelegate</param>
        /// <param name="pSettingVo">SettingVo</param>
        /// <param name="pParameter">Hashtable</param>
        public EndRequest(HttpContext pContext,
                          AfterDownloadEventDelegate pAfterDownloadEvent,
                          LoggerEventDelegate pLoggerEvent,
                          SettingVo pSettingVo,
                          Hashtable pParameter)
        {
            hcContext = pContext;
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
                string strResult = string.Empty;
                // Only the exact value "1" selects the hash branch; an absent header or any other
                // value falls through to the end-of-download branch.
                string strDownloadInfoStatusUseYN = hcContext.Request.Headers["X-veltetec-fdi"];

                if (strDownloadInfoStatusUseYN != null && strDownloadInfoStatusUseYN == "1")
                {
                    string strDownloadStatusInfoPath = settingVo.GetTempPath();
                    string strGuid = (string)htParameter["k12"];
                    string strName = (string)htParameter["k27"];
                    string strHashMacTmpData = "";
                    string strHashValueSave = settingVo.GetHashValueSave();

                    // "session" reads HttpContext.Application and "file" reads through
                    // DownloadStatusInfoReadWrite in mode R. The key joins guid and name with an
                    // underscore, so guid "abc" and name "a.txt" read entry "abc_a.txt". Any other
                    // setting leaves the value empty and leads to error 018.
                    if (strHashValueSave == "session")
                    {
                        strHashMacTmpData = (string)hcContext.Application.Get(strGuid + "_" + strName);
                    }
                    else if (strHashValueSave == "file")
                    {
                        strHashMacTmpData = DownloadStatusInfoReadWrite(settingVo, strDownloadStatusInfoPath, "R", strGuid + "_" + strName, "");
                    }

                    // The value is removed as soon as it is found, so a second end request for the
                    // same guid and name gets error 018.
                    if (!VeltetecUtils.GetNullOrEmpty(strHashMacTmpData))
                    {
                        LogExec(eLoggerEvent, settingVo, "INFO", "strHashMac : " + strHashMacTmpData);

                        if (strHashValueSave == "session")
                        {
                            hcContext.Application.Remove(strGuid + "_" + strName);
                        }
                        else if (strHashValueSave == "file")
                        {
                            DownloadStatusInfoReadWrite(settingVo, strDownloadStatusInfoPath, "D", strGuid + "_" + strName, "");
                        }

                        strResult = "[OK]" + GetEncryptStringCommon(strHashMacTmpData, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                    }
                    else
                    {
                        LogExec(eLoggerEvent, settingVo, "ERROR", "Hash value is null - HashMac : " + strHashMacTmpData);

                        strResult = "[FAIL]" + GetEncryptStringCommon("018|Hash value is null", (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                    }
                }
                else
                {
                    // GetParameterValue yields arrays, so one end request can carry several paths,
                    // names and custom values. The path array's length decides below whether temp
                    // cleanup runs.
                    string[] strDownloadPathArr = GetParameterValue(htParameter, "k26");
                    string[] strDownloadFileNameArr = GetParameterValue(htParameter, "k31");
                    string[] strCustomArr = GetParameterValue(htParameter, "k21");
                    string strCompress = (string)htParameter["k05"];

                    // Cleanup runs only for more than one path with k05 equal to "1". A
                    // single-path or uncompressed request leaves the temp folder alone.
                    if (strDownloadPathArr.Length > 1 && !VeltetecUtils.GetNullOrEmpty(strCompress) && strCompress == "1")
                    {
                        string strGuid = (string)htParameter["k12"];
                        // A guid that is not a single plain folder name is only logged and the
                        // deletes are skipped. A value like "..\x" therefore can never steer them
                        // outside the temp path, and processing still continues to the callback.
                        if (!VeltetecUtils.GetNullOrEmpty(strGuid) && !IsSingleFolderName(strGuid))
                        {
                            LogExec(eLoggerEvent, settingVo, "ERROR", "Invalid guid for temp folder - Guid : " + strGuid);
                        }
                        else if (!VeltetecUtils.GetNullOrEmpty(strGuid))
                        {
                            char fileSeparatorChar = StaticVariables.cPathChar;

                            string strTempPath = settingVo.GetTempPath();
                            string strExtractFolderImsi = strTempPath + fileSeparatorChar + strGuid;

                            // The zip file <temp>/<guid>/<guid>.zip goes first because
                            // Directory.Delete without the recursive flag throws IOException on a
                            // non-empty folder. Any other file left inside, or a missing folder,
                            // still makes it throw, and the outer catch then answers with error
                            // 500.
                            File.Delete(strTempPath + fileSeparatorChar + strGuid + fileSeparatorChar + strGuid + ".zip");
                            Directory.Delete(strExtractFolderImsi);
                        }
                    }

                    CustomError tmpCustomError = null;

                    // The callback gets a fresh EventVo carrying the context, all three parameter
                    // arrays and the configured custom object. It reports a business failure by
                    // setting a custom error on that object rather than by throwing.
                    if (eAfterDownloadEvent != null)
                    {
                        try
                        {
                            EventVo eventVo = new EventVo();
                            eventVo.SetContext(hcContext);
                            eventVo.SetDownloadFilePath(strDownloadPathArr);
                            eventVo.SetDownloadFileName(strDownloadFileNameArr);
                            eventVo.SetDownloadCustomValue(strCustomArr);
                            eventVo.SetCustomObject(settingVo.GetCustomObject());
                            eAfterDownloadEvent(eventVo);

                            tmpCustomError = eventVo.GetCustomError();
                        }
                        catch (Exception ex)
                        {
                            // An exception from the callback is answered at once with error 100
                            // and its message, bypassing the shared response write at the end.
                            LogExec(eLoggerEvent, settingVo, "ERROR", "AfterDownloadEvent Exception : " + ex.ToString());

                            string strErrorCode100 = "100|AfterDownloadEvent Exception : " + ex.Message;
                            strErrorCode100 = "[FAIL]" + GetEncryptStringCommon(strErrorCode100, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                            hcContext.Response.Clear();
                            hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + strErrorCode100 + "</SELRITIX>"));
                            return;
                        }
                    }

                    // A custom error becomes [FAIL] plus the encrypted "code|message"; for
                    // example, code 900 with message "denied" encrypts "900|denied". Without one,
                    // the reply is a bare [OK] with no payload.
                    if (tmpCustomError != null)
                    {
                        strResult = tmpCustomError.GetErrorCode() + "|" + tmpCustomError.GetErrorMessage();
                        strResult = "[FAIL]" + GetEncryptStringCommon(strResult, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);

                        LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + strResult);
                    }
                    else
                    {
                        strResult = "[OK]";
                    }
                }

                // Both branches meet here; the only earlier exit in this try block is the
                // callback-exception reply.
                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + strResult + "</SELRITIX>"));
            }
            catch (Exception ex)
            {
                // Exceptions anywhere, including the temp file and folder deletes, are logged with
                // the stack trace and answered with error 500.
                LogExec(eLoggerEvent, settingVo, "ERROR", "Download End Request Error - " + ex.StackTrace + " - " + ex.ToString());

                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Download End Request Error Exception : " + ex.Message, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
            }
        }

        /// <summary>
        /// True only for a name of one entry inside a folder: not "." or "..", with no character
        /// from Path.GetInvalidFileNameChars and no primary or alternate directory separator. For
        /// example, "abc123" passes while "..", "a/b" and "a\b" fail. A null name would throw at
        /// IndexOfAny, but the caller passes only a non-empty guid.
        /// </summary>
        private static bool IsSingleFolderName(string pName)
        {
            return pName != "." && pName != ".."
                && pName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && pName.IndexOf(Path.DirectorySeparatorChar) < 0
                && pName.IndexOf(Path.AltDirectorySeparatorChar) < 0;
        }
        #endregion
    }
}
