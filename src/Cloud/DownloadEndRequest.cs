/*
 * Reports the end of a cloud download. When an after-download callback is set, Run copies the
 * request values into an EventVo and calls the callback. These values are the file name, object
 * key, sizes, custom value, download state and an optional failure message. If the callback
 * throws, the exception is logged and the reply is "[FAIL]" plus the code-100 text, passed through
 * GetEncryptStringCommon with the request's secureMode and secureKey. Otherwise, including when no
 * callback is set, the reply is "[OK]". Either reply clears the response first and sits inside the
 * same fixed tags.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Security.Cryptography;
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload.Cloud
{
    public class DownloadEndRequest : CommonUtils
    {
        HttpContext hcContext;
        AfterDownloadEventDelegate eAfterDownloadEvent;
        LoggerEventDelegate eLoggerEvent;
        SettingVo settingVo;
        Hashtable htParameter;

        public DownloadEndRequest(HttpContext pContext, AfterDownloadEventDelegate pAfterDownloadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            hcContext = pContext;
            eAfterDownloadEvent = pAfterDownloadEvent;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }

        public void Run()
        {
            // Read before the callback check, though it is only used when a callback is set.
            String tFileName = (String)htParameter["k14"];
            CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "End Start");

            if (eAfterDownloadEvent != null)
            {
                try
                {
                    String tCustomValue = (String)htParameter["k21"];
                    // A missing k21 value becomes an empty string, so the callback gets "" rather
                    // than null.
                    if (tCustomValue == null)
                        tCustomValue = "";

                    String tFileExtension = VeltetecUtils.GetFileExtension(tFileName);

                    String strCloudObjectKey = (String)htParameter["kg01"];
                    String strCloudFileSize = (String)htParameter["kg02"];
                    String strCloudSentFileSize = (String)htParameter["kg03"];
                    String strCloudDownloadState = (String)htParameter["kg05"];

                    String failMessage = "";
                    // Null and "0" skip the split. Otherwise only exactly two
                    // strBackspace-separated parts are taken as state and message: "X" + separator
                    // + "msg" gives state "X" and message "msg". With one part, or three or more,
                    // the whole text stays as the state and the message stays empty.
                    if (strCloudDownloadState != null && strCloudDownloadState != "0")
                    {
                        String[] splitCloudList = strCloudDownloadState.Split(StaticVariables.strBackspace);
                        if (splitCloudList.Length == 2)
                        {
                            strCloudDownloadState = splitCloudList[0];
                            failMessage = splitCloudList[1];
                        }
                    }

                    EventVo eventVo = new EventVo();
                    eventVo.SetContext(hcContext);
                    eventVo.SetOriginalFileName(tFileName);
                    eventVo.SetObjectKey(strCloudObjectKey);
                    eventVo.SetFileExtension(tFileExtension);
                    eventVo.SetFileSize(strCloudFileSize);
                    eventVo.SetSentFileSize(strCloudSentFileSize);
                    eventVo.SetCustomValue(tCustomValue);
                    eventVo.SetStatus(strCloudDownloadState);
                    eventVo.SetFailMessage(failMessage);
                    eventVo.SetCustomObject(settingVo.GetCustomObject());

                    eAfterDownloadEvent(eventVo);
                }
                catch (Exception e)
                {
                    CommonUtils.LogExec(eLoggerEvent, settingVo, "ERROR", "AfterDownloadEvent Exception : " + e.ToString());
                    string errCode = "100|AfterDownloadEvent Exception : " + e.Message;
                    errCode = "[FAIL]" + CommonUtils.GetEncryptStringCommon(errCode, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                    // Clear drops anything the callback already wrote, so only the tagged failure
                    // reaches the client.
                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>" + errCode + "</SELRITIX>");
                    // Returning here keeps the "[OK]" reply below from being written after the
                    // failure.
                    return;
                }
            }

            // Also reached when no callback is registered, so a missing callback still reports
            // success.
            String tResponseMessage = "";
            tResponseMessage = "[OK]";
            CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "File download OK");


            hcContext.Response.Clear();
            hcContext.Response.Write("<SELRITIX>" + tResponseMessage + "</SELRITIX>");
        }
    }
}
