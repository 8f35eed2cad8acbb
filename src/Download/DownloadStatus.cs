/*
 * Answers a client's poll for the progress of a download identified by the k12 guid in
 * htParameter. Run reads the stored status string either from application state or through
 * DownloadStatusInfoReadWrite, depending on the configured save mode. Once a status beginning with
 * C or E has been read, Run removes its entry, so such a status is handed out only once. Every
 * outcome is written as one element built by GetResponseString. The payload is prefixed [OK] or
 * [FAIL] and passed through GetEncryptStringCommon with the request's secureMode and secureKey.
 */
using System;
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
    public class DownloadStatus : CommonUtils
    {
        private HttpContext hcContext;
        private LoggerEventDelegate eLoggerEvent;
        private SettingVo settingVo;
        /// <summary>
        /// Request parameters keyed by short names such as k12, secureMode and secureKey. They are
        /// read on every response path, including the catch block, so a null table makes even the
        /// error reply throw.
        /// </summary>
        private Hashtable htParameter;


        #region DownloadStatus
        /// <summary>
        /// Download Status
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        /// <param name="pLoggerEvent">LoggerEventDelegate</param>
        /// <param name="pSettingVo">SettingVo</param>
        /// <param name="pParameter">Hashtable</param>
        public DownloadStatus(HttpContext pContext,
                              LoggerEventDelegate pLoggerEvent,
                              SettingVo pSettingVo,
                              Hashtable pParameter)
        {
            hcContext = pContext;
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
                string strGuid = (string)htParameter["k12"];
                string strDownloadStatusInfoPath = settingVo.GetTempPath();
                string strDownloadStatusSave = settingVo.GetDownloadStatusSave();

                // A missing or empty guid skips the lookup and is answered with error 020 instead.
                if (!VeltetecUtils.GetNullOrEmpty(strGuid))
                {
                    // "session" uses HttpContext.Application, which is shared by the whole
                    // application rather than kept per user session. "file" goes through
                    // DownloadStatusInfoReadWrite under the temp path, with mode R where the
                    // session branch reads. Any other setting leaves strResult empty, so the reply
                    // is [OK] with an empty payload.
                    if (strDownloadStatusSave == "session")
                    {
                        strResult = (string)hcContext.Application.Get(strGuid);
                    }
                    else if (strDownloadStatusSave == "file")
                    {
                        strResult = DownloadStatusInfoReadWrite(settingVo, strDownloadStatusInfoPath, "R", strGuid, "");
                    }

                    // A missing entry becomes an empty string, so the client receives [OK] with no
                    // status rather than a failure, and Substring below never sees null.
                    if (strResult == null)
                    {
                        strResult = "";

                    }
                    else if (!VeltetecUtils.GetNullOrEmpty(strResult))
                    {
                        // Only the first character is tested, and the non-empty check above
                        // guarantees it exists. A status such as "C..." or "E..." is removed after
                        // this read, in the file store by passing mode D. A status with any other
                        // leading letter stays stored for the next poll.
                        if (strResult.Substring(0, 1) == "C" || strResult.Substring(0, 1) == "E")
                        {
                            if (strDownloadStatusSave == "session")
                            {
                                hcContext.Application.Remove(strGuid);
                            }
                            else if (strDownloadStatusSave == "file")
                            {
                                DownloadStatusInfoReadWrite(settingVo, strDownloadStatusInfoPath, "D", strGuid, "");
                            }
                        }
                    }
                    // The status text is wrapped even when it is empty, so a poll with a valid
                    // guid always gets [OK].
                    strResult = "[OK]" + GetEncryptStringCommon(strResult, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                }
                else
                {
                    LogExec(eLoggerEvent, settingVo, "ERROR", "Download status guid is null - Guid : " + strGuid);

                    hcContext.Response.Clear();
                    hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("020|Download status guid is null", (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
                    return;
                }

                LogExec(eLoggerEvent, settingVo, "INFO", "Download Status OK");

                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>" + strResult + "</SELRITIX>"));
            }
            catch (Exception ex)
            {
                // Any exception, including a failing store read, is logged with its stack trace
                // and answered as error 500 carrying the exception message.
                LogExec(eLoggerEvent, settingVo, "ERROR", "Download Status Error - " + ex.StackTrace + " - " + ex.ToString());

                hcContext.Response.Clear();
                hcContext.Response.Write(GetResponseString(hcContext, htParameter, "<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Download Status Error Exception : " + ex.Message, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>"));
            }
        }
        #endregion
    }
}
