/*
 * Finishes a cloud upload request. Run reads the file name, object key, sizes, custom value and
 * upload state from the parameter table, passes them to the after-upload callback in an EventVo,
 * and writes one tagged reply to the HTTP response. The callback may set a response value, which
 * is sent back encrypted with the secureMode and secureKey parameters. An exception from the
 * callback is logged and turned into an encrypted failure reply instead.
 */
using Com.Obtarix.Util;
using Com.Obtarix.KUpload.Util;
using System;
using System.Collections;
using System.Web;

namespace Com.Obtarix.KUpload.Cloud
{
	public class UploadEndRequest : CommonUtils
	{
		private HttpContext hcContext;

		private AfterUploadEventDelegate eAfterUploadEvent;

		private LoggerEventDelegate eLoggerEvent;

		private SettingVo settingVo;

		private Hashtable htParameter;

		public UploadEndRequest(HttpContext pContext, AfterUploadEventDelegate pAfterUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
		{
			hcContext = pContext;
			eAfterUploadEvent = pAfterUploadEvent;
			eLoggerEvent = pLoggerEvent;
			settingVo = pSettingVo;
			htParameter = pParameter;
		}

		public void Run()
		{
			string fileName = (string)htParameter["k14"];
			LogExec(eLoggerEvent, settingVo, "INFO", "End Start");
			string responseMessage = string.Empty;
			if (eAfterUploadEvent != null)
			{
				try
				{
					string customValue = (string)htParameter["k21"];
					if (customValue == null)
					{
						customValue = "";
					}
					string fileExtension = VeltetecUtils.GetFileExtension(fileName);
					string strCloudObjectKey = (string)htParameter["kg01"];
					string strCloudFileSize = (string)htParameter["kg02"];
					string strCloudSentFileSize = (string)htParameter["kg03"];
					string strCloudUploadState = (string)htParameter["kg05"];
					string failMessage = "";
					// A state other than null or "0" may carry failure text after
					// StaticVariables.strBackspace. Only an exact two-part split is taken apart;
					// otherwise the state passes through unchanged with an empty fail message.
					if (strCloudUploadState != null && strCloudUploadState != "0")
					{
						string[] splitCloudList = strCloudUploadState.Split(StaticVariables.strBackspace);
						if (splitCloudList.Length == 2)
						{
							strCloudUploadState = splitCloudList[0];
							failMessage = splitCloudList[1];
						}
					}
					EventVo eventVo = new EventVo();
					eventVo.SetContext(hcContext);
					eventVo.SetOriginalFileName(fileName);
					eventVo.SetObjectKey(strCloudObjectKey);
					eventVo.SetFileExtension(fileExtension);
					eventVo.SetFileSize(strCloudFileSize);
					eventVo.SetSentFileSize(strCloudSentFileSize);
					eventVo.SetCustomValue(customValue);
					eventVo.SetStatus(strCloudUploadState);
					eventVo.SetFailMessage(failMessage);
					eventVo.SetCustomObject(settingVo.GetCustomObject());
					// The handler runs synchronously and may write its reply through the same
					// EventVo, which is read back right after the call.
					eAfterUploadEvent(eventVo);
					responseMessage = eventVo.GetResponseCustomValue();
				}
				catch (Exception ex)
				{
					LogExec(eLoggerEvent, settingVo, "ERROR", "AfterUploadEvent Exception : " + ex.ToString());
					// Code 100 with the exception message marks a handler crash, while the full
					// exception text goes only to the log.
					string errorMessage = "100|AfterUploadEvent Exception : " + ex.Message;
					errorMessage = "[FAIL]" + CommonUtils.GetEncryptStringCommon(errorMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>" + errorMessage + "</SELRITIX>");
					return;
				}
			}
			// With no handler, or a handler that set no response value, the reply is a bare [OK].
			if (VeltetecUtils.GetNullOrEmpty(responseMessage))
			{
				responseMessage = "[OK]";
			}
			else
			{
				responseMessage = "[OK]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
			}
			LogExec(eLoggerEvent, settingVo, "INFO", "File upload OK");
			hcContext.Response.Clear();
			hcContext.Response.Write("<SELRITIX>" + responseMessage + "</SELRITIX>");
		}
	}
}
