using Com.Obtarix.KUpload.Common;
using Com.Obtarix.KUpload.Util;
using System;
using System.Collections;
using System.Web;

namespace Com.Obtarix.KUpload.Cloud
{
	public class UploadPrepareRequest : CommonUtils
	{
		private HttpContext hcContext;

		private BeforeUploadEventDelegate eBeforeUploadEvent;

		private LoggerEventDelegate eLoggerEvent;

		private SettingVo settingVo;

		private Hashtable htParameter;

		public UploadPrepareRequest(HttpContext pContext, BeforeUploadEventDelegate pBeforeUploadEvent, LoggerEventDelegate pLoggerEvent, SettingVo pSettingVo, Hashtable pParameter)
		{
			hcContext = pContext;
			eBeforeUploadEvent = pBeforeUploadEvent;
			eLoggerEvent = pLoggerEvent;
			settingVo = pSettingVo;
			htParameter = pParameter;
		}

		public void Run()
		{
			string fileName = (string)htParameter["k14"];
			string text = CheckUploadFileName(eLoggerEvent, settingVo, fileName);
			if (!Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(text))
			{
				hcContext.Response.Clear();
				hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon(text, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>");
				return;
			}
			string text2 = string.Empty;
			CustomError customError = null;
			if (eBeforeUploadEvent != null)
			{
				try
				{
					string text3 = (string)htParameter["k21"];
					if (text3 == null)
					{
						text3 = "";
					}
					string fileExtension = Com.Obtarix.Util.VeltetecUtils.GetFileExtension(fileName);
					string text4 = (string)htParameter["kg00"];
					string text5 = (string)htParameter["kg01"];
					string text6 = (string)htParameter["kg02"];
					string text7 = (string)htParameter["kg03"];
					string value = string.Empty;
					string objectKeyFolderPath = string.Empty;
					int num = text5.LastIndexOf("/");
					if (num > -1)
					{
						value = text5.Substring(num + 1);
						objectKeyFolderPath = text5.Substring(0, num + 1);
					}
					else
					{
						value = text5;
					}
					if (fileExtension != "")
					{
						value = value.Substring(0, value.LastIndexOf("." + fileExtension));
					}
					EventVo eventVo = new EventVo();
					eventVo.SetContext(hcContext);
					eventVo.SetAuthMethod(text4);
					eventVo.SetOriginalFileName(fileName);
					eventVo.SetObjectKey(text5);
					eventVo.SetObjectKeyTitleOnly(value);
					eventVo.SetObjectKeyFolderPath(objectKeyFolderPath);
					eventVo.SetFileExtension(fileExtension);
					eventVo.SetFileSize(text6);
					eventVo.SetSentFileSize(text7);
					eventVo.SetCustomValue(text3);
					eventVo.SetCustomObject(settingVo.GetCustomObject());
					eBeforeUploadEvent(eventVo);
					if (Convert.ToInt64(text7) > 0L)
					{
						if (eventVo.GetObjectKey() != text5 || eventVo.GetObjectKeyTitleOnly() != value)
						{
							LogExec(eLoggerEvent, settingVo, "INFO", "Object key can not be changed because it is being.");
						}
						if (text4 == "0")
						{
							text2 = text5 + StaticVariables.strFormfeed + eventVo.GetPresignedUrl();
						}
						else if (text4 == "1")
						{
							text2 = text5;
						}
						else if (text4 == "2")
						{
							string text8 = Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(eventVo.GetTempAccessKeyId()) ? settingVo.GetCloudAccessKeyId() : eventVo.GetTempAccessKeyId();
							string text9 = Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(eventVo.GetTempSecretKey()) ? settingVo.GetCloudSecretKey() : eventVo.GetTempSecretKey();
							string text10 = Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(eventVo.GetSessionToken()) ? settingVo.GetCloudSessionToken() : eventVo.GetSessionToken();
							text2 = text5 + StaticVariables.strFormfeed + text8 + StaticVariables.strFormfeed + text9 + StaticVariables.strFormfeed + text10;
						}
						else if (text4 == "3")
						{
							text2 = text5;
						}
					}
					else
					{
						if (eventVo.GetObjectKeyTitleOnly() != value)
						{
							text5 = objectKeyFolderPath + eventVo.GetObjectKeyTitleOnly();
							if (fileExtension != "")
							{
								text5 = text5 + "." + fileExtension;
							}
						}
						else
						{
							text5 = eventVo.GetObjectKey();
						}
						if (text4 == "0")
						{
							text2 = text5 + StaticVariables.strFormfeed + eventVo.GetPresignedUrl();
						}
						else if (text4 == "1")
						{
							text2 = text5;
						}
						else if (text4 == "2")
						{
							string text8 = eventVo.GetTempAccessKeyId();
							string text9 = eventVo.GetTempSecretKey();
							string text10 = eventVo.GetSessionToken();
							if (Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(text8))
							{
								text8 = settingVo.GetCloudAccessKeyId();
							}
							if (Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(text9))
							{
								text9 = settingVo.GetCloudSecretKey();
							}
							if (Com.Obtarix.Util.VeltetecUtils.GetNullOrEmpty(text10))
							{
								text10 = settingVo.GetCloudSessionToken();
							}
							text2 = text5 + StaticVariables.strFormfeed + text8 + StaticVariables.strFormfeed + text9 + StaticVariables.strFormfeed + text10;
						}
						else if (text4 == "3")
						{
							text2 = text5;
						}
					}
					customError = eventVo.GetCustomError();
				}
				catch (Exception ex)
				{
					LogExec(eLoggerEvent, settingVo, "ERROR", "BeforeUploadEvent Exception : " + ex.ToString());
					text2 = "100|BeforeUploadEvent Exception : " + ex.Message;
					text2 = "[FAIL]" + CommonUtils.GetEncryptStringCommon(text2, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>" + text2 + "</SELRITIX>");
					return;
				}
			}
			if (customError == null)
			{
				LogExec(eLoggerEvent, settingVo, "INFO", "File Prepare OK");
				if (text2 == "")
				{
					text2 = "[OK]";
				}
				else
				{
					text2 = "[OK]" + CommonUtils.GetEncryptStringCommon(text2, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
				}
			}
			else
			{
				text2 = customError.GetErrorCode() + "|" + customError.GetErrorMessage();
				LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + text2);
				text2 = "[FAIL]" + CommonUtils.GetEncryptStringCommon(text2, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
			}
			hcContext.Response.Clear();
			hcContext.Response.Write("<SELRITIX>" + text2 + "</SELRITIX>");
		}
	}
}
