/*
 * Runs before a cloud download. If a before-download callback is set, Run fills an EventVo with
 * the auth method, file name, object key, sizes and custom value, then calls the callback.
 * Afterwards it reads back a presigned URL, only for auth method "1", and any CustomError the
 * callback set. The reply is picked in order: a thrown exception gives "[FAIL]" with code 100,
 * then a CustomError gives "[FAIL]" with its own code and message. Otherwise the reply is "[OK]",
 * followed by the URL when there is one. Each non-empty payload goes through
 * GetEncryptStringCommon with the request's secureMode and secureKey, and the response is cleared
 * and wrapped in fixed tags.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Security.Cryptography;

using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;
using Com.Obtarix.KUpload.Common;

namespace Com.Obtarix.KUpload.Cloud
{
    public class DownloadPrepareRequest : CommonUtils
    {
        HttpContext hcContext;
        BeforeDownloadEventDelegate eBeforeDownloadEvent;
        LoggerEventDelegate eLoggerEvent;
        SettingVo settingVo;
        Hashtable htParameter;

        public DownloadPrepareRequest(HttpContext pContext, BeforeDownloadEventDelegate pBeforeDownloadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
        {
            hcContext = pContext;
            eBeforeDownloadEvent = pBeforeDownloadEvent;
            eLoggerEvent = pLoggerEvent;
            settingVo = pSettingVo;
            htParameter = pParameter;
        }

        public void Run()
        {
            String tFileName = (String)htParameter["k14"];
            string responseMessage = string.Empty;
            // Stays null when no callback is set or the callback sets none, which leads to the
            // success branch.
            CustomError customError = null;

            if (eBeforeDownloadEvent != null)
            {
                try
                {
                    String tCustomValue = (String)htParameter["k21"];
                    if (tCustomValue == null)
                        tCustomValue = "";

                    String tFileExtension = VeltetecUtils.GetFileExtension(tFileName);

                    String strCloudAuthMethod = (String)htParameter["kg00"];
                    String strCloudObjectKey = (String)htParameter["kg01"];
                    String strCloudFileSize = (String)htParameter["kg02"];
                    String strCloudSentFileSize = (String)htParameter["kg03"];

                    EventVo eventVo = new EventVo();
                    eventVo.SetContext(hcContext);
                    eventVo.SetAuthMethod(strCloudAuthMethod);
                    eventVo.SetOriginalFileName(tFileName);
                    eventVo.SetObjectKey(strCloudObjectKey);
                    eventVo.SetFileExtension(tFileExtension);
                    eventVo.SetFileSize(strCloudFileSize);
                    eventVo.SetSentFileSize(strCloudSentFileSize);
                    eventVo.SetCustomValue(tCustomValue);
                    eventVo.SetCustomObject(settingVo.GetCustomObject());

                    // The callback works on the same EventVo instance, so values it sets there are
                    // read back below.
                    eBeforeDownloadEvent(eventVo);

                    // Any other auth method leaves responseMessage empty, which later yields a
                    // bare "[OK]".
                    if (strCloudAuthMethod == "1")
                    {
                        responseMessage = eventVo.GetPresignedUrl();
                    }
                    // Read only after the callback returns, since the callback is what fills it
                    // in.
                    customError = eventVo.GetCustomError();
                }
                catch (Exception e)
                {
                    CommonUtils.LogExec(eLoggerEvent, settingVo, "ERROR", "BeforeDownloadEvent Exception : " + e.ToString());
                    responseMessage = "100|BeforeDownloadEvent Exception : " + e.Message;
                    responseMessage = "[FAIL]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                    hcContext.Response.Clear();
                    hcContext.Response.Write("<SELRITIX>" + responseMessage + "</SELRITIX>");
                    return;
                }
            }

            // A CustomError overrides a presigned URL already held in responseMessage. For
            // example, code "E1" and message "denied" become "E1|denied" before encryption.
            if (customError != null)
            {
                responseMessage = customError.GetErrorCode() + "|" + customError.GetErrorMessage();

                CommonUtils.LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + responseMessage);

                responseMessage = "[FAIL]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
            }
            else
            {
                CommonUtils.LogExec(eLoggerEvent, settingVo, "INFO", "File Prepare OK");

                // Empty when no URL was read, so there is no payload to encrypt after the marker.
                if (responseMessage == "")
                {
                    responseMessage = "[OK]";
                }
                else
                {
                    responseMessage = "[OK]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
                }
            }

            hcContext.Response.Clear();
            hcContext.Response.Write("<SELRITIX>" + responseMessage + "</SELRITIX>");
        }
    }
}
