/*
 * Reports whether a file open has completed for a viewer by looking for the "ok" marker stored in
 * application state under the k12 guid. The marker is removed on the first successful check, so
 * later polls for the same guid get an empty element. Unlike the download handlers, this class
 * writes its reply directly instead of through GetResponseString.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Web;

using Ionic.Zip;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Common;


namespace Com.Obtarix.KUpload.Download
{
    public class ViewerStatus : CommonUtils
    {
        private HttpContext hcContext;
        private LoggerEventDelegate eLoggerEvent;
        private SettingVo settingVo;
        private Hashtable htParameter;


        #region ViewerStatus
        /// <summary>
        /// View Status
        /// </summary>
        /// <param name="pContext">HttpContext</param>
        /// <param name="pLoggerEvent">LoggerEventDelegate</param>
        /// <param name="pSettingVo">SettingVo</param>
        /// <param name="pParameter">Hashtable</param>
        public ViewerStatus(HttpContext pContext,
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
                // HttpContext.Application is shared across all users, so the guid alone identifies
                // the entry.
                string strAppValue = (string)hcContext.Application.Get(strGuid);

                if (!VeltetecUtils.GetNullOrEmpty(strAppValue))
                {
                    // Only the exact value "ok" counts; any other stored value is left in place
                    // and answered with an empty element.
                    if (strAppValue == "ok")
                    {
                        hcContext.Application.Remove(strGuid);
                        strResult = "[OK]";
                    }
                }

                hcContext.Response.Clear();
                // An empty element means the marker is not there, either not yet stored or already
                // consumed. [OK] carries no encrypted payload.
                hcContext.Response.Write("<SELRITIX>" + strResult + "</SELRITIX>");
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the stack trace and answered as error 500, whose
                // payload alone is passed through GetEncryptStringCommon.
                LogExec(eLoggerEvent, settingVo, "ERROR", "Viewer Status Error - " + ex.StackTrace + " - " + ex.ToString());

                hcContext.Response.Clear();
                hcContext.Response.Write("<SELRITIX>[FAIL]" + GetEncryptStringCommon("500|Viewer Status Error Exception : " + ex.Message, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>");
            }
        }
        #endregion
    }
}
