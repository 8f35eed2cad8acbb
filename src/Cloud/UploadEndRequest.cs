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
			string text = (string)htParameter["k14"];
			LogExec(eLoggerEvent, settingVo, "INFO", "End Start");
			string text2 = string.Empty;
			if (eAfterUploadEvent != null)
			{
				try
				{
					string text3 = (string)htParameter["k21"];
					if (text3 == null)
					{
						text3 = "";
					}
					string fileExtension = Com.Obtarix.Util.VeltetecUtils.GetFileExtension(text);
					string text4 = (string)htParameter["kg01"];
					string text5 = (string)htParameter["kg02"];
					string text6 = (string)htParameter["kg03"];
					string text7 = (string)htParameter["kg05"];
					string text8 = "";
					if (text7 != null && text7 != "0")
					{
						string[] array = text7.Split(StaticVariables.strBackspace);
						if (array.Length == 2)
						{
							text7 = array[0];
							text8 = array[1];
						}
					}
					EventVo eventVo = new EventVo();
					eventVo.SetContext(hcContext);
					eventVo.SetOriginalFileName(text);
					eventVo.SetObjectKey(text4);
					eventVo.SetFileExtension(fileExtension);
					eventVo.SetFileSize(text5);
					eventVo.SetSentFileSize(text6);
					eventVo.SetCustomValue(text3);
					eventVo.SetStatus(text7);
					eventVo.SetFailMessage(text8);
					eventVo.SetCustomObject(settingVo.GetCustomObject());
					eAfterUploadEvent(eventVo);
					text2 = eventVo.GetResponseCustomValue();
				}
				catch (Exception ex)
				{
					LogExec(eLoggerEvent, settingVo, "ERROR", "AfterUploadEvent Exception : " + ex.ToString());
					string text9 = "100|AfterUploadEvent Exception : " + ex.Message;
					text9 = "[FAIL]" + CommonUtils.GetEncryptStringCommon(text9, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>" + text9 + "</SELRITIX>");
					return;
				}
			}
			string text10 = text2;
			if (Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(text10))
			{
				text10 = "[OK]";
			}
			else
			{
				text10 = "[OK]" + CommonUtils.GetEncryptStringCommon(text10, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
			}
			LogExec(eLoggerEvent, settingVo, "INFO", "File upload OK");
			hcContext.Response.Clear();
			hcContext.Response.Write("<SELRITIX>" + text10 + "</SELRITIX>");
		}
	}
}
