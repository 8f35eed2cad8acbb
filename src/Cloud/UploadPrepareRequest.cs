/*
 * Prepares a cloud upload before any bytes are sent. Run first rejects the file name when
 * CheckUploadFileName objects to it. It then lets the before-upload callback inspect or rename the
 * object key and supply credentials or a presigned URL. The reply depends on the auth method
 * parameter and is written once, inside the tag wrapper, prefixed [OK] or [FAIL] and encrypted
 * with the secureMode and secureKey parameters. A custom error left on the EventVo, or an
 * exception while building or running the event, turns the reply into a failure.
 */
using Com.Obtarix.Util;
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
			// An empty result means the name passed. Any other text is sent back encrypted as the
			// failure reason before the handler runs.
			string strCheckFileName = CheckUploadFileName(eLoggerEvent, settingVo, fileName);
			if (!VeltetecUtils.GetNullOrEmpty(strCheckFileName))
			{
				hcContext.Response.Clear();
				hcContext.Response.Write("<SELRITIX>[FAIL]" + CommonUtils.GetEncryptStringCommon(strCheckFileName, (string)htParameter["secureMode"], (string)htParameter["secureKey"]) + "</SELRITIX>");
				return;
			}
			string responseMessage = string.Empty;
			CustomError customError = null;
			if (eBeforeUploadEvent != null)
			{
				try
				{
					string customValue = (string)htParameter["k21"];
					if (customValue == null)
					{
						customValue = "";
					}
					string fileExtension = VeltetecUtils.GetFileExtension(fileName);
					string strCloudAuthMethod = (string)htParameter["kg00"];
					string strCloudObjectKey = (string)htParameter["kg01"];
					string strCloudFileSize = (string)htParameter["kg02"];
					string strCloudSentFileSize = (string)htParameter["kg03"];
					string objectKeyTitleOnly = string.Empty;
					string objectKeyFolderPath = string.Empty;
					// The object key is split at its last slash into a folder path that keeps the
					// slash and a title without the extension. For key docs/report.pdf and
					// extension pdf this gives folder docs/ and title report. A key with no slash
					// gets an empty folder path.
					int lastSlashIndex = strCloudObjectKey.LastIndexOf("/");
					if (lastSlashIndex > -1)
					{
						objectKeyTitleOnly = strCloudObjectKey.Substring(lastSlashIndex + 1);
						objectKeyFolderPath = strCloudObjectKey.Substring(0, lastSlashIndex + 1);
					}
					else
					{
						objectKeyTitleOnly = strCloudObjectKey;
					}
					if (fileExtension != "")
					{
						objectKeyTitleOnly = objectKeyTitleOnly.Substring(0, objectKeyTitleOnly.LastIndexOf("." + fileExtension));
					}
					EventVo eventVo = new EventVo();
					eventVo.SetContext(hcContext);
					eventVo.SetAuthMethod(strCloudAuthMethod);
					eventVo.SetOriginalFileName(fileName);
					eventVo.SetObjectKey(strCloudObjectKey);
					eventVo.SetObjectKeyTitleOnly(objectKeyTitleOnly);
					eventVo.SetObjectKeyFolderPath(objectKeyFolderPath);
					eventVo.SetFileExtension(fileExtension);
					eventVo.SetFileSize(strCloudFileSize);
					eventVo.SetSentFileSize(strCloudSentFileSize);
					eventVo.SetCustomValue(customValue);
					eventVo.SetCustomObject(settingVo.GetCustomObject());
					eBeforeUploadEvent(eventVo);
					// A positive sent size means bytes were already sent under the original key,
					// so that key is kept and any rename by the handler is only logged. A
					// non-numeric size throws and ends in the catch below.
					if (Convert.ToInt64(strCloudSentFileSize) > 0)
					{
						if (eventVo.GetObjectKey() != strCloudObjectKey || eventVo.GetObjectKeyTitleOnly() != objectKeyTitleOnly)
						{
							LogExec(eLoggerEvent, settingVo, "INFO", "Object key can not be changed because it is being.");
						}
						// Method 0 replies with the key and the handler's presigned URL joined by
						// StaticVariables.strFormfeed. Methods 1 and 3 reply with the key alone,
						// and method 2 with key, access key id, secret key and session token. Any
						// other method leaves the reply empty, which becomes a bare [OK].
						if (strCloudAuthMethod == "0")
						{
							responseMessage = strCloudObjectKey + StaticVariables.strFormfeed + eventVo.GetPresignedUrl();
						}
						else if (strCloudAuthMethod == "1")
						{
							responseMessage = strCloudObjectKey;
						}
						else if (strCloudAuthMethod == "2")
						{
							// Each credential the handler left null or empty falls back to the
							// value in settingVo.
							string accessKeyId = VeltetecUtils.GetNullOrEmpty(eventVo.GetTempAccessKeyId()) ? settingVo.GetCloudAccessKeyId() : eventVo.GetTempAccessKeyId();
							string secretKey = VeltetecUtils.GetNullOrEmpty(eventVo.GetTempSecretKey()) ? settingVo.GetCloudSecretKey() : eventVo.GetTempSecretKey();
							string sessionToken = VeltetecUtils.GetNullOrEmpty(eventVo.GetSessionToken()) ? settingVo.GetCloudSessionToken() : eventVo.GetSessionToken();
							responseMessage = strCloudObjectKey + StaticVariables.strFormfeed + accessKeyId + StaticVariables.strFormfeed + secretKey + StaticVariables.strFormfeed + sessionToken;
						}
						else if (strCloudAuthMethod == "3")
						{
							responseMessage = strCloudObjectKey;
						}
					}
					else
					{
						// A changed title wins over a changed full key. With folder docs/,
						// extension pdf and new title final, the key becomes docs/final.pdf. The
						// handler's full object key is used only when the title is untouched.
						if (eventVo.GetObjectKeyTitleOnly() != objectKeyTitleOnly)
						{
							strCloudObjectKey = objectKeyFolderPath + eventVo.GetObjectKeyTitleOnly();
							if (fileExtension != "")
							{
								strCloudObjectKey = strCloudObjectKey + "." + fileExtension;
							}
						}
						else
						{
							strCloudObjectKey = eventVo.GetObjectKey();
						}
						if (strCloudAuthMethod == "0")
						{
							responseMessage = strCloudObjectKey + StaticVariables.strFormfeed + eventVo.GetPresignedUrl();
						}
						else if (strCloudAuthMethod == "1")
						{
							responseMessage = strCloudObjectKey;
						}
						else if (strCloudAuthMethod == "2")
						{
							string accessKeyId = eventVo.GetTempAccessKeyId();
							string secretKey = eventVo.GetTempSecretKey();
							string sessionToken = eventVo.GetSessionToken();
							if (VeltetecUtils.GetNullOrEmpty(accessKeyId))
							{
								accessKeyId = settingVo.GetCloudAccessKeyId();
							}
							if (VeltetecUtils.GetNullOrEmpty(secretKey))
							{
								secretKey = settingVo.GetCloudSecretKey();
							}
							if (VeltetecUtils.GetNullOrEmpty(sessionToken))
							{
								sessionToken = settingVo.GetCloudSessionToken();
							}
							responseMessage = strCloudObjectKey + StaticVariables.strFormfeed + accessKeyId + StaticVariables.strFormfeed + secretKey + StaticVariables.strFormfeed + sessionToken;
						}
						else if (strCloudAuthMethod == "3")
						{
							responseMessage = strCloudObjectKey;
						}
					}
					// A custom error set by the handler replaces whatever reply was built above.
					customError = eventVo.GetCustomError();
				}
				catch (Exception ex)
				{
					LogExec(eLoggerEvent, settingVo, "ERROR", "BeforeUploadEvent Exception : " + ex.ToString());
					// Code 100 with the exception message marks a failure while building or
					// running the event, and the full exception goes to the log.
					responseMessage = "100|BeforeUploadEvent Exception : " + ex.Message;
					responseMessage = "[FAIL]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
					hcContext.Response.Clear();
					hcContext.Response.Write("<SELRITIX>" + responseMessage + "</SELRITIX>");
					return;
				}
			}
			// Without a handler, customError and the reply both stay empty, so the request passes
			// with a bare [OK].
			if (customError == null)
			{
				LogExec(eLoggerEvent, settingVo, "INFO", "File Prepare OK");
				if (responseMessage == "")
				{
					responseMessage = "[OK]";
				}
				else
				{
					responseMessage = "[OK]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
				}
			}
			else
			{
				// The handler's code and message are joined with a pipe, the same shape as the 100
				// code used for exceptions.
				responseMessage = customError.GetErrorCode() + "|" + customError.GetErrorMessage();
				LogExec(eLoggerEvent, settingVo, "ERROR", "Custom Error : " + responseMessage);
				responseMessage = "[FAIL]" + CommonUtils.GetEncryptStringCommon(responseMessage, (string)htParameter["secureMode"], (string)htParameter["secureKey"]);
			}
			hcContext.Response.Clear();
			hcContext.Response.Write("<SELRITIX>" + responseMessage + "</SELRITIX>");
		}
	}
}
